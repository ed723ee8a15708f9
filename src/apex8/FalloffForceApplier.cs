using GarvoVan.apex4;

namespace GarvoVan.apex8
{
    /// <summary>
    /// Class: FalloffForceApplier
    /// Implements a point light node whose effect falls off with distance.
    /// </summary>
    public class FalloffForceApplier : SoftBody
    {
        /// <summary>
        /// The start and end distances are only kept for reference. ApplyFaceFalloff uses the
        /// squared and scaled values derived in SetFalloffRange.
        /// </summary>
        private float _startDistance;
        private float _endDistance;
        private float _endDistanceSquared;
        private float _distanceScale;
        private float _inverseRangeSquared;

        private Vector3 _offset;

        /// <summary>
        /// Constructor:
        /// </summary>
        public FalloffForceApplier()
        {
            // Defaults: end squared is 62500, scale is 2/245 (about 0.00816), and the inverse
            // range is 1/62475.
            SetFalloffRange(5f, 250f);
            _offset = new Vector3();
        }

        /// <summary>
        /// Method: SetFalloffRange
        /// Sets the starting and ending effect distances.  Effect starts at (0)-(1) and ends at
        /// (1). The parameters apply to the distance squared for optimization.
        /// </summary>
        /// <param name="startDistance">starting distance of effect</param>
        /// <param name="endDistance">ending distance of effect</param>
        public void SetFalloffRange(float startDistance, float endDistance)
        {
            _startDistance = startDistance;
            _endDistance = endDistance;
            _endDistanceSquared = endDistance * endDistance;
            // endDistance must differ from startDistance, or both derived factors divide by zero.
            // A larger range gives a smaller scale, which weakens all its light.
            _distanceScale = 2f / (endDistance - startDistance);
            // Normalises distance squared so the falloff is 1 at the start distance and 0 at the
            // end distance. With the defaults, a vertex at distance 125 gets (62500 - 15625) /
            // 62475, about 0.75.
            _inverseRangeSquared = 1f / (_endDistanceSquared - startDistance * startDistance);
        }

        /// <summary>
        /// Method: ApplyFaceFalloff
        /// Adds the distance-weighted light of this node to each vertex of the face
        /// that lies in range and on the facing side.
        /// </summary>
        /// <param name="face">face to deal with</param>
        public void ApplyFaceFalloff(Face face)
        {
            // The three vertices are handled identically. Each one adds into its own static
            // accumulator, so the order of the blocks does not matter.
            _offset.SetFromVector(Position);
            _offset.Subtract(face._vertices[0]._objectVertex);
            float alignment = _offset.DotProduct(face._vertexData[0]._normal);
            // Only vertices whose normal faces toward this node's position receive light. The
            // alignment also scales the strength, so grazing angles get less.
            if (alignment > 0f)
            {
                float distanceSquared = _offset.DotProduct(_offset);
                // Beyond the end distance the vertex is left untouched. Inside the start distance
                // the factor can exceed 1 slightly (about 1.0004 at distance 0 with the defaults).
                if (distanceSquared < _endDistanceSquared)
                {
                    float falloff = (_endDistanceSquared - distanceSquared) * _inverseRangeSquared;
                    // Smoothstep 3x² - 2x³ eases the light in and out. For example, 0.75 becomes
                    // 0.84375.
                    falloff = falloff * falloff * (3f - 2f * falloff);
                    float strength = alignment * falloff * _distanceScale;
                    // The accumulators are static on SoftBody, so every applier adds into the same
                    // totals until something else consumes them.
                    SoftBody.AccumulatedCorner0._x += Intensity._x * strength;
                    SoftBody.AccumulatedCorner0._y += Intensity._y * strength;
                    SoftBody.AccumulatedCorner0._z += Intensity._z * strength;
                }
            }
            _offset.SetFromVector(Position);
            _offset.Subtract(face._vertices[1]._objectVertex);
            alignment = _offset.DotProduct(face._vertexData[1]._normal);
            if (alignment > 0f)
            {
                float distanceSquared = _offset.DotProduct(_offset);
                if (distanceSquared < _endDistanceSquared)
                {
                    float falloff = (_endDistanceSquared - distanceSquared) * _inverseRangeSquared;
                    falloff = falloff * falloff * (3f - 2f * falloff);
                    float strength = alignment * falloff * _distanceScale;
                    SoftBody.AccumulatedCorner1._x += Intensity._x * strength;
                    SoftBody.AccumulatedCorner1._y += Intensity._y * strength;
                    SoftBody.AccumulatedCorner1._z += Intensity._z * strength;
                }
            }
            _offset.SetFromVector(Position);
            _offset.Subtract(face._vertices[2]._objectVertex);
            alignment = _offset.DotProduct(face._vertexData[2]._normal);
            if (alignment > 0f)
            {
                float distanceSquared = _offset.DotProduct(_offset);
                if (distanceSquared < _endDistanceSquared)
                {
                    float falloff = (_endDistanceSquared - distanceSquared) * _inverseRangeSquared;
                    falloff = falloff * falloff * (3f - 2f * falloff);
                    float strength = alignment * falloff * _distanceScale;
                    SoftBody.AccumulatedCorner2._x += Intensity._x * strength;
                    SoftBody.AccumulatedCorner2._y += Intensity._y * strength;
                    SoftBody.AccumulatedCorner2._z += Intensity._z * strength;
                }
            }
        }
    }
}
