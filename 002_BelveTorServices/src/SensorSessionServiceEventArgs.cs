/*
 * Read-only event payload that pairs a service state with a sensor. SessionService attaches the
 * sensor only for the running state and passes null otherwise.
 */
using System;

namespace BelveTor.Services
{
	public class SensorSessionServiceEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the SensorSessionServiceEventArgs class.
		/// </summary>
		public SensorSessionServiceEventArgs(ServiceStateType serviceState, BelveTor.Model.Sensor sensor)
		{
			_ServiceState = serviceState;
			_Sensor = sensor;
		}

		private readonly ServiceStateType _ServiceState;
		public ServiceStateType ServiceState
		{
			get { return _ServiceState; }
		}

		private readonly BelveTor.Model.Sensor _Sensor;
		public BelveTor.Model.Sensor Sensor
		{
			get
			{
				return _Sensor;
			}
		}
	}
}
