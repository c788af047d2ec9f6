using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Draws edge points as short marks across the scan direction, coloured by the tool's
    /// pass/fail state. NaN points (no transition found) are not drawn.
    /// </summary>
    class AnnotationVisualEdgeCollection : AnnotationVisual
    {
        /// <summary>Redraws all edges with none highlighted.</summary>
        public void Update(List<AnnotationPoint> points, float angleDegrees, bool toolPassFailState)
        {
            Draw(-1, points, angleDegrees, toolPassFailState);
        }

        /// <summary>Redraws all edges with the one at index highlighted; -1 highlights none.</summary>
        public void HighlightAnEdge(int index, List<AnnotationPoint> points, float angleDegrees, bool toolPassFailState)
        {
            Draw(index, points, angleDegrees, toolPassFailState);
        }

        private void Draw(int highlightIndex, List<AnnotationPoint> points, float angleDegrees, bool toolPassFailState)
        {
            double halfLength = 8 * ZoomLevels.ImagerResolutionScaleFactor;
            // The mark runs across the scan direction, so it is turned a quarter turn from it.
            double radians = (angleDegrees + 90.0) * Math.PI / 180.0;
            Vector along = new Vector(Math.Cos(radians), Math.Sin(radians)) * halfLength;

            Brush stateBrush = toolPassFailState ? AnnotationElement.SHAPE_STATE_BRUSH_PASS : AnnotationElement.SHAPE_STATE_BRUSH_FAIL;
            Pen pen = new Pen(stateBrush, AnnotationElement.VECTOR_TYPE_THICKNESS);
            Pen highlightPen = new Pen(AnnotationElement.SHAPE_STATE_BRUSH_SELECTED, 2 * AnnotationElement.VECTOR_TYPE_THICKNESS);

            StartUpdate();
            // The list is null when no edges were detected.
            if (points != null)
            {
                for (int index = 0; index < points.Count; index++)
                {
                    if (float.IsNaN(points[index].x) || float.IsNaN(points[index].y))
                    {
                        continue;
                    }
                    Point center = new Point(points[index].x, points[index].y);
                    Context.DrawLine(index == highlightIndex ? highlightPen : pen, center - along, center + along);
                }
            }
            EndUpdate();
        }
    }
}
