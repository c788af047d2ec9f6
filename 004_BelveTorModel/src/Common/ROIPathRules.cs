using System.Collections.Generic;
using System.Windows;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// Editing limits for a path region: allowed path shapes, width and length ranges, width step,
    /// the box the path must stay in and the angle under which segments are merged.
    /// </summary>
    public class ROIPathRules : DataValueRules
    {
        public ROIPathRules()
        { }

        public readonly List<ROIShapeType> AllowedPaths = new List<ROIShapeType>();
        public ROIShapeType ActiveShapeType = ROIShapeType.LinePath;

        public double MinimumWidth;
        public double MaximumWidth;
        public double MinimumLength;
        public double MaximumLength;
        public int WidthModulus = 1;

        /// <summary>
        /// Left, top, width and height of the area the path may occupy.
        /// </summary>
        public Rect BoundingBox;

        public uint MergeAngleDegrees;

        /// <summary>
        /// Copies values field by field; AllowedPaths is refilled in place because the list field is
        /// readonly and other code may hold a reference to it.
        /// </summary>
        public void Copy(ROIPathRules other)
        {
            Meaning = other.Meaning;
            Availability = other.Availability;
            TransrotType = other.TransrotType;
            AllowedPaths.Clear();
            AllowedPaths.AddRange(other.AllowedPaths);
            ActiveShapeType = other.ActiveShapeType;
            MinimumWidth = other.MinimumWidth;
            MaximumWidth = other.MaximumWidth;
            MinimumLength = other.MinimumLength;
            MaximumLength = other.MaximumLength;
            WidthModulus = other.WidthModulus;
            BoundingBox = other.BoundingBox;
            MergeAngleDegrees = other.MergeAngleDegrees;
        }

        /// <summary>
        /// Default rules, the same as the path value's default limits: line or arc paths, widths
        /// up to 2048, and a bounding box that, for a field-of-view width W, runs from -W to 2W
        /// on X (likewise on Y with the height).
        /// </summary>
        public static ROIPathRules Create2MPRulesDefault()
        {
            ROIPathRules ret = new ROIPathRules()
            {
                Availability = ROIAvailabilityType.AVAILABLE_ALWAYS,
                TransrotType = ROITransrotType.TRANSLATE_AND_ROTATE,
                AllowedPaths =
                {
                    ROIShapeType.LinePath,
                    ROIShapeType.ArcPath
                },
                MinimumWidth = 0,
                MaximumWidth = 2048,
                MinimumLength = 0,
                MaximumLength = 0,
                WidthModulus = 1,
                BoundingBox = new Rect(-1 * Defaults.MAX_FOV_WIDTH, -1 * Defaults.MAX_FOV_HEIGHT,
                    3 * Defaults.MAX_FOV_WIDTH, 3 * Defaults.MAX_FOV_HEIGHT),
                MergeAngleDegrees = 10
            };
            return ret;
        }
    }
}
