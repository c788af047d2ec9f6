/*
 * Builds status blocks in the sensor's layout and checks that DeviceStatus.FromStream decodes them
 * and refuses lengths it does not know before reading any byte. It also checks that
 * ActiveInspectionCRCChanged is raised only when the CRC changes while the active slot stays the
 * same. In the CRC test one DeviceStatus is fed several blocks in a row, so it carries the
 * previous slot and CRC from one read to the next.
 */
using System;
using System.IO;
using BelveTor.Model.Common;
using Xunit;

namespace BelveTor.Tests
{
    public class DeviceStatusTests
    {
        // A status block in the sensor's layout (type 25 payload): version 5, 872 bytes.
        static byte[] StatusBlock(uint slot, uint crc, ushort kickoff)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // The sections add up to 872 bytes: 4 + 20 + 12 + 172 + 8 + 20 + 88 + 4 + 508 + 36.
            // The first test checks this against the version-4 size constant.
            w.Write((ushort)5); w.Write((ushort)872);
            w.Write(10u); w.Write(2u); w.Write(0u); w.Write(0u); w.Write(0u);  // passed, failed, missed, logs, directory
            w.Write((ushort)1); w.Write(new byte[10]);                           // ready, error, online, trigger, pending, IOs
            w.Write(new byte[32 + 4 + 2 + 30 + 2 + 30 + 4 + 24 + 36 + 8]);       // IO states .. live inspections
            w.Write(new byte[6]); w.Write(kickoff);                              // teach, changes, inspection, kick-off
            // Frame number 77 and rate 12.5 follow a zero uint, then come the slot and CRC under
            // test.
            w.Write(0u); w.Write(77u); w.Write(12.5f); w.Write(slot); w.Write(crc);
            w.Write(new byte[12 + 12 + 8 + 52 + 4]);                             // log limits .. custom string end
            w.Write(0x102u);                                                     // calibration state
            w.Write(0u); w.Write(new byte[4 + 500]);                             // trend (unchanged)
            w.Write(new byte[16 + 16]); w.Write(99u);                            // CRCs, uptime, hour count
            return ms.ToArray();
        }

        static bool Read(DeviceStatus status, byte[] block)
        {
            return status.FromStream(new BinaryReader(new MemoryStream(block)), block.Length);
        }

        [Fact]
        public void FromStream_DecodesStatusBlockAndKickoffReason()
        {
            var status = new DeviceStatus();
            byte[] block = StatusBlock(3, 0x1234, 31);
            Assert.Equal(DeviceStatus.STRUCTURE_SIZE_BYTES_VERSION_4, block.Length);

            Assert.True(Read(status, block));

            Assert.Equal(10u, status.TotalPassed);
            Assert.Equal((ushort)1, status.ReadyState);
            Assert.Equal(77u, status.ActiveFrameNumber);
            Assert.Equal(12.5f, status.InspectionRatePerSecond);
            Assert.Equal(3u, status.ActiveInspectionSlotNumber);
            Assert.Equal((uint)DeviceStatus.SensorCalibrationState.CALIBRATION_STATE_ON_PREVIEW_MODE_SUCCESS, status.CalibrationState);
            Assert.Equal(99u, status.DeviceHourCount);
            // The kick-off value 31 written by StatusBlock must come back as this member of
            // KickoffReasonType.
            Assert.Equal(DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_FROM_REMOTE_GUI_CREDENTIALS,
                (DeviceStatus.KickoffReasonType)status.KickoffRequest);
        }

        [Theory]
        [InlineData(327)]
        public void FromStream_RejectsUnknownSizesWithoutReading(int length)
        {
            var status = new DeviceStatus();
            var stream = new MemoryStream(new byte[length]);
            // 327 is not a size FromStream accepts, so it returns false and the stream position
            // stays at 0.
            Assert.False(status.FromStream(new BinaryReader(stream), length));
            Assert.Equal(0, stream.Position);
        }

        [Fact]
        public void FromStream_RaisesCrcChangedOnlyForSameSlot()
        {
            var status = new DeviceStatus();
            int raised = 0;
            status.ActiveInspectionCRCChanged += (s, e) => raised++;
            Read(status, StatusBlock(3, 1, 0));
            // The first read only sets the slot and CRC to compare against, so any event it raised
            // is not counted.
            raised = 0;

            Read(status, StatusBlock(3, 2, 0));   // same slot, new CRC
            Assert.Equal(1, raised);
            // Slot 4 with a new CRC raises nothing, so the count stays at 1.
            Read(status, StatusBlock(4, 3, 0));   // other slot
            Assert.Equal(1, raised);
        }
    }
}
