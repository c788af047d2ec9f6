/*
 * Holds a polygon annotation as an array of points and derives the midpoint and angle of a top
 * segment, from the two smallest-Y points, and of a bottom segment, from the next two. Points
 * arrive from a binary stream through Read or from a caller through SetFromPoints; both copy the
 * points and then recompute the derived values.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    public class AnnotationEntryPolygon : AnnotationEntry
    {
        private uint _TotalPoints;
        private XYPoint[] _Points;

        public uint TotalPoints
        {
            get { return _TotalPoints; }
        }

        public XYPoint[] Points
        {
            get { return _Points; }
        }

        private XYPoint _TopmostSegmentCenterPoint = new XYPoint();
        public XYPoint TopmostSegmentCenterPoint
        {
            get { return _TopmostSegmentCenterPoint; }
        }

        private double _TopmostSegmentAngleDegrees;
        public double TopmostSegmentAngleDegrees
        {
            get { return _TopmostSegmentAngleDegrees; }
        }

        private XYPoint _BottommostSegmentCenterPoint = new XYPoint();
        public XYPoint BottommostSegmentCenterPoint
        {
            get { return _BottommostSegmentCenterPoint; }
        }

        private double _BottommostSegmentAngleDegrees;
        public double BottommostSegmentAngleDegrees
        {
            get { return _BottommostSegmentAngleDegrees; }
        }

        /// <summary>
        /// Sorts a copy by ascending Y, so the stored point order is kept. Points 0 to 3 are
        /// indexed, so fewer than four points throw IndexOutOfRangeException. Array.Sort is not
        /// stable, so points with equal Y may come out in either order.
        /// </summary>
        private void UpdateDerivedProperties()
        {
            XYPoint[] points = new XYPoint[_TotalPoints];
            for (int index = 0; index < _TotalPoints; index++)
            {
                points[index] = new XYPoint( _Points[index]);
            }


            Array.Sort(points, delegate(XYPoint p1, XYPoint p2)
            {
                if (p1.Y < p2.Y)
                {
                    return -1;
                }
                else if (p1.Y > p2.Y)
                {
                    return 1;
                }

                return 0;
            }
            );

            // Midpoint of the two smallest-Y points; for example (6,1) and (2,3) give (4,2).
            _TopmostSegmentCenterPoint.X = (points[0].X + points[1].X) / 2.0;
            _TopmostSegmentCenterPoint.Y = (points[0].Y + points[1].Y) / 2.0;

            // The difference is always taken from the left point to the right one, so deltaX is
            // never negative and the angle lies between -90 and 90 degrees. For (6,1) and (2,3):
            // deltaX = 4, deltaY = -2, atan2 gives about -26.57 degrees.
            double deltaX = 0;
            double deltaY = 0;
            if (points[0].X < points[1].X)
            {
                deltaX = points[1].X - points[0].X;
                deltaY = points[1].Y - points[0].Y;
            }
            else
            {
                deltaX = points[0].X - points[1].X;
                deltaY = points[0].Y - points[1].Y;
            }


            _TopmostSegmentAngleDegrees = Math.Atan2(deltaY, deltaX) * 180.0 / Math.PI;

            // Third and fourth points after sorting, which are the two largest-Y points when there
            // are exactly four.
            _BottommostSegmentCenterPoint.X = (points[2].X + points[3].X) / 2.0;
            _BottommostSegmentCenterPoint.Y = (points[2].Y + points[3].Y) / 2.0;

            deltaX = 0;
            deltaY = 0;
            if (points[2].X < points[3].X)
            {
                deltaX = points[3].X - points[2].X;
                deltaY = points[3].Y - points[2].Y;
            }
            else
            {
                deltaX = points[2].X - points[3].X;
                deltaY = points[2].Y - points[3].Y;
            }


            _BottommostSegmentAngleDegrees = Math.Atan2(deltaY, deltaX) * 180.0 / Math.PI;

        }

        public AnnotationEntryPolygon() { }

        public AnnotationEntryPolygon(AnnotationEntry entry)
            : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, (ushort)Dictionary.AnnotationType.POLYGON) { }

        public AnnotationEntryPolygon(uint shapeIndex, ushort shapeState)
            : base(shapeIndex, shapeState, 0, (ushort)Dictionary.AnnotationType.POLYGON) { }

        /// <summary>
        /// No count check here: newPoints must hold at least totalNewPoints entries, and
        /// totalNewPoints must be at least four.
        /// </summary>
        public void SetFromPoints(XYPoint[] newPoints, uint totalNewPoints)
        {
            _TotalPoints = totalNewPoints;
            _Points = new XYPoint[_TotalPoints];
            for (int index = 0; index < _TotalPoints; index++)
            {
                _Points[index] = new XYPoint(newPoints[index]);
            }

            UpdateDerivedProperties();
        }

        /// <summary>
        /// Reads an unsigned 32-bit count followed by that many pairs of four-byte floats; four
        /// points take 4 + 4 × 8 = 36 bytes. A count below four throws before any point is read,
        /// leaving the earlier points in place.
        /// </summary>
        public override void Read(BinaryReader streamReader)
        {
            uint totalPoints = streamReader.ReadUInt32();
            if (totalPoints < 4)
            {
                throw new InvalidDataException("Polygon annotation requires at least four points.");
            }

            List<XYPoint> points = new List<XYPoint>();
            for (uint index = 0; index < totalPoints; index++)
            {
                points.Add(new XYPoint(streamReader.ReadSingle(), streamReader.ReadSingle()));
            }

            _TotalPoints = totalPoints;
            _Points = points.ToArray();

            UpdateDerivedProperties();
        }
    }
}
