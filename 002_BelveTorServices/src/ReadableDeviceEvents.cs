using System.Linq;

namespace BelveTor.Services
{
    #region DeviceDictionaryEventType
    // 
    // DictionaryAvailable:		This dictionary is understood by this version of software, and is correct for the connected sensor
    // DictionaryProtocolLow:	The dictionary protocol version received from the sensor is not understood by this version of software
    // DictionaryProtocolHigh:	The dictionary protocol version received from the sensor is not understood this version of software
    // DictionaryUnavailable:	The dictionary is either unknown or corrupt.  Something went wrong. 
    //							(note: this may never happen because the dictionary is part of the image)
    //

    public enum DeviceDictionaryEventType
    {
        /// <summary>
        /// Results of checking the sensor's dictionary; only DICTIONARY_AVAILABLE means it can be
        /// used.
        /// </summary>
        DICTIONARY_PROTOCOL_LOW = 0x00,
        DICTIONARY_PROTOCOL_HIGH = 0x01,
        DICTIONARY_RELEASE_TYPE_MISMATCH = 0x02,
        DICTIONARY_AVAILABLE = 0x03,
        DICTIONARY_PARSE_FAILED = 0x04,
        DICTIONARY_NOT_AVAILABLE = 0x05
    }

    #endregion
}
