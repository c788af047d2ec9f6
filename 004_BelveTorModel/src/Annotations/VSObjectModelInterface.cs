using System;
using System.Diagnostics.CodeAnalysis;
using BelveTor.Languages;

namespace BelveTor.Model.Annotations
{
    /// <summary>Represents a pixel annotation</summary>
    public interface iPixelAnnotatable
    {
        /// <summary>Collection of pixel annotations</summary>
        PixelAnnotationList PixelAnnotations { get; }
    }

    /// <summary>Represents entering vector annotations</summary>
    public interface iVectorAnnotatable
    {
        /// <summary>Collection of vector annotations</summary>
        VectorAnnotationList VectorAnnotations { get; }
    }
}
namespace BelveTor.Model.Common
{
    #region Enums

    /// <summary>Identify whether a point came from the mouse, the blob tool, or the WSM.</summary>
    public enum ImagePointsModeType
    {
        /// <summary>
        /// Not_Defined is the first member and so the default value (0).
        /// </summary>
        Not_Defined,
        /// <summary>Points come from mouse clicks.</summary>
        Manual,
        /// <summary>Points come from automated calculation.</summary>
        Blob_tool
    }

    /// <summary>
    /// NONE is 0. The remaining members count up implicitly in declaration order.
    /// </summary>
    public enum MemberType
    {
        /// <summary>None</summary>
        NONE = 0,
        /// <summary>Integer</summary>
        INTEGER,
        /// <summary>Float</summary>
        FLOAT,
        /// <summary>Boolean</summary>
        BOOL
    };

    /// <summary>Identifies the coordinate system used by VisionSoloution as well as the machine vision community.</summary>
    public enum TransformCoordinatesType
    {
        /// <summary>
        /// INVALID is 0. Each valid value is a distinct power of two (16, 256, 4096, 65536), so the
        /// valid values do not overlap.
        /// </summary>
        INVALID = 0,
        /// <summary>VS and MVC use X right Y down, with origin at upper left.</summary>
        X_RIGHT_Y_DOWN = 16,
        X_RIGHT_Y_UP = 256,
        X_LEFT_Y_UP = 4096,
        X_LEFT_Y_DOWN = 65536
    }

    /// <summary>Identifies the input as well as output points types.</summary>
    public enum TransformMaskType
    {
        /// <summary>This type is in the dictionary, but does not exist in DM.TransformTool.</summary>
        NA = 0,
        /// <summary>
        /// The numbering is explicit.
        /// </summary>
        INPUTS = 1,
        RESULTS = 32,
        BOTH = 3
    }

    /// <summary>Identifies the physical units associated with a physical length measurement.</summary>
    public enum TransformModeType
    {
        /// <summary>No length values can be physical units. Reverts to TransformModeType::ONEPOINT mode.</summary>
        DISABLED = 0,
        /// <summary>Physical length values are derived from a single calibration in a single direction: the average CCD pixel resolution.</summary>
        SCALED_UNITS = 128,
        /// <summary>Unsupported; reverts to TransformModeType::ONEPOINT mode.</summary>
        ONEPOINT = 256,
        /// <summary>Physical length values are derived from a single calibration in the total length between two cailbration points: a scaling for actual spatial length from pixel units.</summary>
        TWOPOINTS = 512,
        /// <summary>Physical length values are derived from pixel to physical unit scaling as well as leveling all points.</summary>
        FOURPOINTS = 1024,
        /// <summary>Unsupported; reverts to TransformModeType::ONEPOINT mode.</summary>
        NINEPOINTS = 2048
    }

    /// <summary>Units types that VisionSoloution supports to associate with physical length values.</summary>
    [ExpectTranslation]
    public enum UnitsType
    {
        NONE = 0,

        PIXELS = 10,

        COUNTS = 20,

        /// <summary>Zero-based array index i.e edge[0] is the first edge</summary>
        ARRAY_INDEX = 50,

        SPATIAL_MICRONS = 100,
        SPATIAL_MILLIMETERS = 110,
        SPATIAL_CENTIMETERS = 120,
        SPATIAL_METERS = 130,

        SPATIAL_MILS = 150,
        /// <summary>AKA milli-inches</summary>
        SPATIAL_THOUSANDTHS = 155,
        SPATIAL_INCHES = 160,
        /// <summary>Inches shown as fractions, e.g. 3/8</summary>
        INCH_FRACTIONAL = 165,
        SPATIAL_FEET = 170,
        SPATIAL_YARDS = 175,
        SPATIAL_USER_STRING = 199,

        TIME_MICRO_SECONDS = 200,
        TIME_MILLI_SECONDS = 210,
        TIME_SECONDS = 220,

        ANGLE_DEGREES = 300,
        ANGLE_RADIANS = 310,

        /// <summary>
        /// There are two percent scales: 0 to 100 and 0 to 1.
        /// </summary>
        UNITS_PERCENT_0_100 = 400,
        UNITS_PERCENT_0_1 = 410,

        INTENSITY_GRAYSCALE_256 = 500
    }
    #endregion Enums
}
