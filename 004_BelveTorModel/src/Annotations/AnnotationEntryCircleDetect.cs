/*
 * Reads a circle-detection result from a binary stream into an AnnotationCircleDetect value: a
 * centre, a radius and an angle range, followed by two counted lists, one of fit points and one of
 * ignored points.
 */
using System.Collections.Generic;
using System.IO;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationEntryCircleDetect : AnnotationEntry
	{
		private AnnotationCircleDetect _AnnotationCircleDetect;

		public AnnotationCircleDetect AnnotationCircleDetect
		{
			get { return _AnnotationCircleDetect; }
		}
		
		public AnnotationEntryCircleDetect(AnnotationEntry entry) : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, VectorAnnotationList.SHAPE_TYPE_CIRCLE_DETECT)
		{
		}
		
		public override void Read(BinaryReader streamReader)
		{
			// Five floats come first: centre x, centre y, radius, start angle, end angle.
			_AnnotationCircleDetect.center.x = streamReader.ReadSingle();
			_AnnotationCircleDetect.center.y = streamReader.ReadSingle();
			_AnnotationCircleDetect.radius = streamReader.ReadSingle();
			_AnnotationCircleDetect.startAngle = streamReader.ReadSingle();
			_AnnotationCircleDetect.endAngle = streamReader.ReadSingle();
			
			// Each list is a uint count followed by that many x,y float pairs, so a count of 3
			// consumes 24 bytes and a count of 0 leaves an empty list.
			uint fitCount = streamReader.ReadUInt32();
			// The lists are created anew on each Read, so a second Read replaces the points
			// instead of adding to them.
			_AnnotationCircleDetect.fitPoints = new List<AnnotationPoint>();
			for (uint i = 0; i < fitCount; i++)
			{
				AnnotationPoint tempCircleDetect = new AnnotationPoint();
				tempCircleDetect.x = streamReader.ReadSingle();
				tempCircleDetect.y = streamReader.ReadSingle();
				_AnnotationCircleDetect.fitPoints.Add(tempCircleDetect);
			}
			uint ingnoredCount = streamReader.ReadUInt32();

			_AnnotationCircleDetect.ignoredPoints = new List<AnnotationPoint>();
			for (uint i = 0; i < ingnoredCount; i++)
			{
				AnnotationPoint tempCircleDetect = new AnnotationPoint();
				tempCircleDetect.x = streamReader.ReadSingle();
				tempCircleDetect.y = streamReader.ReadSingle();
				_AnnotationCircleDetect.ignoredPoints.Add(tempCircleDetect);
			}
		}
		
	}
}
