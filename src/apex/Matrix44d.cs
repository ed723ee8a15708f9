using System;

namespace GarvoVan.apex
{
    /// <summary>
    /// Double-precision 4×4 matrix with the conventions of Matrix44f: row vectors, translation in
    /// row 3, and the transform helpers apply their step after the current one. RotateY turns the
    /// other way from Matrix44f's, so that LookAtCamera's angles point the view axis (column 2)
    /// from the target back at the eye, the way FloorRenderer and WaterRenderer cast their rays.
    /// </summary>
    public class Matrix44d
    {
        public double[,] _m;

        public Matrix44d()
        {
            _m = new double[4, 4];
            SetIdentity();
        }

        public void SetIdentity()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    _m[i, j] = (i == j) ? 1.0 : 0.0;
                }
            }
        }

        /// <summary>
        /// Moves the point (x, y, z) to the origin, after the current transform.
        /// </summary>
        public void TranslateInverse(double x, double y, double z)
        {
            var step = new Matrix44d();
            step._m[3, 0] = -x;
            step._m[3, 1] = -y;
            step._m[3, 2] = -z;
            Multiply(this, step);
        }

        public void RotateX(double angle)
        {
            var step = new Matrix44d();
            step._m[1, 1] = Math.Cos(angle);
            step._m[1, 2] = Math.Sin(angle);
            step._m[2, 1] = -Math.Sin(angle);
            step._m[2, 2] = Math.Cos(angle);
            Multiply(this, step);
        }

        public void RotateY(double angle)
        {
            var step = new Matrix44d();
            step._m[0, 0] = Math.Cos(angle);
            step._m[0, 2] = Math.Sin(angle);
            step._m[2, 0] = -Math.Sin(angle);
            step._m[2, 2] = Math.Cos(angle);
            Multiply(this, step);
        }

        public void RotateZ(double angle)
        {
            var step = new Matrix44d();
            step._m[0, 0] = Math.Cos(angle);
            step._m[0, 1] = Math.Sin(angle);
            step._m[1, 0] = -Math.Sin(angle);
            step._m[1, 1] = Math.Cos(angle);
            Multiply(this, step);
        }

        /// <summary>
        /// this = a * b, so a is applied first; the product is built apart, so a or b may be this.
        /// </summary>
        public void Multiply(Matrix44d a, Matrix44d b)
        {
            var product = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    product[i, j] = a._m[i, 0] * b._m[0, j] + a._m[i, 1] * b._m[1, j] + a._m[i, 2] * b._m[2, j] + a._m[i, 3] * b._m[3, j];
                }
            }
            _m = product;
        }
    }
}
