/*
 * Wraps an anchor-point annotation entry in a displayable element: the constructor stores the
 * entry and builds an AnchorPointAnnotationUserControl from it, and later assignments push the new
 * entry into that control and into the stored entry.
 */
using BelveTor.Model.Annotations.UserControls;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Annotations
{
    public class AnnotationElementAnchorPoint : AnnotationElement
    {
        private readonly AnnotationEntryAnchorPoint _AnnotationEntryAnchorPoint;
        
        public AnnotationEntryAnchorPoint AnnotationEntryAnchorPoint
        {
            get { return _AnnotationEntryAnchorPoint; }
            // The backing field is readonly, so the stored entry object is kept; the setter
            // forwards value to the control, if one exists, and writes it into that entry's
            // EntryAnchorPoint.
            set
            {
                AnchorPointAnnotationUserControl annotation = AnnotationUIElement as AnchorPointAnnotationUserControl;
                if (annotation!=null)
                {
                    annotation.AnnotationEntryAnchorPoint = value;
                }
                _AnnotationEntryAnchorPoint.EntryAnchorPoint = value;
            }
        }
        
        protected override void Regenerate()
        {
           AnnotationUIElement = new AnchorPointAnnotationUserControl(_AnnotationEntryAnchorPoint);
        }

        public AnnotationElementAnchorPoint(AnnotationEntryAnchorPoint annotationEntryAnchorPoint)
            : base(annotationEntryAnchorPoint)
        {
            // Assigned before Regenerate, which reads this field to build the control.
            _AnnotationEntryAnchorPoint = annotationEntryAnchorPoint;
            Regenerate();           
        }
    }
}
