/*
 * Carries one command-channel reply to ProtocolEvent handlers: the event type, and either a
 * BinaryReader positioned at the reply payload with that payload's byte count, or null and 0 when
 * the reply has no payload.
 */
using System;
using System.IO;

using BelveTor.Model.ErrorHandling;

namespace BelveTor.Model
{
	public class CommandChannelEventArgs : EventArgs
	{
		private readonly CommandChannelEventType _EventType;
		private readonly BinaryReader _ResponsePayloadReader;
		private readonly int _ResponsePayloadLength;

		public CommandChannelEventArgs(CommandChannelEventType eventType, BinaryReader responsePayloadReader, int responsePayloadLength)
		{
			_EventType = eventType;
			_ResponsePayloadReader = responsePayloadReader;
			_ResponsePayloadLength = responsePayloadLength;
		}

		public CommandChannelEventType EventType
		{
			get
			{
				return (_EventType);
			}
		}

		/// <summary>
		/// This is the channel's shared receive reader, over the same array the next reply is
		/// received into; at most ResponsePayloadLength bytes belong to this reply.
		/// </summary>
		public BinaryReader ResponsePayloadReader
		{
			get
			{
				return (_ResponsePayloadReader);
			}
		}

		public int ResponsePayloadLength
		{
			get
			{
				return (_ResponsePayloadLength);
			}
		}
	}
}
