using System.IO;
using BelveTor.Model.Common;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary STRING_LIST Entry Type (STRING_LIST). Represents a list of strings in the DeviceDictionary.
    /// </summary>
    public class StringListObject : DictionaryObject
    {
        private readonly Integer32Range _AllowedStringLengths;
        private readonly Integer32Range _AllowedCollectionRange;

        public StringListObject(AccessType accessType, string textID, int numericID, int resourceID, Integer32Range allowedStringLengths, Integer32Range allowedCollectionRange)
            : base(ObjectType.STRING_LIST, accessType, textID, numericID, resourceID)
        {
            // Neither range is checked here, and no default value is held.
            _AllowedStringLengths = allowedStringLengths;
            _AllowedCollectionRange = allowedCollectionRange;
        }

        /// <summary>
        /// The allowed length range of each string in this list
        /// </summary>
        public Integer32Range AllowedStringLengths
        {
            get { return _AllowedStringLengths; }
        }

        /// <summary>
        /// The allowed range of the number of strings in this list
        /// </summary>
        public Integer32Range AllowedCollectionRange
        {
            get { return _AllowedCollectionRange; }
        }

        /// <summary>
        /// Decodes the value as a BinaryReader length-prefixed string.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            return (reader.ReadString());
        }
    }
}
