using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;

namespace BelveTor.Model.Annotations.UserControls
{
    /// <summary>
    ///     Interaction logic for TargetAnnotationUserControl.xaml
    ///     This is a composition of shapes that resides in upper-left quadrant and uses translation
    ///     to render in all four quadrants and along y-axis.
    ///     The "anchor point" is the top-left corner of the TargetAnnotationUserControl.
    ///     This is the point to apply when rotating shape, hence, set RenderTransformOrigin.
    /// </summary>
    public partial class TargetAnnotationUserControl
    {
        #region Private variables

        /// <summary>NOTE: Transform instances are objects</summary>
        private TranslateTransform _TranslateTransform = new TranslateTransform();

        private ScaleTransform _ScaleTransform = new ScaleTransform();
        private TransformGroup _TransformGroup = new TransformGroup();
        private RotateTransform _RotateTransform = new RotateTransform();

        #endregion Private variables

        #region Public constructors

        /// <summary>
        ///     Default Constructor that scales graphic based on resolution, drawn at 0,0, for use by
        ///     DataTemplate
        /// </summary>
        public TargetAnnotationUserControl()
        {
            // Used by DataTemplate. The shape stays at 0,0 with identity transforms until
            // SetEntryTarget or ZoomLevel is applied.
            Init();
        }

        /// <summary>Constructor that scale graphic based on resolution, sets location and rotation</summary>
        /// <param name="annotationEntryTarget">an AnnotationEntryTarget</param>
        [SuppressMessage(@"Microsoft.Naming", @"CA1720:IdentifiersShouldNotContainTypeNames", MessageId = @"string", Justification = @"The 'string' is an AnnotationEntryTarget of 'strings'")]
        public TargetAnnotationUserControl(AnnotationEntryTarget annotationEntryTarget)
        {
            Init();
            SetEntryTarget(annotationEntryTarget);
        }

        /// <summary>Initialize TransformGroup to apply rotate, translate, and scale transforms</summary>
        private void Init()
        {
            InitializeComponent();
            // Order matters. Children apply in sequence: rotate about (0,0), then move to the
            // centre point, then scale. Rotating first turns the shape about its top-left anchor
            // before it is moved.
            _TransformGroup.Children.Add(_RotateTransform);
            _TransformGroup.Children.Add(_TranslateTransform);
            _TransformGroup.Children.Add(_ScaleTransform);
            RenderTransform = _TransformGroup;
        }

        #endregion Public constructors

        #region Public methods

        /// <summary>Sets the target this annotation at given location & rotation on-screen</summary>
        /// <param name="annotationEntryTarget">the target</param>
        /// <param name="showIndex">optional boolean to show or not index of string; default is to show it.</param>
        [SuppressMessage(@"Microsoft.Usage", @"CA2233:OperationsShouldNotOverflow", MessageId = @"annotationEntryTarget.ShapeIndex+1", Justification = @"if added to uint, 1 overflows int")]
        public void SetEntryTarget(AnnotationEntryTarget annotationEntryTarget, bool showIndex = true)
        {
            if (annotationEntryTarget == null)
            {
                throw new ArgumentNullException(@"annotationEntryTarget");
            }
            if (showIndex)
            {
                // ShapeIndex is zero-based but shown one-based. For example, ShapeIndex 0 shows
                // "[1]".
                _DataIndexLabel.Text = @"[" + (annotationEntryTarget.ShapeIndex + 1).ToString() + @"]";
            } else
            {
                // Only this branch changes Visibility. A later call with showIndex true sets the
                // text but leaves the label collapsed.
                _DataIndexLabel.Visibility = System.Windows.Visibility.Collapsed;
            }

            _DataStringTextBlock.Text = annotationEntryTarget.Text;
            // X sits at half the stroke thickness so the full stroke width lands inside the
            // control.
            _StemLine.X1 = _StemLine.StrokeThickness / 2;
            _StemLine.Y1 = 0;
            _StemLine.X2 = _StemLine.StrokeThickness / 2;
            // The stem grows with the target. For example, TargetHeight 20 gives a stem 12 units
            // long.
            _StemLine.Y2 = 2 + (annotationEntryTarget.TargetHeight / 2);
            _RotateTransform.Angle = annotationEntryTarget.ShapeRotationDegrees;
            _TranslateTransform.X = annotationEntryTarget.CenterPoint.X;
            _TranslateTransform.Y = annotationEntryTarget.CenterPoint.Y;

            // NOTE: Scale x-y located at centerpoint
            _ScaleTransform.CenterX = _TranslateTransform.X;
            _ScaleTransform.CenterY = _TranslateTransform.Y;
        }

        /// <summary>Change background and text colors to match schema</summary>
        /// <param name="backGroundBrush">background color</param>
        /// <param name="textBrush">text color</param>
        public void SetColorScheme(Brush backGroundBrush, Brush textBrush)
        {
            // The moniker pointer and the data box share one background so they read as a single
            // tag. The index label keeps its own foreground.
            _MonikerBackgroundPolygon.Fill = backGroundBrush;
            _DataBackgroundRectangle.Fill = backGroundBrush;
            _DataStringTextBlock.Foreground = textBrush;
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        ///     Set the scale of the annotation given a zoom level
        /// </summary>
        public Common.ZoomLevels.Entry ZoomLevel
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(@"ZoomLevel == null");
                }
                // The scale is 0.05 × FontSize. For example, FontSize 20 gives 1.0 (natural size)
                // and FontSize 10 gives 0.5.
                _ScaleTransform.ScaleX = 0.05 * value.FontSize;
                _ScaleTransform.ScaleY = 0.05 * value.FontSize;
            }
        }

        #endregion Public properties
    }
}
