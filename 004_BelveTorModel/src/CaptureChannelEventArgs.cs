/*
 * Immutable holder that passes a StandardExportHeader and its ReceiveBuffer together to event
 * handlers. Both values are stored exactly as the constructor receives them, with no null checks,
 * and are exposed through read-only properties.
 */
using System;
using System.Net.Sockets;
using System.Windows;

using log4net;

using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
	public class CaptureChannelEventArgs : EventArgs
	{
		private readonly StandardExportHeader _StandardExportHeader;
		private readonly ReceiveBuffer _ReceiveBuffer;

		public CaptureChannelEventArgs(StandardExportHeader standardExportHeader, ReceiveBuffer receiveBuffer)
		{
			_StandardExportHeader = standardExportHeader;
			_ReceiveBuffer = receiveBuffer;
		}

		public StandardExportHeader StandardExportHeader
		{
			get
			{
				return (_StandardExportHeader);
			}
		}


		public ReceiveBuffer ReceiveBuffer
		{
			get
			{
				return(_ReceiveBuffer);
			}
		}
	}
}
