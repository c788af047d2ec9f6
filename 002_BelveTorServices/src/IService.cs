using System;


namespace BelveTor.Services
{
    /// <summary>
    /// Order of life: STOPPED, STARTING, RUNNING, then back to STOPPED, or ABORTED on a channel
    /// failure.
    /// </summary>
    public enum ServiceStateType
    {
        SERVICE_STOPPED = 0,
        SERVICE_STARTING = 1,
        SERVICE_RUNNING = 2,
        SERVICE_SHUTTING_DOWN = 3,
        SERVICE_ABORTED = 4
    }

	/// <summary>
	/// Common service contract: threads start and stop apart from the service itself, and state
	/// changes raise ServiceEvent.
	/// </summary>
	public interface IService
	{
		/// <summary>
		/// Notify that the state of the service has changed 
		/// </summary>
		event EventHandler<ServiceEventArgs> ServiceEvent;

		void StopService(bool isAborted = false);

		void StartThreads();
		void StopThreads();

		ServiceStateType ServiceState { get; }
	}
}
