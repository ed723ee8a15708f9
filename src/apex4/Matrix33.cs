/*
 * Holds a 3×3 float matrix in public fields M[row][column], builds rotation or uniform-scale
 * values into it, combines matrices in place with Multiply and applies the result to a Vector3.
 * The setters and Multiply return this, so calls can be chained.
 */
using System;

namespace GarvoVan.apex4
{
    public class Matrix33
    {
        public Matrix33()
        {
            M01 = M02 = M10 = M12 = M20 = M21 = 0f;
            M00 = M11 = M22 = 1f;
        }

        /// <summary>
        /// Overwrites all nine entries, discarding any earlier content; with all three angles zero,
        /// cycz is 1 and the other products are 0, giving the identity.
        /// </summary>
        public Matrix33 SetRotationEuler(float angleX, float angleY, float angleZ)
        {
            float cosX = (float)Math.Cos(angleX);
            float cosY = (float)Math.Cos(angleY);
            float cosZ = (float)Math.Cos(angleZ);
            float sinX = (float)Math.Sin(angleX);
            float sinY = (float)Math.Sin(angleY);
            float sinZ = (float)Math.Sin(angleZ);
            float cycz = cosY * cosZ;
            float cysz = cosY * sinZ;
            float sycz = sinY * cosZ;
            float sysz = sinY * sinZ;
            M00 = sysz * sinX + cycz;
            M01 = sycz * sinX - cysz;
            M02 = cosX * sinY;
            M10 = cosX * sinZ;
            M11 = cosX * cosZ;
            M12 = -sinX;
            M20 = cysz * sinX - sycz;
            M21 = cycz * sinX + sysz;
            M22 = cosX * cosY;
            return this;
        }

        /// <summary>
        /// Overwrites every entry too, so to scale a rotation, combine the two through Multiply.
        /// </summary>
        public Matrix33 SetUniformScale(float scale)
        {
            M01 = M02 = M10 = M12 = M20 = M21 = 0f;
            M00 = M11 = M22 = scale;
            return this;
        }

        /// <summary>
        /// Replaces this with this × other. Columns 0 and 1 of each row are saved first because
        /// they are overwritten before later entries of that row read them. Column 2 needs no copy,
        /// since it is read on the same line that writes it.
        /// </summary>
        public Matrix33 Multiply(Matrix33 other)
        {
            float m00 = M00;
            float m01 = M01;
            float m10 = M10;
            float m11 = M11;
            float m20 = M20;
            float m21 = M21;
            M00 = m00 * other.M00 + m01 * other.M10 + M02 * other.M20;
            M01 = m00 * other.M01 + m01 * other.M11 + M02 * other.M21;
            M02 = m00 * other.M02 + m01 * other.M12 + M02 * other.M22;
            M10 = m10 * other.M00 + m11 * other.M10 + M12 * other.M20;
            M11 = m10 * other.M01 + m11 * other.M11 + M12 * other.M21;
            M12 = m10 * other.M02 + m11 * other.M12 + M12 * other.M22;
            M20 = m20 * other.M00 + m21 * other.M10 + M22 * other.M20;
            M21 = m20 * other.M01 + m21 * other.M11 + M22 * other.M21;
            M22 = m20 * other.M02 + m21 * other.M12 + M22 * other.M22;
            return this;
        }

        /// <summary>
        /// Each component of the result is one matrix row dotted with v.
        /// </summary>
        public Vector3 Transform(Vector3 v)
        {
            Vector3 result = new Vector3();
            result.Set(v._x * M00 + v._y * M01 + v._z * M02, v._x * M10 + v._y * M11 + v._z * M12, v._x * M20 + v._y * M21 + v._z * M22);
            return result;
        }

        public float M00;

        public float M01;

        public float M02;

        public float M10;

        public float M11;

        public float M12;

        public float M20;

        public float M21;

        public float M22;
    }
}
