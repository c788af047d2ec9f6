/*
 * Loads a tool's list of annotation records from a binary stream into an observable collection of
 * typed entries. Read takes a header of version, tool type and record count. For each record, it
 * reads the shared part into one reused AnnotationEntry, picks a subclass from its shape type,
 * builds it from that shared part and then calls that entry's Read on the same stream. Consecutive
 * transition-point or rectangle-object records are merged into one entry, so Count, which tracks
 * records, can be larger than Entries.Count. Clear and AddEntry keep Count in step for lists built
 * in code.
 */
using System.Collections.ObjectModel;
using System.IO;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Holds the decoded header fields and the typed annotation entries of one tool.
    /// </summary>
    public class VectorAnnotationList
    {
        #region Tool Schematic Vector List - Constants

        /*
        * Shape State Definitions (10000 Reserved for Common BelveTor Definitions)
        */
        public const ushort SHAPE_STATE_UNDEFINED = 0000;
        public const ushort SHAPE_STATE_PASS = 0001;
        public const ushort SHAPE_STATE_FAIL = 0002;
        /// <summary>
        /// C# has no octal literals, so leading zeros are ignored: 0010 is ten and 0037 is
        /// thirty-seven; ShapeStateToBrush switches on these decimal values.
        /// </summary>
        public const ushort SHAPE_STATE_WEAK = 0010;
        public const ushort SHAPE_STATE_STRONG = 0011;
        public const ushort SHAPE_STATE_DARK = 0020;
        public const ushort SHAPE_STATE_BRIGHT = 0021;
        public const ushort SHAPE_STATE_BOUNDARY = 0025;
        public const ushort SHAPE_STATE_BEADBGBRIGHT = 0030;
        public const ushort SHAPE_STATE_BEADBGDARK = 0031;
        public const ushort SHAPE_STATE_BEADIGNORED = 0032;
        public const ushort SHAPE_STATE_BEADREJECTED = 0033;
        public const ushort SHAPE_STATE_BEADNARROW = 0034;
        public const ushort SHAPE_STATE_BEADGOOD = 0035;
        public const ushort SHAPE_STATE_BEADWIDE = 0036;
        public const ushort SHATE_STATE_BRUSH_MATCH = 0037; // Solar Bright

        /*
        * Shape Type Definitions 
        */
        public const ushort SHAPE_TYPE_UNDEFINED = 0; // BelveTor
        /// <summary>
        /// Read turns only the shape types named in its switch into entries.
        /// </summary>
        public const ushort SHAPE_TYPE_POINT = 1; // BelveTor
        public const ushort SHAPE_TYPE_POINTS = 2; // BelveTor
        public const ushort SHAPE_TYPE_POINTS_ANGLE_QUALITY = 3; // BelveTor
        public const ushort SHAPE_TYPE_POINTS_GRADIENT = 4; // BelveTor
        public const ushort SHAPE_TYPE_POINTS_SYMMETRY = 7; // BelveTor
        public const ushort SHAPE_TYPE_STREAK = 5; // BelveTor
        public const ushort SHAPE_TYPE_STREAKS = 6; // BelveTor
        public const ushort SHAPE_TYPE_POLYGON = 10; // BelveTor
        public const ushort SHAPE_TYPE_CIRCLE_WITH_RADIUS = 20; // BelveTor Only
        public const ushort SHAPE_TYPE_CIRCULE_WITH_DIAMETER = 21; // BelveTor Only
        public const ushort SHAPE_TYPE_RECTANLGE_LEFT_TOP_RIGHT_BOTTOM = 30; // BelveTor Only
        public const ushort SHAPE_TYPE_RECTANGLE_LEFT_TOP_WIDTH_HEIGHT = 31; // BelveTor Only
        public const ushort SHAPE_TYPE_RECTANGLE_CENTERXY_WIDTH_HEIGHT = 32; // BelveTor Only
        public const ushort SHAPE_TYPE_ELLIPSE_CENTERXY_WIDTH_HEIGHT = 40; // BelveTor Only
        public const ushort SHAPE_TYPE_NUMERIC_INT32 = 50; // BelveTor Only
        public const ushort SHAPE_TYPE_TEXT = 60; // BelveTor Only
        public const ushort SHAPE_TYPE_ANGLE = 70; // BelveTor Only
        public const ushort SHAPE_TYPE_POINT_TO_POINT = 71; // BelveTor Only
        public const ushort SHAPE_TYPE_LINE_TO_LINE = 72; // BelveTor Only
        public const ushort SHAPE_TYPE_POINT_TO_LINE = 73; // BelveTor Only
        public const ushort SHAPE_TYPE_FITTED_LINE = 74; // BelveTor Only
        public const ushort SHAPE_TYPE_TRANSITION_POINTS = 75; // BelveTor Only
        public const ushort SHAPE_TYPE_RECTANGLE_OBJECTS = 76; // BelveTor Only
        public const ushort SHAPE_TYPE_LINE_DETECT = 77; // BelveTor Only
        public const ushort SHAPE_TYPE_CIRCLE_DETECT = 78; // BelveTor Only
        #endregion
        #region Tool Schematic Vector List - Member Variables
        private ushort _Version;
        private ToolType _ToolType;
        /// <summary>
        /// Counts records, from the stream header or from AddEntry calls, not the number of items
        /// in Entries.
        /// </summary>
        private uint _Count;
        private ObservableCollection<AnnotationEntry> _Entries;
        #endregion
        /// <summary>
        /// One scratch entry shared by every record; each Read overwrites it before a typed entry
        /// is built from it.
        /// </summary>
        private AnnotationEntry _AnnotationEntry = new AnnotationEntry();

        #region Tool Schematic Vector List - Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public VectorAnnotationList()
        {
            _Entries = new ObservableCollection<AnnotationEntry>();
        }
        #endregion

        #region Procedures for deriving the string representation of the above properties
        public void Clear()
        {
            // Resets every header field along with the entries, so a cleared list matches a
            // freshly constructed one.
            this._Version = 0;
            this._ToolType = ToolType.UNSPECIFIED_TOOL;
            this._Count = 0;
            this._Entries.Clear();
        }

        public void AddEntry(AnnotationEntry newEntry)
        {
            // No duplicate check is made, and each call adds one to Count.
            this._Entries.Add(newEntry);
            this._Count += 1;
        }

        #region Read and Write Routines for Tool Schematic Vector List

        /// <summary>
        /// Method to read VectorAnnotation List Data into the VectorAnnotationList data table
        /// </summary>
        public void Read(BinaryReader streamReader)
        {
            // BinaryReader reads little-endian, so the header is 8 bytes: UInt16 version, UInt16
            // tool type, UInt32 record count. A stream that ends early throws
            // EndOfStreamException, and entries read up to that point stay in the list.
            this._Version = streamReader.ReadUInt16();
            this._ToolType = (ToolType)streamReader.ReadUInt16();
            this._Count = streamReader.ReadUInt32();
            // Entries from an earlier read are dropped; Count has already been replaced by the new
            // header value.
            this._Entries.Clear();

            // Declared outside the loop so the previous record's entry is still available for
            // merging.
            AnnotationEntry newEntry = null;

            for (int i = 0; i < this._Count; ++i)
            {
                // The shared part of the record must be read first, because its ShapeType chooses
                // the entry class.
                this._AnnotationEntry.Read(streamReader);

                switch (this._AnnotationEntry.ShapeType) 
                {
                    case SHAPE_TYPE_POINT_TO_POINT: newEntry = new AnnotationEntryPointToPoint(this._AnnotationEntry); break;
                    case SHAPE_TYPE_ANGLE: newEntry = new AnnotationEntryAngle(this._AnnotationEntry); break;
                    case SHAPE_TYPE_LINE_TO_LINE: newEntry = new AnnotationEntryLineToLine(this._AnnotationEntry); break;
                    case SHAPE_TYPE_POINT_TO_LINE: newEntry = new AnnotationEntryPointToLine(this._AnnotationEntry); break;
                    case SHAPE_TYPE_FITTED_LINE: newEntry = new AnnotationEntryLocate(this._AnnotationEntry); break;
                    // Consecutive records of these two shapes go into one entry, whose Read appends
                    // each of them; after any other shape a new entry is made.
                    case SHAPE_TYPE_TRANSITION_POINTS: newEntry = newEntry as AnnotationEntryEdge ?? new AnnotationEntryEdge(this._AnnotationEntry); break;
                    case SHAPE_TYPE_RECTANGLE_OBJECTS: newEntry = newEntry as AnnotationEntryObjectWidth ?? new AnnotationEntryObjectWidth(this._AnnotationEntry); break;
                    case SHAPE_TYPE_LINE_DETECT: newEntry = new AnnotationEntryLineDetect(this._AnnotationEntry); break;
                    case SHAPE_TYPE_CIRCLE_DETECT: newEntry = new AnnotationEntryCircleDetect(this._AnnotationEntry); break;
                    case SHAPE_TYPE_POLYGON: newEntry = new AnnotationEntryPolygon(this._AnnotationEntry); break;
                    default: break;
                }

                if (newEntry != null)
                {
                    newEntry.Read(streamReader);
                    // The Contains check keeps a merged entry from being added again. Example:
                    // three consecutive transition-point records give one AnnotationEntryEdge
                    // whose Read runs three times; it is added once, so Count is 3 while Entries
                    // gains one item.
                    if (!_Entries.Contains(newEntry))
                    {
                        _Entries.Add(newEntry);
                    }
                }
            }
        }


        #endregion
        #endregion

        #region Properties for the Tool Schematic Vector List

        public ushort Version
        {
            get { return this._Version; }
        }

        public ToolType ToolType
        {
            get { return this._ToolType; }
        }

        public uint Count
        {
            get { return this._Count; }
        }

        /// <summary>
        /// Returns the live collection; adding or removing through it does not change Count.
        /// </summary>
        public ObservableCollection<AnnotationEntry> Entries
        {
            get { return this._Entries; }
        }

        #endregion
    }
}
