namespace BelveTor.Model.Annotations
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Shape of downward pointing triangle, like the projection symbol
    /// </summary>
    public sealed class ProjectionTriangle : Shape
    {
        #region Shape path points
        /// <summary>
        /// Identifies the <see cref="ProjectionTriangle.PointDXStart"/>.
        /// </summary>
        /// <returns>The identifier for the <see cref="ProjectionTriangle.PointDXStart"/> dependency property.</returns>
        public static readonly DependencyProperty PointDXStartProperty = DependencyProperty.Register(
           "PointDXStart",
            typeof(Point),
            typeof(ProjectionTriangle),
            new FrameworkPropertyMetadata(
                new Point(0, 0),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnPointChanged));

        /// <summary>
        /// Gets or sets the start point of the DX line.
        /// </summary>
        public Point PointDXStart
        {
            // This class draws two separate dashed lines, DX and DY, from four independently set
            // end points. Nothing in it forms a closed triangle.
            get
            {
                return (Point)this.GetValue(PointDXStartProperty);
            }

            set
            {
                this.SetValue(PointDXStartProperty, value);
                // The line geometries also follow a binding or SetValue that skips the wrapper,
                // through the property changed callback.
                this.UpdateGeometry();
            }
        }

        /// <summary>
        /// Identifies the <see cref="ProjectionTriangle.PointDXEnd"/>.
        /// </summary>
        /// <returns>The identifier for the <see cref="ProjectionTriangle.PointDXEnd"/> dependency property.</returns>
        public static readonly DependencyProperty PointDXEndProperty = DependencyProperty.Register(
            "PointDXEnd",
            typeof(Point),
            typeof(ProjectionTriangle),
            new FrameworkPropertyMetadata(
                new Point(0, 0),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnPointChanged));

        /// <summary>
        /// Gets or sets the end point of the DX line.
        /// </summary>
        public Point PointDXEnd
        {
            get
            {
                return (Point)this.GetValue(PointDXEndProperty);
            }

            set
            {
                this.SetValue(PointDXEndProperty, value);
                // Each setter refreshes all four end points from the current property values, so
                // the points can be set in any order.
                this.UpdateGeometry();
            }
        }

        /// <summary>
        /// Identifies the <see cref="ProjectionTriangle.PointDYStart"/>.
        /// </summary>
        /// <returns>The identifier for the <see cref="ProjectionTriangle.PointDYStart"/> dependency property.</returns>
        public static readonly DependencyProperty PointDYStartProperty = DependencyProperty.Register(
            "PointDYStart",
            typeof(Point),
            typeof(ProjectionTriangle),
            new FrameworkPropertyMetadata(
                new Point(0, 0),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnPointChanged));

        /// <summary>
        /// Gets or sets the start point of the DY line.
        /// </summary>
        public Point PointDYStart
        {
            get
            {
                return (Point)this.GetValue(PointDYStartProperty);
            }

            set
            {
                this.SetValue(PointDYStartProperty, value);
                this.UpdateGeometry();
            }
        }

        /// <summary>
        /// Identifies the <see cref="ProjectionTriangle.PointDYEnd"/>.
        /// </summary>
        /// <returns>The identifier for the <see cref="ProjectionTriangle.PointDYEnd"/> dependency property.</returns>
        public static readonly DependencyProperty PointDYEndProperty = DependencyProperty.Register(
            "PointDYEnd",
            typeof(Point),
            typeof(ProjectionTriangle),
            new FrameworkPropertyMetadata(
                new Point(0, 0),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnPointChanged));

        /// <summary>
        /// Gets or sets the end point of the DY line.
        /// </summary>
        public Point PointDYEnd
        {
            get
            {
                return (Point)this.GetValue(PointDYEndProperty);
            }

            set
            {
                this.SetValue(PointDYEndProperty, value);
                this.UpdateGeometry();
            }
        }
        #endregion
        /// <summary>
        /// Initializes static members of the <see cref="ProjectionTriangle" /> class. 
        /// Initializes the static members of the <see cref="ProjectionTriangle" /> class.
        /// </summary>
        static ProjectionTriangle()
        {
            // Override the metadata of the DefaultStyleKeyProperty because we're not using a Style
            // that's defined in themes/generic.xaml.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ProjectionTriangle),
                new FrameworkPropertyMetadata(typeof(ProjectionTriangle)));
        }

        /// <summary>
        /// Geometry path representing the DX line.
        /// </summary>
        private LineGeometry lineDX = new LineGeometry();

        /// <summary>
        /// Geometry path representing the DY line.
        /// </summary>
        private LineGeometry lineDY = new LineGeometry();

        /// <summary>
        /// Geometry path representing the two lines combined.
        /// </summary>
        private GeometryGroup group = new GeometryGroup();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectionTriangle" /> class.
        /// </summary>
        public ProjectionTriangle()
        {
            // Set up the defaults
            this.StrokeThickness = AnnotationElement.VECTOR_EXTENTION_TYPE_THICKNESS;
            // A new dash collection is assigned per instance, so adding dash entries does not
            // touch a shared default value.
            this.StrokeDashArray = new DoubleCollection();
            this.StrokeDashArray.Add(5);
            this.StrokeDashArray.Add(5);

            // Combine the two lines
            this.group.Children.Add(this.lineDX);
            // Both lines stay at (0, 0) until a point property is set, because
            // the constructor never calls UpdateGeometry.
            this.group.Children.Add(this.lineDY);

        }

        /// <summary>
        /// Update the geometry of the Lines
        /// </summary>
        private void UpdateGeometry()
        {
            // Start and end points are copied from the dependency properties. A later change to a
            // property moves the lines through the property changed callback.
            this.lineDX.StartPoint = this.PointDXStart;
            this.lineDX.EndPoint = this.PointDXEnd;
            this.lineDY.StartPoint = this.PointDYStart;
            this.lineDY.EndPoint = this.PointDYEnd;
        }

        /// <summary>
        /// Updates the line geometries when a point property changes.
        /// </summary>
        private static void OnPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProjectionTriangle)d).UpdateGeometry();
        }

        /// <summary>
        /// When overridden in a derived class, gets a <see cref="T:System.Windows.Media.Geometry" /> value that represents the shape.
        /// </summary>
        /// <returns>A <see cref="T:System.Windows.Media.Geometry" /> that represents the shape.</returns>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // The same group instance is always returned. Rendering picks up the line edits
                // because AffectsRender is set on each point property.
                return this.group;
            }
        }
    }
}
