using System;
using System.IO;
using System.Text;
using log4net;
using BelveTor.Model.Common;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary STRING Entry Type (STRING). This type represents a STRING type in the DeviceDictionary.
    /// A StringEntry can contain sub-entries but cannot contain sub-nodes.
    /// </summary>
    public class StringObject : DictionaryObject
    {
        private readonly Integer32Range _AllowedLength;
        private readonly string _DefaultValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public StringObject(AccessType accessType, string textID, int numericID, int resourceID, Integer32Range allowedLength, string defaultValue)
            : base(ObjectType.STRING, accessType, textID, numericID, resourceID)
        {

            if (defaultValue == null)
                throw new ArgumentNullException("defaultValue");
            // The length of the default must fall in the allowed range, so an empty default is
            // rejected unless the range includes 0.
            if (!allowedLength.DoesContain(defaultValue.Length))
                throw new ArgumentOutOfRangeException("defaultValue.Length");

            _AllowedLength = allowedLength;
            _DefaultValue = defaultValue;
        }


        /// <summary>
        /// The allowed length range of this StringEntry
        /// </summary>
        public Integer32Range AllowedLength
        {
            get { return _AllowedLength; }
        }

        /// <summary>
        /// The default value of this StringEntry
        /// </summary>
        public string DefaultValue
        {
            get { return _DefaultValue; }
        }

        /// <summary>
        /// The value is a 4-byte little-endian length followed by that many UTF-8 bytes, not the
        /// 7-bit prefix used by BinaryReader.ReadString. A truncated stream yields fewer bytes, and
        /// only those are decoded.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            var buffer = reader.ReadBytes(length);
            return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
        }
    }
}
