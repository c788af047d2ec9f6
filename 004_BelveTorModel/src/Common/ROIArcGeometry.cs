/*
 * Builds a WPF PathGeometry for an arc-shaped band centered on the origin. One closed figure runs
 * along the inner arc from the start angle to the end angle, out along a line to the outer radius,
 * and back along the outer arc; the closing edge returns to the inner start. SetFromROIArc copies
 * angles, radius and width from a ROIArc and is the only caller of UpdateGeometry, which
 * recomputes all points and arc flags. The StartAngle, EndAngle and LockAngle setters only swap
 * objects, and turning Directional on adds two arrowhead figures that are positioned on the next
 * rebuild.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace BelveTor.Model.Common
{
    public class ROIArcGeometry
    {
        private bool _Directional = false;
        private ArrowFigure _StartArrow;
        private ArrowFigure _EndArrow;

        private PathFigure _PathFigure = new PathFigure();
        private System.Windows.Media.ArcSegment _ExtArcSegment = new System.Windows.Media.ArcSegment();
        private System.Windows.Media.ArcSegment _IntArcSegment = new System.Windows.Media.ArcSegment();
        private System.Windows.Media.LineSegment _EndLineSegment = new System.Windows.Media.LineSegment();
        private System.Windows.Media.PathGeometry _PathArcGeometry = new PathGeometry();

        /// <summary>
        /// Gaps between start and end smaller than this angle are collapsed by UpdateGeometry.
        /// </summary>
        private Angle _LockAngle = new Angle();
        private Angle _StartAngle = new Angle();
        private Angle _EndAngle = new Angle();

        /// <summary>
        /// The segment order fixes the outline: inner arc clockwise to the end, a line outward,
        /// then the outer arc counterclockwise back. IsClosed draws the final edge from the outer
        /// start to the inner start.
        /// </summary>
        public ROIArcGeometry()
        {
            _IntArcSegment.SweepDirection = System.Windows.Media.SweepDirection.Clockwise;
            _ExtArcSegment.SweepDirection = System.Windows.Media.SweepDirection.Counterclockwise;
            _PathFigure.Segments.Add(_IntArcSegment);
            _PathFigure.Segments.Add(_EndLineSegment);
            _PathFigure.Segments.Add(_ExtArcSegment);
            _PathFigure.IsClosed = true;
            _PathArcGeometry.Figures.Add(_PathFigure);
        }

        public void SetFromROIArc(ROIArc roiArc)
        {
            // Writes degrees into the Angle objects currently held, so an Angle handed earlier to
            // the StartAngle or EndAngle setter is changed as well.
            this.StartAngle.Degrees = roiArc.StartAngleDegrees;
            this.EndAngle.Degrees = roiArc.EndAngleDegrees;
            this.Radius = roiArc.Radius;
            this.ROIWidth = roiArc.Width;
            UpdateGeometry();
        }

        /// <summary>
        /// Acts only when the value changes, so setting true twice never adds a second pair of
        /// arrows. New arrows keep their default geometry until SetFromROIArc runs again. There is
        /// no getter.
        /// </summary>
        public bool Directional
        {
            set
            {
                if (_Directional != value)
                {
                    _Directional = value;
                    if (_Directional)
                    {
                        _StartArrow = new ArrowFigure();
                        _EndArrow = new ArrowFigure();
                        _PathArcGeometry.Figures.Add(_StartArrow.PathFigure);
                        _PathArcGeometry.Figures.Add(_EndArrow.PathFigure);
                    }
                    else
                    {
                        _PathArcGeometry.Figures.Remove(_StartArrow.PathFigure);
                        _PathArcGeometry.Figures.Remove(_EndArrow.PathFigure);
                        _StartArrow = null;
                        _EndArrow = null;
                    }
                }
            }
        }

        private void UpdateGeometry()
        {
            // Folds the gap into [0, π]: start 10° and end 350° give 340°, which folds to 20°.
            double angleDifferenceRadians = Math.Abs(EndAngle.Radians - StartAngle.Radians);
            if (angleDifferenceRadians > Math.PI)
            {
                angleDifferenceRadians = (2.0 * Math.PI) - angleDifferenceRadians;
            }
            //Apply the "lock" to the Angle if the difference between the angles is really small
            if (angleDifferenceRadians < _LockAngle.Radians)
            {
                //The arrow End has to remain on top of the Arrow Start
                EndAngle.Radians = StartAngle.Radians - 0.0001;
            }


            // Chooses the long way round for the arcs. Start 0°, end 270° is large through the
            // first test; start 90°, end 0° is large through the second; start 0°, end 90° is not.
            // An end set just below the start by the lock above is large as well, so the band
            // becomes an almost full ring.
            bool isLarge = false;
            if (EndAngle.Radians >= StartAngle.Radians && EndAngle.Radians - StartAngle.Radians > Math.PI)
                isLarge = true;
            else if (EndAngle.Radians <= StartAngle.Radians && StartAngle.Radians - EndAngle.Radians < Math.PI)
                isLarge = true;


            // Unit vectors along each angle; the points carry no offset for the ROIArc's center.
            Vector unitVectorStart = new Vector(StartAngle.Cos, StartAngle.Sin);
            Vector unitVectorEnd = new Vector(EndAngle.Cos, EndAngle.Sin);

            // With radius 90, width 1 and start 0°, IntStartPoint is (90, 0) and ExtStartPoint is
            // (91, 0).
            IntStartPoint = (Point)(unitVectorStart * Radius);
            ExtStartPoint = (Point)(unitVectorStart * (Radius + ROIWidth));

            IntEndPoint = (Point)(unitVectorEnd * Radius);
            ExtEndPoint = (Point)(unitVectorEnd * (Radius + ROIWidth));

            _PathFigure.StartPoint = IntStartPoint;
            _IntArcSegment.Point = IntEndPoint;
            // Equal x and y radii make both arcs circular; the outer arc uses Radius + ROIWidth.
            _IntArcSegment.Size = new Size(Radius, Radius);
            _IntArcSegment.IsLargeArc = isLarge;

            _EndLineSegment.Point = ExtEndPoint;

            _ExtArcSegment.Point = ExtStartPoint;
            _ExtArcSegment.Size = new Size(Radius + ROIWidth, Radius + ROIWidth);
            _ExtArcSegment.IsLargeArc = isLarge;

            // Arrow tips sit on the outer ends of the band and take the live Angle objects, so
            // each arrowhead points outward along its endpoint's direction.
            if (_Directional)
            {
                _StartArrow.Tip = ExtStartPoint;
                _StartArrow.Angle = StartAngle;
                _StartArrow.UpdateGeometry();
                _EndArrow.Tip = ExtEndPoint;
                _EndArrow.Angle = EndAngle;
                _EndArrow.UpdateGeometry();
            }
        }

        public Angle StartAngle
        {
            get
            {
                return _StartAngle;
            }
            set
            {
                _StartAngle = value;
            }
        }
        public Angle EndAngle
        {
            get
            {
                return _EndAngle;
            }
            set
            {
                _EndAngle = value;
            }
        }
        /// <summary>
        /// Private; only SetFromROIArc assigns these.
        /// </summary>
        private double Radius { get; set; }
        private uint ROIWidth { get; set; }
        public Point ExtStartPoint { get; private set; }
        public Point ExtEndPoint { get; private set; }
        public Point IntStartPoint { get; private set; }
        public Point IntEndPoint { get; private set; }

        public Angle LockAngle
        {
            get
            {
                return _LockAngle;
            }
            set
            {
                _LockAngle = value;
            }
        }

        /// <summary>
        /// WPF's bounds of the whole geometry, which include the arrowheads when Directional is on.
        /// </summary>
        public Rect BoundingBox
        {
            get
            {
                return PathGeometry.Bounds;
            }
        }

        public PathGeometry PathGeometry
        {
            get
            {
                return _PathArcGeometry;
            }
        }

        /// <summary>
        /// A two-stroke arrowhead: an open figure from one base corner to the tip and on to the
        /// other. Its legs are 20 units long and spread 10 degrees either side of the direction.
        /// </summary>
        private class ArrowFigure
        {
            private Point _Tip;
            private const double _Length = 20.0;
            private const double _Span = 10.0;

            private PathFigure _PathFigure = new PathFigure();
            private LineSegment _LeftLineSegment = new LineSegment();
            private LineSegment _RightLineSegment = new LineSegment();

            private Angle _Angle = new Angle();

            public ArrowFigure()
            {
                _PathFigure.Segments.Add(_LeftLineSegment);
                _PathFigure.Segments.Add(_RightLineSegment);
            }

            public PathFigure PathFigure
            {
                get
                {
                    return _PathFigure;
                }
            }

            public Point Tip
            {
                set
                {
                    if (value != _Tip)
                    {
                        _Tip = value;
                    }
                }
            }

            /// <summary>
            /// Stores the reference, so later changes to the caller's Angle feed the next
            /// UpdateGeometry.
            /// </summary>
            public Angle Angle
            {
                set
                {
                    if (!ReferenceEquals(value, _Angle))
                    {
                        _Angle = value;
                    }
                }
            }

            /// <summary>
            /// The legs run back from the tip against the direction. With angle 0° and tip (91, 0),
            /// the corners land near (71.3, -3.5) and (71.3, 3.5).
            /// </summary>
            public void UpdateGeometry()
            {
                Angle angleLeft = new Angle() { Degrees = _Angle.Degrees + _Span };
                Point bottomLeft = new Point(_Tip.X - _Length * angleLeft.Cos, _Tip.Y - _Length * angleLeft.Sin);

                Angle angleRight = new Angle() { Degrees = _Angle.Degrees - _Span };
                Point bottomRight = new Point(_Tip.X - _Length * angleRight.Cos, _Tip.Y - _Length * angleRight.Sin);

                _PathFigure.StartPoint = bottomLeft;
                _LeftLineSegment.Point = _Tip;
                _RightLineSegment.Point = bottomRight;
            }
        }
    }
}
