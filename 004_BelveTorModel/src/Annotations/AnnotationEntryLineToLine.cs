/*
 * Holds a measurement between two lines, read from a binary stream. Each line carries a segment,
 * given by its start and end points, and a line given by a point and theta. After the two lines
 * come a shared point, start, mid and end angles, and a shape state for each line. The setter and
 * Read fill the same fields in the same order, so they stay in step only if they are edited
 * together.
 */
using System.IO;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationEntryLineToLine: AnnotationEntry
    {
        private AnnotationLine2Line _line2LineAnnotation;

        public AnnotationLine2Line Line2LineAnnotation
        {
            get { return _line2LineAnnotation; }
            // The setter copies field by field into the stored struct, theta included.
            set
            {
                // Start line segment: start point, then end point.
                _line2LineAnnotation.startLine.lineSegment.startPoint.x = value.startLine.lineSegment.startPoint.x;
                _line2LineAnnotation.startLine.lineSegment.startPoint.y = value.startLine.lineSegment.startPoint.y;
                _line2LineAnnotation.startLine.lineSegment.endPoint.x = value.startLine.lineSegment.endPoint.x;
                _line2LineAnnotation.startLine.lineSegment.endPoint.y = value.startLine.lineSegment.endPoint.y;

                // The start line's point and theta, kept apart from its segment endpoints.
                _line2LineAnnotation.startLine.line.point.x = value.startLine.line.point.x;
                _line2LineAnnotation.startLine.line.point.y = value.startLine.line.point.y;
                _line2LineAnnotation.startLine.line.theta = value.startLine.line.theta;

                // The end line repeats the start line's seven fields in the same order.
                _line2LineAnnotation.endLine.lineSegment.startPoint.x = value.endLine.lineSegment.startPoint.x;
                _line2LineAnnotation.endLine.lineSegment.startPoint.y = value.endLine.lineSegment.startPoint.y;
                _line2LineAnnotation.endLine.lineSegment.endPoint.x = value.endLine.lineSegment.endPoint.x;
                _line2LineAnnotation.endLine.lineSegment.endPoint.y = value.endLine.lineSegment.endPoint.y;

                _line2LineAnnotation.endLine.line.point.x = value.endLine.line.point.x;
                _line2LineAnnotation.endLine.line.point.y = value.endLine.line.point.y;
                _line2LineAnnotation.endLine.line.theta = value.endLine.line.theta;

                // The shared point and three angles follow; midAngle sits between start and end in
                // both the copy order and the read order.
                _line2LineAnnotation.point.x = value.point.x;
                _line2LineAnnotation.point.y = value.point.y; 
                _line2LineAnnotation.startAngle = value.startAngle;
                _line2LineAnnotation.midAngle = value.midAngle;
                _line2LineAnnotation.endAngle = value.endAngle;
                // The per-line shape states are UInt16 values in the stream and are the only
                // non-float members here.
                _line2LineAnnotation.startLineShapeState = value.startLineShapeState;
                _line2LineAnnotation.endLineShapeState = value.endLineShapeState;
            }
        }

        #region Private Methods
        private void UpdateDerivedProperties()
        {
        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// The index, state and rotation come from the given entry; the type is fixed to the
        /// line-to-line shape type.
        /// </summary>
        public AnnotationEntryLineToLine(AnnotationEntry entry) : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, VectorAnnotationList.SHAPE_TYPE_LINE_TO_LINE)
		{
		}

        public override void Read(BinaryReader streamReader)
        {
            // The stream starts with seven floats for the start line: segment x1, y1, x2, y2, then
            // line point x and y, then theta.
            _line2LineAnnotation.startLine.lineSegment.startPoint.x = streamReader.ReadSingle();
            _line2LineAnnotation.startLine.lineSegment.startPoint.y = streamReader.ReadSingle();
            _line2LineAnnotation.startLine.lineSegment.endPoint.x = streamReader.ReadSingle();
            _line2LineAnnotation.startLine.lineSegment.endPoint.y = streamReader.ReadSingle();
            _line2LineAnnotation.startLine.line.point.x = streamReader.ReadSingle();
            _line2LineAnnotation.startLine.line.point.y = streamReader.ReadSingle();
            _line2LineAnnotation.startLine.line.theta = streamReader.ReadSingle();

            // Seven more floats for the end line follow in the same order, ending at byte 56.
            _line2LineAnnotation.endLine.lineSegment.startPoint.x = streamReader.ReadSingle();
            _line2LineAnnotation.endLine.lineSegment.startPoint.y = streamReader.ReadSingle();
            _line2LineAnnotation.endLine.lineSegment.endPoint.x = streamReader.ReadSingle();
            _line2LineAnnotation.endLine.lineSegment.endPoint.y = streamReader.ReadSingle();
            _line2LineAnnotation.endLine.line.point.x = streamReader.ReadSingle();
            _line2LineAnnotation.endLine.line.point.y = streamReader.ReadSingle();
            _line2LineAnnotation.endLine.line.theta = streamReader.ReadSingle();

            // Five floats take bytes 56 to 76: point x and y, then the start, mid and end angles.
            _line2LineAnnotation.point.x = streamReader.ReadSingle();
            _line2LineAnnotation.point.y = streamReader.ReadSingle();
            _line2LineAnnotation.startAngle = streamReader.ReadSingle();
            _line2LineAnnotation.midAngle = streamReader.ReadSingle();
            _line2LineAnnotation.endAngle = streamReader.ReadSingle();
            // Two UInt16 states close the record at 80 bytes: 56 + 20 + 4.
            _line2LineAnnotation.startLineShapeState = streamReader.ReadUInt16();
            _line2LineAnnotation.endLineShapeState = streamReader.ReadUInt16();
            
        }
        #endregion Public Methods
	}
}
