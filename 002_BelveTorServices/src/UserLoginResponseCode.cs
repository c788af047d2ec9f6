namespace BelveTor.Services
{
    /// <summary>
    /// Answers to a login over the maintenance channel. The values are the sensor's reply
    /// payload types, the numbering MaintenanceCommandType uses, so a recorded reply compares
    /// directly; LoginUserLocked passes only these on to its caller.
    /// </summary>
    public enum UserLoginResponseCode : uint
    {
        /// <summary>MaintenanceCommandType.LOGIN_REQUEST: the sensor wants a login</summary>
        USER_LOGIN_REQUIRED = 250,
        /// <summary>MaintenanceCommandType.LOGIN_ESTABLISHED: full access</summary>
        USER_PROFILE_LOGIN_SUCCESSFULLY = 255,
        /// <summary>MaintenanceCommandType.LOGIN_CREDENTIAL_TYPE: backup only</summary>
        USER_PROFILE_SAVED = 256,
        /// <summary>MaintenanceCommandType.PROVIDE_SALT: restore only</summary>
        USER_PROFILE_LOADED = 257,
        /// <summary>MaintenanceCommandType.LOGIN_TOKEN: master login</summary>
        USER_PROFILE_SAVE_SUCCESSFULLY = 258,
        /// <summary>MaintenanceCommandType.DEFCON_NORMAL: user name not found</summary>
        USER_PROFILE_LOGOUT_SUCCESSFULLY = 265,
        /// <summary>MaintenanceCommandType.DEFCON_UPDATE_PREPARE: wrong password</summary>
        USER_PROFILE_SAVE_FAILED = 266,
        /// <summary>MaintenanceCommandType.DEFCON_TRACTOR: action not allowed for this user</summary>
        USER_ACCESS_DENIED_FOR_MASTER_LOGIN = 267
    }
}
