/*
 * Keeps two lists of 2D shapes: an actual list read from the sensor and a pending list edited
 * locally, each with its own list of shape types by index. OnSetValueFromStream parses the binary
 * or text form into the actual list and, in binary, can also refresh the shape rules. Edits go
 * through PendingValue, which checks them against those rules. The two synch overrides copy shapes
 * and types from one side to the other, and OnGetValueToStream always writes the pending list in
 * text form. Stored shapes are clones that carry this value's transform settings, and the getters
 * hand out fresh clones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Serializers;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Holds a list of 2D regions of interest (e.g. a tool's masks). Binary form: u32 count, then
    /// each shape as in ROI2DValue, optionally followed by the shape rules and u32 minimum and
    /// maximum shape counts. Text form: "(count)" then "(shape type:corner X:corner Y:width:height:rotation)"
    /// per shape.
    /// </summary>
    public class ROI2DListValue : DataValue, IROIDataValue
    {
        public ROI2DListValue(bool isLocked, ROI2DListObject roi2DListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, roi2DListObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            // The base constructor has already received roi2DListObject by the time this check
            // runs.
            if (roi2DListObject == null)
            {
                throw new ArgumentNullException("roi2DListObject");
            }

            IsList = true;
        }

        #region Values

        /// <summary>
        /// A copy of the shapes; assign it back to change the value.
        /// </summary>
        public List<ROIShape> ActualValue
        {
            // Each call builds a new list of cloned shapes, so changing the result leaves the
            // stored value alone and raises no event.
            get { return Clone(_ActualValue); }
        }

        /// <summary>
        /// A copy of the shapes; assigning copies them in. A list the rules do not allow (too many
        /// shapes, or a shape outside the bounds) is ignored without an error.
        /// </summary>
        public List<ROIShape> PendingValue
        {
            get { return Clone(_PendingValue); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // A list that fails WithinLimits, or that equals the current pending list shape by
                // shape and in order, returns early, so PropertyChanged fires only for a real,
                // allowed change. The pending shape types are not touched here; past their end,
                // OnGetValueToStream uses each shape's own ShapeType.
                if (!WithinLimits(value) || AreEqual(value, _PendingValue))
                {
                    return;
                }
                Copy(value, _PendingValue);
                FirePropertyChanged("PendingValue");
            }
        }

        public ROIShapeListRules ShapeRules
        {
            get { return _ShapeRules; }
        }

        /// <summary>
        /// Counts the pending list, not the actual one: with a maximum of 4 and 4 pending shapes it
        /// is false.
        /// </summary>
        public bool CanAddShape
        {
            get { return _PendingValue.Count < _ShapeRules.MaximumShapeCount; }
        }

        public bool WithinLimits(List<ROIShape> candidate)
        {
            // The count is checked first. With minimum 1 an empty list fails; with minimum 0 an
            // empty list passes, as the loop has nothing to reject.
            if (candidate.Count < _ShapeRules.MinimumShapeCount || candidate.Count > _ShapeRules.MaximumShapeCount)
            {
                return false;
            }
            foreach (ROIShape shape in candidate)
            {
                ROIRectangle rectangle = shape as ROIRectangle;
                // Any shape that is not an ROIRectangle fails, because the bounds check and the
                // writer both need the rectangle form.
                if (rectangle == null || !ROI2DValue.IsWithin(_ShapeRules, rectangle))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnSynchPendingToActual()
        {
            // A new list is made so the pending and actual type lists never share one instance;
            // clearing _ActualShapeTypes on the next read leaves the pending types intact.
            _PendingShapeTypes = new List<ROIShapeType>(_ActualShapeTypes);
            if (!AreEqual(_ActualValue, _PendingValue))
            {
                Copy(_ActualValue, _PendingValue);
                FirePropertyChanged("PendingValue");
            }
        }

        protected override void OnSynchActualToPending()
        {
            // Again a fresh copy, so later edits to one type list do not show in the other.
            _ActualShapeTypes = new List<ROIShapeType>(_PendingShapeTypes);
            if (!AreEqual(_PendingValue, _ActualValue))
            {
                Copy(_PendingValue, _ActualValue);
                FirePropertyChanged("ActualValue");
            }
        }

        protected override void OnDataUnavailable()
        {
            // Only the actual list is emptied; the pending shapes and both type lists stay as they
            // were.
            _ActualValue.Clear();
            FirePropertyChanged("ActualValue");
        }

        #endregion

        #region Stream

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            List<ROIShape> shapes = new List<ROIShape>();
            // The type list is rebuilt index for index as the shapes are read.
            _ActualShapeTypes.Clear();
            if (isBinary)
            {
                uint count = streamReader.ReadUInt32();
                for (uint i = 0; i < count; i++)
                {
                    shapes.Add(ROI2DValue.ReadShape(streamReader, out ROIShapeType shapeType));
                    _ActualShapeTypes.Add(shapeType);
                }
                // The rules block follows the shapes only when the base class reports limits. It
                // updates the one _ShapeRules object in place, then reads the shape count limits.
                if (HasLimits)
                {
                    ROI2DValue.ReadRules(streamReader, _ShapeRules);
                    _ShapeRules.MinimumShapeCount = streamReader.ReadUInt32();
                    _ShapeRules.MaximumShapeCount = streamReader.ReadUInt32();
                    FirePropertyChanged("ShapeRules");
                }
            }
            else
            {
                string text = Encoding.ASCII.GetString(streamReader.ReadBytes(streamLengthBytes));
                // Splitting on ')' with empty entries dropped turns
                // "(2)(0:1:2:3:4:0)(1:5:6:7:8:0)" into "(2", "(0:1:2:3:4:0" and "(1:5:6:7:8:0".
                // The first group gives count 2, and 3 groups equal count plus one.
                string[] groups = text.Split(new[] { ')' }, StringSplitOptions.RemoveEmptyEntries);
                if (groups.Length < 1)
                {
                    throw new Exception("Missing count for ROI2DList");
                }
                // int.Parse throws if the first group is not a plain integer.
                int count = int.Parse(groups[0].TrimStart('('));
                if (groups.Length != count + 1)
                {
                    throw new Exception(string.Format("ROI2DList count {0} does not match {1} shapes", count, groups.Length - 1));
                }
                for (int i = 1; i < groups.Length; i++)
                {
                    // The ')' removed by the split is put back so each group is a complete
                    // set-notation group again.
                    string[] parameters = BaseSerializer.ParseSetNotationParameters(groups[i] + ")");
                    if (parameters == null || parameters.Length != ROI2DValue.SHAPE_TEXT_FIELDS)
                    {
                        throw new Exception("Incorrect number of parameters for ROI2D");
                    }
                    shapes.Add(ROI2DValue.ParseShape(parameters, 0, out ROIShapeType shapeType));
                    _ActualShapeTypes.Add(shapeType);
                }
            }

            // The new list replaces the actual one only when it differs, so an unchanged read
            // fires no event; the type list above has been replaced either way.
            if (!AreEqual(shapes, _ActualValue))
            {
                Copy(shapes, _ActualValue);
                FirePropertyChanged("ActualValue");
            }
            return true;
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            StringBuilder builder = new StringBuilder();
            // The text form is written whatever form was read, with the count group first, as the
            // text parser expects.
            builder.AppendFormat("({0})", _PendingValue.Count);
            for (int i = 0; i < _PendingValue.Count; i++)
            {
                ROIShapeType shapeType = i < _PendingShapeTypes.Count ? _PendingShapeTypes[i] : _PendingValue[i].ShapeType;
                // The cast assumes every pending shape is an ROIRectangle, which WithinLimits
                // demands of any list given to PendingValue.
                builder.Append(ROI2DValue.FormatShape((ROIRectangle)_PendingValue[i], shapeType, Precision));
            }
            streamWriter.Write(builder.ToString().ToCharArray());
            return true;
        }

        #endregion

        #region Helpers

        private List<ROIShape> Clone(List<ROIShape> source)
        {
            List<ROIShape> copy = new List<ROIShape>();
            foreach (ROIShape shape in source)
            {
                copy.Add(shape.Clone());
            }
            return copy;
        }

        private void Copy(List<ROIShape> source, List<ROIShape> target)
        {
            // The target is cleared first, so source and target must be different lists.
            target.Clear();
            foreach (ROIShape shape in source)
            {
                ROIShape copy = shape.Clone();
                // Each clone gets this value's transform settings, whatever settings the source
                // shape had.
                copy.transformSettings = _TransformSettings;
                target.Add(copy);
            }
        }

        /// <summary>
        /// Order matters: the same shapes in another order count as different.
        /// </summary>
        private static bool AreEqual(List<ROIShape> one, List<ROIShape> another)
        {
            if (one.Count != another.Count)
            {
                return false;
            }
            for (int i = 0; i < one.Count; i++)
            {
                if (!one[i].Equals(another[i]))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Uses the actual list: the count, then one shape per CRLF-terminated line.
            builder.AppendFormat("{0} shapes\r\n", _ActualValue.Count);
            foreach (ROIShape shape in _ActualValue)
            {
                builder.AppendFormat("{0}\r\n", shape);
            }
            return builder.ToString();
        }

        #region Member Variables

        private readonly List<ROIShape> _ActualValue = new List<ROIShape>();
        private readonly List<ROIShape> _PendingValue = new List<ROIShape>();
        // the shape type read for each shape, by index: the ROIRectangle that holds it is always a rectangle
        private List<ROIShapeType> _ActualShapeTypes = new List<ROIShapeType>();
        /// <summary>
        /// Filled from _ActualShapeTypes by OnSynchPendingToActual, and read by index in
        /// OnGetValueToStream.
        /// </summary>
        private List<ROIShapeType> _PendingShapeTypes = new List<ROIShapeType>();
        /// <summary>
        /// One rules instance for the object's life. ReadRules and the count reads change it in
        /// place, so a reference taken from ShapeRules stays current.
        /// </summary>
        private readonly ROIShapeListRules _ShapeRules = ROIShapeListRules.Create2MPRulesMask();

        #endregion
    }
}
