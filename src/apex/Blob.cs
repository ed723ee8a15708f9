/*
 * Plain data record holding three float coordinates, a power value and a group number.
 */
namespace GarvoVan.apex
{
    public class Blob
    {
        public float _x;
        public float _y;
        public float _z;
        public float _power;
        public int Group;
    }
}
