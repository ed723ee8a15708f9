namespace GarvoVan.apex
{
    /// <summary>
    /// Holds per-slot data for a PointPools slot.
    /// </summary>
    public class ParticleSlot
    {
        public int _timeOffset;
        public int _colorIndex;
        public int _frameIndex;
        public int _slotFlags;
        public byte _slotAlpha;
    }
}
