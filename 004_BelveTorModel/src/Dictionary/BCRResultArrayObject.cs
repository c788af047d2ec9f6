/*
 * Dictionary object of kind BCR_RESULT_ARRAY that stores type definitions and renders a binary
 * value as text: an integer result followed by a length-prefixed UTF-8 string.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BelveTor.Model.Dictionary
{
    public class BCRResultArrayObject : DictionaryObject
    {
        public BCRResultArrayObject(AccessType accessType, string textID, int numericID, int resourceID, MultiKeyDictionary<int, string, string> typeDefs)
            : base(ObjectType.BCR_RESULT_ARRAY, accessType, textID, numericID, resourceID)
        {
            this.TypeDefs = typeDefs;
        }
        public override string ToString(BinaryReader reader)
        {
            // Reads, in order, a 4-byte result, a 4-byte unsigned length, then that many bytes;
            // for result 3, length 2 and bytes "ok" the output is "3 ok".
            int bcrResult = reader.ReadInt32();

            uint linkLength = reader.ReadUInt32();
            byte[] linkBytes = reader.ReadBytes((int)linkLength);

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} ", bcrResult);
            // Decodes linkBytes.Length rather than linkLength, because ReadBytes returns fewer
            // bytes when the stream ends early.
            string linkString = System.Text.Encoding.UTF8.GetString(linkBytes, 0, linkBytes.Length);
            sb.Append(linkString);

            return sb.ToString();
        }

    }
}
