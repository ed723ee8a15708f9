/*
 * A growable pool of Face objects: AllocateElement supplies Face instances to the base array, and
 * AddFace reuses the Face in the next slot, overwriting its material, corners, normal and flags
 * rather than creating a new one.
 */
namespace GarvoVan.apex8
{
    public class FaceArray : apex5.Array
    {
        public FaceArray(int initialCapacity, int capacityIncrement) : base(initialCapacity, capacityIncrement)
        {
        }

        public override object AllocateElement()
        {
            return new Face();
        }

        public Face AddFace(Material material, Vertex v0, Vertex v1, Vertex v2, VertexData vd0, VertexData vd1, VertexData vd2, apex4.Vector3 faceNormal, int flags)
        {
            // Growing first keeps the write slot in range; the cast below relies on that slot
            // already holding a Face.
            if (_elementCount >= _capacity)
            {
                Grow();
            }
            Face face = (Face)_elements[_elementCount];
            face.SetMaterial(material);
            face._vertices[0] = v0;
            face._vertices[1] = v1;
            face._vertices[2] = v2;
            face._vertexData[0] = vd0;
            face._vertexData[1] = vd1;
            face._vertexData[2] = vd2;
            face._faceNormal.SetFromVector(faceNormal);
            face.SetFlags(flags);
            _elementCount++;
            return face;
        }
    }
}
