using System;
using System.Diagnostics.CodeAnalysis;

namespace BelveTor.Model.Annotations.UserControls
{
    /// <summary>
    ///     Interaction logic for AnchorPointAnnotationUserControl.xaml
    /// </summary>
    public partial class AnchorPointAnnotationUserControl
    {
        #region Public constructors

        /// <summary>Constructor that scale graphic based on resolution, sets location and rotation</summary>
        /// <param name="annotationEntryAnchorPoint">Anchor point to be annotated</param>
        public AnchorPointAnnotationUserControl(AnnotationEntryAnchorPoint annotationEntryAnchorPoint)
        {
            if (annotationEntryAnchorPoint == null)
            {
                throw new ArgumentNullException(@"annotationEntryAnchorPoint");
            }
            InitializeComponent();
            // The grid is 50 units square scaled by the imager resolution factor, so the marker
            // grows with higher-resolution images.
            _MainGrid.Width = 50 * Common.ZoomLevels.ImagerResolutionScaleFactor;
            _MainGrid.Height = 50 * Common.ZoomLevels.ImagerResolutionScaleFactor;
            double pointX = annotationEntryAnchorPoint.Point.X;
            double pointY = annotationEntryAnchorPoint.Point.Y;

            // if any value in the anchor point collection is NaN, the annotation is faulty and shall not be shown
            if (double.IsNaN(pointX) || double.IsNaN(pointY))
            {
                return;
            }

            // Set location and rotation of this top-level control (centered about anchor point)
            Margin = new System.Windows.Thickness(
                pointX - 25.5 * Common.ZoomLevels.ImagerResolutionScaleFactor,
                pointY - 25.5 * Common.ZoomLevels.ImagerResolutionScaleFactor,
                0,
                0);
            // Rotation is about the centre of the control (0.5, 0.5), not its top-left corner.
            RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            RenderTransform = new System.Windows.Media.RotateTransform(annotationEntryAnchorPoint.RotationAngleDegrees);
        }

        #endregion Public constructors

        #region Public properties

        /// <summary>Set the target this annotation for this anchor point at given location & rotation on-screen</summary>
        public AnnotationEntryAnchorPoint AnnotationEntryAnchorPoint
        {
            // Unlike the constructor, this setter has no null or NaN check and does not set
            // RenderTransformOrigin. It relies on the origin the constructor already set.
            set
            {
                Margin = new System.Windows.Thickness(
                    value.Point.X - 25.5 * Common.ZoomLevels.ImagerResolutionScaleFactor,
                    value.Point.Y - 25.5 * Common.ZoomLevels.ImagerResolutionScaleFactor,
                    0,
                    0);

                RenderTransform = new System.Windows.Media.RotateTransform(value.RotationAngleDegrees);
            }
        }

        #endregion Public properties
    }
}
