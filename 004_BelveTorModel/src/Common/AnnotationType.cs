using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace BelveTor.Model.Common
{
    // VSObjectModelInterface.h

    /// <summary>Static class for defining annotations</summary>
    public static class AnnotationType
    {
        /// <summary>Object that defines 2D coordinate</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationPoint
        {
            #region Public variables

            /// <summary>x coordinate</summary>
            public float x;

            /// <summary>y coordinate</summary>
            public float y;

            #endregion Public variables

            #region Public Constructors

            /// <summary>Constructs a AnnotationPoint with default values</summary>
            /// <param name="x">x </param>
            /// <param name="y"> y</param>
            public AnnotationPoint(float x, float y)
            {
                this.x = x;
                this.y = y;
            }

            #endregion Public Constructors
        }

        /// <summary>Object that defines angle</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationAngle
        {
            #region Public variables

            /// <summary>Center point</summary>
            public AnnotationPoint point;

            /// <summary>Start angle</summary>
            public float startAngle;

            /// <summary>End angle</summary>
            public float endAngle;

            #endregion Public variables
        }

        /// <summary>Circle Detect Annotation</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationCircleDetect
        {
            #region Public variables

            /// <summary>Center point of the circle</summary>
            public AnnotationPoint center;

            /// <summary>Radius of the circle</summary>
            public float radius;

            /// <summary>Start angle of find region</summary>
            public float startAngle;

            /// <summary>End angle of find region</summary>
            public float endAngle;

            /// <summary>Points used by tool to find an edge.</summary>
            public List<AnnotationPoint> fitPoints;

            /// <summary>Points ignored by tool to find an edge.</summary>
            public List<AnnotationPoint> ignoredPoints;

            #endregion Public variables
        }

        /// <summary>Limitting Edge Annotation is used to overlay a graphic on an image that specifies the limiting edges that are used in locating the ROI.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationEdge
        {
            #region Public types

            /// <summary>The polarity of the transition</summary>
            [SuppressMessage(@"Microsoft.Usage", @"CA2211:NonConstantFieldsShouldNotBeVisible", Justification = @"No other way")]
            public enum TransitionPolarity
            {
                /// <summary>A transition from dark pixel to bright pixel.</summary>
                RISING_TRANSITION,

                /// <summary>A transition from bright pixel to dark pixel.</summary>
                FALLING_TRANSITION,

                /// <summary>Either a rising or falling transition.</summary>
                RISING_OR_FALLING_TRANSITION,

                /// <summary>Not defined.</summary>
                NONE
            }

            #endregion Public types

            #region Public variables

            /// <summary>Angle where annotation is drawn.</summary>
            public float angleDegree;

            /// <summary>Flag that indicates if angle is rotated with image.</summary>
            public bool rotationEnabled;

            /// <summary>Polarity of the transition.</summary>
            public TransitionPolarity polarity;

            /// <summary>
            ///     Collection of annotation points. Value can be NULL if no edges were detected. NaN
            ///     mean no transition detected. Points are relative to ROI(0,0).
            /// </summary>
            public List<AnnotationPoint> annotationPoints;

            #endregion Public variables
        }

        /// <summary>Descriptor for AnnotationEntryObjectWidth point.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationEntryObjectWidthLocationDescriptor
        {
            #region Public variables

            /// <summary>Point that represents object center.</summary>
            public AnnotationPoint center;

            /// <summary>Object width in pixels</summary>
            public float width;

            /// <summary>Object polarity, see AnnotationObjectWidth::ObjectType.</summary>
            public AnnotationObjectWidth.ObjectType polarity;

            #endregion Public variables
        }

        /// <summary>Object that defines line</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationLine
        {
            #region Public variables

            /// <summary>Reference point on the line</summary>
            public AnnotationPoint point;

            /// <summary>Angle of the line in radians</summary>
            public float theta;

            #endregion Public variables
        }

        /// <summary>Aanotation between two lines</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationLine2Line
        {
            #region Public variables

            /// <summary>First reference line</summary>
            public AnnotationProjection startLine;

            /// <summary>First reference line shape state</summary>
            public ushort startLineShapeState;

            /// <summary>Second reference line</summary>
            public AnnotationProjection endLine;

            /// <summary>Second reference line shape state</summary>
            public ushort endLineShapeState;

            /// <summary>Common endpoint of the reference lines</summary>
            public AnnotationPoint point;

            /// <summary>Angle of the first line in radians</summary>
            public float startAngle;

            /// <summary>Angle of the mid line in radians</summary>
            public float midAngle;

            /// <summary>Angle of the second line in radians</summary>
            public float endAngle;

            #endregion Public variables
        }

        /// <summary>Line fit Tool Annotation - This tool performs a linear regression on a subset of points in a region of interest and returns the start and end point of the line with the given points.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationLineDetect
        {
            #region Public variables

            /// <summary>Start point of the line</summary>
            public AnnotationPoint start_point;

            /// <summary>End point of the line</summary>
            public AnnotationPoint end_point;

            /// <summary>points used by tool to find an edge.</summary>
            public List<AnnotationPoint> fitPoints;

            /// <summary>points ignored by tool to find an edge.</summary>
            public List<AnnotationPoint> ignoredPoints;

            #endregion Public variables
        }

        /// <summary>Object that defines a line segment</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationLineSegment
        {
            #region Public variables

            /// <summary>Start point of the line segment</summary>
            [SuppressMessage(@"Microsoft.Naming", @"CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = @"start", Justification = @"Projected code")]
            public AnnotationPoint startPoint;

            /// <summary>End point of the line segment</summary>
            [SuppressMessage(@"Microsoft.Naming", @"CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = @"Point", Justification = @"Projected code")]
            public AnnotationPoint endPoint;

            #endregion Public variables
        }

        /// <summary>Locate annotation entry</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationLocate
        {
            #region Public variables

            /// <summary>Point 1 of Locate tool.</summary>
            public AnnotationPoint point1;

            /// <summary>Point 2 of Locate tool.</summary>
            public AnnotationPoint point2;

            /// <summary>Matching path points returned by Locate tool. Coordinates are relative to ROI(0,0).</summary>
            public List<AnnotationPoint> samplePoints;

            #endregion Public variables
        }

        /// <summary>Object that defines measurement along an angle</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationObjectWidth
        {
            #region Public types

            /// <summary>Object Type</summary>
            public enum ObjectType
            {
                /// <summary>Dark object.</summary>
                DARK,

                /// <summary>Bright object.</summary>
                BRIGHT,

                /// <summary>Dark or bright object.</summary>
                DARK_OR_BRIGHT
            }

            #endregion Public types

            #region Public variables

            /// <summary>Angle where annotation is drawn</summary>
            public float angleDegree;

            /// <summary>List of points with detected locations.</summary>
            public List<AnnotationEntryObjectWidthLocationDescriptor> annotationPoints;

            #endregion Public variables
        }

        /// <summary>Two point annotation between the center of line measurement and the projection of another line</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationPoint2Line
        {
            #region Public variables

            /// <summary>Distance between center and line point</summary>
            public AnnotationPoint2Point point2PointAnnotation;

            /// <summary>Reference line</summary>
            [SuppressMessage(@"Microsoft.Naming", @"CA1720:IdentifiersShouldNotContainTypeNames", MessageId = @"line", Justification = @"Projected code")]
            public AnnotationProjection inputLine;

            /// <summary>Reference line shape state</summary>
            public ushort inputLineShapeState;

            #endregion Public variables
        }

        /// <summary>Two point annotation between two points on an image.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationPoint2Point
        {
            #region Public variables

            /// <summary>Angle of the measurement line.</summary>
            public AnnotationAngle angle;

            /// <summary>Line segment of the measurement</summary>
            public AnnotationLineSegment majorLine;

            /// <summary>Line segment perpendicular to the measurement line. Represents the difference between positions in X</summary>
            public AnnotationLineSegment dxLine;

            /// <summary>Line segment perpendicular to the measurement line. Represents the difference between positions in Y</summary>
            public AnnotationLineSegment dyLine;

            /// <summary>NOTE: not used Line segment of the line between the the center of the measurement and the projection of a line along an angle. Defined as the line between the end of the measurement line and the intersection point of an input line.</summary>
            public AnnotationProjection projectionLine;

            /// <summary>NOTE: not used; don't populate.  Second point of the measurment.</summary>
            public AnnotationPoint majorPoint;

            #endregion Public variables
        }

        /// <summary>Object that defines a point and it's projection on a line</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnnotationProjection
        {
            #region Public variables

            /// <summary>Line segment that defines the point projection on a line</summary>
            public AnnotationLineSegment lineSegment;

            /// <summary>A line</summary>
            [SuppressMessage(@"Microsoft.Naming", @"CA1720:IdentifiersShouldNotContainTypeNames", MessageId = @"line", Justification = @"Projected code")]
            public AnnotationLine line;

            #endregion Public variables
        }
    };
}
