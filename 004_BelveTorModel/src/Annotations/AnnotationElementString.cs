/*
 * Shows a string entry by building a text user control from it and using that control as the
 * element's UI element.
 */
using BelveTor.Model.Annotations.UserControls;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Shows a string entry through its text user control.
    /// </summary>
    public class AnnotationElementString : AnnotationElement
    {
        private readonly AnnotationEntryString _AnnotationEntryString;

        public AnnotationElementString(AnnotationEntryString annotationEntryString)
            : base(annotationEntryString)
        {
            // The entry is not checked for null here.
            _AnnotationEntryString = annotationEntryString;
            Regenerate();
        }

        protected override void Regenerate()
        {
            // Each call replaces the UI element with a newly built control.
            AnnotationUIElement = new TextAnnotationUserControl(_AnnotationEntryString);
        }
    }
}
