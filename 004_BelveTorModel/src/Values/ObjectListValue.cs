/*
 * Holds a list of detected objects, each with a position and width in image and path coordinates,
 * a polarity and, in streams whose version exceeds 1, RWC positions. OnSetValueFromStream decodes
 * a count-prefixed binary record list, passes each record through Transform and rebuilds
 * ActualValue; text input is rejected. ActualValue and PendingValue are two list instances kept
 * for the whole lifetime of the object. Their contents are replaced through Copy, so a list
 * obtained from a getter follows later updates. OnGetValueToStream writes the pending list as
 * parenthesized text, with the record shape chosen by the SupportsRWC state left by the last
 * decode. Aggregate access uses zero-based item indexes, while ToString(index, member) treats row
 * 0 as a header and counts data rows from 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
public class ObjectListValue : AggregateDataValue
{
    #region Initialization

    public ObjectListValue(bool isLocked,
                           ObjectListObject objectListObject,
                           uint instanceIndex,
                           ushort instanceLifeTimeID,
                           TransformSettings transformSettings,
                           FeatureFlags FeatureFlags)
        : base(isLocked,
               objectListObject,
               instanceIndex,
               instanceLifeTimeID,
               transformSettings)
    {
        if (objectListObject == null)
            throw new ArgumentNullException("ObjectListObject");

        // The flags are captured once, and for every later decode they decide whether a
        // calibration header precedes the records.
        _FeatureFlags = FeatureFlags;
        IsList = true;
        _ObjectListObject = objectListObject;

        // Both lists are freshly created and already empty, so these calls leave them unchanged.
        Clear(_ActualValue);
        Clear(_PendingValue);
    }

    /// <summary>
    /// This empties the list in place and keeps the same instance, which the getters hand out.
    /// </summary>
    private void Clear(List<Object_T> list)
    {
        list.Clear();
    }

    /// <summary>
    /// Values flow from the second argument into the first. Only the image width is not copied.
    /// </summary>
    private void CopyObject(Object_T objectDest, Object_T objectSrc)
    {
        objectDest.locationXInImageCoordinate = objectSrc.locationXInImageCoordinate;
        objectDest.locationYInImageCoordinate = objectSrc.locationYInImageCoordinate;
        objectDest.widthInImageCoordinate = objectSrc.widthInImageCoordinate;
        objectDest.locationXInPathCoordinate = objectSrc.locationXInPathCoordinate;
        objectDest.locationYInPathCoordinate = objectSrc.locationYInPathCoordinate;
        objectDest.widthInPathCoordinate = objectSrc.widthInPathCoordinate;
        objectDest.polarity = objectSrc.polarity;
        objectDest.RWC_locationXInImageCoordinate = objectSrc.RWC_locationXInImageCoordinate;
        objectDest.RWC_locationYInImageCoordinate = objectSrc.RWC_locationYInImageCoordinate;
        objectDest.RWC_locationXInPathCoordinate = objectSrc.RWC_locationXInPathCoordinate;
        objectDest.RWC_locationYInPathCoordinate = objectSrc.RWC_locationYInPathCoordinate;
    }

    /// <summary>
    /// The destination is cleared and refilled, so it keeps its own list instance. Because Object_T
    /// is a struct, each element is copied by value. The source is copied first, so a list can be
    /// copied onto itself.
    /// </summary>
    private void Copy(List<Object_T> objectSrc, List<Object_T> objectDest)
    {
        List<Object_T> entries = objectSrc.ToList();
        objectDest.Clear();
        foreach (var x in entries)
        {
            objectDest.Add(x);
        }
    }
    #endregion

    #region Public Structures

    /// <summary>
    /// The stream order is the six floats in the order declared here, then polarity, then the four
    /// RWC floats. The declaration order puts the RWC fields before polarity, so it is not the wire
    /// order. Each record is 28 bytes without RWC and 44 bytes with it.
    /// </summary>
    public struct Object_T
    {
        public float locationXInImageCoordinate;
        public float locationYInImageCoordinate;
        public float widthInImageCoordinate;
        public float locationXInPathCoordinate;
        public float locationYInPathCoordinate;
        public float widthInPathCoordinate;
        public float RWC_locationXInImageCoordinate;
        public float RWC_locationYInImageCoordinate;
        public float RWC_locationXInPathCoordinate;
        public float RWC_locationYInPathCoordinate;
        public uint polarity;
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// The getter returns the live backing list. The private setter copies in the contents and
    /// raises a change every time, even when nothing differs.
    /// </summary>
    public List<Object_T> ActualValue
    {
        get { return _ActualValue; }

        private set
        {
            Copy(value, _ActualValue);
            FirePropertyChanged("ActualValue");
        }
    }

    /// <summary>
    /// The public setter copies into the existing pending list and always notifies. The lock state
    /// is read but does not block the write.
    /// </summary>
    public List<Object_T> PendingValue
    {
        get { return _PendingValue; }
        set
        {
            // doesn't make sense to do write to a Locked value...
            bool isLocked = IsLocked;

            Copy(value, _PendingValue);
            FirePropertyChanged("PendingValue");
        }
    }
    #endregion

    #region DataValue Overrides

    /// <summary>
    /// Both lists are emptied in place and both changes are announced, so bound views show no
    /// objects.
    /// </summary>
    protected override void OnDataUnavailable()
    {
        Clear(_ActualValue);
        Clear(_PendingValue);

        FirePropertyChanged("ActualValue");
        FirePropertyChanged("PendingValue");
    }

    /// <summary>
    /// With the calibration flag set, an 8-byte header (version, a second ushort, and a uint count)
    /// comes first and the length is not checked. Without the flag, an int32 count comes first and
    /// the total length must match exactly.
    /// </summary>
    protected override bool OnSetValueFromStream(BinaryReader streamReader,
                                                 int streamLengthBytes, bool isBinary)
    {
        if (isBinary)
        {
            int numberOfObjects = 0;
            if (_FeatureFlags.SupportsFeatureCalibration)
            {
                ushort version = streamReader.ReadUInt16();
                ushort calibrated = streamReader.ReadUInt16();
                numberOfObjects = (int)streamReader.ReadUInt32();

                // A version above 1 adds 16 RWC bytes per object. This state persists after the
                // call and decides the record shape used by OnGetValueToStream.
                SupportsRWC = (version > 1);
            }
            else
            {
                numberOfObjects = streamReader.ReadInt32();
                SupportsRWC = false;
                // Example: 3 objects need 4 + 3 * 28 = 88 bytes. Any other length throws before
                // the list is cleared.
                int calcStreamLengthBytes = 4 + (numberOfObjects * (7 * 4));
                if (calcStreamLengthBytes != streamLengthBytes)
                    throw new Exception(string.Format("ObjectListValue unexpected stream length: {0}, should be: {1}",
                                       streamLengthBytes, calcStreamLengthBytes));
            }

            // The list is cleared in place and then refilled one decoded record at a time.
            _ActualValue.Clear();

            for (int i = 0; i < numberOfObjects; i++)
            {
                var obj = new Object_T();
                obj.locationXInImageCoordinate = streamReader.ReadSingle();
                obj.locationYInImageCoordinate = streamReader.ReadSingle();
                obj.widthInImageCoordinate = streamReader.ReadSingle();
                obj.locationXInPathCoordinate = streamReader.ReadSingle();
                obj.locationYInPathCoordinate = streamReader.ReadSingle();
                obj.widthInPathCoordinate = streamReader.ReadSingle();
                obj.polarity = streamReader.ReadUInt32();
                if (SupportsRWC)
                {
                    obj.RWC_locationXInImageCoordinate = streamReader.ReadSingle();
                    obj.RWC_locationYInImageCoordinate = streamReader.ReadSingle();
                    obj.RWC_locationXInPathCoordinate = streamReader.ReadSingle();
                    obj.RWC_locationYInPathCoordinate = streamReader.ReadSingle();
                }

                // Transform runs before Add, so ActualValue holds converted values. PendingValue
                // receives them only through a sync.
                Transform(ref obj);
                _ActualValue.Add(obj);
            }
            FirePropertyChanged("ActualValue");
            return true;
        }
        else
            throw new Exception("Unsupported ASCII channel get for TransrotValue");
    }

    /// <summary>
    /// In the RWC branch, the image and path locations are replaced by their RWC counterparts.
    /// Otherwise, if values are not already transformed, only the image X and Y are
    /// forward-transformed as a position, and path coordinates stay as decoded. The image width is
    /// forward-transformed as a LENGTH in every case, even when IsTransformed is true. The path
    /// width is never transformed.
    /// </summary>
    private void Transform(ref Object_T objectValue)
    {
        if (SupportsRWC && IsRWCCorrectedValue)
        {
            objectValue.locationXInImageCoordinate = objectValue.RWC_locationXInImageCoordinate;
            objectValue.locationYInImageCoordinate = objectValue.RWC_locationYInImageCoordinate;
            objectValue.locationXInPathCoordinate = objectValue.RWC_locationXInPathCoordinate;
            objectValue.locationYInPathCoordinate = objectValue.RWC_locationYInPathCoordinate;
        }
        else if (!IsTransformed)
        {
            // The transform returns a point whose coordinates are cast back to float.
            var convertedPoint = _TransformSettings.ForwardTransformPosition(new XYPoint(objectValue.locationXInImageCoordinate, objectValue.locationYInImageCoordinate));
            objectValue.locationXInImageCoordinate = (float)convertedPoint.X;
            objectValue.locationYInImageCoordinate = (float)convertedPoint.Y;
        }
        
        objectValue.widthInImageCoordinate = _TransformSettings.ForwardTransform(PhysicalityType.LENGTH, objectValue.widthInImageCoordinate);
    }

    /// <summary>
    /// Writes "(count)" and then one group per pending object. For example, one object at image
    /// 10.5,20 with width 3, path values 0 and polarity 1, without RWC, gives
    /// "(1)(10.5:20:3:0:0:0:1)". The groups use the invariant culture, so the decimal separator is
    /// always a point.
    /// </summary>
    public override bool OnGetValueToStream(BinaryWriter streamWriter)
    {
        // since seb viewer requires an actual value 
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("({0})", _PendingValue.Count);
        // This flag reflects the last decoded stream, not anything stored in the pending objects.
        if (SupportsRWC)
        {
            foreach (Object_T obj in _PendingValue)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "({0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10})",
                             obj.locationXInImageCoordinate,
                             obj.locationYInImageCoordinate,
                             obj.widthInImageCoordinate,
                             obj.locationXInPathCoordinate,
                             obj.locationYInPathCoordinate,
                             obj.widthInPathCoordinate,
                             obj.polarity,
                             obj.RWC_locationXInImageCoordinate,
                             obj.RWC_locationYInImageCoordinate,
                             obj.RWC_locationXInPathCoordinate,
                             obj.RWC_locationYInPathCoordinate);
            }
        }
        else
        {
            foreach (Object_T obj in _PendingValue)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "({0}:{1}:{2}:{3}:{4}:{5}:{6})",
                             obj.locationXInImageCoordinate,
                             obj.locationYInImageCoordinate,
                             obj.widthInImageCoordinate,
                             obj.locationXInPathCoordinate,
                             obj.locationYInPathCoordinate,
                             obj.widthInPathCoordinate,
                             obj.polarity);
            }
        }
        // The chars are written through the writer's encoding with no length prefix.
        streamWriter.Write(sb.ToString().ToArray());
        return true;
    }

    // NOTE:  This does not set PendingValue = ActualValue.Clone()...
    protected override void OnSynchPendingToActual()
    {
        // The setter copies contents, so after a sync the two lists stay separate instances
        // holding equal struct copies, and later edits to one leave the other alone.
        PendingValue = ActualValue;
    }

    protected override void OnSynchActualToPending()
    {
        ActualValue = PendingValue;
    }
    #endregion

    #region IAggregateDataValue implementation

    public override bool MemberSupportedByMathTool(int memberId)
    {
        // Only members 1 to 3 (image X, image Y and image width) are advertised. Members 4 to 7
        // are still mapped below.
        if (memberId >= 1 && memberId <= 3) return true;
        return false;
    }

    public override bool MemberSupportedByDataExport(int memberId)
    {
        return MemberSupportedByMathTool(memberId);
    }

    public override bool MemberSupportedByIndustrialProtocols(int memberId)
    {
        return MemberSupportedByMathTool(memberId);
    }

    /// <summary>
    /// index is a zero-based position in ActualValue. With 2 items, index 1 maps and index 2
    /// returns null.
    /// </summary>
    protected override AggregateValue? MemberMapFunction(int memberId, int index)
    {
        if (index >= _ActualValue.Count)
            return null;

        Object_T item = _ActualValue[index];
        string refName = DictionaryObject.TypeDefs.SecondaryKey(memberId);

        switch (memberId)
        {
            case 1:
                return AggregateValue.FromFloat(item.locationXInImageCoordinate, memberId, refName, index);

            case 2:
                return AggregateValue.FromFloat(item.locationYInImageCoordinate, memberId, refName, index);

            case 3:
                return AggregateValue.FromFloat(item.widthInImageCoordinate, memberId, refName, index);

            case 4:
                return AggregateValue.FromFloat(item.locationXInPathCoordinate, memberId, refName, index);

            case 5:
                return AggregateValue.FromFloat(item.locationYInPathCoordinate, memberId, refName, index);

            case 6:
                return AggregateValue.FromFloat(item.widthInPathCoordinate, memberId, refName, index);

            case 7:
                // Polarity is the only member exposed as an integer.
                return AggregateValue.FromInteger((int)item.polarity, memberId, refName, index);

            default: Log.ErrorFormat("Unknown member type: {0}", memberId);
                return null;
        }

    }
    #endregion

    #region string overrides

    /// <summary>
    /// Rows here are 1-based, and row 0 or member 0 is the header and gives an empty string. With 3
    /// items, index 3 reads item 2 and index 4 returns null.
    /// </summary>
    public override string ToString(int index, int member)
    {
        if (index == 0 || member == 0)
            return ""; //Header

        if (_ActualValue.Count < index)
            return null;

        // The index is shifted down by one to match the 1-based row numbering used above.
        Object_T item = _ActualValue[index - 1];
        int decimalPrecision = _TransformSettings.PrecisionDecimalDigits;

        switch (member)
        {
            case 1:
                return item.locationXInImageCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 2:
                return item.locationYInImageCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 3:
                return item.widthInImageCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 4:
                return item.locationXInPathCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 5:
                return item.locationYInPathCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            case 6:
                return item.widthInPathCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision);

            // Polarity is printed with plain ToString, without Precision.
            case 7:
                return item.polarity.ToString();

            default: Log.ErrorFormat("Unknown member type: {0}", member);
                return null;
        }
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        // The header reports the full count, even when the listing below is cut short.
        sb.AppendFormat("Object List:{0} values\r\n", ActualValue.Count);

        uint NUM_OBJECTS_TO_RETURN = 10;
        uint currentIndex = 0;

        foreach (var item in ActualValue)
        {
            sb.AppendFormat("Location X:{0:s} Location Y:{1:s} Width:{2:s} Location X (Path):{3:s} Location Y (Path):{4:s} Width (Path):{5:s} Polarity:{6} \r\n",
                item.locationXInImageCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                item.locationYInImageCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                item.widthInImageCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                item.locationXInPathCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                item.locationYInPathCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                item.widthInPathCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                item.polarity);

            // The counter is checked after appending, so 11 objects are listed before the summary.
            // For example, with 15 objects the summary says 4 more.
            if (++currentIndex > NUM_OBJECTS_TO_RETURN)
            {
                sb.AppendFormat("... {0} more objects...", ActualValue.Count - currentIndex);
                break;
            }
        }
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

    private readonly ObjectListObject _ObjectListObject;
    private FeatureFlags _FeatureFlags;

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// These lists are never reassigned. Copy and Clear only replace their contents, so references
    /// handed out by the getters stay valid.
    /// </summary>
    private List<Object_T> _ActualValue = new List<Object_T>();
    private List<Object_T> _PendingValue = new List<Object_T>();

    #endregion
}
}
