/*
 * Plain data record holding two power values, twelve edge index slots, a position and a velocity,
 * all as public fields.
 */
namespace GarvoVan.apex
{
    public class MarchingCube
    {
        public float _power;
        public float _power2;
        public int[] _edgeIndices;
        public float _x;
        public float _y;
        public float _z;
        public float _velocityX;
        public float _velocityY;
        public float _velocityZ;

        public MarchingCube()
        {
            _edgeIndices = new int[12];
        }
    }
}
