/*
 * Provides one shared log, CommsLog, which timestamps text entries and raises EntryCreated for
 * each one, carrying the entry in a nested EventArgs subclass. The log keeps no list of entries,
 * so subscribers receive each LogEntry and must hold on to it themselves. A LogEntry raises
 * PropertyChanged whenever its time or text is assigned, notifying INotifyPropertyChanged
 * listeners.
 */
using System;
using System.ComponentModel;


namespace BelveTor.Model
{
    public class RuntimeLog
    {
        #region Static Services
        public static RuntimeLog CommsLog = new RuntimeLog();
        #endregion


        #region Events
        public event EventHandler<EventArgs> EntryCreated;
        #endregion

        #region Constructors
        /// <summary>
        /// Being private, this constructor makes CommsLog the only instance outside code can reach.
        /// </summary>
        private RuntimeLog()
        {    
        }
        #endregion

        #region "Event" methods
        private void FireEvent_EntryCreated(LogEntry logEntry)
        {
            // Copying the handler to a local first means a subscriber detaching between the null
            // check and the call cannot cause a null invocation.
            EventHandler<EventArgs> h = EntryCreated;

            if (h != null)
                h(this, new EventArgs(logEntry));
        }
        #endregion

        #region Methods (Public)
        public LogEntry AddEntry(string info)
        {
            // The local DateTime.Now is used, and subscribers run synchronously before the entry
            // is returned.
            LogEntry logEntry = new LogEntry(DateTime.Now, info);
            FireEvent_EntryCreated(logEntry);

            return logEntry;
        }
        #endregion

        #region Nested Types
        public class LogEntry : INotifyPropertyChanged
        {
            #region Events
            public event PropertyChangedEventHandler PropertyChanged;
            private void FirePropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler h = PropertyChanged;

                if (h != null)
                    h(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion

            #region Attributes 
            /// <summary>
            /// This initializer is always overwritten, since the only constructor assigns both
            /// fields.
            /// </summary>
            private DateTime _EventTime = DateTime.Now;
            private string _Info = "";
            #endregion

            #region Constructors
            public LogEntry(DateTime eventTime, string info)
            {
                _EventTime = eventTime;
                _Info = info;
            }
            #endregion

            #region Attributes (Calculated - Read-Write)
            public DateTime EventTime
            {
                get { return _EventTime; }
                set
                {
                    _EventTime = value;
                    // The event fires on every assignment, even when the new value equals the old
                    // one.
                    FirePropertyChanged("EventTime");
                }
            }


            public string Info
            {
                get { return _Info; }
                set
                {
                    _Info = value;
                    FirePropertyChanged("Info");
                }
            }
            #endregion
        }
        #endregion

        #region Nested EventArgs Type
        /// <summary>
        /// Declaring a nested type named EventArgs hides System.EventArgs inside RuntimeLog, so
        /// EntryCreated's EventHandler&lt;EventArgs&gt; refers to this subclass.
        /// </summary>
        public class EventArgs : System.EventArgs
        {
            private readonly LogEntry _LogEntry;
            
            public EventArgs(LogEntry logEntry)
            {
                _LogEntry = logEntry;
            }

            public LogEntry LogEntry
            {
                get { return _LogEntry; }
            }
        }
        #endregion
    }
}
