/*
 * Displays a detected circle as WPF visuals built from an AnnotationCircleDetect model: an arc and
 * a centre marker, plus the fitted and ignored sample points. The constructor builds one canvas
 * tree and hands its root to the base class as the annotation's UI element. Regenerate copies the
 * current model into that tree, and Update swaps in a new model and then calls Regenerate.
 * UpdateSelectionState decides which of the two sub-panels is shown. UpdatePresentationColors sets
 * the arc's stroke from the tool's pass or fail state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using BelveTor.Languages;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    public class AnnotationElementCircleDetect : AnnotationElement
    {
        #region Fields
        /// <summary>
        /// Model whose points, centre, angles and radius Regenerate reads. The constructor sets it
        /// and Update replaces it.
        /// </summary>
        private AnnotationCircleDetect _AnnotationCircleDetect;

        // A "main class" is created to be the top-level container for this type of annotation, and is
        // the class returned from the base class via a simple call to get this instance.
        protected Canvas _MainPanel = new Canvas();

        // This Canvas is the parent of UI elements that should be ignored when
        // this type of annotation is hidden.
        protected Canvas _SelectedPanel = new Canvas();
        /// <summary>
        /// Holds the arc and the centre marker. UpdateSelectionState shows it unless the annotation
        /// is hidden.
        /// </summary>
        protected Canvas _NotSelectedPanel = new Canvas();

        /// <summary>
        /// Arc drawn at the model's centre and radius, from its start angle to its end angle.
        /// </summary>
        private AngleArc _Arc = new AngleArc();

        /// <summary>
        /// Points used in the circle fit. Regenerate draws them with the selected-tool brush.
        /// </summary>
        private AnnotationVisualCircleCollection _FitPoints = new AnnotationVisualCircleCollection();
        /// <summary>
        /// Points left out of the fit. Regenerate draws them with the weak-state brush, under the
        /// fit points.
        /// </summary>
        private AnnotationVisualCircleCollection _IgnoredPoints = new AnnotationVisualCircleCollection();
        /// <summary>
        /// Marker for the circle's centre, filled with a one-point list in Regenerate.
        /// </summary>
        private AnnotationVisualCentroidCollection _CenterAnnotation = new AnnotationVisualCentroidCollection();
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Needs an AnnotationEntryCircleDetect. Any other entry type, or null, makes the "as" cast
        /// below give null and throws ArgumentNullException.
        /// </summary>
        public AnnotationElementCircleDetect( AnnotationEntry annotationEntry )
            : base( annotationEntry )
        {
            AnnotationEntryCircleDetect annotationEntryCircleDetect = annotationEntry as AnnotationEntryCircleDetect;
            if ( annotationEntryCircleDetect == null )
            {
                throw new ArgumentNullException( "annotationEntryCircleDetect == null" );
            }

            // Only the inner circle-detect model is kept; Regenerate reads all drawing data from
            // it.
            _AnnotationCircleDetect = annotationEntryCircleDetect.AnnotationCircleDetect;

            // Arc and centre go in the panel that stays visible when the tool is not selected, so
            // a placed circle is still shown.
            _NotSelectedPanel.Children.Add( _Arc );
            _NotSelectedPanel.Children.Add( _CenterAnnotation );

            // Ignored points are added before fit points, so where the two overlap the fit points
            // draw on top.
            _SelectedPanel.Children.Add( _IgnoredPoints );
            _SelectedPanel.Children.Add( _FitPoints );

            // The selected panel is added first, so the arc and centre draw above the point
            // clouds.
            _MainPanel.Children.Add( _SelectedPanel );
            _MainPanel.Children.Add( _NotSelectedPanel );

            // Placeholder stroke only; UpdatePresentationColors replaces it with a pass or fail
            // brush when Regenerate runs.
            _Arc.Stroke = AnnotationElement.SHAPE_STATE_BRUSH_FAIL;
            _Arc.StrokeThickness = AnnotationElement.VECTOR_TYPE_THICKNESS;

            _FitPoints.Opacity = AnnotationElement.POINT_TYPE_OPACITY;
            _IgnoredPoints.Opacity = AnnotationElement.POINT_TYPE_OPACITY;

            // The base class exposes this root canvas as the whole annotation, so both panels
            // appear and hide together with it.
            AnnotationUIElement = _MainPanel;
        }
        #endregion // Constructors

        #region Overrides and Event Handlers
        /// <summary>
        /// Point collections are refreshed on every call. The centre and arc are set only when at
        /// least one fit point exists; with none, the arc is collapsed.
        /// </summary>
        protected override void Regenerate()
        {
            _IgnoredPoints.Update( _AnnotationCircleDetect.ignoredPoints, AnnotationElement.SHAPE_STATE_BRUSH_WEAK, 2 );
            _FitPoints.Update( _AnnotationCircleDetect.fitPoints, ROIConstants.ROI_TOOL_SELECTED_BRUSH, 2 );

            if ( _AnnotationCircleDetect.fitPoints.Count != 0 )
            {
                // The centre is wrapped in a one-element list because the centroid collection
                // takes a list of points.
                AnnotationPoint pointToDraw = new AnnotationPoint( _AnnotationCircleDetect.center.x,
                                                                  _AnnotationCircleDetect.center.y );
                List<AnnotationPoint> pointList = new List<AnnotationPoint>()
                {
                    pointToDraw
                };
                _CenterAnnotation.Update( -1, pointList, 0 );

                // Centre, angles and radius are all set before UpdateGeometry, so the arc's
                // geometry is rebuilt once from the full set of values.
                _Arc.Center = new System.Windows.Point( _AnnotationCircleDetect.center.x, _AnnotationCircleDetect.center.y );
                _Arc.StartAngle.Degrees = _AnnotationCircleDetect.startAngle;
                _Arc.EndAngle.Degrees = _AnnotationCircleDetect.endAngle;
                _Arc.Radius = _AnnotationCircleDetect.radius;

                _Arc.UpdateGeometry();
                // Visible is set again here because an earlier call with no fit points may have
                // collapsed the arc.
                _Arc.Visibility = Visibility.Visible;
            }
            else
            {
                _Arc.Visibility = Visibility.Collapsed;
            }

            // Colours are reapplied after every regeneration, so the arc's stroke follows the
            // current pass or fail state.
            UpdatePresentationColors();
        }


        /// <summary>
        /// Three states are checked in order. A selected tool shows both panels, even when it is
        /// also hidden. A hidden one shows neither. Otherwise only the arc and centre panel is
        /// shown.
        /// </summary>
        protected override void UpdateSelectionState()
        {
            if ( IsToolSelected )
            {
                _SelectedPanel.Visibility = Visibility.Visible;
                _NotSelectedPanel.Visibility = Visibility.Visible;
            }
            else if ( IsHidden )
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
            // Pass gives the pass brush and fail the fail brush, both in their lower-opacity
            // forms. Only the arc's stroke changes; the point colours come from Regenerate.
            Brush stateBrush = ToolPassFailState ? AnnotationElement.SHAPE_STATE_BRUSH_PASS_LESS_OPACITY : AnnotationElement.SHAPE_STATE_BRUSH_FAIL_LESS_OPACITY;
            _Arc.Stroke = stateBrush;
        }


        /// <summary>
        /// The entry is checked before base.Update, so an entry of the wrong type throws before the
        /// base class takes it in.
        /// </summary>
        public override void Update( AnnotationEntry annotationEntry )
        {
            AnnotationEntryCircleDetect annotationEntryCircleDetect = annotationEntry as AnnotationEntryCircleDetect;
            if ( annotationEntryCircleDetect == null )
            {
                throw new ArgumentNullException( "annotationEntryCircleDetect == null" );
            }

            base.Update( annotationEntry );

            // The model is replaced before Regenerate so the visuals are rebuilt from the new
            // entry.
            _AnnotationCircleDetect = annotationEntryCircleDetect.AnnotationCircleDetect;

            Regenerate();
        }
        #endregion // Overrides and Event Handlers
    }
}
