using System.Windows;
using System.Windows.Controls;

using BelveTor.Model.Annotations.UserControls;
using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Base of the measurement overlays. The construction lines go on the selected panel and are
    /// shown while the tool is selected; the result mark and the tool's name label go on the
    /// not-selected panel and are shown otherwise. The tool's hidden flag does not hide a
    /// measurement.
    /// </summary>
    public abstract class MeasureAnnotation : AnnotationElement
    {
        protected Canvas _MainPanel = new Canvas();
        protected Canvas _SelectedPanel = new Canvas();
        protected Canvas _NotSelectedPanel = new Canvas();

        /// <summary>Label with the tool's name, placed by the derived class in UpdateName.</summary>
        protected TargetAnnotationUserControl _Moniker = new TargetAnnotationUserControl();

        /// <summary>The measurement entry drawn.</summary>
        protected AnnotationEntry _AnnotationEntry;

        private readonly Rect _BoundingRectangle;

        protected MeasureAnnotation(AnnotationEntry annotationEntry, Rect boundingRectangle)
            : base(annotationEntry)
        {
            _AnnotationEntry = annotationEntry;
            _BoundingRectangle = boundingRectangle;
        }

        /// <summary>Image area that the projection lines are drawn within.</summary>
        protected Rect BoundingRectangle
        {
            get { return _BoundingRectangle; }
        }

        /// <summary>Takes what the derived overlay keeps from a new entry, before it is redrawn.</summary>
        public abstract void UpdateData(AnnotationEntry annotationEntry);

        /// <summary>
        /// Takes the new entry and redraws, name label included.
        /// </summary>
        public override void Update(AnnotationEntry annotationEntry)
        {
            base.Update(annotationEntry);
            _AnnotationEntry = annotationEntry;
            UpdateData(annotationEntry);
            Regenerate();
            UpdateName();
        }

        protected override void UpdateSelectionState()
        {
            _SelectedPanel.Visibility = IsToolSelected ? Visibility.Visible : Visibility.Collapsed;
            _NotSelectedPanel.Visibility = IsToolSelected ? Visibility.Collapsed : Visibility.Visible;
        }

        public override ZoomLevels.Entry ZoomEntry
        {
            set
            {
                // Only the name label scales with the zoom.
                _Moniker.ZoomLevel = value;
            }
        }
    }
}
