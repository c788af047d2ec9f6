using System;
using System.Reflection;

using BelveTor.Model;

namespace BelveTor.Services
{
    /// <summary>
    /// Login queries and logins over the maintenance channel. ApplicationService hands it the
    /// maintenance service its connection sequence starts; this service never starts or stops
    /// that channel itself.
    /// </summary>
    public class UserLoginService : IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The maintenance service the queries run over; set by ApplicationService.
        /// </summary>
        internal MaintenanceService _maintenanceService;

        /// <summary>
        /// Asks the sensor whether a login is needed. Exceptions from the channel pass to the
        /// caller.
        /// </summary>
        public bool IsLoginRequired(int firmwareProtocolNum)
        {
            bool isRequired = _maintenanceService.IsLoginReqiured();
            Log.DebugFormat("IsLoginRequired (protocol {0}) = {1}", firmwareProtocolNum, isRequired);
            return isRequired;
        }

        /// <summary>
        /// Logs in for the action named by a StandardImportHeader login ID
        /// (IMPORT_HEADER_USER_LOGIN_TO_*). Returns the maintenance service's answer, a
        /// UserLoginResponseCode or a MaintenanceService.LoginUserResponse; on a granted login the
        /// descriptor keeps the user name and the token is the sensor's.
        /// </summary>
        public uint UserLoginByStandardImporHeaderID(string username, string password, BaseSensorDescriptor descriptor, ushort standardImportHeaderID, out uint token)
        {
            uint response = _maintenanceService.LoginUser(username, password, standardImportHeaderID, out token);

            if (response == (uint)UserLoginResponseCode.USER_PROFILE_LOGIN_SUCCESSFULLY ||
                response == (uint)UserLoginResponseCode.USER_PROFILE_SAVED ||
                response == (uint)UserLoginResponseCode.USER_PROFILE_LOADED ||
                response == (uint)UserLoginResponseCode.USER_PROFILE_SAVE_SUCCESSFULLY)
            {
                if (descriptor != null)
                    descriptor.LoginName = username;
            }
            return response;
        }

        public void Dispose()
        {
            _maintenanceService = null;
        }
    }
}
