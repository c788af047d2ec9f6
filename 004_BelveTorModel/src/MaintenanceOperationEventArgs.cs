using System;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
    /// <summary>
    /// Event arguments used for MaintenanceOperationEvents
    /// </summary>
    public class MaintenanceOperationEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly, so an instance describes exactly one event for its whole life; a new event
        /// needs new arguments.
        /// </summary>
        private readonly MaintenanceOperationEventType _EventType; // Contains the event type, all instances of this class will have an event type
        private uint _ExportProgressCount = 0; // Contains a uint that shows the progress for this event.  Used on Export Events (Start/Stop)
        private uint _ExportHeaderType = StandardExportHeader.PAYLOAD_TYPE_INVALID;	// Use with the above _ExportProgressCount (otherwise invalid)

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="exportHeaderType">Export header type.</param>
        /// <param name="progressCount">The progress count.</param>
        public MaintenanceOperationEventArgs(MaintenanceOperationEventType eventType, uint exportHeaderType = 0, uint progressCount = 0)
        {
            // Saving arguments
            this._EventType = eventType;

            // The default of 0 replaces the field initializer, so ExportHeaderType is only
            // PAYLOAD_TYPE_INVALID when a caller passes that value explicitly.
            this._ExportHeaderType = exportHeaderType;

            // Only export events carry a meaningful count; other event types leave it at 0 and
            // listeners should read it together with ExportHeaderType.
            this._ExportProgressCount = progressCount;
        }

        #region Public Accessors

        /// <summary>
        /// Gets the type of the event.
        /// </summary>
        ///  <value>
        /// The type of the event.
        /// </value>		
        public MaintenanceOperationEventType EventType
        {
            get
            {
                return this._EventType;
            }
        }

        /// <summary>
        /// Export Operation events use this value.  The type of export in progress.
        /// </summary>
        /// <value>
        /// The type of the export header.
        /// </value>
        public uint ExportHeaderType
        {
            get
            {
                return this._ExportHeaderType;
            }
        }

        /// <summary>
        ///   Export Packet Impl events use this value.  The total number of exported bytes.
        /// </summary>
        /// <value>
        /// The export progress count.
        /// </value>
        public uint ExportProgressCount
        {
            get
            {
                return this._ExportProgressCount;
            }
        }

        #endregion
    }
}
