namespace BelveTor.Model
{
    /// <summary>
    /// The maintenance channel's login replies: each value is the payload type of the export
    /// header the sensor answers with (StandardExportHeader.EXPORT_HEADER_USER_LOGIN_*), so the
    /// port can record the reply type as is. UserLoginResponseCode shares this numbering.
    /// </summary>
    public enum MaintenanceCommandType : uint
    {
        /// <summary>EXPORT_HEADER_USER_LOGIN_REQUIRED</summary>
        LOGIN_REQUEST = 250,
        /// <summary>EXPORT_HEADER_USER_LOGIN_NOT_REQUIRED</summary>
        LOGIN_ESTABLISHED_QUERY = 251,
        /// <summary>EXPORT_HEADER_USER_LOGIN_SUCCESS; the token rides in the payload instance</summary>
        LOGIN_ESTABLISHED = 255,
        /// <summary>EXPORT_HEADER_USER_LOGIN_SUCCESS_BACKUP_ONLY; the token rides in the payload instance</summary>
        LOGIN_CREDENTIAL_TYPE = 256,
        /// <summary>EXPORT_HEADER_USER_LOGIN_SUCCESS_RESTORE_ONLY</summary>
        PROVIDE_SALT = 257,
        /// <summary>EXPORT_HEADER_USER_LOGIN_MASTER; the token rides in the payload instance</summary>
        LOGIN_TOKEN = 258,
        /// <summary>EXPORT_HEADER_USER_LOGIN_FAILED_USERNAME_NOT_FOUND</summary>
        DEFCON_NORMAL = 265,
        /// <summary>EXPORT_HEADER_USER_LOGIN_FAILED_INCORRECT_PASSWORD</summary>
        DEFCON_UPDATE_PREPARE = 266,
        /// <summary>EXPORT_HEADER_USER_LOGIN_FAILED_ACTION_NOT_ALLOW</summary>
        DEFCON_TRACTOR = 267
    }
}
