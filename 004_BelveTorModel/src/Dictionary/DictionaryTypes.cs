using System;
using BelveTor.Languages;

namespace BelveTor.Model.Dictionary
{
    #region Enums

    /// <summary>Identify access type of object</summary>
    public enum AccessType
    {
        /// <summary>The object can be read only.</summary>
        CONSTANT,

        /// <summary>The object can be read only</summary>
        READ_ONLY,

        /// <summary>The object can be read and written.</summary>
        READ_WRITE,

        /// <summary>Don't use it!!! Reserved for use by the system.</summary>
        NONE
    }

    /// <summary>Identify objects that are always visible</summary>
    public enum GlobalVisibilityType
    {
        /// <summary>Always visible, even when no tool selected</summary>
        ALL,

        /// <summary>Only visible while the defining tool is selected.</summary>
        SELECTED_TOOL,

        /// <summary>Don't use it!!! Reserved for use by the system.</summary>
        NONE
    }

    /// <summary>Recipe tree node type</summary>
    public enum NodeType
    {
        /// <summary>Root node at which to access all the children nodes.</summary>
        DEVICE_ROOT,

        /// <summary>Node under which tool specific nodes are found.</summary>
        TOOL_GROUP,

        /// <summary>Node under which to access all the objects of a specific tool.</summary>
        TOOL_ROOT,

        /// <summary>Node under which to access inputs of a specific tool.</summary>
        TOOL_INPUTS,

        /// <summary>Node under which to access results of a specific tool.</summary>
        TOOL_RESULTS,

        /// <summary>Node of type temediate is used when xml child nodes start with "__" i.e. __children__.</summary>
        INTERMEDIATE,

        /// <summary>Node that identifies an ObjectModel object.</summary>
        ObjectModel,

        /// <summary>Node that can have children as well as can be an object node.</summary>
        Node,

        /// <summary>Object node which cannot have children but can have parent and siblings.</summary>
        Object,

        /// <summary>Node that identifies an Method object. Can have children like Node.</summary>
        Method,

        /// <summary>Node that identifies an Arguments object, group of Argument objects passed to a method. Can have children like Node.</summary>
        Arguments,

        /// <summary>Node that identifies an Argument object an argument. Is an Object.</summary>
        Argument,

        /// <summary>Node that identifies a Base object on vs version 2.3 base node</summary>
        Base
    }

    /// <summary>Object type</summary>
    public enum ObjectType
    {
        NONE = 0,
        ENUMERATION = 1,
        ENUMERATION_LIST = 2,
        BOOLEAN = 5,
        INTEGER16 = 10,
        /// <summary>32-bit singned integer value</summary>
        INTEGER32 = 15,
        /// <summary>32-bit singned integer value within a range</summary>
        INTEGER32_RANGE = 16,
        /// <summary>List of 32-bit signed integer values</summary>
        INTEGER32_LIST = 17,
        /// <summary>32-bit singned integer statistics, min, max, mean, variance, deviation, etc.</summary>
        INTEGER32_STATISTICS = 18,
        FLOAT = 20,
        /// <summary>List of single-precision floats</summary>
        FLOAT_LIST = 21,
        /// <summary>Single-precision float within a range</summary>
        FLOAT_RANGE = 22,
        /// <summary>Single-precision floats statistics</summary>
        FLOAT_STATISTICS = 23,
        /// <summary>String value</summary>
        STRING = 30,
        /// <summary>List of strings</summary>
        STRING_LIST = 31,
        TIMESTAMP = 40,
        FILE = 50,
        XML_FILE = 51,
        BYTE_ARRAY = 55,
        BITMAP = 60,
        IMAGE_BMP = 61,
        BCR_DATA = 100,
        BCR_RESULT = 101,
        BCR_RESULT_ARRAY = 102,
        /// <summary>
        /// Annotation, ROI and reference kinds occupy the 300s. Result and point kinds continue
        /// from 700 upwards.
        /// </summary>
        VECTOR_ANNOTATION = 300,
        PIXEL_ANNOTATION = 310,
        /// <summary>2D region of interest</summary>
        ROI_2D = 320,
        /// <summary>List of 2D regions of interest</summary>
        ROI_2D_LIST = 326,
        HISTOGRAM = 400,
        AREA_RESULT = 500,
        INSPECTION_EVENT_LIST = 600,
        FEATURE_FIND_TARGET = 700,
        /// <summary>List of match points</summary>
        MATCH_POINT_LIST = 800,
        /// <summary>Single match point</summary>
        MATCH_POINT = 801,
        INSPECTION_INFO = 802,
        INSPECTION_INFO_LIST = 803,
        /// <summary>x-y point</summary>
        FLOAT_X_Y_POINT = 804,
        BEAD_ROI = 805,
        BOX_ROI = 806,
        NODE_REFEERNCE = 350,
        NODE_REFERENCE_LIST = 351,
        OPERAND = 352,
        OPERAND_LIST = 353,
        /// <summary>2D region of interest that represents a path</summary>
        PATH_ROI = 323,
        TRANSROT = 324,
        ANCHOR_POINT = 325,
        /// <summary>List of single-precision float points</summary>
        FLOAT_POINT_LIST = 24,
        /// <summary>List of edges</summary>
        EDGE_LIST = 25,
        OBJECT_LIST = 26,
        XYSTATUS_LIST = 27,
        MEASURE_RESULT = 28,
        MEASURE_OPERAND = 29,
        MEASURE_OPERAND_2 = 32,
        GENERIC_REFERENCE_LIST = 354,
        GENERIC_REFERENCE = 355,
        DOUBLE = 356,
        DOUBLE_RANGE = 357,
        ROI = 358,
        ENUM_LIST = 359,
        NULL = 360,
        METHOD = 361,
        ROI2D = 362,
        ROI2D_LIST = 363,
        INT32_STATISTICS = 364,
        NODE_REFERENCE = 365,
        BASE = 366,
        DIO_DEFINITION = 367,
        UINT32 = 368,
        UINT16 = 369,
        UINT32_RANGE = 370,
        UINT16_RANGE = 371,
        /// <summary>
        /// UNKNOWN is the highest value listed here.
        /// </summary>
        UNKNOWN =  372
    }

    /// <summary>Identifies the physical units associated with an object; affects horiztontal axis on Trends, etc</summary>
    public enum PhysicalType
    {
        NONE = 0,
        LENGTH,
        AREA,
        ANGLE,
        TIME,
        MICROTIME,
        FLOATTIME
    }

    /// <summary>Use this physicality type for distance (measured) objects to identify appropriate scaling duties.</summary>
    public enum PhysicalityType
    {
        /// <summary>Aggregate type identifying classes of object that represent something measured on an image</summary>
        AGGREGATE_ROI_PATH = 0,

        /// <summary>Shpae (rectangle, ellipse, or circle) based ROI</summary>
        AGGREGATE_ROI_SHAPE = 1,

        /// <summary>2 degree of freedom; use same scaling as BCR_RESULT deviation</summary>
        AGGREGATE_ROI_BEAD = 2,

        /// <summary>Annotation entry for anchor point</summary>
        AGGREGATE_ANCHOR_POINT = 5,

        /// <summary>Match and path results are computed based on match pixel position</summary>
        AGGREGATE_MATCH = 10,

        /// <summary>DM.Locate 2004; not yet reviewed for scaling support</summary>
        AGGREGATE_PATTERN = 11,

        /// <summary>UNKNOWN; not yet reviewed for scaling support</summary>
        AGGREGATE_AREAS = 15,

        /// <summary>each blob has an array index, i.e. blob_index</summary>
        AGGREGATE_BLOBS = 16,

        /// <summary>Barcode type objects; scaling features depend on actual units in a given Blobtype (e.g. data matrix code returns pixel, QR returns module)</summary>
        AGGREGATE_BARCODES = 20,

        /// <summary>not added to from VS dev src, yet; not sure if this applies to physicalitytype</summary>
        AGGREGATE_LINE_PROFILE = 21,

        /// <summary>An effective ROI output from the Grouping tool</summary>
        AGGREGATE_TRANSROT = 22,

        /// <summary>identifies object is relative to counts/arrayindex, such as status</summary>
        AGGREGATE_OBJECTS = 25,

        /// <summary>The output of an edgetool</summary>
        AGGREGATE_EDGES = 26,

        /// <summary>The output of the MeasurementTool</summary>
        AGGREGATE_MEASURED_RESULT = 27,

        /// <summary>not associated with a physicality type</summary>
        NONE = 63,

        /// <summary>Fixed physical value positional graphical position; for Anchor Point.</summary>
        ROI_POINT = 64,

        /// <summary>Fixed physical value positional graphic position, for Text Annotation.</summary>
        ROI_POSITION = 65,

        /// <summary>A fixed-size graphic shape in physical units, such as Rectangle.</summary>
        ROI_SHAPE_WIDTH = 66,

        /// <summary>A fixed-size graphic shape in physical units, such as Rectangle.</summary>
        ROI_SHAPE_HEIGHT = 67,

        /// <summary>A fixed-size circle (or bead) radius in physical units.</summary>
        ROI_RADIUS = 68,

        /// <summary>A rotation angle in which not all degrees of freedom are handled by VS (e.g. Bead ROI).</summary>
        ROI_ANGLE = 69,

        /// <summary>The physical radius of the Path variant in physical distances.</summary>
        ROI_PATH_WIDTH = 70,

        /// <summary>A measured line length in physical units.</summary>
        LENGTH = 71,

        /// <summary>Raw (unscaled) measurement; Like LENGTH, but these are raw data, when no smarts thing happens in dictionary</summary>
        RAW_LENGTH = 72,

        /// <summary>A position (like center), such as measured center pomnt.</summary>
        POSITION = 75,

        /// <summary>A measured distance, such as a barcode or between match points.</summary>
        DISTANCE = 76,

        /// <summary>A measured difference between something else, such as the offset of a barcode  from its path.</summary>
        OFFSET = 77,

        /// <summary>The physical perimeter of a measured feature, such as a barcode.</summary>
        PERIMETER = 78,

        /// <summary>A measured area in physical units.</summary>
        AREA = 85,

        /// <summary>A simple count of something, such as number of search iterations.</summary>
        COUNT = 86,

        /// <summary>A possibly physical index like a barcode as a result of a list of logic operands (may not currently be in use).</summary>
        INDEX = 87,

        /// <summary>An absolute angle measure that is relative to the CCD alone.</summary>
        ANGLE_ABOSLUTE = 115,

        /// <summary>A Measured angle from one feature to another (measured from X-axis).</summary>
        ANGLE_RELATIVE = 116,

        /// <summary>A measurement of a time interval, such as an execution time (computational measure rather than exposure).</summary>
        TIME_EXECUTION = 120,

        /// <summary>An exposure time result</summary>
        TIME_EXPOSURE = 125,

        /// <summary>Time in floating point units</summary>
        TIME_FLOAT = 126,

        /// <summary>Not associated with a physicality type, scaling functions can exclude this type by default </summary>
        NO_SCALING = 127
    }

    /// <summary>Identifies an availability type for a given region of interest.</summary>
    public enum ROIAvailabilityType
    {
        AVAILABLE_ALWAYS,
        AVAILABLE_WHEN_TOOL_SELECTED
    }

    /// <summary>Identifies the meaning of a given ROI.</summary>
    public enum ROIMeaningType
    {
        BARCODE,
        FOV,
        LOCATE,
        MASK,
        SEARCH,
        TEACH
    }

    /// <summary>Identifies the shape of a region of interest.</summary>
    public enum ROIShapeType
    {
        Rectangle,
        Ellipse,
        Circle,
        LinePath = 100,
        ArcPath = 120
    }

    /// <summary>Identifies the transrot type for a transrot region of interest.</summary>
    public enum ROITransrotType
    {
        ABSOLUTE,
        TRANSLATE,
        ROTATE,
        TRANSLATE_AND_ROTATE
    }

    /// <summary>VisionSolution tool type</summary>
    public enum ToolType
    {
        /// <summary>WARNING!!! This is an invalid tool code. The system can be confused into forcing a tool's removal by using this!!!</summary>
        UNSPECIFIED_TOOL = 0,
        /// <summary>No longer used!!! Here for backwards compatibility only.</summary>
        AREA_TOOL = 1,
        /// <summary>No longer used!!! Here for backwards compatibility only.</summary>
        LOCATE_TOOL = 2,
        /// <summary>No longer used!!! Here for backwards compatibility only.</summary>
        MATCH_TOOL = 3,
        /// <summary>No longer used!!! Here for backwards compatibility only.</summary>
        AUTO_EXPOSURE_TOOL = 4,
        /// <summary>No longer used!!! Here for backwards compatibility only.</summary>
        BLEMISH_TOOL = 5,
        TEST_TOOL = 6,
        BARCODE_TOOL = 7,
        SORT_TOOL = 8,
        /// <summary>No longer used!!! Here for backwards compatibility only.</summary>
        CAMERA_TOOL = 9,
        BLOB_TOOL = 10,
        BEAD_TOOL = 11,
        AVERAGE_GRAY_TOOL = 12,
        MATH_TOOL = 13,
        EDGE_TOOL = 14,
        /// <summary>
        /// 15 is not assigned to any tool.
        /// </summary>
        OBJECT_TOOL = 16,
        LOCATE_EX_TOOL = 17,
        MEASURE_TOOL = 18,
        LOGIC_TOOL = 19,
        LINE_DETECT_TOOL = 20,
        CIRCLE_DETECT_TOOL = 21,
    }
    #endregion Enums

    #region Interfaces

    /// <summary>
    /// Serialises a value to and from a binary stream. TypeID identifies the value in the stream.
    /// Both methods report success as a bool instead of throwing.
    /// </summary>
    public interface IValueStreamer
    {
        /// <summary>Write out the item to the data pipe, file, etc.</summary>
        /// <param name="bw">open BinaryWriter, data written to end of file</param>
        /// <returns>true if written, false if not</returns>
        bool ToStream(System.IO.BinaryWriter bw);

        /// <summary>Read the item from the data pipe, file, etc.</summary>
        /// <param name="br">opened BinaryReader</param>
        /// <returns>true if read, false if not</returns>
        bool FromStream(System.IO.BinaryReader br);

        /// <summary>Type identifier used in the stream.</summary>
        uint TypeID { get; }
    }

    #endregion Interfaces
}
