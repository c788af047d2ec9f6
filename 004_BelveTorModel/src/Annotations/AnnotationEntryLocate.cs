/*
 * Reads a locate result from a binary stream, tagged with the fitted-line shape type: two end
 * points and a counted list of sample points.
 */
using System.Collections.Generic;
using System.IO;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationEntryLocate : AnnotationEntry
	{
		private AnnotationLocate _AnnotationLocate;
		
		public AnnotationLocate AnnotationLocate
		{
			get { return _AnnotationLocate; }
		}
		
		public AnnotationEntryLocate(AnnotationEntry entry) : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, VectorAnnotationList.SHAPE_TYPE_FITTED_LINE)
		{
		}
		
		public override void Read(BinaryReader streamReader)
		{
			// Four floats hold point1 x and y and point2 x and y, then come a uint count and that
			// many x,y float pairs; a count of 2 makes this Read consume 16 + 4 + 16 = 36 bytes.
			_AnnotationLocate.point1.x = streamReader.ReadSingle();
			_AnnotationLocate.point1.y = streamReader.ReadSingle();
			_AnnotationLocate.point2.x = streamReader.ReadSingle();
			_AnnotationLocate.point2.y = streamReader.ReadSingle();
			uint pointCount = streamReader.ReadUInt32();
			_AnnotationLocate.samplePoints = new List<AnnotationPoint>();
			for (uint i = 0; i < pointCount; i++)
			{
				AnnotationPoint tempLocate = new AnnotationPoint();
				tempLocate.x = streamReader.ReadSingle();
				tempLocate.y = streamReader.ReadSingle();
				_AnnotationLocate.samplePoints.Add(tempLocate);
			}
		}
		
	}
}
