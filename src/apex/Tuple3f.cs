/*
 * Mutable holder for three float components.
 */
namespace GarvoVan.apex
{
    public class Tuple3f
    {
        public float _x;
        public float _y;
        public float _z;
    }
}
