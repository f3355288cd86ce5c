// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.Vector and Matrix: a small working replacement of only the
// members eSign uses; not the library's code.
using System;

namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// A point or direction in PDF space. Points carry 1 in the third slot so a Matrix
    /// translation applies to them; directions carry 0.
    /// </summary>
    public class Vector
    {
        public const int I1 = 0;
        public const int I2 = 1;

        private readonly float[] _vals;

        internal Vector(float x, float y, float z)
        {
            _vals = new[] { x, y, z };
        }

        public float this[int index]
        {
            get { return _vals[index]; }
        }

        internal Vector Transform(Matrix m)
        {
            return new Vector(
                _vals[0] * m.A + _vals[1] * m.C + _vals[2] * m.E,
                _vals[0] * m.B + _vals[1] * m.D + _vals[2] * m.F,
                _vals[2]);
        }

        internal Vector Subtract(Vector other)
        {
            return new Vector(_vals[0] - other._vals[0], _vals[1] - other._vals[1], _vals[2] - other._vals[2]);
        }

        internal float Length
        {
            get { return (float)Math.Sqrt(_vals[0] * _vals[0] + _vals[1] * _vals[1] + _vals[2] * _vals[2]); }
        }
    }

    /// <summary>
    /// Affine PDF matrix [a b 0; c d 0; e f 1], applied to row vectors: p' = p x M.
    /// </summary>
    internal class Matrix
    {
        internal readonly float A, B, C, D, E, F;

        internal static readonly Matrix Identity = new Matrix(1, 0, 0, 1, 0, 0);

        internal Matrix(float a, float b, float c, float d, float e, float f)
        {
            A = a; B = b; C = c; D = d; E = e; F = f;
        }

        internal static Matrix Translation(float tx, float ty)
        {
            return new Matrix(1, 0, 0, 1, tx, ty);
        }

        /// <summary>Returns this x other, i.e. this applied first, then other.</summary>
        internal Matrix Multiply(Matrix o)
        {
            return new Matrix(
                A * o.A + B * o.C, A * o.B + B * o.D,
                C * o.A + D * o.C, C * o.B + D * o.D,
                E * o.A + F * o.C + o.E, E * o.B + F * o.D + o.F);
        }
    }
}
