/*
 * Shows a single point entry through a centroid visual collection. Regenerate, which runs once
 * from the constructor, and HighlightAnnotation each wrap the entry's point in a one-item list.
 * Each passes that list to the visual with an index, -1 when regenerating, and exposes the visual
 * as the UI element.
 */
using System.Collections.Generic;

using static BelveTor.Model.Common.AnnotationType;


namespace BelveTor.Model.Annotations
{
	public class AnnotationElementPoint : AnnotationElement
	{
		private AnnotationVisualCentroidCollection _CenterAnnotation = new AnnotationVisualCentroidCollection();
		private readonly AnnotationEntryPoint _AnnotationEntryPoint;

		public AnnotationElementPoint(AnnotationEntryPoint annotationEntryPoint)
			: base(annotationEntryPoint)
		{
			_AnnotationEntryPoint = annotationEntryPoint;
			Regenerate();
		}

		protected override void Regenerate()
		{
			// The coordinates are narrowed to float to build the AnnotationPoint.
			var point = new AnnotationPoint((float)_AnnotationEntryPoint.Point.X, (float)_AnnotationEntryPoint.Point.Y);
			var pointList = new List<AnnotationPoint>() { point };

			_CenterAnnotation.Update(-1, pointList, 0.0);
			AnnotationUIElement = _CenterAnnotation;
		}

		public override void HighlightAnnotation(int index)
		{
			var point = new AnnotationPoint((float)_AnnotationEntryPoint.Point.X, (float)_AnnotationEntryPoint.Point.Y);
			var pointList = new List<AnnotationPoint>() { point };
			
			_CenterAnnotation.Update(index, pointList, 0.0);
			AnnotationUIElement = _CenterAnnotation;
		}
	}
}
