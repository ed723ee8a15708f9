namespace GarvoVan.apex8
{
    /// <summary>
    /// Each accumulator gathers one face corner: corner 0 goes into AccumulatedRed, 1 into
    /// AccumulatedGreen and 2 into AccumulatedBlue, each scaled by all three Intensity components.
    /// </summary>
    public class LightAccumulator : Light
    {
        public void AccumulateLight(Face face)
        {
            float dot = face._vertexData[0]._normal.DotProduct(Direction);
            // Clamping to a small positive floor gives a corner facing away a minimum share, so a
            // negative dot never subtracts light.
            if (dot < 0.00952381f)
            {
                dot = 0.00952381f;
            }
            AccumulatedRed._x += Intensity._x * dot;
            AccumulatedRed._y += Intensity._y * dot;
            AccumulatedRed._z += Intensity._z * dot;
            dot = face._vertexData[1]._normal.DotProduct(Direction);
            if (dot < 0.00952381f)
            {
                dot = 0.00952381f;
            }
            AccumulatedGreen._x += Intensity._x * dot;
            AccumulatedGreen._y += Intensity._y * dot;
            AccumulatedGreen._z += Intensity._z * dot;
            dot = face._vertexData[2]._normal.DotProduct(Direction);
            if (dot < 0.00952381f)
            {
                dot = 0.00952381f;
            }
            AccumulatedBlue._x += Intensity._x * dot;
            AccumulatedBlue._y += Intensity._y * dot;
            AccumulatedBlue._z += Intensity._z * dot;
        }
    }
}
