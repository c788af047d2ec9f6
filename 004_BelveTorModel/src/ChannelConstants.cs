namespace BelveTor.Model
{
    /// <summary>
    /// Timeouts, warning limits and socket buffer sizes shared by the channels and ports. A
    /// timeout of NO_TIMEOUT_MSEC (zero) means the wait has no limit.
    /// </summary>
    public static class ChannelConstants
    {
        public static readonly int NO_TIMEOUT_MSEC = 0;

        // Connection set-up and supervision
        public static readonly int CONNECT_TIMED_OUT_MSEC = 5000;
        public static readonly int CONNECT_WARNING_MSEC = 2000;
        public static readonly int VERIFY_CONNECTION_INTERVAL_MSEC = 1000;
        public static readonly int DISCONNECTION_DELAY_MSEC = 50;
        public static readonly int CONNECTION_DROPPED_POLL_USEC = 1000;
        public static readonly int CONNECTION_REFUSED_WAIT_MSEC = 10;

        /// <summary>
        /// Written as UInt32 into the 12-byte keep-alive block of IOControl KeepAliveValues.
        /// </summary>
        public static readonly uint KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC = 5000;
        public static readonly uint KEEP_ALIVE_INTERVAL_MSEC = 1000;

        // Data transfer
        public static readonly int TRANSMIT_TIMED_OUT_MSEC = 10000;
        public static readonly int TRANSMIT_WARNING_MSEC = 2000;
        public static readonly int RECEIVE_TIMED_OUT_MSEC = 10000;
        public static readonly int RECEIVE_WARNING_MSEC = 2000;

        // Socket buffer sizes
        public static readonly int CAPTURED_INSPECTION_CHANNEL_TX_BUFFER_SIZE = 10000;
        public static readonly int CAPTURED_INSPECTION_CHANNEL_RX_BUFFER_SIZE = 4000000;
        public static readonly int DEBUG_LOG_CHANNEL_TX_BUFFER_SIZE = 10000;
        public static readonly int DEBUG_LOG_CHANNEL_RX_BUFFER_SIZE = 1000000;
        public static readonly int SYNCRHONIZATION_CHANNEL_TX_BUFFER_SIZE = 10000;
        public static readonly int SYNCHRONIZATION_CHANNEL_RX_BUFFER_SIZE = 1000000;

        // Sensor detection pings
        public static readonly int _SENSOR_DETECTION_PING_TIMEOUT_MSEC = 1000;
        public static readonly int _SENSOR_DETECTION_PING_FIRST_DISCOVERED_TIMEOUT_MSEC = 1000;
    }
}
