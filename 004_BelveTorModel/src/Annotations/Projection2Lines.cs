/*
 * Draws two dashed rays as one WPF shape. One ray starts at the first point and runs away from the
 * second; the other starts at the second point and runs away from the first, both along the line
 * through the two points. Point1 and Point2 are dependency properties. Their change callback and
 * their CLR setters rebuild both LineGeometry objects inside the single GeometryGroup returned as
 * DefiningGeometry. Each ray is 10000 units long unless a non-empty bounding rectangle is passed
 * to SetLineGeometry. In that case the ray is cut to the two places where it crosses the
 * rectangle's edges, found with get_line_intersection.
 */
namespace BelveTor.Model.Annotations
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Shape of two dashed lines extending outward from two points along the line joining them.
    /// </summary>
    public sealed class Projection2Lines : Shape
    {
        /// <summary>
        /// AffectsRender makes WPF re-render when the point changes; the callback runs only when
        /// the new value differs from the old.
        /// </summary>
        public static readonly DependencyProperty Point1Property = DependencyProperty.Register(
           "Point1",
            typeof(Point),
            typeof(Projection2Lines),
            new FrameworkPropertyMetadata(
                new Point(0, 0),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnPointChanged));

        /// <summary>
        /// The registered name is "Point2", matching the CLR wrapper; bindings and styles
        /// go by the registered name.
        /// </summary>
        public static readonly DependencyProperty Point2Property = DependencyProperty.Register(
            "Point2",
            typeof(Point),
            typeof(Projection2Lines),
            new FrameworkPropertyMetadata(
                new Point(0, 0),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnPointChanged));

        private static void OnPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The `as` cast makes the callback do nothing for any other object type.
            Projection2Lines shape = d as Projection2Lines;
            if (shape != null)
            {
                shape.UpdateGeometry();
            }
        }

        /// <summary>
        /// The group is created once and returned as DefiningGeometry, so moving the line points
        /// changes the output without replacing the geometry.
        /// </summary>
        private GeometryGroup _group = new GeometryGroup();

        private LineGeometry _line1 = new LineGeometry();

        private LineGeometry _line2 = new LineGeometry();

        static Projection2Lines()
        {
            // Override the metadata of the DefaultStyleKeyProperty because we're not using a Style
            // that's defined in themes/generic.xaml.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(Projection2Lines),
                new FrameworkPropertyMetadata(typeof(Projection2Lines)));
        }

        /// <summary>
        /// With both points at the origin, Atan2(0, 0) is 0, so the rays run horizontally from
        /// (0,0), one toward -X and one toward +X, until points are set.
        /// </summary>
        public Projection2Lines()
        {
            this.Init(new Point(), new Point());
        }

        /// <summary>
        /// These points only go to Init; Point1 and Point2 keep their (0,0) default, so setting
        /// either one later recomputes both rays using (0,0) for the other.
        /// </summary>
        public Projection2Lines(Point point1, Point point2)
        {
            this.Init(point1, point2);
        }

        /// <summary>
        /// Common initialization 
        /// </summary>
        private void Init(Point point1, Point point2, Rect boundingRectangle = new Rect())
        {
            // Set up the defaults
            this.StrokeThickness = AnnotationElement.VECTOR_EXTENTION_TYPE_THICKNESS;
            // Dash array values are multiples of StrokeThickness, so 5,5 gives dashes and gaps of
            // five thicknesses each, for example 10 units at a scale factor of 1.
            this.StrokeDashArray = new DoubleCollection();
            this.StrokeDashArray.Add(5);
            this.StrokeDashArray.Add(5);
           
            // The lines are added to the group only here, and Init runs once per instance.
            this._group.Children.Add(this._line1);

            this._group.Children.Add(this._line2);

            // Compute the line direction vector
            double angle = System.Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);

            // The angle points from point1 toward point2, and SetLineGeometry subtracts that
            // direction, so line1 runs away from point2.
            SetLineGeometry(this._line1, point1, angle, boundingRectangle);

            // Adding PI reverses the direction, so line2 runs away from point1.
            SetLineGeometry(this._line2, point2, angle + System.Math.PI, boundingRectangle);
        }

        public Point Point1
        {
            get
            {
                return (Point)this.GetValue(Point1Property);
            }

            set
            {
                this.SetValue(Point1Property, value);
                // The line geometries are rebuilt on each set, through the wrapper or through the
                // property changed callback for values set by SetValue or a binding.
                this.UpdateGeometry();
            }
        }

        public Point Point2
        {
            get
            {
                return (Point)this.GetValue(Point2Property);
            }

            set
            {
                this.SetValue(Point2Property, value);
                this.UpdateGeometry();
            }
        }

        /// <summary>
        /// Both property values are read fresh, so the rays always reflect the current pair of
        /// points.
        /// </summary>
        private void UpdateGeometry()
        {
            // Compute the line direction vector
            double angle = System.Math.Atan2(this.Point2.Y - this.Point1.Y, this.Point2.X - this.Point1.X);

            this.SetLineGeometry(this._line1, this.Point1, angle);

            this.SetLineGeometry(this._line2, this.Point2, angle + System.Math.PI);
        }

        /// <summary>
        /// The default Rect() has zero width and height, which skips the clipping branch and leaves
        /// the full 10000-unit ray.
        /// </summary>
        private void SetLineGeometry(LineGeometry line, Point point, double angle, Rect boundingRectangle = new Rect())
        {
            // Create a line starting at the point and extending outward at an angle
            int lineMaxLength = 10000;
            Point pt1 = point;
            // Example: point (0,0) at angle 0 ends at (-10000,0); point (10,0) at angle PI has cos
            // -1, so it ends near (10010,0).
            Point pt2 = new Point(point.X - lineMaxLength * System.Math.Cos(angle), point.Y - lineMaxLength * System.Math.Sin(angle));

            // If a bounding rectangle was supplied as a parameter, scale this line to fit
            if (boundingRectangle.Width != 0 && boundingRectangle.Height != 0)
            {
                // The first crossing found goes into intersectionPt1 and the next into
                // intersectionPt2; the flags record which slots are filled.
                Point intersectionPt1 = new Point(), intersectionPt2 = new Point();
                bool hasIntersection = false, hasSecondIntersection = false;
                // Start with the top edge, TopLeft to TopRight.
                Point boundaryEdgeStart = boundingRectangle.TopLeft;
                Point boundaryEdgeEnd = boundingRectangle.TopRight;

                // Check to see if the line intersects the top of the bounding rectangle
                var result = Projection2Lines.get_line_intersection(pt1, pt2, boundaryEdgeStart, boundaryEdgeEnd);
                if (!double.IsNaN(result.X))
                {
                    intersectionPt1 = result;
                    hasIntersection = true;
                }

                // Check to see if the line intersects the right of the bounding rectangle
                boundaryEdgeStart = boundingRectangle.BottomRight;
                // Right edge: BottomRight to TopRight, reusing the end point left from the top
                // edge check.
                result = Projection2Lines.get_line_intersection(pt1, pt2, boundaryEdgeStart, boundaryEdgeEnd);
                if (!double.IsNaN(result.X))
                {
                    if (!hasIntersection)
                    {
                        intersectionPt1 = result;
                        hasIntersection = true;
                    }
                    else
                    {
                        intersectionPt2 = result;
                        hasSecondIntersection = true;
                    }
                }

                // The bottom edge is tested only if two crossings have not been found yet.
                if (!hasSecondIntersection)
                {
                    // Bottom edge: BottomRight to BottomLeft.
                    boundaryEdgeEnd = boundingRectangle.BottomLeft;
                    result = Projection2Lines.get_line_intersection(pt1, pt2, boundaryEdgeStart, boundaryEdgeEnd);
                    if (!double.IsNaN(result.X))
                    {
                        if (!hasIntersection)
                        {
                            intersectionPt1 = result;
                            hasIntersection = true;
                        }
                        else
                        {
                            intersectionPt2 = result;
                            hasSecondIntersection = true;
                        }
                    }
                }

                if (!hasSecondIntersection)
                {
                    // Left edge: TopLeft to BottomLeft; a hit here fills only the second slot, so
                    // a ray crossing the left edge alone still fails the check below.
                    boundaryEdgeStart = boundingRectangle.TopLeft;
                    result = Projection2Lines.get_line_intersection(pt1, pt2, boundaryEdgeStart, boundaryEdgeEnd);
                    if (!double.IsNaN(result.X))
                    {
                        intersectionPt2 = result;
                        hasSecondIntersection = true;
                    }
                }

                // Clipping needs the ray segment to cross two edges, for example a start point
                // outside the rectangle whose ray passes through it; with fewer crossings this
                // throws, including from the constructor.
                if (!hasIntersection || !hasSecondIntersection)
                {
                    throw new System.Exception("ProjectionLine: no intersection with bounding recangle");
                }
                else
                {
                    // The line then runs between the two crossings, and the start point is no
                    // longer one of its ends.
                    pt1 = intersectionPt1;
                    pt2 = intersectionPt2;
                }
            }

            // The LineGeometry is changed in place, so the group returned as DefiningGeometry
            // picks up the new ends.
            line.StartPoint = pt1;
            line.EndPoint = pt2;
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                return this._group;
            }
        }

        /// <summary>
        /// Tests two finite segments and returns a point with NaN coordinates when they do not
        /// meet; callers check only X for NaN.
        /// </summary>
        private static System.Windows.Point get_line_intersection(System.Windows.Point line1Start, System.Windows.Point line1End, System.Windows.Point line2Start, System.Windows.Point line2End)
        {
            System.Windows.Point intersection_pt = new System.Windows.Point();
            intersection_pt.X = double.NaN;
            intersection_pt.Y = double.NaN;

            // Get the segments' parameters.
            double dx12 = line1End.X - line1Start.X;
            double dy12 = line1End.Y - line1Start.Y;
            double dx34 = line2End.X - line2Start.X;
            double dy34 = line2End.Y - line2Start.Y;

            // Solve for t1 and t2
            double denominator = (-dx34 * dy12 + dx12 * dy34);

            // The denominator is the cross product of the two directions and is zero for parallel
            // segments; the division then gives infinity or NaN, the range test fails and the NaN
            // point is returned.
            double t1 = ((line2Start.X - line1Start.X) * dy12 + (line1Start.Y - line2Start.Y) * dx12) / denominator;

            // t2 is the fraction along the first segment and t1 along the second. Example:
            // (0,0)-(10,0) against (2,-5)-(2,5) gives t2 = 0.2, so the point is (2,0), while t1 =
            // 0.5; bounds are inclusive, so touching at an end counts.
            double t2 = ((line1Start.Y - line2Start.Y) * dx34 + (line2Start.X - line1Start.X) * dy34) / denominator;

            // Find the point of intersection.
            if (t1 >= 0 && t1 <= 1 && t2 >= 0 && t2 <= 1)
            {
                // Found an intersection.
                intersection_pt.X = line1Start.X + dx12 * t2;
                intersection_pt.Y = line1Start.Y + dy12 * t2;
            }

            return intersection_pt;
        }
    }
}
