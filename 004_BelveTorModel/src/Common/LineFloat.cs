/*
 * A line described by an anchor point and an angle that announces changes through PropertyChanged.
 * The Point setter and Set copy coordinates into the point object the line already holds. The
 * two-argument constructor instead adopts the caller's point object itself, so later edits to that
 * object show through the line.
 */
using System;
using System.ComponentModel;

namespace BelveTor.Model.Common
{
    public class LineFloat : INotifyPropertyChanged
    {
        private XYPointFloat _point = new XYPointFloat();
        private float _angle;

        // Public constructor, with extra stuff.
        public LineFloat()
        {
            _point.X = 0;
            _point.Y = 0;
            _angle = 0;
        }

        /// <summary>
        /// Keeps the given point reference rather than copying it, and raises no events.
        /// </summary>
        public LineFloat(XYPointFloat pt, float angle)
        {
            _point = pt;
            _angle = angle;
        }

        // Copy constructor.
        public LineFloat(LineFloat other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Routed through the setters, so the new line's own point receives the coordinates and
            // shares nothing with other.
            this.Point = other.Point;
            this.Angle = other.Angle;
        }

        public XYPointFloat Point
        {
            get => _point;
            // Writes X and Y into the held point, so references returned earlier by the getter see
            // the new values. "Point" is raised on every assignment, even when nothing changed.
            set
            {
                _point.X = value.X;
                _point.Y = value.Y;
                FirePropertyChanged("Point");
            }
        }

        public float Angle
        {
            get => _angle;
            set
            {
                _angle = value;
                FirePropertyChanged("Angle");
            }
        }

        /// <summary>
        /// Fires Point, then Angle. Passing a null line throws NullReferenceException.
        /// </summary>
        public void Set(LineFloat line)
        {
            this.Point = line._point;
            this.Angle = line._angle;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is read once into a local, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void FirePropertyChanged(string propertyID)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyID));
        }
    }
}
