namespace BelveTor.Model.Common
{
    /// <summary>
    /// The zoom levels an image can be shown at, each with the font size that annotation labels
    /// take at that level, and the scale factor that annotation marks are drawn with for the
    /// imager's resolution.
    /// </summary>
    public static class ZoomLevels
    {
        /// <summary>One zoom level.</summary>
        public class Entry
        {
            private readonly double _FontSize;

            public Entry(double fontSize)
            {
                _FontSize = fontSize;
            }

            /// <summary>
            /// Font size of annotation labels at this level. 20 is the natural size (zoom 1); the
            /// labels keep the same size on screen, so the font shrinks as the zoom grows.
            /// </summary>
            public double FontSize
            {
                get { return _FontSize; }
            }
        }

        /// <summary>Zoom factors of the levels, smallest first.</summary>
        private static readonly double[] _ZoomFactors = { 0.25, 0.5, 0.75, 1.0, 1.5, 2.0, 3.0, 4.0, 6.0, 8.0 };

        /// <summary>Font size of annotation labels at zoom 1.</summary>
        private const double NATURAL_FONT_SIZE = 20.0;

        private static readonly Entry[] _Entries = CreateEntries();

        private static Entry[] CreateEntries()
        {
            Entry[] entries = new Entry[_ZoomFactors.Length];
            for (int index = 0; index < _ZoomFactors.Length; index++)
            {
                entries[index] = new Entry(NATURAL_FONT_SIZE / _ZoomFactors[index]);
            }
            return entries;
        }

        /// <summary>The zoom levels, smallest zoom first.</summary>
        public static Entry[] Entries
        {
            get { return _Entries; }
        }

        /// <summary>Index in Entries of zoom 1, the level an image starts at.</summary>
        public const int DefaultIndex = 3;

        /// <summary>
        /// Scale factor for the size of annotation marks and strokes, from the imager resolution;
        /// 1 for the base resolution.
        /// </summary>
        public static double ImagerResolutionScaleFactor = 1.0;
    }
}
