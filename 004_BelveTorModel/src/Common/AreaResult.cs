/*
 * Holds one area's measurements: its index, its streak range, its centroid in plain and RWC
 * coordinates, its pixel area and, optionally, a full set of shape statistics. The constructor
 * used decides HasStatistics, and ToString(memberID) checks that flag to return null for statistic
 * members when only the basic fields exist. Numbers are formatted with the decimal digit count
 * from the attached TransformSettings, or zero digits when none is attached. The largest and
 * smallest flags are set after construction by separate calls, and only the two Set calls raise
 * PropertyChanged.
 */
using System.ComponentModel;
using BelveTor.Common.Extensions;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    public class AreaResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Header text of an area table: the name of its first member, the area index.
        /// </summary>
        public const string AREA_INDEX = "AREA_INDEX";

        /// <summary>
        /// Becomes true only through the full statistics constructor or the public setter; while it
        /// is false, ToString returns null for every statistic member.
        /// </summary>
        private bool _HasStatistics = false;
        private uint _AreaIndex = 0;
        private uint _StreakStartIndex = 0;
        private uint _StreakCount = 0;
        /// <summary>
        /// Stays null after the settings-only constructor, so it must be assigned before ToString
        /// is asked for a centroid member, because ToString reads Centroid.X and Y directly.
        /// </summary>
        private XYPoint _Centroid = null;
        private XYPoint _CentroidRWC = null;
        /// <summary>
        /// Public and held by reference; it supplies the digit count for Precision and ToString,
        /// and a null value means zero decimal digits.
        /// </summary>
        public TransformSettings transformSettings = null;
        private float _PixelArea = 0;

        //End of Area member and MDF defined Struct Start of Statistics
        private float _Perimeter = 0;
        private float _Eccentricity = 0;
        private float _Compactness = 0;
        private float _MinorAxisLength = 0;
        private float _MajorAxisLength = 0;
        private float _MajorAxisAngle = 0;
        private float _RadiusRangeUpper = 0;
        private float _RadiusRangeLower = 0;
        /// <summary>
        /// With the settings-only constructor these points stay null; the basic constructor sets
        /// them to (0,0). The bounding-box position properties read them directly, so they need
        /// non-null points.
        /// </summary>
        private XYPoint _MinimumRadiusCenter = null;
        private XYPoint _MaximumRadiusCenter = null;
        private XYPoint _MinimumRadiusCenterRWC = null;
        private XYPoint _MaximumRadiusCenterRWC = null;
        private XYPoint _BoundingBoxTopLeft = null;
        private XYPoint _BoundingBoxBottomRight = null;
        private XYPoint _BoundingBoxTopLeftRWC = null;
        private XYPoint _BoundingBoxBottomRightRWC = null;
        private bool _IsLargest = false;
        private bool _IsSmallest = false;

        /// <summary>
        /// Creates an empty result bound to transform settings; the numeric fields keep their zero
        /// initializers and the points stay null until they are set through properties.
        /// </summary>
        public AreaResult(TransformSettings paramTransformSettings) : base()
        {
            transformSettings = paramTransformSettings;
        }

        /// <summary>
        /// Example: with PrecisionDecimalDigits set to 3, values print with 3 decimals; with no
        /// settings attached, they print with 0.
        /// </summary>
        public int Precision
        {
            get {return (transformSettings != null) ? transformSettings.PrecisionDecimalDigits : 0; }
        }

        /// <summary>
        /// Basic form: the statistics are zeroed, each point gets its own new (0,0) instance, and
        /// transformSettings stays null, so values print with zero decimals unless the public field
        /// is assigned later.
        /// </summary>
        public AreaResult(uint areaIndex,
             uint streakStartIndex,
             uint streakCount,
             XYPoint centroid,
             XYPoint centroidRWC,
             float pixelArea) : base()
        {
            _HasStatistics = false;

            _AreaIndex = areaIndex;
            _StreakStartIndex = streakStartIndex;
            _StreakCount = streakCount;
            _Centroid = centroid;
            _CentroidRWC = centroidRWC;
            _PixelArea = pixelArea;

            _Perimeter = 0;
            _Eccentricity = 0;
            _Compactness = 0;
            _MinorAxisLength = 0;
            _MajorAxisLength = 0;
            _MajorAxisAngle = 0;
            _RadiusRangeLower = 0;
            _RadiusRangeUpper = 0;
            _MinimumRadiusCenter = new XYPoint(0,0);
            _MaximumRadiusCenter = new XYPoint(0, 0);
            _MinimumRadiusCenterRWC = new XYPoint(0, 0);
            _MaximumRadiusCenterRWC = new XYPoint(0, 0);
            _BoundingBoxTopLeft = new XYPoint(0, 0);
            _BoundingBoxTopLeftRWC = new XYPoint(0, 0);
            _BoundingBoxBottomRight = new XYPoint(0, 0);
            _BoundingBoxBottomRightRWC = new XYPoint(0, 0);
        }

        /// <summary>
        /// Full form: sets HasStatistics to true and stores the given point objects themselves
        /// rather than copies; transformSettings stays null here as well.
        /// </summary>
        public AreaResult(uint areaIndex,
             uint streakStartIndex,
             uint streakCount,
             XYPoint centroid,
             XYPoint centroidRWC,
             float pixelArea,
             float perimeter,
             float eccentricity,
             float compactness,
             float minorAxisLength,
             float majorAxisLength,
             float majorAxisAngle,
             float radiusRangeLower,
             float radiusRangeUpper,
             XYPoint minimumRadiusCenter,
             XYPoint maximumRadiusCenter,
             XYPoint minimumRadiusCenterRWC,
             XYPoint maximumRadiusCenterRWC,
             XYPoint boundingBoxTopLeft,
             XYPoint boundingBoxBottomRight,
             XYPoint boundingBoxTopLeftRWC,
             XYPoint boundingBoxBottomRightRWC) : base()
        {
            _HasStatistics = true;

            _AreaIndex = areaIndex;
            _StreakStartIndex = streakStartIndex;
            _StreakCount = streakCount;
            _Centroid = centroid;
            _CentroidRWC =centroidRWC;
            _PixelArea = pixelArea;
            _Perimeter = perimeter;
            _Eccentricity = eccentricity;
            _Compactness = compactness;
            _MinorAxisLength = minorAxisLength;
            _MajorAxisLength = majorAxisLength;
            _MajorAxisAngle = majorAxisAngle;
            _RadiusRangeLower = radiusRangeLower;
            _RadiusRangeUpper = radiusRangeUpper;
            _MinimumRadiusCenter = minimumRadiusCenter;
            _MaximumRadiusCenter = maximumRadiusCenter;
            _MinimumRadiusCenterRWC = minimumRadiusCenterRWC;
            _MaximumRadiusCenterRWC = maximumRadiusCenterRWC;
            _BoundingBoxTopLeft = boundingBoxTopLeft;
            _BoundingBoxBottomRight = boundingBoxBottomRight;
            _BoundingBoxTopLeftRWC = boundingBoxTopLeftRWC;
            _BoundingBoxBottomRightRWC = boundingBoxBottomRightRWC;
        }

        /// <summary>
        /// Sets only the smallest flag and leaves IsLargest as it is, so a result can carry both
        /// flags at once.
        /// </summary>
        public void SetSmallest()
        {
            _IsSmallest = true;
            FirePropertyChanged("IsSmallest");
        }
        public void SetLargest()
        {
            _IsLargest = true;
            FirePropertyChanged("IsLargest");
        }
        /// <summary>
        /// Clears both flags together but raises no PropertyChanged event, unlike SetSmallest and
        /// SetLargest.
        /// </summary>
        public void SetSmallestLargestFalse()
        {

            _IsLargest = _IsSmallest = false;
        }
        #region Get and Set Properties
        public bool HasStatistics
        {
            get { return _HasStatistics; }
            set { _HasStatistics = value; }
        }

        public uint AreaIndex
        {
            get { return _AreaIndex; }
            set { _AreaIndex = value; }
        }

        public uint StreakStartIndex
        {
            get { return _StreakStartIndex; }
            set { _StreakStartIndex = value; }
        }

        public uint StreakCount
        {
            get { return _StreakCount; }
            set { _StreakCount = value; }
        }

        public XYPoint Centroid
        {
            get { return _Centroid; }
            set {  _Centroid = value; }
        }

        public XYPoint CentroidRWC
        {
            get { return _CentroidRWC; }
            set { _CentroidRWC = value; }
        }

        public float PixelArea
        {
            get { return _PixelArea; }
            set { _PixelArea = value; }
        }

        public float Perimeter
        {
            get { return _Perimeter; }
            set { _Perimeter = value; }
        }

        public float Eccentricity
        {
            get { return _Eccentricity; }
            set { _Eccentricity = value; }
        }

        public float Compactness
        {
            get { return _Compactness; }
            set { _Compactness = value; }
        }

        public float MinorAxisLength
        {
            get { return _MinorAxisLength; }
            set { _MinorAxisLength = value; }
        }

        public float MajorAxisLength
        {
            get { return _MajorAxisLength; }
            set { _MajorAxisLength = value; }
        }

        public float MajorAxisAngle
        {
            get { return _MajorAxisAngle; }
            set { _MajorAxisAngle = value; }
        }

        public float RadiusRangeUpper
        {
            get { return _RadiusRangeUpper; }
            set { _RadiusRangeUpper = value; }
        }

        public float RadiusRangeLower
        {
            get { return _RadiusRangeLower; }
            set { _RadiusRangeLower = value; }
        }

        public XYPoint MinimumRadiusCenter
        {
            get { return _MinimumRadiusCenter; }
            set { _MinimumRadiusCenter = value; }
        }

        public XYPoint MaximumRadiusCenter
        {
            get { return _MaximumRadiusCenter; }
            set { _MaximumRadiusCenter = value; }
        }

        public XYPoint MinimumRadiusCenterRWC
        {
            get { return _MinimumRadiusCenterRWC; }
            set { _MinimumRadiusCenterRWC = value; }
        }

        public XYPoint MaximumRadiusCenterRWC
        {
            get { return _MaximumRadiusCenterRWC; }
            set { _MaximumRadiusCenterRWC = value; }
        }

        public XYPoint BoundingBoxTopLeft
        {
            get { return _BoundingBoxTopLeft; }
            set { _BoundingBoxTopLeft = value; }
        }

        public XYPoint BoundingBoxBottomRight
        {
            get { return _BoundingBoxBottomRight; }
            set { _BoundingBoxBottomRight = value; }
        }

        public XYPoint BoundingBoxTopLeftRWC
        {
            get { return _BoundingBoxTopLeftRWC; }
            set { _BoundingBoxTopLeftRWC = value; }
        }

        public XYPoint BoundingBoxBottomRightRWC
        {
            get { return _BoundingBoxBottomRightRWC; }
            set { _BoundingBoxBottomRightRWC = value; }
        }

        /// <summary>
        /// These flatten the bounding-box corners into separate coordinates, reading the corner
        /// points without a null check.
        /// </summary>
        public double TopLeftBoundingBoxPositionX
        {
            get { return BoundingBoxTopLeft.X; }
        }

        public double TopLeftBoundingBoxPositionY
        {
            get { return BoundingBoxTopLeft.Y; }
        }

        public double BottomRightBoundingBoxPositionX
        {
            get { return BoundingBoxBottomRight.X; }
        }

        public double BottomRightBoundingBoxPositionY
        {
            get { return BoundingBoxBottomRight.Y; }
        }

        /// <summary>
        /// Read-only; changed only through SetSmallest and SetSmallestLargestFalse.
        /// </summary>
        public bool IsSmallest
        {
            get { return _IsSmallest; }
        }
        public bool IsLargest
        {
            get { return _IsLargest; }
        }
        #endregion

        #region ToString methods
        /// <summary>
        /// Formats one member chosen by an AreaMemberTypeIds id. The first switch covers the basic
        /// members, which are available in every result. Any other id falls through to the
        /// HasStatistics check, which returns null when only basic data exists. The second switch
        /// returns null for ids it does not know. Example: AF_PERIMETER on a result from the basic
        /// constructor yields null, while AF_PIXELAREA yields the formatted area.
        /// </summary>
        public string ToString(int memberID)
        {
            // Computed the same way as Precision, so the cases that use either one get the same
            // digit count.
            int decimalPrecision=0;
            if (transformSettings != null)
            {
                decimalPrecision = transformSettings.PrecisionDecimalDigits;
            }
            switch (memberID)
            {
                // Index and streak values are unsigned integers and print without decimal
                // formatting.
                case AreaMemberTypeIds.AF_AREAINDEX :
					return AreaIndex.ToString();
                case AreaMemberTypeIds.AF_STREAKSTARTINDEX :
					return StreakStartIndex.ToString();
                case AreaMemberTypeIds.AF_STREAKCOUNT :
					return StreakCount.ToString();
                case AreaMemberTypeIds.AF_CENTROIDX :
					return Centroid.X.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_CENTROIDY :
					return Centroid.Y.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_PIXELAREA :
					return PixelArea.ToStringForDisplay(decimalPrecision: Precision);
            }
            // Statistic ids reach this check only after the basic switch found no match.
            if(!HasStatistics)
            {
               return null;
            }

            switch (memberID)
            {
                case AreaMemberTypeIds.AF_PERIMETER :
					return Perimeter.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_ECCENTRICITY :
					return Eccentricity.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_COMPACTNESS :
					return Compactness.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_MINORAXISLENGTH :
					return MinorAxisLength.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_MAJORAXISLENGTH :
					return MajorAxisLength.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_MAJORAXISANGLE :
					return MajorAxisAngle.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_RADIUSMAXIMUM :
					return RadiusRangeUpper.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_RADIUSMINIMUM :
					return RadiusRangeLower.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_MINROI_CENTERX :
					return MinimumRadiusCenter.X.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_MINROI_CENTERY :
					return MinimumRadiusCenter.Y.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_MAXROI_CENTERX :
					return MaximumRadiusCenter.X.ToStringForDisplay(decimalPrecision: Precision);
                case AreaMemberTypeIds.AF_MAXROI_CENTERY :
					return MaximumRadiusCenter.Y.ToStringForDisplay(decimalPrecision: decimalPrecision);
                case AreaMemberTypeIds.AF_BOUNDINGBOX_TOPLEFTX :
					return BoundingBoxTopLeft.X.ToStringForDisplay(decimalPrecision: decimalPrecision);
                case AreaMemberTypeIds.AF_BOUNDINGBOX_TOPLEFTY :
					return BoundingBoxTopLeft.Y.ToStringForDisplay(decimalPrecision: decimalPrecision);
                case AreaMemberTypeIds.AF_BOUNDINGBOX_BOTTOMRIGHTX :
					return BoundingBoxBottomRight.X.ToStringForDisplay(decimalPrecision: decimalPrecision);
                case AreaMemberTypeIds.AF_BOUNDINGBOX_BOTTOMRIGHTY :
					return BoundingBoxBottomRight.Y.ToStringForDisplay(decimalPrecision: decimalPrecision);
                // An unknown id gives null rather than an exception.
                default :
                    return null;
            }
        }
        #endregion

        #region Heartbeat: PropertyChanged Event Helpers

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void FirePropertyChanged(string propertyID)
        {
            PropertyChangedEventHandler hdlr = PropertyChanged;
            if (hdlr != null)
                hdlr(this, new PropertyChangedEventArgs(propertyID));
        }

        #endregion
    }
}
