/*
 * Mutable record of three vertex ints, a link int and an alpha byte.
 */
namespace GarvoVan.apex
{
    public class ParticleSlot
    {
        public int _vertexA;
        public int _vertexB;
        public int _vertexC;
        public int _nextInBucket;
        public byte _slotAlpha;
    }
}
