/*
 * Holds the geometry of a point-to-point measurement annotation: an angle arc, a major line, dx
 * and dy lines, a projection line and a major point. The constructor copies index, state and
 * rotation from a generic entry and sets the type, leaving the geometry default; Read then fills
 * it from a binary stream, or the property setter copies it from another value. AnnotationHolder
 * turns entries of this class into a MeasureAnnotationPointToPoint whose third argument is false.
 */
using System.Collections.Generic;
using System.IO;

using BelveTor.Model.Annotations.UserControls;
using BelveTor.Model.Common;
using point2PointAnnotation = BelveTor.Model.Common.AnnotationType.AnnotationPoint2Point;

namespace BelveTor.Model.Annotations
{
    public class AnnotationEntryPointToPoint : AnnotationEntry
    {
        /// <summary>
        /// Stored geometry; Read and the setter write its members in place.
        /// </summary>
        private point2PointAnnotation _point2PointAnnotation;

        public point2PointAnnotation Point2PointAnnotation
        {
            get { return _point2PointAnnotation; }
            // Copies the incoming value member by member into the stored geometry. This list is
            // kept separately from the one in Read, so a member added to the annotation type must
            // be handled in both.
            set
            {
                _point2PointAnnotation.angle.point.x = value.angle.point.x;
                _point2PointAnnotation.angle.point.y = value.angle.point.y;
                _point2PointAnnotation.angle.startAngle = value.angle.startAngle;
                _point2PointAnnotation.majorLine.startPoint.x = value.majorLine.startPoint.x;
                _point2PointAnnotation.majorLine.startPoint.y = value.majorLine.startPoint.y;
                _point2PointAnnotation.majorLine.endPoint.x = value.majorLine.endPoint.x;
                _point2PointAnnotation.majorLine.endPoint.y = value.majorLine.endPoint.y;
                _point2PointAnnotation.dxLine.startPoint.x = value.dxLine.startPoint.x;
                _point2PointAnnotation.dxLine.startPoint.y = value.dxLine.startPoint.y;
                _point2PointAnnotation.dxLine.endPoint.x = value.dxLine.endPoint.x;
                _point2PointAnnotation.dxLine.endPoint.y = value.dxLine.endPoint.y;
                _point2PointAnnotation.dyLine.startPoint.x = value.dyLine.startPoint.x;
                _point2PointAnnotation.dyLine.startPoint.y = value.dyLine.startPoint.y;
                _point2PointAnnotation.dyLine.endPoint.x = value.dyLine.endPoint.x;
                _point2PointAnnotation.dyLine.endPoint.y = value.dyLine.endPoint.y;
                _point2PointAnnotation.projectionLine.lineSegment.startPoint.x = value.projectionLine.lineSegment.startPoint.x;
                _point2PointAnnotation.projectionLine.lineSegment.startPoint.y = value.projectionLine.lineSegment.startPoint.y;
                _point2PointAnnotation.projectionLine.lineSegment.endPoint.x = value.projectionLine.lineSegment.endPoint.x;
                _point2PointAnnotation.projectionLine.lineSegment.endPoint.y = value.projectionLine.lineSegment.endPoint.y;
                _point2PointAnnotation.projectionLine.line.point.x = value.projectionLine.line.point.x;
                _point2PointAnnotation.projectionLine.line.point.y = value.projectionLine.line.point.y;
                _point2PointAnnotation.projectionLine.line.theta = value.projectionLine.line.theta;
                _point2PointAnnotation.majorPoint.x = value.majorPoint.x;
                _point2PointAnnotation.majorPoint.y = value.majorPoint.y;
            }
        }

        private void UpdateDerivedProperties()
        {
           
        }

        /// <summary>
        /// Copies shape index, state and rotation from a generic entry and sets the type to
        /// POINT_TO_POINT_SHAPE; all geometry stays at its default until Read or the setter runs.
        /// </summary>
        public AnnotationEntryPointToPoint(AnnotationEntry entry)
            : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, (ushort)Dictionary.AnnotationType.POINT_TO_POINT_SHAPE) { }

        /// <summary>
        /// Reads a fixed block of 25 little-endian four-byte floats, 100 bytes, with no count or
        /// type tag, so the reader must already sit at the start of this block. The order must
        /// match the writer exactly; AnnotationEntryPointToLine.Read reads the same 25 values
        /// first. A short stream makes ReadSingle throw EndOfStreamException after the earlier
        /// fields have already been overwritten.
        /// </summary>
        public override void Read(BinaryReader streamReader)
        {
            _point2PointAnnotation.angle.point.x = streamReader.ReadSingle();
            _point2PointAnnotation.angle.point.y = streamReader.ReadSingle();
            _point2PointAnnotation.angle.startAngle = streamReader.ReadSingle();
            _point2PointAnnotation.angle.endAngle = streamReader.ReadSingle();
            // Each line is stored as start x, start y, end x, end y.
            _point2PointAnnotation.majorLine.startPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.majorLine.startPoint.y = streamReader.ReadSingle();
            _point2PointAnnotation.majorLine.endPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.majorLine.endPoint.y = streamReader.ReadSingle();
            _point2PointAnnotation.dxLine.startPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.dxLine.startPoint.y = streamReader.ReadSingle();
            _point2PointAnnotation.dxLine.endPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.dxLine.endPoint.y = streamReader.ReadSingle();
            _point2PointAnnotation.dyLine.startPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.dyLine.startPoint.y = streamReader.ReadSingle();
            _point2PointAnnotation.dyLine.endPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.dyLine.endPoint.y = streamReader.ReadSingle();
            // The projection line holds both a segment given by two end points and an infinite
            // line given by a point and the angle theta.
            _point2PointAnnotation.projectionLine.lineSegment.startPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.projectionLine.lineSegment.startPoint.y = streamReader.ReadSingle();
            _point2PointAnnotation.projectionLine.lineSegment.endPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.projectionLine.lineSegment.endPoint.y = streamReader.ReadSingle();
            _point2PointAnnotation.projectionLine.line.point.x = streamReader.ReadSingle();
            _point2PointAnnotation.projectionLine.line.point.y = streamReader.ReadSingle();
            _point2PointAnnotation.projectionLine.line.theta = streamReader.ReadSingle();
            _point2PointAnnotation.majorPoint.x = streamReader.ReadSingle();
            _point2PointAnnotation.majorPoint.y = streamReader.ReadSingle();
            
        }
    }
}
