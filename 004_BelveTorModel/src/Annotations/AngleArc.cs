/*
 * Draws an angle annotation as a WPF shape: an arc around Center from StartAngle to EndAngle, with
 * optional arrowhead lines at the arc end and an optional extension line along the start angle.
 * All pieces sit in one GeometryGroup that serves as the shape's geometry, so they share stroke
 * and thickness. Changing Center, Radius or the angles does not rebuild anything; the caller sets
 * them and then calls UpdateGeometry. Toggling Directional or Extend adds or removes their line
 * geometries in the group, and UpdateGeometry fills in only the pieces that are switched on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    sealed public class AngleArc: Shape
    {
        /* Default constructor, to create the default path with start and end. */
        public AngleArc()
        {
            // Field initializers have already created these objects. Nesting the segment in the
            // figure, the figure in the path geometry, and that in the group is what makes the arc
            // part of the drawn shape.
            path_figure.Segments.Add(arc_segment);
            arc_geometry.Figures.Add(path_figure);
            group.Children.Add(arc_geometry);

            this.StrokeThickness = AnnotationElement.VECTOR_EXTENTION_TYPE_THICKNESS; 
        }

        /// <summary>
        /// Angles grow clockwise on screen because y points down, which matches
        /// SweepDirection.Clockwise for an increasing angle.
        /// </summary>
        public void UpdateGeometry()
        {
            double startAngle = this.StartAngle.Radians;
            double endAngle = this.EndAngle.Radians;

            // Equal angles mean a full circle. An ArcSegment that ends where it starts draws
            // nothing, so the end is pulled back by 0.01 degree and the figure is closed, giving a
            // 359.99 degree arc.
            if (endAngle == startAngle)
            {
                endAngle = startAngle - 0.01 * Math.PI / 180;
                path_figure.IsClosed = true;
            }
            else
            {
                path_figure.IsClosed = false;
            }

            // Moves angles in (-2pi, 0) up into (0, 2pi). This is a single addition, so values
            // below -2pi stay negative.
            startAngle = startAngle < 0.0 ? startAngle + 2 * Math.PI : startAngle;
            endAngle = endAngle < 0 ? endAngle + 2 * Math.PI : endAngle;

            // Makes the sweep positive. For example, start 350 degrees and end 10 degrees become
            // end 370 degrees and a 20 degree sweep.
            if (endAngle < startAngle)
            {
                endAngle += 2 * Math.PI;
            }

            double sweepAngle = endAngle - startAngle;

            SweepDirection sweepDirection;
            bool isLargeArc;
            // A directional arc uses the large-arc flag only for a full circle. Any other sweep over
            // pi is instead drawn counterclockwise, along the short way round.
            if (this.Directional)
            {
                sweepDirection = sweepAngle > Math.PI && !path_figure.IsClosed ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                isLargeArc = path_figure.IsClosed;
            }
            else
            {
                // Non-directional arcs always run clockwise from start to end and take the large
                // arc once the sweep passes 180 degrees, for example at 200 degrees.
                sweepDirection = SweepDirection.Clockwise;
                isLargeArc = sweepAngle > Math.PI;
            }

            Point startPoint = this.Center + new Vector(Math.Cos(startAngle), Math.Sin(startAngle)) * this.Radius;
            Point endPoint = this.Center + new Vector(Math.Cos(endAngle), Math.Sin(endAngle)) * this.Radius;

            arc_segment.Point = endPoint;
            arc_segment.Size = new Size(this.Radius, this.Radius);
            arc_segment.IsLargeArc = isLargeArc;
            arc_segment.SweepDirection = sweepDirection;
            path_figure.StartPoint = startPoint;


            // arrow_1 and arrow_2 are non-null only while Directional is true, because its setter
            // creates them.
            if (Directional)
            {
                // Each arrowhead line is 10 units times the imager resolution factor, spread 20
                // degrees to either side of arrow_offSetAngle.
                double arrow_length = 10 * ZoomLevels.ImagerResolutionScaleFactor;
                double arrow_angle = 20 * Math.PI/180;
                double arrow_offSetAngle;

                // The base direction comes from the unadjusted EndAngle. It is turned a quarter
                // turn back for a counterclockwise sweep or forward for a clockwise one, then
                // moved 0.15 radian toward EndAngle.
                if (sweepDirection == SweepDirection.Counterclockwise)
                {
                    arrow_offSetAngle = EndAngle.Radians - Math.PI/2 + 0.15;
                }
                else
                {
                    arrow_offSetAngle = EndAngle.Radians + Math.PI/2 - 0.15;
                }

                // Both points step back from the arc end against the offset direction, so the two
                // lines meet at endPoint in a V.
                Point arrow_1_pt = new Point(endPoint.X - arrow_length * Math.Cos(arrow_offSetAngle + arrow_angle), endPoint.Y - arrow_length * Math.Sin(arrow_offSetAngle + arrow_angle));
                Point arrow_2_pt = new Point(endPoint.X - arrow_length * Math.Cos(arrow_offSetAngle - arrow_angle), endPoint.Y - arrow_length * Math.Sin(arrow_offSetAngle - arrow_angle));

                arrow_1.StartPoint = endPoint;
                arrow_1.EndPoint = arrow_1_pt;
                arrow_2.StartPoint = endPoint;
                arrow_2.EndPoint = arrow_2_pt;
            }

            if (Extend)
            {
                // The extension runs from Center through the start of the arc and ends 10 scaled
                // units past the radius.
                double length = Radius + 10 * ZoomLevels.ImagerResolutionScaleFactor;
                Point end_pt = new Point(Center.X + length * StartAngle.Cos, Center.Y + length * StartAngle.Sin);

                extention_line.StartPoint = this.Center;
                extention_line.EndPoint = end_pt;
            }
        }

        public Point Center
        {
            get { return (Point)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }
        /// <summary>
        /// StartAngle and EndAngle are plain properties over mutable Angle objects. Callers can set
        /// Radians on the returned object, but nothing redraws until UpdateGeometry runs.
        /// </summary>
        public Angle StartAngle
        {
            get { return _StartAngle; }
            set { _StartAngle = value; }
        }
        public Angle EndAngle
        {
            get { return _EndAngle; }
            set { _EndAngle = value; }
        }
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }
        /// <summary>
        /// Switching on creates a new LineGeometry and adds it to the group, and switching off
        /// removes and drops it. The equality check keeps a repeated set from adding a second line.
        /// </summary>
        public bool Extend
        {
            get { return (bool)GetValue(ExtendProperty); }
            set
            {
                if(this.Extend != value)
                {
                    SetValue(ExtendProperty, value);
                    if (value)
                    {
                        this.extention_line = new LineGeometry();
                        this.group.Children.Add(this.extention_line);
                    }
                    else
                    {
                        this.group.Children.Remove(this.extention_line);
                        this.extention_line = null;
                    }
                }
            }
        }
        public bool Directional
        {
            get { return (bool)GetValue(DirectionalProperty); }
            set
            {
                if (this.Directional != value)
                {
                    SetValue(DirectionalProperty, value);
                    if (value)
                    {
                        this.arrow_1 = new LineGeometry();
                        this.arrow_2 = new LineGeometry();
                        this.group.Children.Add(this.arrow_1);
                        this.group.Children.Add(this.arrow_2);
                    }
                    else
                    {
                        this.group.Children.Remove(this.arrow_1);
                        this.group.Children.Remove(this.arrow_2);
                        this.arrow_1 = null;
                        this.arrow_2 = null;
                    }
                }
            }
        }

        private PathGeometry arc_geometry = new PathGeometry();
        private LineGeometry extention_line = new LineGeometry();
        private GeometryGroup group = new GeometryGroup();
        private PathFigure path_figure = new PathFigure();
        private ArcSegment arc_segment = new ArcSegment();

        private LineGeometry arrow_1;
        private LineGeometry arrow_2;

        private Angle _StartAngle = new Angle();
        private Angle _EndAngle = new Angle();

        /// <summary>
        /// AffectsRender only invalidates rendering; the arc still needs UpdateGeometry after
        /// Center or Radius change.
        /// </summary>
        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register("Center", typeof(Point), typeof(AngleArc),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(double), typeof(AngleArc),
            new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ExtendProperty =
            DependencyProperty.Register("Extend", typeof(bool), typeof(AngleArc),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DirectionalProperty =
            DependencyProperty.Register("Directional", typeof(bool), typeof(AngleArc),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Makes WPF look up styles keyed to AngleArc rather than to Shape.
        /// </summary>
        static AngleArc()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(AngleArc), new FrameworkPropertyMetadata(typeof(AngleArc))
            );
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                return this.group;
            }
        }
    }
}
