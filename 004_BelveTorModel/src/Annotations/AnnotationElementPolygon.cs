/*
 * Draws a polygon entry as a WPF Polygon whose points are copied from the entry on each
 * Regenerate. Update takes a new entry of the same type and redraws it; a wrong type throws before
 * anything changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Draws a polygon entry as a closed outline in its shape state's brush, or in the selection
    /// brush while the tool is selected.
    /// </summary>
    public class AnnotationElementPolygon : AnnotationElement
    {
        /// <summary>
        /// Kept so Regenerate can reread the points; Update replaces it.
        /// </summary>
        private AnnotationEntryPolygon _AnnotationEntryPolygon;
        private Polygon _Polygon = new Polygon();

        public AnnotationElementPolygon(AnnotationEntryPolygon annotationEntryPolygon)
            : base(annotationEntryPolygon)
        {
            if (annotationEntryPolygon == null) { throw new ArgumentNullException("annotationEntryPolygon"); }
            _AnnotationEntryPolygon = annotationEntryPolygon;

            _Polygon.StrokeThickness = VECTOR_TYPE_THICKNESS;
            AnnotationUIElement = _Polygon;

            // Unlike the locate element, this one draws at construction.
            Regenerate();
        }

        protected override void Regenerate()
        {
            PointCollection points = new PointCollection();
            // Only the first TotalPoints entries of Points are used; for example, a TotalPoints of
            // 3 copies indexes 0 to 2 even if Points holds more.
            for (int index = 0; index < _AnnotationEntryPolygon.TotalPoints; index++)
            {
                points.Add(new Point(_AnnotationEntryPolygon.Points[index].X, _AnnotationEntryPolygon.Points[index].Y));
            }
            // A fresh collection is assigned rather than the old one being edited, so no point
            // from a previous entry is left behind.
            _Polygon.Points = points;

            UpdatePresentationColors();
        }

        protected override void UpdatePresentationColors()
        {
            // Selection overrides the shape state colour.
            _Polygon.Stroke = IsToolSelected ? SHAPE_STATE_BRUSH_SELECTED : ShapeStateBrush;
        }

        public override void Update(AnnotationEntry annotationEntry)
        {
            AnnotationEntryPolygon annotationEntryPolygon = annotationEntry as AnnotationEntryPolygon;
            // A null or mistyped entry throws before base.Update, so the element keeps its old
            // state.
            if (annotationEntryPolygon == null) { throw new ArgumentNullException("annotationEntryPolygon == null"); }

            base.Update(annotationEntry);

            _AnnotationEntryPolygon = annotationEntryPolygon;

            Regenerate();
        }
    }
}
