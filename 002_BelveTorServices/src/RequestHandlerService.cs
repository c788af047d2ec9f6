using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using log4net;
using BelveTor.Common.Threading;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
   /// <summary>
   /// Service provides programming interface for communicating 
   /// with client over network.
   /// </summary>
   /// <remarks>
   /// Abstracts requests, one at a time, between client and server.
   /// </remarks>

   public class RequestHandlerService : IService, INotifyPropertyChanged
   {
      
      /// <summary>
      /// Logger is named after the declaring type, so log4net filtering and output can key on the
      /// full type name of this service.
      /// </summary>
      private static readonly ILog Log = log4net.LogManager.GetLogger ( MethodInfo.GetCurrentMethod ().DeclaringType );

      /// <summary>
      /// Scope channels are shared from the Scope holder. Every scope sentinel and state flag in
      /// this service reports through this one set.
      /// </summary>
      private readonly ServiceChannels _ScopeChannels = Scope.RequestHandlerService;
   
      /// <summary>
      /// Maximum byte stream length to transfer
      /// </summary>
      public static readonly int MAX_BYTE_STREAM_LENGTH = 1000000;

      /// <summary>
      /// Client requests waiting to be completed by the server
      /// </summary>

      private Queue<ClientRequestInitiateEventArgs> _PendingRequestEvents = new Queue<ClientRequestInitiateEventArgs> ();

      /// <summary>
      /// Starts true, so writes reach the sensor unless a caller turns them off through
      /// AllowWritesToServer.
      /// </summary>
      private bool _AllowWritesToServer = true;
   
      /// <summary>
      /// Byte Command port
      /// </summary>

      private readonly CommandChannel _CommandPort;

      /// <summary>
      /// Service will freeze latest server frames, when sending write commands
      /// </summary>

      private IFrameLocker _iFrameLocker;
   
      /// <summary>
      /// Buffer of bytes to send
      /// </summary>

      private readonly byte[] _TXBytes = new byte[MAX_BYTE_STREAM_LENGTH];

      /// <summary>
      /// Buffer of bytes to receive
      /// </summary>

      private readonly byte[] _RXBytes = new byte[MAX_BYTE_STREAM_LENGTH];

      /// <summary>
      /// Write data to this stream for transmission
      /// </summary>

      private readonly MemoryStream _TXStream;
   
      /// <summary>
      /// Read data from this stream for reception
      /// </summary>

      private readonly MemoryStream _RXStream;

      /// <summary>
      /// Writer for transmitting
      /// </summary>

      private readonly BinaryWriter _TXWriter;

      /// <summary>
      /// Reader for receiving
      /// </summary>

      private readonly BinaryReader _RXReader;

      /// <summary>
      /// Sequence number incremented after every request
      /// </summary>

      private uint _SequenceNumber;

      /// <summary>
      /// Simple semaphore used to prevent reentrant access to Pending Request Events queue.
      /// Specifically, guards access to: _PendingRequestEvents
      /// </summary>
      private readonly SemaphoreSlim _MainSemaphore = new SemaphoreSlim ( 1, 1 );


      /// <summary>
      /// Infinite timeout when debugger attached; 30 second timeout otherwise
      /// </summary>
      private int TimeoutMilliseconds => !Debugger.IsAttached ? TIMEOUT_MILLISECONDS : -1;

      /// <summary>
      /// Timeout for this Service
      /// </summary>
      private const int TIMEOUT_MILLISECONDS = 30000;


      /// <summary>
      /// Raised only for "SequenceNumber", from inside the send methods, so handlers run while the
      /// request semaphore is held.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Service State
      /// </summary>
      private ServiceStateType _ServiceState;

      /// <summary>
      /// Raised from the ServiceState setter only when the state actually changes.
      /// </summary>
      public event EventHandler<ServiceEventArgs> ServiceEvent;

      /// <summary>
      /// Construct the service with its command channel
      /// </summary>
      /// <param name="commandPort">Channel to send command requests</param>
      public RequestHandlerService ( CommandChannel commandPort )
      {
         // The command channel is required. Every send and the start check depend on it, so a null
         // is rejected here rather than on first use.
         if ( commandPort == null )
            throw new ArgumentNullException ( "commandPort" );

         this._CommandPort = commandPort;

         // Both streams wrap fixed buffers of MAX_BYTE_STREAM_LENGTH bytes and cannot grow. A
         // payload that passes 1000000 bytes makes the writer throw instead of reallocating.
         this._TXStream = new MemoryStream ( this._TXBytes, 0, MAX_BYTE_STREAM_LENGTH );

         this._RXStream = new MemoryStream ( this._RXBytes, 0, MAX_BYTE_STREAM_LENGTH );

         // The send methods reset the writer's position to zero before each request, so the buffer
         // is reused. Only bytes up to the current position belong to the request being built.
         this._TXWriter = new BinaryWriter ( this._TXStream );

         this._RXReader = new BinaryReader ( this._RXStream );
      }

      /// <summary>
      /// Runs the action synchronously in every path. Without an application or dispatcher, or when
      /// already on the UI thread, it runs inline. Otherwise Dispatcher.Invoke blocks the caller
      /// until the UI thread has run it.
      /// </summary>
      public static void CompleteTransactionOnUIThread ( Action action )
      {
         var app = Application.Current;
         if ( app == null )
         {
            action.Invoke ();
            return;
         }

         var dispatcher = app.Dispatcher;
         if ( dispatcher == null )
         {
            action.Invoke ();
            return;
         }

         // Calling Invoke from the UI thread itself would only queue behind current work, so the
         // action is run directly instead.
         if ( dispatcher.CheckAccess () )
         {
            action.Invoke ();
            return;
         }

         //
         // Input priority ensures that it will execute before rendering, and has some boost for input latency without
         // "Checking the dispatch priority" to ensure that it doesn't preempt too many rendering updates.
         //

         dispatcher.Invoke ( action, DispatcherPriority.Input );
      }



      /// <summary>
      /// Event fired when a property in this object changes
      /// </summary>
      /// <param name="propertyName">Name of the property</param>
      private void FirePropertyChanged ( string propertyName )
      {
         // The handler is copied to a local first, so a subscriber removed on another thread
         // cannot turn the invoke into a null call.
         var changed = PropertyChanged;
         if ( changed == null )
            return;

         using ( new ScopeSentinel ( _ScopeChannels.FirePropertyChanged ) )
         {
            changed ( this, new PropertyChangedEventArgs ( propertyName ) );
         }
      }

      /// <summary>
      /// Event fired to indicate change in available state of this service
      /// </summary>
      /// <param name="serviceState">Setvice state indicating the availabilty of this service</param>
      private void FireServiceEvent ( ServiceStateType serviceState )
      {
         // The handler is copied to a local, the same as in FirePropertyChanged.
         var changed = ServiceEvent;
         if ( changed == null )
            return;

         using ( new ScopeSentinel ( _ScopeChannels.FireServiceStateEvent ) )
         {
            changed ( this, new ServiceEventArgs ( serviceState ) );
         }
      }


      /// <summary>
      /// Handle request to complete the client request by
      /// 1. Freezing the variable report when executing commands
      /// 2. Getting the variable value and adding it to the payload if writing
      /// 3. Adding "writebg <header> " string first
      /// 4. Calling command protocol
      /// </summary>

      [SuppressMessage ( "Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.IO.BinaryWriter.Write(System.Char[])" )]
      private void SendServerWriteCommandBytesLocked ( ClientRequestInitiateEventArgs requestEvent )
      {
         // Point to beginning of stream
         this._TXWriter.BaseStream.Position = 0;

         // Send Command
         var message = "writebg ";

         // Stays 0 when no frame locker is set, so the header then carries "F:0".
         var writeFreezeFrame = new uint ();

         if ( this._iFrameLocker != null )
            this._iFrameLocker.FreezeLockedFrame ( FrameLockType.BACKGROUND_PREVIEW, ref writeFreezeFrame );

         // The header is "F:<frame> S:<sequence> ", for example "F:1234 S:57 ". Here it is written
         // as raw chars rather than being passed to BeginCommandRequest as a string.
         message += "F:" + writeFreezeFrame + " ";

         // The counter would wrap past UInt32.MaxValue. The request is refused instead, so
         // sequence numbers never repeat within one run.
         if ( this._SequenceNumber >= UInt32.MaxValue )
            throw new Exception ( "Maximum sequence numbers exhausted (GUI restart will be needed)" );

         // Incremented before use, so the first request sent carries S:1.
         this._SequenceNumber++;

         this.FirePropertyChanged ( "SequenceNumber" );

         message += "S:" + this._SequenceNumber + " ";

         // BinaryWriter.Write(char[]) writes the chars in the writer's encoding with no length
         // prefix, so text and value bytes follow each other directly in the buffer.
         this._TXWriter.Write ( message.ToArray () );

         message = string.Format ( "{0} ", requestEvent.DataValue.TextID );

         this._TXWriter.Write ( message.ToArray () );

         // Instance values add "<index> " after the ID, for example "<3> ".
         if ( requestEvent.DataValue.IsInstanceValue )
         {
            this._TXWriter.Write ( string.Format ( "<{0}> ", requestEvent.DataValue.InstanceIndex ).ToArray () );
         }

         // Write Value Bytes
         requestEvent.DataValue.OnGetValueToStream ( this._TXWriter );

         // Close command with CRLF
         message = "\r\n";
         // The command ends with CRLF here. Only this command-object path terminates the buffer
         // itself.
         this._TXWriter.Write ( message.ToArray () );

         // Send the message through the port
         this._CommandPort.BeginByteCommandRequest ( this._TXBytes, (int) this._TXWriter.BaseStream.Position );
      }

      /// <summary>
      /// Handle request by
      /// 1. Freezing the variable report if frame locking is required
      /// 2. Getting the variable value and adding it to the payload if writing
      /// 3. Adding "writebg <header> " string first
      /// 4. Calling command protocol
      /// </summary>

      private void SendServerWriteCommandLocked ( ClientRequestInitiateEventArgs requestEvent )
      {
         // Command objects are sent as raw bytes through BeginByteCommandRequest. Every other
         // write is turned into a text message.
         if ( requestEvent.DataValue.ObjectType == ObjectType.METHOD )
         {
            this.SendServerWriteCommandBytesLocked ( requestEvent );

            return;
         }

         // Point to beginning of stream
         this._TXWriter.BaseStream.Position = 0;

         // Write Value 
         requestEvent.DataValue.OnGetValueToStream ( this._TXWriter );

         // The value is serialized first, only to measure it. Its bytes are then copied as chars
         // after the header, so the TX buffer holds only the payload and not the header.
         var payloadByteSize = Convert.ToUInt32 ( this._TXWriter.BaseStream.Position );

         // Format Command
         var message = String.Empty;

         // Frame lock, sequence check and increment behave the same as in
         // SendServerWriteCommandBytesLocked. The "writebg" verb is passed separately, so the
         // message starts at "F:".
         var writeFreezeFrame = new uint ();

         if ( this._iFrameLocker != null )
            this._iFrameLocker.FreezeLockedFrame ( FrameLockType.BACKGROUND_PREVIEW, ref writeFreezeFrame );

         message += "F:" + writeFreezeFrame + " ";

         if ( this._SequenceNumber >= UInt32.MaxValue )
            throw new Exception ( "Maximum sequence numbers exhausted (GUI restart will be needed)" );

         this._SequenceNumber++;

         this.FirePropertyChanged ( "SequenceNumber" );

         message += "S:" + this._SequenceNumber + " ";

         var id = requestEvent.DataValue.TextID;

         foreach ( var c in id )
         {
            message += c;
         }

         message += " ";

         if ( requestEvent.DataValue.IsInstanceValue )
         {
            message += string.Format ( @"<{0}> ", requestEvent.DataValue.InstanceIndex );
         }

         // Each byte becomes one char with the same numeric value (0–255), so binary values pass
         // into the string unchanged.
         for ( var i = 0; i < payloadByteSize; i++ )
         {
            message += Convert.ToChar ( this._TXBytes[i] );
         }

         // Send the message through the port
         this._CommandPort.BeginCommandRequest ( "writebg", message );
      }

      /// <summary>
      /// Handle request by adding "read" string first
      /// 2. Calling command protocol
      /// </summary>

      private void SendServerReadCommandLocked ( ClientRequestInitiateEventArgs requestEvent )
      {
         // Format Command
         var message = String.Empty;

         // Reads send only "<ID> " or "<ID> <index> ". They carry no frame lock and no sequence
         // number, and leave the counter unchanged.
         var id = requestEvent.DataValue.TextID;

         foreach ( var c in id )
         {
            message += c;
         }

         message += " ";

         if ( requestEvent.DataValue.IsInstanceValue )
         {
            message += string.Format ( @"<{0}> ", requestEvent.DataValue.InstanceIndex );
         }

         // Send the message through the port
         this._CommandPort.BeginCommandRequest ( "read", message );
      }

      /// <summary>
      /// Handle request to complete the client request by
      /// 1. Freezing the variable report
      /// 2. Getting the variable value and adding it to the payload if writing
      /// 3. Adding "execute <header> " string first
      /// 4. Calling command protocol
      /// </summary>
      private void SendServerExecuteCommandLocked ( ClientRequestInitiateEventArgs requestEvent, FrameLockType frameLockType )
      {
         // Point to beginning of stream
         this._TXWriter.BaseStream.Position = 0;

         // Write Value 
         requestEvent.DataValue.OnGetValueToStream ( this._TXWriter );

         // Payload length is the stream position after writing the value. A zero here means the
         // value has no arguments.
         var payloadByteSize = Convert.ToUInt32 ( this._TXWriter.BaseStream.Position );

         // Format Command
         var message = String.Empty;

         // Execute outside of a frame when unable to lock a frame, to avoid the server reporting it is busy.
         if ( frameLockType != FrameLockType.NONE )
         {
            var writeFreezeFrame = new uint ();

            if ( this._iFrameLocker != null )
               this._iFrameLocker.FreezeLockedFrame ( frameLockType, ref writeFreezeFrame );

            // A frame of 0 means nothing was locked. The request then drops to the plain "execute"
            // verb with no frame prefix, which also covers a missing frame locker.
            if ( writeFreezeFrame > 0 )
            {
               // Unlike writes, the frame is given as a bare number with no "F:" prefix, and no
               // sequence number is added.
               message += writeFreezeFrame;
               message += " ";
            }
            else
               frameLockType = FrameLockType.NONE;
         }

         var id = requestEvent.DataValue.TextID;

         foreach ( var c in id )
         {
            message += c;
         }

         // There is no space between the ID and the instance marker's own leading space. Without
         // an instance, the payload chars follow the ID directly.
         if ( requestEvent.DataValue.IsInstanceValue )
         {
            message += $" <{requestEvent.DataValue.InstanceIndex}> ";
         }

         if ( payloadByteSize > 0 )
         {
            for ( var i = 0; i < payloadByteSize; i++ )
            {
               message += Convert.ToChar ( this._TXBytes[i] );
            }
         }

         // Send the message through the port
         this._CommandPort.BeginCommandRequest ( frameLockType != FrameLockType.NONE ? "executebg" : "execute", message );
      }

      /// <summary>
      /// Event handler for variable write to server requests
      /// </summary>

      [SuppressMessage ( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Not going to fix" )]
      private void OnClientRequestEvent ( object sender, ClientRequestInitiateEventArgs requestEvent )
      {
         // Syncronize client requests only to prevent reentrant client requests
         // Server responses will ignore mutex
         using ( _MainSemaphore.WaitForHandleOrThrow ( this.TimeoutMilliseconds, "OnClientRequestEvent" ) )
         {
            // Null is checked inside the semaphore, so a rejected request leaves the queue
            // untouched.
            if ( requestEvent.DataValue == null )
               throw new ArgumentNullException ( "eventArgs.DataValue" );

            switch ( requestEvent.RequestType )
            {
               // When writes are turned off, the request is dropped silently: nothing is queued
               // and no completion fires for it.
               case ClientRequestType.WRITE_VALUE_TO_SERVER:
                  // Not intended to be production feature, but a debugging aid.
                  if ( !this.AllowWritesToServer )
                     return;

                  break;

               case ClientRequestType.READ_VALUE_FROM_SERVER:
               case ClientRequestType.EXECUTE_BACKGROUND_PREVIEW_COMMAND:
               case ClientRequestType.EXECUTE_SERVER_COMMAND:
               case ClientRequestType.EXECUTE_BACKGROUND_TEACH_COMMAND:
                  break;

               // Unknown request types throw here, before queuing. BeginRequestLocked therefore
               // never sees one from this path.
               default:
                  throw new Exception ( "Invalid event type: " + requestEvent.RequestType );
            }

            // Make sure that the request protocol is initialized
            if ( this.ServiceState != ServiceStateType.SERVICE_RUNNING ) return;

            // The request stays at the head of the queue until its response arrives.
            // OnCommandProtocolEvent peeks at it to complete it and only then dequeues it.
            this._PendingRequestEvents.Enqueue ( requestEvent );

            // Only start this request if it is the only one queued
            if ( this._PendingRequestEvents.Count == 1 )
               this.BeginRequestLocked ();
         }
      }

      /// <summary>
      /// Send first request in queue
      /// </summary>
      /// <remarks>
      /// This method is public for some unit tests
      /// </remarks>
      public void BeginRequestLocked ()
      {
         // Callers must hold _MainSemaphore. The name's "Locked" suffix marks this, and the queue
         // is not otherwise guarded.
         if ( this._PendingRequestEvents.Count < 1 )
            return;

         // Peek, not Dequeue. The head is the request in flight, and the response handler pairs
         // itself with it.
         var beginEvent = this._PendingRequestEvents.Peek ();

         switch ( beginEvent.RequestType )
         {
            case ClientRequestType.READ_VALUE_FROM_SERVER:
               this.SendServerReadCommandLocked ( beginEvent );
               break;

            case ClientRequestType.WRITE_VALUE_TO_SERVER:
               this.SendServerWriteCommandLocked ( beginEvent );
               break;

            case ClientRequestType.EXECUTE_BACKGROUND_PREVIEW_COMMAND:
               this.SendServerExecuteCommandLocked ( beginEvent, FrameLockType.BACKGROUND_PREVIEW );
               break;

            case ClientRequestType.EXECUTE_BACKGROUND_TEACH_COMMAND:
               this.SendServerExecuteCommandLocked ( beginEvent, FrameLockType.BACKGROUND_TEACH );
               break;

            case ClientRequestType.EXECUTE_SERVER_COMMAND:
               this.SendServerExecuteCommandLocked ( beginEvent, FrameLockType.NONE );
               break;

            // This may occur if unsupported variable type is selected
            default:
               // The request is dropped, but the next one is not started here. Any remaining queue
               // waits until another request or response calls this method again.
               this._PendingRequestEvents.Dequeue ();
               break;
         }
      }

      /// <summary>
      /// Handle communication with server
      /// </summary>
      /// <param name="sender">Byte steam protocol initiated event</param>
      /// <param name="e">Command State Event with Byte command response</param>

      [SuppressMessage ( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Not going to fix" ), SuppressMessage ( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not going to fix" )]
      private void OnCommandProtocolEvent ( object sender, CommandChannelEventArgs e )
      {
         // The completed request is captured under the semaphore. The lock is then released before
         // the UI-thread call, so the completion can queue new requests without deadlocking.
         ClientRequestInitiateEventArgs completedEvent;

         // Syncronize client requests only to prevent reentrant client requests
         // Server responses will ignore mutex
         using ( _MainSemaphore.WaitForHandleOrThrow ( this.TimeoutMilliseconds, "OnCommandProtocolEvent" ) )
         {
            // Responses that arrive during or after shutdown are ignored. StopService has already
            // cleared the queue.
            if ( this.ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN || this.ServiceState == ServiceStateType.SERVICE_ABORTED || this.ServiceState == ServiceStateType.SERVICE_STOPPED ) return;

            if ( this._PendingRequestEvents.Count < 1 )
               return;

            completedEvent = this._PendingRequestEvents.Peek ();
         }

         // We cannot lock the semaphore when processing the completion call.
         // Because it will invoke a DataValidator Task, which will then try to write back to the
         // sensor, but only after grabbing a lock on the semaphore.
         RequestHandlerService.CompleteTransactionOnUIThread (
            () =>
            {
               // Store informtion from response
               if ( e.EventType == CommandChannelEventType.COMMAND_RESPONSE_RECEIVED )
               {
                  if ( completedEvent.RequestType == ClientRequestType.WRITE_VALUE_TO_SERVER )
                  {
                     completedEvent.DataValue.CompleteClientWriteToServer ( DataValueState.WRITE_FINISHED );
                  }
                  else if ( completedEvent.RequestType == ClientRequestType.READ_VALUE_FROM_SERVER )
                  {
                     completedEvent.DataValue.CompleteClientReadFromServer ( DataValueState.READ_FINISHED, e.ResponsePayloadReader, e.ResponsePayloadLength );
                  }
                  else if ( completedEvent.RequestType == ClientRequestType.EXECUTE_BACKGROUND_PREVIEW_COMMAND ||
                            completedEvent.RequestType == ClientRequestType.EXECUTE_BACKGROUND_TEACH_COMMAND ||
                            completedEvent.RequestType == ClientRequestType.EXECUTE_SERVER_COMMAND )
                  {
                     // Command
                     completedEvent.DataValue.CompleteClientExecuteOnServer ( DataValueState.EXECUTE_FINISHED, e.ResponsePayloadReader, e.ResponsePayloadLength );
                  }
               }
               else if ( e.EventType == CommandChannelEventType.COMMAND_RESPONSE_FAILURE )
               {
                  // A terminated command still counts as the head's completion. The value is
                  // marked unknown, and the queue moves on below.
                  completedEvent.DataValue.CompleteFailedServerCommand ( DataValueState.COMMAND_FAILED, e.ResponsePayloadReader, e.ResponsePayloadLength );
               }
            } );

         // Proceed with next request in queue
         using ( _MainSemaphore.WaitForHandleOrThrow ( this.TimeoutMilliseconds, "OnCommandProtocolEvent" ) )
         {
            // State is checked again, because the service may have stopped while the completion
            // ran without the lock.
            if ( this.ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN || this.ServiceState == ServiceStateType.SERVICE_ABORTED || this.ServiceState == ServiceStateType.SERVICE_STOPPED ) return;

            if ( this._PendingRequestEvents.Count < 1 ) return;

            // The queue is still nonempty, so the head must be the request just completed. New
            // requests are only added at the tail.
            this._PendingRequestEvents.Dequeue ();
            this.BeginRequestLocked ();
         }
      }

      /// <summary>
      /// Perform any functionality required for this Service to be able to operate (ie Start any working threads).
      /// </summary>
      public void StartThreads () { }

      /// <summary>
      /// Perform any functionality required for this Service to stop operating (ie Stop any working threads).
      /// </summary>
      public void StopThreads () { }

      /// <summary>
      /// Tells this Service to Start its normal operations.
      /// </summary>
      public void StartService ()
      {
         using ( _MainSemaphore.WaitForHandleOrThrow ( this.TimeoutMilliseconds, "StartService" ) )
         using ( new ScopeSentinel ( _ScopeChannels.Start ) )
         {
            // Starting is a no-op unless the service is stopped or aborted. This keeps the
            // ProtocolEvent handler from being subscribed twice.
            if ( this.ServiceState != ServiceStateType.SERVICE_ABORTED && this.ServiceState != ServiceStateType.SERVICE_STOPPED ) return;

            if ( !this._CommandPort.IsConnected )
               throw new Exception ( "Attempt to start service when command port not open" );

            // Subscribed before the state becomes running, so no response can arrive without a
            // handler while requests are accepted.
            this._CommandPort.ProtocolEvent += this.OnCommandProtocolEvent;
            this.ServiceState = ServiceStateType.SERVICE_RUNNING;
            _ScopeChannels.Running.State = true;
         }
      }

      /// <summary>
      /// Tells this Service to Stop its normal operations.
      /// </summary>
      public void StopService ( bool isAborted = false )
      {
         using ( _MainSemaphore.WaitForHandleOrThrow ( this.TimeoutMilliseconds, "StopService" ) )
         using ( new ScopeSentinel ( _ScopeChannels.Stop ) )
         {
            if ( this.ServiceState != ServiceStateType.SERVICE_STARTING && this.ServiceState != ServiceStateType.SERVICE_RUNNING )
            {
               // It is ok to close if we weren't running.
               _ScopeChannels.SetStopWhenNotRunning ();
               return;
            }

            // SHUTTING_DOWN is set first. Response handlers that wait on the semaphore then see it
            // and return, instead of completing requests that no longer exist.
            this.ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;
            this._CommandPort.ProtocolEvent -= this.OnCommandProtocolEvent;
            // Requests still queued are dropped with no completion callback. Their values keep
            // whatever pending state they had.
            this._PendingRequestEvents.Clear ();
            this.ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
            if ( isAborted )
            {
               _ScopeChannels.Aborted.PulseHigh ();
            }
            _ScopeChannels.Running.State = false;
         }
      }

      /// <summary>
      /// Associate a data value with service implementation
      /// </summary>
      /// <param name="dataValue">Variable value to contact server</param>
      [SuppressMessage ( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Not going to fix" )]
      public void AttachDataValue ( DataValue dataValue )
      {
         if ( dataValue == null )
            throw new ArgumentNullException ( nameof ( dataValue ) );

         Log.DebugFormat ( "AttachDataValue: {0}", dataValue.TextID );

         // One handler serves all three events. The request type in the event args decides how
         // each one is sent.
         dataValue.ClientRequestWriteToServer += this.OnClientRequestEvent;
         dataValue.ClientRequestReadFromServer += this.OnClientRequestEvent;
         dataValue.ClientExecuteCommandOnServer += this.OnClientRequestEvent;
      }

      /// <summary>
      /// Dissociate a data value from service implementation
      /// </summary>
      /// <param name="dataValue">Variable value to contact server</param>
      [SuppressMessage ( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Not going to fix" )]
      public void DetachDataValue ( DataValue dataValue )
      {
         if ( dataValue == null )
            throw new ArgumentNullException ( nameof ( dataValue ) );

         Log.DebugFormat ( "DetachDataValue: {0}", dataValue.TextID );

         dataValue.ClientRequestWriteToServer -= this.OnClientRequestEvent;
         dataValue.ClientRequestReadFromServer -= this.OnClientRequestEvent;
         dataValue.ClientExecuteCommandOnServer -= this.OnClientRequestEvent;

         // Detaching also disposes the value, so it must not be attached again afterwards.
         dataValue.Dispose ();
      }

      /// <summary>
      /// For writing hold off writes to server
      ///
      /// Not intended to be production feature, but a debugging aid.
      /// </summary>

      public bool AllowWritesToServer
      {
         set
         {
            // Only a flag is set. Writes already queued are still sent.
            if ( this._AllowWritesToServer != value )
               this._AllowWritesToServer = value;
         }

         get => this._AllowWritesToServer;
      }

      /// <summary>
      /// Get current sequencr number
      /// </summary>
      public uint SequenceNumber => this._SequenceNumber;

      /// <summary>
      /// Get/Set the Service State for this Service (will fire Service State Event)
      /// </summary>
      public ServiceStateType ServiceState
      {
         get => this._ServiceState;
         // The state is set only inside this class. Every change raises ServiceEvent, and setting
         // the same state again raises nothing.
         private set
         {
            if ( this._ServiceState == value ) return;

            this._ServiceState = value;
            this.FireServiceEvent ( this._ServiceState );
         }
      }

      /// <summary>
      /// Set the frame locker so they can be used during execute commands
      /// </summary>

      public IFrameLocker FrameLocker
      {
         // Write-only. The locker can be null, and then every send goes out with frame 0.
         set => this._iFrameLocker = value;
      }
   }
}
