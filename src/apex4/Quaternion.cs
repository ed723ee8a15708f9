/*
 * Stores a rotation quaternion as the vector part _x, _y, _z and the scalar _w. Multiply, Invert
 * and Normalize change it in place and return this. GetInverse instead returns a shared static,
 * which the next GetInverse call on any quaternion overwrites.
 */
using System;

namespace GarvoVan.apex4
{
	public class Quaternion
	{
		public Quaternion()
		{
			_x = _y = _z = 0f;
			_w = 1f;
		}

		private Quaternion(int i)
		{
			_x = _y = _z = 0f;
			_w = 1f;
		}

		/// <summary>
		/// Meant for unit quaternions: _w of 1 gives 0 and _w of 0 gives π.
		/// </summary>
		public float GetAngle()
		{
			return (float)Math.Acos(_w) * 2f;
		}

		public float Length()
		{
			return (float)Math.Sqrt(_x * _x + _y * _y + _z * _z + _w * _w);
		}

		public float LengthSquared()
		{
			return _x * _x + _y * _y + _z * _z + _w * _w;
		}

		public Quaternion GetInverseInto(Quaternion result)
		{
			result.SetFromQuat(this);
			result.Invert();
			return result;
		}

		public Quaternion GetInverse()
		{
			_tmpQuat.SetFromQuat(this);
			_tmpQuat.Invert();
			return _tmpQuat;
		}

		public void Set(float x, float y, float z, float w)
		{
			_x = x;
			_y = y;
			_z = z;
			_w = w;
		}

		public void SetFromVector(Vector3 v)
		{
			_x = v._x;
			_y = v._y;
			_z = v._z;
			_w = 0f;
		}

		public void SetFromQuat(Quaternion q)
		{
			_x = q._x;
			_y = q._y;
			_z = q._z;
			_w = q._w;
		}

		/// <summary>
		/// Angles in [0, 2π) are simply halved; others are wrapped first. For example, −π/2 is
		/// −0.25 of a turn, becomes 0.75 after subtracting the floor, then 0.75π, which is half of
		/// the equivalent 1.5π.
		/// </summary>
		public void FromAngleAxis(Vector3 axis, float angle)
		{
			if (angle < 0f || angle >= Math.PI * 2.0)
			{
				angle /= 6.283185f;
				angle -= (float)Math.Floor(angle);
				angle *= 3.141593f;
			}
			else
			{
				angle *= 0.5f;
			}
			float sin = (float)Math.Sin(angle);
			_x = axis._x * sin;
			_y = axis._y * sin;
			_z = axis._z * sin;
			_w = (float)Math.Cos(angle);
		}

		/// <summary>
		/// With h = normalize(from + to), going from (1,0,0) to (0,1,0) gives h ≈ (0.707, 0.707, 0)
		/// and q ≈ (0, 0, 0.707, 0.707), a quarter turn about z.
		/// </summary>
		public void SetFromVectors(Vector3 from, Vector3 to)
		{
			_tmpVec.SetFromVector(from);
			_tmpVec.Add(to);
			_tmpVec.Normalize();
			_x = from._y * _tmpVec._z - from._z * _tmpVec._y;
			_y = from._z * _tmpVec._x - from._x * _tmpVec._z;
			_z = from._x * _tmpVec._y - from._y * _tmpVec._x;
			_w = from._x * _tmpVec._x + from._y * _tmpVec._y + from._z * _tmpVec._z;
		}

		/// <summary>
		/// Sets this to the Hamilton product q × this, computing all four parts before storing
		/// because each one reads every old component.
		/// </summary>
		public Quaternion Multiply(Quaternion q)
		{
			float x = q._x * _w + q._y * _z - q._z * _y + q._w * _x;
			float y = -q._x * _z + q._y * _w + q._z * _x + q._w * _y;
			float z = q._x * _y - q._y * _x + q._z * _w + q._w * _z;
			float w = -q._x * _x - q._y * _y - q._z * _z + q._w * _w;
			_w = w;
			_x = x;
			_y = y;
			_z = z;
			return this;
		}

		/// <summary>
		/// A zero quaternion gives infinities or NaN here rather than an exception.
		/// </summary>
		public Quaternion Invert()
		{
			float inverseLengthSquared = 1f / LengthSquared();
			_x = -_x * inverseLengthSquared;
			_y = -_y * inverseLengthSquared;
			_z = -_z * inverseLengthSquared;
			_w *= inverseLengthSquared;
			return this;
		}

		public Quaternion Normalize()
		{
			float inverseLength = 1f / Length();
			_x *= inverseLength;
			_y *= inverseLength;
			_z *= inverseLength;
			_w *= inverseLength;
			return this;
		}

		public void DebugPrint()
		{
			Console.WriteLine("Quaternion: (" + _x + ", " + _y + ", " + _z + ", " + _w + ")");
		}

		public float _x;

		public float _y;

		public float _z;

		public float _w;

		private static Quaternion _tmpQuat = new Quaternion(1);

		private static Vector3 _tmpVec = new Vector3(1);
	}
}
