/*
 * Supplies a layout dictionary to subscribers once a command channel answers a read request,
 * parsing it from an XML file embedded in this assembly. StartService requires the service to be
 * stopped or aborted and the given channel to be connected. It then subscribes to the channel's
 * protocol events, moves to running and sends a read of "Sensor.Info.ObjectModel". While running,
 * each protocol event raises DictionaryEvent: a command response leads to parsing the embedded
 * resource and reporting either available or parse failed, and any other event type reports
 * unavailable. StopService unsubscribes and records stopped or aborted, and every state change is
 * announced through ServiceEvent.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;

using log4net;

using BelveTor.Model;
using BelveTor.Model.Layouts;

namespace BelveTor.Services
{
    #region class ServiceEventArgs

    /// <summary>
    /// Carries the new state to ServiceEvent handlers; the field is readonly, so a handler sees the
    /// state exactly as it was when the event was raised.
    /// </summary>
    public class ServiceEventArgs
    {
        public readonly ServiceStateType State;

        public ServiceEventArgs(ServiceStateType state)
        {
            this.State = state;
        }
    }
    #endregion

    #region LayoutDictionaryService

    public class LayoutDictionaryService : IService
    {
        #region static Log System
        /// <summary>
        /// One logger for the whole class, named after it; it is only written to when the command
        /// channel reports something other than a response.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);
        #endregion

        #region Events
        public event EventHandler<ServiceEventArgs> ServiceEvent;
        void FireServiceEvent (ServiceStateType serviceState)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot leave a null delegate to
            // invoke.
            var serviceStateEvent = this.ServiceEvent;
            if (serviceStateEvent != null)
            {
                serviceStateEvent (this, new ServiceEventArgs (serviceState));
            }
        }

        /// <summary>
        /// Raised when a layout dictionary becomes available, fails to parse or is unavailable
        /// </summary>
        public event EventHandler<LayoutDictionaryServiceEventArgs> DictionaryEvent;
        /// <summary>
        /// The dictionary argument defaults to null; of the calls shown, only LAYOUT_AVAILABLE
        /// passes an instance.
        /// </summary>
        void FireDictionaryEvent (LayoutDictionaryServiceEventType eventType, LayoutDictionary layoutDictionary = null)
        {
            var dictionaryEvent = this.DictionaryEvent;
            if (dictionaryEvent != null)
            {
                dictionaryEvent (this, new LayoutDictionaryServiceEventArgs (eventType, layoutDictionary));
            }
        }
        #endregion

        #region Members

        #region Command Channel
        /// <summary>
        /// Set once in the constructor and never opened or closed here; the service only subscribes
        /// to its events and sends one request on it.
        /// </summary>
        private readonly CommandChannel _CommandPort;
        #endregion

        #region ServiceState
        private ServiceStateType _ServiceState;
        #endregion

        #endregion

        #region LayoutDictionary - Events hooked here and thrown here

        #region OnCommandProtocolEvent
        /// <summary>
        /// Attached in StartService and detached in StopService; the running check drops events
        /// that still arrive after the state has left running.
        /// </summary>
        void OnCommandProtocolEvent (Object sender, CommandChannelEventArgs e)
        {
            // Check that we are still running
            if (this.ServiceState != ServiceStateType.SERVICE_RUNNING)
            {
                return;
            }

            // Determine how to thrown our own available event
            if (e.EventType == CommandChannelEventType.COMMAND_RESPONSE_RECEIVED)
            {
                // accept the message
                LayoutDictionary layoutDictionary = null;

                // The dictionary is parsed from the embedded LayoutManager.xml, not from the
                // response's content, so every successful response yields a parse of the same
                // text.
                layoutDictionary = CreateLayoutDictionary();

                // check for problems
                if (layoutDictionary == null)
                {
                    // A null from LayoutDictionary.Create is reported as a parse failure, with no
                    // dictionary attached.
                    FireDictionaryEvent (LayoutDictionaryServiceEventType.LAYOUT_PARSE_FAILED, null);
                }
                else
                {
                    FireDictionaryEvent (LayoutDictionaryServiceEventType.LAYOUT_AVAILABLE, layoutDictionary);
                }
            }
            else
            {
                // something bad happened, if we are still running, raise the not-available event
                Log.Error ("OnCommandPortStateEvent:Port Failed To Return Data, Closed, Etc.");
                // Reached for every event type other than COMMAND_RESPONSE_RECEIVED, each reported
                // the same way.
                FireDictionaryEvent (LayoutDictionaryServiceEventType.LAYOUT_UNAVAILABLE, null);
            }
        }
        #endregion

        #region Support For Creating A Layout Dictionary - From Resources

        #region GetResourceTextFile
        /// <summary>
        /// Builds the manifest resource name from the fixed prefix plus the file name, for example
        /// "LayoutManager.xml" becomes "BelveTor.Services.LayoutManager.xml", then reads the whole
        /// stream as text; both using blocks dispose reader and stream.
        /// </summary>
        string GetResourceTextFile(String filename) 
        {
            string result = string.Empty;

            using(Stream stream = this.GetType().Assembly.GetManifestResourceStream ("BelveTor.Services." + filename) )
            using (StreamReader sr = new StreamReader(stream)) 
            {
                result = sr.ReadToEnd();
            }

            return result;
        }
        #endregion

        #region CreateLayoutDictionary
        LayoutDictionary CreateLayoutDictionary ()
        {
            // Read the Xml from the resources and parse the LayoutDictionary
            return LayoutDictionary.Create (GetResourceTextFile ("LayoutManager.xml"));
        }
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Rejecting a null channel here lets every later member use _CommandPort without a null
        /// check.
        /// </summary>
        public LayoutDictionaryService (CommandChannel commandPort)
	    {
            if (commandPort == null)
            {
                throw new ArgumentNullException("commandPort");
            }

            _CommandPort = commandPort;
	    }

        #region StartThreads

        /// <summary>
        /// Nothing to start, since this service runs no thread of its own; its handler runs on
        /// whatever thread raises the channel's protocol events.
        /// </summary>
        public void StartThreads()
        {
        }
        #endregion

        #region StopThreads

        public void StopThreads()
        {
        }
        #endregion

        #region StartService

        /// <summary>
        /// Order matters here: the handler is attached and the state set to running before the read
        /// is sent, because OnCommandProtocolEvent ignores events unless running, and an early
        /// response would otherwise be dropped.
        /// </summary>
        public void StartService()
        {
            // Starting is only allowed from stopped or aborted; any other state throws before
            // subscribing, so the handler cannot be attached twice.
            if (this.ServiceState != ServiceStateType.SERVICE_ABORTED && this.ServiceState != ServiceStateType.SERVICE_STOPPED)
            {
                throw new Exception ("LiveInspectionCaptureService - StartService called when not stopped");
            }

            // validate we already have a command port
            if (!_CommandPort.IsConnected)
            {
                // A disconnected channel throws before any subscription or state change, leaving
                // the service as it was.
                throw new Exception ("Attempt to start service when command port not open");
            }

            // Method for hooking in MessageReceivedEvents and RequestCompletedEvents from CommandPort
            _CommandPort.ProtocolEvent += this.OnCommandProtocolEvent;

            // Update the service state, this service is ONLY running as long as it is connected to the command port
            ServiceState = ServiceStateType.SERVICE_RUNNING;

            // send get layout command
            _CommandPort.BeginCommandRequest ("read", "Sensor.Info.ObjectModel");
        }
        #endregion

        #region StopService
        public void StopService (bool isAborted = false)
        {
            // Stopping from any state other than starting or running silently does nothing, so a
            // repeated stop or a stop before start is harmless.
            if (this.ServiceState != ServiceStateType.SERVICE_STARTING && this.ServiceState != ServiceStateType.SERVICE_RUNNING)
            {
                return;
            }

            // We are no longer interested in the command port events
            _CommandPort.ProtocolEvent -= this.OnCommandProtocolEvent;

            // Update the service state
            this.ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
        }
        #endregion

        #region ServiceState
        public ServiceStateType ServiceState
        {
            get
            {
                return _ServiceState;
            }
            private set
            {
                // ServiceEvent fires only on a real change, so assigning the current state again
                // raises nothing.
                if (_ServiceState != value)
                {
                    _ServiceState = value;
                    FireServiceEvent (_ServiceState);
                }
            }
        }
        #endregion
    }
    #endregion

    #region class LayoutDictionaryServiceEventArgs
    /// <summary>
    /// Immutable payload of DictionaryEvent; both values are fixed at construction.
    /// </summary>
    public class LayoutDictionaryServiceEventArgs : EventArgs
    {
        private readonly LayoutDictionaryServiceEventType _EventType;
        private readonly LayoutDictionary _LayoutDictionary;


        public LayoutDictionaryServiceEventArgs(LayoutDictionaryServiceEventType eventType, LayoutDictionary layoutDictionary = null)
        {
            _EventType = eventType;
            // Stays null unless the event type is LAYOUT_AVAILABLE, matching how
            // FireDictionaryEvent is called.
            _LayoutDictionary = layoutDictionary;
        }

        /// <summary>
        /// Type of event
        /// </summary>
        public LayoutDictionaryServiceEventType EventType
        {
            get
            {
                return _EventType;
            }
        }

        /// <summary>
        /// If event type is Available, then the available dictionary instance
        /// </summary>
        public LayoutDictionary LayoutDictionary
        {
            get
            {
                return _LayoutDictionary;
            }
        }
    }
    #endregion
}
