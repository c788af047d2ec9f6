/*
 * A line segment between two points with change notification. Default and copy construction give
 * the segment its own two point objects, and the setters and Set overwrite those points'
 * coordinates in place. The two-point constructor stores the caller's objects directly, so the
 * segment and the caller share them.
 */
using System;
using System.ComponentModel;

namespace BelveTor.Model.Common
{
    public class LineSegmentFloat : INotifyPropertyChanged
    {
        private XYPointFloat _point1 = new XYPointFloat();
        private XYPointFloat _point2 = new XYPointFloat();

        // Public constructor, with extra stuff.
        public LineSegmentFloat()
        {
            _point1.X = 0;
            _point1.Y = 0;
            _point2.X = 0;
            _point2.Y = 0;
        }

        /// <summary>
        /// Stores the references as given, so passing the same object twice makes Point1 and Point2
        /// one point.
        /// </summary>
        public LineSegmentFloat(XYPointFloat pt1, XYPointFloat pt2)
        {
            _point1 = pt1;
            _point2 = pt2;
        }

        // Copy constructor.
        public LineSegmentFloat(LineSegmentFloat other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // The setters copy coordinates, so the new segment does not share points with other.
            this.Point1 = other.Point1;
            this.Point2 = other.Point2;
        }

        public XYPointFloat Point1
        {
            get => _point1;
            // Writes into the existing point and fires "Point1" even if the coordinates are
            // unchanged.
            set
            {
                _point1.X = value.X;
                _point1.Y = value.Y;
                FirePropertyChanged("Point1");
            }
        }

        public XYPointFloat Point2
        {
            get => _point2;
            set
            {
                _point2.X = value.X;
                _point2.Y = value.Y;
                FirePropertyChanged("Point2");
            }
        }

        /// <summary>
        /// Fires Point1, then Point2. Passing a null line throws NullReferenceException.
        /// </summary>
        public void Set(LineSegmentFloat line)
        {
            this.Point1 = line._point1;
            this.Point2 = line._point2;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged(string propertyID)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyID));
        }
    }
}
