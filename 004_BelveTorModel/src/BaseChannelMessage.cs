/*
 * Immutable command messages that ask a channel to connect, disconnect, abort, start sending,
 * start receiving or stop its thread. Each derives from BaseChannelMessage, so a consumer can tell
 * them apart by concrete type. Every field is readonly and set once in its constructor. Buffer
 * fields hold the caller's array itself rather than a copy, because arrays are reference types.
 */
namespace BelveTor.Model {
    public class BaseChannelMessage {
        /// <summary>
        /// Protected, so only a subclass can be created and every message has a concrete type.
        /// </summary>
        protected BaseChannelMessage() {
        }
    }

    /// <summary>
    /// Carries no data; its type alone is the signal.
    /// </summary>
    public class StopThreadMessage : BaseChannelMessage { }

    public class ChannelConnectMessage : BaseChannelMessage {
        public readonly string IPAddress;
        public readonly int PortNumber;
        public readonly int ConnectTimeoutMsec;

        public ChannelConnectMessage(string ipAddress, int portNumber, int connectTimeoutMsec)
            : base() {
            this.IPAddress = ipAddress;
            this.PortNumber = portNumber;
            this.ConnectTimeoutMsec = connectTimeoutMsec;
        }
    }

    public class ChannelDisconnectMessage : BaseChannelMessage {
        // if set then caller is assumed to block on ManualResetEvent until Message processing
        // is complete. Be very careful not to block within the ChannelManager as this will
        // block all other devices using the same thread
        public readonly System.Threading.ManualResetEvent BlockingResetEvent;

        /// <summary>
        /// Defaults to null, in which case no caller waits on the event.
        /// </summary>
        public ChannelDisconnectMessage(System.Threading.ManualResetEvent blockingResetEvent = null)
            : base() {
                this.BlockingResetEvent = blockingResetEvent;
        }
    }

    public class ChannelAbortConnectionMessage : BaseChannelMessage {
        /// <summary>
        /// Pairs the state to report with the error behind the abort; DeviceStatusChannel aborts
        /// with CONNECTION_ABORTED and an error it has just created.
        /// </summary>
        public readonly ChannelStateType FinalChannelState;
        public readonly ErrorHandling.RuntimeError RuntimeError;

        public ChannelAbortConnectionMessage(ChannelStateType finalChannelState, ErrorHandling.RuntimeError runtimeError)
            : base() {
            this.FinalChannelState = finalChannelState;
            this.RuntimeError = runtimeError;
        }
    }

    public class ChannelStartSendingDataMessage : BaseChannelMessage {
        public readonly byte[] TXBuffer;
        public readonly int TXBufferOffset;
        public readonly int TXTotalBytes;
        public readonly int TXTimeoutMsec;
        public readonly bool IsOverlapped;

        /// <summary>
        /// The offset and total byte count select the slice of txBuffer to send.
        /// </summary>
        public ChannelStartSendingDataMessage(byte[] txBuffer, int txBufferOffset, int txTotalBytes, int txTimeoutMsec, bool isOverlapped)
            : base() {
            this.TXBuffer = txBuffer;
            this.TXBufferOffset = txBufferOffset;
            this.TXTotalBytes = txTotalBytes;
            this.TXTimeoutMsec = txTimeoutMsec;
            this.IsOverlapped = isOverlapped;
        }
    }

    public class ChannelStartReceivingDataMessage : BaseChannelMessage {
        public readonly byte[] RXBuffer;
        public readonly int RXBufferMaxLength;
        public readonly int RXBufferOffset;
        public readonly int RXRequiredBytes;
        public readonly int RXInitialTimeoutMsec;
        public readonly int RXFinalTimeoutMsec;

        /// <summary>
        /// The maximum length is passed separately from the array. DeviceStatusChannel passes the
        /// array's full length, offset 0 and the exact byte count it expects. Its header wait uses
        /// NO_TIMEOUT_MSEC as the initial timeout, and its payload wait uses RECEIVE_TIMED_OUT_MSEC
        /// for both timeouts.
        /// </summary>
        public ChannelStartReceivingDataMessage(byte[] rxBuffer, int rxBufferMaxLength, int rxBufferOffset, int rxRequiredBytes, int rxInitialTimeoutMsec, int rxFinalTimeoutMsec)
            : base() {
            this.RXBuffer = rxBuffer;
            this.RXBufferMaxLength = rxBufferMaxLength;
            this.RXBufferOffset = rxBufferOffset;
            this.RXRequiredBytes = rxRequiredBytes;
            this.RXInitialTimeoutMsec = rxInitialTimeoutMsec;
            this.RXFinalTimeoutMsec = rxFinalTimeoutMsec;
        }
    }

}
