using System;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
	#region IFrameLocker Interface

	/// <summary>
	/// Interface to share information among modules, that is related to unlocking of a frame.
	/// </summary>
	public interface IFrameLocker
	{
		/// <summary>
		/// Freeze the locked frame.
		/// </summary>
		bool FreezeLockedFrame(FrameLockType frameLockType, ref uint lockedFrameNumber);

		/// <summary>
		/// Unfreeze the frame.
		/// </summary>
		bool UnFreezeLockedFrame();
	}

	#endregion

	#region IInspectionNotifier Interface

	/// <summary>
	/// Interface to share information among modules, that is related to capturing PreviewEdit and background images from sensor.
	/// </summary>
	public interface IInspectionNotifier
	{
		/// <summary>
		/// Notify that a new inspection capture was received. Consumers will use two separate queues - one to maintain the "real inspection" and one to maintain the "emulated inspection"
		/// However, if inputs change, the queues will be flushed (the "real inspection" first)  In this way, the emulated inspection is always consistent with the real inspection.
		/// </summary>
		event EventHandler CapturedInspectionReceived;

		/// <summary>
		/// Hands back the processed capture and returns the next pending one; inputsChanged reports
		/// that queued captures were flushed because inputs changed.
		/// </summary>
		CapturedInspection GetNextPendingCapturedInspection(CapturedInspection processedCapturedInspection, ref bool inputsChanged);

		/// <summary>
		/// Notify when the inspection log was loaded
		/// </summary>
		event EventHandler InspectionLogLoaded;

		/// <summary>
		/// Get a reference to the Sensor Object
		/// </summary>
		Sensor Sensor { get; }

		/// <summary>
		/// Feature flags available to consumers of inspection notifications.
		/// </summary>
		FeatureFlags FeatureFlags { get; }
	}

	#endregion

}
