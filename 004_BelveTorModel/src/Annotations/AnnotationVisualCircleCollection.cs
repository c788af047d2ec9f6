using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Draws a list of points as filled circles of one brush.
    /// </summary>
    class AnnotationVisualCircleCollection : AnnotationVisual
    {
        /// <summary>
        /// Redraws all points; the radius is scaled by the imager resolution.
        /// </summary>
        public void Update(List<AnnotationPoint> points, Brush brush, double radius)
        {
            double scaledRadius = radius * ZoomLevels.ImagerResolutionScaleFactor;

            StartUpdate();
            foreach (AnnotationPoint point in points)
            {
                Context.DrawEllipse(brush, null, new Point(point.x, point.y), scaledRadius, scaledRadius);
            }
            EndUpdate();
        }
    }
}
