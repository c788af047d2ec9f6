/*
 * Builds a WPF control for one string annotation entry: a bracketed index and the entry's text on
 * a background filled by pass or fail state, placed and rotated from the entry's center point and
 * angle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace BelveTor.Model.Annotations.UserControls
{
    /// <summary>
    ///     Interaction logic for TextAnnotationUserControl.xaml
    /// </summary>
    public partial class TextAnnotationUserControl : System.Windows.Controls.UserControl
    {
        #region Public constructors

        /// <summary>
        ///     Constructor that scales graphic based on resolution.
        /// </summary>
        /// <param name="annotationEntryString">the string annotation entry to show</param>
        [SuppressMessage(@"Microsoft.Naming", @"CA1720:IdentifiersShouldNotContainTypeNames", MessageId = @"string", Justification = @"The 'string' is an AnnotationEntryString of 'strings'")]
        public TextAnnotationUserControl(AnnotationEntryString annotationEntryString)
        {
            if (annotationEntryString == null)
            {
                throw new ArgumentNullException(@"annotationEntryString");
            }
            InitializeComponent();
            // The shown index is ShapeIndex plus one, so an entry with ShapeIndex 0 displays as
            // "[1]".
            _DataIndexLabel.Text = @"[" + (annotationEntryString.ShapeIndex + 1).ToString() + @"]";
            _DataStringTextBlock.Text = annotationEntryString.Text;

            // Only SHAPE_STATE_PASS gets the pass brush; any other state value gets the fail
            // brush.
            _DataBackgroundRectangle.Fill = annotationEntryString.ShapeState == VectorAnnotationList.SHAPE_STATE_PASS ? AnnotationElement.SHAPE_STATE_BRUSH_PASS : AnnotationElement.SHAPE_STATE_BRUSH_FAIL;
            _DataBackgroundPolygon.Fill = _DataBackgroundRectangle.Fill;
            Margin = new Thickness(
                annotationEntryString.CenterPoint.X,
                annotationEntryString.CenterPoint.Y,
                0,
                0);
            // RenderTransformOrigin keeps its default of the top-left corner, so the rotation
            // pivots about the center point just set by Margin.
            RenderTransform = new RotateTransform(annotationEntryString.ShapeRotationDegrees);
        }

        #endregion Public constructors
    }
}
