/*
 * Adds one light's diffuse contribution to the three corners of a face, using each corner's
 * vertex-data normal against the light's Direction. The sums land in the SoftBody corner
 * accumulators, which SceneGraph creates as shared zero tuples, so contributions from several
 * accumulators add up until those tuples are reset.
 */
namespace GarvoVan.apex8
{
    /// <summary>
    /// Each accumulator gathers one face corner: corner 0 goes into AccumulatedCorner0, 1 into
    /// AccumulatedCorner1 and 2 into AccumulatedCorner2, each scaled by all three Intensity components.
    /// </summary>
    public class LightAccumulator : SoftBody
    {
        public void AccumulateLight(Face face)
        {
            float dot = face._vertexData[0]._normal.DotProduct(Direction);
            // Dot products below the floor, including negative ones for corners facing away, are
            // raised to it, so every light adds at least that fraction of its Intensity: a dot of
            // -0.5 becomes 0.00952381.
            if (dot < 0.00952381f)
            {
                dot = 0.00952381f;
            }
            AccumulatedCorner0._x += Intensity._x * dot;
            AccumulatedCorner0._y += Intensity._y * dot;
            AccumulatedCorner0._z += Intensity._z * dot;
            dot = face._vertexData[1]._normal.DotProduct(Direction);
            if (dot < 0.00952381f)
            {
                dot = 0.00952381f;
            }
            AccumulatedCorner1._x += Intensity._x * dot;
            AccumulatedCorner1._y += Intensity._y * dot;
            AccumulatedCorner1._z += Intensity._z * dot;
            dot = face._vertexData[2]._normal.DotProduct(Direction);
            if (dot < 0.00952381f)
            {
                dot = 0.00952381f;
            }
            AccumulatedCorner2._x += Intensity._x * dot;
            AccumulatedCorner2._y += Intensity._y * dot;
            AccumulatedCorner2._z += Intensity._z * dot;
        }
    }
}
