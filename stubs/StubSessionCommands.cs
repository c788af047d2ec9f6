// Stand-in for the sensor's methods run through the command channel ("execute ID args" and, for a
// background teach or preview, "executebg FRAME ID args"): each acts on the stand-in's state and
// publishes what the sensor would on its capture channels.
using System;
using System.Collections.Generic;
using System.Linq;

using BelveTor.Model.Common;

namespace BelveTor.Stubs
{
    public partial class SensorStub
    {
        /// <summary>The tools of the active inspection, by type name, in order.</summary>
        public readonly List<string> Tools = new List<string> { "Camera" };

        /// <summary>Every screen event the remote screen channel took, in order.</summary>
        public readonly List<string> ScreenEvents = new List<string>();

        internal void AddScreenEvent(string screenEvent)
        {
            lock (ScreenEvents)
                ScreenEvents.Add(screenEvent);
        }

        /// <summary>Ends the open remote screen session with a kick-off notice.</summary>
        public void KickoffScreen(DeviceStatus.KickoffReasonType reason)
        {
            StubScreenPort.Kickoff(this, (uint)reason);
        }

        /// <summary>
        /// Runs a method: "execute ID args" or "executebg FRAME ID args" (args follow the ID,
        /// each after a space). Answers as the command channel does.
        /// </summary>
        public string Execute(string op, string args)
        {
            string[] words = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            uint frame = 0;
            if (op == "executebg" && words.Length > 0 && uint.TryParse(words[0], out frame))
                words = words.Skip(1).ToArray();
            if (words.Length == 0)
                return "ERROR Missing ID\r\n";

            string id = words[0];
            // A tool's command names its instance ("<n>") before the arguments.
            string[] arguments = words.Skip(1).Where(w => !(w.StartsWith("<") && w.EndsWith(">"))).Select(Unwrap).ToArray();
            lock (Values)
            {
                if (!Values.ContainsKey(id))
                    return "ERROR Unknown ID " + id + "\r\n";
            }

            if (op == "executebg")
            {
                // A background teach or preview inspects the frozen frame again.
                InspectInBackground(frame != 0 ? frame : FrameNumber);
                return "OK\r\n";
            }

            switch (id.Substring(id.LastIndexOf('.') + 1))
            {
                case "TriggerImmediate":
                    Trigger();
                    break;
                case "PushToClient":
                    PublishInspectionLogs();
                    break;
                case "AbortPublish":
                    AbortInspectionLogs();
                    break;
                case "ChangeByNumber":
                    ActiveSlot = ushort.Parse(arguments[0]);
                    InspectionName = "Inspection" + ActiveSlot;
                    AddDebugLogEntry("Product change to slot " + ActiveSlot);
                    break;
                case "AddTool":
                    Tools.Add(arguments[0]);
                    AddDebugLogEntry("Tool added: " + arguments[0]);
                    break;
                case "RemoveTool":
                    int index = int.Parse(arguments[0]);
                    if (index < 0 || index >= Tools.Count)
                        return "ERROR No tool " + index + "\r\n";
                    Tools.RemoveAt(index);
                    AddDebugLogEntry("Tool removed: " + index);
                    break;
                case "UpdateSettings":
                    SetValue("Sensor.Communications.Ethernet.IPAddress", arguments[0]);
                    SetValue("Sensor.Communications.Ethernet.SubnetMask", arguments[1]);
                    SetValue("Sensor.Communications.Ethernet.Gateway", arguments[2]);
                    AddDebugLogEntry("Ethernet settings: " + string.Join(" ", arguments));
                    break;
                case "Reboot":
                    KickoffRequest = (ushort)DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_REBOOT_FROM_USER;
                    AddDebugLogEntry("Reboot requested");
                    break;
                case "Reset" when id.StartsWith("Sensor.System.Logs.Debug."):
                    ClearDebugLog();
                    break;
                case "Reset" when id.StartsWith("Sensor.System.Configuration."):
                    lock (Values)
                    {
                        foreach (KeyValuePair<string, string> initial in ReadInitialValues(DictionaryXml))
                            Values[initial.Key] = initial.Value;
                    }
                    StartCapturePortsValues();
                    AddDebugLogEntry("Configuration reset");
                    break;
            }
            return "OK\r\n";
        }

        private void SetValue(string id, string value)
        {
            lock (Values)
            {
                if (Values.ContainsKey(id))
                    Values[id] = value;
            }
        }

        /// <summary>Strings and string arguments come as {NNNNNNN:text}; the text is kept.</summary>
        internal static string Unwrap(string value)
        {
            if (value.Length >= 10 && value[0] == '{' && value[8] == ':' && value[value.Length - 1] == '}')
                return value.Substring(9, value.Length - 10);
            return value;
        }
    }
}
