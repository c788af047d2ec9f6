using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;

using BelveTor.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{

    /// <summary>
    /// Model class for InspectionEventListValue.
    /// </summary>
    public class InspectionEventListValue : DataValue
    {

        /// <summary>
        /// Logger for this instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
       
        #region Class Variables ... Declaration

        /// <summary>
        /// We need the enumeration set to convert the EventID to some form of a string
        /// </summary>
        private readonly InspectionEventListObject _InspectionEventListObject = null;

        /// <summary>
        /// The associated enums for the event list value. used to convert event ID values to strings.
        /// </summary>
        private EnumerationSet _AssociatedEnums;

        /// <summary>
        /// Storage
        /// </summary>
        private readonly ObservableCollection<VCITypeInspectionEvent> _ActualValue = new ObservableCollection<VCITypeInspectionEvent>();

        #endregion Class Variables ... Declaration

        #region Constructors ... Declaration
        
        /// <summary>
        /// Constructor used for creating a dataflash value.
        /// </summary>
        /// <param name="isLocked">Determines if the data value is protected by some hardware switch.</param>
        /// <param name="listObject">The dictionary object.</param>
        /// <param name="instanceIndex">The index value.</param>
        /// <param name="instanceLifeTimeID">Tracks lokcing of parameters between the model and the application.</param>
        /// <param name="transformSettings">Tells the model how to convert the drive values into standard units.</param>
        public InspectionEventListValue(bool isLocked, InspectionEventListObject listObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, listObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            // A null listObject throws here only after the base constructor has run. The
            // enumeration set may be null, and ToString allows for that.
            this._AssociatedEnums = listObject.Enumerations;
        }
        #endregion Constructors ... Declaration

        #region Interfaces ... Declaration

        /// <summary>
        /// The actual list of events held in the drive.
        /// </summary>
        public ObservableCollection<VCITypeInspectionEvent> ActualValue
        {
            get
            {
                // return the actual value here
                return this._ActualValue;
            }        
        }

        #endregion  Interfaces ... Declaration

        #region Overrides ... Declaration

        /// <summary>
        /// When a response is detected, the value needs to be picked out of the stream as an ASCII string or a binary value.
        /// </summary>
        /// <param name="streamReader">Stream that is the response</param>
        /// <param name="streamLengthBytes">Number of bytes available</param>
        /// <param name="isBinary">determine if string or binary data</param>
        /// <returns>true if the value has been fetched and stored, false if there was some problem</returns>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if(isBinary)
            {
                // we can get back many events at once, so when fewer come back than we currently have,
                // we need to clear the cache

                UInt32 eventCount = streamReader.ReadUInt32();

                // each event holds a timestamp, a type, an instance id and a source id
                const int eventSizeBytes = sizeof(UInt64) + 3 * sizeof(Int32);
                // Each event is 8 + 3 * 4 = 20 bytes. With 44 bytes available, at most (44 - 4) /
                // 20 = 2 events are accepted.
                if ((long)eventCount * eventSizeBytes > (long)streamLengthBytes - sizeof(UInt32))
                {
                    Log.ErrorFormat("InspectionEventList count {0} exceeds the available data", eventCount);
                    return false;
                }

                // The collection is cleared only when it shrinks. When the count is the same or
                // larger, the existing items are updated in place and their own change events
                // fire.
                if (eventCount < this._ActualValue.Count)
                {
                    this._ActualValue.Clear();
                }

                // existing entries are updated in place and new ones are added to the observable collection

                // decode each of the events that we received into real data
                for (uint i = 0; i < eventCount; i++)
                {
                    UInt64 eventTimeStamp = streamReader.ReadUInt64();
                    Int32 eventType = streamReader.ReadInt32();
                    Int32 instanceID = streamReader.ReadInt32();
                    Int32 sourceID = streamReader.ReadInt32();


                    // Items at indices that already exist are reused, so UI rows bound to them are
                    // not recreated.
                    if(i < this.ActualValue.Count)
                        this._ActualValue[(int)i].SetParams(eventTimeStamp, eventType, instanceID, sourceID);
                    else
                        this._ActualValue.Add(new VCITypeInspectionEvent(eventTimeStamp, eventType, instanceID, sourceID));
                }

                this.FirePropertyChanged("ActualValue");

                Log.DebugFormat("Binary InspectionEventList Count: {0}", this._ActualValue.Count);
                return true;
            }
            else // we don't support any ascii access to the event list
            {
                Log.Error("No ASCII channel support for InspectionEventListValue");
                return false;
            }
        }


        /// <summary>
        /// The inspection event list is not sent to the drive.
        /// </summary>
        /// <param name="streamWriter">the writer to send the value to</param>
        /// <returns>returns true if there is something available to send, false if not</returns>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            // we will not be setting values into the inspection event list
            Log.Error("No ASCII channel support for InspectionEventListValue");
            return false;
        }

        /// <summary>
        /// Synchronizes the value to send to the drive with what the drive currently has
        /// </summary>        
        protected override void OnSynchPendingToActual()
        {
        }

        /// <summary>
        /// After a write to the drive this updates what we have in memory to the same as what we have in the drive.
        /// In this case we don't really need to do much since the variable needs to update after every read if the 
        /// inspection is active.
        /// </summary>
        protected override void OnSynchActualToPending()
        {
        }        

        /// <summary>
        /// Return a formatted inspection event list as needed (useful for debugging purposes).
        /// </summary>
        /// <returns>A string containing the observable collection for this value</returns>
        public override string ToString()
        {
            int count = this._ActualValue.Count;

            // Prints at most the first 10 events.
            int lengthToPrint = (count < 10) ? count : 10;

            StringBuilder returnValue = new StringBuilder();

            for (int i = 0; i < lengthToPrint; i++)
            {
                String eventTypeAsString;

                if (this._AssociatedEnums == null)
                {
                    eventTypeAsString = String.Format("{0}", this._ActualValue[i].EventType);
                }
                else
                {
                    eventTypeAsString = this._AssociatedEnums.GetValue(this._ActualValue[i].EventType);
                }

                returnValue.AppendFormat("TimeStamp:{0} - Type:{1}: ID:{2}: Source ID:{3}\n", this._ActualValue[i].EventTimeStamp, eventTypeAsString, this._ActualValue[i].InstanceID, this._ActualValue[i].SourceID);
            }

            if (count > lengthToPrint)
            {
                returnValue.AppendFormat("...and {0} more values", count - lengthToPrint);
            }

            return returnValue.ToString();
        }

        #endregion Overrides ... Declaration

        #region Inspection Classes

        public class VCITypeInspectionEvent : INotifyPropertyChanged
        {
            private ulong _eventTimeStamp;
            private int _eventType;
            private int _instanceID;
            private int _sourceID;

            public ulong EventTimeStamp
            {
                get
                {
                    return _eventTimeStamp;
                }
                private set
                {
                    if (_eventTimeStamp != value)
                    {
                        _eventTimeStamp = value;
                        NotifyPropertyChanged("EventTimeStamp");
                    }
                }
            }

            public int EventType
            {
                get
                {
                    return _eventType;
                }
                private set
                {
                    if (_eventType != value)
                    {
                        _eventType = value;
                        NotifyPropertyChanged("EventType");
                    }
                }
            }

            public int InstanceID
            {
                get
                {
                    return _instanceID;
                }
                private set
                {
                    if (_instanceID != value)
                    {
                        _instanceID = value;
                        NotifyPropertyChanged("InstanceID");
                    }
                }
            }

            public int SourceID
            {
                get
                {
                    return _sourceID;
                }
                private set
                {
                    if (_sourceID != value)
                    {
                        _sourceID = value;
                        NotifyPropertyChanged("SourceID");
                    }
                }
            }

            public VCITypeInspectionEvent(UInt64 eventTimeStamp, int eventType, int instanceID, int sourceID)
            {
                this.SetParams(eventTimeStamp, eventType, instanceID, sourceID);
            }

            public void SetParams(UInt64 eventTimeStamp, int eventType, int instanceID, int sourceID)
            {
                // The setters raise events only for fields that changed, so reusing an item with
                // identical data raises nothing.
                this.EventTimeStamp = eventTimeStamp;
                this.EventType = eventType;
                this.InstanceID = instanceID;
                this.SourceID = sourceID;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void NotifyPropertyChanged(string property)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }

        #endregion
    }
}
