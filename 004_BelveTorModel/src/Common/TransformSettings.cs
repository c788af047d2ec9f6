using System.IO;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// The sensor's calibration: how image values (pixels) are shown in physical units. Lengths
    /// are scaled by the units per pixel, areas by its square, positions go through the
    /// perspective transform and then the scale; angles, counts and times are left as they are.
    /// PrecisionDecimalDigits is the number of decimals values are shown and sent with.
    /// Stream form (little-endian): u16 size, u16 version, u16 precision decimal digits,
    /// u16 reserved, float units per pixel, nine floats of the perspective transform.
    /// </summary>
    public class TransformSettings
    {
        /// <summary>
        /// FORWARD maps image values to physical ones, INVERSE back.
        /// </summary>
        public enum Direction
        {
            FORWARD,
            INVERSE
        }

        private const ushort STREAM_VERSION = 1;
        private const int HEADER_SIZE_BYTES = 8;
        private const int COEFFICIENT_COUNT = 9;
        private const ushort DEFAULT_PRECISION_DECIMAL_DIGITS = 2;

        private ushort _PrecisionDecimalDigits = DEFAULT_PRECISION_DECIMAL_DIGITS;
        private float _UnitsPerPixel = 1.0f;
        private readonly float[] _Coefficients = { 1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 1.0f };
        private readonly PerspectiveTransform _Perspective = new PerspectiveTransform();

        public TransformSettings()
        {
        }

        public ushort PrecisionDecimalDigits
        {
            get { return _PrecisionDecimalDigits; }
            set { _PrecisionDecimalDigits = value; }
        }

        /// <summary>
        /// Bytes written by ToStream.
        /// </summary>
        public int RequiredStreamSizeBytes
        {
            get { return HEADER_SIZE_BYTES + 4 + COEFFICIENT_COUNT * 4; }
        }

        public void CopyFrom(TransformSettings other)
        {
            _PrecisionDecimalDigits = other._PrecisionDecimalDigits;
            _UnitsPerPixel = other._UnitsPerPixel;
            other._Coefficients.CopyTo(_Coefficients, 0);
            _Perspective.SetPerspectiveTransform(_Coefficients);
        }

        /// <summary>
        /// Reads sizeBytes bytes; fields past the size keep their values, bytes past the known
        /// fields are skipped.
        /// </summary>
        public bool FromStream(BinaryReader reader, int sizeBytes)
        {
            int remain = sizeBytes;
            if (remain < HEADER_SIZE_BYTES)
            {
                reader.ReadBytes(remain);
                return false;
            }

            reader.ReadUInt16(); // size
            reader.ReadUInt16(); // version
            _PrecisionDecimalDigits = reader.ReadUInt16();
            reader.ReadUInt16(); // reserved
            remain -= HEADER_SIZE_BYTES;

            if (remain >= 4)
            {
                _UnitsPerPixel = reader.ReadSingle();
                remain -= 4;
            }

            if (remain >= COEFFICIENT_COUNT * 4)
            {
                for (int i = 0; i < COEFFICIENT_COUNT; i++)
                {
                    _Coefficients[i] = reader.ReadSingle();
                }
                remain -= COEFFICIENT_COUNT * 4;
                _Perspective.SetPerspectiveTransform(_Coefficients);
            }

            if (remain > 0)
            {
                reader.ReadBytes(remain);
            }

            return true;
        }

        /// <summary>
        /// Writes the settings into sizeBytes bytes, padding with zeros past the known fields.
        /// </summary>
        public bool ToStream(BinaryWriter writer, int sizeBytes)
        {
            if (sizeBytes < RequiredStreamSizeBytes)
            {
                return false;
            }

            writer.Write((ushort)sizeBytes);
            writer.Write(STREAM_VERSION);
            writer.Write(_PrecisionDecimalDigits);
            writer.Write((ushort)0);
            writer.Write(_UnitsPerPixel);
            foreach (float coefficient in _Coefficients)
            {
                writer.Write(coefficient);
            }
            writer.Write(new byte[sizeBytes - RequiredStreamSizeBytes]);

            return true;
        }

        /// <summary>
        /// A single value of the given physicality in physical units.
        /// </summary>
        public float ForwardTransform(PhysicalityType physicality, float value)
        {
            return Scale(physicality, value, Direction.FORWARD);
        }

        /// <summary>
        /// An image position in physical coordinates.
        /// </summary>
        public XYPoint ForwardTransformPosition(XYPoint position)
        {
            float x = 0f;
            float y = 0f;
            Transform(PhysicalityType.POSITION, (float)position.X, (float)position.Y, ref x, ref y, Direction.FORWARD);
            return new XYPoint(x, y);
        }

        /// <summary>
        /// Transforms a pair: positions through the perspective transform and the scale, other
        /// physicalities value by value.
        /// </summary>
        public void Transform(PhysicalityType physicality, float x, float y, ref float xOut, ref float yOut, Direction direction)
        {
            if (!IsPosition(physicality))
            {
                xOut = Scale(physicality, x, direction);
                yOut = Scale(physicality, y, direction);
                return;
            }

            PerspectiveTransform.FloatCartesianPoint point;
            if (direction == Direction.FORWARD)
            {
                point = _Perspective.apply(new PerspectiveTransform.FloatCartesianPoint(x, y));
                xOut = point.X * _UnitsPerPixel;
                yOut = point.Y * _UnitsPerPixel;
            }
            else
            {
                point = _Perspective.applyReverse(new PerspectiveTransform.FloatCartesianPoint(x / _UnitsPerPixel, y / _UnitsPerPixel));
                xOut = point.X;
                yOut = point.Y;
            }
        }

        private float Scale(PhysicalityType physicality, float value, Direction direction)
        {
            float factor;
            switch (physicality)
            {
                case PhysicalityType.LENGTH:
                case PhysicalityType.DISTANCE:
                case PhysicalityType.OFFSET:
                case PhysicalityType.PERIMETER:
                case PhysicalityType.POSITION:
                case PhysicalityType.ROI_POINT:
                case PhysicalityType.ROI_POSITION:
                case PhysicalityType.ROI_SHAPE_WIDTH:
                case PhysicalityType.ROI_SHAPE_HEIGHT:
                case PhysicalityType.ROI_RADIUS:
                case PhysicalityType.ROI_PATH_WIDTH:
                    factor = _UnitsPerPixel;
                    break;
                case PhysicalityType.AREA:
                    factor = _UnitsPerPixel * _UnitsPerPixel;
                    break;
                default:
                    return value;
            }

            return direction == Direction.FORWARD ? value * factor : value / factor;
        }

        private static bool IsPosition(PhysicalityType physicality)
        {
            return physicality == PhysicalityType.POSITION ||
                   physicality == PhysicalityType.ROI_POINT ||
                   physicality == PhysicalityType.ROI_POSITION;
        }
    }
}
