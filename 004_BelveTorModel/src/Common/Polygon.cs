/*
 * Holds one X/Y pair of doubles and raises PropertyChanged for a coordinate only when an
 * assignment actually changes it.
 */
using System.ComponentModel;

namespace BelveTor.Model.Common
{
    public class Polygon : INotifyPropertyChanged
    {
        private double _X;
        private double _Y;

        public Polygon()
        { }

        /// <summary>
        /// Writes the fields directly, so construction raises no events.
        /// </summary>
        public Polygon(double x, double y)
        {
            _X = x;
            _Y = y;
        }

        /// <summary>
        /// Copies X, then Y, through the setters, notifying only for the coordinates that differ.
        /// Passing a null point throws NullReferenceException.
        /// </summary>
        public void Set(Polygon point)
        {
            this.X = point.X;
            this.Y = point.Y;
        }

        public double X
        {
            get => _X;
            set
            {
                // The comparison is exact, so assigning the current value is silent. NaN never
                // equals itself, so assigning NaN always notifies.
                if (_X != value)
                {
                    _X = value;
                    FirePropertyChanged("X");
                }
            }
        }

        public double Y
        {
            get => _Y;
            set
            {
                if (_Y != value)
                {
                    _Y = value;
                    FirePropertyChanged("Y");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged(string propertyID)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyID));
        }
    }
}
