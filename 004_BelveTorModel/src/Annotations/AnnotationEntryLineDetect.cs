/*
 * Reads a line-detection result from a binary stream into the AnnotationLineDetect value that
 * AnnotationElementLineDetect draws.
 */
using System.Collections.Generic;
using System.IO;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationEntryLineDetect : AnnotationEntry
	{
		private AnnotationLineDetect _AnnotationLineDetect;

		public AnnotationLineDetect AnnotationLineDetect
		{
			get { return _AnnotationLineDetect; }
		}
		
		public AnnotationEntryLineDetect(AnnotationEntry entry) : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, VectorAnnotationList.SHAPE_TYPE_LINE_DETECT)
		{
		}
		
		public override void Read(BinaryReader streamReader)
		{
			// Start x, start y, end x and end y come first as four floats.
			_AnnotationLineDetect.start_point.x = streamReader.ReadSingle();
			_AnnotationLineDetect.start_point.y = streamReader.ReadSingle();
			_AnnotationLineDetect.end_point.x = streamReader.ReadSingle();
			_AnnotationLineDetect.end_point.y = streamReader.ReadSingle();
			
			// Two counted lists follow, fit points and then ignored points; each is a uint count
			// followed by that many x,y float pairs, and both are rebuilt on every Read.
			uint fitCount = streamReader.ReadUInt32();
			// An empty fit list is what makes AnnotationElementLineDetect collapse its line, arc
			// and projection.
			_AnnotationLineDetect.fitPoints = new List<AnnotationPoint>();
			for (uint i = 0; i < fitCount; i++)
			{
				AnnotationPoint tempLineDetect = new AnnotationPoint();
				tempLineDetect.x = streamReader.ReadSingle();
				tempLineDetect.y = streamReader.ReadSingle();
				_AnnotationLineDetect.fitPoints.Add(tempLineDetect);
			}
			uint ingnoredCount = streamReader.ReadUInt32();

			_AnnotationLineDetect.ignoredPoints = new List<AnnotationPoint>();
			for (uint i = 0; i < ingnoredCount; i++)
			{
				AnnotationPoint tempLineDetect = new AnnotationPoint();
				tempLineDetect.x = streamReader.ReadSingle();
				tempLineDetect.y = streamReader.ReadSingle();
				_AnnotationLineDetect.ignoredPoints.Add(tempLineDetect);
			}
		}
		
	}
}
