using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Base of every value described by a dictionary object. It holds the pending value (what the
    /// client asks for) apart from the actual value (what the sensor confirmed); the subclasses
    /// keep both and copy one onto the other through OnSynchPendingToActual and
    /// OnSynchActualToPending. Requests to the sensor are raised as events that the request
    /// handler serves, and it reports back through the Complete* methods.
    /// </summary>
    public abstract class DataValue : INotifyPropertyChanged, IDisposable
    {
        #region Constants

        /// <summary>
        /// Defaults of the limits blocks that follow a value in the sensor's binary form.
        /// </summary>
        public const int DEFAULT_STEP_INT = 1;
        public const float DEFAULT_STEP_FLOAT = 1.0f;
        public const uint DEFAULT_PRECISION_FLOAT = 2;
        public const uint ATTRIBUTE_BIT_NONE = 0;

        /// <summary>
        /// Values below this node are addressed per tool instance, as "ID &lt;index&gt;".
        /// </summary>
        private const string TOOL_INSTANCE_PREFIX = "Sensor.Inspection.Tools.";

        #endregion

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Construction

        /// <summary>
        /// Standard Ctor.
        /// </summary>
        /// <param name="isLocked">True when the value is built locked (IsLocked); a lock does not stop reads or publishes from updating it.</param>
        /// <param name="dictionaryObject">The dictionary object that describes the value.</param>
        /// <param name="instanceIndex">Index of the tool instance the value belongs to.</param>
        /// <param name="instanceLifeTimeID">The ID of a life time of that instance.</param>
        /// <param name="transformSettings">Calibration used to show device values in physical units; kept by reference so updates to it apply.</param>
        protected DataValue(bool isLocked, DictionaryObject dictionaryObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
        {
            if (dictionaryObject == null)
            {
                throw new ArgumentNullException("dictionaryObject");
            }

            _IsLocked = isLocked;
            _DictionaryObject = dictionaryObject;
            _InstanceIndex = instanceIndex;
            _InstanceLifeTimeID = instanceLifeTimeID;
            _TransformSettings = transformSettings;
        }

        public virtual void Dispose()
        {
            PropertyChanged = null;
            ClientRequestWriteToServer = null;
            ClientRequestReadFromServer = null;
            ClientExecuteCommandOnServer = null;
            ClientRequestCompleted = null;
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by PushValueToServer, PullValueFromServer and ExecuteCommandOnServer.
        /// </summary>
        public event EventHandler<ClientRequestInitiateEventArgs> ClientRequestWriteToServer;
        public event EventHandler<ClientRequestInitiateEventArgs> ClientRequestReadFromServer;
        public event EventHandler<ClientRequestInitiateEventArgs> ClientExecuteCommandOnServer;

        /// <summary>
        /// Raised when a request ends, with the state it ended in.
        /// </summary>
        public event EventHandler<ClientRequestCompletedEventArgs> ClientRequestCompleted;

        protected void FirePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void FireClientRequest(EventHandler<ClientRequestInitiateEventArgs> handler, ClientRequestType requestType)
        {
            if (handler != null)
            {
                handler(this, new ClientRequestInitiateEventArgs(this, requestType));
            }
        }

        private void FireClientRequestCompleted(DataValueState state)
        {
            var handler = ClientRequestCompleted;
            if (handler != null)
            {
                handler(this, new ClientRequestCompletedEventArgs(this, state));
            }
        }

        #endregion

        #region Dictionary Description

        public DictionaryObject DictionaryObject { get { return _DictionaryObject; } }
        public ObjectType ObjectType { get { return _DictionaryObject.ObjectType; } }
        public string TextID { get { return _DictionaryObject.TextID; } }
        public int NumericID { get { return _DictionaryObject.NumericID; } }
        public PhysicalityType Physicality { get { return _DictionaryObject.Physicality; } }
        public bool IsHexFormat { get { return _DictionaryObject.IsHexFormat; } }

        public uint InstanceIndex { get { return _InstanceIndex; } }

        /// <summary>
        /// Tool values are sent with their instance index; sensor-wide values without.
        /// </summary>
        public bool IsInstanceValue { get { return TextID.StartsWith(TOOL_INSTANCE_PREFIX, StringComparison.Ordinal); } }

        public ushort InstanceLifeTimeID
        {
            get { return _InstanceLifeTimeID; }
            set
            {
                if (_InstanceLifeTimeID != value)
                {
                    _InstanceLifeTimeID = value;
                    FirePropertyChanged("InstanceLifeTimeID");
                }
            }
        }

        /// <summary>
        /// Decimal digits shown and sent for fractional values; set with the calibration.
        /// </summary>
        public int Precision { get { return _TransformSettings != null ? _TransformSettings.PrecisionDecimalDigits : (int)DEFAULT_PRECISION_FLOAT; } }

        protected TransformSettings CalibrationSettings { get { return _TransformSettings; } }

        /// <summary>
        /// True for values that hold a list of entries (reported per index).
        /// </summary>
        public bool IsList { get; protected set; }

        #endregion

        #region Flags (set from the instance entry of the capture that carries the value)

        public bool HasLimits { get; set; }
        public bool IsTransformed { get; set; }
        public bool IsRWCCorrectedValue { get; set; }

        /// <summary>
        /// Set by the values whose stream version carries real-world-coordinate members.
        /// </summary>
        public bool SupportsRWC { get; protected set; }

        public bool IsInputInactive
        {
            get { return _IsInputInactive; }
            set
            {
                if (_IsInputInactive != value)
                {
                    _IsInputInactive = value;
                    FirePropertyChanged("IsInputInactive");
                }
            }
        }

        public bool IsResultDisabled
        {
            get { return _IsResultDisabled; }
            set { SetDataFlag(ref _IsResultDisabled, value, "IsResultDisabled"); }
        }

        public bool IsResultOmitted
        {
            get { return _IsResultOmitted; }
            set { SetDataFlag(ref _IsResultOmitted, value, "IsResultOmitted"); }
        }

        /// <summary>
        /// True when the last capture did not carry this value.
        /// </summary>
        public bool IsMissing
        {
            get { return _IsMissing; }
            set { SetDataFlag(ref _IsMissing, value, "IsMissing"); }
        }

        /// <summary>
        /// The value holds data: it was not missing, disabled or omitted in the last capture.
        /// </summary>
        public bool IsDataValid { get { return !_IsMissing && !_IsResultDisabled && !_IsResultOmitted; } }

        /// <summary>
        /// A flag that takes the data away calls OnDataUnavailable once, when the data goes.
        /// </summary>
        private void SetDataFlag(ref bool flag, bool value, string propertyName)
        {
            if (flag == value)
            {
                return;
            }

            bool wasValid = IsDataValid;
            flag = value;
            FirePropertyChanged(propertyName);
            if (wasValid != IsDataValid)
            {
                FirePropertyChanged("IsDataValid");
                if (!IsDataValid)
                {
                    OnDataUnavailable();
                }
            }
        }

        #endregion

        #region Locking

        /// <summary>
        /// Built locked, or locked by TempLock; reads and publishes still bring the pending value in step.
        /// </summary>
        public bool IsLocked { get { return _IsLocked || _IsTempLocked; } }

        /// <summary>
        /// Locks the value until RemoveTempLock (used while auto exposure runs).
        /// </summary>
        public void TempLock()
        {
            if (!_IsTempLocked)
            {
                _IsTempLocked = true;
                FirePropertyChanged("IsLocked");
            }
        }

        public void RemoveTempLock()
        {
            if (_IsTempLocked)
            {
                _IsTempLocked = false;
                FirePropertyChanged("IsLocked");
            }
        }

        #endregion

        #region State and Requests

        public DataValueState DataValueState
        {
            get { return _DataValueState; }
            private set
            {
                if (_DataValueState != value)
                {
                    _DataValueState = value;
                    FirePropertyChanged("DataValueState");
                    FirePropertyChanged("IsRequestPending");
                }
            }
        }

        /// <summary>
        /// True from a push, pull or execute until its completion.
        /// </summary>
        public bool IsRequestPending
        {
            get
            {
                return _DataValueState == DataValueState.WRITE_PENDING ||
                       _DataValueState == DataValueState.READ_PENDING ||
                       _DataValueState == DataValueState.EXECUTE_PENDING;
            }
        }

        /// <summary>
        /// The text the sensor sent with the last failed request.
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Asks for the pending value to be written to the sensor.
        /// </summary>
        public void PushValueToServer()
        {
            DataValueState = DataValueState.WRITE_PENDING;
            FireClientRequest(ClientRequestWriteToServer, ClientRequestType.WRITE_VALUE_TO_SERVER);
        }

        /// <summary>
        /// Asks for the value to be read from the sensor.
        /// </summary>
        public void PullValueFromServer()
        {
            DataValueState = DataValueState.READ_PENDING;
            FireClientRequest(ClientRequestReadFromServer, ClientRequestType.READ_VALUE_FROM_SERVER);
        }

        /// <summary>
        /// Asks for the value (a method and its arguments) to be executed on the sensor; a
        /// background frame lock runs it as the background command of the same name.
        /// </summary>
        public void ExecuteCommandOnServer(FrameLockType frameLockType = FrameLockType.NONE)
        {
            ClientRequestType requestType = ClientRequestType.EXECUTE_SERVER_COMMAND;
            if (frameLockType == FrameLockType.BACKGROUND_PREVIEW)
            {
                requestType = ClientRequestType.EXECUTE_BACKGROUND_PREVIEW_COMMAND;
            }
            else if (frameLockType == FrameLockType.BACKGROUND_TEACH)
            {
                requestType = ClientRequestType.EXECUTE_BACKGROUND_TEACH_COMMAND;
            }

            DataValueState = DataValueState.EXECUTE_PENDING;
            FireClientRequest(ClientExecuteCommandOnServer, requestType);
        }

        /// <summary>
        /// Ends a write: a finished write makes the pending value the actual one; a rejected one
        /// (by the server, the client or a timeout) puts the actual value back into pending.
        /// </summary>
        public void CompleteClientWriteToServer(DataValueState dataValueState)
        {
            DataValueState = dataValueState;
            if (dataValueState == DataValueState.WRITE_FINISHED)
            {
                OnSynchActualToPending();
                SpecialWriteFinishedHandling();
            }
            else
            {
                OnSynchPendingToActual();
            }

            FireClientRequestCompleted(dataValueState);
        }

        /// <summary>
        /// Ends a read: the reply holds the value in its text form.
        /// </summary>
        public void CompleteClientReadFromServer(DataValueState dataValueState, BinaryReader streamReader, int streamLengthBytes)
        {
            if (dataValueState == DataValueState.READ_FINISHED)
            {
                if (!SetValueFromStream(streamReader, streamLengthBytes, false))
                {
                    dataValueState = DataValueState.READ_FAILED;
                }
                else
                {
                    OnSynchPendingToActual();
                }
            }

            DataValueState = dataValueState;
            FireClientRequestCompleted(dataValueState);
        }

        /// <summary>
        /// Ends an execute; a reply payload, if any, is the result in text form.
        /// </summary>
        public void CompleteClientExecuteOnServer(DataValueState dataValueState, BinaryReader streamReader, int streamLengthBytes)
        {
            if (dataValueState == DataValueState.EXECUTE_FINISHED && streamLengthBytes > 0)
            {
                if (!SetValueFromStream(streamReader, streamLengthBytes, false))
                {
                    dataValueState = DataValueState.EXECUTE_ERROR;
                }
            }

            DataValueState = dataValueState;
            FireClientRequestCompleted(dataValueState);
        }

        /// <summary>
        /// Ends a request the sensor refused or that failed; the pending value goes back to the
        /// actual one.
        /// </summary>
        public void CompleteFailedServerCommand(DataValueState dataValueState, BinaryReader streamReader, int streamLengthBytes)
        {
            LastError = streamLengthBytes > 0 && streamReader != null ? System.Text.Encoding.ASCII.GetString(streamReader.ReadBytes(streamLengthBytes)) : string.Empty;
            Log.ErrorFormat("{0}: {1} {2}", TextID, dataValueState, LastError);

            DataValueState = dataValueState;
            OnSynchPendingToActual();
            FireClientRequestCompleted(dataValueState);
        }

        /// <summary>
        /// The sensor published the value (binary form, from a capture or change set).
        /// </summary>
        public void CompleteServerPublish(BinaryReader streamReader, int streamLengthBytes)
        {
            // A request in flight keeps its state; otherwise the value counts as read before its
            // change notices go out.
            bool isRequestPending = IsRequestPending;
            if (!isRequestPending)
            {
                DataValueState = DataValueState.READ_FINISHED;
            }

            if (!SetValueFromStream(streamReader, streamLengthBytes, true))
            {
                if (!isRequestPending)
                {
                    DataValueState = DataValueState.READ_FAILED;
                }
                return;
            }

            if (!isRequestPending)
            {
                OnSynchPendingToActual();
            }
        }

        #endregion

        #region Stream

        /// <summary>
        /// Reads the binary form into the actual value only.
        /// </summary>
        public bool ReadFromStream(BinaryReader streamReader, int streamLengthBytes)
        {
            return SetValueFromStream(streamReader, streamLengthBytes, true);
        }

        /// <summary>
        /// Sets the value from a stream as if the sensor had sent it: actual and pending both take it.
        /// </summary>
        public bool InjectValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (!SetValueFromStream(streamReader, streamLengthBytes, isBinary))
            {
                return false;
            }

            OnSynchPendingToActual();
            return true;
        }

        private bool SetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            try
            {
                return OnSetValueFromStream(streamReader, streamLengthBytes, isBinary);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("{0}: cannot read value: {1}", TextID, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the actual value from the binary (device) or text (command reply) form.
        /// </summary>
        protected abstract bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary);

        /// <summary>
        /// Writes the pending value in the text form the sensor's write command takes.
        /// </summary>
        public abstract bool OnGetValueToStream(BinaryWriter streamWriter);

        /// <summary>
        /// Pending := actual.
        /// </summary>
        protected abstract void OnSynchPendingToActual();

        /// <summary>
        /// Actual := pending.
        /// </summary>
        protected abstract void OnSynchActualToPending();

        #endregion

        #region Hooks

        /// <summary>
        /// Called when the value loses its data (missing, disabled or omitted).
        /// </summary>
        protected virtual void OnDataUnavailable()
        {
        }

        /// <summary>
        /// Called after a write finished.
        /// </summary>
        protected virtual void SpecialWriteFinishedHandling()
        {
        }

        /// <summary>
        /// Called when the calibration changed, so limits in physical units are computed again.
        /// </summary>
        public virtual void OnUpdateLimits()
        {
        }

        /// <summary>
        /// Called when the calibration changed the units and digits the value is shown with.
        /// </summary>
        public virtual void OnUpdateUnitsTextKey()
        {
            FirePropertyChanged("Precision");
        }

        public virtual void ForceNotificationActualValue()
        {
        }

        public virtual void ForceNotificationEmptyValue()
        {
        }

        /// <summary>
        /// Lets result values build annotations from the related values of their tool.
        /// </summary>
        public virtual void CrossReferenceAnnotations(IEnumerable<DataValue> relatedValues, bool parentPassFailFlag, string parentName)
        {
        }

        /// <summary>
        /// Text of one member of one entry of a list or aggregate; null when there is none.
        /// </summary>
        public virtual string ToString(int index, int member)
        {
            return null;
        }

        public virtual string FriendlyString { get { return ToString(); } }

        #endregion

        #region Member Variables

        /// <summary>
        /// The calibration the value is shown in; shared, so its updates apply.
        /// </summary>
        protected TransformSettings _TransformSettings;

        private readonly DictionaryObject _DictionaryObject;
        private readonly uint _InstanceIndex;
        private ushort _InstanceLifeTimeID;
        private readonly bool _IsLocked;
        private bool _IsTempLocked;
        private bool _IsInputInactive;
        private bool _IsResultDisabled;
        private bool _IsResultOmitted;
        private bool _IsMissing;
        private DataValueState _DataValueState = DataValueState.VALUE_UNITIALIZED;

        #endregion
    }
}
