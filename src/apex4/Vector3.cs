/*
 * A mutable 3-component float vector. Most operations change the vector in place and return it, so
 * calls can be chained, as in v.Subtract(a).Normalize(). Callers that need the old value must copy
 * it first with SetFromVector. Rotation goes through one static scratch quaternion shared by every
 * instance.
 */
namespace GarvoVan.apex4
{
    using System;
    
    
    public class Vector3
    {
        
        public float _x;
        
        /// <summary>
        /// Scratch value reused by each RotateByQuaternion call instead of allocating a new
        /// quaternion.
        /// </summary>
        private static Quaternion _tmpQuat = new Quaternion();
        
        public float _y;
        
        public float _z;
        
        public Vector3()
        {
            this._x = this._y = this._z = 0.0F;
        }
        
        public Vector3(float x, float y, float z)
        {
            this._x = x;
            this._y = y;
            this._z = z;
        }
        
        public Vector3(int i)
        {
            this._x = this._y = this._z = 0.0F;
        }
        
        /// <summary>
        /// An index other than 0, 1 or 2 prints a message and returns 0 instead of throwing.
        /// </summary>
        public virtual float GetIndexedValue(int i)
        {
            switch (i)
            {
                case 0:
                    return this._x;
                case 1:
                    return this._y;
                case 2:
                    return this._z;
                default:
                    System.Console.WriteLine("Vector3::getIndexedValue: illegal index!");
                    return 0.0F;
            }
        }
        
        public virtual float Length()
        {
            // The sum is computed in float, square-rooted in double, then narrowed back to float.
            return ((float)(Math.Sqrt((this._x * this._x + this._y * this._y + this._z * this._z))));
        }
        
        /// <summary>
        /// Writes the negation into other and returns it, leaving this vector unchanged.
        /// </summary>
        public virtual Vector3 GetNegative(Vector3 other)
        {
            other.Set(-this._x, -this._y, -this._z);
            return other;
        }
        
        public virtual float DotProduct(Vector3 other)
        {
            return (this._x * other._x + this._y * other._y + this._z * other._z);
        }
        
        public virtual void Set(float x, float y, float z)
        {
            this._x = x;
            this._y = y;
            this._z = z;
        }
        
        public virtual void SetFromVector(Vector3 other)
        {
            this._x = other._x;
            this._y = other._y;
            this._z = other._z;
        }
        
        public virtual void SetFromQuaternion(Quaternion quaternion)
        {
            this._x = quaternion._x;
            this._y = quaternion._y;
            this._z = quaternion._z;
        }
        
        /// <summary>
        /// Compares components exactly, so values that differ only by rounding are unequal. This
        /// overload takes a Vector3 and does not override object.Equals.
        /// </summary>
        public virtual bool Equals(Vector3 other)
        {
            return this._x == other._x && this._y == other._y && this._z == other._z;
        }
        
        public virtual Vector3 Add(Vector3 other)
        {
            this._x += other._x;
            this._y += other._y;
            this._z += other._z;
            return this;
        }
        
        public virtual Vector3 Subtract(Vector3 other)
        {
            this._x -= other._x;
            this._y -= other._y;
            this._z -= other._z;
            return this;
        }
        
        public virtual Vector3 Scale(float factor)
        {
            this._x *= factor;
            this._y *= factor;
            this._z *= factor;
            return this;
        }
        
        public virtual Vector3 MultiplyByMatrix3x3(Matrix33 matrix)
        {
            // Row vector times matrix: each result component is the dot product of (x, y, z) with
            // one matrix column. x and y are held in locals so the z line still reads the old
            // values.
            float x = this._x * matrix.M00 + this._y * matrix.M10 + this._z * matrix.M20;
            float y = this._x * matrix.M01 + this._y * matrix.M11 + this._z * matrix.M21;
            this._z = this._x * matrix.M02 + this._y * matrix.M12 + this._z * matrix.M22;
            this._y = y;
            this._x = x;
            return this;
        }
        
        public virtual Vector3 TransformByMatrix4x4(Matrix44f matrix)
        {
            // Treats the vector as (x, y, z, 1), so row 3 of the matrix adds the translation.
            // Column 3 is never read, so no division by w happens.
            float x = this._x * matrix.Elements[0, 0] + this._y * matrix.Elements[1, 0] + this._z * matrix.Elements[2, 0] + matrix.Elements[3, 0];
            float y = this._x * matrix.Elements[0, 1] + this._y * matrix.Elements[1, 1] + this._z * matrix.Elements[2, 1] + matrix.Elements[3, 1];
            float z = this._x * matrix.Elements[0, 2] + this._y * matrix.Elements[1, 2] + this._z * matrix.Elements[2, 2] + matrix.Elements[3, 2];
            this._x = x;
            this._y = y;
            this._z = z;
            return this;
        }
        
        public virtual Vector3 RotateByQuaternion(Quaternion q)
        {
            // Forms the product of the vector, as a quaternion, with q, then the inverse of q
            // times that product, and copies the x, y and z of the result back.
            Vector3._tmpQuat.SetFromVector(this);
            Vector3._tmpQuat.Multiply(q);
            this.SetFromQuaternion(q.GetInverse().Multiply(Vector3._tmpQuat));
            return this;
        }
        
        public virtual Vector3 Normalize()
        {
            float length = this.Length();
            // A zero-length vector stays zero instead of becoming NaN. Example: (3, 0, 4) has
            // length 5 and becomes (0.6, 0, 0.8).
            if ((length == 0.0F))
            {
                this._x = this._y = this._z = 0.0F;
            }
            else
            {
                this._x /= length;
                this._y /= length;
                this._z /= length;
            }
            return this;
        }
        
        public virtual Vector3 Divide(float divisor)
        {
            // A zero divisor gives the zero vector rather than infinities.
            if ((divisor == 0.0F))
            {
                this._x = this._y = this._z = 0.0F;
            }
            else
            {
                this._x /= divisor;
                this._y /= divisor;
                this._z /= divisor;
            }
            return this;
        }
        
        public virtual Vector3 CrossProduct(Vector3 other)
        {
            // Replaces this with this × other; locals keep the old x and y for the z line.
            // Example: (1, 0, 0) × (0, 1, 0) gives (0, 0, 1).
            float x = this._y * other._z - this._z * other._y;
            float y = this._z * other._x - this._x * other._z;
            this._z = this._x * other._y - this._y * other._x;
            this._x = x;
            this._y = y;
            return this;
        }
        
        public virtual Vector3 Negate()
        {
            this._x = -this._x;
            this._y = -this._y;
            this._z = -this._z;
            return this;
        }
        
        public virtual void DebugPrint()
        {
            System.Console.WriteLine((("Vector: (" + this._x.ToString() + ", ") 
                            + (this._y.ToString() + ", ")
                            + (this._z.ToString() + ")")));
        }
    }
}
