/*
 * Holds the live status of one communication channel for display: its connection state, its
 * transfer sub-state, its byte counts, running event and error totals, and a severity (normal,
 * warning, error) for each display field. The Set methods write change-tracked ints and strings. A
 * caller then runs FirePropertyChanges, which raises PropertyChanged once for each flagged value
 * plus DetailedInfo and clears the flags. Several Set methods also arm a one-shot stopwatch with a
 * timeout, and FirePropertyChanges marks the pending field as a warning once that time has passed.
 * Enum states are stored as their int values and cast back in the read-only properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using BelveTor.Model.Common;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Model
{
    /// <summary>
    /// The Set methods only record values and raise no event. If a field changes several times
    /// between two FirePropertyChanges calls, it produces a single notification.
    /// </summary>
    public class ChannelStatus : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check. An unsubscribe on another thread
        /// between the check and the call therefore cannot leave a null delegate to invoke.
        /// </summary>
        private void FirePropertyChanged(string propertyName)
        {
            var pc = PropertyChanged;
            if (pc is not null)
            {
                // The handlers run inside a ScopeSentinel made for the optional status scope
                // channel. The using block disposes it when the handlers return, even if one of
                // them throws.
                using (var _ = new ScopeSentinel(_ScopeStatusChannel, true))
                {
                    pc(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        #endregion INotifyPropertyChanged

        #region Data

        /// <summary>
        /// One-shot timer for the pending action. It is started by SetConnecting, SetTXStarted, the
        /// RX start methods and SetRXBytesReceived when they get a positive timeout. It is stopped
        /// by FirePropertyChanges once it passes _WarningMsec, or by the connect, disconnect,
        /// completion and error methods that reset it.
        /// </summary>
        private readonly Stopwatch _WarningStopwatch = new();

        private readonly string _ChannelName;

        /// <summary>
        /// Each ID string equals the name of the property that exposes the value. This matters
        /// because FirePropertyChanges passes the ID as the property name in PropertyChanged.
        /// </summary>
        private ChangeTrackedInt _PortNumber = new("PortNumber", 0);
        /// <summary>
        /// Enum states are kept as ints; the ChannelState and ChannelSubState properties cast them
        /// back.
        /// </summary>
        private ChangeTrackedInt _ChannelState = new("ChannelState", Convert.ToInt32(ChannelStateType.DISCONNECTED));
        private ChangeTrackedInt _ChannelSubState = new("ChannelSubState", Convert.ToInt32(ChannelSubStateType.IDLE));
        private ChangeTrackedInt _TXByteCount = new("TXByteCount", 0);
        private ChangeTrackedInt _RXByteCountActual = new("RXByteCountActual", 0);
        private ChangeTrackedInt _RXByteCountExpected = new("RXByteCountExpected", 0);
        private ChangeTrackedInt _TotalTXEvents = new("TotalTXEvents", 0);
        private ChangeTrackedInt _TotalRXEvents = new("TotalRXEvents", 0);
        private ChangeTrackedInt _TotalTXErrors = new("TotalTXErrors", 0);
        private ChangeTrackedInt _TotalRXErrors = new("TotalRXErrors", 0);
        private ChangeTrackedInt _TotalNACKs = new("TotalNACKs", 0);
        /// <summary>
        /// Reset changes this to "port is closed", so "n/a" shows only until the first
        /// connection-level Set method runs.
        /// </summary>
        private ChangeTrackedString _ConnectionDetails = new("ConnectionDetails", "n/a");

        /// <summary>
        /// Not in the tracked list, so changing it raises no event by itself. It is read through
        /// ErrorInstance and by DetailedInfo for the three failure states.
        /// </summary>
        private ErrorHandling.RuntimeError? _ErrorInstance = null; // error if there is one (connection lost, connection aborted)

        /// <summary>
        /// Each display severity is raised to WARNING by the timeout check or to ERROR by the error
        /// methods or SetDisconnected.
        /// </summary>
        private ChangeTrackedInt _FieldStateChannel = new("FieldStateChannel", Convert.ToInt32(FieldStateType.NORMAL));
        private ChangeTrackedInt _FieldStatePendingAction = new("FieldStatePendingAction", Convert.ToInt32(FieldStateType.NORMAL));
        private ChangeTrackedInt _FieldStateTX = new("FieldStateTX", Convert.ToInt32(FieldStateType.NORMAL));
        private ChangeTrackedInt _FieldStateRX = new("FieldStateRX", Convert.ToInt32(FieldStateType.NORMAL));
        /// <summary>
        /// The three error-field severities are set back to NORMAL only by Reset; no completion
        /// method lowers them.
        /// </summary>
        private ChangeTrackedInt _FieldStateTXErrors = new("FieldStateTXErrors", Convert.ToInt32(FieldStateType.NORMAL));
        private ChangeTrackedInt _FieldStateRXErrors = new("FieldStateRXErrors", Convert.ToInt32(FieldStateType.NORMAL));
        private ChangeTrackedInt _FieldStateRXNacks = new("FieldStateRXNacks", Convert.ToInt32(FieldStateType.NORMAL));

        /// <summary>
        /// Timeout in milliseconds for the stopwatch, zeroed by the methods that stop it. The
        /// comparison is a strict greater-than, so an elapsed time equal to this value does not yet
        /// warn.
        /// </summary>
        private int _WarningMsec = 0;

        /// <summary>
        /// Walked by FirePropertyChanges to find the values whose Changed flag is set.
        /// </summary>
        private List<ChangeTrackedValue> _ChangeTrackedValues = new();
        /// <summary>
        /// May be null when no scope channel was given to the constructor.
        /// </summary>
        private readonly ScopeChannel? _ScopeStatusChannel;

        #endregion Data

        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException for a null name and a plain Exception for an empty one.
        /// Only the length is checked, so a whitespace name is accepted.
        /// </summary>
        public ChannelStatus(string channelName, ScopeChannel? scopeStatusChannel = null)
        {
            if (channelName is null)
                throw new ArgumentNullException(nameof(channelName));
            if (channelName.Length <= 0)
                throw new Exception("channelName empty");

            _ChannelName = channelName;
            _ScopeStatusChannel = scopeStatusChannel;

            // Registration order sets notification order. A tracked field left out of this list
            // would never be announced.
            _ChangeTrackedValues.Add(_PortNumber);
            _ChangeTrackedValues.Add(_ChannelState);
            _ChangeTrackedValues.Add(_ChannelSubState);
            _ChangeTrackedValues.Add(_TXByteCount);
            _ChangeTrackedValues.Add(_RXByteCountActual);
            _ChangeTrackedValues.Add(_RXByteCountExpected);
            _ChangeTrackedValues.Add(_TotalTXEvents);
            _ChangeTrackedValues.Add(_TotalRXEvents);
            _ChangeTrackedValues.Add(_TotalTXErrors);
            _ChangeTrackedValues.Add(_TotalRXErrors);
            _ChangeTrackedValues.Add(_TotalNACKs);
            _ChangeTrackedValues.Add(_ConnectionDetails);
            _ChangeTrackedValues.Add(_FieldStateChannel);
            _ChangeTrackedValues.Add(_FieldStatePendingAction);
            _ChangeTrackedValues.Add(_FieldStateTX);
            _ChangeTrackedValues.Add(_FieldStateRX);
            _ChangeTrackedValues.Add(_FieldStateTXErrors);
            _ChangeTrackedValues.Add(_FieldStateRXErrors);
            _ChangeTrackedValues.Add(_FieldStateRXNacks);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Restores each tracked value to its starting value and clears the stored error.
        /// ConnectionDetails is the exception: it becomes "port is closed" rather than "n/a". The
        /// warning stopwatch and _WarningMsec are left as they are. Its callers set the port, state
        /// and details right after it.
        /// </summary>
        private void Reset()
        {
            _PortNumber.Value = 0;
            _ChannelState.Value = Convert.ToInt32(ChannelStateType.DISCONNECTED);
            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.IDLE);
            _TXByteCount.Value = 0;
            _RXByteCountExpected.Value = 0;
            _RXByteCountActual.Value = 0;
            _TotalTXEvents.Value = 0;
            _TotalRXEvents.Value = 0;
            _TotalTXErrors.Value = 0;
            _TotalRXErrors.Value = 0;
            _TotalNACKs.Value = 0;

            _FieldStateChannel.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStateTX.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStateRX.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStateTXErrors.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStateRXErrors.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStateRXNacks.Value = Convert.ToInt32(FieldStateType.NORMAL);

            _ErrorInstance = null;
            _ConnectionDetails.Value = "port is closed";
        }

        /// <summary>
        /// Raises one PropertyChanged for each tracked value whose Changed flag is set and clears
        /// that flag, then runs the timeout check. A warning is only applied when this method runs,
        /// so an overdue operation stays unmarked until the next call.
        /// </summary>
        public void FirePropertyChanges()
        {
            int numChanges = 0;

            foreach (var trackedValue in _ChangeTrackedValues)
            {
                if (trackedValue.Changed)
                {
                    FirePropertyChanged(trackedValue.ValueID);
                    trackedValue.Changed = false;
                    numChanges++;
                }
            }

            // DetailedInfo is not tracked itself. It is built from the tracked state, so it is
            // announced whenever any tracked value changed.
            if (numChanges > 0)
                FirePropertyChanged("DetailedInfo");

            // Example: after SetTXStarted(512, 2000), the first call made more than 2000 ms later
            // marks the pending-action and TX fields WARNING if the channel is still TRANSMITTING.
            // These values are written after the loop above, so any change they flag is announced
            // on a later call.
            if (_WarningStopwatch.IsRunning && (_WarningStopwatch.ElapsedMilliseconds > _WarningMsec))
            {
                // Stopping and resetting first makes the check one-shot: the warning is applied at
                // most once each time the stopwatch is started.
                _WarningStopwatch.Stop();
                _WarningStopwatch.Reset();

                // While connecting, only the channel field is warned and pending-action is left
                // alone.
                if (ChannelState == ChannelStateType.CONNECTING)
                {
                    _FieldStateChannel.Value = Convert.ToInt32(FieldStateType.WARNING);
                }
                else if (ChannelState == ChannelStateType.CONNECTED)
                {
                    // Sub-states with nothing outstanding get no warning; this includes the
                    // standby known-count receive and the completed and error states. Only active
                    // transmit and receive are warned.
                    switch (ChannelSubState)
                    {
                        case ChannelSubStateType.IDLE:
                        case ChannelSubStateType.TRANSMIT_COMPLETED:
                        case ChannelSubStateType.RECEIVING_BYTE_COUNT_KNOWN_STANDBY:
                        case ChannelSubStateType.RECEIVE_COMPLETED:
                        case ChannelSubStateType.ERROR_TRANSMIT:
                        case ChannelSubStateType.ERROR_RECEIVE:
                        case ChannelSubStateType.ERROR_NACK:
                            break;
                        case ChannelSubStateType.TRANSMITTING:
                            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.WARNING);
                            _FieldStateTX.Value = Convert.ToInt32(FieldStateType.WARNING);
                            break;
                        case ChannelSubStateType.RECEIVING_BYTE_COUNT_KNOWN:
                            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.WARNING);
                            _FieldStateRX.Value = Convert.ToInt32(FieldStateType.WARNING);
                            break;
                        case ChannelSubStateType.RECEIVING_BYTE_COUNT_UNKNOWN:
                            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.WARNING);
                            _FieldStateRX.Value = Convert.ToInt32(FieldStateType.WARNING);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// set reserved state
        /// </summary>
        /// <param name="portNumber"></param>
        public void SetPreReserved(int portNumber)
        {
            // Reset runs first so that counters, severities and the stored error from any earlier
            // use are cleared before the reserved state is set.
            Reset();
            _PortNumber.Value = portNumber;
            _ChannelState.Value = Convert.ToInt32(ChannelStateType.RESERVED);
            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.IDLE);
            _ConnectionDetails.Value = "Reserved for future use";
        }

        /// <summary>
        /// Works like SetPreReserved but leaves the channel DISCONNECTED. The explicit state and
        /// sub-state writes repeat what Reset already set.
        /// </summary>
        public void SetPreClosed(int portNumber)
        {
            Reset();
            _PortNumber.Value = portNumber;
            _ChannelState.Value = Convert.ToInt32(ChannelStateType.DISCONNECTED);
            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.IDLE);
            _ConnectionDetails.Value = "Disconnected";
        }

        /// <summary>
        /// Starts a fresh attempt on the given port. A positive warningMsec arms the timeout, so
        /// the channel field turns WARNING if the channel is still CONNECTING after that long. Zero
        /// or less leaves the stopwatch as Reset left it, since Reset does not touch it.
        /// </summary>
        public void SetConnecting(int portNumber, int warningMsec)
        {
            Reset();
            _PortNumber.Value = portNumber;
            _ChannelState.Value = Convert.ToInt32(ChannelStateType.CONNECTING);
            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.IDLE);
            _ConnectionDetails.Value = "Attempting connection";

            if (warningMsec > 0)
            {
                _WarningMsec = warningMsec;
                _WarningStopwatch.Restart();
            }
        }

        /// <summary>
        /// Does not call Reset, so the port and counters from SetConnecting carry over. It disarms
        /// the timer and clears the channel and pending-action severities that a connect timeout or
        /// an earlier failure may have raised.
        /// </summary>
        public void SetConnected()
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelState.Value = Convert.ToInt32(ChannelStateType.CONNECTED);
            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.IDLE);
            _FieldStateChannel.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _ConnectionDetails.Value = "Connection Established - no known issues";
        }

        /// <summary>
        /// Only DISCONNECTED, CONNECTING_FAILED, CONNECTION_LOST and CONNECTION_ABORTED are
        /// accepted; any other state throws. The port and all counters are kept.
        /// </summary>
        public void SetDisconnected(ChannelStateType channelStateType, ErrorHandling.RuntimeError? errorInstance)
        {
            if ((channelStateType != ChannelStateType.DISCONNECTED) &&
                (channelStateType != ChannelStateType.CONNECTING_FAILED) &&
                (channelStateType != ChannelStateType.CONNECTION_LOST) &&
                (channelStateType != ChannelStateType.CONNECTION_ABORTED))
                throw new Exception("SetDisconnected - invalid disconnect state specified");

            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelState.Value = Convert.ToInt32(channelStateType);
            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.IDLE);

            // Reads back the state just written. Plain DISCONNECTED counts as a normal end, and
            // the other three states as errors.
            if (ChannelState == ChannelStateType.DISCONNECTED)
            {
                _FieldStateChannel.Value = Convert.ToInt32(FieldStateType.NORMAL);
            }
            else
            {
                _FieldStateChannel.Value = Convert.ToInt32(FieldStateType.ERROR);
            }
            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.NORMAL);

            // A null errorInstance also clears any earlier error, and DetailedInfo then falls back
            // to "Disconnected". A non-null one produces "Disconnected - " followed by its
            // CompactDescription.
            _ErrorInstance = errorInstance;
            if (_ErrorInstance is not null)
            {
                _ConnectionDetails.Value = "Disconnected - " + _ErrorInstance.CompactDescription;
            }
            else
            {
                _ConnectionDetails.Value = "Disconnected";
            }
        }

        /// <summary>
        /// Any running timeout is disarmed first and re-armed only for a positive warningMsec. The
        /// RX counts are zeroed so that DetailedInfo and the RX properties show no figures left
        /// from the previous receive. TotalTXEvents is not counted until SetTXCompleted.
        /// </summary>
        public void SetTXStarted(int txByteCount, int warningMsec)
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.TRANSMITTING);
            _TXByteCount.Value = txByteCount;

            _RXByteCountActual.Value = 0;
            _RXByteCountExpected.Value = 0;

            if (warningMsec > 0)
            {
                _WarningMsec = warningMsec;
                _WarningStopwatch.Restart();
            }
        }

        /// <summary>
        /// The transmit is counted only here. SetTXError does not add to TotalTXEvents, so that
        /// total holds finished transmits plus overlapped starts.
        /// </summary>
        public void SetTXCompleted()
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.TRANSMIT_COMPLETED);
            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStateTX.Value = Convert.ToInt32(FieldStateType.NORMAL);

            _TotalTXEvents.Value++;
        }

        /// <summary>
        /// An overlapped transmit is counted at its start instead of at completion. It changes
        /// neither the sub-state, the severities nor the timer.
        /// </summary>
        public void SetOverlappedTXStarted(int txByteCount)
        {
            _TotalTXEvents.Value++;
            _TXByteCount.Value = txByteCount;
        }

        /// <summary>
        /// Only clears the byte count; the event was already counted by SetOverlappedTXStarted.
        /// </summary>
        public void SetOverlappedTXCompleted()
        {
            _TXByteCount.Value = 0;
        }

        /// <summary>
        /// A receive of unknown length: both RX counts start at zero, so DetailedInfo shows no
        /// expected size. The timer is disarmed and re-armed only for a positive warningMsec.
        /// </summary>
        public void SetUnknownRXStarted(int warningMsec)
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.RECEIVING_BYTE_COUNT_UNKNOWN);
            _RXByteCountActual.Value = 0;
            _RXByteCountExpected.Value = 0;

            if (warningMsec > 0)
            {
                _WarningMsec = warningMsec;
                _WarningStopwatch.Restart();
            }
        }

        /// <summary>
        /// A positive warningMsec selects RECEIVING_BYTE_COUNT_KNOWN and arms the timeout. Zero or
        /// less selects RECEIVING_BYTE_COUNT_KNOWN_STANDBY, which the timeout check never warns.
        /// Example: (1024, 0) gives STANDBY with 1024 bytes expected and no timer.
        /// </summary>
        public void SetKnownRXStarted(int rxByteCountExpected, int warningMsec)
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelSubState.Value = Convert.ToInt32(warningMsec > 0 ? ChannelSubStateType.RECEIVING_BYTE_COUNT_KNOWN : ChannelSubStateType.RECEIVING_BYTE_COUNT_KNOWN_STANDBY);
            _RXByteCountActual.Value = 0;
            _RXByteCountExpected.Value = rxByteCountExpected;

            if (warningMsec > 0)
            {
                _WarningMsec = warningMsec;
                _WarningStopwatch.Restart();
            }
        }

        /// <summary>
        /// Adds to the running actual count. For a positive warningMsec it restarts the timer, so
        /// each chunk pushes the deadline out: with 500 ms, chunks arriving every 400 ms never
        /// warn. With zero or less, the timer and the sub-state are left as they are.
        /// </summary>
        public void SetRXBytesReceived(int rxBytesReceived, int warningMsec)
        {
            _RXByteCountActual.Value += rxBytesReceived;

            if (warningMsec > 0)
            {
                _WarningMsec = warningMsec;
                _WarningStopwatch.Restart();
            }
        }

        /// <summary>
        /// Clears the pending-action and RX warnings and counts the receive in TotalRXEvents.
        /// RXByteCountActual keeps its final value for display.
        /// </summary>
        public void SetRXCompleted()
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.RECEIVE_COMPLETED);
            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.NORMAL);
            _FieldStateRX.Value = Convert.ToInt32(FieldStateType.NORMAL);

            _TotalRXEvents.Value++;
        }

        /// <summary>
        /// Marks the pending-action and TX-error fields ERROR and counts the error. Unlike
        /// SetRXError, it does not add an event.
        /// </summary>
        public void SetTXError()
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.ERROR_TRANSMIT);
            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.ERROR);
            _FieldStateTXErrors.Value = Convert.ToInt32(FieldStateType.ERROR);

            _TotalTXErrors.Value++;
        }

        /// <summary>
        /// A receive error counts both as an RX error and as an RX event, so TotalRXEvents includes
        /// failed receives.
        /// </summary>
        public void SetRXError()
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.ERROR_RECEIVE);
            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.ERROR);
            _FieldStateRXErrors.Value = Convert.ToInt32(FieldStateType.ERROR);

            _TotalRXErrors.Value++;
            _TotalRXEvents.Value++;
        }

        /// <summary>
        /// A NACK counts in TotalNACKs and TotalRXEvents but not in TotalRXErrors. Example: one
        /// good receive, one RX error and one NACK give TotalRXEvents 3, TotalRXErrors 1 and
        /// TotalNACKs 1.
        /// </summary>
        public void SetNACK()
        {
            _WarningMsec = 0;
            _WarningStopwatch.Stop();
            _WarningStopwatch.Reset();

            _ChannelSubState.Value = Convert.ToInt32(ChannelSubStateType.ERROR_NACK);
            _FieldStatePendingAction.Value = Convert.ToInt32(FieldStateType.ERROR);
            _FieldStateRXNacks.Value = Convert.ToInt32(FieldStateType.ERROR);

            _TotalNACKs.Value++;
            _TotalRXEvents.Value++;
        }

        #endregion Methods

        #region Properties

        public string ConnectionDetails => _ConnectionDetails.Value;
        /// <summary>
        /// Not change-tracked. It holds the last error given to SetDisconnected and is cleared by
        /// Reset.
        /// </summary>
        public ErrorHandling.RuntimeError? ErrorInstance => _ErrorInstance;

        public string ChannelName => _ChannelName;

        public int PortNumber => _PortNumber.Value;

        public ChannelStateType ChannelState => (ChannelStateType)_ChannelState.Value;

        public ChannelSubStateType ChannelSubState => (ChannelSubStateType)_ChannelSubState.Value;

        public int TXByteCount => _TXByteCount.Value;

        public int RXByteCountActual => _RXByteCountActual.Value;

        public int RXByteCountExpected => _RXByteCountExpected.Value;

        public int TotalTXEvents => _TotalTXEvents.Value;

        public int TotalRXEvents => _TotalRXEvents.Value;

        public int TotalTXErrors => _TotalTXErrors.Value;

        public int TotalRXErrors => _TotalRXErrors.Value;

        public int TotalNACKs => _TotalNACKs.Value;

        public FieldStateType FieldStateChannel => (FieldStateType)_FieldStateChannel.Value;

        public FieldStateType FieldStatePendingAction => (FieldStateType)_FieldStatePendingAction.Value;

        public FieldStateType FieldStateTX => (FieldStateType)_FieldStateTX.Value;

        public FieldStateType FieldStateRX => (FieldStateType)_FieldStateRX.Value;

        public FieldStateType FieldStateTXErrors => (FieldStateType)_FieldStateTXErrors.Value;

        public FieldStateType FieldStateRXErrors => (FieldStateType)_FieldStateRXErrors.Value;

        public FieldStateType FieldStateRXNacks => (FieldStateType)_FieldStateRXNacks.Value;

        /// <summary>
        /// Built on each read. The connection states are checked first; for the three failure
        /// states, the stored error's CompactDescription is used when there is one. Any state not
        /// listed here, such as CONNECTED or RESERVED, falls through to the sub-state texts, so a
        /// reserved channel in IDLE gives an empty string.
        /// </summary>
        public string DetailedInfo
        {
            get
            {
                if (ChannelState == ChannelStateType.DISCONNECTED)
                {
                    return "Disconnected";
                }
                else if (ChannelState == ChannelStateType.CONNECTING)
                {
                    return "Establishing connection...";
                }
                else if (ChannelState == ChannelStateType.CONNECTING_FAILED)
                {
                    // Falls back to "Disconnected" when SetDisconnected received a null error.
                    return _ErrorInstance?.CompactDescription ?? "Disconnected";
                }
                else if (ChannelState == ChannelStateType.CONNECTION_LOST)
                {
                    return _ErrorInstance?.CompactDescription ?? "Disconnected";
                }
                else if (ChannelState == ChannelStateType.CONNECTION_ABORTED)
                {
                    return _ErrorInstance?.CompactDescription ?? "Disconnected";
                }

                //
                // CONNECTED
                //

                if (ChannelSubState == ChannelSubStateType.IDLE)
                {
                    return "";
                }
                else if (ChannelSubState == ChannelSubStateType.TRANSMITTING)
                {
                    // Example: SetTXStarted(256, 0) gives "TX(Sending) 256 bytes".
                    return "TX(Sending) " + _TXByteCount.Value.ToString() + " bytes";
                }
                else if (ChannelSubState == ChannelSubStateType.TRANSMIT_COMPLETED)
                {
                    return "TX(Completed) ";
                }
                else if (ChannelSubState == ChannelSubStateType.RECEIVING_BYTE_COUNT_UNKNOWN)
                {
                    return "RX(Receiving)";
                }
                else if (ChannelSubState == ChannelSubStateType.RECEIVING_BYTE_COUNT_KNOWN)
                {
                    return "RX(Receiving) " + _RXByteCountExpected.Value.ToString() + " bytes expected";
                }
                else if (ChannelSubState == ChannelSubStateType.RECEIVING_BYTE_COUNT_KNOWN_STANDBY)
                {
                    // Standby and active known-count receives show the same text; only their
                    // timeout handling differs.
                    return "RX(Receiving) " + _RXByteCountExpected.Value.ToString() + " bytes expected";
                }
                else if (ChannelSubState == ChannelSubStateType.RECEIVE_COMPLETED)
                {
                    return "RX(Complete)";
                }
                else if (ChannelSubState == ChannelSubStateType.ERROR_TRANSMIT)
                {
                    return "TX(Error)";
                }
                else if (ChannelSubState == ChannelSubStateType.ERROR_RECEIVE)
                {
                    return "RX(Error)";
                }
                else if (ChannelSubState == ChannelSubStateType.ERROR_NACK)
                {
                    return "RX(NACK)";
                }
                // Any sub-state not matched above gives an empty string.
                return "";
            }
        }

        #endregion Properties
    }
}
