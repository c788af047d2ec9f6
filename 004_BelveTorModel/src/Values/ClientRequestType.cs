/*
 * Kinds of client request; implicit values 0 to 4 follow the declaration order.
 */
using BelveTor.Languages;

namespace BelveTor.Model.Values
{
    public enum ClientRequestType : int
    {
        WRITE_VALUE_TO_SERVER,
        READ_VALUE_FROM_SERVER,
        EXECUTE_SERVER_COMMAND,
        EXECUTE_BACKGROUND_PREVIEW_COMMAND,
        EXECUTE_BACKGROUND_TEACH_COMMAND
    }
}
