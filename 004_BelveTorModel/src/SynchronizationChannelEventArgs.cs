/*
 * Carries the ChangeSet that SynchronizationChannel finished receiving to CaptureEvent handlers;
 * built with no argument, it holds null.
 */
using System;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
	public class SynchronizationChannelEventArgs : EventArgs
	{
		private readonly ChangeSet _ReceivedChangeSet;

		public SynchronizationChannelEventArgs(ChangeSet receivedChangeSet = null)
		{
			_ReceivedChangeSet = receivedChangeSet;
		}

		public ChangeSet ReceivedChangeSet { get { return _ReceivedChangeSet; } }
	}
}
