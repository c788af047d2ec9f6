/*
 * Maps short integer coordinates through a fixed scale, rotation and translation. The constructor
 * stores both origins and precomputes the cosine and sine of the angle. ApplyTransform scales and
 * rotates each point about the rotation origin and then shifts it by the translation origin.
 */
using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    public class XYTransform
    {
        private readonly XYPoint _TranslationOrigin;
        private readonly XYPoint _RotationOrigin;
        private readonly double _RotationAngleDegrees;
        private readonly double _ScaleFactor;
        private readonly double _TransformCosine;
        private readonly double _TransformSine;

        public XYTransform(XYPoint translationOrigin, XYPoint rotationOrigin, double rotationAngleDegrees, double scaleFactor)
        {
            _TranslationOrigin = new XYPoint(translationOrigin);
            _RotationOrigin = new XYPoint(rotationOrigin);
            _RotationAngleDegrees = rotationAngleDegrees;
            _ScaleFactor = scaleFactor;
            // Degrees are converted to radians once here, so each ApplyTransform call needs no
            // trigonometry.
            _TransformCosine = System.Math.Cos(_RotationAngleDegrees * System.Math.PI / 180);
            _TransformSine = System.Math.Sin(_RotationAngleDegrees * System.Math.PI / 180);
        }

        /// <summary>
        /// Example: with rotation origin (0,0), translation (10,0), 90 degrees and scale 2, point
        /// (1,0) becomes (10,2).
        /// </summary>
        public void ApplyTransform(short x, short y, out short newX, out short newY)
        {
            double tx = (x - _RotationOrigin.X) * _ScaleFactor;
            double ty = (y - _RotationOrigin.Y) * _ScaleFactor;

            // Convert.ToInt16 rounds halves to even and throws OverflowException for results
            // outside -32768 to 32767.
            newX = System.Convert.ToInt16(tx * _TransformCosine - ty * _TransformSine + _RotationOrigin.X + _TranslationOrigin.X);
            newY = System.Convert.ToInt16(ty * _TransformCosine + tx * _TransformSine + _RotationOrigin.Y + _TranslationOrigin.Y);


        }
    }
}
