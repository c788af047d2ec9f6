/*
 * Stores an angle in degrees and wraps every assigned value into -180..180, with radians, sine and
 * cosine derived from it. Example: 190 becomes -170, -540 becomes -180, and 540 becomes 180.
 */
using System;

namespace BelveTor.Model.Common
{
	public class Angle
	{
		private double _AngleDegrees;

		public Angle()
		{
			//default do nothing
		}

		public double Degrees
		{
			get { return _AngleDegrees; }
			set
			{
				while (value < -180)
				{
					value += 360;
				}
				while (value > 180)
				{
					value -= 360;
				}
				_AngleDegrees = value;
			}
		}

		public double Radians
		{
			get { return (Degrees) * Math.PI / (180); }
			set { Degrees = (value * 180 / Math.PI); }
		}

		public double Cos
		{
			get { return Math.Cos(Radians); }
		}

		public double Sin
		{
			get { return Math.Sin(Radians); }
		}
	}
}
