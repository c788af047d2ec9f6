/*
 * Holds a time span counted in whole seconds, with two copies: ActualValue, which is filled from
 * the stream the sensor sends, and PendingValue, which is what gets written back. Reading takes
 * either a 4-byte unsigned count or ASCII decimal text. Writing always emits PendingValue as
 * decimal text. The base class's sync hooks copy one copy onto the other.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A time span counted in seconds (e.g. the sensor's up time). The binary form is a 32-bit
    /// count of seconds, the text form the count in decimal.
    /// </summary>
    public class TimeStampValue : DataValue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TimeStampValue(bool isLocked, TimeStampObject timeStampObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, timeStampObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (timeStampObject == null)
            {
                throw new ArgumentNullException("timeStampObject");
            }
        }

        public TimeSpan ActualValue
        {
            get { return _ActualValue; }
            private set
            {
                // Only a real change raises PropertyChanged, so reading the same count twice
                // notifies listeners once.
                if (_ActualValue != value)
                {
                    _ActualValue = value;
                    FirePropertyChanged("ActualValue");
                }
            }
        }

        public TimeSpan PendingValue
        {
            get { return _PendingValue; }
            set
            {
                if (_PendingValue != value)
                {
                    _PendingValue = value;
                    FirePropertyChanged("PendingValue");
                }
            }
        }

        protected override void OnSynchPendingToActual()
        {
            PendingValue = ActualValue;
        }

        protected override void OnSynchActualToPending()
        {
            ActualValue = PendingValue;
        }

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // ReadUInt32 needs four bytes. A shorter stream is rejected here, before any byte
                // is consumed.
                if (streamLengthBytes < 4)
                {
                    throw new Exception("Not enough streamLengthBytes for TimeStamp");
                }
                // BinaryReader reads the count little-endian. For example, a count of 90 gives
                // 00:01:30.
                ActualValue = TimeSpan.FromSeconds(streamReader.ReadUInt32());
            }
            else
            {
                // The whole given length is taken as ASCII text and parsed as an unsigned number.
                // "90" gives 00:01:30, while text with non-digits or a negative sign makes Convert
                // throw.
                ActualValue = TimeSpan.FromSeconds(Convert.ToUInt32(Encoding.ASCII.GetString(streamReader.ReadBytes(streamLengthBytes))));
            }
            Log.DebugFormat("TimeStamp: {0}", ActualValue);
            return true;
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            // The uint cast drops the fraction of a second. For example, 90.7 seconds is written
            // as the characters "90".
            streamWriter.Write(((uint)_PendingValue.TotalSeconds).ToString().ToCharArray());
            return true;
        }

        public override string ToString()
        {
            return ActualValue.ToString();
        }

        private TimeSpan _ActualValue;
        private TimeSpan _PendingValue;
    }
}
