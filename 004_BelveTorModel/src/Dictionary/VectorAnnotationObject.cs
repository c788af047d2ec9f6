using System;
using System.IO;
using System.Text;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// BufferDictionary VECTOR_ANNOTATION Type (VECTOR_ANNOTATION). Represents the VECTOR_ANNOTATION
    /// Entry type.  
    /// </summary>
    public class VectorAnnotationObject : DictionaryObject
    {
        private readonly EnumerationSet _EnumerationSet;

        public VectorAnnotationObject(AccessType accessType, string textID, int numericID, int resourceID)
            : base(ObjectType.VECTOR_ANNOTATION, accessType, textID, numericID, resourceID) { }

        /// <summary>
        /// Format is an int32 ID, then a uint32 byte count, then that many UTF-8 bytes. The result
        /// is "ID text", e.g. "7 label". The text is decoded from the bytes actually read.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            var id = reader.ReadInt32();
            var length = reader.ReadUInt32();
            var buffer = reader.ReadBytes((int)length);
            var sb = new StringBuilder();
            sb.AppendFormat("{0} ", id);
            var text = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            sb.Append(text);
            return (sb.ToString());
        }
    }
}
