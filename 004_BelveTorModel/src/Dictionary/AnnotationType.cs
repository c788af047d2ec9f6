namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// Shape type codes that the annotation entries made by the host are tagged with. The codes
    /// read from the device are the same numbers as VectorAnnotationList's SHAPE_TYPE constants.
    /// </summary>
    public enum AnnotationType : ushort
    {
        /// <summary>Polygon, VectorAnnotationList.SHAPE_TYPE_POLYGON.</summary>
        POLYGON = 10,

        /// <summary>Point to point measurement, VectorAnnotationList.SHAPE_TYPE_POINT_TO_POINT.</summary>
        POINT_TO_POINT_SHAPE = 71,

        /// <summary>Point to line measurement, VectorAnnotationList.SHAPE_TYPE_POINT_TO_LINE.</summary>
        POINT_TO_LINE_SHAPE = 73,

        /// <summary>Target marker with a text label; made by the host only, never read from the device.</summary>
        TARGET_SHAPE = 80
    }
}
