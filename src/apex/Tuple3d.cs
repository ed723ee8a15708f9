namespace GarvoVan.apex
{
    /// <summary>
    /// Helper class.
    /// </summary>
    public class Tuple3d
    {
        public double _x;
        public double _y;
        public double _z;
    }
}
