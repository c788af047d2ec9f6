/*
 * Models a rotatable rectangular region as a top-left corner plus width, height and rotation
 * angle, and raises the base shape's change notifications when width, height or angle really
 * change. Center is derived from the corner and half the size, and setting it moves the corner
 * while keeping the size. The copy constructor and Clone both copy through Set. Setters throw when
 * width or height is not positive or the angle is outside -360 to 360.
 */
using System;
using BelveTor.Common.Extensions;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
	/// <summary>
	/// xVR program search region rectangle definition Area.
	/// </summary>
	public class ROIRectangle : ROIShape
	{
        public ROIRectangle()
        {
        }

        public ROIRectangle(ROIRectangle other)
        {
            // The other rectangle must not be null, since Set reads its members directly.
            Set(other);
        }

        public override ROIShape Clone()
        {
            ROIRectangle copy = new ROIRectangle();
            copy.Set(this);
            return copy;
        }

		/// <summary>
		/// A type of the ROI shape: Rectangle, circle, ellipse.
		/// </summary>
		public override ROIShapeType ShapeType { get { return ROIShapeType.Rectangle; } }




        public void Set(ROIRectangle rectangle)
        {
            // The corner goes through its own Set rather than assignment, so this rectangle keeps
            // its current corner object.
            _Corner.Set(rectangle.Corner);
            // Width, Height and RotationAngle go through their setters, so each raises
            // PropertyChanged only if its value differs and throws if out of range.
            Width = rectangle.Width;
		    Height = rectangle.Height;
            RotationAngle = rectangle.RotationAngle;
        }
        /// <summary>
        /// A reference to the corner of the bounding box.
        /// </summary>
        public XYPoint Corner 
        { 
            get {return _Corner;} 
            // Unlike Center, this setter stores the given reference as is and raises no change
            // notification.
            set { _Corner = value; } 
        }

		private XYPoint _Corner = new XYPoint();

        /// <summary>
        /// The center of the bounding box.
        /// </summary>
        public override XYPoint Center 
        { 
            // A new point is built on each read, so changing it does not move the rectangle; for
            // corner (10,20), width 40 and height 30 it gives (30,35).
            get { return new XYPoint( ){ X = _Corner.X + _Width * 0.5, Y = _Corner.Y + _Height * 0.5}; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("XYPoint.Center value");
                }
                // Setting center (30,35) with width 40 and height 30 puts the corner at (10,20),
                // changing the corner in place without any notification.
                _Corner.X = value.X - _Width * 0.5;
                _Corner.Y = value.Y - _Height * 0.5;
            }
        }



        /// <summary>
		/// The width (pixels or fraction).
		/// </summary>
		public double Width 
		{ 
			get {return _Width;}
			// Zero or negative throws; assigning the current value raises no notification.
			set { if (value > 0) { if (_Width != value) { _Width = value; FirePropertyChanged("Width"); } } else { throw new ArgumentOutOfRangeException("Width <= 0"); } }
		}
		private double _Width = 2.0;

		/// <summary>
		/// The height (pixels or fraction).
		/// </summary>
		public double Height 
		{ 
			get {return _Height;}
			set { if (value > 0) { if (_Height != value) { _Height = value; FirePropertyChanged("Height"); } } else { throw new ArgumentOutOfRangeException("Height <= 0"); } }
		}
		private double _Height = 1.0;

        /// <summary>
        /// Equals corner.X + Width
        /// </summary>
        public double Right { get { return _Corner.X + _Width; } }

        /// <summary>
        /// Equals corner.Y + Height
        /// </summary>
        public double Bottom { get { return _Corner.Y + _Height; } }


	    /// <summary>
		/// Rotation Angle (degrees).
		/// </summary>
		public double RotationAngle 
		{ 
			get {return _RotationAngle;}
			// Both bounds are inclusive, so -360 and 360 are accepted.
			set { if ((value >= -360) && (value <= 360)) { if (_RotationAngle != value) { _RotationAngle = value; FirePropertyChanged("RotationAngle"); } } else { throw new ArgumentOutOfRangeException("RotationAngle out of range"); } }
		}
		private double _RotationAngle = 0.0;

        public override string ToString()
        {
            // Every number uses the base Precision, which is 0 decimal digits when no transform
            // settings are attached.
            return string.Format
            (
                "LT=({0:s} {1:s}), W={2:s} H={3:s} r={4:s}",
                _Corner.X.ToStringForDisplay(BelveTor.Common.Extensions.GroupSeparator.OMIT, Precision),
                _Corner.Y.ToStringForDisplay(BelveTor.Common.Extensions.GroupSeparator.OMIT, Precision),
                this.Width.ToStringForDisplay(BelveTor.Common.Extensions.GroupSeparator.OMIT, Precision),
                this.Height.ToStringForDisplay(BelveTor.Common.Extensions.GroupSeparator.OMIT, Precision),
                this.RotationAngle.ToStringForDisplay(BelveTor.Common.Extensions.GroupSeparator.OMIT, Precision)
            );
        }

        public override bool Equals(object obj)
        {
            var other = obj as ROIRectangle;
            if (other == null) return false;

            // Corners are compared with DoesMatch, while sizes and angle need exact double
            // equality; transform settings play no part.
            if (!Corner.DoesMatch(other.Corner)) return false;
            if (Width != other.Width) return false;
            if (Height != other.Height) return false;
            if (RotationAngle != other.RotationAngle) return false;

            return true;
        }
	}
}
