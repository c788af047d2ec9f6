using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// A text label placed at a point and turned by the shape rotation; every value is fixed by
    /// the constructor.
    /// </summary>
    public class AnnotationEntryString : AnnotationEntry
    {
        private readonly XYPoint _CenterPoint;
        private readonly string _Text;

        public AnnotationEntryString(uint shapeIndex, ushort shapeState, XYPoint centerPoint, double angleDegrees, string text)
            : base(shapeIndex, shapeState, angleDegrees, VectorAnnotationList.SHAPE_TYPE_TEXT)
        {
            _CenterPoint = centerPoint;
            _Text = text;
        }

        public XYPoint CenterPoint
        {
            get { return _CenterPoint; }
        }

        public string Text
        {
            get { return _Text; }
        }
    }
}
