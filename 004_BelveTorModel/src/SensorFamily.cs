/*
 * Describes a sensor family as an immutable record of identifiers, platform ID and version,
 * emulator file location, maximum field-of-view size and an emulatable flag, all checked in the
 * constructor. It also keeps a fixed table of eight known platform IDs, each tied to a model code,
 * which IsValidPlatformID and LookupPlatformIdentifier consult. Static helpers replace an unknown
 * platform ID with the 6000 platform and a zero version with 1. This lets
 * CompatiblePlatformAndVersionInfo test support for devices that report unset values.
 * PlatformIdentifier pairs an ID with a model string and can turn an eight-character model into a
 * generic form.
 */
using System;
using BelveTor.Model;


namespace BelveTor.Model {
    public class SensorFamily {
        /// <summary>
        /// Model codes compared by IsVEEmulator and tied to platforms below; only some of them
        /// appear in the platform table.
        /// </summary>
        public const string BANNER_SENSOR_MODEL_IVUTG = "IVUTG";
        public const string BANNER_SENSOR_MODEL_IVUTC = "IVUTC";
        public const string BANNER_SENSOR_MODEL_IVUBCR = "IVUBCR";
        public const string BANNER_SENSOR_MODEL_VE200G1A = "VE200G1A";
        public const string BANNER_SENSOR_MODEL_VE200G1B = "VE200G1B";
        public const string BANNER_SENSOR_MODEL_VE200G1C = "VE200G1C";
        public const string BANNER_SENSOR_MODEL_VE201G1A = "VE201G1A";
        public const string BANNER_SENSOR_MODEL_VE201G1B = "VE201G1B";
        public const string BANNER_SENSOR_MODEL_VE201G1C = "VE201G1C";
        public const string BANNER_SENSOR_MODEL_VE202G1A = "VE202G1A";
        public const string BANNER_SENSOR_MODEL_VE202G1B = "VE202G1B";
        public const string BANNER_SENSOR_MODEL_VE202G1C = "VE202G1C";
        public const string BANNER_SENSOR_MODEL_VE202G2A = "VE202G2A";
        public const string BANNER_SENSOR_MODEL_VE205G1A = "VE205G1A";
        public const string BANNER_SENSOR_MODEL_VE205G1B = "VE205G1B";
        public const string BANNER_SENSOR_MODEL_VE205G1C = "VE205G1C";

        #region Private Member Variables
        /// <summary>
        /// Set once in the constructor and exposed through read-only properties.
        /// </summary>
        private readonly string _FamilyID;
        private readonly string _SeriesID;
        private readonly string _DefaultInstanceID;
        private readonly UInt32 _PlatformID;
        private readonly UInt32 _PlatformVersion;
        private readonly string _Model;
        private readonly string _ProductID;
        private readonly string _TypeID;
        private readonly string _EmulatorRelativePath;
        private readonly string _EmulatorFileName;
        private readonly UInt16 _MaxFOVWidth;
        private readonly UInt16 _MaxFOVHeight;
        private readonly bool _IsEmulatable;
        #endregion

        /// <summary>
        /// The known platforms; IsValidPlatformID, LookupPlatformIdentifier and
        /// HackUnsettedPlatformID all rely on this same set of IDs.
        /// </summary>
        public static readonly PlatformIdentifier BANNER_SENSOR_PLATFORM_5000 = new PlatformIdentifier(5000, BANNER_SENSOR_MODEL_IVUTG);
        public static readonly PlatformIdentifier BANNER_SENSOR_PLATFORM_5010 = new PlatformIdentifier(5010, BANNER_SENSOR_MODEL_IVUBCR);
        public static readonly PlatformIdentifier BANNER_SENSOR_PLATFORM_5020 = new PlatformIdentifier(5020, BANNER_SENSOR_MODEL_IVUTC);

        public static readonly PlatformIdentifier BANNER_SENSOR_PLATFORM_6000 = new PlatformIdentifier(6000, BANNER_SENSOR_MODEL_VE202G1A);
        public static readonly PlatformIdentifier BANNER_SENSOR_PLATFORM_6010 = new PlatformIdentifier(6010, BANNER_SENSOR_MODEL_VE202G2A);
        public static readonly PlatformIdentifier BANNER_SENSOR_PLATFORM_6020 = new PlatformIdentifier(6020, BANNER_SENSOR_MODEL_VE200G1A);
        public static readonly PlatformIdentifier BANNER_SENSOR_PLATFORM_6030 = new PlatformIdentifier(6030, BANNER_SENSOR_MODEL_VE201G1A);
        public static readonly PlatformIdentifier BANNER_SENSOR_PLATFORM_6050 = new PlatformIdentifier(6050, BANNER_SENSOR_MODEL_VE205G1A);

        /// <summary>
        /// Normalizes the ID and the version independently; for example, (0, 0) becomes (6000, 1),
        /// and (6010, 3) is left as it is.
        /// </summary>
        public static void HackUnsettedPlatformIDAndVersion(ref UInt32 argPlatformID, ref UInt32 argPlatformVersion) {
            HackUnsettedPlatformID(ref argPlatformID);
            HackUnsettedPlatformVersion(ref argPlatformVersion);
        }

        /// <summary>
        /// Any ID outside the table, including 0, is replaced by the 6000 platform's ID; known IDs
        /// are unchanged.
        /// </summary>
        public static void HackUnsettedPlatformID(ref UInt32 argPlatformID) {
            if (!IsValidPlatformID(argPlatformID)) {
                argPlatformID = BANNER_SENSOR_PLATFORM_6000.ID;
            }
        }

        /// <summary>
        /// Only 0 is replaced, with 1; every nonzero version is kept.
        /// </summary>
        public static void HackUnsettedPlatformVersion(ref UInt32 argPlatformVersion) {
            if (!IsValidPlatformVersion(argPlatformVersion)) {
                argPlatformVersion = 1;
            }
        }

        /// <summary>
        /// Every string except typeID must be non-null and non-empty; typeID may be empty but not
        /// null. Each numeric argument must be nonzero. isEmulatable defaults to true.
        /// </summary>
        public SensorFamily(string familyID, string seriesID, string defaultInstanceID,
            UInt32 platformID, UInt32 platformVersion, string model, string productID, string typeID,
            string emulatorRelativePath, string emulatorFileName,
            UInt16 maxFOVWidth, UInt16 maxFOVHeight, bool isEmulatable = true) {
            // we don't need a description of the device since it's unique per-device

            if (familyID == null) {
                throw new ArgumentNullException("familyID");
            }
            if (familyID.Length <= 0) {
                // The reported parameter name is the literal "familyID.Length"; the other length
                // checks follow the same pattern.
                throw new ArgumentOutOfRangeException("familyID.Length");
            }
            if (seriesID == null) {
                throw new ArgumentNullException("seriesID");
            }
            if (seriesID.Length <= 0) {
                throw new ArgumentOutOfRangeException("seriesID.Length");
            }
            if (defaultInstanceID == null) {
                throw new ArgumentNullException("defaultInstanceID");
            }
            if (defaultInstanceID.Length <= 0) {
                throw new ArgumentOutOfRangeException("defaultInstanceID.Length");
            }
            // The type is unsigned, so only 0 fails this test.
            if (platformID <= 0) {
                throw new ArgumentOutOfRangeException("platformID");
            }
            if (platformVersion <= 0) {
                throw new ArgumentOutOfRangeException("platformVersion");
            }
            if (model == null) {
                throw new ArgumentNullException("model");
            }
            if (model.Length <= 0) {
                throw new ArgumentOutOfRangeException("model.Length");
            }
            if (productID == null) {
                throw new ArgumentNullException("productID");
            }
            if (productID.Length <= 0) {
                throw new ArgumentOutOfRangeException("productID.Length");
            }
            // Unlike the other strings, typeID has no length check.
            if (typeID == null) {
                throw new ArgumentNullException("typeID");
            }
            if (emulatorRelativePath == null) {
                throw new ArgumentNullException("emulatorRelativePath");
            }
            if (emulatorRelativePath.Length <= 0) {
                throw new ArgumentOutOfRangeException("emulatorRelativePath.Length");
            }
            if (emulatorFileName == null) {
                throw new ArgumentNullException("emulatorFileName");
            }
            if (emulatorFileName.Length <= 0) {
                throw new ArgumentOutOfRangeException("emulatorFileName.Length");
            }
            // Unsigned 16-bit, so only a width of 0 is rejected; the same applies to the height.
            if (maxFOVWidth <= 0) {
                throw new ArgumentOutOfRangeException("maxFOVWidth");
            }
            if (maxFOVHeight <= 0) {
                throw new ArgumentOutOfRangeException("maxFOVHeight");
            }
            this._FamilyID = familyID;
            this._SeriesID = seriesID;
            this._DefaultInstanceID = defaultInstanceID;
            this._PlatformID = platformID;
            this._PlatformVersion = platformVersion;
            this._Model = model;
            this._ProductID = productID;
            this._TypeID = typeID;
            this._EmulatorRelativePath = emulatorRelativePath;
            this._EmulatorFileName = emulatorFileName;
            this._MaxFOVWidth = maxFOVWidth;
            this._MaxFOVHeight = maxFOVHeight;
            this._IsEmulatable = isEmulatable;
        }

        // starting point for generating accessor code by selecting all lines in the class which define members
        // and invoking regex editor command with expression:
        // re \t+private readonly\s((string)|([A-Za-z0-9_]+))\s_([A-Za-z0-9_]+);\s+#\d+:\s(.*)\r
        // replace with:
        // \r\n\t\tpublic \2 \4 {\r\n\t\t\tget {\r\n\t\t\t\treturn this._\4;\r\n\t\t\t}\r\n\t\t}
        #region C# class wrapper accessor code

        #region Accessor methods
        public string FamilyID {
            get {
                return this._FamilyID;
            }
        }

        public string SeriesID {
            get {
                return this._SeriesID;
            }
        }

        public string DefaultInstanceID {
            get {
                return this._DefaultInstanceID;
            }
        }

        public UInt32 PlatformID {
            get {
                return this._PlatformID;
            }
        }

        public UInt32 PlatformVersion {
            get {
                return this._PlatformVersion;
            }
        }

        public string Model {
            get {
                return this._Model;
            }
        }

        public string ProductID {
            get {
                return this._ProductID;
            }
        }

        public string TypeID {
            get {
                return this._TypeID;
            }
        }

        public string EmulatorRelativePath {
            get {
                return this._EmulatorRelativePath;
            }
        }

        public string EmulatorFileName {
            get {
                return this._EmulatorFileName;
            }
        }

        public UInt16 MaxFOVWidth {
            get {
                return this._MaxFOVWidth;
            }
        }

        public UInt16 MaxFOVHeight {
            get {
                return this._MaxFOVHeight;
            }
        }

        public bool IsEmulatable {
            get {
                return this._IsEmulatable;
            }
        }

        #endregion
        #endregion
        /// <summary>
        /// Returns the shared table instance when PlatformID matches; otherwise it returns a new
        /// instance with the placeholder model "VExxxxxx".
        /// </summary>
        private PlatformIdentifier LookupPlatformIdentifier {
            get {
                if (this.PlatformID == BANNER_SENSOR_PLATFORM_5000.ID)
                    return BANNER_SENSOR_PLATFORM_5000;
                if (this.PlatformID == BANNER_SENSOR_PLATFORM_5010.ID)
                    return BANNER_SENSOR_PLATFORM_5010;
                if (this.PlatformID == BANNER_SENSOR_PLATFORM_5020.ID)
                    return BANNER_SENSOR_PLATFORM_5020;
                if (this.PlatformID == BANNER_SENSOR_PLATFORM_6000.ID)
                    return BANNER_SENSOR_PLATFORM_6000;
                if (this.PlatformID == BANNER_SENSOR_PLATFORM_6010.ID)
                    return BANNER_SENSOR_PLATFORM_6010;
                if (this.PlatformID == BANNER_SENSOR_PLATFORM_6020.ID)
                    return BANNER_SENSOR_PLATFORM_6020;
                if (this.PlatformID == BANNER_SENSOR_PLATFORM_6030.ID)
                    return BANNER_SENSOR_PLATFORM_6030;
                if (this.PlatformID == BANNER_SENSOR_PLATFORM_6050.ID)
                    return BANNER_SENSOR_PLATFORM_6050;
                // else
                return new PlatformIdentifier(this.PlatformID, "VExxxxxx");
            }
        }

        //return true if the platform id is valid.
        #region Other Members
        public static bool IsValidPlatformID(UInt32 id) {
            // The same eight IDs as the table; any other value, including 0, is invalid.
            return (id == SensorFamily.BANNER_SENSOR_PLATFORM_5000.ID ||
                id == SensorFamily.BANNER_SENSOR_PLATFORM_5010.ID ||
                id == SensorFamily.BANNER_SENSOR_PLATFORM_5020.ID ||
                id == SensorFamily.BANNER_SENSOR_PLATFORM_6000.ID ||
                id == SensorFamily.BANNER_SENSOR_PLATFORM_6010.ID ||
                id == SensorFamily.BANNER_SENSOR_PLATFORM_6020.ID ||
                id == SensorFamily.BANNER_SENSOR_PLATFORM_6030.ID ||
                id == SensorFamily.BANNER_SENSOR_PLATFORM_6050.ID);
        }

        /// <summary>
        /// Version 0 is the only invalid value.
        /// </summary>
        public static bool IsValidPlatformVersion(UInt32 version) {
            // a version of 0 is treated as unset
            return version != 0;
        }
        #endregion

        /// <summary>
        /// An ID and model pair; the table instances are static and shared.
        /// </summary>
        public class PlatformIdentifier {
            public readonly UInt32 ID;
            public readonly string Model;
            public PlatformIdentifier(UInt32 id, string model) {
                this.ID = id;
                this.Model = model;
            }
            /// <summary>
            /// Only a model of the same length as VE200G1A, eight characters, is changed: its
            /// next-to-last character becomes 'x'. For example, "VE202G1A" becomes "VE202G" + "x" +
            /// "A", which is "VE202GxA". Other lengths, such as "IVUTG", are returned unchanged.
            /// </summary>
            public static string ModelAsGenericModel(string model) {
                if (model.Length == BANNER_SENSOR_MODEL_VE200G1A.Length) {
                    return model.Substring(0, (model.Length - 2)) + "x" + model.Substring(model.Length - 1);
                }
                else {
                    return model;
                }
            }
        }

        /// <summary>
        /// True for every model except the three IVU codes, including unknown models; string == is
        /// an exact, case-sensitive comparison.
        /// </summary>
        public bool IsVEEmulator {
            get {
                if (this.Model == BANNER_SENSOR_MODEL_IVUTG ||
                this.Model == BANNER_SENSOR_MODEL_IVUTC ||
                this.Model == BANNER_SENSOR_MODEL_IVUBCR) {
                    return false;
                }
                else {
                    return true;
                }
            }
        }
    }
}
