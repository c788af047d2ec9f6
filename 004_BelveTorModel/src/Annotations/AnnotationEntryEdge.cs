/*
 * Reads transition-point edge data from a binary stream into an AnnotationEdge value.
 */
using System.Collections.Generic;
using System.IO;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationEntryEdge : AnnotationEntry
	{
		private AnnotationEdge _AnnotationEdge;

		public AnnotationEdge AnnotationEdge
		{
			get { return _AnnotationEdge; }
		}
		
		public AnnotationEntryEdge(AnnotationEntry entry) : base(entry.ShapeIndex, entry.ShapeState, entry.ShapeRotationDegrees, VectorAnnotationList.SHAPE_TYPE_TRANSITION_POINTS)
		{
		}
		
		public override void Read(BinaryReader streamReader)
		{
			// The point list is created only once, so each Read appends one point, while the
			// angle, polarity and rotation flag keep only the latest Read's values.
			if (_AnnotationEdge.annotationPoints == null)
			{
				_AnnotationEdge.annotationPoints = new List<AnnotationPoint>();
			}

			var spot = new AnnotationPoint();
			// Each Read takes 18 bytes: x and y floats, an angle float, an Int32 polarity, and an
			// Int16 in which any non-zero value enables rotation.
			spot.x = streamReader.ReadSingle();
			spot.y = streamReader.ReadSingle();
			_AnnotationEdge.annotationPoints.Add(spot);
			
			_AnnotationEdge.angleDegree = streamReader.ReadSingle();
			_AnnotationEdge.polarity = (AnnotationEdge.TransitionPolarity)
				streamReader.ReadInt32();
			_AnnotationEdge.rotationEnabled = streamReader.ReadInt16() != 0;
		}
		
	}
}
