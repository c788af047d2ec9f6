/*
 * Draws a point-to-point or point-to-line measurement from the entry's stored line, delta-line and
 * angle data. UpdateData pulls that data out of the typed entry, and Regenerate copies it into the
 * shapes on three layers. The construction shapes go on the selected panel, the result mark and
 * name label go on the not-selected panel, and the measured line sits directly on the main canvas.
 * The isPointToLine flag, fixed at construction, decides both which entry type is cast and whether
 * the input line is built. Colours follow the tool's selection and pass/fail state, and UpdateName
 * places the name label from the same measured line.
 */
using System;
using System.Windows;
using System.Windows.Media;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Point-to-point measurement overlay, also used for point-to-line. The measured line is
    /// always drawn as an arrow. When selected, the angle arc, the dashed dx/dy lines and, for
    /// point-to-line, the input line are shown; otherwise a point mark at the end of the
    /// measurement and the name label.
    /// </summary>
    public class MeasureAnnotationPointToPoint : MeasureAnnotation
    {
        /// <summary>
        /// Fixed at construction; an entry of the other type will fail its cast in UpdateData.
        /// </summary>
        private readonly bool _IsPointToLine;

        private AnnotationPoint2Point _Point2Point;
        /// <summary>
        /// Set only for point-to-line; otherwise it keeps its default and is never read.
        /// </summary>
        private AnnotationProjection _InputLine;
        /// <summary>
        /// State of the input line itself; it sets the input line's colour independently of the
        /// tool's state.
        /// </summary>
        private ushort _InputLineShapeState;

        private LineArrow _MajorLine = new LineArrow();
        private AngleArc _Arc = new AngleArc();
        private ProjectionTriangle _DeltaLines = new ProjectionTriangle();
        private ProjectionLine _InputProjectionLine = new ProjectionLine();
        private PointMark _ResultPointMark = new PointMark();

        /// <summary>
        /// The entry is an AnnotationEntryPointToLine when isPointToLine is set, an
        /// AnnotationEntryPointToPoint otherwise.
        /// </summary>
        public MeasureAnnotationPointToPoint(AnnotationEntry annotationEntry, Rect boundingRectangle, bool isPointToLine)
            : base(annotationEntry, boundingRectangle)
        {
            _IsPointToLine = isPointToLine;

            // Delta lines are added first, so the arc is drawn over them.
            _SelectedPanel.Children.Add(_DeltaLines);
            if (_IsPointToLine)
            {
                // In point-to-point mode the input line is never added to any panel, so it is
                // never shown.
                _SelectedPanel.Children.Add(_InputProjectionLine);
            }
            _SelectedPanel.Children.Add(_Arc);

            _NotSelectedPanel.Children.Add(_ResultPointMark);
            _NotSelectedPanel.Children.Add(_Moniker);

            _MainPanel.Children.Add(_SelectedPanel);
            _MainPanel.Children.Add(_NotSelectedPanel);
            // Added directly to the main canvas, outside both panels, so the selection state never
            // hides it; added last, it is drawn on top.
            _MainPanel.Children.Add(_MajorLine);

            AnnotationUIElement = _MainPanel;

            // The constructor does not call UpdateName itself.
            UpdateData(annotationEntry);
            Regenerate();
        }

        public override void UpdateData(AnnotationEntry annotationEntry)
        {
            if (_IsPointToLine)
            {
                // Hard casts throw InvalidCastException if the entry type does not match the flag.
                AnnotationPoint2Line point2Line = ((AnnotationEntryPointToLine)annotationEntry).Point2LineAnnotation;
                _Point2Point = point2Line.point2PointAnnotation;
                _InputLine = point2Line.inputLine;
                _InputLineShapeState = point2Line.inputLineShapeState;
            }
            else
            {
                _Point2Point = ((AnnotationEntryPointToPoint)annotationEntry).Point2PointAnnotation;
            }
        }

        protected override void Regenerate()
        {
            Point majorStart = new Point(_Point2Point.majorLine.startPoint.x, _Point2Point.majorLine.startPoint.y);
            Point majorEnd = new Point(_Point2Point.majorLine.endPoint.x, _Point2Point.majorLine.endPoint.y);

            _MajorLine.StartPoint = majorStart;
            _MajorLine.EndPoint = majorEnd;
            // The result mark sits on the end point of the measured line.
            _ResultPointMark.Point = majorEnd;

            _DeltaLines.PointDXStart = new Point(_Point2Point.dxLine.startPoint.x, _Point2Point.dxLine.startPoint.y);
            _DeltaLines.PointDXEnd = new Point(_Point2Point.dxLine.endPoint.x, _Point2Point.dxLine.endPoint.y);
            _DeltaLines.PointDYStart = new Point(_Point2Point.dyLine.startPoint.x, _Point2Point.dyLine.startPoint.y);
            _DeltaLines.PointDYEnd = new Point(_Point2Point.dyLine.endPoint.x, _Point2Point.dyLine.endPoint.y);

            // The entry holds the angles in degrees.
            _Arc.Center = new Point(_Point2Point.angle.point.x, _Point2Point.angle.point.y);
            _Arc.StartAngle.Degrees = _Point2Point.angle.startAngle;
            _Arc.EndAngle.Degrees = _Point2Point.angle.endAngle;
            // A fixed radius, not taken from the entry.
            _Arc.Radius = AnnotationElement.VECTOR_EXTENTION_ARC_RADIUS;
            // Called after every arc property is set, so the geometry is built from all the new
            // values.
            _Arc.UpdateGeometry();

            if (_IsPointToLine)
            {
                // The line's angle is in radians, as the projection line takes it.
                _InputProjectionLine.Point = new Point(_InputLine.line.point.x, _InputLine.line.point.y);
                _InputProjectionLine.Angle = _InputLine.line.theta;
                _InputProjectionLine.BoundingRectangle = BoundingRectangle;
                // Any input line state other than SHAPE_STATE_PASS, undefined included, gets the
                // fail brush.
                _InputProjectionLine.Stroke = _InputLineShapeState == VectorAnnotationList.SHAPE_STATE_PASS ? AnnotationElement.SHAPE_STATE_BRUSH_PASS : AnnotationElement.SHAPE_STATE_BRUSH_FAIL;
            }

            UpdatePresentationColors();
        }

        /// <summary>
        /// The name label sits at the middle of the measured line, square to it.
        /// </summary>
        protected override void UpdateName()
        {
            // The label's state comes from the tool's pass/fail state, not the entry's shape
            // state.
            ushort shapeState = ToolPassFailState ? VectorAnnotationList.SHAPE_STATE_PASS : VectorAnnotationList.SHAPE_STATE_FAIL;

            double deltaX = _Point2Point.majorLine.endPoint.x - _Point2Point.majorLine.startPoint.x;
            double deltaY = _Point2Point.majorLine.endPoint.y - _Point2Point.majorLine.startPoint.y;
            // For example, from (10,10) to (10,50): deltaX 0, deltaY 40, so the angle is 90
            // degrees, the label is turned 180 degrees and centred at (10,30).
            double lineAngleDegrees = Math.Atan2(deltaY, deltaX) * 180.0 / Math.PI;
            XYPoint center = new XYPoint(
                (_Point2Point.majorLine.startPoint.x + _Point2Point.majorLine.endPoint.x) / 2.0,
                (_Point2Point.majorLine.startPoint.y + _Point2Point.majorLine.endPoint.y) / 2.0);

            AnnotationEntryTarget eTarget = new AnnotationEntryTarget(0, shapeState, center, lineAngleDegrees + 90, 0, 0, ToolName);

            _Moniker.SetEntryTarget(eTarget, false);
        }

        protected override void UpdatePresentationColors()
        {
            Brush resultsLineBrush = ToolPassFailState ? AnnotationElement.SHAPE_STATE_BRUSH_PASS : AnnotationElement.SHAPE_STATE_BRUSH_FAIL;
            // Selection overrides pass/fail for the line, arc, mark fill and label.
            Brush shapeBrush = IsToolSelected ? AnnotationElement.SHAPE_STATE_BRUSH_SELECTED : resultsLineBrush;

            _MajorLine.Stroke = shapeBrush;
            // The mark outline is always blue, whatever the state.
            _ResultPointMark.Stroke = Brushes.Blue;
            _ResultPointMark.Fill = shapeBrush;
            _Arc.Stroke = shapeBrush;
            // The delta lines are shown only while the tool is selected, so they always use the
            // selection brush.
            _DeltaLines.Stroke = AnnotationElement.SHAPE_STATE_BRUSH_SELECTED;
            // The label takes the same brush as the measured line, so the two always match.
            _Moniker.SetColorScheme(shapeBrush, AnnotationElement.SHAPE_STATE_BRUSH_TEXT);
        }
    }
}
