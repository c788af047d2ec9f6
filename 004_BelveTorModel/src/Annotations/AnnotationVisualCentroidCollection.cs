using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Draws a list of points as cross marks; the point at the highlighted index is drawn in the
    /// selection brush and a bolder stroke.
    /// </summary>
    class AnnotationVisualCentroidCollection : AnnotationVisual
    {
        /// <summary>
        /// Redraws all points. An index of -1 highlights none. The crosses are turned by
        /// angleDegrees.
        /// </summary>
        public void Update(int highlightIndex, List<AnnotationPoint> points, double angleDegrees)
        {
            double halfLength = 6 * ZoomLevels.ImagerResolutionScaleFactor;
            double radians = angleDegrees * Math.PI / 180.0;
            Vector along = new Vector(Math.Cos(radians), Math.Sin(radians)) * halfLength;
            Vector across = new Vector(-along.Y, along.X);

            Pen pen = new Pen(AnnotationElement.SHAPE_STATE_BRUSH_POINT, AnnotationElement.VECTOR_EXTENTION_TYPE_THICKNESS);
            Pen highlightPen = new Pen(AnnotationElement.SHAPE_STATE_BRUSH_SELECTED, AnnotationElement.VECTOR_TYPE_THICKNESS);

            StartUpdate();
            for (int index = 0; index < points.Count; index++)
            {
                Pen crossPen = index == highlightIndex ? highlightPen : pen;
                Point center = new Point(points[index].x, points[index].y);
                Context.DrawLine(crossPen, center - along, center + along);
                Context.DrawLine(crossPen, center - across, center + across);
            }
            EndUpdate();
        }
    }
}
