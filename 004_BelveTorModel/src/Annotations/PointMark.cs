/*
 * Draws a small circle centered on Point, with a radius of 3 units times the imager resolution
 * scale factor.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    sealed public class PointMark : Shape
    {
        /* Default constructor, to create the default path with start and end. */
        public PointMark()
        {
            this.StrokeThickness = AnnotationElement.VECTOR_EXTENTION_TYPE_THICKNESS;

            // The scale factor is read only here; later values do not resize an existing mark.
            this.geometry.RadiusX = 3 * ZoomLevels.ImagerResolutionScaleFactor;
            this.geometry.RadiusY = 3 * ZoomLevels.ImagerResolutionScaleFactor;
        }

        /// <summary>
        /// Both the setter and the change callback move the ellipse center, so values set by
        /// binding or SetValue, which bypass the setter, also take effect.
        /// </summary>
        public Point Point
        {
            get { return (Point)GetValue(PointProperty); }
            set
            {
                SetValue(PointProperty, value);
                this.geometry.Center = this.Point;
            }
        }

        public static readonly DependencyProperty PointProperty =
            DependencyProperty.Register("Point", typeof(Point), typeof(PointMark),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender, OnPointChanged));

        private static void OnPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PointMark)d).geometry.Center = (Point)e.NewValue;
        }

        static PointMark()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PointMark), new FrameworkPropertyMetadata(typeof(PointMark))
            );
        }

        private EllipseGeometry geometry = new EllipseGeometry();

        protected override Geometry DefiningGeometry
        {
            get
            {
                return this.geometry;
            }
        }
    }
}
