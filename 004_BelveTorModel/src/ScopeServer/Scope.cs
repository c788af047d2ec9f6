/*
 * Builds one process-wide table of scope channels, split into named groups, and writes it out as a
 * binary table of contents. The static constructor of Scope creates every group in a fixed order.
 * Each group's base index is chained from the LastChannelIndex of the group before it, so a
 * channel's number depends on every group and registration ahead of it. Each ScopeChannels
 * subclass registers its channels in its own constructor through RegisterChannel, which numbers
 * them in call order. TableOfContentsToString sizes the payload from GroupInfoPayloadSizeBytes,
 * then writes a header, a short preamble and one InfoToStream record per group, so size and writer
 * must stay in step.
 */
using System;
using System.Collections.Generic;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model.ScopeServer
{
    // The literal instantiation of a scope.  All channels are defined here
    // This shared data structure is mirrored on to the binary data set
    // captured by the scope.
    public class Scope
    {
        /// <summary>
        /// Passed to the table-of-contents header as its channel-bytes field; 6 * 8 gives 48.
        /// </summary>
        public static readonly int MAXIMUM_CHANNEL_BYTES = 6 * 8; 
        /// <summary>
        /// Eight bits for each of the 48 bytes gives 384 channel slots.
        /// </summary>
        public static readonly int MAXIMUM_CHANNELS = MAXIMUM_CHANNEL_BYTES * 8;

        /// <summary>
        /// InfoToStream writes the numeric value as a UInt16 in each group and channel record, so
        /// the number reaches the stream and the name does not; renumbering a member changes the
        /// output.
        /// </summary>
        public enum AccessType
        {
            SCOPE_ACCESS_PRIVATE = 1,
            SCOPE_ACCESS_PUBLIC  = 2,
        }

        /// <summary>
        /// Each channel's color is written as its number, from 1 for black through 5 for purple.
        /// </summary>
        public enum ColorType
        {
            SCOPE_COLOR_BLACK  = 1,
            SCOPE_COLOR_RED    = 2,
            SCOPE_COLOR_GREEN  = 3,
            SCOPE_COLOR_BLUE   = 4,
            SCOPE_COLOR_PURPLE = 5,
        }

        /// <summary>
        /// Used at two levels: a group's value is written once in its header and each channel's
        /// value in its own entry. The two can differ, as with Status SV, which is collapsed while
        /// its Running channel is visible.
        /// </summary>
        public enum VisibilityType
        {
            SCOPE_ENTRY_VISIBLE   = 1,
            SCOPE_ENTRY_COLLAPSED = 2,
        }

        // RUNTIME error/deviation handling
        public static readonly RuntimeErrorChannels RuntimeErrors;

        // FRAME RATES
        public static readonly TimerChannels Timers;

        // All Sensor Services
        public static readonly SensorNeighborhoodServiceChannels
            SensorNeighborhoodService;
        public static readonly SensorScreenVMChannels SensorScreenVM;
        public static readonly SensorSessionServiceChannels
            SensorSessionService;

        // REQUEST COMMUNICATION CHANNEL
        public static readonly ServiceChannels RequestHandlerService;
        public static readonly CommandChannelScopeEntries CommandChannel;

        // SYNCH COMMUNICATION CHANNEL
        public static readonly ServiceChannels SynchService;
        public static readonly PublishChannelScopeEntries SynchChannel;

        // SYSTEM LOGS COMMUNICATION CHANNEL
        public static readonly ServiceChannels SystemLogService;
        public static readonly PublishACKChannelScopeEntries SystemLogChannel;

        // LIVE INSPECTION COMMUNICATION CHANNEL
        public static readonly ServiceChannels RemoteGUIService;
        public static readonly PublishACKChannelScopeEntries RemoteGUIChannel;

        // INSPECTION LOGS COMMUNICATION CHANNEL
        public static readonly ServiceChannels InspectionLogsService;
        public static readonly PublishACKChannelScopeEntries
            InspectionLogsChannel;

        // DEVICE STATUS COMMUNICATION CHANNEL
        public static readonly ServiceChannels DeviceStatusService;
        public static readonly PublishChannelScopeEntries DeviceStatusChannel;

        // BACKGROUND INSPECTIONS COMMUNICATION CHANNEL
        public static readonly ServiceChannels BackgroundInspectionsService;
        public static readonly PublishACKChannelScopeEntries
            BackgroundInspectionsChannel;

        // MAINTENANCE COMMUNICATION CHANNEL
        public static readonly CommandPortChannels MaintenanceChannel;

        // NOTE- these are not "real devices" these are auxillary
        //       ScopeVMs- they are sensor-screen-vm specific because
        //       "sensor screen VMs" are the bulk of the ScopeVMs and the
        //       registeration system in the sensor sceen is very useful
        // INSPECTION LOGS IMAGE DECODE SENSOR
        public static readonly SensorScreenVMChannels InspectionLogsScreenVM;

        // DUMMY SENSOR FOR GROUPING
        public static readonly SensorScreenVMChannels DummyScreenVM;

        /// <summary>
        /// Every group in construction order; TableOfContentsToString writes them in this order and
        /// writes their count, 22 here. C# runs static field initializers before the static
        /// constructor body, so this list exists when the Add calls below run.
        /// </summary>
        private static readonly List<ScopeChannels> _Groups = 
            new List<ScopeChannels>();

        /// <summary>
        /// Runs once, before Scope's static members are first used. Each group starts at the
        /// previous group's LastChannelIndex + 1. LastChannelIndex is BaseIndex plus the channel
        /// count, one past the group's last channel, so one index between neighbouring groups is
        /// left unassigned. Example: RuntimeErrors gets base 0 and channels 0-4, LastChannelIndex
        /// is 5, and Timers starts at 6. Inserting, removing or reordering a group shifts the
        /// indices of every group after it.
        /// </summary>
        static Scope()
        {
            // SOFTWARE DEVELOPMENT CHANNELS            
            RuntimeErrors = new RuntimeErrorChannels(
                0,
                "RT Errors",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            // Adding each group right after it is built keeps _Groups in index order, and that is
            // the order the table of contents is written in.
            _Groups.Add(RuntimeErrors);
            
            // Timers registers 7 channels from base 6, so it uses 6-12 and reports
            // LastChannelIndex 13.
            Timers = new TimerChannels(
                RuntimeErrors.LastChannelIndex + 1,
                "Timers",
                AccessType.SCOPE_ACCESS_PUBLIC,
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(Timers);

            // Starts at 14, one past Timers' LastChannelIndex of 13.
            SensorNeighborhoodService = new SensorNeighborhoodServiceChannels(
                Timers.LastChannelIndex + 1,
                "SensNbhd SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(SensorNeighborhoodService);

            // First of three SensorScreenVMChannels groups. Each instance registers its own 28
            // channels at its own base, so the three groups share channel names but not indices.
            SensorScreenVM = new SensorScreenVMChannels(
                SensorNeighborhoodService.LastChannelIndex + 1,
                "SensScreen VM",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(SensorScreenVM);

            SensorSessionService = new SensorSessionServiceChannels(
                SensorScreenVM.LastChannelIndex + 1,
                "SensSess SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(SensorSessionService);

            // First of seven ServiceChannels groups. Each one is followed at once by the entries
            // group for the same link, here CMD CH, and the two take adjacent index ranges.
            RequestHandlerService = new ServiceChannels(
                SensorSessionService.LastChannelIndex + 1,
                "ReqHndlr SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(RequestHandlerService);

            CommandChannel = new CommandChannelScopeEntries(
                RequestHandlerService.LastChannelIndex + 1,
                "CMD CH",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(CommandChannel);

            // Same seven service channels as ReqHndlr SV, at a later base taken from CMD CH.
            SynchService = new ServiceChannels(
                CommandChannel.LastChannelIndex + 1,
                "Synch SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(SynchService);

            SynchChannel = new PublishChannelScopeEntries(
                SynchService.LastChannelIndex + 1,
                "Synch CH",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(SynchChannel);

            SystemLogService = new ServiceChannels(
                SynchChannel.LastChannelIndex + 1,
                "SysLogs SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(SystemLogService);

            SystemLogChannel = new PublishACKChannelScopeEntries(
                SystemLogService.LastChannelIndex + 1,
                "SysLogs CH",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(SystemLogChannel);

            RemoteGUIService = new ServiceChannels(
                SystemLogChannel.LastChannelIndex + 1,
                "LiveInsp SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(RemoteGUIService);

            RemoteGUIChannel = new PublishACKChannelScopeEntries(
                RemoteGUIService.LastChannelIndex + 1,
                "LiveInsp CH",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(RemoteGUIChannel);

            InspectionLogsService = new ServiceChannels(
                RemoteGUIChannel.LastChannelIndex + 1,
                "InspLogs SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(InspectionLogsService);

            InspectionLogsChannel = new PublishACKChannelScopeEntries(
                InspectionLogsService.LastChannelIndex + 1,
                "InspLogs CH",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(InspectionLogsChannel);

            // Collapsed as a group, unlike the service groups before it; the paired Status CH
            // group below stays visible.
            DeviceStatusService = new ServiceChannels(
                InspectionLogsChannel.LastChannelIndex + 1,
                "Status SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_COLLAPSED);
            _Groups.Add(DeviceStatusService);

            DeviceStatusChannel = new PublishChannelScopeEntries(
                DeviceStatusService.LastChannelIndex + 1,
                "Status CH",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(DeviceStatusChannel);

            // Also built collapsed, while its BackInsp CH partner is visible.
            BackgroundInspectionsService = new ServiceChannels(
                DeviceStatusChannel.LastChannelIndex + 1,
                "BackInsp SV",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_COLLAPSED);
            _Groups.Add(BackgroundInspectionsService);

            BackgroundInspectionsChannel = new
                PublishACKChannelScopeEntries(
                    BackgroundInspectionsService.LastChannelIndex + 1,
                    "BackInsp CH",
                    AccessType.SCOPE_ACCESS_PUBLIC, 
                    VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(BackgroundInspectionsChannel);

            // Maint CH has no ServiceChannels group ahead of it and follows BackInsp CH directly.
            MaintenanceChannel = new CommandPortChannels(
                BackgroundInspectionsChannel.LastChannelIndex + 1,
                "Maint CH",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_VISIBLE);
            _Groups.Add(MaintenanceChannel);

            // The auxiliary screen-VM groups are built last, so they take the highest index
            // ranges. Adding a group anywhere earlier moves their indices too.
            InspectionLogsScreenVM = new SensorScreenVMChannels(
                MaintenanceChannel.LastChannelIndex + 1,
                "InspLogsScreen VM",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_COLLAPSED);
            _Groups.Add(InspectionLogsScreenVM);
            
            // Last group built, so its range closes the index space set up by this constructor.
            DummyScreenVM = new SensorScreenVMChannels(
                InspectionLogsScreenVM.LastChannelIndex + 1,
                "DummyScreen VM",
                AccessType.SCOPE_ACCESS_PUBLIC, 
                VisibilityType.SCOPE_ENTRY_COLLAPSED);
            _Groups.Add(DummyScreenVM);
        }
              
        /// <summary>
        /// Writes the table of contents to writer and returns true. Any exception while sizing or
        /// writing is caught and gives false, and bytes already written stay in the stream. A
        /// negative ticksPerSecond makes Convert.ToUInt64 throw, so it also ends in false.
        /// </summary>
        public static bool TableOfContentsToString(System.IO.BinaryWriter writer, long ticksPerSecond)
        {
            try
            {
                // The 16 bytes cover the preamble written after the header: a 4-byte serial, the
                // 8-byte ticksPerSecond and the 4-byte group count (4 + 8 + 4 = 16).
                UInt32 payloadSize = 8 + 8;
                for (int i = 0; i < _Groups.Count; i++)
                {
                    // Adds each group's record size, which is 68 bytes plus 68 per channel. For
                    // example, RuntimeErrors with 5 channels adds 68 + 5 * 68 = 408.
                    payloadSize += Convert.ToUInt32(
                        _Groups[i].GroupInfoPayloadSizeBytes);
                }
                // The arguments are positional: major version 1, header size 44, minor version 1,
                // the table-of-contents payload type, 48 channel bytes, checksum 0 and the summed
                // size. payloadSize is fixed before anything is written, so it has to match the
                // bytes the loops below produce.
                StandardExportHeader header =
                    new StandardExportHeader(
                        1, //table of contents major version
                        44, //table of contents header size
                        1, //table of contents minor version
                        StandardExportHeader.PAYLOAD_TYPE_SCOPE_TOC, // payload type
                        Convert.ToUInt32(MAXIMUM_CHANNEL_BYTES),
                        0, //no checksum
                        payloadSize);// combined size of the payload
                // The header goes first, ahead of the payload it describes.
                header.ToStream(writer);

                // Constant serial 1, written as 4 bytes.
                writer.Write(Convert.ToUInt32(1));//channel serial
                writer.Write(Convert.ToUInt64(ticksPerSecond));

                // Group count as a UInt32. One InfoToStream record follows for each group, in
                // _Groups order.
                writer.Write(Convert.ToUInt32(_Groups.Count));
                for (int i = 0; i < _Groups.Count; i++)
                {
                    // The bool from InfoToStream is not checked here, so this method's result
                    // reflects only exceptions thrown in its own body.
                    _Groups[i].InfoToStream(writer);
                }
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }
    }

    // A SensorGroup is a collection of channels that makes sense together
    // Algoirithm groups registe their collection of Channels here
    public class ScopeChannels
    {
        /// <summary>
        /// Channels in registration order. A channel's position in this list plus BaseIndex is its
        /// index.
        /// </summary>
        private readonly List<ScopeChannel> _Channels = 
            new List<ScopeChannel>();
        /// <summary>
        /// First index of this group, given by Scope's static constructor from the previous group's
        /// LastChannelIndex.
        /// </summary>
        public readonly int BaseIndex;
        public readonly string Name;
        public readonly Scope.AccessType AccessType;
        public readonly Scope.VisibilityType VisibilityType;

        /// <summary>
        /// Starts true. Changes go through IsEnabled, which copies them to each channel.
        /// </summary>
        private bool _IsEnabled = true;

        /// <summary>
        /// Protected, so only subclasses build groups. They register their channels from their own
        /// constructors once this has stored the base.
        /// </summary>
        protected ScopeChannels(
            int baseIndex,
            String name,
            Scope.AccessType accessType,
            Scope.VisibilityType visibilityType)
        {
            BaseIndex = baseIndex;
            Name = name;
            VisibilityType = visibilityType;
            AccessType = accessType;
        }

        /// <summary>
        /// Numbers the new channel BaseIndex + current count before adding it, so indices run on in
        /// call order. For example, the third call on a group at base 14 gets 16. The order of
        /// calls in a subclass constructor therefore fixes each channel's index and its place in
        /// the record. A repeated name simply gets another index.
        /// </summary>
        protected ScopeChannel RegisterChannel(
            String channelName,
            Scope.AccessType accessLevel,
            Scope.ColorType color,
            Scope.VisibilityType visibility)
        {
            var channel = new ScopeChannel(
                BaseIndex + _Channels.Count,
                channelName, accessLevel, color, visibility);
            _Channels.Add(channel);
            return channel;
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                // Only a real change is pushed down. Setting the group to the value it already has
                // leaves channels that were switched individually as they are.
                if(_IsEnabled != value)
                {
                    _IsEnabled = value;
                    // Every registered channel gets the new value, whatever it held before.
                    foreach(ScopeChannel channel in _Channels)
                    {
                        channel.IsEnabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// Writes this group's record: a 68-byte group header, then 68 bytes per channel, the same
        /// sizes GroupInfoPayloadSizeBytes reports. Returns false if any conversion or write
        /// throws, with the bytes written so far left in the stream.
        /// </summary>
        public bool InfoToStream(System.IO.BinaryWriter writer)
        {
            try
            {
                // Group Header Size Bytes =
                //	60 name bytes +
                //	2 index bytes +
                //	2 access type bytes +
                //	2 visibvility type bytes +
                //	2 count of channels bytes= 68 bytes
                //
                // ScopeChannel Header = 
                //	60 name bytes +
                //	2 index bytes +
                //	2 access level bytes +
                //	2 color bytes +
                //	2 visibility bytes = 68 bytes
                // Implies NumberOfChannels * 68, plus the Group Header

                for (int i = 0; i < 60; i++)
                {
                    // Each char becomes one byte. A char above 255 makes Convert.ToByte throw,
                    // which ends the record with false. Names longer than 60 are cut, and shorter
                    // ones are padded with zero bytes to the full 60.
                    if (i < Name.Length)
                    {
                        writer.Write(Convert.ToByte(Name[i]));
                    }
                    else
                    {
                        writer.Write(Convert.ToByte(0));
                    }
                }
                //Index currently unnecessary
                writer.Write(Convert.ToUInt16(1));
                // Enums convert through their numeric values, so SCOPE_ACCESS_PUBLIC is written as
                // 2.
                writer.Write(Convert.ToUInt16(AccessType));
                writer.Write(Convert.ToUInt16(VisibilityType));
                // Channel count as a UInt16, which gives the number of 68-byte channel entries
                // that follow.
                writer.Write(Convert.ToUInt16(_Channels.Count));
                for (int i = 0; i < _Channels.Count; i++)
                {
                    for (int j = 0; j < 60; j++)
                    {
                        if (j < _Channels[i].Name.Length)
                        {
                            // Same fixed 60-byte, zero-padded name layout as the group name.
                            writer.Write(Convert.ToByte(_Channels[i].Name[j]));
                        }
                        else
                        {
                            writer.Write(Convert.ToByte(0));
                        }
                    }
                    // Unlike the group entry's constant 1, each channel writes its real index.
                    // Convert.ToUInt16 throws for an index above 65535 or below zero.
                    writer.Write(Convert.ToUInt16(_Channels[i].Index));
                    writer.Write(Convert.ToUInt16(_Channels[i].AccessLevel));
                    writer.Write(Convert.ToUInt16(_Channels[i].Color));
                    writer.Write(Convert.ToUInt16(_Channels[i].Visibility));
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// One past the last channel's index. With BaseIndex 6 and 7 channels it is 13, while the
        /// channels use 6-12. An empty group gives BaseIndex itself.
        /// </summary>
        public int LastChannelIndex => BaseIndex + _Channels.Count;

        /// <summary>
        /// Must mirror InfoToStream: 68 bytes for the group header and 68 per channel. For example,
        /// 7 channels give 68 + 7 * 68 = 544.
        /// </summary>
        public int GroupInfoPayloadSizeBytes => 
            ((60 + 2 + 2 + 2 + 2) + _Channels.Count * (60 + 2 + 2 + 2 + 2));
    }

    /// <summary>
    /// Five channels, all red and collapsed. As the first group built by Scope, they take indices
    /// 0-4.
    /// </summary>
    public class RuntimeErrorChannels : ScopeChannels
    {
        public readonly ScopeChannel CreateError;
        public readonly ScopeChannel RegisterFirst;
        public readonly ScopeChannel IgnoreError;
        public readonly ScopeChannel ClearErrors;
        public readonly ScopeChannel FireEvent;

        public RuntimeErrorChannels(
            int baseIndex,
            String name,
            Scope.AccessType accessLevel,
            Scope.VisibilityType visibility) : 
            base(baseIndex, name, accessLevel, visibility)
        {
            // Registration order below sets the indices, so moving a call renumbers the channels
            // after it.
            CreateError = RegisterChannel(
                "Error.Create",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_RED,
                Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            RegisterFirst = RegisterChannel(
                "Error.Register",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_RED,
                Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            IgnoreError = RegisterChannel(
                "Error.Ignore",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_RED,
                Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            ClearErrors = RegisterChannel(
                "Error.ClearAll",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_RED,
                Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            FireEvent = RegisterChannel(
                "Event.Fire",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_RED,
                Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// Seven channels, all green and visible. In Scope they sit at indices 6-12.
    /// </summary>
    public class TimerChannels : ScopeChannels
    {
        // Fires each cycle of the DAQ.Core refresh of its network neighborhood
        public readonly ScopeChannel NetworkNeighborhoodRefreshTimer;
        // Fires each cycle when SensorNeighborhoodService refreshes sensors
        public readonly ScopeChannel SensorNeighborhoodRefreshTimer;
        // Fires each cycle when the display video card buffer is flipped
        public readonly ScopeChannel DisplayFrameRateTimer;
        // Fires each cycle of the LiveDataService read of the Status CH
        public readonly ScopeChannel ChannelStatusTimer;
        // Fires each cycle of the PollingService when capture states
        // are checked from the Sensors
        public readonly ScopeChannel InspectionCaptureStatesTimer;
        // Status of each device from SynchService. 1= fail, 2= maint-mode
        public readonly ScopeChannel LiveDeviceStatusRefreshTimer;
        // Live Inspection sent to screen from SynchService
        public readonly ScopeChannel DisplayLiveInspectionTimer;

        public TimerChannels(
            int baseIndex,
            String name,
            Scope.AccessType accessLevel,
            Scope.VisibilityType visibility) : 
            base(baseIndex, name, accessLevel, visibility)
        {
            // Registered first, so it takes the group's base index.
            NetworkNeighborhoodRefreshTimer = RegisterChannel(
                "Network-NBHD",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_GREEN,
                Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            SensorNeighborhoodRefreshTimer = RegisterChannel(
                 "Sensor-NBHD",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_GREEN,
                 Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            DisplayFrameRateTimer = RegisterChannel(
                "Disply-FPS",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_GREEN,
                Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            ChannelStatusTimer = RegisterChannel(
                "Channel Status",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_GREEN,
                Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            InspectionCaptureStatesTimer = RegisterChannel(
                "Insp-Pool",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_GREEN,
                Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            LiveDeviceStatusRefreshTimer = RegisterChannel(
                "Device-Status",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_GREEN,
                Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            DisplayLiveInspectionTimer = RegisterChannel(
                "Live-Insp",
                Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                Scope.ColorType.SCOPE_COLOR_GREEN,
                Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);
        }
    }

    /// <summary>
    /// Registers 28 channels and backs three groups in Scope. Each INV channel is blue and its
    /// matching ACT channel green. Exists and Disposing are visible blue, and everything from
    /// CreateChildVMs on is collapsed.
    /// </summary>
    public class SensorScreenVMChannels : ScopeChannels
    {
        public readonly ScopeChannel Exists;
        public readonly ScopeChannel Disposing;

        // Device Settings Channels
        public readonly ScopeChannel DeviceSettingsInvoke;
        public readonly ScopeChannel DeviceSettingsAction;

        // Inspection Inputs(Full) Channels
        public readonly ScopeChannel InspectionDefinitionInvoke;
        public readonly ScopeChannel InspectionDefinitionAction;

        // Sparse Inputs Channels
        public readonly ScopeChannel SparseInputsInvoke;
        public readonly ScopeChannel SparseInputsAction;

        // Background Inspection
        public readonly ScopeChannel BackgroundInspectionInvoke;
        public readonly ScopeChannel BackgroundInspectionAction;


        // Create/Release Child ViewModels (per inspection inputs)
        public readonly ScopeChannel CreateChildVMs;
        public readonly ScopeChannel ReleaseChildVMs;

        // Channels which display background live inspection objects to
        // the screen
        public readonly ScopeChannel DisplayLiveInspection;
        public readonly ScopeChannel DisplayBackgroundInspection;

        public readonly ScopeChannel RenderInspection;


        // Channels to detach and attach data values change event handlers
        public readonly ScopeChannel InspectionDataValuesDetach;
        public readonly ScopeChannel InspectionDataValuesAttach;

        // Channels to track Inspection behaviors
        public readonly ScopeChannel InspectionCreate;
        public readonly ScopeChannel InspectionInputValuesUpdate;
        public readonly ScopeChannel InspectionResultValuesUpdate;


        public readonly ScopeChannel AnnotationPoolRelease;

        public readonly ScopeChannel VectorAnnotationCanvasCreate;
        public readonly ScopeChannel VectorAnnotationCanvasClear;
        public readonly ScopeChannel RawImageUpdate;

        public readonly ScopeChannel PixelAnnotationMasterRender;
        public readonly ScopeChannel PixelAnnotationMasterSet;
        public readonly ScopeChannel PixelAnnotationSingleSet;

        public readonly ScopeChannel VectorAnnotationRender;

        /// <summary>
        /// Each INV channel is registered just before its ACT partner, so each pair has adjacent
        /// indices, base + 2 and base + 3 for the device-settings pair.
        /// </summary>
        public SensorScreenVMChannels(
            int baseIndex,
            string name,
            Scope.AccessType accessLevel,
            Scope.VisibilityType visibility)
            : base(baseIndex, name, accessLevel, visibility)
        {
            // Takes the group's base index.
            Exists = RegisterChannel(
                 "Exists",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            Disposing = RegisterChannel(
                 "Disposing",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            DeviceSettingsInvoke = RegisterChannel(
                  "Device-Set INV",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLUE,
                  Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            DeviceSettingsAction = RegisterChannel(
                 "Device-Set ACT",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_GREEN,
                 Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            InspectionDefinitionInvoke = RegisterChannel(
                  "Inputs-Full INV",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLUE,
                  Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            InspectionDefinitionAction = RegisterChannel(
                 "Inputs-Full ACT",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_GREEN,
                 Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            SparseInputsInvoke = RegisterChannel(
                  "Inputs-Sparse INV",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLUE,
                  Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            SparseInputsAction = RegisterChannel(
                 "Inputs-Sparse ACT",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_GREEN,
                 Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            BackgroundInspectionInvoke = RegisterChannel(
                  "Back-Insp INV",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLUE,
                  Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            BackgroundInspectionAction = RegisterChannel(
                 "Back-Insp ACT",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_GREEN,
                 Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            // In this group, purple marks only this create and release pair.
            CreateChildVMs = RegisterChannel(
                  "Child-VMs Create",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_PURPLE,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            ReleaseChildVMs = RegisterChannel(
                  "Child-VMs Release",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_PURPLE,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            // The live and background display channels are registered one after the other and take
            // neighbouring indices.
            DisplayLiveInspection = RegisterChannel(
                  "Live-Insp Display",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLUE,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            DisplayBackgroundInspection = RegisterChannel(
                  "Back-Insp Display",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLUE,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            RenderInspection = RegisterChannel(
                 "Render Insp",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            InspectionDataValuesDetach = RegisterChannel(
                 "Insp-Values Detach",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            InspectionDataValuesAttach = RegisterChannel(
                 "Insp-Values Attach",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            InspectionCreate = RegisterChannel(
                  "Insp Create",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLUE,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            InspectionInputValuesUpdate = RegisterChannel(
                 "Insp-Inputs Update",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            InspectionResultValuesUpdate = RegisterChannel(
                 "Insp-Results Update",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            AnnotationPoolRelease = RegisterChannel(
                 "Annot-Pool Release",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            VectorAnnotationCanvasCreate = RegisterChannel(
                 "Vect-Canvas Create",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            VectorAnnotationCanvasClear = RegisterChannel(
                 "Vect-Canvas Clear",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            RawImageUpdate = RegisterChannel(
                 "Raw-Image Update",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            PixelAnnotationMasterRender = RegisterChannel(
                 "Pix-Master Render",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            PixelAnnotationMasterSet = RegisterChannel(
                 "Pix-Master Set",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            PixelAnnotationSingleSet = RegisterChannel(
                 "Pix-Single Set",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            VectorAnnotationRender = RegisterChannel(
                 "Vect Render",
                 Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                 Scope.ColorType.SCOPE_COLOR_BLUE,
                 Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }
    }

    /// <summary>
    /// Seven channels used by all seven service groups: four for work state, one for errors and two
    /// for events. Running is the only visible one.
    /// </summary>
    public class ServiceChannels : ScopeChannels
    {
        //Work Scope Channels
        public readonly ScopeChannel Running;
        public readonly ScopeChannel Start;
        public readonly ScopeChannel Stop;
        public readonly ScopeChannel Aborted;

        //Error Scope Channels
        public readonly ScopeChannel Error;

        //Event Scope Channels
        public readonly ScopeChannel FireServiceStateEvent;
        public readonly ScopeChannel FirePropertyChanged;
                                            
        public ServiceChannels(
            int baseIndex,
            string name,
            Scope.AccessType accessLevel,
            Scope.VisibilityType visibility) : 
            base(baseIndex, name, accessLevel, visibility)
        {
            // Work Scope Channels
            Running = RegisterChannel(
                  "Running",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_GREEN,
                  Scope.VisibilityType.SCOPE_ENTRY_VISIBLE);

            // Start, Stop and Aborted are black and collapsed and take base + 1 to base + 3, after
            // Running at the base.
            Start = RegisterChannel(
                  "Start",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLACK,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            Stop = RegisterChannel(
                  "Stop",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLACK,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            Aborted = RegisterChannel(
                  "Aborted",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_BLACK,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            // Error Scope Channels
            Error = RegisterChannel(
                  "Error",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_RED,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);


            // Event Scope Channels
            FireServiceStateEvent = RegisterChannel(
                  "Event.State",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_PURPLE,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);

            // Last of the seven, at base + 6, which makes LastChannelIndex base + 7.
            FirePropertyChanged = RegisterChannel(
                  "Event.PropChanged",
                  Scope.AccessType.SCOPE_ACCESS_PUBLIC,
                  Scope.ColorType.SCOPE_COLOR_PURPLE,
                  Scope.VisibilityType.SCOPE_ENTRY_COLLAPSED);
        }

        // Scope methods used by subscriber services when they are initiating
        public void SetAlreadyConnecting()
        {
            // Every Set method here pulses the same Error channel, each with its own code (1 to 8,
            // then 10). The value, not the channel, tells the conditions apart, so a new condition
            // needs a code that no other method here uses.
            Error.PulseHigh(1);
        }

        public void SetAlreadyConnected()
        {
            // Code 2 on the Error channel.
            Error.PulseHigh(2);
        }

        public void SetStartWhenNotStopped()
        {
            // Code 3 on the Error channel.
            Error.PulseHigh(3);
        }

        public void SetStartWithNullSensor()
        {
            Error.PulseHigh(4);
        }

        public void SetStartWithNullDescriptor()
        {
            Error.PulseHigh(5);
        }

        public void SetStopWhenNotRunning()
        {
            // Code 6 on the Error channel.
            Error.PulseHigh(6);
        }

        public void SetStopWhenAlreadyStopping()
        {
            Error.PulseHigh(7);
        }

        public void SetCaptureEventWhileNotRunning()
        {
            Error.PulseHigh(8);
        }

        public void SetPingingFailed()
        {
            // Code 10 on the Error channel. No method here uses code 9.
            Error.PulseHigh(10);
        }
    }
}
