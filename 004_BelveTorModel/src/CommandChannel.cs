/*
 * Runs a text request/reply exchange over a BaseChannel. A request is written into a fixed
 * transmit array and handed to StartSendingData; the OnSendCompleted callback then starts
 * receiving into a fixed receive array. Each OnReceiveUnbounded callback re-parses everything
 * received so far, asking for more data until a complete "OK" or "ERROR" reply is recognised, and
 * then raises ProtocolEvent. The parser fields are shared by these callbacks and are cleared by
 * ResetResponseValues at the start of every request, so starting a new request discards any partly
 * parsed reply.
 */
using System;
using System.IO;
using System.Reflection;
using System.Net.Sockets;
using System.Text;
using System.Windows;

using log4net;

using static BelveTor.Model.RuntimeLog;

using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Model
{
	public class CommandChannel : BaseChannel
	{
		/// <summary>
		/// The ".Tx" and ".Rx" child loggers let request and reply traffic be filtered separately
		/// from the class logger in the log4net configuration.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly ILog LogTx = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType + ".Tx");
		private static readonly ILog LogRx = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType + ".Rx");

		private readonly CommandChannelScopeEntries _CommandChannelScopeEntries;

		/// <summary>
		/// Byte size of both the transmit and receive arrays; the base constructor is given twice
		/// this value in two of its arguments.
		/// </summary>
		private static readonly int MAX_TX_BUFFER_LENGTH = 1000000;
		private static readonly int TRANSMIT_COMPLETION_TIMEOUT_MSEC = 1;
		private static readonly int RECEIVE_DETECTION_TIMEOUT_MSEC = 2;
		private static readonly int RECEIVE_COMPLETION_TIMEOUT_MSEC = 1;

		/// <summary>
		/// _TXBufferLength records how many leading bytes of this array hold the current request.
		/// </summary>
		private byte[] _TXBuffer = new byte[MAX_TX_BUFFER_LENGTH];
		private int _TXBufferLength;
		private readonly MemoryStream _TXMemoryStream;
		private readonly BinaryWriter _TXByteWriter;

		/// <summary>
		/// Of these states, the shown parser only ever assigns RX_PREFIX (through the reset),
		/// RX_SUCCESS, RX_SUCCESS_WITH_PAYLOAD and RX_ERROR_WITH_PAYLOAD.
		/// </summary>
		private enum RXParsingStateType
		{
			RX_PREFIX = 0,
			RX_SIMPLE_ACK = 1,
			RX_ERROR_REMAINDER = 2,
			RX_STANDARD_PAYLOAD = 3,
			RX_PAYLOAD_REMAINDER = 4,
			RX_ENCODING_PREFIX = 5,
			RX_ENCODING_PAYLOAD = 6,
			RX_SUCCESS = 7,
			RX_SUCCESS_WITH_PAYLOAD = 8,
			RX_ERROR = 9,
			RX_ERROR_PREFIX = 10,
			RX_ERROR_WITH_PAYLOAD = 11,
			RX_ERROR_ENCODING = 12
		}

		private RXParsingStateType _RXParsingState;

		/// <summary>
		/// _RXBufferLength is the count of valid bytes in this array, and _RXByteReader reads the
		/// same array, so handlers read the payload in place.
		/// </summary>
		private byte[] _RXBuffer = new byte[MAX_TX_BUFFER_LENGTH];
		private int _RXBufferLength;
		private readonly MemoryStream _RXMemoryStream;
		private readonly BinaryReader _RXByteReader;

		/// <summary>
		/// Set only for READ or GET requests; while it is true, a bare "OK" followed by CR LF is
		/// not a complete reply and parsing waits for payload bytes.
		/// </summary>
		private bool _RXPayloadExpected;
		/// <summary>
		/// Offset and size of the payload inside _RXBuffer; a length above zero is what makes
		/// FireProtocolEvent pass the reader to handlers.
		/// </summary>
		private int _RXPayloadStartIndex = 0;
		private int _RXPayloadLength;
		/// <summary>
		/// Comms log line created when sending finishes and rewritten as bytes arrive; null means
		/// there is no live line to update.
		/// </summary>
		private LogEntry _RXLogEntry;


		public event EventHandler<CommandChannelEventArgs> ProtocolEvent;
		/// <summary>
		/// Handlers run synchronously inside the receive callback, so an exception thrown by a
		/// handler reaches OnReceiveUnbounded, which then aborts the connection.
		/// </summary>
		private void FireProtocolEvent(CommandChannelEventType eventType)
		{
			EventHandler<CommandChannelEventArgs> protocolEvent = this.ProtocolEvent;
			if (protocolEvent != null)
			{
				// Set the scopeEntry bool to true to determine how long events are taking to process
				using (new ScopeSentinel(_CommandChannelScopeEntries.EventProtocol, true))
				{
					// Example: a plain "OK" CR LF reply leaves the length at 0, so handlers
					// receive a null reader and a length of 0.
					if (_RXPayloadLength > 0)
					{
						// Fire the event with the remote control command and the payload
						protocolEvent(this, new CommandChannelEventArgs(eventType, _RXByteReader, _RXPayloadLength));
					}
					else
					{
						// Fire the event with the remote control command
						protocolEvent(this, new CommandChannelEventArgs(eventType, null, 0));
					}
				}
			}
		}

		/// <summary>
		/// Clears any entry left from an earlier connection, so receive updates cannot write into a
		/// stale log line.
		/// </summary>
		protected override void OnPreChannelConnect()
		{
			this._RXLogEntry = null;
			CommsLog.AddEntry("Connecting...");
		}

		protected override void OnPostChannelConnect()
		{
			CommsLog.AddEntry("Connected");
		}

		protected override void OnPreChannelDisconnect()
		{
			this._RXLogEntry = null;
		}

		protected override void OnPostChannelDisconnect()
		{
		}

		public CommandChannel(string channelName, CommandChannelScopeEntries commandChannelScopeEntries) :
			base(channelName, ErrorLocationType.PORT_COMMAND_CHANNEL, commandChannelScopeEntries,
			2 * CommandChannel.MAX_TX_BUFFER_LENGTH, 2 * CommandChannel.MAX_TX_BUFFER_LENGTH,
			CommandChannel.TRANSMIT_COMPLETION_TIMEOUT_MSEC, CommandChannel.RECEIVE_DETECTION_TIMEOUT_MSEC, CommandChannel.RECEIVE_COMPLETION_TIMEOUT_MSEC)
		{
			_CommandChannelScopeEntries = commandChannelScopeEntries;

			// Both streams wrap fixed arrays and cannot grow, so a write past MAX_TX_BUFFER_LENGTH
			// throws instead of reallocating.
			_TXMemoryStream = new MemoryStream(_TXBuffer, 0, MAX_TX_BUFFER_LENGTH);
			_TXByteWriter = new BinaryWriter(_TXMemoryStream);

			_RXMemoryStream = new MemoryStream(_RXBuffer, 0, MAX_TX_BUFFER_LENGTH);
			_RXByteReader = new BinaryReader(_RXMemoryStream);
		}

		/// <summary>
		/// Copies the caller's bytes unchanged; rewinding the writer first makes every request
		/// start at offset 0.
		/// </summary>
		private void FormatByteRequest(byte[] buffer, int length)
		{
			// At this point the connection has already been validated
			// Reset the transmit packet builder
			_TXByteWriter.BaseStream.Position = 0;
			_TXBufferLength = 0;

			// Write the bytes to the channel buffer
			_TXByteWriter.Write(buffer, 0, length);
			_TXBufferLength = length;
		}

		private void FormatRequest(string operationID, string commandID)
		{
			// Example: "READ" and "VOLT" become the 11 ASCII bytes "READ VOLT" followed by CR LF;
			// Encoding.ASCII turns any non-ASCII character into "?".
			byte[] request = Encoding.ASCII.GetBytes(operationID + " " + commandID + "\r\n");

			// At this point the connection has already been validated
			// Reset the transmit packet builder
			_TXByteWriter.BaseStream.Position = 0;
			_TXBufferLength = 0;

			// Write the ASCII bytes
			_TXByteWriter.Write(request, 0, request.Length);
			_TXBufferLength = request.Length;
		}

		/// <summary>
		/// Also called after a handler throws, so an aborted reply leaves no payload offsets
		/// behind.
		/// </summary>
		private void ResetResponseValues()
		{
			_RXParsingState = RXParsingStateType.RX_PREFIX;
			_RXPayloadExpected = false;
			_RXPayloadStartIndex = 0;
			_RXPayloadLength = 0;
			_RXBufferLength = 0;
		}

		/// <summary>
		/// Recognises a length-prefixed reply: "OK", CR, LF, "{", a 7-digit decimal size, ":", the
		/// payload, "}", CR, LF. Example: a 5-byte payload makes 4+1+7+1+5+3 = 21 bytes, which
		/// satisfies the 13 + length + 3 check. Because the declared size decides completeness, CR
		/// LF inside the payload does not end it early. A buffer that is still too short returns
		/// false, and receiving continues.
		/// </summary>
		private bool ParseEscapedPayload()
		{
			// Response行头长度必须大于等于13
			if (_RXBufferLength < 13)
			{
				return false;
			}
			else
			{
				if ((_RXBuffer[0] == 'O') && (_RXBuffer[1] == 'K') && (_RXBuffer[2] == 13) && (_RXBuffer[3] == 10) && (_RXBuffer[4] == '{') && (_RXBuffer[12] == ':'))
				{
					byte[] payloadLength = new byte[10];

					// The payload size is given as 7 digits
					for (int i = 0; i < 7; i++)
					{
						// Copies buffer offsets 5 to 11, the digits between "{" and ":".
						payloadLength[i] = _RXBuffer[5 + i];
					}
					// String termination for the UTF8 to Int32 conversion
					payloadLength[7] = 0;

					_RXPayloadStartIndex = 13;

					// Example: "0000123" yields 123; characters that are not digits make
					// Convert.ToInt32 throw a FormatException.
					_RXPayloadLength = Convert.ToInt32(Encoding.UTF8.GetString(payloadLength));

					if ((_RXBufferLength >= 13 + _RXPayloadLength + 3) &&
						(_RXBuffer[_RXBufferLength - 3] == '}') &&
						(_RXBuffer[_RXBufferLength - 2] == 13) &&
						(_RXBuffer[_RXBufferLength - 1] == 10))
					{
						_RXParsingState = RXParsingStateType.RX_SUCCESS_WITH_PAYLOAD;
						// Positions the shared reader at offset 13, so the handler's first read
						// returns the first payload byte.
						_RXByteReader.BaseStream.Position = _RXPayloadStartIndex;
						return (true);
					}
				}
			}
			return (false);
		}

		/// <summary>
		/// Re-examines the whole buffer on every call and returns true once a full reply is
		/// present, after setting the state, payload offset and length; false means wait for more
		/// bytes. An incomplete "OK" buffer falls through to the ERROR test, which cannot match,
		/// and returns false.
		/// </summary>
		private bool ParseResponseBytes()
		{
			// Set the scopeEntry bool to true to determine how long it takes to process the response
			using (new ScopeSentinel(_CommandChannelScopeEntries.RXParsing, true))
			{
				// The most basic of responses must be at least 4 characters long ("OK"+13+10)
				if (_RXBufferLength < 4)
				{
					return (false);
				}

				// Check for a success response first (vast majority)
				if ((_RXBuffer[0] == 'O') && (_RXBuffer[1] == 'K') && (_RXBuffer[2] == 13) && (_RXBuffer[3] == 10))
				{
					// With no payload expected, the first four bytes are enough, even if more
					// bytes follow them.
					if (_RXPayloadExpected)
					{
						// Since we're looking for a payload, the RX buffer must be longer than 4 characters
						if (_RXBufferLength > 4)
						{
							if (_RXBuffer[4] == '{')
							{
								// Check for an escaped encoded response payload, this must be at least 13 characters long ("OK"+13+10+"{"+7-digit-size+":")
								return ParseEscapedPayload();
							}
							else
							{
								// Check for the terminating CRLF to signify a the payload has been fully parsed
								if ((_RXBuffer[_RXBufferLength - 2] == 13) && (_RXBuffer[_RXBufferLength - 1] == 10))
								{
									_RXParsingState = RXParsingStateType.RX_SUCCESS_WITH_PAYLOAD;
									_RXPayloadStartIndex = 4;  // skip OK + CR + LF
									_RXPayloadLength = _RXBufferLength - 2 - 4;  // OK + Payload + CR + LF
									_RXByteReader.BaseStream.Position = _RXPayloadStartIndex;
									return true;
								}
							}
						}
					}
					else
					{
						_RXParsingState = RXParsingStateType.RX_SUCCESS;
						return (true);
					}
				}

				// Check for an error or invalid response (mostly in rare cases)
				if ((_RXBufferLength >= 9) && (_RXBuffer[0] == 'E') && (_RXBuffer[1] == 'R') && (_RXBuffer[2] == 'R') && (_RXBuffer[3] == 'O') && (_RXBuffer[4] == 'R') && (_RXBuffer[5] == ' ') &&
					(_RXBuffer[_RXBufferLength - 2] == 13) && (_RXBuffer[_RXBufferLength - 1] == 10))
				{
					_RXParsingState = RXParsingStateType.RX_ERROR_WITH_PAYLOAD;
					_RXPayloadStartIndex = 6;  // skip ERROR + space
					_RXPayloadLength = _RXBufferLength - 2 - 6;
					_RXByteReader.BaseStream.Position = _RXPayloadStartIndex;
					return (true);
				}

				// Not enough information received to determine a response - continue receiving
				return (false);
			}
		}

		/// <summary>
		/// The reset leaves payload expectation false, so only a bare OK reply or an ERROR reply
		/// completes this request. No TX log entry is written, and exceptions from formatting reach
		/// the caller. Returns false without sending when the channel is not connected.
		/// </summary>
		public bool BeginByteCommandRequest(byte[] buffer, int length)
		{
			if (buffer == null)
			{
				_CommandChannelScopeEntries.SetTransmitBufferNull();
				throw new ArgumentNullException("buffer");
			}
			if (length <= 0)
			{
				_CommandChannelScopeEntries.SetTransmitBufferInvalidLength();
				throw new ArgumentNullException("zero length");
			}
			if (!this.IsConnected)
			{
				_CommandChannelScopeEntries.SetBeginReceiveInvalidState();
				return (false);
			}

			// The reset must come before sending, because the receive callbacks read the parser
			// fields as soon as data arrives.
			this.ResetResponseValues();

			this.FormatByteRequest(buffer, length);
			this.StartSendingData(_TXBuffer, 0, _TXBufferLength, ChannelConstants.TRANSMIT_TIMED_OUT_MSEC, false);

			return (true);
		}

		/// <summary>
		/// Throws on a null or empty ID after recording the problem in the scope entries, and
		/// returns false without sending when the channel is not connected. On success, the
		/// formatted request is handed to StartSendingData, and the reply arrives later through
		/// ProtocolEvent.
		/// </summary>
		public bool BeginCommandRequest(string operationID, string commandID)
		{
			if (operationID == null)
			{
				_CommandChannelScopeEntries.SetTransmitBufferNull();
				throw new ArgumentNullException("operationID");
			}
			if (operationID.Length <= 0)
			{
				_CommandChannelScopeEntries.SetTransmitBufferInvalidLength();
				throw new ArgumentOutOfRangeException("operationID.Length");
			}
			if (commandID == null)
			{
				_CommandChannelScopeEntries.SetTransmitBufferNull();
				throw new ArgumentNullException("commandID");
			}
			if (commandID.Length <= 0)
			{
				_CommandChannelScopeEntries.SetTransmitBufferInvalidLength();
				throw new ArgumentOutOfRangeException("commandID.Length");
			}
			if (!this.IsConnected)
			{
				_CommandChannelScopeEntries.SetBeginReceiveInvalidState();
				return (false);
			}

			this.ResetResponseValues();

			// Only READ/GET operations require payload
			if (operationID.ToUpper() == "READ" || operationID.ToUpper() == "GET")
			{
				_RXPayloadExpected = true;
			}

			try
			{
				// Format the request and measure its length
				this.FormatRequest(operationID, commandID);
			}
			catch (Exception exception)
			{
				// A formatting failure aborts the whole connection, not just this request.
				RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FORMAT_REQUEST, exception);
				this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
				return (false);
			}

			try
			{
				// Record the TX request for debugging
				LogTx.Info(Encoding.UTF8.GetString(_TXBuffer, 0, _TXBufferLength).Replace(Environment.NewLine, "<CR+LF>"));
				LogEntry logEntry = CommsLog.AddEntry("TX ==> " + Encoding.UTF8.GetString(_TXBuffer, 0, _TXBufferLength));
				logEntry.Info = logEntry.Info.Replace("\r\n", "<CR+LF>");
			}
			catch (Exception exception)
			{
				RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_LOG_UPDATE, exception);
				this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
				return (false);
			}

			this.StartSendingData(_TXBuffer, 0, _TXBufferLength, ChannelConstants.TRANSMIT_TIMED_OUT_MSEC, false);

			return (true);
		}

		/// <summary>
		/// Starts the receive phase once transmission finishes: the receive length is zeroed before
		/// it is passed to StartReceivingData, and a fresh "RX &lt;== " line is created for
		/// OnReceiveUnbounded to fill in.
		/// </summary>
		protected override void OnSendCompleted(int totalBytesSent)
		{
			_RXBufferLength = 0;

			try
			{
				_RXLogEntry = CommsLog.AddEntry("RX <== ");
			}
			catch (Exception exception)
			{
				RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_LOG_UPDATE, exception);
				this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
				return;
			}

			this.StartReceivingData(_RXBuffer, _RXBuffer.Length, _RXBufferLength, -1, ChannelConstants.RECEIVE_TIMED_OUT_MSEC, ChannelConstants.RECEIVE_TIMED_OUT_MSEC);
		}

		/// <summary>
		/// totalBytesReceived becomes the valid length of _RXBuffer, and the parser decides between
		/// RECEIVE_CONTINUE and RECEIVE_COMPLETED. receiveAction is set before the event is raised,
		/// so completion is reported even if a handler throws and the connection is aborted.
		/// </summary>
		protected override void OnReceiveUnbounded(int totalBytesReceived, out UnboundReceiveAction receiveAction)
		{
			///////////////////////////////////////////////////////////
			// RX BUFFER MAY NOT CONTAIN NULL-TERMINATED STRINGS!!!
			///////////////////////////////////////////////////////////

			_RXBufferLength = totalBytesReceived;

			// Update the UI comms tab
			if (_RXLogEntry != null && _RXLogEntry.Info.Length < 67)		// length('RX <== ') + 60
			{
				if (_RXBufferLength <= 60)
				{
					_RXLogEntry.Info = "RX <== " + Encoding.UTF8.GetString(_RXBuffer, 0, _RXBufferLength);
				}
				else
				{
					_RXLogEntry.Info = "RX <== " + Encoding.UTF8.GetString(_RXBuffer, 0, 60) + "...";
				}
				_RXLogEntry.Info = _RXLogEntry.Info.Replace("\r\n", "<CR+LF>");
			}

			// Return true only if the received bytes have the sufficient data to resolve the response
			if (!this.ParseResponseBytes())
			{
				receiveAction = UnboundReceiveAction.RECEIVE_CONTINUE;
				return;
			}
			else
			{
				receiveAction = UnboundReceiveAction.RECEIVE_COMPLETED;
			}

			// Record the RX response for debugging
			LogRx.Debug(Encoding.UTF8.GetString(_RXBuffer, 0, _RXBufferLength).Replace(Environment.NewLine, "<CR+LF>"));

			// Reset the RX log entry
			_RXLogEntry = null;

			// Success states raise COMMAND_RESPONSE_RECEIVED; an ERROR reply first registers a
			// NACK and then raises COMMAND_RESPONSE_FAILURE. In each branch, a handler exception
			// resets the parser and aborts the connection.
			switch (_RXParsingState)
			{
				case RXParsingStateType.RX_SUCCESS:
				case RXParsingStateType.RX_SUCCESS_WITH_PAYLOAD:
				{
					try
					{
						this.FireProtocolEvent(CommandChannelEventType.COMMAND_RESPONSE_RECEIVED);
					}
					catch (Exception exception)
					{
						RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, exception);
						this.ResetResponseValues();
						this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
					}
				}
				break;

				case RXParsingStateType.RX_ERROR_WITH_PAYLOAD:
				{
					this.RegisterResponseNACK();
					try
					{
						this.FireProtocolEvent(CommandChannelEventType.COMMAND_RESPONSE_FAILURE);
					}
					catch (Exception exception)
					{
						RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, exception);
						this.ResetResponseValues();
						this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
					}
				}
				break;

				default:
				{
					try
					{
						this.FireProtocolEvent(CommandChannelEventType.COMMAND_RESPONSE_FAILURE);
					}
					catch (Exception exception)
					{
						RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, exception);
						this.ResetResponseValues();
						this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
					}
				}
				break;
			}
		}
	}
}
