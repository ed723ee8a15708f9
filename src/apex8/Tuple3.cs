namespace GarvoVan.apex8
{

public class Tuple3
{
    public float _x;
    public float _y;
    public float _z;

    public Tuple3(float f, float f1, float f2)
    {
        _x = f;
        _y = f1;
        _z = f2;
    }

    /// <summary>
    /// Uses exact float comparison. This is an overload, not an override of object.Equals. A null
    /// argument throws.
    /// </summary>
    public bool Equals(Tuple3 ab1)
    {
        return (ab1._x == _x) && (ab1._y == _y) && (ab1._z == _z);
    }

    public void SetToZero()
    {
        _x = 0.0f;
        _y = 0.0f;
        _z = 0.0f;
    }

    public void CopyFrom(Tuple3 ab1)
    {
        _x = ab1._x;
        _y = ab1._y;
        _z = ab1._z;
    }

    /// <summary>
    /// Caps only the upper end; values below zero are left as they are.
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
