/*
 * Holds one measurement result, a point plus a line given by a point and an angle, and decodes it
 * only from binary streams. When the device reports it, the result also carries a line segment and
 * RWC copies of the point, line and segment. OnSetValueFromStream writes the fields of the current
 * MeasureResult in place, and Transform then rewrites the point and line position, either from the
 * RWC copies or through the forward distance transform. Both ActualValue and PendingValue read the
 * same MeasureResult instance, so there is no separate pending copy and both sync hooks are empty.
 * Aggregate members 1 to 5 expose the point and the line, but only members 1 and 2 are advertised
 * to the math tool, data export and industrial protocols.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Serializers;

namespace BelveTor.Model.Values
{
public class MeasureResultValue : AggregateDataValue
{
    #region Initialization

    /// <summary>
    /// The feature flags are captured once here, and for every later decode they decide whether the
    /// stream starts with a calibration header. A null result object throws before anything is
    /// stored.
    /// </summary>
    public MeasureResultValue(bool isLocked,
                              MeasureResultObject measureResultObject,
                              uint instanceIndex,
                              ushort instanceLifeTimeID,
                              TransformSettings transformSettings,
                              FeatureFlags featureFlags)
        : base(isLocked,
               measureResultObject,
               instanceIndex,
               instanceLifeTimeID,
               transformSettings)
    {
        if (measureResultObject == null)
            throw new ArgumentNullException("MeasureResultObject");

        _MeasureResultObject = measureResultObject;
        _FeatureFlags = featureFlags;
    }
    #endregion

    #region Public Fields

    /// <summary>
    /// The setter raises a change only when the new value compares unequal to the current one. In
    /// this class only OnDataUnavailable goes through it, because decoding writes into the existing
    /// instance instead.
    /// </summary>
    public MeasureResult ActualValue
    {
        get { return _measureResult; }

        private set
        {
            if (_measureResult != value)
            {
                _measureResult = value;
                FirePropertyChanged("ActualValue");
            }
        }
    }

    /// <summary>
    /// This returns the same instance as ActualValue, so a write through either property shows
    /// through both.
    /// </summary>
    public MeasureResult PendingValue
    {
        get { return _measureResult; }
    }
    #endregion

    #region DataValue Overrides

    /// <summary>
    /// The fresh MeasureResult goes through the setter. VectorAnnotations listeners are notified as
    /// well, even if the setter saw no difference.
    /// </summary>
    protected override void OnDataUnavailable()
    {
        ActualValue = new MeasureResult();
        FirePropertyChanged("VectorAnnotations");
    }

    /// <summary>
    /// The layout comes in three parts. When the calibration flag is set, it starts with an 8-byte
    /// header of two ushorts and a uint, of which only the first (the version) is used. Five floats
    /// (20 bytes) follow, and then thirteen more floats (52 bytes) when the version is above 1.
    /// That makes 20 bytes without the flag, 28 with version 1 and 80 with version 2.
    /// streamLengthBytes is not checked.
    /// </summary>
    protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
    {
        if (isBinary)
        {
            // SupportsRWC is reset on every decode, so a stream without the header never keeps the
            // RWC state of an earlier message.
            SupportsRWC = false;
            if (_FeatureFlags.SupportsFeatureCalibration)
            {
                ushort version = streamReader.ReadUInt16();
                ushort calibrated = streamReader.ReadUInt16();
                uint dirtyCalibrations = streamReader.ReadUInt32();

                SupportsRWC = (version > 1);
            }
            // These assignments bypass the ActualValue setter and its change check. Only the
            // explicit notification at the end tells listeners.
            ActualValue.ResultPoint.X = streamReader.ReadSingle();
            ActualValue.ResultPoint.Y = streamReader.ReadSingle();
            ActualValue.ResultLine.Point.X = streamReader.ReadSingle();
            ActualValue.ResultLine.Point.Y = streamReader.ReadSingle();
            ActualValue.ResultLine.Angle = streamReader.ReadSingle();

            // The order here is fixed: the segment, then the RWC point, the RWC line and the RWC
            // segment. The reads must match this order exactly, or every later float is misread.
            if (SupportsRWC)
            {
                ActualValue.ResultLineSegment.Point1.X = streamReader.ReadSingle();
                ActualValue.ResultLineSegment.Point1.Y = streamReader.ReadSingle();
                ActualValue.ResultLineSegment.Point2.X = streamReader.ReadSingle();
                ActualValue.ResultLineSegment.Point2.Y = streamReader.ReadSingle();

                ActualValue.RWC_ResultPoint.X = streamReader.ReadSingle();
                ActualValue.RWC_ResultPoint.Y = streamReader.ReadSingle();
                ActualValue.RWC_ResultLine.Point.X = streamReader.ReadSingle();
                ActualValue.RWC_ResultLine.Point.Y = streamReader.ReadSingle();
                ActualValue.RWC_ResultLine.Angle = streamReader.ReadSingle();
                ActualValue.RWC_ResultLineSegment.Point1.X = streamReader.ReadSingle();
                ActualValue.RWC_ResultLineSegment.Point1.Y = streamReader.ReadSingle();
                ActualValue.RWC_ResultLineSegment.Point2.X = streamReader.ReadSingle();
                ActualValue.RWC_ResultLineSegment.Point2.Y = streamReader.ReadSingle();
            }

            // The result is transformed only when the base reports that incoming values are not
            // already transformed. Otherwise the decoded numbers are kept as they are.
            if (!IsTransformed)
                Transform(ActualValue);

            FirePropertyChanged("ActualValue");
            return true;
        }
        // A text stream always throws instead of returning false.
        throw new Exception("Set MeasureResultsValue via text stream is not supported");
    }

    /// <summary>
    /// This changes only the result point and the line point. The angle and the segments keep their
    /// decoded values. The RWC branch needs both SupportsRWC from this message and the base
    /// IsRWCCorrectedValue flag.
    /// </summary>
    private void Transform(MeasureResult measure)
    {
        if (SupportsRWC && IsRWCCorrectedValue)
        {
            measure.ResultPoint.X = measure.RWC_ResultPoint.X;
            measure.ResultPoint.Y = measure.RWC_ResultPoint.Y;
            measure.ResultLine.Point.X = measure.RWC_ResultLine.Point.X;
            measure.ResultLine.Point.Y = measure.RWC_ResultLine.Point.Y;
        }
        else
        {
            float t_x = 0f;
            float t_y = 0f;

            // distance transform only x & y components at this point
            if (Physicality != PhysicalityType.AGGREGATE_MEASURED_RESULT)
                return;

            // The forward DISTANCE transform writes into t_x and t_y, which are copied back into
            // the measure. The same temporaries are then reused for the line point. Any other
            // physicality has already returned, so its values stay raw.
            _TransformSettings.Transform(PhysicalityType.DISTANCE,
                                         measure.ResultPoint.X, measure.ResultPoint.Y,
                                         ref t_x, ref t_y,
                                         TransformSettings.Direction.FORWARD);
            measure.ResultPoint.X = t_x;
            measure.ResultPoint.Y = t_y;

            _TransformSettings.Transform(PhysicalityType.DISTANCE,
                                         measure.ResultLine.Point.X, measure.ResultLine.Point.Y,
                                         ref t_x, ref t_y,
                                         TransformSettings.Direction.FORWARD);
            measure.ResultLine.Point.X = t_x;
            measure.ResultLine.Point.Y = t_y;
        }
    }

    public override bool OnGetValueToStream(BinaryWriter streamWriter)
    {
        throw new Exception("MeasureResultsValue.OnGetValueToStream not supported");
    }

    protected override void OnSynchPendingToActual()
    {
    }

    protected override void OnSynchActualToPending()
    {
    }
    #endregion

    #region IAggregateDataValue implementation

    public override bool MemberSupportedByMathTool(int memberId)
    {
        // Only members 1 and 2 (result point X and Y) pass. Members 3 to 5 are mapped in
        // MemberMapFunction and ToString but are not advertised.
        if (memberId == 1 || memberId == 2) return true;
        return false;
    }

    public override bool MemberSupportedByDataExport(int memberId)
    {
        // Export and protocol support delegate here, so changing the member check above changes
        // all three at once.
        return MemberSupportedByMathTool(memberId);
    }

    public override bool MemberSupportedByIndustrialProtocols(int memberId)
    {
        return MemberSupportedByMathTool(memberId);
    }

    /// <summary>
    /// There is a single result, so index only travels into the AggregateValue and is not used to
    /// select anything. refName is looked up per member in the dictionary type definitions. An
    /// unknown id is logged and yields null.
    /// </summary>
    protected override AggregateValue? MemberMapFunction(int memberId, int index)
    {
        string refName = DictionaryObject.TypeDefs.SecondaryKey(memberId);

        switch (memberId)
        {
            case 1:
                return AggregateValue.FromFloat(ActualValue.ResultPoint.X, memberId, refName, index);

            case 2:
                return AggregateValue.FromFloat(ActualValue.ResultPoint.Y, memberId, refName, index);

            case 3:
                return AggregateValue.FromFloat(ActualValue.ResultLine.Point.X, memberId, refName, index);

            case 4:
                return AggregateValue.FromFloat(ActualValue.ResultLine.Point.Y, memberId, refName, index);

            case 5:
                return AggregateValue.FromFloat(ActualValue.ResultLine.Angle, memberId, refName, index);

            default: Log.ErrorFormat("Unknown member type: {0}", memberId);
                return null;
        }
    }
    #endregion

    #region string overrides

    public override string ToString(int index, int member)
    {
        // Only row 0 carries data. For example, (0,3) gives the line point X formatted with
        // Precision, while (1,3) and (0,0) both give an empty string.
        if (index != 0 || member == 0)
            return ""; //Header

        switch (member)
        {
            case 1:
                return ActualValue.ResultPoint.X.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 2:
                return ActualValue.ResultPoint.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 3:
                return ActualValue.ResultLine.Point.X.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 4:
                return ActualValue.ResultLine.Point.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 5:
                return ActualValue.ResultLine.Angle.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            default: Log.ErrorFormat("Unknown member type: {0}", member);
                return null;
        }
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        // These lines use default float formatting rather than Precision, and they leave out the
        // segment and the RWC values.
        sb.AppendFormat("Result Point:({0},{1})\r\n", _measureResult.ResultPoint.X, _measureResult.ResultPoint.Y);
        sb.AppendFormat("Result Line:({0},{1}) - ({2})\r\n", _measureResult.ResultLine.Point.X, _measureResult.ResultLine.Point.Y, _measureResult.ResultLine.Angle);
        return sb.ToString();
    }

    public override string FriendlyString
    {
        get
        {
            return ToString();
        }
    }
    #endregion

    #region Private Fields

    private readonly MeasureResultObject _MeasureResultObject;
    /// <summary>
    /// These flags decide, on every decode, whether the calibration header is present.
    /// </summary>
    private FeatureFlags _FeatureFlags;

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// This is the single instance behind both value properties until OnDataUnavailable replaces
    /// it.
    /// </summary>
    private MeasureResult _measureResult = new MeasureResult();

    #endregion
}
}
