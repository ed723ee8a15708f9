/*
 * A ray from an eye point toward a target point: CalculateVector copies the eye as origin and
 * stores the unit direction toward the target.
 */
using System;

namespace GarvoVan.apex {

    public class Ray {
	public Tuple3d _eye, _target, _origin, _direction;

      public Ray () {
        _eye = new Tuple3d();
        _target = new Tuple3d();
        _origin = new Tuple3d();
        _direction = new Tuple3d();

        _eye._x = _eye._y = _eye._z = 0;
        _target._x = _target._y = _target._z = 0;
        _origin._x = _origin._y = _origin._z = 0;
        _direction._x = _direction._y = _direction._z = 0;
      }

    /// <summary>
    /// Scales the direction to unit length; a zero-length direction divides 0 by 0 and gives NaN
    /// components.
    /// </summary>
    public void NormalizeDirection() {
	double length = Math.Sqrt (_direction._x*_direction._x+_direction._y*_direction._y+_direction._z*_direction._z);
        _direction._x /= length;
	_direction._y /= length;
	_direction._z /= length;
    }

      public void CalculateVector() {
        _origin._x = _eye._x;
        _origin._y = _eye._y;
        _origin._z = _eye._z;

        _direction._x = _target._x - _eye._x;
        _direction._y = _target._y - _eye._y;
        _direction._z = _target._z - _eye._z;

        NormalizeDirection();
      }
    }
}
