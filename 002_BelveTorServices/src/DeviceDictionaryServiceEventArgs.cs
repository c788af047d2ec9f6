/*
 * Immutable event payload pairing a DeviceDictionaryEventType with an optional DeviceDictionary.
 * Both values are fixed at construction and exposed read-only.
 */
using System;
using BelveTor.Model.Dictionary;
using System.Diagnostics.Contracts;

namespace BelveTor.Services
{
    #region DeviceDictionaryServiceEventArgs
    public class DeviceDictionaryServiceEventArgs : EventArgs
    {
        private readonly DeviceDictionaryEventType _EventType;
        private readonly DeviceDictionary _DeviceDictionary;

        /// <summary>
        /// The dictionary defaults to null, so handlers must check DeviceDictionary before using it
        /// for event types that carry none.
        /// </summary>
        public DeviceDictionaryServiceEventArgs(DeviceDictionaryEventType eventType, DeviceDictionary deviceDictionary = null)
        {
            _EventType = eventType;
            _DeviceDictionary = deviceDictionary;
        }

        public DeviceDictionaryEventType EventType { get { return _EventType; } }
        public DeviceDictionary DeviceDictionary { get { return _DeviceDictionary; } }
    }
    #endregion

}
