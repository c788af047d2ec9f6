using System;
using BelveTor.Common.Extensions;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// Line-path inspection region: a start point, an end point and a width (1 by default).
    /// </summary>
    public class ROILine : ROIShape
    {
        private readonly XYPoint _Start = new XYPoint();
        private readonly XYPoint _End = new XYPoint();
        private uint _Width = 1;

        public ROILine()
        { }

        public override ROIShapeType ShapeType
        {
            get
            {
                return ROIShapeType.LinePath;
            }
        }

        public override ROIShape Clone()
        {
            ROILine ret = new ROILine();
            ret.Set(this);
            return ret;
        }

        /// <summary>
        /// Copies values rather than references, so the copy shares no points with the source.
        /// </summary>
        public void Set(ROILine line)
        {
            this.Start.Set(line.Start);
            this.End.Set(line.End);
            this.Width = line.Width;
        }

        /// <summary>
        /// The owned start point; its coordinates are written in place.
        /// </summary>
        public XYPoint Start
        {
            get => _Start;
        }

        /// <summary>
        /// The owned end point; its coordinates are written in place.
        /// </summary>
        public XYPoint End
        {
            get => _End;
        }

        /// <summary>
        /// The midpoint of the line, as a new point. Setting it moves both ends by the same offset,
        /// so length and direction are kept.
        /// </summary>
        public override XYPoint Center
        {
            get { return new XYPoint((_Start.X + _End.X) * 0.5, (_Start.Y + _End.Y) * 0.5); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                XYPoint center = Center;
                double dx = value.X - center.X;
                double dy = value.Y - center.Y;
                _Start.X += dx;
                _Start.Y += dy;
                _End.X += dx;
                _End.Y += dy;
                FirePropertyChanged("Center");
            }
        }

        public uint Width
        {
            get => _Width;
            set
            {
                if (_Width != value)
                {
                    _Width = value;
                    FirePropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// The points use Precision digits, for example "S=(10,20), E=(110,20), W=5".
        /// </summary>
        public override string ToString()
        {
            return string.Format("S=({0:s},{1:s}), E=({2:s},{3:s}), W={4}",
                _Start.X.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                _Start.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                _End.X.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                _End.Y.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                this.Width);
        }
    }
}
