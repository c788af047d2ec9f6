/*
 * Shows a line-to-line measurement: the intersection point, an arc between the start and end line
 * angles, dashed projection lines along the start, end and mid angles, and a name label. The arc
 * and projection lines go into the selected panel, and the point mark and label go into the
 * not-selected panel. Both panels sit in the main panel, which becomes the annotation's UI
 * element. Regenerate rebuilds every shape from the AnnotationLine2Line data and then colors them
 * through UpdatePresentationColors.
 */
using System;
using System.Windows;
using System.Windows.Media;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    public class MeasureAnnotationLineToLine : MeasureAnnotation
    {
        private AngleArc _Arc = new AngleArc();
        private PointMark _ResultPointMark = new PointMark();
        private ProjectionLine _StartAngleProjectionLine = new ProjectionLine();
        private ProjectionLine _EndAngleProjectionLine = new ProjectionLine();
        private ProjectionLine _MidAngleProjectionLine = new ProjectionLine();

        /// <summary>
        /// The constructor ends with Regenerate, so the shapes reflect the entry's data as soon as
        /// the annotation is built.
        /// </summary>
        public MeasureAnnotationLineToLine(AnnotationEntry annotationEntry, Rect boundingRectangle)
            : base(annotationEntry, boundingRectangle)
        {
            _SelectedPanel.Children.Add(_StartAngleProjectionLine);
            _SelectedPanel.Children.Add(_EndAngleProjectionLine);
            _SelectedPanel.Children.Add(_MidAngleProjectionLine);
            _SelectedPanel.Children.Add(_Arc);

            _NotSelectedPanel.Children.Add(_ResultPointMark);
            _NotSelectedPanel.Children.Add(_Moniker);

            _MainPanel.Children.Add(_SelectedPanel);
            _MainPanel.Children.Add(_NotSelectedPanel);

            AnnotationUIElement = _MainPanel;

            Regenerate();
        }
        protected override void Regenerate()
        {
            // The entry must be an AnnotationEntryLineToLine; any other type makes this cast throw
            // InvalidCastException.
            AnnotationLine2Line ann = ((AnnotationEntryLineToLine)_AnnotationEntry).Line2LineAnnotation;

            // The data stores angles in degrees, but AngleArc and ProjectionLine take radians.
            double startAngle = Math.PI * ann.startAngle / 180.0;
            double endAngle = Math.PI * ann.endAngle / 180.0;
            double midAngle = Math.PI * ann.midAngle / 180.0;

            _ResultPointMark.Point = new Point(ann.point.x, ann.point.y);

            _Arc.Center = new Point(ann.point.x, ann.point.y);
            // StartAngle and EndAngle return the arc's own Angle objects, so setting Radians
            // changes the arc in place. The explicit UpdateGeometry call below is what redraws it.
            _Arc.StartAngle.Radians = startAngle;
            _Arc.EndAngle.Radians = endAngle;
            _Arc.Radius = AnnotationElement.VECTOR_EXTENTION_ARC_RADIUS;
            _Arc.UpdateGeometry();

            _StartAngleProjectionLine.Point = new Point(ann.point.x, ann.point.y);
            _StartAngleProjectionLine.Angle = startAngle;
            _StartAngleProjectionLine.BoundingRectangle = BoundingRectangle;
            // The start and end lines take their pass or fail color from their own shape state
            // rather than the tool result. The mid line gets its color in
            // UpdatePresentationColors.
            _StartAngleProjectionLine.Stroke = ann.startLineShapeState == VectorAnnotationList.SHAPE_STATE_PASS ? AnnotationElement.SHAPE_STATE_BRUSH_PASS : AnnotationElement.SHAPE_STATE_BRUSH_FAIL;

            _EndAngleProjectionLine.Point = new Point(ann.point.x, ann.point.y);
            _EndAngleProjectionLine.Angle = endAngle;
            _EndAngleProjectionLine.BoundingRectangle = BoundingRectangle;
            _EndAngleProjectionLine.Stroke = ann.endLineShapeState == VectorAnnotationList.SHAPE_STATE_PASS ? AnnotationElement.SHAPE_STATE_BRUSH_PASS : AnnotationElement.SHAPE_STATE_BRUSH_FAIL;

            _MidAngleProjectionLine.Point = new Point(ann.point.x, ann.point.y);
            _MidAngleProjectionLine.Angle = midAngle;
            _MidAngleProjectionLine.BoundingRectangle = BoundingRectangle;

            UpdatePresentationColors();
        }
        public override void UpdateData(AnnotationEntry annotationEntry)
        {
        }
        protected override void UpdateName()
        {
            AnnotationLine2Line ann = ((AnnotationEntryLineToLine)_AnnotationEntry).Line2LineAnnotation;

            // The label target uses the intersection point and the mid angle plus 90 degrees, with
            // the shape state taken from the tool's overall pass or fail result.
            ushort shapeState = ToolPassFailState ? VectorAnnotationList.SHAPE_STATE_PASS : VectorAnnotationList.SHAPE_STATE_FAIL;

            AnnotationEntryTarget eTarget = new AnnotationEntryTarget(0, shapeState, new XYPoint(ann.point.x, ann.point.y), ann.midAngle + 90, 0, 0, ToolName);

            _Moniker.SetEntryTarget(eTarget, false);
        }
        protected override void UpdatePresentationColors()
        {
            Brush resultsLineBrush;
            // Selection overrides the pass or fail color for the point fill, the arc, the mid line
            // and the label. The point outline stays blue, and the start and end lines keep the
            // colors Regenerate gave them.
            resultsLineBrush = ToolPassFailState ? AnnotationElement.SHAPE_STATE_BRUSH_PASS : AnnotationElement.SHAPE_STATE_BRUSH_FAIL;

            Brush shapeBrush;
            shapeBrush = IsToolSelected ? AnnotationElement.SHAPE_STATE_BRUSH_SELECTED : resultsLineBrush;

            Brush textBrush = AnnotationElement.SHAPE_STATE_BRUSH_TEXT;

            _ResultPointMark.Stroke = Brushes.Blue;
            _ResultPointMark.Fill = shapeBrush;
            _Arc.Stroke = shapeBrush;
            _MidAngleProjectionLine.Stroke = shapeBrush;
            _Moniker.SetColorScheme(shapeBrush, textBrush);
        }
    }
}
