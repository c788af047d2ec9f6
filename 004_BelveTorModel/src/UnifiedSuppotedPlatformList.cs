/*
 * Parses and queries a list of supported platform IDs with inclusive version ranges. FromStream
 * reads three 32-bit header values (version, size, count) and then count records, each holding an
 * ID, a first version and a last version, using BinaryReader's little-endian reads.
 * IsPlatformSupported scans the records for a matching ID whose range contains the version.
 * IsPlatformSupportedRaw first normalizes unset values through SensorFamily.
 * SetToDefault2MPGrayscale builds a fallback list for platforms 6000 and 6010.
 */
using System;
using System.IO;
using System.Collections.Generic;
using BelveTor.Model.Values;

namespace BelveTor.Model
{
    public class SupportedPlatformNode{
        public uint PlatformID      { get { return _platformID; }}
        public uint PlatformVersionStart { get { return _platformVersionStart; } }
        public uint PlatformVersionEnd { get { return _platformVersionEnd; } }

        private uint _platformID;
        private uint _platformVersionStart;
        private uint _platformVersionEnd;

        public SupportedPlatformNode(uint PlatformId, uint PlatformVerStart, uint PlatformVerEnd){
            _platformID = PlatformId;
            _platformVersionStart = PlatformVerStart;
            _platformVersionEnd = PlatformVerEnd;
        }
        /// <summary>
        /// Twelve bytes per record: three 32-bit values.
        /// </summary>
        public static uint size(){
            return 12;
        }
    }
    //this class will read a byte array and parse the PlatformList information according to SENSMAN
    //DeviceReader use it to validate the current device platform
    public class CompatiblePlatformAndVersionInfo{
        uint version;
        uint size;
        uint count;

        public bool IsReady { get; set; } // this is used to indicate the list is valid or not.

        List<SupportedPlatformNode> validPlatformList; 

        public CompatiblePlatformAndVersionInfo(){
            validPlatformList = new List<SupportedPlatformNode>();
            IsReady = false;
        }

        /// <summary>
        /// Normalizes first, so (0, 0) is checked as (6000, 1).
        /// </summary>
        public bool IsPlatformSupportedRaw(uint argPlatformID, uint argPlatformVersion) {
            SensorFamily.HackUnsettedPlatformIDAndVersion(ref argPlatformID, ref argPlatformVersion);
            return IsPlatformSupported(argPlatformID, argPlatformVersion);
        }

        public bool IsPlatformSupported(uint argPlatformID, uint argPlatformVersion){
            foreach (SupportedPlatformNode node in validPlatformList)
            {
                if (node.PlatformID == argPlatformID)
                {
                    // Both ends are inclusive: a start of 1 and an end of 3 accept versions 1, 2
                    // and 3.
                    if (argPlatformVersion >= node.PlatformVersionStart && argPlatformVersion <= node.PlatformVersionEnd)
                    {
                        return true;
                    }
                }
            }
            // An empty list gives false, as before any list has been loaded.
            return false;
        }

        public bool FromStream(ByteArrayValue PlatformListValue){
            var platformListBytes = PlatformListValue.ActualValue.ToArray();
            // Empty input returns false and leaves IsReady unchanged.
            if (platformListBytes.Length == 0){
                return false;
            }

            return FromStream(new MemoryStream(platformListBytes));
        }

        public bool FromStream(Stream stream){ 
            BinaryReader reader = new BinaryReader(stream);
            // Counts only the bytes after the stream's current position.
            var readableBytes = reader.BaseStream.Length - reader.BaseStream.Position;
            if (readableBytes == 0) {
                return false;
            }
            version = reader.ReadUInt32();
            size = reader.ReadUInt32();
            count = reader.ReadUInt32();

            // The stated count must fit in the bytes available. For example, a count of 2 needs 12
            // * 2 + 12 = 36 readable bytes.
            if (SupportedPlatformNode.size() * count + 3 * sizeof(UInt32) > readableBytes) {
                return false;
            }

            // Records are appended, so entries loaded earlier stay in the list.
            for (UInt32 i = 0; i < count; i++){
                uint platformID = reader.ReadUInt32();
                uint platformVerStart = reader.ReadUInt32();
                uint platformVerEnd = reader.ReadUInt32();
                this.validPlatformList.Add(new SupportedPlatformNode(platformID, platformVerStart, platformVerEnd));
            }
            // IsReady becomes true only after a complete parse.
            IsReady = true;
            return true;
        }


        /// <summary>
        /// Accepts only version 1 of platforms 6000 and 6010. size is computed from the list's
        /// count after these adds, which is 12 + 2 * 12 = 36 when the list was empty.
        /// </summary>
        public void SetToDefault2MPGrayscale(){
            this.version = 0x1;
            this.count = 2;
            this.validPlatformList.Add(new SupportedPlatformNode(SensorFamily.BANNER_SENSOR_PLATFORM_6000.ID, 0x1, 0x1));
            this.validPlatformList.Add(new SupportedPlatformNode(SensorFamily.BANNER_SENSOR_PLATFORM_6010.ID, 0x1, 0x1));
            this.size = 3 * sizeof(UInt32) + (uint)(validPlatformList.Count * SupportedPlatformNode.size());
            IsReady = true;
        }
    }
}
