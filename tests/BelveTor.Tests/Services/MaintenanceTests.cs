using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.Stubs;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// One stand-in sensor and one dispatcher thread for the whole collection, as the
    /// application service they drive is one per process (a second fixture's stand-in on the
    /// same address and a second dispatcher leave the next class hanging).
    /// </summary>
    [CollectionDefinition("ApplicationService")]
    public class ApplicationServiceCollection : ICollectionFixture<StandInFixture>
    {
    }

    /// <summary>
    /// The maintenance and discovery-side commands of the start program against the stand-in
    /// sensor on 127.0.0.2, each typed as a user would and run on the dispatcher's thread.
    /// </summary>
    [Collection("ApplicationService")]
    public class MaintenanceTests : IDisposable
    {
        private readonly StandInFixture _Fixture;
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "maintenance-tests-" + Guid.NewGuid().ToString("N"));

        public MaintenanceTests(StandInFixture fixture)
        {
            _Fixture = fixture;
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        // After a login, disconnect (the UI's disconnect: ApplicationService.StopService)
        // lets connect start afresh: it reaches the login question again.
        [Fact]
        public void DisconnectThenConnect_ReachesLoginRequiredAgain()
        {
            _Fixture.Connect();
            uint token;
            uint answer = StandInFixture.Call(() => _Fixture.App.AttemptLogin("admin", "admin", StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT, out token));
            Assert.Equal((uint)UserLoginResponseCode.USER_PROFILE_LOGIN_SUCCESSFULLY, answer);
            _Fixture.Connect();
        }

        // A restore followed by a backup gives the same bytes, for an inspection slot and
        // for the device settings; the slot list then holds the restored slot.
        [Fact]
        public void RestoreThenBackup_GivesTheSameBytes()
        {
            _Fixture.Connect();
            byte[] inspection = { 1, 2, 3, 4, 5, 250 };
            byte[] settings = { 9, 8, 7 };
            File.WriteAllBytes(FilePath("insp.bin"), inspection);
            File.WriteAllBytes(FilePath("settings.bin"), settings);

            Assert.StartsWith("slot 3: 6 bytes restored", Run("restore 3 " + FilePath("insp.bin")));
            Assert.StartsWith("slot 3: 6 bytes saved", Run("backup 3 " + FilePath("back.bin")));
            Assert.Equal(inspection, File.ReadAllBytes(FilePath("back.bin")));

            Run("settings-restore " + FilePath("settings.bin"));
            Run("settings-backup " + FilePath("settings-back.bin"));
            Assert.Equal(settings, File.ReadAllBytes(FilePath("settings-back.bin")));

            Assert.Contains("in slot(s): 1, 3", Run("slots"));
        }

        // Mistakes: a slot out of range, an empty slot, slot 0, a missing file or no open
        // channel print an error, and the channel answers the next command.
        [Theory]
        [InlineData("backup 11 out.bin", "slot 11: the sensor sent no inspection")]
        [InlineData("backup 0 out.bin", "invalid inspectionNumber")]
        [InlineData("restore 11 insp.bin", "refused the inspection (INSPECTION_DOWNLOAD_ERROR_PARAM)")]
        [InlineData("restore 2 missing.bin", "no such file")]
        [InlineData("restore-mode maybe", "unknown command")]
        public void Mistakes_PrintAnError_AndTheProgramGoesOn(string command, string error)
        {
            _Fixture.Connect();
            File.WriteAllBytes(FilePath("insp.bin"), new byte[] { 1 });
            string[] words = command.Split(' ');
            if (words.Length == 3)
                words[2] = FilePath(words[2]);

            string output = Run(string.Join(" ", words));
            Assert.StartsWith("error: ", output);
            Assert.Contains(error, output);
            Assert.False(File.Exists(FilePath("out.bin")));
            Assert.Contains("series 'VE Series'", Run("info"));

            StandInFixture.Call(() => _Fixture.App.StopService());
            Assert.Contains("the maintenance channel is not open", Run("slots"));
        }

        // Sensor info, platform list, restore mode, reboot and image upload, each answered
        // from the stand-in's state.
        [Fact]
        public void Info_Platforms_RestoreMode_Reboot_Image()
        {
            _Fixture.Connect();
            SensorStub sensor = _Fixture.Sensor;
            int reboots = sensor.RebootCount;

            Assert.Contains("series 'VE Series', firmware protocol version 115", Run("info"));
            string platforms = Run("platforms");
            Assert.Contains("platform 6020 version 1 (VE WVGA, VE WVGA ID, VE WVGA Vision + ID): supported", platforms);
            Assert.Contains("platform 6050 version 1 (VE 5MP", platforms);
            Assert.Contains("): not supported", platforms);

            Run("restore-mode off");
            Assert.True(sensor.IsInRestoreMode);
            Assert.True(sensor.SkipRestoreUserProfiles);
            Run("reboot");
            Assert.False(sensor.IsInRestoreMode);
            Assert.Equal(reboots + 1, sensor.RebootCount);

            byte[] bitmap = { (byte)'B', (byte)'M', 0, 1, 2, 3 };
            File.WriteAllBytes(FilePath("image.bmp"), bitmap);
            Run("image " + FilePath("image.bmp"));
            Assert.Equal(bitmap, sensor.LastImage);
            Assert.Equal(StandardImportHeader.IMPORT_HEADER_IMAGE_GRAYSCALE_BMP, sensor.LastImageType);
        }

        // Firmware: the manifest is previewed, then the whole file goes up and the status
        // replies come in to the last one (rebooting); a manifest the sensor finds invalid stops
        // the update.
        [Fact]
        public void Firmware_SendsManifestThenUpdate_StatusesToTheEnd()
        {
            _Fixture.Connect();
            var statuses = new List<uint>();
            var rebooting = new ManualResetEventSlim();
            EventHandler<MaintenanceOperationEventArgs> onUpdated = (s, e) =>
            {
                if (e.EventType != MaintenanceOperationEventType.FW_UPDATE_STATUS)
                    return;
                lock (statuses)
                    statuses.Add(e.ExportHeaderType);
                if (e.ExportHeaderType == StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_REBOOTING)
                    rebooting.Set();
            };
            // 32 padding bytes, a checksum, the manifest size, then manifest and payload; the
            // client previews the first size + 4 bytes.
            byte[] firmware = new byte[148];
            BitConverter.GetBytes(60u).CopyTo(firmware, 36);
            File.WriteAllBytes(FilePath("fw.bin"), firmware);
            byte[] bad = (byte[])firmware.Clone();
            BitConverter.GetBytes(8u).CopyTo(bad, 36);
            File.WriteAllBytes(FilePath("bad.bin"), bad);

            _Fixture.App.MaintenanceService.Updated += onUpdated;
            try
            {
                Assert.StartsWith("firmware update of 148 bytes sent", Run("firmware " + FilePath("fw.bin")));
                Assert.True(rebooting.Wait(10000));
            }
            finally
            {
                _Fixture.App.MaintenanceService.Updated -= onUpdated;
            }
            lock (statuses)
                Assert.Equal(new uint[] { 102, 103, 104, 105 }, statuses);
            Assert.Equal(firmware, _Fixture.Sensor.Firmware);

            Assert.StartsWith("error: the sensor refused the manifest of " + FilePath("bad.bin") + " (reply 130)", Run("firmware " + FilePath("bad.bin")));
        }

        // A UDP login with a wrong password is refused, and settings sent without a granted
        // login's token are not applied; with the token they show in the next discovery reply.
        [Fact]
        public void UdpLoginAndSettings_WrongPasswordRefused_SettingsShowInDiscovery()
        {
            var discovery = new SensorNeighborhoodDiscoveryService();
            discovery.RegisterSensorSeriesID(ProductFamily.BANNER_SENSOR_SERIES_VE);
            discovery.SelectedNetworkInterfaces = new[] { new NetworkInterface(IPv4Address.Parse("127.0.0.1"), System.Net.NetworkInformation.OperationalStatus.Up) };
            var answers = new List<SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs>();
            discovery.LoginResponseReceived += (s, e) => { lock (answers) answers.Add((SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs)e); };
            SensorStub sensor = _Fixture.Sensor;
            string name = sensor.Name;
            StandInFixture.Call(() => discovery.IsEnabled = true);
            try
            {
                SensorDescriptor found = Refresh(discovery, () => discovery.DiscoveredSensors.FirstOrDefault(d => d.MACAddress.Text == sensor.MACAddress));
                IPv4Address mask = found.SubNetMask, gateway = IPv4Address.Parse("127.0.0.1");

                discovery.ChangeSensorPropertiesViaUDP(found, "Line7", found.IPAddress, mask, gateway);
                discovery.UserLoginViaUDP(found, "admin", "wrong", StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME);
                var refused = Refresh(discovery, () => { lock (answers) return answers.FirstOrDefault(); });
                Assert.Equal((int)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_FAILED_INCORRECT_PASSWORD, refused.LoginResponse);
                Assert.Equal(0u, refused.LoginToken);
                Assert.Equal(name, found.Name);

                discovery.UserLoginViaUDP(found, "admin", "admin", StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME);
                var granted = Refresh(discovery, () => { lock (answers) return answers.Skip(1).FirstOrDefault(); });
                Assert.Equal((int)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_SUCCESS, granted.LoginResponse);
                Assert.Equal((uint)StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME, granted.RequestId);

                discovery.ChangeSensorPropertiesViaUDP(found, "Line7", found.IPAddress, mask, gateway, granted.RequestId, granted.LoginToken);
                Refresh(discovery, () => found.Name == "Line7" ? found : null);
                Assert.Equal("127.0.0.1", found.GatewayAddress.Text);
            }
            finally
            {
                StandInFixture.Call(() => discovery.IsEnabled = false);
                sensor.Name = name;
            }
        }

        // One descriptor per emulatable family, on loopback, with whether its file is there,
        // the VE ones first, also in a process without an entry assembly (this test runner).
        [Fact]
        public void Emulators_ListedForTheFamilies_WithWhetherTheFileIsPresent()
        {
            var emulators = new EmulatorNeighborhoodDiscoveryService();
            emulators.DiscoverEmulators(ProductFamily.Families);

            Assert.NotEmpty(emulators.EmulatorDescriptors);
            Assert.All(emulators.EmulatorDescriptors, e => Assert.True(e.SensorFamily.IsEmulatable));
            Assert.All(emulators.EmulatorDescriptors, e => Assert.Equal("127.0.0.1", e.IPAddress.Text));
            Assert.All(emulators.EmulatorDescriptors, e => Assert.False(e.IsAvailable));
            Assert.Equal(ProductFamily.Families.Where(f => f.IsEmulatable).Select(f => f.FamilyID).Distinct().OrderBy(f => f),
                         emulators.EmulatorDescriptors.Select(e => e.SensorFamily.FamilyID).Distinct().OrderBy(f => f));
            Assert.Equal(ProductFamily.BANNER_SENSOR_SERIES_VE, emulators.EmulatorDescriptors.First().SeriesID);
            Assert.Equal(ProductFamily.BANNER_SENSOR_SERIES_IVU, emulators.EmulatorDescriptors.Last().SeriesID);

            string output = Run("emulators");
            Assert.Contains(emulators.EmulatorDescriptors.Count + " emulator(s)", output);
            Assert.Contains("VE2_Emulator.exe  missing", output);
        }

        // An inspection log file, written in TOCDataSet's layout, is read back to the
        // captured inspection its inspection-data entry holds (export header, then payload); a
        // file without that entry prints an error.
        [Fact]
        public void InspectionLogFile_IsReadToACapturedInspection()
        {
            byte[] payload = new byte[3000];
            var entry = new MemoryStream();
            new StandardExportHeader(1, 44, 1, StandardExportHeader.PAYLOAD_TYPE_CAPTURED_INSPECTION, 1, 0, (uint)payload.Length).ToStream(new BinaryWriter(entry));
            entry.Write(payload, 0, payload.Length);
            WriteLog(FilePath("good.ilg"), PayloadType.NEXTGEN_INSPECTION_DATA, entry.ToArray());
            WriteLog(FilePath("other.ilg"), PayloadType.NEXTGEN_SENSOR_INFO, new byte[4]);

            using (var reader = new BinaryReader(File.OpenRead(FilePath("good.ilg"))))
                Assert.Equal(3000u, _Fixture.App.MaintenanceService.ProcessLogFile(reader));
            Assert.Contains("captured inspection of 3000 bytes read", Run("ilg " + FilePath("good.ilg")));
            Assert.StartsWith("error: ", Run("ilg " + FilePath("other.ilg")));
        }

        // Ports the sensor's own services, well-known ports and industrial protocols use are
        // refused with the reason; others up to 65535 are fine.
        [Theory]
        [InlineData(80u, false, TextKey.IDS_SystemSettingsError_IpAddressPort_WellKnown)]
        [InlineData(2222u, false, TextKey.IDS_SystemSettingsError_IpAddressPort_Semi)]
        [InlineData(38512u, false, TextKey.IDS_SystemSettingsError_ConflictAnotherVS)]
        [InlineData(38535u, true, TextKey.IDS_CommonText_Empty)]
        [InlineData(70000u, false, TextKey.IDS_SystemSettingsError_IpAddressPort_Limit)]
        public void Port_CheckedWithItsReason(uint port, bool expected, TextKey expectedKey)
        {
            TextKey key;
            Assert.Equal(expected, _Fixture.App.VESensorSessionService.IsPortNumberOkToUse(port, out key));
            Assert.Equal(expectedKey, key);
            string output = Run("port " + port);
            Assert.Contains(expected ? "can be used" : "cannot be used: " + LocalizationConverter.ConvertTextKey(expectedKey), output);
        }

        #region Helpers

        private string FilePath(string name)
        {
            return Path.Combine(_Folder, name);
        }

        /// <summary>Types one command line into the start program and returns what it printed.</summary>
        private string Run(string line)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                StandInFixture.Call(() => BelveTor.Program.Run(line));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Sends discovery broadcasts until the stand-in's replies give a result.</summary>
        private T Refresh<T>(SensorNeighborhoodDiscoveryService discovery, Func<T> result) where T : class
        {
            for (int i = 0; i < 50; i++)
            {
                StandInFixture.Call(() => discovery.ForceRefresh());
                Thread.Sleep(100);
                T value = result();
                if (value != null)
                    return value;
            }
            throw new TimeoutException("no discovery reply gave the result");
        }

        private static void WriteLog(string path, PayloadType entryType, byte[] data)
        {
            var log = new TOCDataSet(PayloadType.NEXTGEN_INSPECTION_LOG, 1);
            log.AddEntry(PayloadType.NEXTGEN_SENSOR_INFO, 1, 0, new byte[] { 1, 2, 3, 4 });
            log.AddEntry(entryType, 1, 0, data);
            using (var writer = new BinaryWriter(File.Create(path)))
                log.Write(writer);
        }

        #endregion
    }
}
