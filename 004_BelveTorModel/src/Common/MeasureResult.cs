/*
 * Bundles one measurement's outputs as a point, a line and a line segment, each in two forms:
 * plain and RWC. The properties are read-only and hand out the held objects, so a result is
 * changed by editing those objects rather than by replacing them. The default constructor creates
 * six zeroed objects owned by this result; the six-argument constructor adopts the caller's
 * references.
 */
using System.ComponentModel;

namespace BelveTor.Model.Common
{
    public class MeasureResult : INotifyPropertyChanged
    {
        private XYPointFloat _resultPoint = new XYPointFloat();
        private LineFloat _resultLine = new LineFloat();
        private LineSegmentFloat _resultLineSegment = new LineSegmentFloat();
        private XYPointFloat _RWC_resultPoint = new XYPointFloat();
        private LineFloat _RWC_resultLine = new LineFloat();
        private LineSegmentFloat _RWC_resultLineSegment = new LineSegmentFloat();

        // Public constructor, with extra stuff.
        public MeasureResult()
        {
            // The LineFloat and LineSegmentFloat constructors already zero their points, so these
            // writes repeat that for the line objects. Writing Point.X directly bypasses
            // LineFloat's Point setter and its notification. The Angle assignment does fire, but
            // into an event that has no subscribers yet.
            _resultPoint.X = 0;
            _resultPoint.Y = 0;
            _resultLine.Point.X = 0;
            _resultLine.Point.Y = 0;
            _resultLine.Angle = 0;
            _resultLineSegment.Point1.X = 0;
            _resultLineSegment.Point1.Y = 0;
            _resultLineSegment.Point2.X = 0;
            _resultLineSegment.Point2.Y = 0;

            _RWC_resultPoint.X = 0;
            _RWC_resultPoint.Y = 0;
            _RWC_resultLine.Point.X = 0;
            _RWC_resultLine.Point.Y = 0;
            _RWC_resultLine.Angle = 0;
            _RWC_resultLineSegment.Point1.X = 0;
            _RWC_resultLineSegment.Point1.Y = 0;
            _RWC_resultLineSegment.Point2.X = 0;
            _RWC_resultLineSegment.Point2.Y = 0;
        }

        /// <summary>
        /// Stores each reference without copying or null checks. A null argument makes the matching
        /// property return null, and later edits through the caller's objects show up here.
        /// </summary>
        public MeasureResult(XYPointFloat resultPoint,
                             LineFloat resultLine,
                             LineSegmentFloat resultLineSegment,
                             XYPointFloat RWC_resultPoint,
                             LineFloat RWC_resultLine,
                             LineSegmentFloat RWC_resultLineSegment)
        {
            _resultPoint = resultPoint;
            _resultLine = resultLine;
            _resultLineSegment = resultLineSegment;
            _RWC_resultPoint = RWC_resultPoint;
            _RWC_resultLine = RWC_resultLine;
            _RWC_resultLineSegment = RWC_resultLineSegment;
        }

        /// <summary>
        /// These are getter-only, yet they return the live objects. For example, ResultLine.Angle =
        /// 45 changes this result and fires the line's own event, not this class's.
        /// </summary>
        public XYPointFloat ResultPoint => _resultPoint;
        public LineFloat ResultLine => _resultLine;
        public LineSegmentFloat ResultLineSegment => _resultLineSegment;

        public XYPointFloat RWC_ResultPoint => _RWC_resultPoint;
        public LineFloat RWC_ResultLine => _RWC_resultLine;
        public LineSegmentFloat RWC_ResultLineSegment => _RWC_resultLineSegment;

        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged(string propertyID)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyID));
        }
    }
}
