/*
 * Presents an object-width annotation entry as a WPF Canvas that holds one
 * AnnotationVisualObjectWidthCollection. The constructor and Update take the AnnotationObjectWidth
 * data from the entry, and Regenerate passes it to the visual together with the tool's pass/fail
 * state. Update calls Regenerate after replacing the data.
 */
using System;
using System.Windows.Controls;

using BelveTor.Model.Common;
using static BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
	public class AnnotationElementObjectWidth : AnnotationElement
	{
		private AnnotationObjectWidth _ObjectWidthAnnotationType;

		protected Canvas _AnnotationCanvas = new Canvas();
		private AnnotationVisualObjectWidthCollection
			_ObjectWidthAnnotationVisual = new AnnotationVisualObjectWidthCollection();

		public AnnotationElementObjectWidth(AnnotationEntry annotationEntry)
			: base(annotationEntry)
		{
			var annotationEntryObjectWidth = annotationEntry as AnnotationEntryObjectWidth;
			// Null entries and entries of another type are rejected here, after the base
			// constructor has run.
			if (annotationEntryObjectWidth == null) { throw new System.ArgumentException("annotationEntryObjectWidth argument is invalid"); }

			_ObjectWidthAnnotationType = (VectorAnnotationEntry as AnnotationEntryObjectWidth).AnnotationObjectWidth;

			_AnnotationCanvas.Children.Add(_ObjectWidthAnnotationVisual);
			AnnotationUIElement = _AnnotationCanvas;
		}

		public AnnotationEntryObjectWidth AnnotationEntryObjectWidth
		{
			get { return VectorAnnotationEntry as AnnotationEntryObjectWidth; }
		}

		protected override void Regenerate()
		{
			// -1 goes in the index slot that HighlightAnnotation fills with the caller's index, so
			// plain regeneration passes no real index.
			_ObjectWidthAnnotationVisual.Update(-1, _ObjectWidthAnnotationType, ToolPassFailState);
		}
		/// <summary>
		/// Left empty, like the colour hook below, so selection changes alter nothing for this
		/// element.
		/// </summary>
		protected override void UpdateSelectionState()
		{
		}
		protected override void UpdatePresentationColors()
		{
		}

		public override void Update(AnnotationEntry annotationEntry)
		{
			var annotationEntryObjectWidth = annotationEntry as AnnotationEntryObjectWidth;
			if (annotationEntryObjectWidth == null) { throw new System.ArgumentNullException("annotationEntryObjectWidth == null"); }

			base.Update(annotationEntry);

			_ObjectWidthAnnotationType = annotationEntryObjectWidth.AnnotationObjectWidth;

			Regenerate();
		}

		public override void HighlightAnnotation(int index)
		{
			_ObjectWidthAnnotationVisual.Update(index, _ObjectWidthAnnotationType, ToolPassFailState);
		}
	}
}
