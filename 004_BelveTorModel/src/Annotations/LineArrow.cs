/*
 * Draws a straight line from StartPoint to EndPoint with a two-stroke arrowhead at EndPoint, all
 * in one GeometryGroup used as the shape's geometry. The three LineGeometry objects are created
 * once and only their points are rewritten. Any change to either endpoint reruns UpdateGeometry,
 * whether it comes through the setters or through the dependency-property callbacks.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    sealed public class LineArrow : Shape
    {
        /* Default constructor, to create the default path with start and end. */
        public LineArrow()
        {
            this.StrokeThickness = AnnotationElement.VECTOR_EXTENTION_TYPE_THICKNESS;

            group.Children.Add(line);
            group.Children.Add(arrow_1);
            group.Children.Add(arrow_2);
        }

        /// <summary>
        /// The arrowhead strokes are 10 scaled units long at 20 degrees to either side of the line
        /// direction. For example, at scale 1 a start of (0,0) and end of (100,0) give angle 0 and
        /// arrow points near (90.6, -3.4) and (90.6, 3.4). If both points are equal, Atan2 returns
        /// 0, so the head is drawn as for a line heading along +x.
        /// </summary>
        private void UpdateGeometry()
        {
            line.StartPoint = this.StartPoint;
            line.EndPoint = this.EndPoint;

            double arrow_length = 10 * ZoomLevels.ImagerResolutionScaleFactor;
            double arrow_angle = 20 * Math.PI / 180;
            double angle = Math.Atan2(EndPoint.Y-StartPoint.Y, this.EndPoint.X-this.StartPoint.X);

            Point arrow_1_pt = new Point(EndPoint.X - arrow_length * Math.Cos(angle + arrow_angle), EndPoint.Y - arrow_length * Math.Sin(angle + arrow_angle));
            Point arrow_2_pt = new Point(EndPoint.X - arrow_length * Math.Cos(angle - arrow_angle), EndPoint.Y - arrow_length * Math.Sin(angle - arrow_angle));

            arrow_1.StartPoint = EndPoint;
            arrow_1.EndPoint = arrow_1_pt;
            arrow_2.StartPoint = EndPoint;
            arrow_2.EndPoint = arrow_2_pt;
        }

        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set
            {
                SetValue(StartPointProperty, value);
                UpdateGeometry();
            }
        }
        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set
            {
                SetValue(EndPointProperty, value);
                UpdateGeometry();
            }
        }

        /// <summary>
        /// The change callback covers values set by binding, style or SetValue, which bypass the
        /// CLR setter.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty =
            DependencyProperty.Register("StartPoint", typeof(Point), typeof(LineArrow),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((LineArrow)d).UpdateGeometry()));

        public static readonly DependencyProperty EndPointProperty =
            DependencyProperty.Register("EndPoint", typeof(Point), typeof(LineArrow),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((LineArrow)d).UpdateGeometry()));

        static LineArrow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(LineArrow), new FrameworkPropertyMetadata(typeof(LineArrow))
            );
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these objects exist when the
        /// constructor adds them to the group.
        /// </summary>
        private LineGeometry line = new LineGeometry();
        private LineGeometry arrow_1 = new LineGeometry();
        private LineGeometry arrow_2 = new LineGeometry();
        private GeometryGroup group = new GeometryGroup();

        protected override Geometry DefiningGeometry
        {
            get
            {
                return this.group;
            }
        }
    }
}
