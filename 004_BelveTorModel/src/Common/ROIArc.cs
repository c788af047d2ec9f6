/*
 * A region of interest shaped as an arc around a center, defined by start and end angles in
 * degrees, a radius (90 by default) and a width (1 by default). Each setter stores its value and
 * notifies through the inherited FirePropertyChanged only when the value differs. Clone builds a
 * fresh arc and copies the values across with Set. ToString renders the same values for display,
 * using the inherited Precision for the center.
 */
using System;
using BelveTor.Common.Extensions;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    public class ROIArc : ROIShape
    {
        /// <summary>
        /// This center object is kept for the arc's lifetime; the setter and Set copy coordinates
        /// into it instead of replacing it.
        /// </summary>
        private XYPoint _Center = new XYPoint();
        private Angle _StartAngle = new Angle();
        private Angle _EndAngle = new Angle();
        private double _Radius = 90.0;
        private uint _Width = 1;

        public ROIArc()
        { }

        public override ROIShapeType ShapeType
        {
            get
            {
                return ROIShapeType.ArcPath;
            }
        }

        /// <summary>
        /// The clone gets its own XYPoint and Angle objects, so editing the clone leaves this arc
        /// untouched.
        /// </summary>
        public override ROIShape Clone()
        {
            ROIArc ret = new ROIArc();
            ret.Set(this);
            return ret;
        }

        /// <summary>
        /// The center is copied through XYPoint.Set on the existing object, which bypasses the
        /// Center setter, so no Center notification is raised here. The other values go through
        /// their setters and notify only if they change.
        /// </summary>
        public void Set(ROIArc arc)
        {
            this.Center.Set(arc.Center);
            this.StartAngleDegrees = arc.StartAngleDegrees;
            this.EndAngleDegrees = arc.EndAngleDegrees;
            this.Width = arc.Width;
            this.Radius = arc.Radius;
        }
        public override XYPoint Center
        {
            get => _Center;
            set
            {
                // Null is refused before the comparison. When value equals the current center by
                // XYPoint.Equals, nothing is copied or announced.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (_Center.Equals((object)value))
                {
                    return;
                }
                _Center.Set(value);
                FirePropertyChanged("Center");
            }
        }

        public double StartAngleDegrees
        {
            get => _StartAngle.Degrees;
            set
            {
                if (_StartAngle.Degrees != value)
                {
                    _StartAngle.Degrees = value;
                    FirePropertyChanged("StartAngleDegrees");
                }
            }
        }

        public double EndAngleDegrees
        {
            get => _EndAngle.Degrees;
            set
            {
                if (_EndAngle.Degrees != value)
                {
                    _EndAngle.Degrees = value;
                    FirePropertyChanged("EndAngleDegrees");
                }
            }
        }

        public double Radius
        {
            get => _Radius;
            set
            {
                if (_Radius != value)
                {
                    _Radius = value;
                    FirePropertyChanged("Radius");
                }
            }
        }

        public uint Width
        {
            get => _Width;
            set
            {
                if (_Width != value)
                {
                    _Width = value;
                    FirePropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// Center coordinates go through ToStringForDisplay with no group separator and the
        /// inherited Precision. Angles get one decimal and the radius two. For start 30, end 120,
        /// radius 90 and width 1, the tail reads A1=(30.0), A2=(120.0), R=(90.00), W=1.
        /// </summary>
        public override string ToString()
        {
            return string.Format("C=({0:s},{1:s}), A1=({2:F1}), A2=({3:F1}), R=({4:F2}), W={5}",
                _Center.X.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                _Center.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                _StartAngle.Degrees,
                _EndAngle.Degrees,
                this.Radius,
                this.Width);
        }
    }
}
