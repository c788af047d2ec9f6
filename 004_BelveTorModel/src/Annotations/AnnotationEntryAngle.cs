/*
 * Holds an angle annotation made of a point and start and end angles. The property setter and Read
 * fill the same four fields in the same order.
 */
using System.IO;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationEntryAngle : AnnotationEntry
    {
        private AnnotationAngle _angleAnnotation;

        public AnnotationAngle AngleAnnotation
        {
            get { return _angleAnnotation; }
            set 
            {
                _angleAnnotation.point.x = value.point.x;
                _angleAnnotation.point.y = value.point.y;
                _angleAnnotation.startAngle = value.startAngle;
                _angleAnnotation.endAngle = value.endAngle;
            }
        }

        #region Private Methods
        private void UpdateDerivedProperties()
        {
        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// The shape index, state and rotation come from the given entry, while the type is fixed
        /// to the angle shape type.
        /// </summary>
        public AnnotationEntryAngle(AnnotationEntry entry) : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, VectorAnnotationList.SHAPE_TYPE_ANGLE)
		{
		}

        public override void Read(BinaryReader streamReader)
        {
            // The stream holds four consecutive floats, 16 bytes in all: point x, point y, start
            // angle, end angle.
            _angleAnnotation.point.x = streamReader.ReadSingle();
            _angleAnnotation.point.y = streamReader.ReadSingle();
            _angleAnnotation.startAngle = streamReader.ReadSingle();
            _angleAnnotation.endAngle = streamReader.ReadSingle();
        }
        #endregion Public Methods
	}
}
