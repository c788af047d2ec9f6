/*
 * Draws a locate result held in the entry's AnnotationLocate as two parts: a fitted line, and
 * circles for the sample points. Each part sits on its own child canvas, and both canvases sit
 * inside a main canvas that serves as the element's UI element. Regenerate copies the sample
 * points and the two end points into these visuals and then recolours the line from the tool's
 * pass/fail state. Update swaps in a new locate result before redrawing. UpdateSelectionState
 * shows or collapses each child canvas, so a part can be hidden without touching what it draws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Draws a locate result: the fitted line from point 1 to point 2, always shown unless the
    /// element is hidden, and the matching sample points, shown only while the tool is selected.
    /// </summary>
    public class AnnotationElementLocate : AnnotationElement
    {
        /// <summary>
        /// Replaced by Update just before Regenerate, so a redraw always uses the latest result;
        /// the constructor itself draws nothing.
        /// </summary>
        private AnnotationLocate _AnnotationLocate;
        /// <summary>
        /// Root canvas set as AnnotationUIElement; hiding one child canvas leaves the other part on
        /// screen.
        /// </summary>
        protected Canvas _MainPanel = new Canvas();
        protected Canvas _SelectedPanel = new Canvas();
        protected Canvas _NotSelectedPanel = new Canvas();
        private Line _FitLine = new Line();
        private AnnotationVisualCircleCollection _SamplePoints = new AnnotationVisualCircleCollection();

        public AnnotationElementLocate(AnnotationEntryLocate annotationEntryLocate)
            : base(annotationEntryLocate)
        {
            if (annotationEntryLocate == null) { throw new ArgumentNullException("annotationEntryLocate == null"); }
            _AnnotationLocate = annotationEntryLocate.AnnotationLocate;

            // The line goes on the panel that stays visible when the tool is not selected, and the
            // sample points go on the panel shown only while it is selected.
            _NotSelectedPanel.Children.Add(_FitLine);
            _SelectedPanel.Children.Add(_SamplePoints);

            // Added first, so the fitted line in the later panel is drawn over the sample points.
            _MainPanel.Children.Add(_SelectedPanel);
            _MainPanel.Children.Add(_NotSelectedPanel);

            _FitLine.StrokeThickness = VECTOR_TYPE_THICKNESS;
            _SamplePoints.Opacity = POINT_TYPE_OPACITY;

            AnnotationUIElement = _MainPanel;
        }

        protected override void Regenerate()
        {
            // The radius of 2.0 is multiplied by the imager resolution factor inside Update, while
            // the line's end points below are used as they come.
            _SamplePoints.Update(_AnnotationLocate.samplePoints, SHAPE_STATE_BRUSH_SELECTED, 2.0);

            _FitLine.X1 = _AnnotationLocate.point1.x;
            _FitLine.Y1 = _AnnotationLocate.point1.y;
            _FitLine.X2 = _AnnotationLocate.point2.x;
            _FitLine.Y2 = _AnnotationLocate.point2.y;

            // Runs last so the line gets the pass or fail brush for the result just copied in.
            UpdatePresentationColors();
        }

        /// <summary>
        /// Selected shows both panels; otherwise hidden collapses both and only the fitted line
        /// stays visible.
        /// </summary>
        protected override void UpdateSelectionState()
        {
            if (IsToolSelected)
            {
                _SelectedPanel.Visibility = Visibility.Visible;
                _NotSelectedPanel.Visibility = Visibility.Visible;
            }
            else if (IsHidden)
            {
                _SelectedPanel.Visibility = Visibility.Collapsed;
                _NotSelectedPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                _SelectedPanel.Visibility = Visibility.Collapsed;
                _NotSelectedPanel.Visibility = Visibility.Visible;
            }
        }

        protected override void UpdatePresentationColors()
        {
            // The tool's pass/fail state, not the shape state, picks the reduced-opacity brush.
            Brush brush = ToolPassFailState ? SHAPE_STATE_BRUSH_PASS_LESS_OPACITY : SHAPE_STATE_BRUSH_FAIL_LESS_OPACITY;

            _FitLine.Stroke = brush;
        }

        public override void Update(AnnotationEntry annotationEntry)
        {
            // The as cast gives null for an entry of any other type, so a wrong type is also
            // reported as ArgumentNullException.
            AnnotationEntryLocate annotationEntryLocate = annotationEntry as AnnotationEntryLocate;
            if (annotationEntryLocate == null) { throw new ArgumentNullException("annotationEntryLocate == null"); }

            // The base update runs before the new locate result is stored and drawn.
            base.Update(annotationEntry);

            _AnnotationLocate = annotationEntryLocate.AnnotationLocate;

            Regenerate();
        }
    }
}
