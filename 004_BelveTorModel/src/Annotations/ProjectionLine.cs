/*
 * Draws a dashed straight line through Point at Angle, given in radians. Without Bound the line
 * reaches 10000 units each way; with Bound true it is cut to where it crosses BoundingRectangle.
 * Each geometry property reruns UpdateGeometry from its setter and from the shared change
 * callback, and the result is written into one LineGeometry that is the shape's geometry. Clipping
 * tests the rectangle's edges as segments with get_line_intersection and keeps the first two hits.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    sealed public class ProjectionLine : Shape
    {
        /* Default constructor, to create the default path with start and end. */
        public ProjectionLine()
        {
            this.StrokeThickness = AnnotationElement.VECTOR_EXTENTION_TYPE_THICKNESS;

            // WPF dash lengths are multiples of StrokeThickness, so this draws 5 thicknesses on
            // and 5 off.
            StrokeDashArray = new DoubleCollection();
            StrokeDashArray.Add(5);
            StrokeDashArray.Add(5);
        }

        private void UpdateGeometry()
        {
            // Without Bound the line simply runs from Point plus r along Angle to Point minus r.
            // The same 20000-unit segment is what gets tested against the edges, so an edge
            // farther than r from Point is not found.
            int r = 10000;
            Point P = new Point(Point.X + r * Math.Cos(Angle), Point.Y + r * Math.Sin(Angle));
            Point N = new Point(Point.X - r * Math.Cos(Angle), Point.Y - r * Math.Sin(Angle));

            if(Bound)
            {
                Point edgeEnd;
                Point edgeStart;

                Point A;
                Point B;
                Point R;

                // Edges are tested in the order top, right, bottom, left, each as a segment
                // between two corners. Each step reuses one corner from the previous edge.
                edgeStart = BoundingRectangle.TopLeft;
                edgeEnd = BoundingRectangle.TopRight;

                bool firstIntersected = false;
                bool secondIntersected = false;

                A = new Point();
                B = new Point();

                R = get_line_intersection(P, N, edgeStart, edgeEnd);

                if(!Double.IsNaN(R.X))
                {
                    A = R;
                    firstIntersected = true;
                }

                edgeStart = BoundingRectangle.BottomRight;
                R = get_line_intersection(P, N, edgeStart, edgeEnd);
                if(!Double.IsNaN(R.X))
                {
                    if(!firstIntersected)
                    {
                        A = R;
                        firstIntersected = true;
                    }
                    else
                    {
                        B = R;
                        secondIntersected = true;
                    }
                }

                // Bottom and left are tried only while fewer than two hits have been found. A
                // left-edge hit always goes to B, so if it is the only hit the two-hit check below
                // still fails.
                if(!secondIntersected)
                {
                    edgeEnd = BoundingRectangle.BottomLeft;
                    R = get_line_intersection(P, N, edgeStart, edgeEnd);
                    if(!Double.IsNaN(R.X))
                    {
                        if(!firstIntersected)
                        {
                            A = R;
                            firstIntersected = true;
                        }
                        else
                        {
                            B = R;
                            secondIntersected = true;
                        }
                    }
                }

                if(!secondIntersected)
                {
                    edgeStart = BoundingRectangle.TopLeft;
                    R = get_line_intersection(P, N, edgeStart, edgeEnd);
                    if(!Double.IsNaN(R.X))
                    {
                        B = R;
                        secondIntersected = true;
                    }
                }

                // Throws when Bound is true but the line misses the rectangle or hits only one
                // edge. This includes the default zero-size rectangle, whose edges are single
                // points and never produce a hit. Set BoundingRectangle before turning Bound on,
                // because the Bound setter redraws immediately.
                if(!firstIntersected || !secondIntersected)
                {
                    throw new Exception("ProjectionLine: no intersection with bounding recangle");
                }

                // The clipped line runs between the two edge hits, so it spans the rectangle
                // instead of being centered on Point.
                P = A;
                N = B;
            }
            line.StartPoint = P;
            line.EndPoint = N;
        }

        public Point Point
        {
            get { return (Point)GetValue(PointProperty); }
            set
            {
                SetValue(PointProperty, value);
                UpdateGeometry();
            }
        }
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set
            {
                SetValue(AngleProperty, value);
                UpdateGeometry();
            }
        }
        public Rect BoundingRectangle
        {
            get { return (Rect)GetValue(BoundingRectangleProperty); }
            set
            {
                SetValue(BoundingRectangleProperty, value);
                UpdateGeometry();
            }
        }
        public bool Bound
        {
            get { return (bool)GetValue(BoundProperty); }
            set
            {
                SetValue(BoundProperty, value);
                UpdateGeometry();
            }
        }

        public static readonly DependencyProperty PointProperty =
            DependencyProperty.Register("Point", typeof(Point), typeof(ProjectionLine),
            new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender, OnGeometryPropertyChanged));
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(ProjectionLine),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnGeometryPropertyChanged));
        public static readonly DependencyProperty BoundingRectangleProperty =
            DependencyProperty.Register("BoundingRectangle", typeof(Rect), typeof(ProjectionLine),
            new FrameworkPropertyMetadata(new Rect(0, 0, 0, 0), FrameworkPropertyMetadataOptions.AffectsRender, OnGeometryPropertyChanged));
        public static readonly DependencyProperty BoundProperty =
            DependencyProperty.Register("Bound", typeof(bool), typeof(ProjectionLine),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnGeometryPropertyChanged));

        private static void OnGeometryPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProjectionLine)d).UpdateGeometry();
        }

        static ProjectionLine()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ProjectionLine), new FrameworkPropertyMetadata(typeof(ProjectionLine))
            );
        }

        private LineGeometry line = new LineGeometry();

        protected override Geometry DefiningGeometry
        {
            get
            {
                return this.line;
            }
        }

        /// <summary>
        /// Intersects two segments written as start plus t or s times their direction; t runs along
        /// the first segment and s along the second, and only values in 0..1 on both count. For
        /// example, (0,0)-(10,0) against (5,-5)-(5,5) gives a denominator of 100, s = t = 0.5, and
        /// the point (5,0). Parallel segments make the denominator zero, so s and t become NaN or
        /// infinite, fail the range test, and the NaN point is returned.
        /// </summary>
        private static Point get_line_intersection(Point line1Start, Point line1End, Point line2Start, Point line2End)
        {
            Point intersection = new Point();
            intersection.X = Double.NaN;
            intersection.Y = Double.NaN;

            double A1 = line1End.X - line1Start.X;
            double B1 = line1End.Y - line1Start.Y;
            double A2 = line2End.X - line2Start.X;
            double B2 = line2End.Y - line2Start.Y;
            double s = (-B1 * (line1Start.X - line2Start.X) + A1 * (line1Start.Y - line2Start.Y)) / (-A2 * B1 + A1 * B2);
            double t = (A2 * (line1Start.Y - line2Start.Y) - B2 * (line1Start.X - line2Start.X)) / (-A2 * B1 + A1 * B2);

            if(s >= 0 && s <= 1 && t >= 0 && t <= 1)
            {
                intersection.X = line1Start.X + (t * A1);
                intersection.Y = line1Start.Y + (t * B1);
            }
            return intersection;
        }
    }
}
