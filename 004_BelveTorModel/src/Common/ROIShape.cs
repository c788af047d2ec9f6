using System.ComponentModel;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// Base class of the ROI shapes. Raises PropertyChanged when a shape property changes.
    /// </summary>
    public abstract class ROIShape : INotifyPropertyChanged
    {
        public TransformSettings transformSettings;
        /// <summary>
        /// With no transform settings, ToString shows values with 0 decimal digits.
        /// </summary>
        public int Precision { get { return transformSettings != null ? transformSettings.PrecisionDecimalDigits : 0; } }

        /// <summary>
        /// Creates a copy of the shape.
        /// </summary>
        public abstract ROIShape Clone();
        public abstract ROIShapeType ShapeType { get; }
        public abstract XYPoint Center { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void FirePropertyChanged( string propertyID )
        {
            // Copies the handler first so an unsubscribe on another thread between the null check
            // and the call cannot cause a null reference.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null) propertyChanged(this, new PropertyChangedEventArgs(propertyID));
        }
    }
}
