/*
 * Holds a reference to one element of another tool's result, as a tool id, an operand id and a
 * one-based element index, and turns it into display text. The triple arrives as three 32-bit
 * integers from the binary stream, or through the pending and actual synch. It is copied field by
 * field into owned objects, after which UpdateReferencedValues finds the tool in the sensor's
 * inspection, fetches the operand's data value, and formats the point, line and value strings. A
 * subscription to that value's PropertyChanged reformats them whenever its ActualValue changes.
 * Writing back sends the pending triple as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Common.Extensions;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Substitution data value
    /// </summary>
    public class MeasureOperandValue : DataValue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // string position values
        private string _ReferencedValue = "";
        /// <summary>
        /// Combined display text: the formatted point for list types, 'line and point' for measure
        /// results, and '-' for other types. Each setter here raises its own PropertyChanged.
        /// </summary>
        public string ReferencedValue
        {
            get { return _ReferencedValue; }
            private set
            {
                _ReferencedValue = value;
                FirePropertyChanged("ReferencedValue");
            }
        }

        /// <summary>
        /// Only ActualValue changes on the referenced value trigger a refresh; other property
        /// notifications are ignored.
        /// </summary>
        private void OnReferenceActualValuePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
                UpdateReferencedValues();
        }
        
        /// <summary>
        /// Result of the last lookup. referencedDataValue is also the object this instance is
        /// subscribed to.
        /// </summary>
        Tool referencedTool;
        DataValue referencedDataValue;

        /// <summary>
        /// Last element read for each object type; each field is overwritten only by its own switch
        /// case.
        /// </summary>
        AreaResult areaResult;
        FloatPointListValue.FloatPoint floatPoint;
        MatchPoint matchPoint;
        MeasureResult measureResult;
        EdgeListValue.Edge_T edge;
        ObjectListValue.Object_T objectT;

        private void UpdateReferencedValues()
        {
            // Detach first, because a handler is attached again at the end. Without this, every
            // refresh would add another subscription.
            if (referencedDataValue != null)
            {
                referencedDataValue.PropertyChanged -= OnReferenceActualValuePropertyChanged;
            }

            // find the inspection tool
            referencedTool = _sensor.Inspection.Tools.FirstOrDefault(t => t.InstanceLifeTimeID == ActualValue.ToolId);
            // Tools are matched by InstanceLifeTimeID against ToolId. With no match, the reference
            // is dropped and the display strings keep their previous text.
            if (referencedTool == null)
            {
                referencedDataValue = null;
                return;
            }

            // Its dataValue depends on the operandNumericId
            referencedDataValue = referencedTool.GetDataValue(ActualValue.OperandNumericId);

            // A tool without this operand also stops here, unsubscribed, with the strings
            // unchanged.
            if (referencedDataValue == null)
            {
                return;
            }

            int count;
            // Every case sets all five strings, and the three segment strings become '-' in each
            // case.
            switch (referencedDataValue.ObjectType)
            {
                case ObjectType.AREA_RESULT:
                    ReferencedLine = "-";
                    ReferencedSegmentStart = "-";
                    ReferencedSegmentEnd = "-";
                    ReferencedSegmentMid = "-";
                    count = ((AreaResultValue)referencedDataValue).ActualValue.Count;
                    // ElementIndex is one-based: with count 3, index 1 reads element 0 and index 3
                    // reads element 2, while 0 or 4 show '- -'.
                    if (ActualValue.ElementIndex <= count && ActualValue.ElementIndex >= 1)
                    {
                        areaResult = (referencedDataValue as AreaResultValue).ActualValue[ActualValue.ElementIndex - 1];
                        ReferencedPoint = string.Format("({0:s}, {1:s})", areaResult.Centroid.X.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                            areaResult.Centroid.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision));
                    }
                    else
                    {
                        ReferencedPoint = "- -";
                    }
                    ReferencedValue = ReferencedPoint;
                    break;
                case ObjectType.MATCH_POINT_LIST:
                    ReferencedLine = "-";
                    ReferencedSegmentStart = "-";
                    ReferencedSegmentEnd = "-";
                    ReferencedSegmentMid = "-";
                    // Reads the match list's ActualValue, which for match results holds the
                    // transformed centers.
                    count = ((MatchPointListValue)referencedDataValue).ActualValue.Count;
                    if (ActualValue.ElementIndex <= count && ActualValue.ElementIndex >= 1)
                    {
                        matchPoint = ((MatchPointListValue)referencedDataValue).ActualValue[ActualValue.ElementIndex - 1];
                        ReferencedPoint = string.Format("({0:s}, {1:s})", matchPoint.Center.X.ToStringForDisplay(GroupSeparator.OMIT, Precision), matchPoint.Center.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision));
                    }
                    else
                    {
                        ReferencedPoint = "- -";
                    }
                    ReferencedValue = ReferencedPoint;
                    break;
                case ObjectType.FLOAT_POINT_LIST:
                    ReferencedLine = "-";
                    ReferencedSegmentStart = "-";
                    ReferencedSegmentEnd = "-";
                    ReferencedSegmentMid = "-";
                    count = ((FloatPointListValue)referencedDataValue).ActualValue.Count;
                    if (ActualValue.ElementIndex <= count && ActualValue.ElementIndex >= 1)
                    {
                        floatPoint = ((FloatPointListValue)referencedDataValue).ActualValue[ActualValue.ElementIndex - 1];
                        ReferencedPoint = string.Format("({0:s}, {1:s})", floatPoint.X.ToStringForDisplay(GroupSeparator.OMIT, Precision), floatPoint.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision));
                    }
                    else
                    {
                        ReferencedPoint = "- -";
                    }
                    ReferencedValue = ReferencedPoint;
                    break;
                case ObjectType.MEASURE_RESULT:
                    ReferencedSegmentStart = "-";
                    ReferencedSegmentEnd = "-";
                    ReferencedSegmentMid = "-";
                    // A measure result holds a single result, so no element index is checked.
                    // ReferencedValue joins both parts, as '(x1, y1) and (x2, y2)'.
                    measureResult = ((MeasureResultValue)referencedDataValue).ActualValue;
                    ReferencedLine = string.Format("({0:s}, {1:s})", measureResult.ResultLine.Point.X.ToStringForDisplay(GroupSeparator.OMIT, Precision), measureResult.ResultLine.Point.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision));
                    ReferencedPoint = string.Format("({0:s}, {1:s})", measureResult.ResultPoint.X.ToStringForDisplay(GroupSeparator.OMIT, Precision), measureResult.ResultPoint.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision));
                    ReferencedValue = ReferencedLine + " and " + ReferencedPoint;
                    break;
                case ObjectType.EDGE_LIST:
                    ReferencedLine = "-";
                    ReferencedSegmentStart = "-";
                    ReferencedSegmentEnd = "-";
                    ReferencedSegmentMid = "-";
                    count = ((EdgeListValue)referencedDataValue).ActualValue.Count;
                    if (ActualValue.ElementIndex <= count && ActualValue.ElementIndex >= 1)
                    {
                        edge = ((EdgeListValue)referencedDataValue).ActualValue[ActualValue.ElementIndex - 1];
                        // Edge and object lists separate coordinates with ' - ' and show a single
                        // '-' when the index is out of range, unlike the point types above.
                        ReferencedPoint = string.Format("({0:s} - {1:s})", edge.locationInImageCoordsX.ToStringForDisplay(GroupSeparator.OMIT, Precision), edge.locationInImageCoordsY.ToStringForDisplay(GroupSeparator.OMIT, Precision));
                    }
                    else
                    {
                        ReferencedPoint = "-";
                    }
                    ReferencedValue = ReferencedPoint;
                    break;
                case ObjectType.OBJECT_LIST:
                    ReferencedLine = "-";
                    ReferencedSegmentStart = "-";
                    ReferencedSegmentEnd = "-";
                    ReferencedSegmentMid = "-";
                    count = ((ObjectListValue)referencedDataValue).ActualValue.Count;
                    if (ActualValue.ElementIndex <= count && ActualValue.ElementIndex >= 1)
                    {
                        objectT = ((ObjectListValue)referencedDataValue).ActualValue[ActualValue.ElementIndex - 1];
                        ReferencedPoint = string.Format("({0:s} - {1:s})", objectT.locationXInImageCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision), objectT.locationYInImageCoordinate.ToStringForDisplay(GroupSeparator.OMIT, Precision));
                    }
                    else
                    {
                        ReferencedPoint = "-";
                    }
                    ReferencedValue = ReferencedPoint;
                    break;
                // Other object types keep the subscription too, so a later ActualValue change
                // re-runs this switch and lands here again.
                default:
                    ReferencedSegmentStart = "-";
                    ReferencedSegmentEnd = "-";
                    ReferencedSegmentMid = "-";
                    ReferencedLine = "-";
                    ReferencedPoint = "-";
                    ReferencedValue = "-";
                    break;
            }
            if (referencedDataValue != null)
            {
                // Subscribes only after formatting; the change is announced as PendingValue, not
                // ActualValue.
                referencedDataValue.PropertyChanged += OnReferenceActualValuePropertyChanged;
                FirePropertyChanged("PendingValue");
            }
            // Logs the resolved text first, then the triple as (tool:operand:element).
            Log.DebugFormat("MeasureOperandValue::ReferencedValue : {3} : ({0}:{1}:{2})", ActualValue.ToolId, ActualValue.OperandNumericId, ActualValue.ElementIndex, ReferencedValue);
        }

        private string _ReferencedLine = "";
        public string ReferencedLine
        {
            get { return _ReferencedLine; }
            private set
            {
                _ReferencedLine = value;
                FirePropertyChanged("ReferencedLine");
            }
        }

        private string _ReferencedPoint = "";
        public string ReferencedPoint
        {
            get { return _ReferencedPoint; }
            private set
            {
                _ReferencedPoint = value;
                FirePropertyChanged("ReferencedPoint");
            }
        }

        private string _ReferencedSegmentStart = "";
        public string ReferencedSegmentStart
        {
            get { return _ReferencedSegmentStart; }
            private set
            {
                _ReferencedSegmentStart = value;
                FirePropertyChanged("ReferencedSegmentStart");
            }
        }

        private string _ReferencedSegmentEnd = "";
        public string ReferencedSegmentEnd
        {
            get { return _ReferencedSegmentEnd; }
            private set
            {
                _ReferencedSegmentEnd = value;
                FirePropertyChanged("ReferencedSegmentEnd");
            }
        }

        private string _ReferencedSegmentMid = "";
        public string ReferencedSegmentMid
        {
            get { return _ReferencedSegmentMid; }
            private set
            {
                _ReferencedSegmentMid = value;
                FirePropertyChanged("ReferencedSegmentMid");
            }
        }

        // framework variables  
        private readonly MeasureOperandObject _Object;
        /// <summary>
        /// The setters copy fields into these two instances instead of replacing them, so a caller
        /// holding a returned object sees later changes.
        /// </summary>
        private MeasureOperandObject _ActualValue = new MeasureOperandObject();
        private MeasureOperandObject _PendingValue = new MeasureOperandObject();

        public MeasureOperandValue(bool isLocked, MeasureOperandObject measureOperandObject, uint instanceIndex, Sensor sensor, ushort instanceLifeTimeID, TransformSettings transformSettings)
          : base(isLocked, measureOperandObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (measureOperandObject == null) throw new ArgumentNullException("measureOperandObject");

            _Object = measureOperandObject;
            // The sensor supplies the inspection used for tool lookup and for every
            // RelatedInspection assignment.
            _sensor = sensor;
        }


        /// <summary>
        /// Internal collection method to be called from dictionary object
        /// </summary>
        /// <param name="possibleEntries"></param>
        public void InjectPossibleEntries(IEnumerable<MeasureOperandObject> possibleEntries)
        {
            // Must be called before PossibleEntries is read, or that getter throws.
            _PossibleEntries = possibleEntries;
        }

        IEnumerable<MeasureOperandObject> _PossibleEntries;
        /// <summary>
        /// Internal collection method to get all possible entries of valueobjects(Used only for ComboBox)
        /// </summary>
        public IEnumerable<MeasureOperandObject> PossibleEntries
        {
            get
            {
                // Every read stamps the sensor's current inspection on each entry.
                if (_PossibleEntries == null)
                    throw new Exception("Possible entries list is null");

                foreach (MeasureOperandObject item in _PossibleEntries)
                {
                    item.RelatedInspection = _sensor.Inspection;
                }

                return _PossibleEntries;
            }
        }

        /// <summary>
        /// Simple accessor to get the value
        /// </summary>
        public MeasureOperandObject ActualValue
        {
            private set
            {
                // Copies the three fields and re-resolves the reference before announcing
                // ActualValue, so listeners see the updated Referenced strings.
                if (_ActualValue != value)
                {
                    _ActualValue.ElementIndex = value.ElementIndex;
                    _ActualValue.OperandNumericId = value.OperandNumericId;
                    _ActualValue.ToolId = value.ToolId;

                    UpdateReferencedValues();
                    FirePropertyChanged("ActualValue");
                }
            }
            get
            {
                // Every read stamps the current inspection on the returned object.
                _ActualValue.RelatedInspection = _sensor.Inspection;
                return _ActualValue;
            }
        }

        /// <summary>
        /// Simple accessor to get the value
        /// </summary>
        public MeasureOperandObject PendingValue
        {
            get
            {
                _PendingValue.RelatedInspection = _sensor.Inspection;
                return _PendingValue;
            }
            set
            {
                if (_PendingValue != value)
                {
                    // Copies the fields without resolving the reference; only the actual side
                    // calls UpdateReferencedValues.
                    _PendingValue.ElementIndex = value.ElementIndex;
                    _PendingValue.OperandNumericId = value.OperandNumericId;
                    _PendingValue.ToolId = value.ToolId;                   
                    FirePropertyChanged("PendingValue");
                }
            }
        }

        #region Data Binding Membership
        /// <summary>
        /// Synchonize from the pending data to the current actual data
        /// </summary>
        protected override void OnSynchPendingToActual()
        {
            // Copies the actual triple into the pending object, with no lookup.
            PendingValue = ActualValue;
        }

        /// <summary>
        /// Synchronize from the actual data to the current pending data
        /// </summary>
        protected override void OnSynchActualToPending()
        {
            // Copies the pending triple into the actual object; the setter then re-resolves the
            // reference.
            ActualValue = PendingValue;
        }

        private Sensor _sensor;

        #endregion

        /// <summary>
        /// Set the value from a data stream
        /// </summary>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // Three Int32 fields need 12 bytes, so a shorter payload throws before anything is
                // read.
                if (streamLengthBytes < 12)
                {
                    throw new Exception("Not enough streamLengthBytes for MeasureOperandObject type");
                }

                int toolId = streamReader.ReadInt32();
                int operandNumericId = streamReader.ReadInt32();
                int elementIndex = streamReader.ReadInt32();

                // Writes straight into the actual object, bypassing the setter, so the refresh and
                // notification are called explicitly below. Convert.ToUInt16 throws
                // OverflowException for a tool id outside 0 to 65535.
                ActualValue.ToolId = Convert.ToUInt16(toolId);
                ActualValue.OperandNumericId = operandNumericId;
                ActualValue.ElementIndex = elementIndex;
                ActualValue.RelatedInspection = _sensor.Inspection;
            }
            else
            {
                throw new Exception("ASCII channel OnSetValueFromStream not supported...");
            }

            UpdateReferencedValues();

            FirePropertyChanged("ActualValue");

            return true;
        }

        /// <summary>
        /// Get the value to stream
        /// </summary>
        /// <param name="streamWriter"></param>
        /// <returns></returns>
        public override bool OnGetValueToStream(System.IO.BinaryWriter streamWriter)
        {
            // Serialises the pending triple; for example, ToolId 3, operand 7 and element 2 become
            // '(3:7:2)'. Each char goes through BinaryWriter.Write(char) in the writer's encoding,
            // with no length prefix.
            string s = "(" + _PendingValue.ToolId + ":" + _PendingValue.OperandNumericId + ":" + _PendingValue.ElementIndex + ")";
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                streamWriter.Write(c);
            }

            return true;
        }

        /// <summary>
        /// Normal ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Same text as the stream output, built from the pending triple.
            string s = "(" + _PendingValue.ToolId + ":" + _PendingValue.OperandNumericId + ":" + _PendingValue.ElementIndex + ")";
            return s;
        }

        /// <summary>
        /// Formatted Gui Strings
        /// </summary>
        /// <returns></returns>
        public string FriendlyString()
        {
            // Returns the actual object's ShortTextID rather than the numeric triple.
            return this.ActualValue.ShortTextID;
        }
    }
}
