/*
 * Limits for a bead-shaped region of interest, held in public fields on top of DataValueRules,
 * which supplies Availability and TransrotType. Copy transfers values from another instance and
 * shares its SampleRates list rather than duplicating it. Create2MPRulesDefault returns a preset
 * instance.
 */
using System;
using System.Collections.Generic;
using BelveTor.Model.Dictionary;
using static BelveTor.Model.Values.EnumerationValue;

namespace BelveTor.Model.Common
{
    public class ROIBeadRules : DataValueRules
    {
        public ROIBeadRules()
        { }
        public UInt16 Size;
        public UInt16 Version;
        public UInt32 MinClickCount;
        public UInt32 MaxClickCount;

        public float MinWidth;
        public float MaxWidth;
        public float MinPointDistance;
        public float MaxBeadLength;
        public float CloseLoopDistance;

        public UInt32 SampleRatesCount;
        public List<EnumerationRuleExSingle> SampleRates;

        public float MinimumX;
        public float MaximumX;
        public float MinimumY;
        public float MaximumY;

        /// <summary>
        /// other must not be null. Because SampleRates is assigned by reference, later additions to
        /// either object's list show in both.
        /// </summary>
        public void Copy(ROIBeadRules other)
        {
            Size = other.Size;
            Version = other.Version;
            Availability = other.Availability;
            TransrotType = other.TransrotType;
            MinClickCount = other.MinClickCount;
            MaxClickCount = other.MaxClickCount;
            MinWidth = other.MinWidth;
            MaxWidth = other.MaxWidth;
            MinPointDistance = other.MinPointDistance;
            MaxBeadLength = other.MaxBeadLength;
            CloseLoopDistance = other.CloseLoopDistance;
            SampleRates = other.SampleRates;
            MinimumX = other.MinimumX;
            MaximumX = other.MaximumX;
            MinimumY = other.MinimumY;
            MaximumY = other.MaximumY;
        }

        /// <summary>
        /// Returns a fresh instance on each call, with an empty sample-rate list. Click counts run
        /// from 3 to 10 and width from 20 to 200. The X limits span four field-of-view widths, from
        /// one width below zero to three above, and Y does the same with the height.
        /// Convert.ToSingle narrows each product to float. Size is not set and keeps its default of
        /// 0.
        /// </summary>
        public static ROIBeadRules Create2MPRulesDefault()
        {
            ROIBeadRules ret = new ROIBeadRules()
            {
                Version = 1,
                Availability = ROIAvailabilityType.AVAILABLE_ALWAYS,
                TransrotType = ROITransrotType.TRANSLATE_AND_ROTATE,
                MinClickCount = 3,
                MaxClickCount = 10,
                MinWidth = 20f,
                MaxWidth = 200f,
                MinPointDistance = 20f,
                MaxBeadLength = 800f,
                CloseLoopDistance = 20f,
                SampleRatesCount = 0,
                SampleRates = new System.Collections.Generic.List<BelveTor.Model.Values.EnumerationValue.EnumerationRuleExSingle>(),
                MinimumX = Convert.ToSingle(-1 * Defaults.MAX_FOV_WIDTH),
                MaximumX = Convert.ToSingle(3 * Defaults.MAX_FOV_WIDTH),
                MinimumY = Convert.ToSingle(-1 * Defaults.MAX_FOV_HEIGHT),
                MaximumY = Convert.ToSingle(3 * Defaults.MAX_FOV_HEIGHT)
            };
            return ret;
        }
    }
}
