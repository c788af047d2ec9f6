namespace BelveTor.Model.Common
{
    /// <summary>
    /// Member IDs of an area (blob) result, one-based and in the order of the AREA_RESULT type
    /// definition. IDs 1 to 6 are always valid; 7 and up exist only when statistics were read.
    /// </summary>
    public static class AreaMemberTypeIds
    {
        public const int AF_AREAINDEX = 1;
        public const int AF_STREAKSTARTINDEX = 2;
        public const int AF_STREAKCOUNT = 3;
        public const int AF_CENTROIDX = 4;
        public const int AF_CENTROIDY = 5;
        public const int AF_PIXELAREA = 6;
        public const int AF_PERIMETER = 7;
        public const int AF_ECCENTRICITY = 8;
        public const int AF_COMPACTNESS = 9;
        public const int AF_MINORAXISLENGTH = 10;
        public const int AF_MAJORAXISLENGTH = 11;
        public const int AF_MAJORAXISANGLE = 12;
        public const int AF_RADIUSMINIMUM = 13;
        public const int AF_RADIUSMAXIMUM = 14;
        public const int AF_MINROI_CENTERX = 15;
        public const int AF_MINROI_CENTERY = 16;
        public const int AF_MAXROI_CENTERX = 17;
        public const int AF_MAXROI_CENTERY = 18;
        public const int AF_BOUNDINGBOX_TOPLEFTX = 19;
        public const int AF_BOUNDINGBOX_TOPLEFTY = 20;
        public const int AF_BOUNDINGBOX_BOTTOMRIGHTX = 21;
        public const int AF_BOUNDINGBOX_BOTTOMRIGHTY = 22;
    }
}
