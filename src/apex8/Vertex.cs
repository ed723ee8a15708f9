/*
 * A mesh corner: its object-space position plus per-frame results filled by ProjectionMatrix,
 * namely the rotated position, screen x and y, 16-bit depth, reciprocal z and clip flags. The two
 * hash fields record the transform hash at which the vertex was last transformed and last
 * projected, so shared vertices are not recomputed. Both start at 0, as does the static hash, so a
 * new vertex counts as done until SetDimensions first runs.
 */
namespace GarvoVan.apex8
{
    public class Vertex
    {
        public apex4.Vector3 _objectVertex;
        public apex4.Vector3 _rotatedVertex;
        public int _projectedX;
        public int _projectedY;
        public int _depth16;
        public float _reciprocalZ;
        public int _flags;
        public int _lastTransformHash;
        public int _lastProjectionHash;

        public Vertex()
        {
            _objectVertex = new apex4.Vector3();
            _rotatedVertex = new apex4.Vector3();
        }

        public Vertex(apex4.Vector3 position)
        {
            _objectVertex = new apex4.Vector3();
            _objectVertex.SetFromVector(position);
            _rotatedVertex = new apex4.Vector3();
        }

        public Vertex(float x, float y, float z)
        {
            _objectVertex = new apex4.Vector3(x, y, z);
            _rotatedVertex = new apex4.Vector3();
        }

        public void DebugPrint()
        {
            System.Console.WriteLine("*VERTEX DATA*");
            System.Console.WriteLine("object vertex:");
            _objectVertex.DebugPrint();
            System.Console.WriteLine("Rotated vertex:");
            _rotatedVertex.DebugPrint();
        }
    }
}
