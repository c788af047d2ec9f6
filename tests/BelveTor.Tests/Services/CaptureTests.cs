using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Layouts;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.SystemDebugLog;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.Services.SystemDebugLog;
using BelveTor.Stubs;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The capture channels of a VE session against the stand-in sensor, started by each
    /// test on a loopback address of its own. Each service is started with the Sensor the session
    /// would hand it (built from the dictionary the stand-in serves).
    /// </summary>
    [Collection("StandIn")]
    public class CaptureTests
    {
        // The first inspection comes at connect, a trigger makes the next; both are decoded
        // into the pool, the older one is released with a release-frame request, and the newest
        // is taken with its pass/fail and results.
        [Fact]
        public void LiveInspections_ArriveArePooledReleasedAndDecoded()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Sensor sensor = StandIn.Sensor(stub);
                stub.Values["Sensor.Components.Imager.Exposure"] = "500";
                var service = new LiveInspectionCaptureService();
                var received = new SemaphoreSlim(0);
                service.NewCapturedInspectionReceived += (s, e) => received.Release();
                service.StartThreads();
                try
                {
                    service.StartService(sensor);
                    Assert.True(received.Wait(10000));
                    stub.PassFailStatus = 0;
                    stub.Trigger();
                    Assert.True(received.Wait(10000));
                    StandIn.WaitUntil(() => { lock (stub.ReleasedFrames) return stub.ReleasedFrames.Contains(1u); });

                    bool inputsChanged = false;
                    CapturedInspection latest = service.GetNextPendingInspectionBuffer(null, ref inputsChanged);
                    Assert.Equal(2u, latest.FrameNumber);
                    Assert.Equal(0, latest.PassFailStatus);
                    Assert.Equal("Inspection1", latest.InspectionName);
                    var failCount = (Integer32Value)sensor.GetDataValue("Sensor.Inspection.Results.FailCount");
                    var exposure = (FloatValue)sensor.GetDataValue("Sensor.Components.Imager.Exposure");
                    Assert.True(latest.UpdateResults(new DataValue[] { failCount }, 0));
                    Assert.True(latest.UpdateInputs(new DataValue[] { exposure }, 0));
                    Assert.Equal(1, failCount.ActualValue);
                    Assert.Equal(500f, exposure.ActualValue);

                    // Frozen for editing, the locked inspection stays with the editor while a
                    // newer one arrives, and is handed over once unfrozen.
                    uint frozenFrame = 0;
                    Assert.True(service.FreezeLockedFrame(FrameLockType.BACKGROUND_PREVIEW, ref frozenFrame));
                    Assert.Equal(2u, frozenFrame);
                    stub.Trigger();
                    Assert.True(received.Wait(10000));
                    Assert.Null(service.GetNextPendingInspectionBuffer(latest, ref inputsChanged));
                    Assert.True(service.UnFreezeLockedFrame());
                    Assert.Equal(3u, service.GetNextPendingInspectionBuffer(latest, ref inputsChanged).FrameNumber);
                }
                finally
                {
                    service.StopService();
                    service.StopThreads();
                }
            }
        }

        // An inspection that fails to parse goes back to be released, so the pool of three
        // buffers loses none.
        [Fact]
        public void Pool_InspectionThatFailsToParseIsReleased()
        {
            var pool = new CapturedInspectionPool();
            CapturedInspection inspection = pool.TakeInspectionForReceive();
            inspection.StandardExportHeader.CopyFrom(new StandardExportHeader(1, 44, 1, StandardExportHeader.PAYLOAD_TYPE_CAPTURED_INSPECTION, 7, 44, 0));
            Assert.True(pool.SetInspectionReceived(inspection));

            bool inputsChanged = false;
            Assert.ThrowsAny<Exception>(() => pool.TakeReceivedInspection(null, ref inputsChanged));
            uint frameNumber = 0;
            Assert.True(pool.TakeInspectionForRelease(ref frameNumber));
            Assert.Equal(7u, frameNumber);
        }

        // Once its event table is read, the debug log service connects, decodes the entries
        // with their text, and empties its list when the sensor clears the log; a Sensor built
        // locked (a user who may modify inspections) takes the read all the same.
        [Fact]
        public void SystemDebugLog_DecodesEntriesWithTextAndSeesClearing()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Sensor sensor = StandIn.Sensor(stub, true);
                var service = new SystemDebugLogService();
                var cleared = new ManualResetEventSlim();
                service.LogCleared += () => cleared.Set();
                service.StartThreads();
                try
                {
                    service.StartService(sensor, 100);
                    // The table's read completes on the UI thread through WPF's Application
                    // (RequestHandlerService.CompleteTransactionOnUIThread); here the test
                    // completes it with the stand-in's value, as that thread would.
                    var table = (XMLFileValue)sensor.GetDataValue(SensorStub.LOG_EVENT_TABLE_ID);
                    Assert.Equal(DataValueState.READ_PENDING, table.DataValueState);
                    byte[] bytes = Encoding.UTF8.GetBytes(stub.Values[SensorStub.LOG_EVENT_TABLE_ID]);
                    table.CompleteClientReadFromServer(DataValueState.READ_FINISHED, new BinaryReader(new MemoryStream(bytes)), bytes.Length);

                    StandIn.WaitUntil(() => StandIn.Events(service).Length == 2);
                    Assert.Equal(new[] { "Sensor started", "Session opened" }, StandIn.Events(service).Select(e => e.Data));
                    Assert.Equal((uint)LogEntry.SIZE_BYTES, service.LogEntrySize);

                    stub.AddDebugLogEntry("Tool added");
                    StandIn.WaitUntil(() => StandIn.Events(service).Length == 3);
                    stub.ClearDebugLog();
                    Assert.True(cleared.Wait(10000));
                    Assert.Empty(StandIn.Events(service));
                }
                finally
                {
                    service.StopService();
                    service.StopThreads();
                }
            }
        }

        // The status blocks are decoded on the refresh timer of the thread that runs the
        // dispatcher (the start program's main thread); a kick-off request in them is reported.
        [Fact]
        public void LiveDeviceStatus_DecodesStatusAndReportsKickoff()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Sensor sensor = StandIn.Sensor(stub);
                stub.TotalPassed = 12;
                stub.FrameNumber = 40;
                var kickoff = new ManualResetEventSlim();
                DeviceStatus.KickoffReasonType reason = DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_DISABLED;
                LiveDeviceStatusService service = null;
                // Mono runs one dispatcher loop per process: the one the start program's tests run.
                StandInFixture.Call(() =>
                {
                    service = new LiveDeviceStatusService();
                    service.KickoffEvent += (s, e) => { reason = e.KickoffReason; kickoff.Set(); };
                    service.StartThreads();
                    service.StartService(sensor);
                    service.RefreshEnabled = true;
                });
                try
                {
                    StandIn.WaitUntil(() => service.TotalUpdates > 0);
                    Assert.Equal(12u, service.RawDeviceStatus.TotalPassed);
                    Assert.Equal(40u, service.ActiveFrameNumber);
                    Assert.Equal(1u, service.ActiveInspectionSlotNumber);

                    stub.KickoffRequest = (ushort)DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_FROM_ONBOARD_DISPLAY;
                    Assert.True(kickoff.Wait(10000));
                    Assert.Equal(DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_FROM_ONBOARD_DISPLAY, reason);
                }
                finally
                {
                    StandInFixture.Call(() => { service.StopService(); service.StopThreads(); });
                }
            }
        }

        // A value changed on the stand-in reaches the program as a device settings change
        // set, which applied to the Sensor's values sets that value.
        [Fact]
        public void ChangeSet_FromStandInIsAppliedToValues()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Sensor sensor = StandIn.Sensor(stub);
                var service = new ChangeSetCaptureService();
                ChangeSet changeSet = null;
                var received = new ManualResetEventSlim();
                service.NewDeviceSettingsReceived += (s, e) => { changeSet = e.CapturedChangeSet; received.Set(); };
                service.StartThreads();
                try
                {
                    service.StartService(sensor);
                    service.ReceiveData = true;
                    StandIn.WaitUntil(() => service.ServiceState == ServiceStateType.SERVICE_RUNNING);
                    StandIn.WaitUntil(() => StandIn.Clients(stub, ServicePortAssignments.ChangeSetSynchChannel) > 0);
                    // Turned off and on again while a receive is still pending.
                    service.ReceiveData = false;
                    service.ReceiveData = true;

                    stub.ChangeValue("Sensor.Components.Imager.Exposure", "250.5");
                    Assert.True(received.Wait(10000));
                    Assert.Equal(ChangeSet.Result.OK, changeSet.Parse());
                    Assert.Equal(1u, changeSet.SynchHeader.ChangeSetIndex);
                    var exposure = (FloatValue)sensor.GetDataValue("Sensor.Components.Imager.Exposure");
                    var strobe = (BooleanValue)sensor.GetDataValue("Sensor.Components.Imager.Strobe");
                    Assert.True(changeSet.UpdateDataValues(new DataValue[] { exposure, strobe }, 0));
                    Assert.Equal(250.5f, exposure.ActualValue);
                    Assert.True(strobe.IsMissing);
                }
                finally
                {
                    service.StopService();
                    service.StopThreads();
                }
            }
        }

        // A device settings change set carries the sequence number of the write it answers; one
        // older than the session's latest write is dropped, 0 is taken whatever the number.
        [Theory]
        [InlineData(0u, true)]
        [InlineData(4u, false)]
        [InlineData(5u, true)]
        public void ChangeSet_OlderThanTheLatestWriteIsDropped(uint sequenceNumber, bool taken)
        {
            using (SensorStub stub = StandIn.Start())
            {
                Sensor sensor = StandIn.Sensor(stub);
                var service = new ChangeSetCaptureService();
                int received = 0;
                service.NewDeviceSettingsReceived += (s, e) => Interlocked.Increment(ref received);
                service.StartThreads();
                try
                {
                    service.StartService(sensor);
                    service.ReceiveData = true;
                    service.ActiveSequenceNumber = 5;
                    StandIn.WaitUntil(() => StandIn.Clients(stub, ServicePortAssignments.ChangeSetSynchChannel) > 0);

                    stub.ChangeValue("Sensor.Components.Imager.Exposure", "250.5", sequenceNumber);
                    stub.ChangeValue("Sensor.Components.Imager.Strobe", "1", 6);
                    StandIn.WaitUntil(() => received >= (taken ? 2 : 1));
                    Thread.Sleep(100);
                    Assert.Equal(taken ? 2 : 1, received);
                }
                finally
                {
                    service.StopService();
                    service.StopThreads();
                }
            }
        }

        // A publish of the inspection log brings each logged inspection, the count taken
        // from the first; an abort notice ends a publish.
        [Fact]
        public void InspectionLogs_PublishBringsEachLogThenAbortIsSeen()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Sensor sensor = StandIn.Sensor(stub);
                stub.FrameNumber = 10;
                var service = new InspectionLogsCaptureService();
                var frames = new System.Collections.Generic.List<uint>();
                service.NewItem += (s, e) => { e.Item.ParseInfoOnly(); lock (frames) frames.Add(e.Item.FrameNumber); };
                service.StartThreads();
                try
                {
                    service.StartService(sensor);
                    StandIn.WaitUntil(() => StandIn.Clients(stub, ServicePortAssignments.InspectionLogChannel) > 0 && service.ServiceState == ServiceStateType.SERVICE_RUNNING);

                    stub.PublishInspectionLogs();
                    StandIn.WaitUntil(() => service.CaptureState == ItemSourceProgressState.FINISHED);
                    Assert.Equal(3, service.ExpectedCount);
                    Assert.Equal(3, service.ReceivedCount);
                    lock (frames)
                        Assert.Equal(new uint[] { 8, 9, 10 }, frames);

                    stub.AbortInspectionLogs();
                    StandIn.WaitUntil(() => service.CaptureState == ItemSourceProgressState.ABORTED);
                }
                finally
                {
                    service.StopService();
                    service.StopThreads();
                }
            }
        }

        // A background teach or preview brings the frame inspected again; abort notices
        // are reported as teach, preview or both.
        [Fact]
        public void BackgroundInspection_ArrivesAndAbortNoticesAreReported()
        {
            using (SensorStub stub = StandIn.Start())
            {
                Sensor sensor = StandIn.Sensor(stub);
                var service = new BackgroundInspectionCaptureService();
                CapturedInspection inspection = null;
                int teachAborts = 0, previewAborts = 0;
                service.BackgroundInspectionReceived += (s, e) => inspection = e.CapturedInspection;
                service.BackgroundTeachAborted += (s, e) => Interlocked.Increment(ref teachAborts);
                service.BackgroundPreviewAborted += (s, e) => Interlocked.Increment(ref previewAborts);
                service.StartThreads();
                try
                {
                    service.StartService(sensor);
                    StandIn.WaitUntil(() => StandIn.Clients(stub, ServicePortAssignments.BackgroundInspectionChannel) > 0 && service.ServiceState == ServiceStateType.SERVICE_RUNNING);

                    stub.InspectInBackground(7);
                    StandIn.WaitUntil(() => inspection != null);
                    Assert.Equal(7u, inspection.FrameNumber);
                    Assert.Equal(CapturedInspection.Result.OK, inspection.Parse());

                    stub.AbortBackground(StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_TEACH_ABORTED);
                    stub.AbortBackground(StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED);
                    StandIn.WaitUntil(() => teachAborts == 2 && previewAborts == 1);
                }
                finally
                {
                    service.StopService();
                    service.StopThreads();
                }
            }
        }

        // The remote screen session receives the screen, sends a cursor and a key event
        // (each answered with the screen again), and a kick-off ends its updates.
        [Fact]
        public void RemoteScreen_ReceivesScreenSendsEventsAndIsKickedOff()
        {
            using (SensorStub stub = StandIn.Start())
            {
                var session = new iVuSessionService();
                var descriptor = new SensorDescriptor { IPAddress = IPv4Address.Parse(stub.Address.ToString()) };
                try
                {
                    session.StartService(descriptor);
                    iVuPEGScreenChannel screen = session.PEGScreenChannel;
                    StandIn.WaitUntil(() => session.ServiceState == ServiceStateType.SERVICE_RUNNING && screen.TotalFramesReceived == 1);
                    byte[] buffer = new byte[1000000];
                    int copied;
                    bool identical;
                    Assert.True(screen.CopyCachedBuffer(buffer, buffer.Length, 0, out copied, out identical));
                    Assert.Equal(StubScreenPort.SCREEN_SIZE_BYTES, copied);

                    // While the cursor is down, each new screen is answered with a move.
                    screen.UpdateCursorEvent(iVuPEGScreenChannel.CursorEventType.DOWN, 10, 20);
                    StandIn.WaitUntil(() => screen.TotalFramesReceived == 2 && stub.ScreenEvents.Count == 2);
                    StandIn.WaitUntil(() => !screen.IsTransmitting);
                    screen.UpdateCursorEvent(iVuPEGScreenChannel.CursorEventType.UP, 10, 20);
                    StandIn.WaitUntil(() => screen.TotalFramesReceived == 3 && !screen.IsTransmitting);
                    Assert.True(screen.SendKeyboardKey(this, 13));
                    StandIn.WaitUntil(() => screen.TotalFramesReceived == 4);
                    lock (stub.ScreenEvents)
                        Assert.Equal(new[] { "cursor 1 10,20", "cursor 2 10,20", "cursor 3 10,20", "key 13" }, stub.ScreenEvents);

                    stub.KickoffScreen(DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_FROM_REMOTE_GUI_FORCED);
                    StandIn.WaitUntil(() => screen.KickoffDetected);
                    Assert.Equal((uint)DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_FROM_REMOTE_GUI_FORCED, screen.KickoffReason);
                }
                finally
                {
                    session.StopService();
                }
                Assert.Equal(ServiceStateType.SERVICE_STOPPED, session.ServiceState);
            }
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection
    {
    }

    /// <summary>
    /// The stand-in sensor for these tests: started on its own loopback address with its own
    /// dictionary (copied beside the tests), and the Sensor the session builds from that dictionary.
    /// </summary>
    internal static class StandIn
    {
        private static int _NextAddress = 20;

        public static string DictionaryPath
        {
            get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(StandIn).Assembly.CodeBase).LocalPath), "Data", "stub-dictionary.xml"); }
        }

        public static SensorStub Start()
        {
            var stub = new SensorStub("127.0.9." + Interlocked.Increment(ref _NextAddress), DictionaryPath);
            stub.Start();
            return stub;
        }

        /// <summary>The Sensor as the session builds it from the served dictionary.</summary>
        public static Sensor Sensor(SensorStub stub, bool isInspectionInputLocked = false)
        {
            DeviceDictionary dictionary = new DeviceDictionaryParser().ParseDictionary(stub.DictionaryXml);
            var descriptor = new SensorDescriptor { IPAddress = IPv4Address.Parse(stub.Address.ToString()) };
            return new Sensor(descriptor, dictionary, LayoutDictionary.Create("<LayoutManager/>"), 752, 480, isInspectionInputLocked, new FeatureFlags());
        }

        public static LogEvent[] Events(SystemDebugLogService service)
        {
            using (var copy = service.GetEventsDispatchedCopy())
                return copy.ToArray();
        }

        public static int Clients(SensorStub stub, int port)
        {
            return stub.CaptureClientCount(port);
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMsec = 10000)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMsec);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "condition not met in time");
                Thread.Sleep(10);
            }
        }
    }
}
