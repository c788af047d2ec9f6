/*
 * Draws a line-detection result on a WPF Canvas split into two child panels: one holds only the
 * fitted line, and the other holds the angle arc, the projection lines and the fit and ignored
 * point markers. Regenerate lays these shapes out from the AnnotationLineDetect data and then
 * recolours the fitted line by pass/fail state. Update takes new data from an entry and calls
 * Regenerate. UpdateSelectionState shows everything while the tool is selected, only the fitted
 * line otherwise, and nothing when hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationElementLineDetect : AnnotationElement
	{
		#region Fields
		private AnnotationLineDetect _AnnotationLineDetect;
		protected Canvas _MainPanel = new Canvas();
		protected Canvas _SelectedPanel = new Canvas();
		protected Canvas _NotSelectedPanel = new Canvas();
		private Line _FitLine = new Line();
		private AngleArc _AngleArc = new AngleArc();
		private Projection2Lines _ProjectionLine = new Projection2Lines();
		private AnnotationVisualCircleCollection _FitPoints = new AnnotationVisualCircleCollection();
		private AnnotationVisualCircleCollection _IgnoredPoints = new AnnotationVisualCircleCollection();
		#endregion

		#region Constructor
		public AnnotationElementLineDetect(AnnotationEntry annotationEntry)
			: base(annotationEntry)
		{
			var annotationEntryLineDetect = annotationEntry as AnnotationEntryLineDetect;
			if (annotationEntryLineDetect == null) { throw new System.ArgumentNullException("annotationEntryLineDetect == null"); }
			_AnnotationLineDetect = annotationEntryLineDetect.AnnotationLineDetect;

			_NotSelectedPanel.Children.Add(_FitLine);
			_SelectedPanel.Children.Add(_AngleArc);
			_SelectedPanel.Children.Add(_ProjectionLine);
			_SelectedPanel.Children.Add(_IgnoredPoints);
			_SelectedPanel.Children.Add(_FitPoints);

			_MainPanel.Children.Add(_SelectedPanel);
			_MainPanel.Children.Add(_NotSelectedPanel);

			// This fail brush is only the starting stroke; UpdatePresentationColors replaces it on
			// every Regenerate.
			_FitLine.Stroke = SHAPE_STATE_BRUSH_FAIL;
			_FitLine.StrokeThickness = VECTOR_TYPE_THICKNESS;
			_ProjectionLine.Stroke = SHAPE_STATE_BRUSH_SELECTED;
			_ProjectionLine.StrokeThickness = VECTOR_EXTENTION_TYPE_THICKNESS;
			
			_FitPoints.Opacity = POINT_TYPE_OPACITY;
			_IgnoredPoints.Opacity = POINT_TYPE_OPACITY;

			_AngleArc.Directional = true;
			_AngleArc.StrokeThickness = VECTOR_EXTENTION_TYPE_THICKNESS;
			AnnotationUIElement = _MainPanel;
		}
		#endregion

		#region Methods
		protected override void Regenerate()
		{
			// The point markers are refreshed before the fit-point check, so ignored and fit
			// points are still drawn when no line was fitted.
			_IgnoredPoints.Update(_AnnotationLineDetect.ignoredPoints, SHAPE_STATE_BRUSH_WEAK, 2.0);
			_FitPoints.Update(_AnnotationLineDetect.fitPoints, SHAPE_STATE_BRUSH_SELECTED, 2.0);

			// With no fit points, the start and end points are not used at all, and the line, arc
			// and projection are collapsed instead.
			if (_AnnotationLineDetect.fitPoints.Count != 0)
			{
				_FitLine.Visibility = System.Windows.Visibility.Visible;
				_FitLine.X1 = _AnnotationLineDetect.start_point.x;
				_FitLine.Y1 = _AnnotationLineDetect.start_point.y;
				_FitLine.X2 = _AnnotationLineDetect.end_point.x;
				_FitLine.Y2 = _AnnotationLineDetect.end_point.y;

				_AngleArc.Visibility = System.Windows.Visibility.Visible;
				// The arc is centred on the segment's midpoint and sweeps from 0 to the segment's
				// direction: a start of (0,0) and an end of (10,10) give a centre of (5,5) and an
				// end angle of Atan2(10,10) ≈ 0.785 rad.
				_AngleArc.Center = new Point((_AnnotationLineDetect.end_point.x + _AnnotationLineDetect.start_point.x) / 2.0f, (_AnnotationLineDetect.end_point.y + _AnnotationLineDetect.start_point.y) / 2.0f);
				_AngleArc.StartAngle.Radians = 0.0f;
				_AngleArc.EndAngle.Radians = Math.Atan2(_AnnotationLineDetect.end_point.y - _AnnotationLineDetect.start_point.y, _AnnotationLineDetect.end_point.x - _AnnotationLineDetect.start_point.x);
				_AngleArc.Radius = VECTOR_EXTENTION_ARC_RADIUS;
				_AngleArc.Extend = true;
				_AngleArc.Stroke = SHAPE_STATE_BRUSH_SELECTED;
				// The geometry is rebuilt only after every arc property above has been set.
				_AngleArc.UpdateGeometry();

				Point p1 = new Point(_AnnotationLineDetect.start_point.x, _AnnotationLineDetect.start_point.y);
				Point p2 = new Point(_AnnotationLineDetect.end_point.x, _AnnotationLineDetect.end_point.y);
				_ProjectionLine.Visibility = System.Windows.Visibility.Visible;
				_ProjectionLine.Point1 = p1;
				_ProjectionLine.Point2 = p2;
			}
			else
			{
				_FitLine.Visibility = System.Windows.Visibility.Collapsed;

				_AngleArc.Visibility = System.Windows.Visibility.Collapsed;

				_ProjectionLine.Visibility = System.Windows.Visibility.Collapsed;
			}

			UpdatePresentationColors();
		}

		protected override void UpdateSelectionState()
		{
			// IsHidden is consulted only when the tool is not selected, so a selected tool shows
			// both panels even if it is hidden.
			if (IsToolSelected)
			{
				_SelectedPanel.Visibility = System.Windows.Visibility.Visible;
				_NotSelectedPanel.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				if (IsHidden)
				{
					_SelectedPanel.Visibility = System.Windows.Visibility.Collapsed;
					_NotSelectedPanel.Visibility = System.Windows.Visibility.Collapsed;
				}
				else
				{
					_SelectedPanel.Visibility = System.Windows.Visibility.Collapsed;
					_NotSelectedPanel.Visibility = System.Windows.Visibility.Visible;
				}
			}
		}
		protected override void UpdatePresentationColors()
		{
			// A pass picks the reduced-opacity pass brush and a fail picks the reduced-opacity
			// fail brush; only the fitted line is recoloured, and the other shapes keep the
			// brushes set in the constructor and in Regenerate.
			Brush brush = ToolPassFailState ? SHAPE_STATE_BRUSH_PASS_LESS_OPACITY : SHAPE_STATE_BRUSH_FAIL_LESS_OPACITY;

			_FitLine.Stroke = brush;
		}

		public override void Update(AnnotationEntry annotationEntry)
		{
			var annotationEntryLineDetect = annotationEntry as AnnotationEntryLineDetect;
			if (annotationEntryLineDetect == null) { throw new System.ArgumentNullException("annotationEntryLineDetect == null"); }

			base.Update(annotationEntry);

			_AnnotationLineDetect = annotationEntryLineDetect.AnnotationLineDetect;

			Regenerate();
		}
		#endregion
	}
}
