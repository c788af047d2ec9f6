/*
 * Defines how a source of items reports its progress: a capture state, counts of items received
 * and expected, an event for each new item, and an optional abort.
 */
using System.ComponentModel;
using System;

namespace BelveTor.Services
{
	public enum ItemSourceProgressState
	{
		IDLE = 0,
		RECEIVING = 1,
		FINISHED = 2,
		ABORTED = 3,
	}


	public interface IItemSourceProgress<T> : INotifyPropertyChanged
	{
		event EventHandler<NewItemEventArgs<T>> NewItem;

		ItemSourceProgressState CaptureState { get; }
		int ReceivedCount { get; }
		int ExpectedCount { get; }
		void Abort();
		bool AbortSupported();
	}
}
