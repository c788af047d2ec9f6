/*
 * Collects pixel-level annotation data and tracks the bounding box of every pixel added. The
 * abstract base holds a header (version, tool type, shape state, shape type, expected entry count)
 * and the min and max X and Y; each subclass keeps a preallocated entry array. A caller opens a
 * list with Open, adds entries with AddEntry while it is open, then calls Close. Reopening clears
 * the header and counts but keeps the array, which only ever grows, so the array can be longer
 * than the number of entries written.
 */
using System;

using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Annotations
{
    public abstract class PixelAnnotationList
    {
        protected bool _IsOpen;

        private ushort _Version;
        private ToolType _ToolType;
        private ushort _ShapeState;
        private ushort _ShapeType;
        protected uint _ExpectedEntries;
        protected uint _TotalEntries;

        private int _MinimumXValue;
        private int _MaximumXValue;
        private int _MinimumYValue;
        private int _MaximumYValue;

        protected abstract void OnOpened();

        /// <summary>
        /// Must run before _TotalEntries is incremented for a new entry. With no entries yet, the
        /// point sets all four bounds instead of being compared against the zeros left by Clear.
        /// </summary>
        protected void UpdatePixelRanges(short x, short y)
        {
            if (_TotalEntries > 0)
            {
                if (x < _MinimumXValue)
                {
                    _MinimumXValue = x;
                }
                if (x > _MaximumXValue)
                {
                    _MaximumXValue = x;
                }
                if (y < _MinimumYValue)
                {
                    _MinimumYValue = y;
                }
                if (y > _MaximumYValue)
                {
                    _MaximumYValue = y;
                }
            }
            else
            {
                _MinimumXValue = x;
                _MaximumXValue = x;
                _MinimumYValue = y;
                _MaximumYValue = y;
            }
        }

        /// <summary>
        /// Leaves the subclass entry array and its capacity alone, so data from an earlier open
        /// stays in the slots beyond TotalEntries.
        /// </summary>
        public void Clear()
        {
            _IsOpen = false;

            _Version = 0;
            _ToolType = ToolType.UNSPECIFIED_TOOL;
            _ShapeState = 0;
            _ShapeType = 0;
            _ExpectedEntries = 0;
            _TotalEntries = 0;

            _MinimumXValue = 0;
            _MaximumXValue = 0;
            _MinimumYValue = 0;
            _MaximumYValue = 0;
        }
        /// <summary>
        /// Clear runs first so OnOpened sees the new expected count with zero entries. _IsOpen is
        /// set only after OnOpened has sized the array.
        /// </summary>
        public void Open(ushort version, ToolType toolType, ushort shapeState, ushort shapeType, uint expectedEntries)
        {
            Clear();

            _Version = version;
            _ToolType = toolType;
            _ShapeState = shapeState;
            _ShapeType = shapeType;
            _ExpectedEntries = expectedEntries;

            OnOpened();

            _IsOpen = true;
        }
        public void Close()
        {
            _IsOpen = false;
        }

        public ushort Version { get { return _Version; } }
        public ToolType ToolType { get { return _ToolType; } }
        public ushort ShapeState { get { return _ShapeState; } }
        public ushort ShapeType { get { return _ShapeType; } }
        public uint TotalEntries { get { return _TotalEntries; } }

        public int MinimumXValue { get { return _MinimumXValue; } }
        public int MaximumXValue { get { return _MaximumXValue; } }
        public int MinimumYValue { get { return _MinimumYValue; } }
        public int MaximumYValue { get { return _MaximumYValue; } }

        /// <summary>
        /// Bounds count whole pixels inclusively: X from 10 to 20 gives a width of 11. With no
        /// entries all bounds are 0, so Width and Height are 1.
        /// </summary>
        public int Width { get { return _MaximumXValue - MinimumXValue + 1; } }
        public int Height { get { return _MaximumYValue - MinimumYValue + 1; } }
    }
    /// <summary>
    /// This is a reference type, so each array slot needs its own instance; OnOpened creates them.
    /// </summary>
    public class PointAngleAnnotationEntry
    {
        public float X;
        public float Y;
        public float Angle;
        public int Quality;

        public void Reset()
        {
            X = 0;
            Y = 0;
            Angle = 0;
            Quality = 0;
        }

        public void Set(float x, float y, float angle, int quality)
        {
            X = x;
            Y = y;
            Angle = angle;
            Quality = quality;
        }
    }
    public class PointAngleAnnotationList : PixelAnnotationList
    {
        private PointAngleAnnotationEntry[] _Entries;
        private uint _MaximumEntries;

        /// <summary>
        /// Reallocates only when more entries are expected than ever before; a smaller or equal
        /// count reuses the old array. Until some open asks for more than zero entries, _Entries
        /// stays null.
        /// </summary>
        protected override void OnOpened()
        {
            if (_ExpectedEntries > _MaximumEntries)
            {
                _Entries = new PointAngleAnnotationEntry[_ExpectedEntries];
                _MaximumEntries = _ExpectedEntries;
                for (int i = 0; i < (int)_MaximumEntries; i++)
                {
                    _Entries[i] = new PointAngleAnnotationEntry();
                    _Entries[i].Reset();
                }
            }
        }

        public void AddEntry(float x, float y, float angle, int quality)
        {
            if (!_IsOpen)
            {
                throw new Exception("AddEntry called when not open");
            }

            // Convert.ToInt16 rounds the float coordinates to the nearest integer, with ties to
            // even, for the bounds, and throws OverflowException outside the short range. The
            // entry itself keeps the unrounded floats.
            UpdatePixelRanges(Convert.ToInt16(x), Convert.ToInt16(y));
            _Entries[_TotalEntries].Set(x, y, angle, quality);
            _TotalEntries++;
        }

        public PointAngleAnnotationList() : base() { }

        public PointAngleAnnotationEntry[] Entries { get { return _Entries; } }
    }
    /// <summary>
    /// This is a mutable struct. AddEntry calls Set on the array element itself, which changes the
    /// slot in place; copying an element to a local and calling Set would change only the copy.
    /// </summary>
    public struct PointAnnotationEntry
    {
        public short X;
        public short Y;

        public void Reset()
        {
            X = 0;
            Y = 0;
        }

        public void Set(short x, short y)
        {
            X = x;
            Y = y;
        }
    }
    /// <summary>
    /// Stores a row with a start and end column. AddEntry records both column ends in the bounds at
    /// that row.
    /// </summary>
    public struct StreakAnnotationEntry
    {
        public ushort RowIndex;
        public ushort ColumnStartIndex;
        public ushort ColumnEndIndex;

        public void Reset()
        {
            RowIndex = 0;
            ColumnStartIndex = 0;
            ColumnEndIndex = 0;
        }

        public void Set(ushort rowIndex, ushort columnStartIndex, ushort columnEndIndex)
        {
            RowIndex = rowIndex;
            ColumnStartIndex = columnStartIndex;
            ColumnEndIndex = columnEndIndex;
        }
    }
    public class StreakAnnotationList : PixelAnnotationList
    {
        private StreakAnnotationEntry[] _Entries;
        private uint _MaximumEntries;

        protected override void OnOpened()
        {
            if (_ExpectedEntries > _MaximumEntries)
            {
                _Entries = new StreakAnnotationEntry[_ExpectedEntries];
                _MaximumEntries = _ExpectedEntries;
                for (int i = 0; i < (int)_MaximumEntries; i++)
                {
                    _Entries[i] = new StreakAnnotationEntry();
                    _Entries[i].Reset();
                }
            }
        }

        public void AddEntry(ushort rowIndex, ushort columnStartIndex, ushort columnEndIndex)
        {
            if (!_IsOpen)
            {
                throw new Exception("AddStreakEntry called when not open");
            }
            // The limit is this open's expected count, not the array length, so a reused larger
            // array cannot be filled past ExpectedEntries.
            if (_TotalEntries >= _ExpectedEntries)
            {
                throw new Exception("AddEntry called beyond expected number of entries");
            }

            // The start column is added before the count goes up and the end column after, so on
            // the first entry the start sets the bounds and the end widens them. For example, row
            // 5 with columns 10 to 20 gives X 10..20 and Y 5..5. Convert.ToInt16 throws
            // OverflowException for values above 32767.
            UpdatePixelRanges(Convert.ToInt16(columnStartIndex), Convert.ToInt16(rowIndex));
            _Entries[_TotalEntries].Set(rowIndex, columnStartIndex, columnEndIndex);
            _TotalEntries++;
            UpdatePixelRanges(Convert.ToInt16(columnEndIndex), Convert.ToInt16(rowIndex));
        }

        public StreakAnnotationList() : base() { }

        public StreakAnnotationEntry[] Entries { get { return _Entries; } }
    }
    public class PointAnnotationList : PixelAnnotationList
    {
        private PointAnnotationEntry[] _Entries;
        private uint _MaximumEntries;

        protected override void OnOpened()
        {
            if (_ExpectedEntries > _MaximumEntries)
            {
                _Entries = new PointAnnotationEntry[_ExpectedEntries];
                _MaximumEntries = _ExpectedEntries;
                for (int i = 0; i < (int)_MaximumEntries; i++)
                {
                    _Entries[i] = new PointAnnotationEntry();
                    _Entries[i].Reset();
                }
            }
        }

        public void AddEntry(short x, short y)
        {
            if (!_IsOpen)
            {
                throw new Exception("AddPointEntry called when not open");
            }
            if (_TotalEntries >= _ExpectedEntries)
            {
                throw new Exception("AddEntry called beyond expected number of entries");
            }

            UpdatePixelRanges(x, y);
            _Entries[_TotalEntries].Set(x, y);
            _TotalEntries++;
        }

        public PointAnnotationList() : base() { }

        public PointAnnotationEntry[] Entries { get { return _Entries; } }
    }
}
