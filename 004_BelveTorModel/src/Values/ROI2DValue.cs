/*
 * Keeps one 2D shape as an actual and a pending ROIRectangle, each with a shape-type number held
 * beside it. OnSetValueFromStream reads the binary or text form into the actual shape and, in
 * binary with limits, refreshes the shape rules. PendingShape accepts edits that IsWithin checks
 * against those rules, and OnGetValueToStream writes the pending shape in text form. The static
 * ReadShape, ReadRules, ParseShape and FormatShape hold the wire layouts, and ROI2DListValue also
 * uses them for each shape of a list. Both shape objects live as long as the value and are updated
 * in place through Set.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Serializers;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Holds a 2D region of interest (rectangle, ellipse or circle given by its bounding box).
    /// Binary form, as the path ROI: u16 header, u16 reserved, u16 shape type, then floats corner
    /// X, corner Y, width, height, rotation in degrees; optionally followed by the shape rules.
    /// Text form: "(shape type:corner X:corner Y:width:height:rotation)".
    /// </summary>
    public class ROI2DValue : DataValue, IROIDataValue
    {
        /// <summary>
        /// The number of text fields in one shape, shared with ROI2DListValue's per-shape check.
        /// </summary>
        internal const int SHAPE_TEXT_FIELDS = 6;

        public ROI2DValue(bool isLocked, ROI2DObject roi2DObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, roi2DObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (roi2DObject == null)
            {
                throw new ArgumentNullException("roi2DObject");
            }

            // Both shapes get the transform settings here; later changes go through Set on these
            // same instances.
            _ActualShape.transformSettings = _TransformSettings;
            _PendingShape.transformSettings = _TransformSettings;
        }

        #region Values

        public ROIRectangle ActualShape
        {
            // Returns the held instance, not a copy, unlike ROI2DListValue.
            get { return _ActualShape; }
        }

        /// <summary>
        /// The shape is copied in. A shape the rules do not allow is ignored without an error.
        /// </summary>
        public ROIRectangle PendingShape
        {
            get { return _PendingShape; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // A shape outside the rules, or equal to the current pending shape, returns early,
                // so PropertyChanged fires only on a real change. The pending shape type is left
                // as it is.
                if (!WithinLimits(value) || value.Equals(_PendingShape))
                {
                    return;
                }
                // Set copies the values into the existing pending instance rather than keeping the
                // caller's object.
                _PendingShape.Set(value);
                FirePropertyChanged("PendingShape");
            }
        }

        public ROIShapeRules ShapeRules
        {
            get { return _ShapeRules; }
        }

        public bool WithinLimits(ROIRectangle shape)
        {
            return IsWithin(_ShapeRules, shape);
        }

        /// <summary>
        /// The centre and size must lie within the rules' bounds.
        /// </summary>
        internal static bool IsWithin(ROIShapeRules rules, ROIRectangle shape)
        {
            // The centre is tested, not the corner, so the rectangle may extend beyond the X and Y
            // bounds as long as its centre lies inside. Every bound is inclusive. Rotation is
            // compared as given: with a maximum of 180, a rotation of 190 fails.
            XYPoint center = shape.Center;
            return center.X >= rules.MinimumX && center.X <= rules.MaximumX &&
                   center.Y >= rules.MinimumY && center.Y <= rules.MaximumY &&
                   shape.Width >= rules.MinimumWidth && shape.Width <= rules.MaximumWidth &&
                   shape.Height >= rules.MinimumHeight && shape.Height <= rules.MaximumHeight &&
                   shape.RotationAngle >= rules.MinimumRotationDegrees && shape.RotationAngle <= rules.MaximumRotationDegrees;
        }

        protected override void OnSynchPendingToActual()
        {
            // The shape type is copied along with the shape, even when the shapes already match.
            _PendingShapeType = _ActualShapeType;
            if (!_PendingShape.Equals(_ActualShape))
            {
                _PendingShape.Set(_ActualShape);
                FirePropertyChanged("PendingShape");
            }
        }

        protected override void OnSynchActualToPending()
        {
            // As above, the type follows even when no shape event fires.
            _ActualShapeType = _PendingShapeType;
            if (!_ActualShape.Equals(_PendingShape))
            {
                _ActualShape.Set(_PendingShape);
                FirePropertyChanged("ActualShape");
            }
        }

        #endregion

        #region Stream

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            ROIRectangle shape;
            if (isBinary)
            {
                // ReadShape writes the type straight into _ActualShapeType, so the type changes
                // even when the shape is equal and no event fires.
                shape = ReadShape(streamReader, out _ActualShapeType);
                // Rules follow the shape only when the base class reports limits, and they are
                // read into the existing _ShapeRules instance.
                if (HasLimits)
                {
                    ReadRules(streamReader, _ShapeRules);
                    FirePropertyChanged("ShapeRules");
                }
            }
            else
            {
                // The whole payload is one set-notation group, e.g. "(2:10.5:20:40:30:0)", which
                // must split into exactly six fields.
                string[] parameters = BaseSerializer.ParseSetNotationParameters(Encoding.ASCII.GetString(streamReader.ReadBytes(streamLengthBytes)));
                if (parameters == null || parameters.Length != SHAPE_TEXT_FIELDS)
                {
                    throw new Exception("Incorrect number of parameters for ROI2D");
                }
                shape = ParseShape(parameters, 0, out _ActualShapeType);
            }

            // Only a differing shape is copied in, so a repeated read fires no event.
            if (!shape.Equals(_ActualShape))
            {
                _ActualShape.Set(shape);
                FirePropertyChanged("ActualShape");
            }
            return true;
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            // Writes the text form even when the value was read in binary.
            streamWriter.Write(FormatShape(_PendingShape, _PendingShapeType, Precision).ToCharArray());
            return true;
        }

        /// <summary>
        /// Reads one shape in the binary form; the shape type read comes out apart, as the
        /// ROIRectangle that holds the bounding box is always a rectangle.
        /// </summary>
        internal static ROIRectangle ReadShape(BinaryReader streamReader, out ROIShapeType shapeType)
        {
            // The header and reserved words are read only to move past them.
            streamReader.ReadUInt16(); // header
            streamReader.ReadUInt16(); // reserved
            shapeType = (ROIShapeType)streamReader.ReadUInt16();
            // Only these three types are accepted. Any other number throws, leaving the stream six
            // bytes into the shape.
            if (shapeType != ROIShapeType.Rectangle && shapeType != ROIShapeType.Ellipse && shapeType != ROIShapeType.Circle)
            {
                throw new Exception(string.Format("ROI2D: shape {0} not implemented", shapeType));
            }

            ROIRectangle shape = new ROIRectangle();
            // Arguments are evaluated left to right, so the first float is X and the second Y.
            shape.Corner = new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle());
            shape.Width = streamReader.ReadSingle();
            shape.Height = streamReader.ReadSingle();
            shape.RotationAngle = streamReader.ReadSingle();
            return shape;
        }

        /// <summary>
        /// Reads the shape rules: u16 size, version, meaning, availability, transrot type,
        /// integer based; floats minimum and maximum X, Y, width, height, rotation; u32 count of
        /// allowed shapes and per shape u16 type and u16 attribute mask.
        /// </summary>
        internal static void ReadRules(BinaryReader streamReader, ROIShapeRules rules)
        {
            // Fields are read in a fixed order, and Size is stored but not used to skip, so the
            // stream must match this layout exactly for the data after it to line up.
            rules.Size = streamReader.ReadUInt16();
            rules.Version = streamReader.ReadUInt16();
            rules.Meaning = (ROIMeaningType)streamReader.ReadUInt16();
            rules.Availability = (ROIAvailabilityType)streamReader.ReadUInt16();
            rules.TransrotType = (ROITransrotType)streamReader.ReadUInt16();
            // Any nonzero word counts as true.
            rules.IntegerBased = streamReader.ReadUInt16() != 0;
            rules.MinimumX = streamReader.ReadSingle();
            rules.MaximumX = streamReader.ReadSingle();
            rules.MinimumY = streamReader.ReadSingle();
            rules.MaximumY = streamReader.ReadSingle();
            rules.MinimumWidth = streamReader.ReadSingle();
            rules.MaximumWidth = streamReader.ReadSingle();
            rules.MinimumHeight = streamReader.ReadSingle();
            rules.MaximumHeight = streamReader.ReadSingle();
            rules.MinimumRotationDegrees = streamReader.ReadSingle();
            rules.MaximumRotationDegrees = streamReader.ReadSingle();
            uint shapesCount = streamReader.ReadUInt32();
            // Cleared first so a repeated read replaces the allowed shapes rather than adding to
            // them.
            rules.AllowedShapes.Clear();
            for (uint i = 0; i < shapesCount; i++)
            {
                EnumerationValue.EnumerationRule shape = new EnumerationValue.EnumerationRule(streamReader.ReadUInt16(), streamReader.ReadUInt16());
                // An entry whose attribute mask has the invalid or disabled bit set is read but
                // not added. With both bits clear, its value becomes an allowed shape type.
                if ((shape.enumMask & (ushort)(EnumerationEntry.ENUM_BITS.ENUM_INVALID | EnumerationEntry.ENUM_BITS.ENUM_DISABLED)) == 0)
                {
                    rules.AllowedShapes.Add((ROIShapeType)shape.enumValue);
                }
            }
        }

        /// <summary>
        /// Parses "shape type:corner X:corner Y:width:height:rotation" from parameters[offset].
        /// </summary>
        internal static ROIRectangle ParseShape(string[] parameters, int offset, out ROIShapeType shapeType)
        {
            // Convert.ToUInt16 throws on text that is not a whole number from 0 to 65535. Unlike
            // ReadShape, any number in that range is taken as the type.
            shapeType = (ROIShapeType)Convert.ToUInt16(parameters[offset]);
            ROIRectangle shape = new ROIRectangle();
            // Invariant culture makes "." the decimal separator whatever the machine's locale,
            // matching FormatShape.
            shape.Corner = new XYPoint(Convert.ToDouble(parameters[offset + 1], CultureInfo.InvariantCulture), Convert.ToDouble(parameters[offset + 2], CultureInfo.InvariantCulture));
            shape.Width = Convert.ToDouble(parameters[offset + 3], CultureInfo.InvariantCulture);
            shape.Height = Convert.ToDouble(parameters[offset + 4], CultureInfo.InvariantCulture);
            shape.RotationAngle = Convert.ToDouble(parameters[offset + 5], CultureInfo.InvariantCulture);
            return shape;
        }

        internal static string FormatShape(ROIRectangle shape, ROIShapeType shapeType, int precision)
        {
            // The shape type is written as its number. Each float is fixed-point with precision
            // decimals in invariant culture, so with precision 2 a width of 3.14159 becomes
            // "3.14".
            return string.Format("({0}:{1}:{2}:{3}:{4}:{5})",
                (ushort)shapeType,
                shape.Corner.X.ToString("F" + precision, CultureInfo.InvariantCulture),
                shape.Corner.Y.ToString("F" + precision, CultureInfo.InvariantCulture),
                shape.Width.ToString("F" + precision, CultureInfo.InvariantCulture),
                shape.Height.ToString("F" + precision, CultureInfo.InvariantCulture),
                shape.RotationAngle.ToString("F" + precision, CultureInfo.InvariantCulture));
        }

        #endregion

        public override string ToString()
        {
            // Shows the actual shape, not the pending one.
            return _ActualShape.ToString();
        }

        #region Member Variables

        private readonly ROIRectangle _ActualShape = new ROIRectangle();
        private readonly ROIRectangle _PendingShape = new ROIRectangle();
        private ROIShapeType _ActualShapeType;
        /// <summary>
        /// Set by stream reads and sent by OnGetValueToStream; the PendingShape setter never
        /// changes it.
        /// </summary>
        private ROIShapeType _PendingShapeType;
        /// <summary>
        /// Created once and refreshed in place by ReadRules.
        /// </summary>
        private readonly ROIShapeRules _ShapeRules = ROIShapeRules.Create2MPRulesSearch();

        #endregion
    }
}
