/*
 * Describes a runnable emulator as a sensor descriptor. The base is built from the SensorFamily's
 * product, series and family IDs plus the version text, and the executable file, IP address and
 * availability flag are kept alongside. DoesMatch treats two descriptors as the same emulator when
 * five text fields agree. DefaultFileName proposes a time-stamped file name.
 */
using System;
using System.IO;
using BelveTor.Networking;

namespace BelveTor.Model
{
    // encapsulate the particulars needed to perform a "create emulator", we aren't including the serial number as part of the family ID match

    public class EmulatorDescriptor : BaseSensorDescriptor
    {
        #region Data

        private readonly FileInfo _ExecutableFile;
        private readonly bool _IsAvailable;

        #endregion Data

        #region Constructor

        public EmulatorDescriptor(SensorFamily sensorFamily, FileInfo executableFile, string softwareVersionInfo, IPv4Address ipAddress, bool isAvailable)
            : base(
                  sensorFamily.ProductID,
                  softwareVersionInfo,
                  "",
                  "",
                  "",
                  sensorFamily.SeriesID,
                  sensorFamily.FamilyID)
        {
            SensorFamily = sensorFamily;
            _ExecutableFile = executableFile;
            IPAddress = ipAddress;
            _IsAvailable = isAvailable;
        }

        #endregion Constructor

        #region Methods

        public override bool IsEmulator => true;

        #endregion Methods

        #region Properties

        public SensorFamily SensorFamily { get; }

        public FileInfo ExecutableFile => _ExecutableFile;

        public bool IsAvailable => _IsAvailable;

        #endregion Properties

        #region Access Methods

        /// <summary>
        /// All five comparisons ignore case, so paths or versions that differ only in letter case
        /// still match. The IP address and availability are not compared. A null otherDescriptor
        /// throws NullReferenceException.
        /// </summary>
        public bool DoesMatch(EmulatorDescriptor otherDescriptor)
        {
            if (string.Compare(DeviceType, otherDescriptor.DeviceType, true) == 0 &&
                string.Compare(SoftwareVersion, otherDescriptor.SoftwareVersion, true) == 0 &&
                string.Compare(ExecutableFile.FullName, otherDescriptor.ExecutableFile.FullName, true) == 0 &&
                string.Compare(SeriesID, otherDescriptor.SeriesID, true) == 0 &&
                string.Compare(FamilyID, otherDescriptor.FamilyID, true) == 0)
            {
                return true;
            }
            return false;
        }

        #endregion Access Methods

        #region Overrides

        public override string DefaultFileName()
        {
            // Uses local time to the second. A call at 14:05:09 gives a name ending in
            // _140509.sbk, and two calls within the same second give the same name.
            return string.Format(@"Emulator_{0:yyyyMMdd_HHmmss}.sbk", DateTime.Now);
        }

        #endregion Overrides
    }
}
