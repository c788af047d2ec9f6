using System;
using System.Collections.Generic;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// Rules and limits on ROI programming. 
    /// </summary>
    public class ROIShapeRules : DataValueRules
    {
        public ROIShapeRules()
        {
        }

        /// <summary>
        /// Copies values field by field; AllowedShapes is refilled in place because the list field
        /// is readonly and other code may hold a reference to it.
        /// </summary>
        public void Copy(ROIShapeRules other)
        {
            Size = other.Size;
            Version = other.Version;

            Meaning = other.Meaning;
            AllowedShapes.Clear();
            AllowedShapes.AddRange(other.AllowedShapes);
            TransrotType = other.TransrotType;
            Availability = other.Availability;
            
            MinimumX = other.MinimumX;
            MaximumX = other.MaximumX;
            MinimumY = other.MinimumY;
            MaximumY = other.MaximumY;

            MinimumWidth = other.MinimumWidth;
            MaximumWidth = other.MaximumWidth;
            MinimumHeight = other.MinimumHeight;
            MaximumHeight = other.MaximumHeight;

            MinimumRotationDegrees = other.MinimumRotationDegrees;
            MaximumRotationDegrees = other.MaximumRotationDegrees;

            IntegerBased = other.IntegerBased;
            IntegerModulusWidth = other.IntegerModulusWidth;
            IntegerModulusHeight = other.IntegerModulusHeight;
        }

        public ushort Size;
        public ushort Version;

        public readonly List<ROIShapeType> AllowedShapes = new List<ROIShapeType>();

        public double MinimumX;
        public double MinimumY;
        public double MaximumX = 100;
        public double MaximumY = 100;
        public double MinimumWidth = 10;

        public double MaximumWidth = 10;
        public double MinimumHeight = 10;
        public double MaximumHeight = 10;
        public double MinimumRotationDegrees;
        public double MaximumRotationDegrees = 360;

        public bool IntegerBased;
        public int IntegerModulusWidth = 1;
        public int IntegerModulusHeight = 1;

        public static ROIShapeRules Create2MPRulesSearch()
        {
            // The X range spans -800 to 2400 and the Y range -600 to 1800, letting a search region
            // start outside the image. Rotation is allowed from -360 to 360, the same range the
            // rectangle setter accepts.
            var shapeRules = new ROIShapeRules()
            {
                Meaning = ROIMeaningType.SEARCH,
                AllowedShapes =
                {
                    ROIShapeType.Rectangle,
                    ROIShapeType.Ellipse,
                    ROIShapeType.Circle,
                },
                TransrotType = ROITransrotType.TRANSLATE_AND_ROTATE,
                Availability = ROIAvailabilityType.AVAILABLE_ALWAYS,
                MinimumX = -800.0,
                MaximumX = 2400.0,
                MinimumY = -600.0,
                MaximumY = 1800.0,
                MinimumWidth = 32.0,
                MaximumWidth = 2000.0,
                MinimumHeight = 32.0,
                MaximumHeight = 2000.0,
                MinimumRotationDegrees = -360.0,
                MaximumRotationDegrees = 360.0,
                IntegerBased = false,
                IntegerModulusWidth = 1,
                IntegerModulusHeight = 1
            };
            return shapeRules;
        }

		/// <summary>
		/// Attempts to validate the width by subjecting the desiredWidth to the rules of minimum, maximum.
		/// Returns the rule-validated width.
		/// </summary>
		public double ValidateWidth(double desiredWidth)
		{
			double newWidth = desiredWidth;
			// Rounds up only when IntegerModulusWidth is 1 or less; a larger modulus leaves the
			// width unrounded. Example: 40.2 becomes 41.
			if (IntegerBased && IntegerModulusWidth <= 1) 
			{
				newWidth = Math.Ceiling(newWidth);	// Round up to next highest integer if ROI must be integer based.
			}
			// A value equal to the minimum returns the minimum, and a value exactly at the maximum
			// passes through unchanged. With the default rules (minimum and maximum both 10) every
			// width comes back as 10.
			if (newWidth <= MinimumWidth) 
			{
				return MinimumWidth;	// Dont let width go below the lowest allowed.
			}
			else if (newWidth > MaximumWidth) 
			{
				return MaximumWidth;	// Don't let width go past the highest allowed.
			}
			else
			{
				return newWidth;
			}
		}

		/// <summary>
		/// Attempts to validate the height by subjecting the desiredHeight to the rules of minimum, maximum.
		/// Returns the rule-validated height.
		/// </summary>
		public double ValidateHeight(double desiredHeight)
		{
			double newHeight = desiredHeight;
			// Rounds up only when IntegerModulusHeight is 1 or less.
			if (IntegerBased && IntegerModulusHeight <= 1) 
			{
				newHeight = Math.Ceiling(newHeight);	// Round up to nearest integer if ROI must be integer based.
			}
			if (newHeight <= MinimumHeight) 
			{
				return MinimumHeight;	// Dont let height go below the lowest allowed.
			}
			else if (newHeight > MaximumHeight) 
			{
				return MaximumHeight;	// Don't let height go past the highest allowed.
			}
			else
			{
				return newHeight;
			}
		}

		/// <summary>
		/// Attempts to validate the desired rotation by applying the rules rotation-related constraints.
		/// Returns the rule-validated rotation.
		/// </summary>
		/// <param name="desiredDeg">The desired deg.</param>
		public double ValidateRotationDeg(double desiredDeg)
		{
			// Below the minimum, the value is reduced by integer remainder in hundredths of a
			// degree. The result keeps the sign of desiredDeg and can still lie outside the range.
			// Example: minimum -360, desired -450 gives -45000 % -36000 = -9000, so -90.
			if (desiredDeg <= MinimumRotationDegrees) 
			{
				// A zero minimum would make the remainder divide by zero, so the minimum itself is
				// returned instead.
				if(MinimumRotationDegrees == 0) return MinimumRotationDegrees;
				return ((int)(desiredDeg * 100) % (int)(MinimumRotationDegrees * 100))/100.0f;	// Convert to a rotation within rules with 0.01 degree resolution.
			}
			else if (desiredDeg > MaximumRotationDegrees) 
			{
				// Truncates to hundredths of a degree before taking the remainder; fractions below
				// 0.01 degree are lost.
				int rotation = (int)(desiredDeg * 100);
				// A zero maximum would divide by zero in the remainder below.
				if (MaximumRotationDegrees == 0)
				{
					return MaximumRotationDegrees;
				}

				// Example: maximum 360, desired 450.5 gives 45050 % 36000 = 9050, so 90.5. Exactly
				// 720 gives 0.
				rotation %= (int)(MaximumRotationDegrees *100);	// Convert to a rotation within rules with 0.01 degree resolution.
				// Dividing by a float literal makes the division single precision, so the result
				// can carry float rounding error when widened back to double.
				return rotation/100.0f;
			}
			else
			{
				return desiredDeg;
			}	
		}

		/// <summary>
		/// Attempts to validate the X anchor position by subjecting the desiredX (point) to the rules of minimum, maximum. (for example, it cant be less than zero)
		/// Returns the rule-validated X.
		/// </summary>
		public double ValidateX(double desiredX)
		{
			double newX = desiredX;
			// X rounding is tied to the width modulus, in the same way as ValidateWidth.
			if (IntegerBased && IntegerModulusWidth <= 1) 
			{
				newX = Math.Ceiling(newX);	// Round up to next highest integer if ROI must be integer based.
			}
			if (newX <= MinimumX) 
			{
				return MinimumX;	// Dont let X go below the lowest allowed.
			}
			else if (newX > MaximumX) 
			{
				return MaximumX;	// Don't let X go past the highest allowed.
			}
			else
			{
				return newX;
			}
		}

		/// <summary>
		/// Attempts to validate the Y anchor position by subjecting the desiredY (point) to the rules of minimum, maximum. (for example, it cant be less than zero)
		/// Returns the rule-validated Y.
		/// </summary>
		public double ValidateY(double desiredY)
		{
			double newY = desiredY;
			// Y rounding is tied to the height modulus, in the same way as ValidateHeight.
			if (IntegerBased && IntegerModulusHeight <= 1) 
			{
				newY = Math.Ceiling(newY);	// Round up to next highest integer if ROI must be integer based.
			}
			if (newY <= MinimumY) 
			{
				return MinimumY;	// Dont let Y go below the lowest allowed.
			}
			else if (newY > MaximumY) 
			{
				return MaximumY;	// Don't let Y go past the highest allowed.
			}
			else
			{
				return newY;
			}
		}
	}

    /// <summary>
    /// Adds limits on how many shapes a list may hold to the per-shape rules.
    /// </summary>
    public class ROIShapeListRules : ROIShapeRules
    {
        /// <summary>
        /// The minimum number of shapes allowed in the list.
        /// </summary>
        public uint MinimumShapeCount;

        /// <summary>
        /// The maximum number of shapes allowed in the list.
        /// </summary>
        public uint MaximumShapeCount = 10;

        public void Copy(ROIShapeListRules other)
        {
            // The base copy handles all the per-shape limits and the shape list; only the count
            // limits are added here.
            base.Copy(other);
            MinimumShapeCount = other.MinimumShapeCount;
            MaximumShapeCount = other.MaximumShapeCount;

        }

        /// <summary>
        /// Mask rules match the search preset except the minimum rotation is 0, so a request at or
        /// below 0 degrees returns 0 instead of being wrapped.
        /// </summary>
        public static ROIShapeListRules Create2MPRulesMask()
        {
            ROIShapeListRules shapeRules = new ROIShapeListRules
            {
                Meaning = ROIMeaningType.MASK,
                AllowedShapes =
                {
                    ROIShapeType.Rectangle,
                    ROIShapeType.Ellipse,
                    ROIShapeType.Circle,
                },
                TransrotType = ROITransrotType.TRANSLATE_AND_ROTATE,
                Availability = ROIAvailabilityType.AVAILABLE_ALWAYS,
                MinimumX = -800.0,
                MaximumX = 2400.0,
                MinimumY = -600.0,
                MaximumY = 1800.0,
                MinimumWidth = 32.0,
                MaximumWidth = 2000.0,
                MinimumHeight = 32.0,
                MaximumHeight = 2000.0,
                MinimumRotationDegrees = 0,
                MaximumRotationDegrees = 360.0,
                IntegerBased = false,
                IntegerModulusWidth = 1,
                IntegerModulusHeight = 1
            };
            return shapeRules;
        }
    }
}
