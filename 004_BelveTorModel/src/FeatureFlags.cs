/*
 * Turns one stored protocol version number into a set of yes/no feature checks, each true once the
 * version reaches its threshold. SetProtocolVersion has to be called first; every property is
 * evaluated on each read, so later calls take effect at once.
 */
namespace BelveTor.Model
{
    public class FeatureFlags
    {
        #region Fields

        /// <summary>
        /// Stays zero until SetProtocolVersion runs, so every threshold property is false until
        /// then.
        /// </summary>
        private int _ProtocolVersion;

        #endregion

        #region Construction

        public FeatureFlags()
        {
        }

        #endregion

        #region Member Functions

        public void SetProtocolVersion(int protocolVersion)
        {
            // Overwrites any earlier value with no range check.
            _ProtocolVersion = protocolVersion;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Example: version 105 passes the thresholds 102 through 104 and fails 106 and above.
        /// </summary>
        public bool SupportsFeatureIndustrialEthernetMaps { get { return _ProtocolVersion >= 102; } }

        public bool SupportsFeatureGeneralDiscreteOutputs { get { return _ProtocolVersion >= 103; } }

        public bool SupportsLogicTool { get { return _ProtocolVersion >= (103); } }

        public bool SupportsIndividualToolContributeToInspectionPassFail { get { return _ProtocolVersion >= 104; } }

        public bool SupportsIncludingPlaformVersionsInSensorInfo { get { return _ProtocolVersion >= 106; } }

        public bool SupportsMatchResultBufferFull { get { return _ProtocolVersion >= 107; } }

        /// <summary>
        /// Its threshold of 110 is above the 109 of the two properties below, so a version-109
        /// device reports data export and serial port support but not this.
        /// </summary>
        public bool SupportsMeasureTool_2 { get { return _ProtocolVersion >= 110; } }

        public bool SupportsFeatureDataExport { get { return _ProtocolVersion >= 109; } }

        public bool SupportsFeatureSerialPort { get { return _ProtocolVersion >= 109; } }

        public bool SupportsFeatureFTP { get { return _ProtocolVersion >= 112; } }

        public bool SupportsLiveInspectionTrend { get { return _ProtocolVersion >= 115; } }

        public bool SupportsFeatureUserProfiles { get { return _ProtocolVersion >= 116; } }

        /// <summary>
        /// False for every protocol version; unlike the others it ignores _ProtocolVersion.
        /// </summary>
        public bool SupportsMatchInputsSensitivity { get { return false; } }

        public bool SupportsGlobalCRC { get { return _ProtocolVersion >= 117; } }

        public bool SupportsMinHoldReadyTime { get { return _ProtocolVersion >= 119; } }

        public bool SupportsNumDecimalDigitsPrecision { get { return _ProtocolVersion >= 120; } }

        public bool SupportsFeatureImageExportImageType { get { return _ProtocolVersion >= 120; } }

        public bool SupportsFeatureCalibration { get { return _ProtocolVersion >= 121; } }

        public bool SupportsFeatureBlobBoundingBoxPositions { get { return _ProtocolVersion >= 122; } }

        public bool SupportsFeatureInputString { get { return _ProtocolVersion >= 123; } }

        public bool SupportsFeatureFTPFolder { get { return _ProtocolVersion >= 124; } }

        public bool SupportsFeatureMeasureToolRWCConstant { get { return _ProtocolVersion >= 124; } }

        public bool SupportsFeatureModbusUnitID0 { get { return _ProtocolVersion >= 125; } }

        public bool SupportsFeatureInputStringExt { get { return _ProtocolVersion >= 125; } }

        public bool SupportsVMBandwidthLimit { get { return _ProtocolVersion >= 126; } }


        #endregion
    }
}
