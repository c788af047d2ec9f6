/*
 * Presents an edge annotation entry as a WPF Canvas that holds one AnnotationVisualEdgeCollection.
 * The constructor and Update both take the AnnotationEdge data from the entry. Update then calls
 * Regenerate, which passes the edge points, the angle and the tool's pass/fail state to the
 * visual. HighlightAnnotation passes the same data along with an index. The selection and colour
 * hooks are empty, so they change nothing here.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationElementEdge : AnnotationElement
	{
		private AnnotationEdge _AnnotationTypeEdge;

		protected Canvas _EdgeAnnotationCanvas = new Canvas();
		private AnnotationVisualEdgeCollection _AnnotationVisualEdgePoints = new AnnotationVisualEdgeCollection();

		public AnnotationElementEdge(AnnotationEntry annotationEntry)
			: base(annotationEntry)
		{
			var annotationEntryEdge = annotationEntry as AnnotationEntryEdge;
			// Any entry that is not an AnnotationEntryEdge, null included, is rejected here, after
			// the base constructor has already run.
			if (annotationEntryEdge == null) { throw new System.ArgumentException("annotationEntryEdge argument is invalid"); }

			_AnnotationTypeEdge = (VectorAnnotationEntry as AnnotationEntryEdge).AnnotationEdge;

			// The visual is the canvas's only child, and this element exposes the canvas as its UI
			// element.
			_EdgeAnnotationCanvas.Children.Add(_AnnotationVisualEdgePoints);
			AnnotationUIElement = _EdgeAnnotationCanvas;
		}

		private void _EdgeAnnotationCanvas_MouseMove(object sender, MouseEventArgs e)
		{
		}

		public AnnotationEntryEdge AnnotationEntryEdge
		{
			get { return VectorAnnotationEntry as AnnotationEntryEdge; }
		}

		protected override void Regenerate()
		{
			_AnnotationVisualEdgePoints.Update(_AnnotationTypeEdge.annotationPoints, _AnnotationTypeEdge.angleDegree, ToolPassFailState);
			UpdatePresentationColors();
		}
		protected override void UpdateSelectionState()
		{
		}
		protected override void UpdatePresentationColors()
		{
		}

		public override void Update(AnnotationEntry annotationEntry)
		{
			var annotationEntryEdge = annotationEntry as AnnotationEntryEdge;
			if (annotationEntryEdge == null) { throw new System.ArgumentNullException("annotationEntryEdge == null"); }

			base.Update(annotationEntry);

			_AnnotationTypeEdge = annotationEntryEdge.AnnotationEdge;

			Regenerate();
		}

		public override void HighlightAnnotation(int index)
		{
			_AnnotationVisualEdgePoints.HighlightAnEdge(index, _AnnotationTypeEdge.annotationPoints, _AnnotationTypeEdge.angleDegree, ToolPassFailState);
		}
	}
}
