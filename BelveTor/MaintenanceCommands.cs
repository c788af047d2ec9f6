/*
 * Adds the maintenance and discovery commands to the console program. RunMaintenance matches the
 * first word together with the word count, parses the arguments and calls one helper per command.
 * Helpers that need the sensor's channel get it through Maintenance(), which throws while the
 * channel is closed, and file arguments are checked by ExistingFile. Failures are thrown as
 * exceptions whose messages Run prints. Two pieces of state are shared: _UdpLoginToken, set by the
 * login-answer handler that HookMaintenance attaches and read by NetSet, and the descriptor chosen
 * by connect, which picks the UDP target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Networking;
using BelveTor.Services;

namespace BelveTor
{
    /// <summary>
    /// The maintenance and discovery-side commands: each is one call of the real service (the
    /// maintenance channel that connect opened, sensor and emulator discovery, the session
    /// service's port check) with its result printed.
    /// </summary>
    public static partial class Program
    {
        /// <summary>
        /// Each entry starts with " | ", so the text continues the command list of the main help
        /// string it is appended to.
        /// </summary>
        private const string MAINTENANCE_HELP =
            " | info | slots | platforms | backup SLOT FILE | restore SLOT FILE | settings-backup FILE | settings-restore FILE" +
            " | restore-mode on|off | reboot | image FILE | firmware FILE | udplogin USER PASSWORD | netset NAME=VALUE..." +
            " | emulators | ilg FILE | port N";

        /// <summary>How long the firmware command waits for the sensor's answer to the manifest.</summary>
        private static readonly TimeSpan FIRMWARE_PREVIEW_WAIT = TimeSpan.FromSeconds(5);

        /// <summary>The token of the last UDP login granted, sent with the next netset.</summary>
        private static uint _UdpLoginToken;

        /// <summary>
        /// Called once from Hook at startup. The handlers stay attached for the program's life, so
        /// firmware status lines print even while Firmware waits on its own handler.
        /// </summary>
        private static void HookMaintenance(ApplicationService application)
        {
            application.MaintenanceService.Updated += (s, e) =>
            {
                if (e.EventType == MaintenanceOperationEventType.FW_UPDATE_STATUS || e.EventType == MaintenanceOperationEventType.FW_UPDATE_PREVIEW_OK || e.EventType == MaintenanceOperationEventType.FW_UPDATE_ERROR)
                    Console.WriteLine("firmware: {0} (reply {1}, {2})", e.EventType, e.ExportHeaderType, e.ExportProgressCount);
            };
            application.SensorNeighborhoodDiscoveryService.LoginResponseReceived += (s, e) =>
            {
                // The cast assumes the discovery service raises this event with its login event
                // args. Any other args type would throw inside the handler.
                var answer = (SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs)e;
                // Only a granted login replaces the token. After a refusal, the last granted token
                // (or 0) is still what netset sends.
                if (answer.LoginResponse == (int)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_SUCCESS)
                    _UdpLoginToken = answer.LoginToken;
                Console.WriteLine("udp login answer from {0}: {1} ({2}), token {3}", answer.MacAddress,
                                  answer.LoginResponse == (int)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_SUCCESS ? "granted" : "refused", answer.LoginResponse, answer.LoginToken);
            };
        }

        /// <summary>
        /// Runs the command if it is one of these; false when it is not.
        /// </summary>
        private static bool RunMaintenance(string[] words)
        {
            // Run calls this only with at least one word. A known command with the wrong word
            // count matches no case and returns false. For example, "backup 3" is then tried as a
            // session command and reported as unknown.
            switch (words[0])
            {
                case "info" when words.Length == 1: Info(); return true;
                case "slots" when words.Length == 1: Slots(); return true;
                case "platforms" when words.Length == 1: Platforms(); return true;
                // ushort.Parse throws on text such as "70000" or "a1". Run catches it and prints
                // the message.
                case "backup" when words.Length == 3: Backup(ushort.Parse(words[1]), words[2]); return true;
                case "restore" when words.Length == 3: Restore(ushort.Parse(words[1]), words[2]); return true;
                case "settings-backup" when words.Length == 2: SettingsBackup(words[1]); return true;
                case "settings-restore" when words.Length == 2: SettingsRestore(words[1]); return true;
                // Only the exact lowercase words "on" and "off" match.
                case "restore-mode" when words.Length == 2 && (words[1] == "on" || words[1] == "off"): RestoreMode(words[1] == "on"); return true;
                case "reboot" when words.Length == 1: Maintenance().RebootSensor(); Console.WriteLine("reboot requested"); return true;
                case "image" when words.Length == 2: Image(words[1]); return true;
                case "firmware" when words.Length == 2: Firmware(words[1]); return true;
                // A missing password is sent as an empty string.
                case "udplogin" when words.Length == 2 || words.Length == 3: UdpLogin(words[1], words.Length == 3 ? words[2] : ""); return true;
                // Every word after "netset" is one NAME=VALUE assignment.
                case "netset" when words.Length >= 2: NetSet(words.Skip(1)); return true;
                case "emulators" when words.Length == 1: Emulators(); return true;
                case "ilg" when words.Length == 2: InspectionLog(words[1]); return true;
                case "port" when words.Length == 2: Port(uint.Parse(words[1])); return true;
            }
            return false;
        }

        /// <summary>The maintenance service, when connect has opened its channel.</summary>
        private static MaintenanceService Maintenance()
        {
            MaintenanceService maintenance = ApplicationService.Instance.MaintenanceService;
            // Every command that needs the channel passes through this check, so none of them
            // reaches the service before connect has opened it.
            if (maintenance.ServiceState != ServiceStateType.SERVICE_RUNNING)
                throw new InvalidOperationException("the maintenance channel is not open (connect ADDRESS first)");
            return maintenance;
        }

        private static string ExistingFile(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("no such file: " + path);
            return path;
        }

        private static void Info()
        {
            SensorInfo2 info = Maintenance().DownloadSensorInfoFromSensor();
            Console.WriteLine("sensor info: series '{0}', firmware protocol version {1}", info.Series, info.FirmwareProtocolVersion);
        }

        private static void Slots()
        {
            List<uint> slots = Maintenance().DownloadInspectionSlotListFromSensor();
            // A missing list is treated as an error rather than printed as zero slots.
            if (slots == null)
                throw new InvalidOperationException("the sensor sent no slot list");
            // For example, three slots 1, 4 and 7 print as "3 inspection(s), in slot(s): 1, 4, 7".
            Console.WriteLine("{0} inspection(s), in slot(s): {1}", slots.Count, string.Join(", ", slots));
        }

        /// <summary>
        /// Prints, for each platform of the known families, whether the sensor's list accepts
        /// its inspections.
        /// </summary>
        private static void Platforms()
        {
            CompatiblePlatformAndVersionInfo platforms = Maintenance().DownloadCompatibleInspectionPlatformListFromSensor();
            if (platforms == null || !platforms.IsReady)
                throw new InvalidOperationException("the sensor sent no platform list");
            // Anonymous-type equality groups families by the pair (PlatformID, PlatformVersion).
            // Two families on platform 5 version 2 therefore print one line that names both.
            foreach (var platform in ProductFamily.Families.GroupBy(f => new { f.PlatformID, f.PlatformVersion }))
            {
                Console.WriteLine("  platform {0} version {1} ({2}): {3}", platform.Key.PlatformID, platform.Key.PlatformVersion,
                                  string.Join(", ", platform.Select(f => f.FamilyID).Distinct()),
                                  platforms.IsPlatformSupported(platform.Key.PlatformID, platform.Key.PlatformVersion) ? "supported" : "not supported");
            }
        }

        private static void Backup(ushort slot, string path)
        {
            byte[] inspection = Maintenance().DownloadInspectionFromSensor(slot);
            if (inspection == null)
                throw new InvalidOperationException("slot " + slot + ": the sensor sent no inspection");
            // WriteAllBytes replaces any existing file at the path.
            File.WriteAllBytes(path, inspection);
            Console.WriteLine("slot {0}: {1} bytes saved to {2}", slot, inspection.Length, path);
        }

        private static void Restore(ushort slot, string path)
        {
            // The file is checked and read before the channel is, so a missing file is reported
            // even when the channel is closed.
            byte[] inspection = File.ReadAllBytes(ExistingFile(path));
            MaintenanceOperationEventType answer = Maintenance().UploadInspectionToSensor(slot, inspection);
            // Any answer other than SUCCESS counts as a refusal and is named in the message.
            if (answer != MaintenanceOperationEventType.SUCCESS)
                throw new InvalidOperationException("slot " + slot + ": the sensor refused the inspection (" + answer + ")");
            Console.WriteLine("slot {0}: {1} bytes restored from {2}", slot, inspection.Length, path);
        }

        private static void SettingsBackup(string path)
        {
            byte[] settings = Maintenance().DownloadDeviceSettingsFromSensor();
            if (settings == null)
                throw new InvalidOperationException("the sensor sent no device settings");
            File.WriteAllBytes(path, settings);
            Console.WriteLine("device settings: {0} bytes saved to {1}", settings.Length, path);
        }

        private static void SettingsRestore(string path)
        {
            byte[] settings = File.ReadAllBytes(ExistingFile(path));
            // No answer is checked here. The line prints once the upload call returns.
            Maintenance().UploadDeviceSettingsToSensor(settings);
            Console.WriteLine("device settings: {0} bytes restored from {1}", settings.Length, path);
        }

        /// <summary>
        /// Enters restore mode; on|off tells whether the user profiles are restored too (the
        /// request's flag is "skip restoring user profiles").
        /// </summary>
        private static void RestoreMode(bool restoreUserProfiles)
        {
            // The request's flag is negated: "on" sends false for skipping the user profiles.
            Maintenance().EnterRestoreMode(!restoreUserProfiles);
            Console.WriteLine("restore mode entered, user profiles restored too: {0}", restoreUserProfiles ? "on" : "off");
        }

        /// <summary>A .bmp file goes up as a BMP image, any other file as raw image bytes.</summary>
        private static void Image(string path)
        {
            MaintenanceService maintenance = Maintenance();
            // The extension compare ignores case, so "LOGO.BMP" also goes up as a BMP.
            if (Path.GetExtension(ExistingFile(path)).Equals(".bmp", StringComparison.OrdinalIgnoreCase))
                maintenance.SendBmpToSensor(path);
            else
            {
                byte[] image = File.ReadAllBytes(path);
                // The whole file is sent, from offset 0 for its full length.
                maintenance.SendRawImageToSensor(image, 0, (uint)image.Length);
            }
            Console.WriteLine("image {0} sent", path);
        }

        /// <summary>
        /// Sends the file's manifest; when the sensor finds it valid (upgrading or downgrading),
        /// sends the whole update, whose status replies are printed as they come.
        /// </summary>
        private static void Firmware(string path)
        {
            MaintenanceService maintenance = Maintenance();
            FileInfo file = new FileInfo(ExistingFile(path));
            // Set by the handler, which may run on whichever thread raises Updated. The wait on
            // answered orders the write before the read below.
            uint answer = 0;
            var answered = new ManualResetEventSlim();
            EventHandler<MaintenanceOperationEventArgs> onUpdated = (s, e) =>
            {
                // Only the preview verdicts end the wait. Plain status replies keep it waiting.
                if (e.EventType == MaintenanceOperationEventType.FW_UPDATE_PREVIEW_OK || e.EventType == MaintenanceOperationEventType.FW_UPDATE_ERROR)
                {
                    answer = e.ExportHeaderType;
                    answered.Set();
                }
            };
            // The handler is attached before the manifest is sent, so a reply that comes back at
            // once is not missed.
            maintenance.Updated += onUpdated;
            try
            {
                maintenance.FWUpdateSendManifest(file);
                // Waits at most FIRMWARE_PREVIEW_WAIT (5 seconds). A timeout throws, and nothing
                // more is sent.
                if (!answered.Wait(FIRMWARE_PREVIEW_WAIT))
                    throw new InvalidOperationException("no answer to the manifest of " + path + " (a file without a manifest is not sent)");
            }
            finally
            {
                // Detached on every path, so later firmware events do not reach this call's
                // handler. HookMaintenance's printer still sees them.
                maintenance.Updated -= onUpdated;
            }
            // Only a valid-upgrading or valid-downgrading reply goes on. An error reply lands here
            // and throws with its number.
            if (answer != StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_VALID_UPGRADING && answer != StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_VALID_DOWNGRADING)
                throw new InvalidOperationException("the sensor refused the manifest of " + path + " (reply " + answer + ")");
            maintenance.ContinueFWUpdate(false, file);
            Console.WriteLine("firmware update of {0} bytes sent", file.Length);
        }

        /// <summary>
        /// The sensor UDP requests go to: the one connect chose, else the only one discovered.
        /// </summary>
        private static SensorDescriptor UdpTarget()
        {
            SensorDescriptor[] sensors = ApplicationService.Instance.SensorNeighborhoodDiscoveryService.DiscoveredSensors.ToArray();
            // After connect, the target is the discovered sensor matching the chosen one by MAC or
            // by IP text. Without connect, a target exists only when exactly one sensor has been
            // discovered.
            SensorDescriptor target = _Descriptor != null
                ? sensors.FirstOrDefault(d => d.MACAddress.DoesMatch(_Descriptor.MACAddress) || d.IPAddress.Text == _Descriptor.IPAddress.Text)
                : sensors.Length == 1 ? sensors[0] : null;
            if (target == null)
                throw new InvalidOperationException(sensors.Length == 0 ? "no sensor discovered yet (discover)" : "several sensors discovered: connect ADDRESS picks one");
            return target;
        }

        private static void UdpLogin(string user, string password)
        {
            SensorDescriptor target = UdpTarget();
            // The request only goes out here. The answer arrives later through the
            // LoginResponseReceived handler, which stores the token.
            ApplicationService.Instance.SensorNeighborhoodDiscoveryService.UserLoginViaUDP(target, user, password, StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME);
            Console.WriteLine("udp login sent to {0}; the answer comes with its next discovery reply", target.MACAddress);
        }

        /// <summary>
        /// NAME is Name, IP, NetMask or Gateway; the others keep what discovery reports. The token
        /// of a granted UDP login goes with it.
        /// </summary>
        private static void NetSet(IEnumerable<string> assignments)
        {
            SensorDescriptor target = UdpTarget();
            string name = target.Name;
            // Starts from what discovery reports, so any field not assigned is sent back
            // unchanged.
            IPv4Address ip = target.IPAddress, netMask = target.SubNetMask, gateway = target.GatewayAddress;
            foreach (string assignment in assignments)
            {
                // eq > 0 requires a non-empty name, so "=x" or a bare "ip" gets an empty key and
                // is rejected by the default case.
                int eq = assignment.IndexOf('=');
                string key = eq > 0 ? assignment.Substring(0, eq).ToLowerInvariant() : "";
                // Everything after the first '=' is the value, so "name=a=b" sets the name "a=b".
                string value = eq > 0 ? assignment.Substring(eq + 1) : "";
                // Keys were lowered, so "IP", "Ip" and "ip" all match. A parse or key error throws
                // before anything is sent.
                switch (key)
                {
                    case "name": name = value; break;
                    case "ip": ip = IPv4Address.Parse(value); break;
                    case "netmask": netMask = IPv4Address.Parse(value); break;
                    case "gateway": gateway = IPv4Address.Parse(value); break;
                    default: throw new ArgumentException("'" + assignment + "' is not NAME=VALUE with NAME one of Name, IP, NetMask, Gateway");
                }
            }
            // With no granted token (0), the request id is 0 too. After a granted login with token
            // 1234, the login header and 1234 go with the settings.
            uint requestId = _UdpLoginToken != 0 ? StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME : 0u;
            ApplicationService.Instance.SensorNeighborhoodDiscoveryService.ChangeSensorPropertiesViaUDP(target, name, ip, netMask, gateway, requestId, _UdpLoginToken);
            Console.WriteLine("settings sent to {0}: Name={1} IP={2} NetMask={3} Gateway={4} (discover shows what the sensor applied)", target.MACAddress, name, ip, netMask, gateway);
        }

        private static void Emulators()
        {
            EmulatorNeighborhoodDiscoveryService emulators = ApplicationService.Instance.EmulatorNeighborhoodDiscoveryService;
            // Discovery runs first, so the list below is the one it just filled.
            emulators.DiscoverEmulators(ProductFamily.Families);
            Console.WriteLine("{0} emulator(s)", emulators.EmulatorDescriptors.Count);
            foreach (EmulatorDescriptor emulator in emulators.EmulatorDescriptors)
            {
                Console.WriteLine("  {0} ({1})  {2}  {3}", emulator.SensorFamily.FamilyID, emulator.DeviceType, emulator.ExecutableFile.FullName,
                                  emulator.IsAvailable ? "present, version " + emulator.SoftwareVersion : "missing");
            }
        }

        private static void InspectionLog(string path)
        {
            // Uses the maintenance service without the Maintenance() check, so a log file can be
            // read without an open channel. The using closes the file once it has been processed.
            using (BinaryReader reader = new BinaryReader(File.OpenRead(ExistingFile(path))))
            {
                uint length = ApplicationService.Instance.MaintenanceService.ProcessLogFile(reader);
                Console.WriteLine("{0}: captured inspection of {1} bytes read", path, length);
            }
        }

        private static void Port(uint port)
        {
            TextKey message;
            // The service fills message through the out parameter. The "can be used" format has no
            // {1}, so on success the converted text is not shown.
            bool isOk = ApplicationService.Instance.VESensorSessionService.IsPortNumberOkToUse(port, out message);
            Console.WriteLine(isOk ? "port {0}: can be used" : "port {0}: cannot be used: {1}", port, LocalizationConverter.ConvertTextKey(message));
        }
    }
}
