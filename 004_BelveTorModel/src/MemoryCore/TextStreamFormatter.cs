using System;
using System.IO;
using System.Text;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// Writes the indented text dumps of the memory structures, one line per call.
    /// </summary>
    public static class TextStreamFormatter
    {
        /// <summary>
        /// Writes one line: a tab per indent level, the name and, when the value is not empty,
        /// " = " and the value.
        /// </summary>
        public static void LineToStream(Stream f, Int32 indent, String name, String value)
        {
            StringBuilder line = new StringBuilder();
            line.Append('\t', indent);
            line.Append(name);
            if (!String.IsNullOrEmpty(value))
            {
                line.Append(" = ");
                line.Append(value);
            }
            line.Append("\r\n");

            byte[] bytes = Encoding.UTF8.GetBytes(line.ToString());
            f.Write(bytes, 0, bytes.Length);
        }
    }
}
