/*
 * Keeps one shared catalog of sensor family entries and answers lookups against it. The static
 * constructor fills the catalog once, before any member of the class is first used. Each entry is
 * built from a family name, a series name, a number, a model code, a product ID, a type string, an
 * emulator folder and file, two pixel dimensions and a flag. Every lookup is a linear scan that
 * returns the first match, so when entries share a key, the order they were added decides the
 * result.
 */
using System;
using BelveTor.Model;
using System.Collections.ObjectModel;

namespace BelveTor.Services
{
    public class ProductFamily
    {
        /// <summary>
        /// Static readonly fixes only the reference; the collection itself can still be changed by
        /// any caller. Each lookup below sees those changes, and its first-match result depends on
        /// insertion order.
        /// </summary>
        public static readonly ObservableCollection<SensorFamily> Families = new ObservableCollection<SensorFamily>();
        public static readonly string BANNER_SENSOR_SERIES_VE = "VE Series";
        public static readonly string BANNER_SENSOR_SERIES_IVU = "iVu Series";
        public static readonly string BANNER_SENSOR_SERIES_VE_OLD = "Banner VE Series";
        /// <summary>
        /// Several family names share their text with the product IDs below: "VE WVGA", "iVu", "iVu
        /// BCR" and "iVu Color" each appear in both groups. A string compared against one group
        /// therefore also equals a value in the other.
        /// </summary>
        public static readonly string BANNER_SENSOR_FAMILY_VE_WVGA = "VE WVGA";
        public static readonly string BANNER_SENSOR_FAMILY_VE_WVGA_ID = "VE WVGA ID";
        public static readonly string BANNER_SENSOR_FAMILY_VE_WVGA_ID_PLUS = "VE WVGA Vision + ID";
        public static readonly string BANNER_SENSOR_FAMILY_VE_1_3MP = "VE 1.3MP";
        public static readonly string BANNER_SENSOR_FAMILY_VE_1_3MP_ID = "VE 1.3MP ID";
        public static readonly string BANNER_SENSOR_FAMILY_VE_1_3MP_ID_PLUS = "VE 1.3MP Vision + ID";
        public static readonly string BANNER_SENSOR_FAMILY_VE_2MP = "VE 2MP";
        public static readonly string BANNER_SENSOR_FAMILY_VE_2MP_ID = "VE 2MP ID";
        public static readonly string BANNER_SENSOR_FAMILY_VE_2MP_ID_PLUS = "VE 2MP Vision + ID";
        public static readonly string BANNER_SENSOR_FAMILY_VE_5MP = "VE 5MP";
        public static readonly string BANNER_SENSOR_FAMILY_VE_5MP_ID = "VE 5MP ID";
        public static readonly string BANNER_SENSOR_FAMILY_VE_5MP_ID_PLUS = "VE 5MP Vision + ID";
        public static readonly string BANNER_SENSOR_FAMILY_IVU_TC_PLUS = "iVu Color";
        public static readonly string BANNER_SENSOR_FAMILY_IVU_TB_PLUS = "iVu BCR";
        public static readonly string BANNER_SENSOR_FAMILY_IVU_TG_PLUS = "iVu";

        /// <summary>
        /// There is one product ID per VE resolution or iVu variant. The Vision, ID and Vision + ID
        /// families of one resolution all pass the same product ID.
        /// </summary>
        public static readonly string BANNER_PRODUCT_ID_VE_WVGA = "VE WVGA";
        public static readonly string BANNER_PRODUCT_ID_VE_1_3MP = "VE 1.3MP";
        public static readonly string BANNER_PRODUCT_ID_VE_2MP = "VE 2MP";
        public static readonly string BANNER_PRODUCT_ID_VE_5MP = "VE 5MP";
        public static readonly string BANNER_PRODUCT_ID_IVU = "iVu";
        public static readonly string BANNER_PRODUCT_ID_IVU_BCR = "iVu BCR";
        public static readonly string BANNER_PRODUCT_ID_IVU_COLOR = "iVu Color";

        /// <summary>
        /// Only the VE entries use these type strings; the iVu entries pass an empty string in the
        /// same argument position.
        /// </summary>
        public static readonly string BANNER_VE_TYPE_VISION = "Vision";
        public static readonly string BANNER_VE_TYPE_ID = "ID";
        public static readonly string BANNER_VE_TYPE_VISION_ID = "Vision + ID";

        /// <summary>
        /// The Families initializer runs before this body, so the collection already exists when
        /// these Add calls run.
        /// </summary>
        static ProductFamily()
        {
            #region Added variables for ProductFamily
            // VE WVGA
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_WVGA, BANNER_SENSOR_SERIES_VE, "Default", 6020, 1, "VE200G1A", BANNER_PRODUCT_ID_VE_WVGA, BANNER_VE_TYPE_VISION, @".\Emulators\", "VE2_Emulator.exe", 752, 480, true));
            // This entry repeats the family name of the entry above and differs only in its
            // number. LookupByFamily("VE WVGA") stops at the earlier entry, so this one is never
            // returned by that search.
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_WVGA, BANNER_SENSOR_SERIES_VE, "Default", 87654321, 1, "VE200G1A", BANNER_PRODUCT_ID_VE_WVGA, BANNER_VE_TYPE_VISION, @".\Emulators\", "VE2_Emulator.exe", 752, 480, true));
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_WVGA_ID, BANNER_SENSOR_SERIES_VE, "Default", 6020, 1, "VE200G1B", BANNER_PRODUCT_ID_VE_WVGA, BANNER_VE_TYPE_ID, @".\Emulators\", "VE2_Emulator.exe", 752, 480, true));
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_WVGA_ID_PLUS, BANNER_SENSOR_SERIES_VE, "Default", 6020, 1, "VE200G1C", BANNER_PRODUCT_ID_VE_WVGA, BANNER_VE_TYPE_VISION_ID, @".\Emulators\", "VE2_Emulator.exe", 752, 480, true));
            // VE 1.3MP
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_1_3MP, BANNER_SENSOR_SERIES_VE, "Default", 6030, 1, "VE201G1A", BANNER_PRODUCT_ID_VE_1_3MP, BANNER_VE_TYPE_VISION, @".\Emulators\", "VE2_Emulator.exe", 1280, 1024, true));
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_1_3MP_ID, BANNER_SENSOR_SERIES_VE, "Default", 6030, 1, "VE201G1B", BANNER_PRODUCT_ID_VE_1_3MP, BANNER_VE_TYPE_ID, @".\Emulators\", "VE2_Emulator.exe", 1280, 1024, true));
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_1_3MP_ID_PLUS, BANNER_SENSOR_SERIES_VE, "Default", 6030, 1, "VE201G1C", BANNER_PRODUCT_ID_VE_1_3MP, BANNER_VE_TYPE_VISION_ID, @".\Emulators\", "VE2_Emulator.exe", 1280, 1024, true));
            // VE 2MP
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_2MP, BANNER_SENSOR_SERIES_VE, "Default", 6000, 1, "VE202G1A", BANNER_PRODUCT_ID_VE_2MP, BANNER_VE_TYPE_VISION, @".\Emulators\", "VE2_Emulator.exe", 1600, 1200, true));
            // This entry repeats the VE 2MP family name with a different number, a different model
            // code and a false final flag. A search by family name returns the entry above it,
            // while a search by this entry's own number can still reach it.
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_2MP, BANNER_SENSOR_SERIES_VE, "Default", 6010, 1, "VE202G2A", BANNER_PRODUCT_ID_VE_2MP, BANNER_VE_TYPE_VISION, @".\Emulators\", "VE2_Emulator.exe", 1600, 1200, false));
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_2MP_ID, BANNER_SENSOR_SERIES_VE, "Default", 6000, 1, "VE202G1B", BANNER_PRODUCT_ID_VE_2MP, BANNER_VE_TYPE_ID, @".\Emulators\", "VE2_Emulator.exe", 1600, 1200, true));
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_2MP_ID_PLUS, BANNER_SENSOR_SERIES_VE, "Default", 6000, 1, "VE202G1C", BANNER_PRODUCT_ID_VE_2MP, BANNER_VE_TYPE_VISION_ID, @".\Emulators\", "VE2_Emulator.exe", 1600, 1200, true));
            // VE 5MP
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_5MP, BANNER_SENSOR_SERIES_VE, "Default", 6050, 1, "VE205G1A", BANNER_PRODUCT_ID_VE_5MP, BANNER_VE_TYPE_VISION, @".\Emulators\", "VE2_Emulator.exe", 2592, 2048, true));
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_5MP_ID, BANNER_SENSOR_SERIES_VE, "Default", 6050, 1, "VE205G1B", BANNER_PRODUCT_ID_VE_5MP, BANNER_VE_TYPE_ID, @".\Emulators\", "VE2_Emulator.exe", 2592, 2048, true));
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_VE_5MP_ID_PLUS, BANNER_SENSOR_SERIES_VE, "Default", 6050, 1, "VE205G1C", BANNER_PRODUCT_ID_VE_5MP, BANNER_VE_TYPE_VISION_ID, @".\Emulators\", "VE2_Emulator.exe", 2592, 2048, true));

            // iVu Series
            // Monochrome
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_IVU_TG_PLUS, BANNER_SENSOR_SERIES_IVU, "Default", 5000, 1, "IVUTG", BANNER_PRODUCT_ID_IVU, "", @".\Emulators\", "iVuTG_Emulator.dll", 640, 480, true));
            // Barcode Reader
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_IVU_TB_PLUS, BANNER_SENSOR_SERIES_IVU, "Default", 5010, 1, "IVUBCR", BANNER_PRODUCT_ID_IVU_BCR, "", @".\Emulators\", "iVuBCR_Emulator.dll", 752, 480, true));
            // Color
            Families.Add(new SensorFamily(BANNER_SENSOR_FAMILY_IVU_TC_PLUS, BANNER_SENSOR_SERIES_IVU, "Default", 5020, 1, "IVUTC", BANNER_PRODUCT_ID_IVU_COLOR, "", @".\Emulators\", "iVuTC_Emulator.dll", 752, 480, true));
            #endregion
        }

        /// <summary>
        /// The search compares with string.Equals, which is ordinal and case-sensitive, so "ve
        /// wvga" finds nothing. A null argument matches no entry, and callers must handle the null
        /// returned when nothing matches.
        /// </summary>
        public static SensorFamily LookupByFamily(string familyID)
        {
            foreach (SensorFamily sf in Families)
            {
                if (sf.FamilyID.Equals(familyID))
                {
                    return sf;
                }
            }
            return null;
        }

        /// <summary>
        /// The search returns the width of the first entry whose PlatformID equals the argument. It
        /// returns 0 when no entry matches, so a result of 0 means the ID is unknown, not a
        /// zero-sized view.
        /// </summary>
        public static ushort LookupMaxFOVWidth(UInt32 platformID)
        {
            //Iterate thru the collection.
            foreach (SensorFamily sf in Families)
            {
                //Keep going until we find one that matches the given platformID
                if (sf.PlatformID.Equals(platformID))
                {
                    //Pull the fovs from this entry
                    return sf.MaxFOVWidth;
                }
            }
            return 0;
        }

        /// <summary>
        /// This mirrors LookupMaxFOVWidth with the same scan order. If the collection does not
        /// change between the two calls, a width and a height looked up with one ID come from the
        /// same entry.
        /// </summary>
        public static ushort LookupMaxFOVHeight(UInt32 platformID)
        {
            //Iterate thru the collection.
            foreach (SensorFamily sf in Families)
            {
                //Keep going until we find one that matches the given platformID
                if (sf.PlatformID.Equals(platformID))
                {
                    //Pull the fovs from this entry
                    return sf.MaxFOVHeight;
                }
            }
            return 0;
        }

        /// <summary>
        /// Both values are passed by reference to SensorFamily's method of the same name. Whatever
        /// that method assigns goes straight back into the caller's variables.
        /// </summary>
        public static void HackUnsettedPlatformIDAndVersion(ref UInt32 argPlatformID, ref UInt32 argPlatformVersion)
        {
           SensorFamily.HackUnsettedPlatformIDAndVersion(ref argPlatformID, ref argPlatformVersion);
        }
    }
}
