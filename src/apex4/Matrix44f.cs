/*
 * Stores a 4×4 float matrix as Elements[row, column] for row vectors, with translation kept in row
 * 3. The Translate, Scale, Rotate and quaternion methods each build a one-off matrix in the shared
 * static _tmpMtx and post-multiply it through Multiply. Multiply writes into a second shared
 * static, _tmpMat2, and then copies the result back. Because each new step is multiplied on the
 * right, it applies after the transforms already in the matrix.
 */
using System;

namespace GarvoVan.apex4
{
	public class Matrix44f
	{
		public Matrix44f()
		{
			Elements = new float[4, 4];
			SetIdentity();
		}

		/// <summary>
		/// Overwrites the whole matrix with a pure translation, unlike Translate, which adds a
		/// translation to what is already there.
		/// </summary>
		public void InitTranslation(Vector3 translation)
		{
			Elements[0, 0] = 1f;
			Elements[0, 1] = 0f;
			Elements[0, 2] = 0f;
			Elements[0, 3] = 0f;
			Elements[1, 0] = 0f;
			Elements[1, 1] = 1f;
			Elements[1, 2] = 0f;
			Elements[1, 3] = 0f;
			Elements[2, 0] = 0f;
			Elements[2, 1] = 0f;
			Elements[2, 2] = 1f;
			Elements[2, 3] = 0f;
			Elements[3, 0] = translation._x;
			Elements[3, 1] = translation._y;
			Elements[3, 2] = translation._z;
			Elements[3, 3] = 1f;
		}

		public void SetFromMatrix(Matrix44f other)
		{
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					Elements[i, j] = other.Elements[i, j];
				}
			}
		}

		/// <summary>
		/// Writes the rotation of q into rows and columns 0 to 2 and resets the rest to identity;
		/// the formula gives a pure rotation only for a unit quaternion. With q = (0, 0, 0, 1)
		/// every product is 0, so the result is the identity.
		/// </summary>
		public void SetFromQuaternion(Quaternion q)
		{
			float xx = 2f * q._x * q._x;
			float yy = 2f * q._y * q._y;
			float zz = 2f * q._z * q._z;
			float xy = 2f * q._x * q._y;
			float xz = 2f * q._x * q._z;
			float xw = 2f * q._x * q._w;
			float yz = 2f * q._y * q._z;
			float yw = 2f * q._y * q._w;
			float zw = 2f * q._z * q._w;
			Elements[0, 0] = 1f - yy - zz;
			Elements[0, 1] = xy + zw;
			Elements[0, 2] = xz - yw;
			Elements[0, 3] = 0f;
			Elements[1, 0] = xy - zw;
			Elements[1, 1] = 1f - xx - zz;
			Elements[1, 2] = yz + xw;
			Elements[1, 3] = 0f;
			Elements[2, 0] = xz + yw;
			Elements[2, 1] = yz - xw;
			Elements[2, 2] = 1f - xx - yy;
			Elements[2, 3] = 0f;
			Elements[3, 0] = 0f;
			Elements[3, 1] = 0f;
			Elements[3, 2] = 0f;
			Elements[3, 3] = 1f;
		}

		public Matrix44f Transpose()
		{
			// Copy first, since swapping in place would read entries that have already been
			// overwritten.
			_tmpMtx.SetFromMatrix(this);
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					Elements[i, j] = _tmpMtx.Elements[j, i];
				}
			}
			return this;
		}

		public Matrix44f Translate(float x, float y, float z)
		{
			_tmpMtx.SetIdentity();
			_tmpMtx.Elements[3, 0] = x;
			_tmpMtx.Elements[3, 1] = y;
			_tmpMtx.Elements[3, 2] = z;
			Multiply(_tmpMtx);
			return this;
		}

		public Matrix44f Translate(Vector3 translation)
		{
			_tmpMtx.SetIdentity();
			_tmpMtx.Elements[3, 0] = translation._x;
			_tmpMtx.Elements[3, 1] = translation._y;
			_tmpMtx.Elements[3, 2] = translation._z;
			Multiply(_tmpMtx);
			return this;
		}

		public Matrix44f Scale(float x, float y, float z)
		{
			_tmpMtx.SetIdentity();
			_tmpMtx.Elements[0, 0] = x;
			_tmpMtx.Elements[1, 1] = y;
			_tmpMtx.Elements[2, 2] = z;
			Multiply(_tmpMtx);
			return this;
		}

		/// <summary>
		/// In the row-vector form, angle π/2 maps (0, 1, 0) to row 1 of the rotation, (0, 0, 1), so
		/// y turns towards z.
		/// </summary>
		public Matrix44f RotateX(float angle)
		{
			_tmpMtx.SetIdentity();
			_tmpMtx.Elements[1, 1] = (float)Math.Cos(angle);
			_tmpMtx.Elements[1, 2] = (float)Math.Sin(angle);
			_tmpMtx.Elements[2, 1] = -(float)Math.Sin(angle);
			_tmpMtx.Elements[2, 2] = (float)Math.Cos(angle);
			Multiply(_tmpMtx);
			return this;
		}

		public Matrix44f RotateY(float angle)
		{
			_tmpMtx.SetIdentity();
			_tmpMtx.Elements[0, 0] = (float)Math.Cos(angle);
			_tmpMtx.Elements[0, 2] = -(float)Math.Sin(angle);
			_tmpMtx.Elements[2, 0] = (float)Math.Sin(angle);
			_tmpMtx.Elements[2, 2] = (float)Math.Cos(angle);
			Multiply(_tmpMtx);
			return this;
		}

		public Matrix44f RotateZ(float angle)
		{
			_tmpMtx.SetIdentity();
			_tmpMtx.Elements[0, 0] = (float)Math.Cos(angle);
			_tmpMtx.Elements[0, 1] = (float)Math.Sin(angle);
			_tmpMtx.Elements[1, 0] = -(float)Math.Sin(angle);
			_tmpMtx.Elements[1, 1] = (float)Math.Cos(angle);
			Multiply(_tmpMtx);
			return this;
		}

		/// <summary>
		/// Builds the same rotation as SetFromQuaternion in _tmpMtx and post-multiplies it, so the
		/// existing transform is kept rather than replaced.
		/// </summary>
		public Matrix44f MultiplyByQuaternion(Quaternion q)
		{
			float xx = 2f * q._x * q._x;
			float yy = 2f * q._y * q._y;
			float zz = 2f * q._z * q._z;
			float xy = 2f * q._x * q._y;
			float xz = 2f * q._x * q._z;
			float xw = 2f * q._x * q._w;
			float yz = 2f * q._y * q._z;
			float yw = 2f * q._y * q._w;
			float zw = 2f * q._z * q._w;
			_tmpMtx.SetIdentity();
			_tmpMtx.Elements[0, 0] = 1f - yy - zz;
			_tmpMtx.Elements[0, 1] = xy + zw;
			_tmpMtx.Elements[0, 2] = xz - yw;
			_tmpMtx.Elements[1, 0] = xy - zw;
			_tmpMtx.Elements[1, 1] = 1f - xx - zz;
			_tmpMtx.Elements[1, 2] = yz + xw;
			_tmpMtx.Elements[2, 0] = xz + yw;
			_tmpMtx.Elements[2, 1] = yz - xw;
			_tmpMtx.Elements[2, 2] = 1f - xx - yy;
			Multiply(_tmpMtx);
			return this;
		}

		public Matrix44f Multiply2(Matrix44f other)
		{
			Multiply(other);
			return this;
		}

		public void SetIdentity()
		{
			Elements[0, 0] = 1f;
			Elements[0, 1] = 0f;
			Elements[0, 2] = 0f;
			Elements[0, 3] = 0f;
			Elements[1, 0] = 0f;
			Elements[1, 1] = 1f;
			Elements[1, 2] = 0f;
			Elements[1, 3] = 0f;
			Elements[2, 0] = 0f;
			Elements[2, 1] = 0f;
			Elements[2, 2] = 1f;
			Elements[2, 3] = 0f;
			Elements[3, 0] = 0f;
			Elements[3, 1] = 0f;
			Elements[3, 2] = 0f;
			Elements[3, 3] = 1f;
		}

		/// <summary>
		/// Replaces this with this × other. Results go to _tmpMat2 first because each row of this
		/// is still read for later columns; this also keeps Multiply(this) correct.
		/// </summary>
		public Matrix44f Multiply(Matrix44f other)
		{
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					_tmpMat2.Elements[i, j] = Elements[i, 0] * other.Elements[0, j] + Elements[i, 1] * other.Elements[1, j] + Elements[i, 2] * other.Elements[2, j] + Elements[i, 3] * other.Elements[3, j];
				}
			}
			SetFromMatrix(_tmpMat2);
			return this;
		}

		/// <summary>
		/// Compares exactly, entry by entry, so values that differ only by rounding, or that hold
		/// NaN, count as different.
		/// </summary>
		public bool IsEqualTo(Matrix44f other)
		{
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					if (Elements[i, j] != other.Elements[i, j])
					{
						return false;
					}
				}
			}
			return true;
		}

		public void DebugPrint()
		{
			Console.WriteLine("TMatrix4:");
			Console.WriteLine(Elements[0, 0] + " " + Elements[0, 1] + " " + Elements[0, 2] + " " + Elements[0, 3]);
			Console.WriteLine(Elements[1, 0] + " " + Elements[1, 1] + " " + Elements[1, 2] + " " + Elements[1, 3]);
			Console.WriteLine(Elements[2, 0] + " " + Elements[2, 1] + " " + Elements[2, 2] + " " + Elements[2, 3]);
			Console.WriteLine(Elements[3, 0] + " " + Elements[3, 1] + " " + Elements[3, 2] + " " + Elements[3, 3]);
		}

		public float[,] Elements;

		/// <summary>
		/// Shared by every instance and used by the builder methods and Transpose, so its contents
		/// are meaningful only within a single call.
		/// </summary>
		private static Matrix44f _tmpMtx = new Matrix44f();

		/// <summary>
		/// Holds Multiply's output, separate from _tmpMtx so that a builder's matrix is not
		/// overwritten while it is being multiplied in.
		/// </summary>
		private static Matrix44f _tmpMat2 = new Matrix44f();
	}
}
