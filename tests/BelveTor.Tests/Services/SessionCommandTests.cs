using System;
using System.Linq;
using System.Threading;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.Stubs;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The session's sensor commands, each a CommandValue of the Sensor with its arguments
    /// set as VESessionService sets them, executed through the request handler on the command
    /// channel: the command text reaches the stand-in, which acts on its state. The handler
    /// completes a request on the UI thread through WPF's Application
    /// (RequestHandlerService.CompleteTransactionOnUIThread), which Mono does not run, so its
    /// queue stops after its first request: each command goes out through a handler of its own.
    /// </summary>
    [Collection("StandIn")]
    public class SessionCommandTests
    {
        [Fact]
        public void Snap_TriggersAnInspectionThatIsPublished()
        {
            using (SensorStub stub = StandIn.Start())
            {
                string sent = Execute(stub, "Sensor.Components.Trigger.TriggerImmediate", command => { });

                Assert.Equal("execute Sensor.Components.Trigger.TriggerImmediate", sent);
                Assert.Equal(1u, stub.FrameNumber);
                Assert.Equal(1u, stub.TotalPassed);
            }
        }

        [Fact]
        public void ProductChange_SwitchesTheActiveSlot()
        {
            using (SensorStub stub = StandIn.Start())
            {
                string sent = Execute(stub, "Sensor.System.ProductChange.ChangeByNumber", command =>
                    ((Integer32Value)command.GetParam("Sensor.System.ProductChange.ChangeByNumber.Arguments.InspectionNumber")).PendingValue = (ushort)2);

                Assert.Equal("execute Sensor.System.ProductChange.ChangeByNumber 2", sent);
                Assert.Equal(2, stub.ActiveSlot);
                Assert.Equal("Inspection2", stub.InspectionName);
            }
        }

        // AddTool and RemoveTool ask for a frame lock; with no frame locked they go out as plain
        // execute.
        [Fact]
        public void ToolAddAndRemove_ChangeTheStandInsTools()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Execute(stub, "Sensor.Inspection.AddTool", command =>
                {
                    var arg = (EnumerationValue)command.GetParam("Sensor.Inspection.AddTool.Arguments.ToolType");
                    arg.PendingValue = arg.PossibleEntries.First(o => o.TextID == "Blob");
                }, FrameLockType.BACKGROUND_PREVIEW);
                Assert.Equal(2, stub.Tools.Count);

                string sent = Execute(stub, "Sensor.Inspection.RemoveTool", command =>
                {
                    ((Integer32Value)command.GetParam("Sensor.Inspection.RemoveTool.Arguments.ToolIndex")).PendingValue = 0;
                    ((Integer32Value)command.GetParam("Sensor.Inspection.RemoveTool.Arguments.InspectionNumber")).PendingValue = 1;
                }, FrameLockType.BACKGROUND_PREVIEW);
                Assert.Equal("execute Sensor.Inspection.RemoveTool 0 1", sent);
                Assert.Equal(1, stub.Tools.Count);
                Assert.NotEqual("Camera", stub.Tools[0]);
            }
        }

        [Fact]
        public void EthernetSettings_AreTakenByTheStandIn()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Execute(stub, "Sensor.Communications.Ethernet.UpdateSettings", command =>
                {
                    ((StringValue)command.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.IPAddress")).PendingValue = "127.0.9.200";
                    ((StringValue)command.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.SubnetMask")).PendingValue = "255.0.0.0";
                    ((StringValue)command.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.Gateway")).PendingValue = "0.0.0.0";
                });

                Assert.Equal("127.0.9.200", stub.Values["Sensor.Communications.Ethernet.IPAddress"]);
                Assert.Equal("255.0.0.0", stub.Values["Sensor.Communications.Ethernet.SubnetMask"]);
            }
        }

        [Fact]
        public void RebootAndConfigurationReset_ActOnTheStandIn()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Execute(stub, "Sensor.System.Reboot", command => { });
                Assert.Equal((ushort)DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_REBOOT_FROM_USER, stub.KickoffRequest);

                stub.Values["Sensor.Components.Imager.Exposure"] = "300";
                string sent = Execute(stub, "Sensor.System.Configuration.Reset", command => { });
                Assert.Equal("execute Sensor.System.Configuration.Reset", sent);
                Assert.Equal("0", stub.Values["Sensor.Components.Imager.Exposure"]);
            }
        }

        // Teach: the frame on screen is frozen and the command goes out as a background
        // command carrying it; the stand-in inspects that frame again and the background capture
        // brings it.
        [Fact]
        public void Teach_SendsTheFrozenFrameWhoseBackgroundInspectionArrives()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Sensor sensor = StandIn.Sensor(stub);
                var live = new LiveInspectionCaptureService();
                var background = new BackgroundInspectionCaptureService();
                CapturedInspection inspected = null;
                background.BackgroundInspectionReceived += (s, e) => inspected = e.CapturedInspection;
                live.StartThreads();
                background.StartThreads();
                try
                {
                    live.StartService(sensor);
                    background.StartService(sensor);
                    StandIn.WaitUntil(() => live.LastReceivedFrameNumber == 1 && StandIn.Clients(stub, ServicePortAssignments.BackgroundInspectionChannel) > 0
                                            && background.ServiceState == ServiceStateType.SERVICE_RUNNING);
                    bool inputsChanged = false;
                    Assert.NotNull(live.GetNextPendingInspectionBuffer(null, ref inputsChanged));

                    string sent = Execute(stub, "Sensor.Inspection.Tools.Match.Operations.Teach", command =>
                        ((Integer32Value)command.GetParam("Sensor.Inspection.Tools.Match.Operations.Teach.Arguments.ToolIndex")).PendingValue = 1,
                        FrameLockType.BACKGROUND_TEACH, live);

                    // A tool's command names its instance (<0>) before the arguments.
                    Assert.Equal("executebg 1 Sensor.Inspection.Tools.Match.Operations.Teach <0>  1", sent);
                    StandIn.WaitUntil(() => inspected != null);
                    Assert.Equal(1u, inspected.FrameNumber);
                }
                finally
                {
                    background.StopService();
                    background.StopThreads();
                    live.StopService();
                    live.StopThreads();
                }
            }
        }

        /// <summary>
        /// Sends the command as the session does (its value attached to a running request handler
        /// on a connected command channel) and returns the line the stand-in received.
        /// </summary>
        private static string Execute(SensorStub stub, string id, Action<CommandValue> setArguments, FrameLockType frameLock = FrameLockType.NONE, IFrameLocker frameLocker = null)
        {
            Sensor sensor = StandIn.Sensor(stub);
            var channel = new CommandChannel("Session commands", Scope.CommandChannel);
            var connected = new ManualResetEventSlim();
            var aborted = new ManualResetEventSlim();
            channel.PortStateEvent += (s, e) =>
            {
                if (e.EventType == ChannelStateType.CONNECTED) connected.Set();
                if (e.EventType == ChannelStateType.CONNECTION_ABORTED) aborted.Set();
            };
            channel.StartThread();
            var handler = new RequestHandlerService(channel);
            handler.FrameLocker = frameLocker;
            int before;
            lock (stub.CommandLog)
                before = stub.CommandLog.Count;
            try
            {
                channel.OpenConnection(stub.Address.ToString(), ServicePortAssignments.GUICommandChannel, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
                Assert.True(connected.Wait(10000));
                handler.StartService();
                var command = (CommandValue)sensor.GetDataValue(id);
                setArguments(command);
                handler.AttachDataValue(command);

                command.ExecuteCommandOnServer(frameLock);

                StandIn.WaitUntil(() => { lock (stub.CommandLog) return stub.CommandLog.Count > before; });
                // The reply's completion is where WPF begins: Mono cannot load PresentationFramework,
                // the channel gives up on the failed event and the command stays pending.
                Assert.True(aborted.Wait(10000));
                Assert.Equal(DataValueState.EXECUTE_PENDING, command.DataValueState);
                lock (stub.CommandLog)
                    return stub.CommandLog[before];
            }
            finally
            {
                handler.StopService();
                channel.CloseConnection(true);
                channel.StopThread();
            }
        }
    }
}
