/*
 * Carries the data for client request events. The initiate arguments pair a non-null DataValue
 * with a ClientRequestType, and the completed arguments pair a non-null DataValue with its
 * resulting DataValueState, both fixed once constructed.
 */
using System;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
    public class ClientRequestInitiateEventArgs : EventArgs
    {
        private readonly DataValue _DataValue;
        private readonly ClientRequestType _RequestType;
        
        public ClientRequestInitiateEventArgs(DataValue dataValue, ClientRequestType requestType)
        {
            // A null value is rejected here, so the DataValue property is never null for any
            // handler.
            if (dataValue == null)
            {
                throw new ArgumentNullException("dataValue");
            }
            _DataValue = dataValue;
            _RequestType = requestType;
        }

        public DataValue DataValue
        {
            get { return _DataValue; }
        }

        public ClientRequestType RequestType
        {
            get { return _RequestType; }
        }
    }

    public class ClientRequestCompletedEventArgs
    {
        private readonly DataValue _DataValue;
        private readonly DataValueState _DataValueState;

        public ClientRequestCompletedEventArgs(DataValue dataValue, DataValueState dataValueState)
        {
            // The same null guard as the initiate arguments; the state may be any DataValueState,
            // including its default.
            if (dataValue == null)
            {
                throw new ArgumentNullException("dataValue");
            }
            _DataValue = dataValue;
            _DataValueState = dataValueState;
        }
        public DataValue DataValue
        {
            get { return _DataValue; }
        }

        public DataValueState DataValueState
        {
            get { return _DataValueState; }
        }
    }
}
