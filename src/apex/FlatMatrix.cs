/*
 * A 4×4 float matrix stored as sixteen public fields, with static helpers that build rotation
 * matrices and compose them into a target by matrix multiplication. Multiply always allocates a
 * fresh result. The rotation helpers copy that result back into the caller's instance with
 * CopyFrom, so existing references to the matrix stay valid. RotateEuler resets the matrix to
 * identity and then applies X, Y and Z rotations in that order.
 */
using System;

namespace GarvoVan.apex
{
    /// <summary>
    /// Helper class.
    /// </summary>
    public class FlatMatrix
    {
        /// <summary>
        /// Names read _m followed by column then row, as Multiply shows. _m30, _m31 and _m32 form
        /// the fourth column, which Translate uses as the offset.
        /// </summary>
        public float _m00;
        public float _m10;
        public float _m20;
        public float _m30;
        public float _m01;
        public float _m11;
        public float _m21;
        public float _m31;
        public float _m02;
        public float _m12;
        public float _m22;
        public float _m32;
        public float _m03;
        public float _m13;
        public float _m23;
        public float _m33;

        /// <summary>
        /// Leaves every element at zero, not identity, so call SetIdentity before composing
        /// rotations onto a new instance.
        /// </summary>
        public FlatMatrix()
        {
        }

        public void CopyFrom(FlatMatrix m)
        {
            _m00 = m._m00;
            _m10 = m._m10;
            _m20 = m._m20;
            _m30 = m._m30;
            _m01 = m._m01;
            _m11 = m._m11;
            _m21 = m._m21;
            _m31 = m._m31;
            _m02 = m._m02;
            _m12 = m._m12;
            _m22 = m._m22;
            _m32 = m._m32;
            _m03 = m._m03;
            _m13 = m._m13;
            _m23 = m._m23;
            _m33 = m._m33;
        }

        /// <summary>
        /// Sets the diagonal to 1 and everything else to 0. RotateEuler relies on this to discard
        /// any earlier transform.
        /// </summary>
        public static void SetIdentity(FlatMatrix m)
        {
            m._m00 = m._m11 = m._m22 = m._m33 = 1.0f;
            m._m10 = m._m20 = m._m30 = m._m01 = m._m21 = m._m31 = m._m02 = m._m12 = m._m32 = m._m03 = m._m13 = m._m23 = 0;
        }

        public static FlatMatrix Multiply(FlatMatrix m1, FlatMatrix m2)
        {
            // Computes m1·m2: each result element is row R of m1 dotted with column C of m2. For
            // example, _m10 is row 0 of m1 times column 1 of m2. It reads only from the inputs, so
            // passing the same instance as both arguments gives the right product.
            return new FlatMatrix
            {
                _m00 = m1._m00 * m2._m00 + m1._m10 * m2._m01 + m1._m20 * m2._m02 + m1._m30 * m2._m03,
                _m10 = m1._m00 * m2._m10 + m1._m10 * m2._m11 + m1._m20 * m2._m12 + m1._m30 * m2._m13,
                _m20 = m1._m00 * m2._m20 + m1._m10 * m2._m21 + m1._m20 * m2._m22 + m1._m30 * m2._m23,
                _m30 = m1._m00 * m2._m30 + m1._m10 * m2._m31 + m1._m20 * m2._m32 + m1._m30 * m2._m33,
                _m01 = m1._m01 * m2._m00 + m1._m11 * m2._m01 + m1._m21 * m2._m02 + m1._m31 * m2._m03,
                _m11 = m1._m01 * m2._m10 + m1._m11 * m2._m11 + m1._m21 * m2._m12 + m1._m31 * m2._m13,
                _m21 = m1._m01 * m2._m20 + m1._m11 * m2._m21 + m1._m21 * m2._m22 + m1._m31 * m2._m23,
                _m31 = m1._m01 * m2._m30 + m1._m11 * m2._m31 + m1._m21 * m2._m32 + m1._m31 * m2._m33,
                _m02 = m1._m02 * m2._m00 + m1._m12 * m2._m01 + m1._m22 * m2._m02 + m1._m32 * m2._m03,
                _m12 = m1._m02 * m2._m10 + m1._m12 * m2._m11 + m1._m22 * m2._m12 + m1._m32 * m2._m13,
                _m22 = m1._m02 * m2._m20 + m1._m12 * m2._m21 + m1._m22 * m2._m22 + m1._m32 * m2._m23,
                _m32 = m1._m02 * m2._m30 + m1._m12 * m2._m31 + m1._m22 * m2._m32 + m1._m32 * m2._m33,
                _m03 = m1._m03 * m2._m00 + m1._m13 * m2._m01 + m1._m23 * m2._m02 + m1._m33 * m2._m03,
                _m13 = m1._m03 * m2._m10 + m1._m13 * m2._m11 + m1._m23 * m2._m12 + m1._m33 * m2._m13,
                _m23 = m1._m03 * m2._m20 + m1._m13 * m2._m21 + m1._m23 * m2._m22 + m1._m33 * m2._m23,
                _m33 = m1._m03 * m2._m30 + m1._m13 * m2._m31 + m1._m23 * m2._m32 + m1._m33 * m2._m33
            };
        }

        public static void RotateZ(FlatMatrix m, float f)
        {
            // Builds the Z rotation in rows 0 and 1. For f = π/2, row 0 becomes (0, -1) and row 1
            // becomes (1, 0). The product m·n applies it on the right of the existing transform.
            FlatMatrix n = new FlatMatrix();
            SetIdentity(n);
            n._m00 = (float)Math.Cos(f);
            n._m10 = (float)-Math.Sin(f);
            n._m01 = (float)Math.Sin(f);
            n._m11 = (float)Math.Cos(f);
            m.CopyFrom(Multiply(m, n));
        }

        public static void RotateX(FlatMatrix m, float f)
        {
            FlatMatrix n = new FlatMatrix();
            SetIdentity(n);
            n._m11 = (float)Math.Cos(f);
            n._m21 = (float)-Math.Sin(f);
            n._m12 = (float)Math.Sin(f);
            n._m22 = (float)Math.Cos(f);
            m.CopyFrom(Multiply(m, n));
        }

        public static void RotateY(FlatMatrix m, float f)
        {
            FlatMatrix n = new FlatMatrix();
            SetIdentity(n);
            n._m22 = (float)Math.Cos(f);
            // The Y rotation puts -sin below the diagonal (_m02) and +sin above it (_m20), the
            // opposite placement from RotateX and RotateZ.
            n._m02 = (float)-Math.Sin(f);
            n._m20 = (float)Math.Sin(f);
            n._m00 = (float)Math.Cos(f);
            m.CopyFrom(Multiply(m, n));
        }

        public static void Translate(FlatMatrix m, int x, int y, int z)
        {
            // Adds straight onto the offset column without a multiply, so the offset is not
            // rotated by the matrix's current rotation.
            m._m30 += x;
            m._m31 += y;
            m._m32 += z;
        }

        public static void RotateEuler(FlatMatrix m, float angleX, float angleY, float angleZ)
        {
            // The result is Rx·Ry·Rz, because each helper multiplies on the right. Any earlier
            // contents of m are lost.
            SetIdentity(m);
            RotateX(m, angleX);
            RotateY(m, angleY);
            RotateZ(m, angleZ);
        }
    }
}
