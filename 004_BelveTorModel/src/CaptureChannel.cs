/*
 * Receives frames from a sensor through the base channel in two reads and sends header-only
 * release requests back. BeginReceive keeps the caller's buffer and starts a read of one export
 * header into a fixed array. OnReceiveCompleted parses that header, then either raises
 * CaptureEvent at once for an empty payload or reads the payload into the caller's buffer and
 * raises the event when the read completes. SendReleaseFrame serializes an import header into a
 * fixed transmit array, and OnSendCompleted sets the transmit state back to idle and raises
 * ReleasedFrameEvent. A wrong byte count, a parse failure, an unexpected state or a throwing
 * handler aborts the connection, and the connect and disconnect hooks reset both state machines.
 */
using System;
using System.IO;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
	/// <summary>
	/// Publish channel with acknowledge: each frame is a standard export header followed by its
	/// payload, which is read into the ReceiveBuffer handed to BeginReceive. Frames are released
	/// back to the sensor with a header-only import frame.
	/// </summary>
	public class CaptureChannel : BaseChannel
	{
		/// <summary>
		/// RECEIVING_HEADER and RECEIVING_DATA tell OnReceiveCompleted what the completed read was
		/// for; a completion in IDLE or RECEIVED falls to its default branch and aborts.
		/// </summary>
		private enum ReceiveStateType { IDLE, RECEIVING_HEADER, RECEIVING_DATA, RECEIVED }

		/// <summary>
		/// Only one release can be in flight, so SendReleaseFrame refuses while the state is
		/// TRANSMITTING_RELEASE_FRAME.
		/// </summary>
		private enum TransmitStateType { IDLE, TRANSMITTING_RELEASE_FRAME }

		private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader();
		private readonly StandardImportHeader _StandardImportHeader = new StandardImportHeader();
		private readonly PublishACKChannelScopeEntries _PublishACKChannelScopeEntries;

		private readonly byte[] _RXHeaderBuffer = new byte[StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES];
		/// <summary>
		/// Reads from _RXHeaderBuffer, which is reused for every frame, so its position is rewound
		/// before each parse.
		/// </summary>
		private readonly BinaryReader _RXHeaderReader;
		private ReceiveStateType _RXState;
		/// <summary>
		/// The caller's buffer, held from BeginReceive until the next BeginReceive or a disconnect,
		/// and passed out in the CaptureEvent arguments.
		/// </summary>
		private ReceiveBuffer _RXReceiveBuffer;

		/// <summary>
		/// Sized to one import header: a release request carries no payload.
		/// </summary>
		private readonly byte[] _TXBuffer = new byte[StandardImportHeader.HEADER_SIZE_BYTES];
		private readonly MemoryStream _TXMemoryStream;
		private readonly BinaryWriter _TXBinaryWriter;
		private TransmitStateType _TXState;
		/// <summary>
		/// Kept because the send completes later, and OnSendCompleted must report which frame was
		/// released.
		/// </summary>
		private uint _TXReleaseFrameNumber;

		public event EventHandler<CaptureChannelEventArgs> CaptureEvent;

		public event EventHandler<ReleasedFrameEventArgs> ReleasedFrameEvent;

		public CaptureChannel(string channelName, ErrorLocationType errorLocation, PublishACKChannelScopeEntries publishACKChannelScopeEntries,
			int socketTXBufferSizeBytes, int socketRXBufferSizeBytes,
			int txCompletionPollTimeoutMsec, int rxDetectionPollTimeoutMsec, int rxCompletionPollTimeoutMsec)
			: base(channelName, errorLocation, publishACKChannelScopeEntries,
				socketTXBufferSizeBytes, socketRXBufferSizeBytes,
				txCompletionPollTimeoutMsec, rxDetectionPollTimeoutMsec, rxCompletionPollTimeoutMsec)
		{
			_PublishACKChannelScopeEntries = publishACKChannelScopeEntries;
			_RXHeaderReader = new BinaryReader(new MemoryStream(_RXHeaderBuffer, 0, _RXHeaderBuffer.Length));
			// A MemoryStream built over a fixed array cannot grow, so each release has to fit in
			// _TXBuffer.
			_TXMemoryStream = new MemoryStream(_TXBuffer);
			_TXBinaryWriter = new BinaryWriter(_TXMemoryStream);
		}

		protected override void OnPreChannelConnect()
		{
			_RXState = ReceiveStateType.IDLE;
			_TXState = TransmitStateType.IDLE;
		}

		protected override void OnPostChannelConnect()
		{
		}

		protected override void OnPreChannelDisconnect()
		{
			_RXState = ReceiveStateType.IDLE;
			_TXState = TransmitStateType.IDLE;
		}

		protected override void OnPostChannelDisconnect()
		{
			// Drops the reference to the caller's buffer so that a later frame cannot write into
			// it.
			_RXReceiveBuffer = null;
		}

		/// <summary>
		/// Starts receiving the next frame into receiveBuffer; the same buffer comes back in the
		/// CaptureEvent. Returns false when the channel is not connected.
		/// </summary>
		public bool BeginReceive(ReceiveBuffer receiveBuffer)
		{
			if (receiveBuffer == null)
			{
				throw new ArgumentNullException("receiveBuffer");
			}

			if (!IsConnected)
			{
				return false;
			}

			_RXReceiveBuffer = receiveBuffer;
			// Set before the read starts so that OnReceiveCompleted finds RECEIVING_HEADER when
			// the header bytes arrive.
			_RXState = ReceiveStateType.RECEIVING_HEADER;

			// The header read passes NO_TIMEOUT_MSEC (zero, no limit) as its first timeout, while
			// the payload read passes RECEIVE_TIMED_OUT_MSEC for both.
			StartReceivingData(_RXHeaderBuffer, _RXHeaderBuffer.Length, 0, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES,
				ChannelConstants.NO_TIMEOUT_MSEC, ChannelConstants.RECEIVE_TIMED_OUT_MSEC);
			return true;
		}

		/// <summary>
		/// Sends a release request for a frame. Returns false when not connected or while an
		/// earlier release is still being sent; ReleasedFrameEvent follows once it has gone out.
		/// </summary>
		public bool SendReleaseFrame(uint releaseFrameNumber)
		{
			if (!IsConnected)
			{
				return false;
			}

			if (_TXState != TransmitStateType.IDLE)
			{
				return false;
			}

			_StandardImportHeader.PayloadType = StandardImportHeader.IMPORT_HEADER_RELEASE_EXPORTED_FRAME;
			_StandardImportHeader.PayloadInfoSizeBytes = 0;
			_StandardImportHeader.ReleaseFrameNumber = releaseFrameNumber;

			// Rewinds so each release overwrites the same bytes from offset 0.
			_TXMemoryStream.Position = 0;
			_StandardImportHeader.ToStream(_TXBinaryWriter);

			_TXReleaseFrameNumber = releaseFrameNumber;
			_TXState = TransmitStateType.TRANSMITTING_RELEASE_FRAME;

			StartSendingData(_TXBuffer, 0, _StandardImportHeader.HeaderSizeBytes, ChannelConstants.TRANSMIT_TIMED_OUT_MSEC, true);
			return true;
		}

		protected override void OnSendCompleted(int totalBytesSent)
		{
			// Set to IDLE before the event fires, so a ReleasedFrameEvent handler can call
			// SendReleaseFrame again.
			_TXState = TransmitStateType.IDLE;

			try
			{
				// FireReleasedFrameEvent has no catch of its own, so a handler exception is caught
				// here and aborts the connection.
				FireReleasedFrameEvent(_TXReleaseFrameNumber);
			}
			catch (Exception exception)
			{
				RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE, exception);
				AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
			}
		}

		protected override void OnReceiveCompleted(int totalBytesReceived)
		{
			switch (_RXState)
			{
				case ReceiveStateType.RECEIVING_HEADER:
					{
						// A header read of any other length, such as a short read, cannot be
						// parsed and ends the connection.
						if (totalBytesReceived != StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES)
						{
							AbortReceive(ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN, "Byte count received does not match expected value");
							break;
						}

						_RXHeaderReader.BaseStream.Position = 0;

						using (new ScopeSentinel(_PublishACKChannelScopeEntries.RXParsing, true))
						{
							if (!_StandardExportHeader.FromStream(_RXHeaderReader, totalBytesReceived))
							{
								AbortReceive(ErrorCodeType.E_CONNECTION_RECEIVE_PARSING_ERROR, "Error detected while parsing header");
								break;
							}
						}

						// Convert.ToInt32 throws OverflowException for a size above Int32.MaxValue
						// instead of wrapping.
						int payloadSizeBytes = Convert.ToInt32(_StandardExportHeader.PayloadInfo.SizeBytes);

						// A frame without payload (abort and reset notices) is complete with its
						// header.
						if (payloadSizeBytes == 0)
						{
							_RXState = ReceiveStateType.RECEIVED;
							FireCaptureEvent();
							break;
						}

						_RXState = ReceiveStateType.RECEIVING_DATA;
						// Prepare gets the payload size first; the read then asks for exactly
						// payloadSizeBytes bytes from offset 0 of the buffer's array.
						_RXReceiveBuffer.Prepare(payloadSizeBytes);

						StartReceivingData(_RXReceiveBuffer.Buffer, _RXReceiveBuffer.Buffer.Length, 0, payloadSizeBytes,
							ChannelConstants.RECEIVE_TIMED_OUT_MSEC, ChannelConstants.RECEIVE_TIMED_OUT_MSEC);
					}
					break;

				case ReceiveStateType.RECEIVING_DATA:
					{
						// After the count is recorded, any bytes still needed mean the payload
						// arrived incomplete.
						_RXReceiveBuffer.BytesReceived = totalBytesReceived;

						if (_RXReceiveBuffer.BytesNeeded > 0)
						{
							AbortReceive(ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN, "Byte count received does not match expected value");
							break;
						}

						_RXState = ReceiveStateType.RECEIVED;
						// Rewinds the buffer's reader so the handler parses the payload from its
						// first byte.
						_RXReceiveBuffer.Reader.BaseStream.Position = 0;
						FireCaptureEvent();
					}
					break;

				default:
					// Reached when a read completes while the state is IDLE or RECEIVED, without a
					// pending BeginReceive.
					AbortReceive(ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE, "Parsing state machine invalid state detected.");
					break;
			}
		}

		private void AbortReceive(ErrorCodeType errorCode, string message)
		{
			// Clears the half-parsed header so no handler sees its values, then returns to IDLE
			// before aborting.
			_StandardExportHeader.Reset();
			_RXState = ReceiveStateType.IDLE;

			RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, errorCode, message);
			AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
		}

		/// <summary>
		/// Handlers may call BeginReceive from within the event to queue the next frame.
		/// </summary>
		private void FireCaptureEvent()
		{
			// Copied to a local so that an unsubscribe between the null check and the call cannot
			// cause a null invocation.
			EventHandler<CaptureChannelEventArgs> eventHandler = CaptureEvent;

			if (eventHandler != null)
			{
				try
				{
					using (new ScopeSentinel(_PublishACKChannelScopeEntries.EventCapture, true))
					{
						// The arguments carry the shared header instance, which the next frame's
						// parse overwrites.
						eventHandler(this, new CaptureChannelEventArgs(_StandardExportHeader, _RXReceiveBuffer));
					}
				}
				catch (Exception exception)
				{
					RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE, exception);
					AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
				}
			}
		}

		private void FireReleasedFrameEvent(uint releasedFrameNumber)
		{
			// Copied to a local for the same reason as in FireCaptureEvent; exceptions go on to
			// the catch in OnSendCompleted.
			EventHandler<ReleasedFrameEventArgs> eventHandler = ReleasedFrameEvent;

			if (eventHandler != null)
			{
				using (new ScopeSentinel(_PublishACKChannelScopeEntries.EventReleaseFrame, true))
				{
					eventHandler(this, new ReleasedFrameEventArgs(releasedFrameNumber));
				}
			}
		}
	}
}
