/*
 * Declares named groups of one-bit trace channels for sensor services, ports and connection
 * channels. Each group's constructor builds its channels by calling RegisterChannel and keeps the
 * results in readonly fields. A ScopeChannel maps its index to a byte offset and bit masks, and
 * sends every real change of its State to ScopeServer.AddEvent while it is enabled. Error
 * conditions are reported as a burst of pulses on an error channel, and the number of pulses
 * identifies the condition. ScopeSentinel ties a channel's level to a using block: the level is
 * raised on entry and dropped on dispose.
 */
using System;

namespace BelveTor.Model.ScopeServer
{
    /// <summary>
    /// Holds six channels for discovery traffic, packet handling and descriptor changes. The fields
    /// are readonly and are set only in the constructor, so a channel cannot be replaced after the
    /// group is built.
    /// </summary>
    public class SensorNeighborhoodServiceChannels : ServiceChannels
    {
        public readonly ScopeChannel TX_UDP_Packet_Discovery;

        public readonly ScopeChannel RX_UDP_Packet_Raw;

        public readonly ScopeChannel Packet_Parse;

        public readonly ScopeChannel Packet_Reply_Discovery;

        public readonly ScopeChannel Descriptor_Add;

        public readonly ScopeChannel Descriptor_Update;

        /// <summary>
        /// The base ServiceChannels constructor gets the group's own index, name, access and
        /// visibility and runs to completion before any of the six channels below is registered.
        /// </summary>
        public SensorNeighborhoodServiceChannels(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            // Every channel in this group is registered public, black and collapsed, whatever
            // accessLevel and visibility the group itself was given.
            TX_UDP_Packet_Discovery = RegisterChannel("TX.UDP.Pack.Disc", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RX_UDP_Packet_Raw = RegisterChannel("RX.UDP.Pack.Raw", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            Packet_Parse = RegisterChannel("Pack.Parse", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            Packet_Reply_Discovery = RegisterChannel("Pack.Disc.Reply", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            Descriptor_Add = RegisterChannel("Desc.Add", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            Descriptor_Update = RegisterChannel("Descr.Update", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// Holds a single channel, Pinging, registered public, black and collapsed like the channels of
    /// the neighborhood group.
    /// </summary>
    public class SensorSessionServiceChannels : ServiceChannels
    {
        public readonly ScopeChannel Pinging;

        public SensorSessionServiceChannels(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            Pinging = RegisterChannel("Pinging", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// Shared base for the three port groups. It registers eleven channels for connection and error
    /// tracing and provides Set* helpers that report each error condition as a number of pulses on
    /// Error, TXError or RXError. Its constructor is protected, so only a derived group can create
    /// it.
    /// </summary>
    public class BasePortChannels : ScopeChannels
    {
        public readonly ScopeChannel ConnectBegin;
        public readonly ScopeChannel ConnectTimeout;
        public readonly ScopeChannel ConnectCallback;
        public readonly ScopeChannel Disconnect;
        public readonly ScopeChannel DisconnectReEntered;
        public readonly ScopeChannel Connected;
        public readonly ScopeChannel ChannelStatusUpdate;
        public readonly ScopeChannel EventPortState;

        public readonly ScopeChannel Error;
        public readonly ScopeChannel TXError;
        public readonly ScopeChannel RXError;

        /// <summary>
        /// Derived constructors run after this one, so these eleven channels are registered before
        /// any channel of the derived group. Connected is registered first and is the only one that
        /// is green and visible. Timeouts and errors are red, the two event channels are purple,
        /// and the rest are black.
        /// </summary>
        protected BasePortChannels(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            Connected = RegisterChannel("Connected", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_GREEN, Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);
            ConnectBegin = RegisterChannel("Connect.Begin", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            ConnectTimeout = RegisterChannel("Connect.Timeout", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            ConnectCallback = RegisterChannel("Connect.Callback", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            Disconnect = RegisterChannel("Disconnect", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            DisconnectReEntered = RegisterChannel("Disconnect.Re^2", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            ChannelStatusUpdate = RegisterChannel("CH.Status.Update", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            EventPortState = RegisterChannel("Event.PortState", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            Error = RegisterChannel("Error", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            TXError = RegisterChannel("TX.Error", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXError = RegisterChannel("RX.Error", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }

        /// <summary>
        /// One pulse on TXError. If TXError starts low and is enabled, this is one rising and one
        /// falling edge, which means two AddEvent calls.
        /// </summary>
        public void SetTransmitBufferNull()
        {
            TXError.PulseHigh(1);
        }

        public void SetTransmitBufferInvalidLength()
        {
            // Transmit conditions are numbered from 1 to 7 on TXError. Two pulses give four
            // recorded edges when the channel starts low.
            TXError.PulseHigh(2);
        }

        public void SetBeginTransmitInvalidState()
        {
            TXError.PulseHigh(3);
        }

        public void SetBeginTransmitNullSocket()
        {
            TXError.PulseHigh(4);
        }

        public void SetBeginTransmitSocketDisconnected()
        {
            // Five pulses, which is ten state changes from a low start. Only the count separates
            // this case from the other transmit failures on the same channel.
            TXError.PulseHigh(5);
        }

        public void SetBeginTransmitAlreadyTransmitting()
        {
            TXError.PulseHigh(6);
        }

        public void SetBeginTransmitException()
        {
            TXError.PulseHigh(7);
        }

        /// <summary>
        /// Receive helpers have their own numbering on RXError, so one pulse here and one pulse on
        /// TXError stand for different conditions.
        /// </summary>
        public void SetReceiveBufferNull()
        {
            RXError.PulseHigh(1);
        }

        public void SetBeginReceiveInvalidState()
        {
            RXError.PulseHigh(3);
        }

        public void SetBeginReceiveNullSocket()
        {
            RXError.PulseHigh(4);
        }

        public void SetBeginReceiveSocketDisconnected()
        {
            RXError.PulseHigh(5);
        }

        public void SetBeginReceiveAlreadyReceiving()
        {
            RXError.PulseHigh(6);
        }

        public void SetBeginReceiveException()
        {
            RXError.PulseHigh(7);
        }

        /// <summary>
        /// The timeout helpers use counts 8 to 12. With RXError starting low, the eight pulses here
        /// produce sixteen recorded edges.
        /// </summary>
        public void SetReceiveTimeoutHeaderNone()
        {
            RXError.PulseHigh(8);
        }

        public void SetReceiveTimeoutHeaderPartial()
        {
            RXError.PulseHigh(9);
        }

        public void SetReceiveTimeoutDataNone()
        {
            RXError.PulseHigh(10);
        }

        public void SetReceiveTimeoutDataPartial()
        {
            RXError.PulseHigh(11);
        }

        public void SetReceiveTimeoutStateUnknown()
        {
            RXError.PulseHigh(12);
        }

        /// <summary>
        /// Thirteen pulses on RXError, the highest count used on this channel in this group.
        /// </summary>
        public void SetReceiveCallbackReEntered()
        {
            RXError.PulseHigh(13);
        }

        /// <summary>
        /// Reported on the general Error channel, not on TXError or RXError, as ten pulses.
        /// </summary>
        public void SetHeaderPrepareException()
        {
            Error.PulseHigh(10);
        }

        public void SetConnectionException()
        {
            // One pulse on Error is the connection failure. The other Error codes in this group
            // are 5, 10 and 11.
            Error.PulseHigh(1);
        }

        /// <summary>
        /// This group reports the underflow as five pulses on Error. BaseChannelScopeEntries
        /// reports the helper with the same name as fourteen pulses on RXError, so read the count
        /// together with the group that produced it.
        /// </summary>
        public void SetHeaderBytesNeededUnderflow()
        {
            Error.PulseHigh(5);
        }

        public void SetChannelStatusUpdateException()
        {
            Error.PulseHigh(10);
        }

        /// <summary>
        /// Eleven pulses on Error, which ends low like every PulseHigh burst.
        /// </summary>
        public void SetFirePortStateEventException()
        {
            Error.PulseHigh(11);
        }
    }

    /// <summary>
    /// Adds six receive and capture channels to the port base. It registers no TX.Begin or
    /// TX.Callback, but the transmit error helpers it inherits can still be called and still pulse
    /// TXError.
    /// </summary>
    public class PublishPortChannels : BasePortChannels
    {
        public readonly ScopeChannel RXBegin;
        public readonly ScopeChannel RXBeginInternal;
        public readonly ScopeChannel RXTimeout;
        public readonly ScopeChannel RXCallback;
        public readonly ScopeChannel RXParsing;        
        public readonly ScopeChannel EventCapture;

        /// <summary>
        /// Runs after BasePortChannels has registered its eleven channels, so RX.Begin comes after
        /// all of the inherited ones.
        /// </summary>
        public PublishPortChannels(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            RXBegin = RegisterChannel("RX.Begin", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXBeginInternal = RegisterChannel("RX.BeginInt", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXTimeout = RegisterChannel("RX.Timeout", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXCallback = RegisterChannel("RX.Callback", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXParsing = RegisterChannel("RX.Parsing", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);            
            EventCapture = RegisterChannel("Event.Capture", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// Has the receive channels of PublishPortChannels plus TX.Begin, TX.Callback and
    /// Event.ReleaseFrame. The two classes share only BasePortChannels, so each has its own copy of
    /// the repeated RX registrations.
    /// </summary>
    public class PublishACKPortChannels : BasePortChannels
    {
        public readonly ScopeChannel TXBegin;
        public readonly ScopeChannel TXCallback;
        public readonly ScopeChannel RXBegin;
        public readonly ScopeChannel RXBeginInternal;
        public readonly ScopeChannel RXTimeout;
        public readonly ScopeChannel RXCallback;
        public readonly ScopeChannel RXParsing;        
        public readonly ScopeChannel EventCapture;
        public readonly ScopeChannel EventReleaseFrame;

        /// <summary>
        /// TX.Begin and TX.Callback are registered ahead of the receive channels, and the two
        /// purple event channels come last.
        /// </summary>
        public PublishACKPortChannels(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            TXBegin = RegisterChannel("TX.Begin", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            TXCallback = RegisterChannel("TX.Callback", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXBegin = RegisterChannel("RX.Begin", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXBeginInternal = RegisterChannel("RX.BeginInt", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXTimeout = RegisterChannel("RX.Timeout", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXCallback = RegisterChannel("RX.Callback", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXParsing = RegisterChannel("RX.Parsing", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);            
            EventCapture = RegisterChannel("Event.Capture", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            EventReleaseFrame = RegisterChannel("Event.ReleaseFrame", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// Has the same transmit and receive channels as the ACK port group, but Event.Protocol
    /// replaces the capture and release-frame events.
    /// </summary>
    public class CommandPortChannels : BasePortChannels
    {
        public readonly ScopeChannel TXBegin;
        public readonly ScopeChannel TXCallback;
        public readonly ScopeChannel RXBegin;
        public readonly ScopeChannel RXBeginInternal;
        public readonly ScopeChannel RXTimeout;
        public readonly ScopeChannel RXCallback;
        public readonly ScopeChannel RXParsing;
        public readonly ScopeChannel EventProtocol;

        public CommandPortChannels(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            TXBegin = RegisterChannel("TX.Begin", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            TXCallback = RegisterChannel("TX.Callback", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXBegin = RegisterChannel("RX.Begin", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXBeginInternal = RegisterChannel("RX.BeginInt", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXTimeout = RegisterChannel("RX.Timeout", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXCallback = RegisterChannel("RX.Callback", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXParsing = RegisterChannel("RX.Parsing", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);            
            EventProtocol = RegisterChannel("Event.Protocol", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// A second base, parallel to BasePortChannels and not derived from it. Its nineteen channels
    /// are also driven as held levels, which SetConnectStarting resets at the start of a connection
    /// attempt. Its Set* helpers have their own copies of the pulse codes and report
    /// connection-level failures on ConnectError.
    /// </summary>
    public class BaseChannelScopeEntries : ScopeChannels
    {
        public readonly ScopeChannel ThreadBody;
        public readonly ScopeChannel DisconnectActive;
        public readonly ScopeChannel ConnectActive;
        public readonly ScopeChannel ConnectTimeout;
        public readonly ScopeChannel ConnectLost;
        public readonly ScopeChannel ConnectError;
        public readonly ScopeChannel Connected;
        public readonly ScopeChannel TXState;
        public readonly ScopeChannel TXActive;
        public readonly ScopeChannel TXCallBack;
        public readonly ScopeChannel TXTimeout;
        public readonly ScopeChannel TXError;
        public readonly ScopeChannel RXState;
        public readonly ScopeChannel RXActive;
        public readonly ScopeChannel RXCallBack;
        public readonly ScopeChannel RXTimeout;
        public readonly ScopeChannel RXError;
        public readonly ScopeChannel EventPortState;
        public readonly ScopeChannel ChannelStatusUpdate;

        /// <summary>
        /// Thread-Body and Connected are the two visible entries. The rest are collapsed: red for
        /// timeouts, loss and errors, purple for the two event channels, black otherwise.
        /// </summary>
        protected BaseChannelScopeEntries(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            ThreadBody = RegisterChannel("Thread-Body", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);
            DisconnectActive = RegisterChannel("Discon.Active", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            ConnectActive = RegisterChannel("Conn.Active", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            ConnectTimeout = RegisterChannel("Conn.Timeout", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            ConnectLost = RegisterChannel("Conn.Lost", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            ConnectError = RegisterChannel("Conn.Error", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            Connected = RegisterChannel("Connected", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_GREEN, Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);
            TXState = RegisterChannel("TX.State", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            TXActive = RegisterChannel("TX.Active", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            TXCallBack = RegisterChannel("TX.CallBack", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            TXTimeout = RegisterChannel("TX.Timeout", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            TXError = RegisterChannel("TX.Error", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXState = RegisterChannel("RX.State", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXActive = RegisterChannel("RX.Active", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXCallBack = RegisterChannel("RX.CallBack", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXTimeout = RegisterChannel("RX.Timeout", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            RXError = RegisterChannel("RX.Error", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_RED, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            EventPortState = RegisterChannel("Event.PortState", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            ChannelStatusUpdate = RegisterChannel("CH.Status.Update", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }

        /// <summary>
        /// Sets every connection, TX and RX level to false and raises only ConnectActive. State
        /// records an event only on a real change, so a channel that is already false adds nothing
        /// to the trace. ThreadBody, EventPortState, ChannelStatusUpdate and any channel added by a
        /// derived group keep their current level.
        /// </summary>
        public void SetConnectStarting()
        {
            // DisconnectActive is cleared before ConnectActive is raised, so in the trace the
            // disconnect ends before the connect begins.
            DisconnectActive.State = false;
            ConnectActive.State = true;
            ConnectTimeout.State = false;
            ConnectLost.State = false;
            ConnectError.State = false;
            // Connected is cleared as well, so a new attempt starts from the not-connected level
            // even if the previous one ended connected.
            Connected.State = false;
            TXState.State = false;
            TXActive.State = false;
            TXCallBack.State = false;
            TXTimeout.State = false;
            TXError.State = false;
            RXState.State = false;
            RXActive.State = false;
            RXCallBack.State = false;
            RXTimeout.State = false;
            RXError.State = false;
        }

        /// <summary>
        /// Uses the same codes as the transmit helpers of BasePortChannels, but on this group's own
        /// TXError channel.
        /// </summary>
        public void SetTransmitBufferNull()
        {
            TXError.PulseHigh(1);
        }

        public void SetTransmitBufferInvalidLength()
        {
            TXError.PulseHigh(2);
        }

        public void SetBeginTransmitInvalidState()
        {
            TXError.PulseHigh(3);
        }

        public void SetBeginTransmitNullSocket()
        {
            TXError.PulseHigh(4);
        }

        public void SetBeginTransmitSocketDisconnected()
        {
            TXError.PulseHigh(5);
        }

        public void SetBeginTransmitAlreadyTransmitting()
        {
            TXError.PulseHigh(6);
        }

        public void SetBeginTransmitException()
        {
            TXError.PulseHigh(7);
        }

        public void SetReceiveBufferNull()
        {
            RXError.PulseHigh(1);
        }

        /// <summary>
        /// Receive codes skip straight from 1 to 3 here, matching the numbering used by the port
        /// groups.
        /// </summary>
        public void SetBeginReceiveInvalidState()
        {
            RXError.PulseHigh(3);
        }

        public void SetBeginReceiveNullSocket()
        {
            RXError.PulseHigh(4);
        }

        public void SetBeginReceiveSocketDisconnected()
        {
            RXError.PulseHigh(5);
        }

        public void SetBeginReceiveAlreadyReceiving()
        {
            RXError.PulseHigh(6);
        }

        public void SetBeginReceiveException()
        {
            RXError.PulseHigh(7);
        }

        public void SetReceiveTimeoutHeaderNone()
        {
            RXError.PulseHigh(8);
        }

        public void SetReceiveTimeoutHeaderPartial()
        {
            RXError.PulseHigh(9);
        }

        public void SetReceiveTimeoutDataNone()
        {
            RXError.PulseHigh(10);
        }

        public void SetReceiveTimeoutDataPartial()
        {
            RXError.PulseHigh(11);
        }

        public void SetReceiveTimeoutStateUnknown()
        {
            RXError.PulseHigh(12);
        }

        public void SetReceiveCallbackReEntered()
        {
            RXError.PulseHigh(13);
        }

        /// <summary>
        /// Fourteen pulses on RXError, which is twenty-eight events when the channel starts low and
        /// enabled.
        /// </summary>
        public void SetHeaderBytesNeededUnderflow()
        {
            RXError.PulseHigh(14);
        }

        /// <summary>
        /// Connection-level failures go to ConnectError in this group, where BasePortChannels uses
        /// Error. The header-prepare case is ten pulses here as well.
        /// </summary>
        public void SetHeaderPrepareException()
        {
            ConnectError.PulseHigh(10);
        }

        public void SetConnectionException()
        {
            ConnectError.PulseHigh(1);
        }
    }

    /// <summary>
    /// Adds RX.Parsing and Event.Capture, which are registered after the nineteen inherited
    /// channels.
    /// </summary>
    public class PublishChannelScopeEntries : BaseChannelScopeEntries
    {
        public readonly ScopeChannel RXParsing;        
        public readonly ScopeChannel EventCapture;

        public PublishChannelScopeEntries(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            RXParsing = RegisterChannel("RX.Parsing", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);            
            EventCapture = RegisterChannel("Event.Capture", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// Adds RX.Parsing, Event.Capture and Event.ReleaseFrame after the inherited channels, matching
    /// the extra events of the ACK port group.
    /// </summary>
    public class PublishACKChannelScopeEntries : BaseChannelScopeEntries
    {
        public readonly ScopeChannel RXParsing;        
        public readonly ScopeChannel EventCapture;
        public readonly ScopeChannel EventReleaseFrame;

        public PublishACKChannelScopeEntries(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            RXParsing = RegisterChannel("RX.Parsing", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);            
            EventCapture = RegisterChannel("Event.Capture", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
            EventReleaseFrame = RegisterChannel("Event.ReleaseFrame", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// Adds RX.Parsing and Event.Protocol after the inherited channels, matching the extra event of
    /// the command port group.
    /// </summary>
    public class CommandChannelScopeEntries : BaseChannelScopeEntries
    {
        public readonly ScopeChannel RXParsing;
        public readonly ScopeChannel EventProtocol;

        public CommandChannelScopeEntries(int baseIndex, string name, Scope.AccessType accessLevel, Scope.VisibilityType visibility)
            : base (baseIndex, name, accessLevel, visibility)
        {
            RXParsing = RegisterChannel("RX.Parsing", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_BLACK, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);            
            EventProtocol = RegisterChannel("Event.Protocol", Scope.AccessType.SCOPE_ACCESS_PUBLIC, Scope.ColorType.SCOPE_COLOR_PURPLE, Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// One traced bit. Its index sets a byte offset and a bit position, and its State setter sends
    /// each real transition to ScopeServer.AddEvent while the channel is enabled. All identity
    /// fields are readonly; only _State and _IsEnabled change after construction.
    /// </summary>
    public class ScopeChannel
    {
        public readonly int Index;
        public readonly string Name;
        public readonly Scope.AccessType AccessLevel;
        public readonly Scope.ColorType Color;
        public readonly Scope.VisibilityType Visibility;
        public readonly int ByteIndex;
        public readonly byte BitMaskOR;
        public readonly byte BitMaskAND;
        /// <summary>
        /// Defaults to false, so the first assignment of true is a real change and is recorded.
        /// </summary>
        private bool _State;
        /// <summary>
        /// Channels start enabled, so state changes are sent from the first one onward.
        /// </summary>
        private bool _IsEnabled = true;

        public ScopeChannel(int index, string name, Scope.AccessType accessLevel, Scope.ColorType color, Scope.VisibilityType visibility)
        {
            Index = index;
            Name = name;
            AccessLevel = accessLevel;
            Color = color;
            Visibility = visibility;
            // Integer division picks the byte that holds this bit. For example, index 13 gives
            // ByteIndex 1.
            ByteIndex = index / 8;
            // The remainder picks the bit inside that byte: index 13 gives 1 << 5 = 0x20. A
            // negative index with a non-zero remainder, such as -1, makes the shift equal
            // int.MinValue, and Convert.ToByte then throws OverflowException.
            BitMaskOR = Convert.ToByte(1 << (index % 8));
            // The complement is taken on a 32-bit unsigned copy and cut to its low byte. Taking ~
            // of the byte directly would give a negative int that Convert.ToByte rejects. For 0x20
            // this gives 0xDF, so AND with it clears this bit and keeps the other seven.
            BitMaskAND = Convert.ToByte(~Convert.ToUInt32(BitMaskOR) & 0xFF);
        }

        /// <summary>
        /// Changing IsEnabled records nothing by itself. While disabled, State still changes but
        /// nothing is sent, and re-enabling does not resend the current level, so the next recorded
        /// event is the next change after that.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }

            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                }
            }
        }

        public bool State
        {
            get
            {
                return _State;
            }

            set
            {
                // Assigning the value the channel already holds does nothing and adds no event.
                // This is why PulseHigh on a channel that is already high produces one fewer
                // event.
                if (_State != value)
                {
                    _State = value;
                    // _State is updated before the enabled check, so a disabled channel still
                    // tracks its level and the getter returns it correctly.
                    if (_IsEnabled)
                    {
                        // Passes the channel, not the value. By the time of this call, _State
                        // already holds the new level.
                        ScopeServer.AddEvent(this);
                    }
                }
            }
        }

        /// <summary>
        /// Each loop raises the level and then drops it, so the channel always ends low. From
        /// false, a pulseCount of 3 gives six events; from true, the first raise does nothing and
        /// only five appear. A count of zero or less skips the loop entirely.
        /// </summary>
        public void PulseHigh(int pulseCount = 1)
        {
            for (int index = 0; index < pulseCount; index++)
            {
                State = true;
                State = false;
            }
        }

        /// <summary>
        /// The mirror of PulseHigh, so the channel always ends high. From true, n pulses give 2n
        /// events; from false, the first drop does nothing.
        /// </summary>
        public void PulseLow(int pulseCount = 1)
        {
            for (int index = 0; index < pulseCount; index++)
            {
                State = false;
                State = true;
            }
        }
    }

    /// <summary>
    /// Holds a channel at a level for the life of a using block: the constructor sets initialState
    /// and Dispose sets its opposite. A null channel is accepted, and both steps then do nothing.
    /// </summary>
    public class ScopeSentinel : IDisposable
    {
        private readonly ScopeChannel _Channel;
        private readonly bool _InitialState;

        public ScopeSentinel(ScopeChannel channel, bool initialState = true)
        {
            _Channel = channel;
            _InitialState = initialState;

            if (_Channel != null)
            {
                // If the channel is already at initialState, this assignment records no event, but
                // Dispose will still flip the channel afterwards.
                _Channel.State = _InitialState;
            }
        }

        /// <summary>
        /// Always sets the opposite of initialState rather than restoring the level the channel had
        /// before. A second Dispose adds no event because the level no longer changes. Two nested
        /// sentinels on one channel share a single level, so the inner Dispose also ends it for the
        /// outer one.
        /// </summary>
        public void Dispose()
        {
            if (_Channel != null)
            {
                _Channel.State = !_InitialState;
            }
        }
    }
}
