/*
 * Holds the geometry of a point-to-line measurement annotation, loaded from a binary stream or
 * assigned from another value. The nested data is a point-to-point measurement (angle arc, major
 * line, dx and dy lines, projection line and major point) plus an input line and its shape state.
 * The constructor only takes over index, state and rotation from a generic entry, so the geometry
 * stays default until Read or the property setter fills it. AnnotationHolder turns entries of this
 * class into a MeasureAnnotationPointToPoint whose third argument is true.
 */
using System.Collections.Generic;
using System.IO;

using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    public class AnnotationEntryPointToLine : AnnotationEntry
    {
        /// <summary>
        /// Stored geometry; both Read and the setter write into its members in place rather than
        /// replacing it.
        /// </summary>
        private AnnotationType.AnnotationPoint2Line _point2LineAnnotation;
        public AnnotationType.AnnotationPoint2Line Point2LineAnnotation
        {
            get { return _point2LineAnnotation; }
            // Copies the incoming value member by member into the stored geometry instead of
            // assigning it whole. This list is written out separately from the one in Read, so a
            // member added to the annotation type has to be handled in both places.
            set
            {
                _point2LineAnnotation.point2PointAnnotation.angle.point.x = value.point2PointAnnotation.angle.point.x;
                _point2LineAnnotation.point2PointAnnotation.angle.point.y = value.point2PointAnnotation.angle.point.y;
                _point2LineAnnotation.point2PointAnnotation.angle.startAngle = value.point2PointAnnotation.angle.startAngle;
                _point2LineAnnotation.point2PointAnnotation.majorLine.startPoint.x = value.point2PointAnnotation.majorLine.startPoint.x;
                _point2LineAnnotation.point2PointAnnotation.majorLine.startPoint.y = value.point2PointAnnotation.majorLine.startPoint.y;
                _point2LineAnnotation.point2PointAnnotation.majorLine.endPoint.x = value.point2PointAnnotation.majorLine.endPoint.x;
                _point2LineAnnotation.point2PointAnnotation.majorLine.endPoint.y = value.point2PointAnnotation.majorLine.endPoint.y;
                _point2LineAnnotation.point2PointAnnotation.dxLine.startPoint.x = value.point2PointAnnotation.dxLine.startPoint.x;
                _point2LineAnnotation.point2PointAnnotation.dxLine.startPoint.y = value.point2PointAnnotation.dxLine.startPoint.y;
                _point2LineAnnotation.point2PointAnnotation.dxLine.endPoint.x = value.point2PointAnnotation.dxLine.endPoint.x;
                _point2LineAnnotation.point2PointAnnotation.dxLine.endPoint.y = value.point2PointAnnotation.dxLine.endPoint.y;
                _point2LineAnnotation.point2PointAnnotation.dyLine.startPoint.x = value.point2PointAnnotation.dyLine.startPoint.x;
                _point2LineAnnotation.point2PointAnnotation.dyLine.startPoint.y = value.point2PointAnnotation.dyLine.startPoint.y;
                _point2LineAnnotation.point2PointAnnotation.dyLine.endPoint.x = value.point2PointAnnotation.dyLine.endPoint.x;
                _point2LineAnnotation.point2PointAnnotation.dyLine.endPoint.y = value.point2PointAnnotation.dyLine.endPoint.y;
                _point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.startPoint.x = value.point2PointAnnotation.projectionLine.lineSegment.startPoint.x;
                _point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.startPoint.y = value.point2PointAnnotation.projectionLine.lineSegment.startPoint.y;
                _point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.endPoint.x = value.point2PointAnnotation.projectionLine.lineSegment.endPoint.x;
                _point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.endPoint.y = value.point2PointAnnotation.projectionLine.lineSegment.endPoint.y;
                _point2LineAnnotation.point2PointAnnotation.projectionLine.line.point.x = value.point2PointAnnotation.projectionLine.line.point.x;
                _point2LineAnnotation.point2PointAnnotation.projectionLine.line.point.y = value.point2PointAnnotation.projectionLine.line.point.y;
                _point2LineAnnotation.point2PointAnnotation.projectionLine.line.theta = value.point2PointAnnotation.projectionLine.line.theta;
                _point2LineAnnotation.point2PointAnnotation.majorPoint.x = value.point2PointAnnotation.majorPoint.x;
                _point2LineAnnotation.point2PointAnnotation.majorPoint.y = value.point2PointAnnotation.majorPoint.y;
                // The input line follows the point-to-point part: its segment end points, then a
                // point and theta for the infinite line, then its shape state.
                _point2LineAnnotation.inputLine.lineSegment.startPoint.x = value.inputLine.lineSegment.startPoint.x;
                _point2LineAnnotation.inputLine.lineSegment.startPoint.y = value.inputLine.lineSegment.startPoint.y;
                _point2LineAnnotation.inputLine.lineSegment.endPoint.x = value.inputLine.lineSegment.endPoint.x;
                _point2LineAnnotation.inputLine.lineSegment.endPoint.y = value.inputLine.lineSegment.endPoint.y;
                _point2LineAnnotation.inputLine.line.point.x = value.inputLine.line.point.x;
                _point2LineAnnotation.inputLine.line.point.y = value.inputLine.line.point.y;
                _point2LineAnnotation.inputLine.line.theta = value.inputLine.line.theta;
                _point2LineAnnotation.inputLineShapeState = value.inputLineShapeState;
            }
        }

        private void UpdateDerivedProperties()
        {
           
        }

        /// <summary>
        /// Takes over shape index, state and rotation from a generic entry and sets the type to
        /// POINT_TO_LINE_SHAPE; the geometry is left at its default until Read or the setter runs.
        /// </summary>
        public AnnotationEntryPointToLine(AnnotationEntry entry)
            : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, (ushort)Dictionary.AnnotationType.POINT_TO_LINE_SHAPE) { }

        /// <summary>
        /// Reads a fixed layout with no length prefix: 32 four-byte floats and then one two-byte
        /// unsigned short, 130 bytes in all. BinaryReader reads little-endian, and the order here
        /// must match the writer exactly; reading one value too many or too few shifts every later
        /// field. If the stream ends early, ReadSingle or ReadUInt16 throws EndOfStreamException
        /// and the fields already read keep their new values.
        /// </summary>
        public override void Read(BinaryReader streamReader)
        {
            // First 25 floats (100 bytes): the point-to-point block, in the same order as
            // AnnotationEntryPointToPoint.Read reads it.
            _point2LineAnnotation.point2PointAnnotation.angle.point.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.angle.point.y = streamReader.ReadSingle();
            // The arc is stored as a centre point followed by its start and end angles.
            _point2LineAnnotation.point2PointAnnotation.angle.startAngle = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.angle.endAngle = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.majorLine.startPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.majorLine.startPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.majorLine.endPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.majorLine.endPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.dxLine.startPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.dxLine.startPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.dxLine.endPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.dxLine.endPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.dyLine.startPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.dyLine.startPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.dyLine.endPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.dyLine.endPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.startPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.startPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.endPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.endPoint.y = streamReader.ReadSingle();
            // The projection line as an infinite line: a point it passes through and its angle
            // theta.
            _point2LineAnnotation.point2PointAnnotation.projectionLine.line.point.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.projectionLine.line.point.y = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.projectionLine.line.theta = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.majorPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.point2PointAnnotation.majorPoint.y = streamReader.ReadSingle();
            // Next 7 floats (28 bytes): the input line segment's two end points, then its point
            // and theta.
            _point2LineAnnotation.inputLine.lineSegment.startPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.inputLine.lineSegment.startPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.inputLine.lineSegment.endPoint.x = streamReader.ReadSingle();
            _point2LineAnnotation.inputLine.lineSegment.endPoint.y = streamReader.ReadSingle();
            _point2LineAnnotation.inputLine.line.point.x = streamReader.ReadSingle();
            _point2LineAnnotation.inputLine.line.point.y = streamReader.ReadSingle();
            _point2LineAnnotation.inputLine.line.theta = streamReader.ReadSingle();
            // Final two bytes: the input line's shape state, read as an unsigned 16-bit value.
            _point2LineAnnotation.inputLineShapeState = streamReader.ReadUInt16();
        }

    }
}
