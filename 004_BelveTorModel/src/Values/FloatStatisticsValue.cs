using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.ObjectModel;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Holds a Float Channel's Data.
    /// </summary>
    public class FloatStatisticsValue : DataValue
    {
        /// <summary>
        /// Standard Logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Standard Members

        /// <summary>
        /// The Dictionary Object that is the View's Model Source.
        /// </summary>
        private readonly FloatStatisticsObject _FloatStatisticsObject;

        #endregion

        /// <summary>
        /// Actual Value. Backing variable.
        /// </summary>
        private readonly ObservableCollection<StatisticsEntry> _ActualValue = new ObservableCollection<StatisticsEntry>();

        #region Ctor

        /// <summary>
        /// Standard Ctor.
        /// </summary>
        /// <param name="isLocked">Determines if the value can be considered locked from external updates (i.e. the user is in the process of editing the value.</param>
        /// <param name="floatStatisticsObject">Object via which the raw and/or physical forms of data can be presented.</param>
        /// <param name="instanceIndex">Index of the instance that will be conveyed in the wrapper</param>
        /// <param name="instanceLifeTimeID">The ID of a life time of that insatnce.</param>
        /// <param name="transformSettings">Transform Settings For The Data Items.</param>
        public FloatStatisticsValue(bool isLocked, FloatStatisticsObject floatStatisticsObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings) : base(isLocked, floatStatisticsObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (floatStatisticsObject == null)
            {
                throw new ArgumentNullException("floatStatisticsObject");
            }
            _FloatStatisticsObject = floatStatisticsObject;
        }

        #endregion

        /// <summary>
        /// The statistics bins of the actual value.
        /// </summary>
        public ObservableCollection<StatisticsEntry> ActualValue
        {
            get { return _ActualValue; }
        }

        /// <summary>
        /// The Scale.
        /// </summary>
        public string Scale
        {
            get { return _FloatStatisticsObject.Scale; }
        }

        /// <summary>
        /// Update method that is typically used when data comes from network/file.
        /// </summary>
        /// <param name="streamReader">streamReader for the network binary stream.</param>
        /// <param name="streamLengthBytes">length of the byte array that holds the value.</param>
        /// <param name="isBinary">If operations can be conducted in a binary mode.</param>
        /// <returns>true if the value is successfully "gotten" from the raw source.</returns>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // The fixed header is 28 bytes: two groups of 16-bit, 16-bit and 32-bit fields,
                // then the 32-bit bin count and two floats. Returning here leaves the stream
                // unread.
                if (streamLengthBytes < 28)
                {
                    return false;
                }
                // These header fields are read only to move the reader on to the bin bytes; their
                // values are not kept.
                streamReader.ReadUInt16();
                streamReader.ReadUInt16();
                streamReader.ReadUInt32();
                
                streamReader.ReadUInt16();
                streamReader.ReadUInt16();
                streamReader.ReadUInt32();
                
                var numberOfBins = streamReader.ReadUInt32();
                streamReader.ReadSingle();
                streamReader.ReadSingle();

                // The bins follow the 28-byte header at one byte each, so 10 bins need at least 38
                // bytes. The sum is taken as long so a large bin count cannot wrap around. When
                // this check fails, the header has already been read from the stream.
                if (streamLengthBytes < 28L + numberOfBins)
                {
                    return false;
                }

                // Entries are rebuilt only when the bin count changes, so a stream with the same
                // count updates the existing entries in place.
                if (_ActualValue.Count != numberOfBins)
                {
                    _ActualValue.Clear();
                    for (var i = 0; i < numberOfBins; i++)
                    {
                        _ActualValue.Add(new StatisticsEntry());
                    }
                }

                // Each bin takes exactly one byte, in collection order.
                for (var i = 0; i < numberOfBins; i++)
                {
                    _ActualValue[i].Update(streamReader.ReadByte());
                }

                // Raised once after all bins are read, whether or not any bin changed.
                FirePropertyChanged("ActualValue");

                OnUpdateUnitsTextKey();
                return true;
            }

            // Text input throws instead of returning false.
            throw new Exception("Unsupported ASCII channel get for FloatStatisticsValue");
        }

        /// <summary>
        /// Get a value out to a stream.
        /// </summary>
        /// <param name="streamWriter">streamWriter for the binary stream.</param>
        /// <returns>true if the state can be completely represented by the stream.</returns>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            // Always false, so this value is never written to a stream.
            return false;
        }

        /// <summary>
        /// Synchs the pending value out to the actual value.
        /// </summary>
        protected override void OnSynchPendingToActual() 
        {
        }

        /// <summary>
        /// Synchs the actual value out to the pending value.
        /// </summary>
        protected override void OnSynchActualToPending()
        {
        }


        /// <summary>
        /// X.ToString()
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Clear();
            builder.AppendLine(string.Format("Bins:{0}", ActualValue.Count));
            // With 200 or more bins only the count line is produced. Each bin prints as one
            // character. A history minimum takes precedence over a history maximum, and both take
            // precedence over the active mark.
            if (ActualValue.Count < 200)
            {
                foreach (var entry in ActualValue)
                {
                    if (entry.IsHistoryMinimum)
                    {
                        builder.Append("<");
                    }
                    else if (entry.IsHistoryMaximum)
                    {
                        builder.Append(">");
                    }
                    else if (entry.IsActive)
                    {
                        builder.Append("#");
                    }
                    else
                    {
                        builder.Append("_");
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Just what the name implies.
        /// Indicates the ToString() creates a Friendly interperation of the value otherwise it returns the value without any transformations/enumerations/etc.
        /// </summary>
        public override string FriendlyString
        {
            get
            {
                return ToString();
            }
        }
    }
}
