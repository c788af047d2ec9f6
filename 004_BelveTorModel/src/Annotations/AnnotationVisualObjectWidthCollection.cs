using System;
using System.Windows;
using System.Windows.Media;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Draws each found object as a line of its width through its centre along the measuring
    /// angle, with a short mark across each end, coloured by the tool's pass/fail state.
    /// </summary>
    class AnnotationVisualObjectWidthCollection : AnnotationVisual
    {
        /// <summary>
        /// Redraws all objects; the one at highlightIndex is drawn in the selection brush, -1
        /// highlights none.
        /// </summary>
        public void Update(int highlightIndex, AnnotationObjectWidth objectWidth, bool toolPassFailState)
        {
            double radians = objectWidth.angleDegree * Math.PI / 180.0;
            Vector direction = new Vector(Math.Cos(radians), Math.Sin(radians));
            Vector endMark = new Vector(-direction.Y, direction.X) * (6 * ZoomLevels.ImagerResolutionScaleFactor);

            Brush stateBrush = toolPassFailState ? AnnotationElement.SHAPE_STATE_BRUSH_PASS : AnnotationElement.SHAPE_STATE_BRUSH_FAIL;
            Pen pen = new Pen(stateBrush, AnnotationElement.VECTOR_TYPE_THICKNESS);
            Pen highlightPen = new Pen(AnnotationElement.SHAPE_STATE_BRUSH_SELECTED, 2 * AnnotationElement.VECTOR_TYPE_THICKNESS);

            StartUpdate();
            for (int index = 0; index < objectWidth.annotationPoints.Count; index++)
            {
                AnnotationEntryObjectWidthLocationDescriptor descriptor = objectWidth.annotationPoints[index];
                Pen objectPen = index == highlightIndex ? highlightPen : pen;
                Point center = new Point(descriptor.center.x, descriptor.center.y);
                Vector halfWidth = direction * (descriptor.width / 2.0);

                Context.DrawLine(objectPen, center - halfWidth, center + halfWidth);
                Context.DrawLine(objectPen, center - halfWidth - endMark, center - halfWidth + endMark);
                Context.DrawLine(objectPen, center + halfWidth - endMark, center + halfWidth + endMark);
            }
            EndUpdate();
        }
    }
}
