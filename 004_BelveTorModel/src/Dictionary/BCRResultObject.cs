/*
 * Dictionary object of kind BCR_RESULT that exposes the names of an EnumerationSet and decodes a
 * binary value into an integer result plus a UTF-8 string, using the same layout as the array
 * variant.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BelveTor.Model.Dictionary
{
    public class BCRResultObject : DictionaryObject
    {
        private readonly EnumerationSet _EnumerationSet;

        /// <summary>
        /// Returns the dictionary of the set given at construction on each access.
        /// </summary>
        public Dictionary<int,string> EnumerationDictionary { get { return _EnumerationSet.EnumerationDictionary; } }

        public BCRResultObject(AccessType accessType, string textID, int numericID, int resourceID, EnumerationSet enumerationSet)
            : base(ObjectType.BCR_RESULT, accessType, textID, numericID, resourceID)
        {
            _EnumerationSet = enumerationSet;
        }

        public override string ToString(BinaryReader reader)
        {
            // Layout is Int32 result, UInt32 byte count, then UTF-8 bytes; the output is the
            // number, one space, then the decoded text.
            int bcrResult = reader.ReadInt32();

            uint linkLength = reader.ReadUInt32();
            byte[] linkBytes = reader.ReadBytes((int)linkLength);

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} ", bcrResult);
            string linkString = System.Text.Encoding.UTF8.GetString(linkBytes, 0, linkBytes.Length);
            sb.Append(linkString);

            return sb.ToString();
        }

    }
}
