/*
 * Loads a native library at runtime through the Win32 LoadLibrary, GetProcAddress and FreeLibrary
 * APIs. It binds three of the library's exports to delegates and wraps them in start, stop and
 * version calls. LoadEmulator must succeed before StartEmulator, StopEmulator or SoftwareVersion,
 * because each of those throws when no library handle is held. The shared state is the library
 * handle and the TCP port returned by the start export. IsLoaded needs a non-zero handle,
 * IsRunning also needs a non-zero port, and StopEmulator hands the stored port back to the stop
 * export and then clears it.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

using log4net;


namespace BelveTor.Model
{
    /// <summary>
    /// Implements an interop class to connect to the Malibu Upgrade Emulator dynamic link library (dll)
    /// </summary>
    public class EmulatorInteropLibrary
    {
        #region Internals
        /// <summary>
        /// LoadLibrary returns IntPtr.Zero on failure, which IsLoaded reads as not loaded.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// The native exports are bound as StdCall delegates to match their stdcall-style name
        /// decoration, so these attributes and the native calling convention must agree or the
        /// stack is left unbalanced after each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate UInt16 devStart();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 devStop(UInt16 portNumber);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 devVersion();

        /// <summary>
        /// These delegates are assigned only in LoadEmulator, and the public methods reach them
        /// only after their IsLoaded guard.
        /// </summary>
        devStart _DevStartFunction;
        devStop _DevStopFunction;
        devVersion _DevVersionFunction;

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Attributes (Read-Only)
        private readonly string _LibraryFileName;
        #endregion

        #region Attributes (R/O dependent)
        /// <summary>
        /// Zero means no library is held, and every public method's guard reads this through
        /// IsLoaded.
        /// </summary>
        IntPtr _LibraryPtr = IntPtr.Zero;
        #endregion

        #region Attributes (Writable)
        /// <summary>
        /// Zero means not started; if the start export returns 8080, IsRunning stays true until
        /// StopEmulator resets this to zero.
        /// </summary>
        UInt16 _TCPPortNumber = 0;
        #endregion

        #region Methods (Public)
        public EmulatorInteropLibrary(string libraryFileName)
        {
            _LibraryFileName = libraryFileName;
        }

        /// <summary>
        /// NOTE: must double check the libraries internal architecture (i.e. 32 or 64-bit) matches the 
        /// this calling processes internal architecture
        /// (could return false too)
        /// </summary>
        public bool LoadEmulator()
        {

            // A repeat call returns early, leaving the existing handle and delegates as they were.
            if (IsLoaded)
                return true;

            //load library via the LoadLibrary WIN32 API
            _LibraryPtr = LoadLibrary(_LibraryFileName);

            if (!IsLoaded)
                throw new Exception("Load emulator library failed");


            //obtain the function point for teh devStart function in our loaded library
            IntPtr funcPtr = GetProcAddress(_LibraryPtr, "_devStart@0");
            // Export names carry stdcall decoration: a leading underscore plus "@" and the
            // argument byte count, so "_devStop@4" matches one UInt16 argument passed in a
            // four-byte slot.
            if (funcPtr.Equals(IntPtr.Zero))
            {
                // Freeing the handle before throwing lets a later LoadEmulator start over from
                // LoadLibrary.
                UnloadEmulator();
                throw new Exception("Failure obtaining 'devStart' function");
            }

            try
            {
                // A failed conversion is logged at debug level and reported to the caller as false
                // rather than thrown.
                _DevStartFunction = (devStart)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(devStart));
            }
            catch (Exception ex)
            {
                Log.DebugFormat("Swallowing Exception: {0}", ex.Message);

                return false;
            }


            funcPtr = GetProcAddress(_LibraryPtr, "_devStop@4");
            if (funcPtr.Equals(IntPtr.Zero))
            {
                UnloadEmulator();
                throw new Exception("Failure obtaining 'devStop' function");
            }

            try
            {
                _DevStopFunction = (devStop)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(devStop));
            }
            catch (Exception ex)
            {
                Log.DebugFormat("Swallowing Exception: {0}", ex.Message);

                return false;
            }

            // The version export is looked up as "_version@0", although its delegate type is named
            // devVersion.
            funcPtr = GetProcAddress(_LibraryPtr, "_version@0");
            if (funcPtr.Equals(IntPtr.Zero))
            {
                UnloadEmulator();
                throw new Exception("Failure obtaining 'version' function");
            }

            try
            {
                _DevVersionFunction = (devVersion)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(devVersion));
            }
            catch (Exception ex)
            {
                Log.DebugFormat("Swallowing Exception: {0}", ex.Message);

                return false;
            }

            // The handle was already checked non-zero above, so this yields true.
            return IsLoaded;
        }

        public bool UnloadEmulator()
        {
            if (!IsLoaded)
                return true;

            // FreeLibrary's result is returned, but the handle is cleared either way, so IsLoaded
            // becomes false even if freeing failed.
            bool ret = FreeLibrary(_LibraryPtr);
            _LibraryPtr = IntPtr.Zero;

            return ret;
        }

        public bool StartEmulator()
        {
            if (!IsLoaded)
                throw new Exception("Attempt to start emulator when not loaded");

            // The start export's return value is both a success flag (zero means failure) and the
            // port later passed to the stop export.
            _TCPPortNumber = _DevStartFunction();
            if (_TCPPortNumber == 0)
                throw new Exception("Emulator start function failed");

            return true;
        }

        public bool StopEmulator()
        {
            if (!IsLoaded)
                throw new Exception("Attempt to stop emulator when not loaded");

            // The stop export's Int32 result is not examined; clearing the port makes IsRunning
            // report false afterwards.
            _DevStopFunction(_TCPPortNumber);
            _TCPPortNumber = 0;

            return true;
        }

        public int SoftwareVersion()
        {
            if (!IsLoaded)
                throw new Exception("Attempt to retreive emulator version when not loaded");

            // Returns the export's raw Int32 without interpreting it.
            return _DevVersionFunction();
        }
        #endregion

        #region Attributes (Calculated - Read-Only)
        public bool IsLoaded
        {
            get { return _LibraryPtr != IntPtr.Zero; }
        }

        public bool IsRunning
        {
            get { return IsLoaded && _TCPPortNumber > 0; }
        }

        public string LibraryFileName
        {
            get { return _LibraryFileName; }
        }

        public UInt16 TCPPortNumber
        {
            get { return _TCPPortNumber; }
        }
        #endregion

    }
}
