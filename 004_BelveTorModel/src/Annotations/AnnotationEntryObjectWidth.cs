/*
 * Reads object-width descriptors from a binary stream into an AnnotationObjectWidth value, one
 * descriptor per Read.
 */
using System.Collections.Generic;
using System.IO;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationEntryObjectWidth : AnnotationEntry
	{
		private AnnotationObjectWidth _AnnotationObjectWidth;

		public AnnotationObjectWidth AnnotationObjectWidth
		{
			get { return _AnnotationObjectWidth; }
		}
		
		public AnnotationEntryObjectWidth(AnnotationEntry entry)
			: base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, VectorAnnotationList.SHAPE_TYPE_RECTANGLE_OBJECTS)
		{
		}
		
		public override void Read(BinaryReader streamReader)
		{
			// The descriptor list is created once and grows by one on each Read, while angleDegree
			// is shared and holds only the latest Read's value.
			if (_AnnotationObjectWidth.annotationPoints == null)
			{
				_AnnotationObjectWidth.annotationPoints = new List<AnnotationEntryObjectWidthLocationDescriptor>();
			}

			var descriptor = new AnnotationEntryObjectWidthLocationDescriptor();
			// Each Read takes 20 bytes: centre x, centre y, width, the shared angle, then an Int32
			// object type stored on the descriptor, so the angle sits between the descriptor's own
			// fields in the stream.
			descriptor.center.x = streamReader.ReadSingle();
			descriptor.center.y = streamReader.ReadSingle();
			descriptor.width = streamReader.ReadSingle();

			_AnnotationObjectWidth.angleDegree = streamReader.ReadSingle();
			descriptor.polarity = (AnnotationObjectWidth.ObjectType)streamReader.ReadInt32();
			_AnnotationObjectWidth.annotationPoints.Add(descriptor);
		}
	}
}
