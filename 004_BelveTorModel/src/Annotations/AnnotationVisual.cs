/*
 * Abstract WPF element that draws through a single DrawingVisual child: a subclass calls
 * StartUpdate, draws with Context, then calls EndUpdate, and the overridden child count and lookup
 * let WPF find and render that child.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Media;

namespace BelveTor.Model.Annotations
{
    abstract class AnnotationVisual : UIElement
    {
        protected VisualCollection _children;
        private DrawingContext _context;

        public AnnotationVisual()
        {
            _children = new VisualCollection(this);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return _children.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            return _children[index];
        }

        /// <summary>
        /// Drops the previous drawing and opens a new one; EndUpdate must follow, and Context is
        /// null before the first call.
        /// </summary>
        protected void StartUpdate()
        {
            _children.Clear();
            var drawingVisual = new DrawingVisual();
            _children.Add(drawingVisual);

            _context = drawingVisual.RenderOpen();
        }

        protected void EndUpdate()
        {
            _context.Close();
        }

        protected DrawingContext Context
        {
            get { return _context; }
        }
    }
}
