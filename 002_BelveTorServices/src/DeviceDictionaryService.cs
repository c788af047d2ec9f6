using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.UserProfiles;

namespace BelveTor.Services
{
   /// <summary>
   /// Service provides reading device dictionary
   /// </summary>
   public class DeviceDictionaryService : IService
   {
      /// <summary>
      /// Logger is named after the declaring type, like RequestHandlerService.
      /// </summary>
      private static readonly ILog Log = LogManager.GetLogger ( MethodInfo.GetCurrentMethod ().DeclaringType );

      /// <summary>
      /// Service State
      /// </summary>
      private ServiceStateType _ServiceState;

      /// <summary>
      /// Fires when the service availability changes
      /// </summary>
      public event EventHandler<ServiceEventArgs> ServiceEvent;

      /// <summary>
      /// Fires when the dictionary availabilty changes
      /// </summary>

      public event EventHandler<DeviceDictionaryServiceEventArgs> DictionaryEvent;

      /// <summary>
      /// State of the receive operation
      /// </summary>
      private enum ReceiveState
      {
         /// <summary>
         /// Connect-time reads go in this order: release type, protocol version, then the user
         /// profile if supported, max FOV width, max FOV height, and last the object model. Each
         /// response starts the next read.
         /// </summary>
         RECEIVING_PROTOCOL_VERSION ,

         RECEIVING_RELEASE_TYPE ,

         RECEIVING_MAXFOVWIDTH ,

         RECEIVING_MAXFOVHEIGHT ,

         RECEIVING_DEVICE_DICTIONARY ,

         RECEIVING_USER_PROFILE_PAYLOAD
      }

      /// <summary>
      /// The receive state
      /// </summary>
      private ReceiveState _ReceiveState;

      /// <summary>
      /// Protocol version of the sensor
      /// </summary>
      private int _SensorProtocolVersion;

      /// <summary>
      /// Maximum Height of field of view
      /// </summary>
      private int _MaxFOVHeight = 0;

      /// <summary>
      /// Maximum Width of field of view
      /// </summary>
      private int _MaxFOVWidth = 0;

      /// <summary>
      /// Minimum protocol version required to parse dictionary
      /// </summary>
      private readonly int _ProtocolVersionMinimum;

      /// <summary>
      /// Maximum protocol version allowed to parse dictionary
      /// </summary>
      private readonly int _ProtocolVersionMaximum;

      /// <summary>
      /// Release Type expected from the sensor
      /// </summary>
      private readonly string _ReleaseType;

      /// <summary>
      /// The command channel
      /// </summary>
      private readonly CommandChannel _CommandPort;

      /// <summary>
      /// The dictionary parser
      /// </summary>
      private DeviceDictionaryParser _DictionaryParser;

      /// <summary>
      /// Restriction parameters of the user
      /// </summary>
      private UserProfile _UserRestriction;

      /// <summary>
      /// Restriction parameters of the user
      /// </summary>
      public UserProfile UserRestriction
      {
         // The profile object is created once in the constructor and filled in place when its
         // payload arrives. It is never null, but holds defaults until that read completes.
         get
         {
            return _UserRestriction;
         }
      }

      /// <summary>
      /// Fires service event
      /// </summary>
      /// <param name="serviceState">Service level event</param>
      private void FireServiceEvent ( ServiceStateType serviceState )
      {
         var changed = ServiceEvent;
         if ( changed != null )
         {
            changed ( this, new ServiceEventArgs ( serviceState ) );
         }
      }

      /// <summary>
      /// Fires dictionary event
      /// </summary>
      private void FireDictionaryEvent ( DeviceDictionaryEventType eventType, DeviceDictionary deviceDictionary = null )
      {
         var changed = DictionaryEvent;
         if ( changed != null )
         {
            changed ( this, new DeviceDictionaryServiceEventArgs ( eventType, deviceDictionary ) );
         }
      }

      /// <summary>
      /// Handle command port activity
      /// </summary>
      /// <param name="sender">Port fires event</param>
      /// <param name="e">Response from dictionary</param>
      [SuppressMessage ( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Not going to fix" )]
      [SuppressMessage ( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Not going to fix" ), SuppressMessage ( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not going to fix" )]
      private void OnCommandProtocolEvent ( object sender, CommandChannelEventArgs e )
      {
         // Events after stop are ignored. The handler is also unsubscribed, but an event already
         // being raised can still arrive here.
         if ( this.ServiceState != ServiceStateType.SERVICE_RUNNING ) return;

         // Store information from response
         if ( e.EventType == CommandChannelEventType.COMMAND_RESPONSE_RECEIVED )
         {
            if ( this._ReceiveState == ReceiveState.RECEIVING_RELEASE_TYPE )
            {
               var serverReleaseString = String.Empty;

               // The payload is read as one char per byte, then surrounding double quotes are
               // trimmed. For example "\"RELEASE\"" becomes RELEASE.
               for ( var i = 0; i < e.ResponsePayloadLength; ++i )
               {
                  serverReleaseString += Convert.ToChar ( e.ResponsePayloadReader.ReadByte () ).ToString ();
               }

               var trimChars = new[] { '\"' };

               serverReleaseString = serverReleaseString.TrimStart ( trimChars );
               serverReleaseString = serverReleaseString.TrimEnd ( trimChars );

               // Accepted when the sensor reports RELEASE, when the expected type is ENG (any
               // sensor), or when the two match regardless of case. Otherwise loading stops and no
               // further request is sent.
               if ( serverReleaseString.ToUpper () != "RELEASE" && _ReleaseType.ToUpper () != "ENG" && serverReleaseString.ToUpper () != _ReleaseType.ToUpper () )
               {
                  FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_RELEASE_TYPE_MISMATCH );
                  return;
               }

               // Start receiving protocol version
               _ReceiveState = ReceiveState.RECEIVING_PROTOCOL_VERSION;
               _CommandPort.BeginCommandRequest ( "read", "Sensor.Info.ProtocolVersion" );
            }
            else if ( this._ReceiveState == ReceiveState.RECEIVING_PROTOCOL_VERSION )
            {
               var versionString = String.Empty;

               for ( var i = 0; i < e.ResponsePayloadLength; ++i )
               {
                  versionString += Convert.ToChar ( e.ResponsePayloadReader.ReadByte () ).ToString ();
               }

               // Convert.ToInt32 throws on text that is not a number, and that exception is not
               // caught here. An empty payload gives 0, which fails the minimum check.
               this._SensorProtocolVersion = Convert.ToInt32 ( versionString );

               // A version outside [minimum, maximum] ends the sequence with an event. The service
               // stays running but sends no more reads.
               if ( this._SensorProtocolVersion < this._ProtocolVersionMinimum )
               {
                  FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_PROTOCOL_LOW );
                  return;
               }

               if ( this._SensorProtocolVersion > this._ProtocolVersionMaximum )
               {
                  FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_PROTOCOL_HIGH );
                  return;
               }

               // Request user profile or maximum field of view width
               if ( ApplicationService.Instance.VESensorSessionService.FeatureFlags.SupportsFeatureUserProfiles )
               {
                  this._ReceiveState = ReceiveState.RECEIVING_USER_PROFILE_PAYLOAD;
                  this._CommandPort.BeginCommandRequest ( "read", "Sensor.Admin.UserProfiles.UserProfileInfo" );
               }
               else
               {
                  this._ReceiveState = ReceiveState.RECEIVING_MAXFOVWIDTH;
                  this._CommandPort.BeginCommandRequest ( "read", "Sensor.Components.Imager.FOV.MaxWidth" );
               }
            }
            else if ( this._ReceiveState == ReceiveState.RECEIVING_USER_PROFILE_PAYLOAD )
            {
               // The whole payload goes to the profile parser, which reads from the shared
               // response reader.
               this._UserRestriction.FromStream ( e.ResponsePayloadReader, e.ResponsePayloadLength );
               this._ReceiveState = ReceiveState.RECEIVING_MAXFOVWIDTH;
               this._CommandPort.BeginCommandRequest ( "read", "Sensor.Components.Imager.FOV.MaxWidth" );
            }
            else if ( this._ReceiveState == ReceiveState.RECEIVING_MAXFOVWIDTH )
            {
               var widthString = string.Empty;

               for ( var i = 0; i < e.ResponsePayloadLength; ++i )
               {
                  widthString += Convert.ToChar ( e.ResponsePayloadReader.ReadByte () ).ToString ();
               }

               // Width is parsed the same way as the protocol version text.
               this._MaxFOVWidth = Convert.ToInt32 ( widthString );

               // Reject implausible field of view width
               if ( this._MaxFOVWidth <= 50 )
               {
                  FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_PROTOCOL_LOW );
                  return;
               }

               if ( this._MaxFOVWidth > 100000 )
               {
                  FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_PROTOCOL_HIGH );
                  return;
               }

               // Request maximum field of view height
               this._ReceiveState = ReceiveState.RECEIVING_MAXFOVHEIGHT;
               this._CommandPort.BeginCommandRequest ( "read", "Sensor.Components.Imager.FOV.MaxHeight" );
            }
            else if ( this._ReceiveState == ReceiveState.RECEIVING_MAXFOVHEIGHT )
            {
               var heightString = string.Empty;

               for ( var i = 0; i < e.ResponsePayloadLength; ++i )
               {
                  heightString += Convert.ToChar ( e.ResponsePayloadReader.ReadByte () ).ToString ();
               }

               this._MaxFOVHeight = Convert.ToInt32 ( heightString );

               // Reject implausible field of view height
               if ( this._MaxFOVHeight <= 50 )
               {
                  FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_PROTOCOL_LOW );
                  return;
               }

               if ( this._MaxFOVHeight > 100000 )
               {
                  FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_PROTOCOL_HIGH );
                  return;
               }

               // Request dictionary
               this._ReceiveState = ReceiveState.RECEIVING_DEVICE_DICTIONARY;
               this._CommandPort.BeginCommandRequest ( "read", "Sensor.Info.ObjectModel" );
            }
            else if ( this._ReceiveState == ReceiveState.RECEIVING_DEVICE_DICTIONARY )
            {
               DeviceDictionary deviceDictionary = null;

               // A new parser is made for each dictionary load, so no state from an earlier
               // connection carries over.
               this._DictionaryParser = new DeviceDictionaryParser ();


               deviceDictionary =
                  this._DictionaryParser.ParseDictionary ( e.ResponsePayloadReader, e.ResponsePayloadLength );

               // Process dictionary
               if ( deviceDictionary == null )
               {
                  Log.Error ( "OnCommandPortStateEvent:Device Dictionary failed" );
                  FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_PARSE_FAILED );
                  return;
               }

               // This is the last step of the sequence. No further request is sent after the
               // dictionary is published.
               FireDictionaryEvent ( DeviceDictionaryEventType.DICTIONARY_AVAILABLE, deviceDictionary );
            }
         }
         else if ( e.EventType == CommandChannelEventType.COMMAND_RESPONSE_FAILURE )
         {
            // A terminated command at any step aborts the whole service. Restarting runs the full
            // check sequence again from release type.
            this.StopService ( true );
         }
      }

      /// <summary>
      /// Construct the service with its command channel and protocol requirements
      /// </summary>
      /// <param name="commandPort">Terminal to send command requests</param>
      /// <param name="protocolVersionMinimum">Minimum version for dictionary</param>
      /// <param name="protocolVersionMaximum">Maximum version for dictionary</param>
      /// <param name="releaseType">Release type expected from the sensor</param>
      [SuppressMessage ( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "commandPort", Justification = "Not going to fix" )]
      public DeviceDictionaryService ( CommandChannel commandPort, int protocolVersionMinimum, int protocolVersionMaximum, string releaseType )
      {
         if ( commandPort == null )
            throw new ArgumentNullException ( nameof ( commandPort ) );

         _CommandPort = commandPort;

         // An empty version range is rejected at construction, so the min/max checks can never
         // both fail.
         if ( protocolVersionMinimum > protocolVersionMaximum )
            throw new Exception ( "Attempt to start device dictionary with invalid protocol requirements" );

         _ProtocolVersionMinimum = protocolVersionMinimum;
         _ProtocolVersionMaximum = protocolVersionMaximum;

         // A null release type is stored as empty text, so the ToUpper comparison cannot throw.
         if ( releaseType == null )
            _ReleaseType = "";
         else
            _ReleaseType = releaseType;

         _UserRestriction = new UserProfile ();
      }

      /// <summary>
      /// Perform any functionality required for this Service to be able to operate (ie Start any working threads).
      /// </summary>
      public void StartThreads ()
      {
      }

      /// <summary>
      /// Perform any functionality required for this Service to stop operating (ie Stop any working threads).
      /// </summary>
      public void StopThreads ()
      {
      }

      /// <summary>
      /// Tells this Service to Start its normal operations.
      /// </summary>
      public void StartService ()
      {
         // Unlike RequestHandlerService, a start while not stopped throws here instead of
         // returning quietly.
         if ( this.ServiceState != ServiceStateType.SERVICE_ABORTED && this.ServiceState != ServiceStateType.SERVICE_STOPPED )
            throw new Exception ( "DeviceDictionaryService - attempt to StartService when not stopped" );

         if ( !_CommandPort.IsConnected )
            throw new Exception ( "Attempt to start service when command port not open" );

         // The version and step are reset before subscribing, so a restarted service begins at
         // release type. FOV values and the profile keep their previous values until they are read
         // again.
         this._SensorProtocolVersion = 0;
         this._ReceiveState = ReceiveState.RECEIVING_RELEASE_TYPE;
         _CommandPort.ProtocolEvent += this.OnCommandProtocolEvent;
         // The state must be running before the first request goes out, or the handler would drop
         // its response.
         this.ServiceState = ServiceStateType.SERVICE_RUNNING;

         // Start receiving release type for mismatch checking
         _CommandPort.BeginCommandRequest ( "read", "Sensor.Info.Device.ReleaseType" );
      }

      /// <summary>
      /// Tells this Service to Stop its normal operations.
      /// </summary>
      [SuppressMessage ( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not going to fix" )]
      public void StopService ( bool isAborted = false )
      {
         if ( this.ServiceState != ServiceStateType.SERVICE_STARTING && this.ServiceState != ServiceStateType.SERVICE_RUNNING )
            return;

         // This check is never reached with SHUTTING_DOWN, because the check above has already
         // returned for that state.
         if ( this.ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN )
            return;

         _CommandPort.ProtocolEvent -= this.OnCommandProtocolEvent;
         this.ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
      }

      /// <summary>
      /// Get/Set the Service State for this Service (will fire Service State Event)
      /// </summary>
      public ServiceStateType ServiceState
      {
         get
         {
            return this._ServiceState;
         }
         private set
         {
            if ( this._ServiceState == value )
               return;

            this._ServiceState = value;
            this.FireServiceEvent ( this._ServiceState );
         }
      }

      /// <summary>
      /// Protocol version of device
      /// </summary>
      public int SensorProtocolVersion
      {
         get
         {
            return this._SensorProtocolVersion;
         }
      }

      ///<summary>
      /// Max Width of Field of View
      ///</summary>
      public int MaxFOVWidth
      {
         get
         {
            return this._MaxFOVWidth;
         }
      }

      ///<summary>
      /// Max Height of field of View
      ///</summary>
      public int MaxFOVHeight
      {
         get
         {
            return this._MaxFOVHeight;
         }
      }
   }
}
