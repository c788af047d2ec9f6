/*
 * Records runtime errors in one static, process-wide list and can notify listeners. Create looks
 * up the recommended actions for the code, builds an error with readonly fields, appends it to the
 * list, and pulses a scope signal once more than one error is held. Latch only records; Register
 * records and then calls RegisterFirst, which raises the static Created event with the oldest
 * recorded error as sender. HandleFileIOException maps common file exceptions to codes through
 * Register, and ClearAllEntries empties the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Model.ErrorHandling
{
    public class RuntimeError
    {
        #region Event Signaling

        /// <summary>
        /// Raised only by RegisterFirst; the sender is the oldest recorded RuntimeError and the
        /// args are always EventArgs.Empty.
        /// </summary>
        public static event EventHandler Created;

        #endregion

        #region Error Creation Interface

        public readonly ErrorLocationType ErrorLocation;
        public readonly ErrorCodeType ErrorCode;
        public readonly Exception ErrorException;
        public readonly string ErrorDetails;
        /// <summary>
        /// Filled from RecommendedActions.Determine in the order it yields; the reference is
        /// readonly but the list's contents are not.
        /// </summary>
        public readonly List<RecommendedActionType> RecommendedActions;

        /// <summary>
        /// Details constructor: no exception is attached, and a null details string is stored as
        /// empty so ErrorDetails is never null here.
        /// </summary>
        private RuntimeError(ErrorLocationType errorLocation, ErrorCodeType errorCode, string errorDetails, IEnumerable<RecommendedActionType> recommendedActions)
        {
            ErrorLocation = errorLocation;
            ErrorCode = errorCode;
            ErrorException = null;
            // Building the list enumerates the lazy sequence here, so the actions are fixed when
            // the error is created.
            RecommendedActions = new List<RecommendedActionType>(recommendedActions);

            if (errorDetails != null)
                ErrorDetails = errorDetails;
            else
                ErrorDetails = "";
        }
        /// <summary>
        /// Exception constructor: ErrorDetails takes the exception's Message, or "(unknown)" when
        /// the exception is null.
        /// </summary>
        private RuntimeError(ErrorLocationType errorLocation, ErrorCodeType errorCode, Exception errorException, IEnumerable<RecommendedActionType> recommendedActions)
        {
            ErrorLocation = errorLocation;
            ErrorCode = errorCode;
            ErrorException = errorException;
            RecommendedActions = new List<RecommendedActionType>(recommendedActions);

            if (errorException != null)
                ErrorDetails = errorException.Message;
            else
                ErrorDetails = "(unknown)";
        }

        /// <summary>
        /// Shared across the process; entries accumulate in creation order until ClearAllEntries,
        /// so index 0 is the oldest.
        /// </summary>
        public static List<RuntimeError> RecordedErrors { get { return _RecordedErrors; } }
        private static List<RuntimeError> _RecordedErrors = new List<RuntimeError>();
        public bool IsActionable { get { return RecommendedActions != null; } }
        /// <summary>
        /// Enum name plus its integer value: for E_SYSTEM_IO_EXCEPTION with underlying value n the
        /// result is "E_SYSTEM_IO_EXCEPTION (n)".
        /// </summary>
        public string CompactDescription { get { return ErrorCode.ToString() + " (" + Convert.ToInt32(ErrorCode).ToString() + ")"; } }
        /// <summary>
        /// Joins the compact description, the location, the details, then a header followed by one
        /// line per action.
        /// </summary>
        public string DetailedDescription
        {
            get
            {
                string recommendedActions = "";
                if (RecommendedActions != null)
                {
                    recommendedActions = "Recommended Actions: (Shown In Order Of Importance)";
                    foreach (RecommendedActionType action in RecommendedActions)
                    {
                        recommendedActions += Environment.NewLine;
                        recommendedActions += action.ToString();
                    }
                }
                else
                {
                    recommendedActions = "Recommended Actions: Call Contoso Support";
                }
                return CompactDescription + Environment.NewLine + ErrorLocation.ToString() + Environment.NewLine + ErrorDetails + recommendedActions;
            }
        }

        /// <summary>
        /// Records an error with a text detail. The actions are computed and the error appended
        /// inside a sentinel for Scope.RuntimeErrors.CreateError, which is disposed on return.
        /// </summary>
        public static RuntimeError Create(ErrorLocationType errorLocation, ErrorCodeType errorCode, string details)
        {
            using (new ScopeSentinel(Scope.RuntimeErrors.CreateError, true))
            {
                IEnumerable<RecommendedActionType> actions = BelveTor.Model.ErrorHandling.RecommendedActions.Determine(errorCode);
                RuntimeError runtimeError = new RuntimeError(errorLocation, errorCode, details, actions);
                RuntimeError._RecordedErrors.Add(runtimeError);

                // Signals only from the second held error onward: with one entry nothing pulses,
                // and with two or more each Create pulses IgnoreError once.
                if (RuntimeError._RecordedErrors.Count > 1)
                {
                    Scope.RuntimeErrors.IgnoreError.PulseHigh(1); // Alert on High Error Latch Rate
                }
                return runtimeError;
            }
        }
        public static RuntimeError Create(ErrorLocationType errorLocation, ErrorCodeType errorCode, Exception errorException)
        {
            using (new ScopeSentinel(Scope.RuntimeErrors.CreateError, true))
            {
                IEnumerable<RecommendedActionType> actions = BelveTor.Model.ErrorHandling.RecommendedActions.Determine(errorCode);
                RuntimeError runtimeError = new RuntimeError(errorLocation, errorCode, errorException, actions);
                RuntimeError._RecordedErrors.Add(runtimeError);

                if (RuntimeError._RecordedErrors.Count > 1)
                {
                    Scope.RuntimeErrors.IgnoreError.PulseHigh(1); // Alert on High Error Latch Rate
                }
                return runtimeError;
            }
        }
        #endregion

        #region File IO Interface

        /// <summary>
        /// Returns true when the exception is one of four kinds and has been registered (recorded,
        /// then Created raised). Any other exception returns false without recording. Subclasses
        /// match too: FileNotFoundException is an IOException and ArgumentNullException is an
        /// ArgumentException.
        /// </summary>
        public static bool HandleFileIOException(Exception ex)
        {
            if (ex is IOException)
            {
                RuntimeError.Register(ErrorLocationType.FILE_IO, ErrorCodeType.E_SYSTEM_IO_EXCEPTION, ex.Message);
                return true;
            }
            else if (ex is UnauthorizedAccessException)
            {
                RuntimeError.Register(ErrorLocationType.FILE_IO, ErrorCodeType.E_SYSTEM_IO_EXCEPTION, ex.Message);
                return true;
            }
            else if (ex is InvalidDataException)
            {
                RuntimeError.Register(ErrorLocationType.FILE_IO, ErrorCodeType.E_INVALID_FILE_FORMAT, ex.Message);
                return true;
            }
            else if (ex is ArgumentException)
            {
                RuntimeError.Register(ErrorLocationType.FILE_IO, ErrorCodeType.E_INVALID_FILE_FORMAT, ex.Message);
                return true;
            }
            return false;
        }
        #endregion

        #region Runtime Helper Functions

        /// <summary>
        /// Records the error without raising Created; Register is the variant that also notifies
        /// listeners.
        /// </summary>
        public static void Latch(ErrorLocationType errorLocation, ErrorCodeType errorCode, string errorDetails)
        {
            RuntimeError.Create(errorLocation, errorCode, errorDetails);
        }
        public static void Latch(ErrorLocationType errorLocation, ErrorCodeType errorCode, Exception errorException)
        {
            RuntimeError.Create(errorLocation, errorCode, errorException);
        }
        /// <summary>
        /// Records, then announces. The list now holds at least one entry, so RegisterFirst reaches
        /// its event branch, but the event carries the oldest error and not necessarily this one.
        /// </summary>
        public static void Register(ErrorLocationType errorLocation, ErrorCodeType errorCode, string errorDetails)
        {
            RuntimeError.Create(errorLocation, errorCode, errorDetails);
            RuntimeError.RegisterFirst();
        }
        public static void Register(ErrorLocationType errorLocation, ErrorCodeType errorCode, Exception errorException)
        {
            RuntimeError.Create(errorLocation, errorCode, errorException);
            RuntimeError.RegisterFirst();
        }
        /// <summary>
        /// Raises Created for the first recorded error when the list is non-empty and the event has
        /// a subscriber. With an empty list it pulses IgnoreError with 5 instead and raises
        /// nothing.
        /// </summary>
        public static void RegisterFirst()
        {
            using (new ScopeSentinel(Scope.RuntimeErrors.RegisterFirst, true))
            {
                if (_RecordedErrors.Count > 0)
                {
                    if (Created != null)
                    {
                        using (new ScopeSentinel(Scope.RuntimeErrors.FireEvent, true))
                        {
                            Created(_RecordedErrors[0], EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    Scope.RuntimeErrors.IgnoreError.PulseHigh(5); // Alert on Non-Latched Attempt To Register (Use Latch)
                }
            }
        }
        /// <summary>
        /// After clearing, the next Create is the only entry and does not pulse IgnoreError, and a
        /// RegisterFirst call before any Create takes the pulse-5 path.
        /// </summary>
        public static void ClearAllEntries()
        {
            using (new ScopeSentinel(Scope.RuntimeErrors.ClearErrors, true))
            {
                _RecordedErrors.Clear();
            }
        }
        #endregion
    }
}
