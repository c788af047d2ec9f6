/*
 * Event data that carries one Sensor, set once at construction and exposed read-only.
 */
using System;

namespace BelveTor.Model
{
	public class SensorUpdatedEventArgs : EventArgs
	{
		private readonly Sensor _Sensor;

		public SensorUpdatedEventArgs(Sensor sensor)
		{
			_Sensor = sensor;
		}

		public Sensor Sensor { get { return _Sensor; } }
	}
}
