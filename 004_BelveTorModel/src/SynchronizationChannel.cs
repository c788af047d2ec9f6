/*
 * Receives one change set per request over a connected channel, in two phases: a fixed-size header
 * read into this class's own buffer and parsed, then the variable-length body read straight into
 * the caller's ChangeSet buffer. BeginReceiveChangeSet arms each capture; the base class then
 * calls OnReceiveCompleted, whose state machine moves from header to data and finally raises
 * CaptureEvent inside a ScopeSentinel. A wrong byte count, a header parse failure or a completion
 * in an unexpected state resets the header and change set, returns to IDLE and aborts the
 * connection with a RuntimeError.
 */
using System;
using System.IO;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
	public class SynchronizationChannel : BaseChannel
	{
		/// <summary>
		/// RECEIVED is kept after the event fires until the next BeginReceiveChangeSet, so a
		/// completion that arrives in IDLE or RECEIVED falls to the default case and aborts.
		/// </summary>
		private enum ReceiveStateType { IDLE, RECEIVING_HEADER, RECEIVING_DATA, RECEIVED }

		private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader();
		private readonly PublishChannelScopeEntries _PublishChannelScopeEntries;
		private readonly MemoryStream _RXMemoryStream;
		private readonly BinaryReader _RXBinaryReader;

		private byte[] _RXBuffer = new byte[StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES];
		private int _RXBytesReceived;
		private ReceiveStateType _RXState;

		private ChangeSet _RXChangeSet;

		private static readonly int TRANSMIT_COMPLETION_TIMEOUT_MSEC = 10;
		private static readonly int RECEIVE_DETECTION_TIMEOUT_MSEC = 5;
		private static readonly int RECEIVE_COMPLETION_TIMEOUT_MSEC = 1;

		public event EventHandler<SynchronizationChannelEventArgs> CaptureEvent;

		public SynchronizationChannel(String channelName, PublishChannelScopeEntries publishChannelScopeEntries)
			: base(	channelName,
							ErrorLocationType.PORT_CHANGE_SET_SYNCH,
							publishChannelScopeEntries,
							ChannelConstants.SYNCRHONIZATION_CHANNEL_TX_BUFFER_SIZE,
							ChannelConstants.SYNCHRONIZATION_CHANNEL_RX_BUFFER_SIZE,
							TRANSMIT_COMPLETION_TIMEOUT_MSEC,
							RECEIVE_DETECTION_TIMEOUT_MSEC,
							RECEIVE_COMPLETION_TIMEOUT_MSEC)
		{
			_PublishChannelScopeEntries = publishChannelScopeEntries;
			// The stream wraps the header buffer, limited to the header size, so the reader parses
			// exactly the bytes StartReceivingData writes into _RXBuffer; assigning a new array to
			// _RXBuffer would leave this stream on the old one.
			_RXMemoryStream = new MemoryStream(_RXBuffer, 0, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES);
			_RXBinaryReader = new BinaryReader(_RXMemoryStream);
		}

		/// <summary>
		/// Clears receive progress so a partial capture from an earlier connection is not
		/// continued.
		/// </summary>
		protected override void OnPreChannelConnect()
		{
			_RXBytesReceived = 0;
			_RXState = ReceiveStateType.IDLE;
		}

		protected override void OnPostChannelConnect()
		{
		}

		protected override void OnPreChannelDisconnect()
		{
			_RXState = ReceiveStateType.IDLE;
			_RXBytesReceived = 0;
		}

		protected override void OnPostChannelDisconnect()
		{
			// Drops the caller's change set once disconnected; a new one must be supplied through
			// BeginReceiveChangeSet.
			_RXChangeSet = null;
		}

		/// <summary>
		/// Returns false without arming anything when not connected; otherwise the given change set
		/// is held until the capture ends and is the same instance later handed to CaptureEvent
		/// handlers.
		/// </summary>
		public bool BeginReceiveChangeSet(ChangeSet changeSet)
		{
			if (changeSet == null)
			{
				throw new ArgumentNullException("changeSet");
			}

			if (!IsConnected)
			{
				return false;
			}

			_StandardExportHeader.Reset();

			_RXChangeSet = changeSet;

			// Rewinds the reader so header parsing starts at offset 0 of _RXBuffer.
			_RXBinaryReader.BaseStream.Position = 0;
			_RXBytesReceived = 0;
			_RXState = ReceiveStateType.RECEIVING_HEADER;

			// Header phase: offset 0, exactly DEFAULT_EXPORT_HEADER_SIZE_BYTES bytes, with
			// NO_TIMEOUT_MSEC where the data phase passes RECEIVE_TIMED_OUT_MSEC.
			StartReceivingData(_RXBuffer,
												 _RXBuffer.Length,
												 0,
												 StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES,
												 ChannelConstants.NO_TIMEOUT_MSEC,
												 ChannelConstants.RECEIVE_TIMED_OUT_MSEC);
			return true;
		}

		/// <summary>
		/// Drives the state machine; totalBytesReceived is treated as the total in the current
		/// target buffer, since the data phase writes it straight over ReceivedBytes.
		/// </summary>
		protected override void OnReceiveCompleted(int totalBytesReceived)
		{
			switch (_RXState)
			{
				case ReceiveStateType.RECEIVING_HEADER:
					{
						_RXBytesReceived = totalBytesReceived;

						// Only an exact header-sized count goes on; both a short and a long count
						// abort with E_CONNECTION_RECEIVE_OVERRUN.
						if (_RXBytesReceived != StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES)
						{
							_StandardExportHeader.Reset();
							_RXChangeSet.Reset();
							_RXState = ReceiveStateType.IDLE;

							RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation,
																															ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN,
																															"Byte count received does not match expected value");
							AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
							break;
						}

						_RXBinaryReader.BaseStream.Position = 0;

						if (!_StandardExportHeader.FromStream(_RXBinaryReader, _RXBytesReceived))
						{
							_StandardExportHeader.Reset();
							_RXChangeSet.Reset();
							_RXState = ReceiveStateType.IDLE;

							RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation,
																															ErrorCodeType.E_CONNECTION_RECEIVE_PARSING_ERROR,
																															"Error detected while parsing header");
							AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
							break;
						}

						_RXState = ReceiveStateType.RECEIVING_DATA;

						// At this point the buffer has everything from the Standard EXPORT HEADER (ended abruptly due to variable length)
						_RXChangeSet.StartReceive(_StandardExportHeader);

						// Continues in the change set's own buffer, starting at its ReceivedBytes
						// offset and asking for BytesNeeded more bytes, as left by StartReceive.
						StartReceivingData(_RXChangeSet.RXBuffer,
															 _RXChangeSet.RXBuffer.Length,
															 (int)_RXChangeSet.ReceivedBytes,
															 (int)_RXChangeSet.BytesNeeded,
															 ChannelConstants.RECEIVE_TIMED_OUT_MSEC,
															 ChannelConstants.RECEIVE_TIMED_OUT_MSEC);
					}
					break;

				case ReceiveStateType.RECEIVING_DATA:
					{
						// Convert.ToUInt32 throws OverflowException for a negative count.
						_RXChangeSet.ReceivedBytes = Convert.ToUInt32(totalBytesReceived);

						// Any remaining BytesNeeded means the body came in incomplete, which is
						// treated as an overrun and aborts.
						if (_RXChangeSet.BytesNeeded > 0)
						{
							_StandardExportHeader.Reset();
							_RXChangeSet.Reset();
							_RXState = ReceiveStateType.IDLE;

							RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation,
																															ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN,
																															"Byte count received does not match expected value");
							AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
							break;
						}

						_RXState = ReceiveStateType.RECEIVED;

						// A handler exception aborts the connection, but here the state stays
						// RECEIVED and the change set is not reset.
						try
						{
							FireCaptureEvent();
						}
						catch (Exception exception)
						{
							RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation,
																															ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE,
																															exception);
							AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
						}
					}
					break;

				// Reached when a completion arrives in IDLE or RECEIVED, meaning there was no
				// pending header or data phase.
				default:
					{
						_StandardExportHeader.Reset();
						_RXChangeSet.Reset();
						_RXState = ReceiveStateType.IDLE;

						RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation,
																														ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE,
																														"Parsing state machine invalid state detected.");
						AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
					}
					break;
			}
		}

		/// <summary>
		/// Copying the delegate first keeps the null check and the call on the same handler list;
		/// the using block disposes the EventCapture sentinel even when a handler throws.
		/// </summary>
		private void FireCaptureEvent()
		{
			EventHandler<SynchronizationChannelEventArgs> eventHandler = CaptureEvent;

			if (eventHandler != null)
			{
				using (new ScopeSentinel(_PublishChannelScopeEntries.EventCapture, true))
				{
					eventHandler(this, new SynchronizationChannelEventArgs(_RXChangeSet));
				}
			}
		}
	}
}
