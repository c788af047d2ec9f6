using BelveTor.Languages;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The value lifecycle is a pending state followed by a finished, failed or rejected one; a
    /// write can be rejected by the server, by the client, or by timeout.
    /// </summary>
    public enum DataValueState
    {
        VALUE_UNITIALIZED,
        READ_PENDING,
        READ_FAILED,
        READ_FINISHED,

        WRITE_PENDING,
        WRITE_FINISHED,

        WRITE_REJECTED_TIMEOUT,
        WRITE_REJECTED_BY_SERVER,
        WRITE_REJECTED_BY_CLIENT,

        EXECUTE_PENDING,
        EXECUTE_FINISHED,
        EXECUTE_ERROR,

        COMMAND_FAILED,

        // Ends of a request that the calibration settings send reports as rejected
        REQUEST_EXPIRED,
        SENT_RESPONSE_NOT_FOUND,
        UNKNOWN_TIMEOUT,
        READY_SYNCBACK_FAILED_TIMEOUT
    }
}
