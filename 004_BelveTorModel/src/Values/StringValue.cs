/*
 * Holds a string as an actual value from the sensor and a pending value edited locally, with
 * length limits that a binary read can refresh. OnSetValueFromStream sets the actual value from
 * either form, and PendingValue accepts only text within the limits. The two synch overrides copy
 * one value into the other through the properties, so events fire only on change.
 * OnGetValueToStream sends the pending text. The nested Rules struct offers a fuller check,
 * ValidateString, which adds case-insensitive uniqueness and IP address formats; the value's own
 * setters do not call it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Holds a String Object's Data. The binary form is a 32-bit length and that many UTF-8 bytes,
    /// optionally followed by the length limits; the text form is the bare text. Writes send the
    /// escaped form "{NNNNNNN:text}" so that text with spaces stays one argument.
    /// </summary>
    public class StringValue : DataValue, IDataValue<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Types

        /// <summary>
        /// What a string names, which decides the rules it is checked against.
        /// </summary>
        public enum StringType
        {
            Generic,
            ToolName,
            InspectionName,
            SensorName,
            SensorNameWide,
            /// <summary>
            /// The two address types are the only ones ValidateString treats differently; the
            /// others are checked on length and uniqueness alone.
            /// </summary>
            IpV4Address,
            IpV6Address
        }

        /// <summary>
        /// Outcome of checking a string against its rules.
        /// </summary>
        public enum ValidatorResult
        {
            Valid,
            TooShort,
            TooLong,
            NotUnique,
            InvalidFormat,
            NotImplemented
        }

        /// <summary>
        /// Length limits (in characters), and for names, whether the text must differ from the
        /// others of its kind.
        /// </summary>
        public struct Rules
        {
            public uint MinLength;
            public uint MaxLength;
            public StringType Type;
            public bool IsUnique;

            public Rules(uint minLength, uint maxLength, StringType type, bool isUnique)
            {
                MinLength = minLength;
                MaxLength = maxLength;
                Type = type;
                IsUnique = isUnique;
            }

            /// <summary>
            /// Checks the length, then uniqueness (ignoring case) against uniqueList, then the
            /// address format of the address types.
            /// </summary>
            public ValidatorResult ValidateString(string value, List<string> uniqueList)
            {
                // Null is checked as the empty string, so it passes when MinLength is 0, whereas
                // WithinLimits rejects null.
                string text = value ?? string.Empty;
                // Length counts UTF-16 characters, not the UTF-8 bytes the stream carries.
                if (text.Length < MinLength)
                {
                    return ValidatorResult.TooShort;
                }
                if (text.Length > MaxLength)
                {
                    return ValidatorResult.TooLong;
                }
                // Matching ignores case by ordinal comparison, so "Tool1" clashes with "TOOL1". A
                // list that still holds this value's own text makes it NotUnique.
                if (IsUnique && uniqueList != null)
                {
                    foreach (string other in uniqueList)
                    {
                        if (string.Equals(other, text, StringComparison.OrdinalIgnoreCase))
                        {
                            return ValidatorResult.NotUnique;
                        }
                    }
                }

                IPAddress address;
                switch (Type)
                {
                    case StringType.IpV4Address:
                        // IPAddress.TryParse alone accepts shortened forms such as "10.1" as IPv4;
                        // requiring four dot-separated parts rejects them.
                        if (text.Split('.').Length != 4 || !IPAddress.TryParse(text, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                        {
                            return ValidatorResult.InvalidFormat;
                        }
                        break;
                    case StringType.IpV6Address:
                        // Any text IPAddress parses as IPv6 passes, including shortened forms.
                        if (!IPAddress.TryParse(text, out address) || address.AddressFamily != AddressFamily.InterNetworkV6)
                        {
                            return ValidatorResult.InvalidFormat;
                        }
                        break;
                }

                return ValidatorResult.Valid;
            }
        }

        #endregion

        #region Ctor

        public StringValue(bool isLocked, StringObject stringObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, stringObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (stringObject == null)
            {
                throw new ArgumentNullException("stringObject");
            }

            _ActualValue = stringObject.DefaultValue;
            _PendingValue = stringObject.DefaultValue;
            // Negative bounds become 0, e.g. a lower bound of -1 gives MinLength 0; the limits
            // start as Generic and not unique.
            _Limits = new Rules((uint)Math.Max(0, stringObject.AllowedLength.Lower), (uint)Math.Max(0, stringObject.AllowedLength.Upper), StringType.Generic, false);
        }

        #endregion

        #region Values

        public string ActualValue
        {
            get { return _ActualValue; }
            private set
            {
                // An ordinal comparison, so only an actual change fires PropertyChanged.
                if (_ActualValue != value)
                {
                    _ActualValue = value;
                    FirePropertyChanged("ActualValue");
                }
            }
        }

        /// <summary>
        /// Text outside the length limits is ignored without an error.
        /// </summary>
        public string PendingValue
        {
            get { return _PendingValue; }
            set
            {
                // Null and out-of-range text fail WithinLimits and are dropped without an error.
                if (_PendingValue != value && WithinLimits(value))
                {
                    _PendingValue = value;
                    FirePropertyChanged("PendingValue");
                }
            }
        }

        public Rules Limits
        {
            get { return _Limits; }
            private set
            {
                _Limits = value;
                FirePropertyChanged("Limits");
            }
        }

        public bool WithinLimits(string candidate)
        {
            return candidate != null && candidate.Length >= _Limits.MinLength && candidate.Length <= _Limits.MaxLength;
        }

        protected override void OnSynchPendingToActual()
        {
            // Goes through the PendingValue setter, so an actual value outside the current limits
            // is not copied into pending.
            PendingValue = ActualValue;
        }

        protected override void OnSynchActualToPending()
        {
            // The private setter applies no limits, so the pending text always reaches actual.
            ActualValue = PendingValue;
        }

        public override void ForceNotificationActualValue()
        {
            FirePropertyChanged("ActualValue");
        }

        #endregion

        #region Stream

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // At least the four bytes of the length prefix must be present.
                if (streamLengthBytes < 4)
                {
                    throw new Exception("Not enough streamLengthBytes for String");
                }
                int length = streamReader.ReadInt32();
                // The length must fit in what remains after the prefix: with streamLengthBytes 10,
                // at most 6.
                if (length < 0 || length > streamLengthBytes - 4)
                {
                    throw new Exception(string.Format("Wrong string length: {0}", length));
                }
                // Set through ActualValue directly, so the limits are not applied to received
                // text.
                ActualValue = Encoding.UTF8.GetString(streamReader.ReadBytes(length));
                Log.DebugFormat("Binary String: {0}", ActualValue);

                if (HasLimits)
                {
                    // Size, version, then the minimum and maximum lengths; unknown bytes are skipped.
                    ushort size = streamReader.ReadUInt16();
                    streamReader.ReadUInt16(); // version
                    // Size includes its own two words: size 12 leaves 8 bytes for minimum and
                    // maximum, size 8 only the minimum, size 16 both plus 4 skipped bytes; a size
                    // under 4 reads nothing more.
                    int remain = size >= 4 ? size - 4 : 0;
                    // Rules is a struct, so this copy is edited and then assigned back once
                    // through Limits, firing a single event.
                    Rules limits = _Limits;
                    if (remain >= 4)
                    {
                        limits.MinLength = streamReader.ReadUInt32();
                        remain -= 4;
                    }
                    if (remain >= 4)
                    {
                        limits.MaxLength = streamReader.ReadUInt32();
                        remain -= 4;
                    }
                    if (remain > 0)
                    {
                        streamReader.ReadBytes(remain);
                    }
                    Limits = limits;
                }

                return true;
            }

            // Text form: the whole payload is the string, read as UTF-8.
            ActualValue = Encoding.UTF8.GetString(streamReader.ReadBytes(streamLengthBytes));
            Log.DebugFormat("Text String: {0}", ActualValue);
            return true;
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            byte[] text = Encoding.UTF8.GetBytes(_PendingValue ?? string.Empty);
            // The length is the UTF-8 byte count, zero-padded to seven digits: "héllo" is 6 bytes
            // and goes out as "{0000006:héllo}". A null pending value is sent as "{0000000:}".
            streamWriter.Write(Encoding.ASCII.GetBytes(string.Format("{{{0:D7}:", text.Length)));
            streamWriter.Write(text);
            streamWriter.Write(Encoding.ASCII.GetBytes("}"));
            return true;
        }

        #endregion

        public override string ToString()
        {
            // Returns ActualValue as it is, null included.
            return ActualValue;
        }

        #region Member Variables

        private string _ActualValue;
        private string _PendingValue;
        /// <summary>
        /// Replaced only as a whole through Limits; it starts from the object's allowed length.
        /// </summary>
        private Rules _Limits;

        #endregion
    }
}
