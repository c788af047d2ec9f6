/*
 * Holds a region-of-interest path that is either a line or an arc, each with a width, in two
 * copies: an actual shape filled from a binary stream and a pending shape that callers edit and
 * that is written back out as text. Four shape objects are created once, and _ActualPath and
 * _PendingPath point at whichever of them the matching type field selects. The base class's sync
 * hooks move a shape from one side to the other through the property setters, so type changes and
 * change notifications follow the same path as an outside edit. When the base reports limits, the
 * binary read also fills Limits and converts them into PathRules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;
using BelveTor.Common;
using BelveTor.Common.Extensions;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    public class PathROIValue : DataValue, IROIDataValue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly PathROIObject _PathROIObject;

        /// <summary>
        /// _ActualROIType and _PendingROIType choose which of the line or arc objects the matching
        /// path field points at; each is changed right before that field is retargeted.
        /// </summary>
        private ROIShapeType _ActualROIType;
        private ROIShapeType _PendingROIType;

        //Private Members
        private ROIShape _ActualPath;
        private ROIShape _PendingPath;

        #region Rules

        /// <summary>
        /// The setter rejects null and passes the given rules to Copy on the one readonly
        /// _PathRules instance, so the reference returned by the getter never changes.
        /// </summary>
        public ROIPathRules PathRules
        {
            get { return _PathRules; }
            set
            {
                if (value == null) throw new ArgumentNullException("PathRules.Set.value");
                _PathRules.Copy(value);
                FirePropertyChanged("PathRules");
            }
        }

        /// <summary>
        /// Starts from the defaults of Create2MPRulesDefault; in the shown code it is replaced only
        /// by the binary read when limits are present.
        /// </summary>
        private readonly ROIPathRules _PathRules = ROIPathRules.Create2MPRulesDefault();

        /// <summary>
        /// Readonly, so the same four objects last for the value's lifetime: setters hand new data
        /// to their Set method and the stream reader writes their fields directly, which is what
        /// lets the path fields and UpdateTransformSettings hold them by reference.
        /// </summary>
        private readonly ROILine _ActualLine = new ROILine();
        private readonly ROILine _PendingLine = new ROILine();
        private readonly ROIArc _ActualArc = new ROIArc();
        private readonly ROIArc _PendingArc = new ROIArc();

        #endregion

        /// <summary>
        /// Both types start as LinePath, so the switch here always takes the line branch; the
        /// transform settings are pushed to all four shapes last.
        /// </summary>
        public PathROIValue(bool isLocked, PathROIObject pathROIObject, uint instanceIndex, ushort instanceLifeTimeID,
            TransformSettings transformSettings)
            : base(isLocked, pathROIObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (pathROIObject == null) throw new ArgumentNullException("PathROIValue");

            _PathROIObject = pathROIObject;

            _ActualROIType = _PendingROIType = ROIShapeType.LinePath;

            switch (_ActualROIType)
            {
                case ROIShapeType.LinePath:
                    _ActualPath = _ActualLine;
                    _PendingPath = _PendingLine;
                    break;

                case ROIShapeType.ArcPath:
                    _ActualPath = _ActualArc;
                    _PendingPath = _PendingArc;
                    break;

                default:
                    throw new Exception("Unsupported ROI Path detected");
            }

            UpdateTransformSettings();
        }

        /// <summary>
        /// Gives all four shapes the base class's _TransformSettings, so switching between line and
        /// arc keeps the same transform; in the shown code it runs only from the constructor.
        /// </summary>
        private void UpdateTransformSettings()
        {
            _ActualLine.transformSettings = _TransformSettings;
            _PendingLine.transformSettings = _TransformSettings;
            _ActualArc.transformSettings = _TransformSettings;
            _PendingArc.transformSettings = _TransformSettings;
        }

        /// <summary>
        /// Raised only from the ActualPath and PendingPath setters, not when the line or arc
        /// setters retarget the path field directly.
        /// </summary>
        public event EventHandler ActualPath_Updated;
        public event EventHandler PendingPath_Updated;

        public ROIShapeType ActualROIType
        {
            get { return _ActualROIType; }
        }

        public ROIShapeType PendingROIType
        {
            get { return _PendingROIType; }
        }


        /// <summary>
        /// Private setter used by OnSynchActualToPending: rejects null, hands the value to Set on
        /// the fixed line object, switches the actual type to LinePath if needed and points
        /// _ActualPath at the line, raising property changes but not ActualPath_Updated.
        /// </summary>
        public ROILine ActualLine
        {
            get { return _ActualLine; }
            private set
            {
                if (value == null) throw new ArgumentNullException("value");

                _ActualLine.Set(value);

                if (_ActualROIType != ROIShapeType.LinePath)
                {
                    _ActualROIType = ROIShapeType.LinePath;
                    FirePropertyChanged("ActualLROIType");
                }

                _ActualPath = _ActualLine;
                FirePropertyChanged("ActualLine");
            }
        }

        /// <summary>
        /// Public pending counterpart; unlike the actual setters, the PendingLine notification is
        /// raised before _PendingPath is switched to the line.
        /// </summary>
        public ROILine PendingLine
        {
            get { return _PendingLine; }
            set
            {
                // Reads IsLocked and discards the value, so any effect comes from the base getter
                // alone.
                var _ = IsLocked;

                if (value == null) throw new ArgumentNullException("value");

                _PendingLine.Set(value);

                if (_PendingROIType != ROIShapeType.LinePath)
                {
                    _PendingROIType = ROIShapeType.LinePath;
                    FirePropertyChanged("PendingROIType");
                }

                FirePropertyChanged("PendingLine");
                _PendingPath = _PendingLine;
            }
        }

        /// <summary>
        /// Same steps as ActualLine for the arc object, moving _ActualROIType to ArcPath when it
        /// was a line.
        /// </summary>
        public ROIArc ActualArc
        {
            get { return _ActualArc; }
            private set
            {
                if (value == null) throw new ArgumentNullException("value");

                _ActualArc.Set(value);

                if (_ActualROIType != ROIShapeType.ArcPath)
                {
                    _ActualROIType = ROIShapeType.ArcPath;
                    FirePropertyChanged("ActualLROIType");
                }

                _ActualPath = _ActualArc;
                FirePropertyChanged("ActualArc");
            }
        }

        /// <summary>
        /// Mirrors PendingLine for arcs, again notifying PendingArc before _PendingPath is
        /// retargeted.
        /// </summary>
        public ROIArc PendingArc
        {
            get { return _PendingArc; }
            set
            {
                var _ = IsLocked;

                if (value == null) throw new ArgumentNullException("value");

                _PendingArc.Set(value);

                if (_PendingROIType != ROIShapeType.ArcPath)
                {
                    _PendingROIType = ROIShapeType.ArcPath;
                    FirePropertyChanged("PendingROIType");
                }

                FirePropertyChanged("PendingArc");
                _PendingPath = _PendingArc;
            }
        }

        /// <summary>
        /// Private, and the only place ActualPath_Updated is raised; callers in the shown code pass
        /// _ActualLine or _ActualArc after setting _ActualROIType to match.
        /// </summary>
        public ROIShape ActualPath
        {
            get { return _ActualPath; }
            private set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (value == null) throw new Exception("Invalid Path assigned");
                _ActualPath = value;
                FirePropertyChanged("ActualPath");
                if (ActualPath_Updated != null) ActualPath_Updated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Pending counterpart, which also reads IsLocked first; PendingPath_Updated follows the
        /// PendingPath property notification.
        /// </summary>
        public ROIShape PendingPath
        {
            get { return _PendingPath; }
            private set
            {
                var _ = IsLocked;

                if (value == null) throw new ArgumentNullException("value");
                if (value == null) throw new Exception("Invalid Path assigned");
                _PendingPath = value;
                FirePropertyChanged("PendingPath");
                if (PendingPath_Updated != null) PendingPath_Updated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Overwrites the pending side with the actual shape, chosen by the actual type: if the
        /// actual is an arc and the pending a line, PendingArc's setter moves _PendingROIType to
        /// ArcPath, then PendingPath raises PendingPath_Updated. Using the public setters means the
        /// IsLocked read and every notification happen as for an outside edit.
        /// </summary>
        protected override void OnSynchPendingToActual()
        {
            switch (_ActualROIType)
            {
                case ROIShapeType.LinePath:
                    PendingLine = ActualLine;
                    PendingPath = PendingLine;
                    break;

                case ROIShapeType.ArcPath:
                    PendingArc = ActualArc;
                    PendingPath = PendingArc;
                    break;

                default:
                    throw new Exception("Internal error synching pending to actual");
            }
        }

        /// <summary>
        /// Reverse direction, chosen by the pending type: the pending line or arc goes to the
        /// private actual setter, then ActualPath raises ActualPath_Updated.
        /// </summary>
        protected override void OnSynchActualToPending()
        {
            switch (_PendingROIType)
            {
                case ROIShapeType.LinePath:
                    ActualLine = PendingLine;
                    ActualPath = ActualLine;
                    break;

                case ROIShapeType.ArcPath:
                    ActualArc = PendingArc;
                    ActualPath = ActualArc;
                    break;

                default:
                    throw new Exception("Internal error synching actual to pending");
            }
        }

        /// <summary>
        /// Raises the PendingPath notification without changing any field and without raising
        /// PendingPath_Updated.
        /// </summary>
        public void FirePropertyChangedPath()
        {
            FirePropertyChanged("PendingPath");
        }

        /// <summary>
        /// The private setter copies each field of the given Rules into _Limits; Shapes is a list,
        /// so its reference is shared, not its items. It is set only by the binary read.
        /// </summary>
        public Rules Limits
        {
            get { return _Limits; }
            private set
            {
                _Limits.Size = value.Size;
                _Limits.Version = value.Version;
                _Limits.Meaning = value.Meaning;
                _Limits.Availability = value.Availability;
                _Limits.TransrotType = value.TransrotType;
                _Limits.WidthStep = value.WidthStep;
                _Limits.ROIBoundsMinX = value.ROIBoundsMinX;
                _Limits.ROIBoundsWidth = value.ROIBoundsWidth;
                _Limits.ROIBoundsMinY = value.ROIBoundsMinY;
                _Limits.ROIBoundsHeight = value.ROIBoundsHeight;
                _Limits.MinLength = value.MinLength;
                _Limits.MaxLength = value.MaxLength;
                _Limits.MinWidth = value.MinWidth;
                _Limits.MaxWidth = value.MaxWidth;
                _Limits.ShapesCount = value.ShapesCount;
                _Limits.Shapes = value.Shapes;
                _Limits.MergeAngleDegrees = value.MergeAngleDegrees;
                FirePropertyChanged("Limits");
            }
        }
        /// <summary>
        /// Holds the Rules(true) defaults until a stream with limits arrives.
        /// </summary>
        private Rules _Limits = new Rules(true);

        /// <summary>
        /// Field order matches the order in which OnSetValueFromStream reads the limits block,
        /// except that the leftover-byte count read between ShapesCount and the shape entries has
        /// no field.
        /// </summary>
        public struct Rules
        {
            public UInt16 Size;
            public UInt16 Version;
            public UInt16 Meaning;
            public UInt16 Availability;
            public UInt16 TransrotType;
            public UInt16 WidthStep;
            public Single ROIBoundsMinX;
            public Single ROIBoundsWidth;
            public Single ROIBoundsMinY;
            public Single ROIBoundsHeight;
            public Single MinLength;
            public Single MaxLength;
            public UInt32 MinWidth;
            public UInt32 MaxWidth;
            public UInt32 ShapesCount;
            public List<EnumerationValue.EnumerationRule> Shapes; // Vector32
            public UInt32 MergeAngleDegrees;

            /// <summary>
            /// With useDefaults the bounds start one field-of-view width or height below zero and
            /// span three of them, so X runs from -MAX_FOV_WIDTH to 2*MAX_FOV_WIDTH; without it
            /// everything is zero and Shapes is null.
            /// </summary>
            public Rules(bool useDefaults)
            {
                if (useDefaults)
                {
                    Size = 44;
                    Version = 1;
                    Meaning = 0;
                    Availability = 0;
                    TransrotType = 0;
                    WidthStep = 1;
                    ROIBoundsMinX = -1*Defaults.MAX_FOV_WIDTH;
                    ROIBoundsWidth = 3*Defaults.MAX_FOV_WIDTH;
                    ROIBoundsMinY = -1*Defaults.MAX_FOV_HEIGHT;
                    ROIBoundsHeight = 3*Defaults.MAX_FOV_HEIGHT;
                    MinLength = 0;
                    MaxLength = 0;
                    MinWidth = 0;
                    MaxWidth = 2048;
                    ShapesCount = 0;
                    Shapes = new List<EnumerationValue.EnumerationRule>();
                    // Kept when a stream's Version is below 2, because the read starts from these
                    // defaults and only overwrites MergeAngleDegrees for Version 2 or later.
                    MergeAngleDegrees = 10;
                }
                else
                {
                    Size = 0;
                    Version = 0;
                    Meaning = 0;
                    Availability = 0;
                    TransrotType = 0;
                    WidthStep = 0;
                    ROIBoundsMinX = 0;
                    ROIBoundsWidth = 0;
                    ROIBoundsMinY = 0;
                    ROIBoundsHeight = 0;
                    MinLength = 0;
                    MaxLength = 0;
                    MinWidth = 0;
                    MaxWidth = 0;
                    ShapesCount = 0;
                    Shapes = null;
                    MergeAngleDegrees = 0;
                }
            }
        }

        /// <summary>
        /// Binary only: returns false without reading anything when isBinary is false. Reads a
        /// three-UInt16 header, then the shape named by its third word straight into the actual
        /// line or arc, then a limits block only if the base's HasLimits is set; the pending side
        /// is left untouched.
        /// </summary>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes,
            bool isBinary)
        {
            if (isBinary)
            {
                // VS_ROILrep
                streamReader.ReadUInt16(); // hdr num for pixelmap entries
                streamReader.ReadUInt16(); // reserved 
                // Compared against the ROIShapeType values; any other value throws before a shape
                // field is read.
                UInt16 shapeType = streamReader.ReadUInt16();

                switch (shapeType)
                {
                    case (UInt16)ROIShapeType.LinePath:
                    {
                        // The line body is four Singles and a UInt32 width, 20 bytes in all.
                        _ActualLine.Start.X = streamReader.ReadSingle();
                        _ActualLine.Start.Y = streamReader.ReadSingle();
                        _ActualLine.End.X = streamReader.ReadSingle();
                        _ActualLine.End.Y = streamReader.ReadSingle();
                        _ActualLine.Width = streamReader.ReadUInt32();
                        _ActualROIType = ROIShapeType.LinePath;
                        // The type is set before ActualPath so that handlers of ActualPath_Updated
                        // see a matching ActualROIType.
                        ActualPath = _ActualLine;
                        break;
                    }

                    case (UInt16)ROIShapeType.ArcPath:
                    {
                        // The arc body is six Singles, 24 bytes; the last is the width, truncated
                        // toward zero by the cast to uint, so 3.9 becomes 3.
                        _ActualArc.Center.X = streamReader.ReadSingle();
                        _ActualArc.Center.Y = streamReader.ReadSingle();
                        _ActualArc.Radius = streamReader.ReadSingle();
                        _ActualArc.StartAngleDegrees = streamReader.ReadSingle();
                        _ActualArc.EndAngleDegrees = streamReader.ReadSingle();
                        _ActualArc.Width = (uint)streamReader.ReadSingle();
                        _ActualROIType = ROIShapeType.ArcPath;
                        ActualPath = _ActualArc;
                        break;
                    }

                    default:
                        throw new Exception(string.Format("PathROIValue: path {0} not implemented", shapeType));
                }

                if (HasLimits)
                {
                    // Starting from the defaults means a field the stream does not supply, here
                    // MergeAngleDegrees when Version is below 2, keeps its default.
                    Rules rules = new Rules(true);

                    // Size and Version are read as Int16 and cast, giving the same bits as
                    // ReadUInt16.
                    rules.Size = (UInt16)streamReader.ReadInt16(); // Little Endian Bytes order haddled by underlyin BinaryReader
                    rules.Version = (UInt16)streamReader.ReadInt16();
                    rules.Meaning = streamReader.ReadUInt16();
                    rules.Availability = streamReader.ReadUInt16();
                    rules.TransrotType = streamReader.ReadUInt16();
                    rules.WidthStep = streamReader.ReadUInt16();

                    rules.ROIBoundsMinX = streamReader.ReadSingle();
                    rules.ROIBoundsWidth = streamReader.ReadSingle();
                    rules.ROIBoundsMinY = streamReader.ReadSingle();
                    rules.ROIBoundsHeight = streamReader.ReadSingle();

                    rules.MinLength = streamReader.ReadSingle();
                    rules.MaxLength = streamReader.ReadSingle();

                    rules.MinWidth = streamReader.ReadUInt32();
                    rules.MaxWidth = streamReader.ReadUInt32();

                    rules.ShapesCount = streamReader.ReadUInt32();
                    // Each shape entry is two UInt16s, 4 bytes, so a count whose entries alone
                    // would exceed the whole value is rejected: with streamLengthBytes 100,
                    // ShapesCount 30 needs 120 bytes and throws. The long cast keeps the product
                    // from wrapping.
                    if ((long)rules.ShapesCount * 4 > streamLengthBytes)
                        throw new Exception("Invalid stream Length for PathROIValue (invalid shapes count)");
                    // This many bytes are consumed before the shape entries, so the entries start
                    // after them; the same bound against the total length applies.
                    UInt32 leftoverBytesCount = streamReader.ReadUInt32();
                    if ((long)leftoverBytesCount > streamLengthBytes)
                        throw new Exception("Invalid stream Length for PathROIValue (invalid leftover bytes)");
                    byte[] leftoverBytes = streamReader.ReadBytes((int)leftoverBytesCount);
                    rules.Shapes = new List<EnumerationValue.EnumerationRule>();

                    for (int i = 0; i < rules.ShapesCount; i++)
                    {
                        UInt16 first = streamReader.ReadUInt16();
                        UInt16 second = streamReader.ReadUInt16();
                        rules.Shapes.Add(new EnumerationValue.EnumerationRule(first, second));
                    }
                    if (rules.Version >= 2)
                        rules.MergeAngleDegrees = streamReader.ReadUInt32();

                    // The raw limits are published before the derived PathRules, so the Limits
                    // notification fires first.
                    Limits = rules;

                    // Converts the raw limits: enum fields by direct cast, WidthStep becomes
                    // WidthModulus, and the bounds become BoundingBox as X, Y, Width, Height.
                    ROIPathRules newRules = new ROIPathRules();

                    newRules.Meaning = (ROIMeaningType)rules.Meaning;
                    newRules.Availability = (ROIAvailabilityType)rules.Availability;
                    newRules.TransrotType = (ROITransrotType)rules.TransrotType;

                    newRules.MinimumWidth = rules.MinWidth;
                    newRules.MaximumWidth = rules.MaxWidth;
                    newRules.MinimumLength = rules.MinLength;
                    newRules.MaximumLength = rules.MaxLength;

                    newRules.WidthModulus = rules.WidthStep;

                    newRules.BoundingBox.X = rules.ROIBoundsMinX;
                    newRules.BoundingBox.Y = rules.ROIBoundsMinY;
                    newRules.BoundingBox.Width = rules.ROIBoundsWidth;
                    newRules.BoundingBox.Height = rules.ROIBoundsHeight;

                    // Only entries whose enumValue is LinePath or ArcPath reach AllowedPaths;
                    // other values are skipped, and Add is called once per matching entry, repeats
                    // included.
                    foreach (EnumerationValue.EnumerationRule shapeMapping in rules.Shapes)
                    {
                        switch (shapeMapping.enumValue)
                        {
                            
                            case (UInt16)ROIShapeType.LinePath:
                                newRules.AllowedPaths.Add(ROIShapeType.LinePath);
                                break;

                            case (UInt16)ROIShapeType.ArcPath:
                                newRules.AllowedPaths.Add(ROIShapeType.ArcPath);
                                break;
                        }
                    }
                    // The active shape comes from the type just read, not from the pending side.
                    newRules.ActiveShapeType = _ActualROIType;
                    newRules.MergeAngleDegrees = rules.MergeAngleDegrees;
                    PathRules = newRules;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the pending shape, not the actual one, as ASCII text rather than the binary
        /// layout that is read: with Precision 2, a line from (1, 2.5) to (3, 4) of width 5 gives
        /// (LineWithWidth:1.00:2.50:3.00:4.00:5). Coordinates, radius and angles use fixed-point
        /// with Precision decimals in the invariant culture, so the decimal separator is a dot;
        /// width is written as an integer.
        /// </summary>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            string value = "(";

            if (_PendingROIType == ROIShapeType.LinePath)
            {
                value += "LineWithWidth:";
                // The inner ToString already yields a string, and a string argument ignores the s
                // format item, so the formatted text passes through unchanged.
                value += string.Format("{0:s}", _PendingLine.Start.X.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0:s}", _PendingLine.Start.Y.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0:s}", _PendingLine.End.X.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0:s}", _PendingLine.End.Y.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0}", _PendingLine.Width);
            }
            else if (_PendingROIType == ROIShapeType.ArcPath)
            {
                value += "ArcWithWidth:";
                value += string.Format("{0:s}", _PendingArc.Center.X.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0:s}", _PendingArc.Center.Y.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0:s}",
                    _PendingArc.Radius.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0:s}",
                    _PendingArc.StartAngleDegrees.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0:s}",
                    _PendingArc.EndAngleDegrees.ToString("F" + Precision, CultureInfo.InvariantCulture));
                value += ":";
                value += string.Format("{0}",
                    _PendingArc.Width);
            }
            else
            {
                throw new Exception("Wrong ROI Type");
            }
            value += ")";

            // Each character becomes one byte through Convert.ToByte, with no length prefix or
            // terminator.
            for (int i = 0; i < value.Length; i++)
                streamWriter.Write(Convert.ToByte(value[i]));

            return true;
        }

        /// <summary>
        /// Uses the actual type and shape; FriendlyString is the same text in lower case.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", _ActualROIType, _ActualPath.ToString());
        }

        public override string FriendlyString
        {
            get { return ToString().ToLower(); }
        }


    }
}
