/*
 * Holds an anchor point: a position, a rotation in degrees and an inactive flag. All three are set
 * in the constructor and exposed read-only.
 */
using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    public class AnnotationEntryAnchorPoint : AnnotationEntry
    {
        private XYPoint _Point;
        private double _RotationAngleDegrees;
        private bool _IsInactive = true;

        public AnnotationEntryAnchorPoint(XYPoint point, float rotationAngleDegrees, bool isInactive)
        {
            _Point = point;
            _RotationAngleDegrees = rotationAngleDegrees;
            _IsInactive = isInactive;
        }
        /// <summary>
        /// Write-only: copies all three values from another instance, so an existing object can be
        /// overwritten in place.
        /// </summary>
        public AnnotationEntryAnchorPoint EntryAnchorPoint
        {
            set
            {
                _Point = value.Point;
                _RotationAngleDegrees = value.RotationAngleDegrees;
                _IsInactive = value.IsInactive;
            }

        }
        public XYPoint Point { get { return _Point; } }
        public double RotationAngleDegrees { get { return _RotationAngleDegrees; } }
        public bool IsInactive { get { return _IsInactive; } }

    }
}
