/*
 * Holds one match result: a center, a rotation in degrees, a quality score and a second center
 * labelled RWC. The constructor fixes all of these, except that the coordinates of the two centers
 * can later be overwritten in place. Precision comes from an optionally attached TransformSettings
 * and is 0 without one.
 */
using System.ComponentModel;

namespace BelveTor.Model.Common
{
    public class MatchPoint : INotifyPropertyChanged
    {
        /// <summary>
        /// readonly fixes which point objects are held but not their coordinates, which the Center
        /// and RWC_Center setters overwrite.
        /// </summary>
        private readonly XYPoint _Center;
        private readonly float _RotationDegrees;
        private readonly float _Quality;
        private readonly XYPoint _RWC_Center;

        /// <summary>
        /// A public field left null until a caller attaches settings; Precision reads it on every
        /// access.
        /// </summary>
        public TransformSettings transformSettings = null;
        public int Precision
        {
            get
            {
                if (transformSettings != null)
                {
                    return transformSettings.PrecisionDecimalDigits;
                }
                else
                { 
                    return 0;
                }
            }
        }

        /// <summary>
        /// The floats go straight to the XYPoint constructor. Rotation and quality have no setters
        /// afterwards.
        /// </summary>
        public MatchPoint(float x, float y, float rotationDegrees, float quality, float RWC_x, float RWC_y)
        {
            _Center = new XYPoint(x, y);
            _RotationDegrees = rotationDegrees;
            _Quality = quality;
            _RWC_Center = new XYPoint(RWC_x, RWC_y);
        }

        public XYPoint Center
        {
            get => _Center;
            // Copies coordinates into the held object, so references taken from the getter see the
            // change. No event is raised.
            set
            {
                _Center.X = value.X;
                _Center.Y = value.Y;
            }
        }

        public float RotationDegrees
        {
            get => _RotationDegrees;
        }

        public float Quality
        {
            get => _Quality;
        }


        public XYPoint RWC_Center
        {
            get => _RWC_Center;
            set
            {
                _RWC_Center.X = value.X;
                _RWC_Center.Y = value.Y;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
