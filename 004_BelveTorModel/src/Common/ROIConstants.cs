using System.Windows.Media;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// Constants shared by the region of interest and annotation drawings.
    /// </summary>
    public static class ROIConstants
    {
        /// <summary>Z index of the vector annotations of a tool that is not selected.</summary>
        public const int Z_INDEX_VECTOR_ANNOTATION_UNSELECTED = 10;

        /// <summary>Z index of the vector annotations of the selected tool, above all unselected ones.</summary>
        public const int Z_INDEX_VECTOR_ANNOTATION_SELECTED = 20;

        /// <summary>Brush of the selected tool (Solar Bright Orange Yellow).</summary>
        public static readonly Brush ROI_TOOL_SELECTED_BRUSH = CreateFrozenBrush(Color.FromRgb(254, 193, 67));

        private static Brush CreateFrozenBrush(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
