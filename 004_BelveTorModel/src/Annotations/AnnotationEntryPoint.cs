using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// A single point marker made by the host, e.g. the centre of a match.
    /// </summary>
    public class AnnotationEntryPoint : AnnotationEntry
    {
        private readonly XYPoint _Point;

        public AnnotationEntryPoint(uint shapeIndex, XYPoint point)
            : base(shapeIndex, VectorAnnotationList.SHAPE_STATE_UNDEFINED, 0, VectorAnnotationList.SHAPE_TYPE_POINT)
        {
            _Point = point;
        }

        public XYPoint Point
        {
            get { return _Point; }
        }
    }
}
