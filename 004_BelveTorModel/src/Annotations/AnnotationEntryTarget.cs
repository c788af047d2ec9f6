/*
 * Target annotation that keeps a centre point, width, height and text set once in the constructor,
 * passing the angle to the base as shape rotation and fixing the type to TARGET_SHAPE.
 */
using System.Collections.Generic;

using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    public class AnnotationEntryTarget : AnnotationEntry
    {
        private readonly XYPoint _CenterPoint;
        public XYPoint CenterPoint { get { return _CenterPoint; } }
        private readonly double _TargetWidth;
        public double TargetWidth { get { return _TargetWidth; } }
        private readonly double _TargetHeight;
        public double TargetHeight { get { return _TargetHeight; } }

        private readonly string _Text;
        public string Text { get { return _Text; } }

        /// <summary>
        /// Nothing is checked; a null text or a negative size is stored as given.
        /// </summary>
        public AnnotationEntryTarget(uint index, ushort shapeState, XYPoint centerPoint, double angleDegrees, double targetWidth, double targetHeight, string text)
            : base(index, shapeState, angleDegrees, (ushort)Dictionary.AnnotationType.TARGET_SHAPE)
        {
            _CenterPoint = centerPoint;
            _TargetWidth = targetWidth;
            _TargetHeight = targetHeight;
            _Text = text;
        }
    }
}
