/*
 * Holds gradient points as x, y and a gradient value. Its backing array only grows when the list
 * is opened with more expected entries than it can hold. Entries can be added only while the list
 * is open and only up to the expected count.
 */
using System;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Mutable struct; it is changed in place through the array element, never through a copy.
    /// </summary>
    public struct GradientPointAnnotationEntry
    {
        public short X;
        public short Y;
        public ushort Gradient;

        public void Reset()
        {
            X = 0;
            Y = 0;
            Gradient = 0;
        }

        public void Set(short x, short y, ushort gradient)
        {
            X = x;
            Y = y;
            Gradient = gradient;
        }
    }
    /// <summary>
    /// List of integer pixel points, each with its gradient magnitude, with the same grow-only
    /// storage and count limit as the point list.
    /// </summary>
    public class GradientPointAnnotationList : PixelAnnotationList
    {
        /// <summary>
        /// Backing store that may be longer than the current fill.
        /// </summary>
        private GradientPointAnnotationEntry[] _Entries;
        private uint _MaximumEntries;

        /// <summary>
        /// The array is replaced and cleared only when it is too small. For example, with capacity
        /// 100 and 40 expected, the old 100 slots are kept and not cleared.
        /// </summary>
        protected override void OnOpened()
        {
            if (_ExpectedEntries > _MaximumEntries)
            {
                _Entries = new GradientPointAnnotationEntry[_ExpectedEntries];
                _MaximumEntries = _ExpectedEntries;
                for (int i = 0; i < (int)_MaximumEntries; i++)
                {
                    _Entries[i] = new GradientPointAnnotationEntry();
                    _Entries[i].Reset();
                }
            }
        }

        public void AddEntry(short x, short y, ushort gradient)
        {
            if (!_IsOpen)
            {
                throw new Exception("AddGradientPointEntry called when not open");
            }
            // The limit is the expected count for this fill, not the array length.
            if (_TotalEntries >= _ExpectedEntries)
            {
                throw new Exception("AddEntry called beyond expected number of entries");
            }

            // The base class gets the point before it is stored.
            UpdatePixelRanges(x, y);
            _Entries[_TotalEntries].Set(x, y, gradient);
            _TotalEntries++;
        }

        public GradientPointAnnotationList() : base() { }

        /// <summary>
        /// Returns the whole array; slots at or beyond TotalEntries may still hold values from an
        /// earlier, larger fill.
        /// </summary>
        public GradientPointAnnotationEntry[] Entries { get { return _Entries; } }
    }
}
