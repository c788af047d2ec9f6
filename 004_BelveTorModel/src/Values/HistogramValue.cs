using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using log4net;
using System;

using BelveTor.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One bin of a HistogramValue
    /// </summary>
    public class HistogramPoint : INotifyPropertyChanged
    {
        /// <summary>
        /// Very simple implementation of INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first so that a subscriber removed between the null
        /// check and the call cannot cause a null reference.
        /// </summary>
        public void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler lPropertyChanged = PropertyChanged;
            if (lPropertyChanged != null)
                lPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private readonly HistogramValue _ParentHistogram = null;
        private readonly int            _BinIndex        = 0;
        private uint                    _BinCount        = 0;

        public HistogramPoint(HistogramValue parentHistogram, int binIndex)
        {            
            _ParentHistogram = parentHistogram;
            _BinIndex        = binIndex;
        }

        public int BinIndex
        {
            get { return _BinIndex; }
        }
        public uint BinCount
        {
            get { return _BinCount; }
            // Setting the count raises no event; the caller must fire BinCount, BinPercent and
            // BinPercentNormalized itself.
            set { _BinCount = value; }
        }
        public double BinPercent
        {
            get 
            {
                // A zero total gives 0 % instead of dividing by zero.
                if (_ParentHistogram.TotalPixels > 0 )
                    return (100.0 * Convert.ToDouble(_BinCount) / Convert.ToDouble(_ParentHistogram.TotalPixels));
                return 0.0;
            }
        }
        public double BinPercentNormalized
        {
            get 
            {
                // Normalize the histogram plot values. If the HistogramValue was using
                // 'BinPercent' to create a BarGraph, than the resulting graph would be
                // very short and mostly just noise. 'BarGraph' has it's own normalize function
                // but the normalizing building into HistogramValues seems better.
                if (_ParentHistogram.LargestBinCount > 0 && _BinCount > 0)
                {
                    double lPercent = Convert.ToDouble(BinCount) / Convert.ToDouble(_ParentHistogram.LargestBinCount);
                    double lPercentInOf100 = 100.0 * lPercent;
                    // LargestBinCount can be scaled below the real peak, so ratios above 1 happen
                    // and are clamped to 100. Non-empty bins are raised to at least 2 so they stay
                    // visible.
                    if (lPercentInOf100 > 100.0)
                        lPercentInOf100 = 100.0;
                    else if (lPercentInOf100 < 2.0)
                        lPercentInOf100 = 2.0;
                    return lPercentInOf100;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Garbage collection
        /// </summary>
        public void Dispose()
        {
            this.PropertyChanged = null;
        }
    }

    /// <summary>
    /// Model class for HistogramValue
    /// </summary>
    public class HistogramValue : DataValue, INotifyPropertyChanged
    {
        /// <summary>
        /// The actual number of bins in the mockup changed from 32 to 256 for Raven
        /// </summary>
        public static readonly int HISTOGRAM_POINTS = 256;

        /// <summary>
        /// Private backing store for the Histogram Dictionary Object
        /// </summary>
        private readonly HistogramObject _HistogramObject = null;

        private uint _TotalPixels = 0;
        private uint _LargestBinCount = 0;  


        /// <summary>
        /// Our collection of bins.
        /// </summary>
        private readonly ObservableCollection<HistogramPoint> _HistogramCollection = new ObservableCollection<HistogramPoint>();
        /// <summary>
        /// The array and the observable collection hold the same point objects, so updating a point
        /// through the array also updates the bound collection.
        /// </summary>
        private readonly HistogramPoint[] _HistogramPoints = new HistogramPoint[HISTOGRAM_POINTS];

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isLocked">Specifies hardware write protected</param>
        /// <param name="histogramObject">A valid InfoType value</param>
        /// <param name="instanceIndex">A valid Instance ID</param>
        /// <param name="instanceLifeTimeID">A valid Instance Lifetime ID</param>
        /// <param name="transformSettings">A transformation if one is needed</param>
        public HistogramValue(bool isLocked, HistogramObject histogramObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, histogramObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (histogramObject == null)
                throw new ArgumentNullException("histogramObject");
            _HistogramObject = histogramObject;
            for (int i = 0; i < HISTOGRAM_POINTS; i++)
            {
                // Each point keeps a reference back to this histogram so it can read the total and
                // the largest bin count.
                _HistogramPoints[i] = new HistogramPoint(this, i);
                // Jumpstart the binding. Needed for MockUp Controller. 
                _HistogramCollection.Add(_HistogramPoints[i]);                 
            }
        }

        /// <summary>
        /// The bins of the histogram
        /// </summary>
        public ObservableCollection<HistogramPoint> HistogramCollection
        {
            get { return _HistogramCollection; }
        }

        public uint TotalPixels
        {
            get { return _TotalPixels; }
        }


        /// <summary>
        /// Saves the highest on screen bin count. Help normalize a bar chart display.
        /// I still left 'HistogramPoint.BinPercentNormalized' just in case I need
        /// to mess w/ this normalization later. For example, I don't have to scale the
        /// bargraph to 100mm now, but maybe someone might want that.
        /// </summary>
        public uint LargestBinCount
        {
            get { return _LargestBinCount; }
        }

        /// <summary>
        /// Clears all bins when no data is available
        /// </summary>
        protected override void OnDataUnavailable()
        {
            _TotalPixels = 0;
            _LargestBinCount = 0;

            this.FirePropertyChanged("TotalPixels");
            this.FirePropertyChanged("LargestBinCount");

            for (int i = 0; i < HISTOGRAM_POINTS; i++)
            {
                _HistogramPoints[i].BinCount = 0;
                _HistogramPoints[i].FirePropertyChanged("BinCount");
                _HistogramPoints[i].FirePropertyChanged("BinPercent");
                _HistogramPoints[i].FirePropertyChanged("BinPercentNormalized");
            }
            this.FirePropertyChanged("HistogramCollection");
        }

        /// <summary>
        /// When a response is detected, the value needs to be picked out of the stream as an ASCII string or a binary value.
        /// </summary>
        /// <param name="streamReader">Stream that is the response</param>
        /// <param name="streamLengthBytes">Number of bytes available</param>
        /// <param name="isBinary">determine if string or binary data</param>
        /// <returns>true if the value has been fetched and stored, false if there was some problem</returns>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            ushort version = 0;
            short type = 0;
            uint lBinCount;
            uint total_count = 0;
            uint loopstopPeak = 0;
            uint loopstopValue = 0;

            //         HistogramStruct
            //		{
            //    			uint16_t version = HISTOGRAM_CURRENT_VERSION;
            //    			int16_t type = DATA_INT32;
            //const uint32_t loopstop = 256;
            //    			uint32_t histogramData[loopstop];
            //			} 
            if (streamReader == null)
                throw new ArgumentNullException("streamReader");

            if (isBinary == false)
                throw new System.Exception("HistogramValue.OnSetValueFromStream(ASCII) is not supported");

            // The length must be exact: 2 + 2 + 256 * 4 = 1028 bytes. Any other length is rejected
            // before anything is read.
            if (streamLengthBytes != (sizeof(ushort) + sizeof(short) + (HISTOGRAM_POINTS * sizeof(uint))))
                throw new System.Exception("HistogramDataValue.OnSetValueFromStream() streamLengthBytes invalid");

            version = streamReader.ReadUInt16();
            type = streamReader.ReadInt16();

            if (version != 1)
                throw new System.Exception("HistogramDataValue.OnSetValueFromStream() version invalid");
            if (type != 1/*DATA_INT32*/)
                throw new System.Exception("HistogramDataValue.OnSetValueFromStream() type invalid");

            for (int i = 0; i < HISTOGRAM_POINTS; i++)
            {
                lBinCount = streamReader.ReadUInt32();
                // The uint sum wraps silently if the bins add up to more than 4294967295.
                total_count += lBinCount;

                // Tracks the last two rising maxima, not the true second-largest bin. For the bins
                // 5, 100, 50 the result is peak 5 and largest 100.
                if (lBinCount > loopstopValue)
                {
                    loopstopPeak = loopstopValue;
                    loopstopValue = lBinCount;
                }
                _HistogramPoints[i].BinCount = lBinCount;
            }
            _TotalPixels = total_count;
            _LargestBinCount = loopstopValue;

            if (loopstopPeak > 0)
            {
                // When the largest bin is at least three times the previous maximum, the scale is
                // reduced. For 1000 and 100: offset 10, divisor 10 * 7 / 10 = 7, so the scale
                // becomes 142 and tall bins clamp at 100 %.
                uint offsetValue = (_LargestBinCount / loopstopPeak);
                if (offsetValue >= 3)
                {
                    _LargestBinCount = (_LargestBinCount / ((offsetValue * 7) / 10));
                }

            }

            // Events fire only after every bin is stored, so the computed percentages never mix
            // old and new data.
            FirePropertyChanged("TotalPixels");
            FirePropertyChanged("LargestBinCount");

            for (int i = 0; i < HISTOGRAM_POINTS; i++)
            {
                _HistogramPoints[i].FirePropertyChanged("BinCount");
                _HistogramPoints[i].FirePropertyChanged("BinPercent");
                _HistogramPoints[i].FirePropertyChanged("BinPercentNormalized");
            }
            FirePropertyChanged("HistogramCollection");

            return true;
        }

        /// <summary>
        /// Histogram data is not sent to the drive.
        /// </summary>
        /// <param name="streamWriter">the writer to send the value to</param>
        /// <returns>returns true if there is something available to send, false if not</returns>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            return false;
        }

        /// <summary>
        /// Synchronizes the value to send to the drive with what the drive currently has
        /// </summary>        
        protected override void OnSynchPendingToActual()
        {
        }

        /// <summary>
        /// After a write to the drive this updates what we have in memory to the same as what we have in the drive
        /// </summary>
        protected override void OnSynchActualToPending()
        {
        }

        /// <summary>
        /// Text shown for the histogram value
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {

            return "Histogram data is binary";
        }
        public override string FriendlyString
        {
            get { return "Histogram data is binary"; }
        }

        /// <summary>
        /// Garbage collection
        /// </summary>
        public override void Dispose()
        {
            foreach (HistogramPoint point in _HistogramPoints)
            {
                point.Dispose();
            }
            base.Dispose();
        }
    }

}
