/*
 * Gives the console its session commands and prints the session's events as they come. RunSession
 * matches the command word and argument count, makes one call on the connected VE session, and
 * Sent then prints the request handler's sequence number. HookSession wires the session's events
 * and turns change sets on whenever a Sensor appears. Inspect keeps the inspection it took last in
 * _Inspection and hands it back on the next call, so each call gets only a newer one. The screen
 * commands share _Screen, an iVu session made by the first "screen"; tap and key need it running
 * and poll its frame count through WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.Services.SystemDebugLog;

namespace BelveTor
{
    /// <summary>
    /// The VE session's commands and capture channels: each command is one call of the session
    /// (or of the capture service it holds) with what comes back printed; the remote screen
    /// commands run an iVu session of their own with the connected sensor.
    /// </summary>
    public static partial class Program
    {
        /// <summary>
        /// Starts with a separator, so it reads as a continuation of a longer usage line; keep it
        /// in step with the cases in RunSession.
        /// </summary>
        private const string SESSION_HELP =
            " | snap | teach TOOL | product-change SLOT | tool-add TYPE | tool-remove N | ethernet IP MASK GATEWAY | reboot-sensor" +
            " | config-reset | inspect | logs | debuglog | status | emulate FOLDER|off | screen | screen-tap X Y | screen-key CODE";

        /// <summary>How long a screen command waits for the sensor's answer.</summary>
        private static readonly TimeSpan SCREEN_WAIT = TimeSpan.FromSeconds(3);

        /// <summary>The live inspection taken last, handed back with the next take.</summary>
        private static CapturedInspection _Inspection;

        /// <summary>The remote screen session (iVu), made by the first screen command.</summary>
        private static iVuSessionService _Screen;

        /// <summary>
        /// The handlers are added and never removed, so calling this twice prints each event twice.
        /// </summary>
        private static void HookSession(ApplicationService application)
        {
            VESessionService session = application.VESensorSessionService;
            // As the session's view does with each Sensor: change sets are taken as soon as their
            // channel is up (each stop clears that), and the inspection taken last goes with it.
            session.PropertyChanged += (s, e) =>
            {
                // PropertyChanged is raised for every property of the session; only a change of
                // Sensor matters here.
                if (e.PropertyName != "Sensor")
                    return;
                if (session.Sensor != null)
                    session.ReceiveChangeSets = true;
                else
                    _Inspection = null;
            };
            // Every change set received is printed with the values it updated, through
            // PrintChangeSet.
            session.NewDeviceSettingsReceived += (s, e) => PrintChangeSet(session, e.NewChangeSet);
            session.LiveDeviceStatusService.KickoffEvent += (s, e) => Console.WriteLine("kick-off reported by the sensor: " + e.KickoffReason);
            session.InspectionLogsCaptureService.NewItem += (s, e) =>
            {
                // Only the item's info is parsed, ahead of reading its frame number and pass/fail
                // below.
                e.Item.ParseInfoOnly();
                // Shows progress against the expected count, for example "inspection log 3/10"
                // while ten are expected.
                Console.WriteLine("inspection log {0}/{1}: frame {2}, {3}", session.InspectionLogsCaptureService.ReceivedCount,
                                  session.InspectionLogsCaptureService.ExpectedCount, e.Item.FrameNumber, PassFail(e.Item));
            };
            session.SystemDebugLogService.LogCleared += () => Console.WriteLine("debug log cleared by the sensor");
            session.BackgroundInspectionReceived += (s, e) => Console.WriteLine("background inspection: frame {0}, {1}", e.CapturedInspection.FrameNumber, PassFail(e.CapturedInspection));
            session.BackgroundTeachAborted += (s, e) => Console.WriteLine("background teach aborted");
            session.BackgroundPreviewAborted += (s, e) => Console.WriteLine("background preview aborted");
        }

        /// <summary>
        /// Runs the command if it is one of these; false when it is not.
        /// </summary>
        private static bool RunSession(string[] words)
        {
            // The when guards tie each word to its argument count, so a known word with the wrong
            // count falls through to false just as an unknown word does. A number that does not
            // parse throws out of here; for example "teach -1" fails in uint.Parse with an
            // OverflowException. The caller must pass at least one word.
            switch (words[0])
            {
                // Session() throws before anything is sent when there is no Sensor, and Sent calls
                // it again to read the sequence number.
                case "snap" when words.Length == 1: Session().Snap(); Sent("snap"); return true;
                case "teach" when words.Length == 2: Session().Teach(uint.Parse(words[1])); Sent("teach"); return true;
                case "product-change" when words.Length == 2: Session().ProductChange(ushort.Parse(words[1])); Sent("product change"); return true;
                case "tool-add" when words.Length == 2: Session().AddTool(words[1]); Sent("tool add"); return true;
                case "tool-remove" when words.Length == 2: Session().RemoveTool(int.Parse(words[1])); Sent("tool remove"); return true;
                case "ethernet" when words.Length == 4:
                    // The callback prints once the settings are taken, while Sent prints as soon
                    // as this call returns.
                    Session().EthernetSettingsUpdate(words[1], words[2], words[3], () => Console.WriteLine("ethernet settings taken"));
                    Sent("ethernet settings");
                    return true;
                case "reboot-sensor" when words.Length == 1: Session().RebootSensor(() => Console.WriteLine("reboot taken")); Sent("reboot"); return true;
                case "config-reset" when words.Length == 1: Session().ConfigurationReset(() => Console.WriteLine("configuration reset taken")); Sent("configuration reset"); return true;
                case "inspect" when words.Length == 1: Inspect(); return true;
                case "logs" when words.Length == 1: Logs(); return true;
                case "debuglog" when words.Length == 1: DebugLog(); return true;
                case "status" when words.Length == 1: Status(); return true;
                case "emulate" when words.Length == 2: Emulate(words[1]); return true;
                case "screen" when words.Length == 1: Screen(); return true;
                case "screen-tap" when words.Length == 3: ScreenTap(ushort.Parse(words[1]), ushort.Parse(words[2])); return true;
                case "screen-key" when words.Length == 2: ScreenKey(ushort.Parse(words[1])); return true;
            }
            // False lets the caller try its other command sets with the same words.
            return false;
        }

        /// <summary>The VE session, once it has built its Sensor.</summary>
        private static VESessionService Session()
        {
            VESessionService session = _Application.VESensorSessionService;
            if (session.Sensor == null)
                throw new InvalidOperationException("no session sensor (connect, then session)");
            return session;
        }

        private static void Sent(string what)
        {
            // The sequence number is read after the request was handed over.
            Console.WriteLine("{0}: handed to the session's request handler (sequence {1})", what, Session().RequestHandlerService.SequenceNumber);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms until the condition holds or SCREEN_WAIT (three seconds) has
            // passed. It returns the same way in both cases, so callers print the counts they see
            // afterwards rather than assume success.
            DateTime deadline = DateTime.Now + SCREEN_WAIT;
            while (!condition() && DateTime.Now < deadline)
                Thread.Sleep(20);
        }

        /// <summary>Prints the newest live inspection: pass/fail and the results it holds.</summary>
        private static void Inspect()
        {
            VESessionService session = Session();
            LiveInspectionCaptureService capture = session.InspectionCaptureService;

            bool inputsChanged = false;
            // A null result means nothing newer than the inspection passed in.
            CapturedInspection inspection = session.GetNextPendingCapturedInspection(_Inspection, ref inputsChanged);
            if (inspection == null)
            {
                Console.WriteLine("no new inspection (last frame received: {0})", capture.LastReceivedFrameNumber);
                return;
            }
            // Kept so the next Inspect passes it back and gets only a later one. HookSession
            // clears it when the Sensor goes.
            _Inspection = inspection;
            Console.WriteLine("frame {0}: {1}, slot {2} '{3}'", inspection.FrameNumber, PassFail(inspection), inspection.SlotNumber, inspection.InspectionName);
            // Every value of the sensor's set is offered to the inspection's outputs. Only those
            // that UpdateValueFromOutputs reports true for are printed, with their updated value.
            foreach (DataValue value in session.Sensor.DataValueSet.ValueSet.Items.Where(v => inspection.UpdateValueFromOutputs(v, 0)))
                Console.WriteLine("  {0} = {1}", value.TextID, value);
        }

        private static string PassFail(CapturedInspection inspection)
        {
            // Any nonzero status counts as pass; only 0 prints "fail".
            return inspection.PassFailStatus != 0 ? "pass" : "fail";
        }

        /// <summary>Asks the sensor to publish its inspection logs; they print as they arrive.</summary>
        private static void Logs()
        {
            VESessionService session = Session();
            InspectionLogsCaptureService logs = session.InspectionLogsCaptureService;
            session.PublishInspectionLogs();
            Sent("publish inspection logs");
            // These counts are the ones at the time of the request; the logs themselves print from
            // the NewItem handler in HookSession as they arrive.
            Console.WriteLine("inspection logs: {0} of {1} received ({2})", logs.ReceivedCount, logs.ExpectedCount, logs.CaptureState);
        }

        /// <summary>Prints the system debug log's events with their text.</summary>
        private static void DebugLog()
        {
            VESessionService session = Session();
            SystemDebugLogService log = session.SystemDebugLogService;
            // Prints from a copy of the dispatched events, which the using block disposes when
            // done.
            using (var events = log.GetEventsDispatchedCopy())
            {
                Console.WriteLine("system debug log ({0}): {1} event(s)", log.ServiceState, events.Count);
                foreach (var logEvent in events)
                    Console.WriteLine("  {0}", logEvent);
            }
        }

        /// <summary>Prints the decoded live device status.</summary>
        private static void Status()
        {
            VESessionService session = Session();
            LiveDeviceStatusService status = session.LiveDeviceStatusService;
            // Totals, ready state and kick-off request come from the raw status; frame, slot and
            // rate come from the service's decoded values.
            DeviceStatus raw = status.RawDeviceStatus;
            Console.WriteLine("status ({0}, {1} update(s)): passed {2}, failed {3}, frame {4}, slot {5}, {6} inspections/s, ready {7}, kick-off request {8}",
                              status.ServiceState, status.TotalUpdates, raw.TotalPassed, raw.TotalFailed, status.ActiveFrameNumber,
                              status.ActiveInspectionSlotNumber, status.InspectionRatePerSecond, raw.ReadyState, raw.KickoffRequest);
        }

        /// <summary>
        /// Image emulation, as its view set it: the folder, the connected sensor's image size,
        /// bits per pixel and colour as the constraints, then emulation on; "off" switches it off.
        /// </summary>
        private static void Emulate(string folder)
        {
            // The folder is checked before Session(), so a missing folder is reported even with no
            // sensor. Because "off" is matched literally, a folder named off cannot be emulated
            // through this command.
            if (folder != "off" && !Directory.Exists(folder))
                throw new DirectoryNotFoundException("no such folder: " + folder);
            VESessionService session = Session();
            ImageLoader loader = session.ImageLoader;
            if (folder == "off")
            {
                loader.EmulationEnabled = false;
                Console.WriteLine("image emulation off");
                return;
            }
            // The constraints are the connected sensor's own image limits, bits per pixel and
            // colour support.
            int width = session.FOVMaximumWidth, height = session.FOVMaximumHeight, bits = session.BitsPerPixelValue.ActualValue;
            bool colour = session.SupportsColorValue.ActualValue;
            loader.WatchedImageFolder = folder;
            loader.SetImageConstraints(width, height, bits, colour);
            // Enabled last, after the folder and constraints are in place.
            loader.EmulationEnabled = true;
            Console.WriteLine("image emulation on: {0} ({1} x {2}, {3} bits per pixel, colour {4})", folder, width, height, bits, colour);
        }

        private static void PrintChangeSet(VESessionService session, ChangeSet changeSet)
        {
            Sensor sensor = session.Sensor;
            // The index prints even when the Sensor has already gone; the values need one.
            Console.WriteLine("change set {0} from the sensor", changeSet.SynchHeader.ChangeSetIndex);
            if (sensor == null)
                return;
            foreach (DataValue value in sensor.DataValueSet.ValueSet.Items)
            {
                // Each value is offered on its own in a one-element array. It prints only if the
                // change set updated it and it is not missing.
                if (changeSet.UpdateDataValues(new[] { value }, 0) && !value.IsMissing)
                    Console.WriteLine("  {0} = {1}", value.TextID, value);
            }
        }

        /// <summary>
        /// Opens the remote screen session with the connected sensor, or reports on it: the screen
        /// buffers received, and a kick-off, which ends it.
        /// </summary>
        private static void Screen()
        {
            // Made once and kept, so a stopped or aborted session is restarted on the same object.
            if (_Screen == null)
                _Screen = new iVuSessionService();
            iVuPEGScreenChannel channel = _Screen.PEGScreenChannel;
            // A stopped or aborted session is started again. A running one is checked for a
            // kick-off. Any other state falls through to the report.
            if (_Screen.ServiceState == ServiceStateType.SERVICE_STOPPED || _Screen.ServiceState == ServiceStateType.SERVICE_ABORTED)
            {
                if (_Descriptor == null)
                    throw new InvalidOperationException("no sensor (connect ADDRESS first)");
                // The screen session gets a fresh descriptor holding only the connected sensor's
                // IP, parsed from its text.
                _Screen.StartService(new SensorDescriptor { IPAddress = IPv4Address.Parse(_Descriptor.IPAddress.Text) });
                // Waits up to three seconds for the first screen before reporting.
                WaitFor(() => channel.TotalFramesReceived > 0);
            }
            else if (channel.KickoffDetected)
            {
                // The raw reason is cast to the kick-off enum so its name prints.
                Console.WriteLine("screen session kicked off by the sensor (reason {0}): ending it", (DeviceStatus.KickoffReasonType)channel.KickoffReason);
                _Screen.StopService();
                Console.WriteLine("screen session: " + _Screen.ServiceState);
                return;
            }

            byte[] buffer = new byte[1000000];
            int bytes;
            bool identical;
            // bytes receives how much of the cached screen was copied into the buffer; that size
            // is what gets printed.
            channel.CopyCachedBuffer(buffer, buffer.Length, 0, out bytes, out identical);
            Console.WriteLine("screen session {0}: {1} screen(s) received, last {2} bytes", _Screen.ServiceState, channel.TotalFramesReceived, bytes);
        }

        /// <summary>Touches the remote screen at a point (cursor down, then up).</summary>
        private static void ScreenTap(ushort x, ushort y)
        {
            iVuPEGScreenChannel channel = ScreenChannel();
            // Frame counts are measured from here. For example, with before at 10, the DOWN waits
            // for screen 11 and the UP for screen 12. If a screen does not come within three
            // seconds, the next step runs anyway.
            int before = channel.TotalFramesReceived;
            channel.UpdateCursorEvent(iVuPEGScreenChannel.CursorEventType.DOWN, x, y);
            WaitFor(() => !channel.IsTransmitting && channel.TotalFramesReceived > before);
            channel.UpdateCursorEvent(iVuPEGScreenChannel.CursorEventType.UP, x, y);
            WaitFor(() => !channel.IsTransmitting && channel.TotalFramesReceived > before + 1);
            Console.WriteLine("tapped {0},{1}: {2} screen(s) received", x, y, channel.TotalFramesReceived);
        }

        private static void ScreenKey(ushort key)
        {
            iVuPEGScreenChannel channel = ScreenChannel();
            int before = channel.TotalFramesReceived;
            // The key goes as the numeric code typed, then up to three seconds are allowed for a
            // new screen.
            channel.SendKeyboardKey(null, key);
            WaitFor(() => channel.TotalFramesReceived > before);
            Console.WriteLine("key {0} sent: {1} screen(s) received", key, channel.TotalFramesReceived);
        }

        private static iVuPEGScreenChannel ScreenChannel()
        {
            // Tap and key need a running screen session, opened with "screen"; any other state
            // throws here.
            if (_Screen == null || _Screen.ServiceState != ServiceStateType.SERVICE_RUNNING)
                throw new InvalidOperationException("no screen session (screen first)");
            return _Screen.PEGScreenChannel;
        }
    }
}
