/*
 * A 3×3 projective transform between two planes, stored as nine floats in row-major order. It is
 * applied to a row vector [x y 1], and the result is divided by its third component. myA maps
 * forward, and myB holds the adjugate of myA and maps back. Both start as identity;
 * SetPerspectiveTransform is the only way to change myA, and it recomputes myB each time so the
 * two stay in step.
 */
namespace BelveTor.Model.Common
{
    public class PerspectiveTransform
    {
        private static readonly int PERSPECTIVE_TRANSFORM_COEFFICIENT_COUNT = 9;

        /// <summary>
        /// Forward coefficients in row-major order; row 0 is myA[0..2], so x' = x*myA[0] + y*myA[3]
        /// + myA[6] before the division.
        /// </summary>
        private float[] myA = new float[PERSPECTIVE_TRANSFORM_COEFFICIENT_COUNT];
        /// <summary>
        /// Reverse coefficients; they hold the adjugate of myA after construction and after each
        /// successful set.
        /// </summary>
        private float[] myB = new float[PERSPECTIVE_TRANSFORM_COEFFICIENT_COUNT];

        public PerspectiveTransform()
        {
            myA[0] = 1.0f;
            myA[1] = 0.0f;
            myA[2] = 0.0f;
            myA[3] = 0.0f;
            myA[4] = 1.0f;
            myA[5] = 0.0f;
            myA[6] = 0.0f;
            myA[7] = 0.0f;
            myA[8] = 1.0f;

            myB[0] = 1.0f;
            myB[1] = 0.0f;
            myB[2] = 0.0f;
            myB[3] = 0.0f;
            myB[4] = 1.0f;
            myB[5] = 0.0f;
            myB[6] = 0.0f;
            myB[7] = 0.0f;
            myB[8] = 1.0f;
        }

        /// <summary>
        /// Any length other than nine returns false and leaves both arrays untouched. A null array
        /// throws NullReferenceException at args.Length. Otherwise the nine values are copied in
        /// order and myB is rebuilt.
        /// </summary>
        public bool SetPerspectiveTransform(float[] args)
        {
            if (args.Length != PERSPECTIVE_TRANSFORM_COEFFICIENT_COUNT)
            {
                return false;
            }

            for (int i = 0; i < PERSPECTIVE_TRANSFORM_COEFFICIENT_COUNT; i++)
            {
                myA[i] = args[i];
            }

            computeB();

            return true;
        }

        /// <summary>
        /// If myA is singular (zero determinant), the adjugate is not a scaled inverse, and
        /// applyReverse no longer undoes apply.
        /// </summary>
        private void computeB()
        {
            /*
             * B = A^-1 = ADJ(A)/det(A),
             * where ADJ(A) is the adjoint matrix of A, and
             * det(A) is the determinant of A.
             * det(A) is only a common scale factor, which cancels out
             * because applyReverse() uses the ratio of entries in B.
             * So the formula is effectively just B = ADJ(A).
             */
            myB[0] = myA[4] * myA[8] - myA[5] * myA[7];
            myB[1] = myA[2] * myA[7] - myA[1] * myA[8];
            myB[2] = myA[1] * myA[5] - myA[2] * myA[4];
            myB[3] = myA[5] * myA[6] - myA[3] * myA[8];
            myB[4] = myA[0] * myA[8] - myA[2] * myA[6];
            myB[5] = myA[2] * myA[3] - myA[0] * myA[5];
            myB[6] = myA[3] * myA[7] - myA[4] * myA[6];
            myB[7] = myA[1] * myA[6] - myA[0] * myA[7];
            myB[8] = myA[0] * myA[4] - myA[1] * myA[3];
        }

        /// <summary>
        /// True only when all nine forward coefficients are exactly zero. Neither the constructor
        /// nor a successful set with non-zero values produces this state.
        /// </summary>
        public bool isNil
        {
            get
            {
                return (myA[0] == 0.0f &&
                        myA[1] == 0.0f &&
                        myA[2] == 0.0f &&
                        myA[3] == 0.0f &&
                        myA[4] == 0.0f &&
                        myA[5] == 0.0f &&
                        myA[6] == 0.0f &&
                        myA[7] == 0.0f &&
                        myA[8] == 0.0f);
            }
        }

        /// <summary>
        /// Compares exactly against identity, so 2 times the identity maps every point the same way
        /// yet reports false.
        /// </summary>
        public bool isUnity
        {
            get
            {
                return (myA[0] == 1.0f &&
                        myA[1] == 0.0f &&
                        myA[2] == 0.0f &&
                        myA[3] == 0.0f &&
                        myA[4] == 1.0f &&
                        myA[5] == 0.0f &&
                        myA[6] == 0.0f &&
                        myA[7] == 0.0f &&
                        myA[8] == 1.0f);
            }
        }

        /// <summary>
        /// An immutable coordinate pair; X and Y are set only by the constructor.
        /// </summary>
        public class FloatCartesianPoint
        {
            public FloatCartesianPoint(float X, float Y)
            {
                this.X = X;
                this.Y = Y;
            }

            public float X { get; private set; }
            public float Y { get; private set; }
        }

        /// <summary>
        /// Example: with identity except myA[2] = 0.001, the point (1000, 0) gives W = 1000*0.001 +
        /// 1 = 2 and maps to (500, 0). Because this is float division, a W of zero yields infinity
        /// or NaN rather than an exception.
        /// </summary>
        public FloatCartesianPoint apply(FloatCartesianPoint arg)
        {
            float theXin = arg.X;
            float theYin = arg.Y;

            float tmpXout = theXin * myA[0] + theYin * myA[3] + myA[6];
            float tmpYout = theXin * myA[1] + theYin * myA[4] + myA[7];
            float tmpWout = theXin * myA[2] + theYin * myA[5] + myA[8];

            return new FloatCartesianPoint(tmpXout / tmpWout, tmpYout / tmpWout);
        }

        /// <summary>
        /// Same computation as the overload above, but it casts the XYPoint coordinates to float
        /// first and returns a new XYPoint.
        /// </summary>
        public XYPoint apply(XYPoint arg)
        {
            float theXin = (float)arg.X;
            float theYin = (float)arg.Y;

            float tmpXout = theXin * myA[0] + theYin * myA[3] + myA[6];
            float tmpYout = theXin * myA[1] + theYin * myA[4] + myA[7];
            float tmpWout = theXin * myA[2] + theYin * myA[5] + myA[8];

            return new XYPoint(tmpXout / tmpWout, tmpYout / tmpWout);
        }

        /// <summary>
        /// For a non-singular myA this undoes apply up to float rounding. In the example above,
        /// myB[2] becomes -0.001, so (500, 0) gives W = 0.5 and maps back to (1000, 0).
        /// </summary>
        public FloatCartesianPoint applyReverse(FloatCartesianPoint arg)
        {
            float theXin = arg.X;
            float theYin = arg.Y;

            float tmpXout = theXin * myB[0] + theYin * myB[3] + myB[6];
            float tmpYout = theXin * myB[1] + theYin * myB[4] + myB[7];
            float tmpWout = theXin * myB[2] + theYin * myB[5] + myB[8];

            return new FloatCartesianPoint(tmpXout / tmpWout, tmpYout / tmpWout);
        }
    }
}
