/*
 * A mutable triple of floats with exact equality, copying and zeroing.
 */
namespace GarvoVan.apex8
{

public class Tuple3
{
    public float _x;
    public float _y;
    public float _z;

    public Tuple3(float x, float y, float z)
    {
        _x = x;
        _y = y;
        _z = z;
    }

    /// <summary>
    /// Uses exact float comparison, so values that differ only by rounding are not equal.
    /// </summary>
    public bool Equals(Tuple3 other)
    {
        return (other._x == _x) && (other._y == _y) && (other._z == _z);
    }

    public void SetToZero()
    {
        _x = 0.0f;
        _y = 0.0f;
        _z = 0.0f;
    }

    public void CopyFrom(Tuple3 source)
    {
        _x = source._x;
        _y = source._y;
        _z = source._z;
    }

    /// <summary>
    /// Caps each component at 1 only. Values below 0 are left unchanged.
    /// </summary>
    public void ClampToOne()
    {
        if (_x > 1.0f)
        {
            _x = 1.0f;
        }

        if (_y > 1.0f)
        {
            _y = 1.0f;
        }

        if (_z > 1.0f)
        {
            _z = 1.0f;
        }
    }
}

}
