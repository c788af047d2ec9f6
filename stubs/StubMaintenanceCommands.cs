// Stand-in for the sensor's maintenance operations on its maintenance channel (TCP 38512): the
// inspection slots (slot list, backup = download, restore = upload), the device settings, the
// compatible platform list, restore mode, reboot, image upload and firmware update. It keeps what
// is uploaded, so a restore followed by a backup gives the same bytes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using BelveTor.Model.MemoryCore;

namespace BelveTor.Stubs
{
    public partial class SensorStub
    {
        #region Maintenance state

        /// <summary>The inspection slots are 1 to SlotCount; any other slot gets the bad-parameter reply.</summary>
        public int SlotCount = 10;

        /// <summary>The inspection stored in each slot, as uploaded (the stand-in does not read it).</summary>
        public readonly Dictionary<ushort, byte[]> Inspections = new Dictionary<ushort, byte[]>
        {
            { 1, Encoding.ASCII.GetBytes("stand-in inspection, slot 1") }
        };

        /// <summary>The device settings block, as uploaded.</summary>
        public byte[] DeviceSettings = Encoding.ASCII.GetBytes("stand-in device settings");

        /// <summary>The platforms whose inspections the sensor accepts: ID, first and last version.</summary>
        public readonly List<uint[]> Platforms = new List<uint[]> { new uint[] { 6020, 1, 1 }, new uint[] { 6000, 1, 1 } };

        /// <summary>Set by the restore-mode request; a reboot clears it.</summary>
        public bool IsInRestoreMode;

        /// <summary>The restore-mode request's flag: the user profiles are not restored.</summary>
        public bool SkipRestoreUserProfiles;

        /// <summary>Counts reboot requests and completed firmware updates.</summary>
        public int RebootCount;

        /// <summary>The last image uploaded (BMP or raw) and its request type.</summary>
        public byte[] LastImage;
        public ushort LastImageType;

        /// <summary>The last firmware update stream received.</summary>
        public byte[] Firmware;

        /// <summary>Pause between the status replies of a firmware update, as a device takes its time.</summary>
        public int FirmwareStatusPauseMsec = 50;

        #endregion
    }

    public partial class StubMaintenancePort
    {
        /// <summary>
        /// Answers the maintenance operations; false for any other request type, which the
        /// caller answers. Each reply is one export header, with a payload where data goes back.
        /// </summary>
        private bool AnswerMaintenance(ushort payloadType, byte[] union, byte[] payload, Stream stream)
        {
            SensorStub sensor = _Sensor;
            ushort slot = BitConverter.ToUInt16(union, 0);
            byte[] reply;

            lock (sensor)
            {
                if (payloadType == StandardImportHeader.IMPORT_HEADER_DOWNLOAD_INSPECTION_SLOT_LIST)
                {
                    ushort[] slots = sensor.Inspections.Keys.OrderBy(s => s).ToArray();
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(ms);
                    writer.Write((uint)slots.Length);
                    foreach (ushort s in slots)
                        writer.Write((uint)s);
                    reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_INSPECTION_SLOT_LIST, 1, ms.ToArray());
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_COMPATIBLE_PLATFORM_VERSION_LIST)
                {
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(ms);
                    writer.Write(1u);
                    writer.Write((uint)(12 + 12 * sensor.Platforms.Count));
                    writer.Write((uint)sensor.Platforms.Count);
                    foreach (uint[] platform in sensor.Platforms)
                        foreach (uint field in platform)
                            writer.Write(field);
                    reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_COMPATIBLE_PLATFORM_VERSION_LIST, 1, ms.ToArray());
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_DOWNLOAD_INSPECTION)
                {
                    byte[] inspection;
                    if (slot < 1 || slot > sensor.SlotCount)
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_BAD_PARAMETER, slot);
                    else if (!sensor.Inspections.TryGetValue(slot, out inspection))
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_NO_SUCH_INSPECTION, slot);
                    else
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_INSPECTION_DEFINITION, slot, inspection);
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_UPLOAD_INSPECTION)
                {
                    if (slot < 1 || slot > sensor.SlotCount || payload.Length == 0)
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_BAD_PARAMETER, slot);
                    else
                    {
                        sensor.Inspections[slot] = payload;
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_UPLOAD_COMPLETE, slot);
                    }
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_DOWNLOAD_DEVICE_SETTINGS)
                {
                    reply = sensor.DeviceSettings == null || sensor.DeviceSettings.Length == 0
                        ? SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD_ERROR, 0)
                        : SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD, 1, sensor.DeviceSettings);
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_UPLOAD_DEVICE_SETTINGS)
                {
                    if (payload.Length == 0)
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD_ERROR, 0);
                    else
                    {
                        sensor.DeviceSettings = payload;
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD, 0);
                    }
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_ENTER_RESTORE_MODE)
                {
                    sensor.IsInRestoreMode = true;
                    sensor.SkipRestoreUserProfiles = BitConverter.ToUInt32(union, 0) != 0;
                    reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_UPLOAD_COMPLETE, 0);
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_REBOOT)
                {
                    sensor.IsInRestoreMode = false;
                    sensor.RebootCount++;
                    reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_UPLOAD_COMPLETE, 0);
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_IMAGE_GRAYSCALE_BMP || payloadType == StandardImportHeader.IMPORT_HEADER_IMAGE_GRAYSCALE_RAW)
                {
                    bool isBitmap = payload.Length > 2 && payload[0] == 'B' && payload[1] == 'M';
                    if (payload.Length == 0 || (payloadType == StandardImportHeader.IMPORT_HEADER_IMAGE_GRAYSCALE_BMP && !isBitmap))
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_BAD_PARAMETER, 0);
                    else
                    {
                        sensor.LastImage = payload;
                        sensor.LastImageType = payloadType;
                        reply = SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_UPLOAD_COMPLETE, 0);
                    }
                }
                else if (payloadType == StandardImportHeader.IMPORT_FIRMWARE_UPDATE_MANIFEST_PREVIEW)
                {
                    // The client sends the file's first bytes: 32 padding, a 4-byte checksum, the
                    // manifest size, and the manifest up to that size plus 4.
                    bool isManifest = payload.Length >= 40 && BitConverter.ToUInt32(payload, 36) + 4 == payload.Length;
                    reply = SensorStub.ExportFrame(isManifest ? StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_VALID_UPGRADING : StandardExportHeader.EXPORT_HEADER_FW_UPDATE_MANIFEST_PREFIX_INVALID, 0);
                }
                else if (payloadType == StandardImportHeader.IMPORT_FIRMWARE_UPDATE_MANIFEST_AND_PAYLOAD || payloadType == StandardImportHeader.IMPORT_FIRMWARE_UPDATE_MANIFEST_WITH_RESET)
                {
                    sensor.Firmware = payload;
                    sensor.RebootCount++;
                    reply = null;
                }
                else
                {
                    return false;
                }
            }

            if (reply != null)
            {
                stream.Write(reply, 0, reply.Length);
                return true;
            }

            // The update runs through its status replies; the last one (rebooting) ends it.
            ushort[] statuses =
            {
                StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_UPLOADING, StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_VERIFYING,
                StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_STORING, StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_REBOOTING
            };
            for (int i = 0; i < statuses.Length; i++)
            {
                byte[] status = SensorStub.ExportFrame(statuses[i], (uint)(i + 1));
                stream.Write(status, 0, status.Length);
                Thread.Sleep(sensor.FirmwareStatusPauseMsec);
            }
            return true;
        }
    }
}
