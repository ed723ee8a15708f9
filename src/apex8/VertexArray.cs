using GarvoVan.apex4;
using GarvoVan.apex5;

namespace GarvoVan.apex8
{

public class VertexArray : Array
{
    public VertexArray(int initialCapacity, int capacityIncrement) : base(initialCapacity, capacityIncrement)
    {
    }

    public override object AllocateElement()
    {
        return new Vertex();
    }

    /// <summary>
    /// Reuses a preallocated Vertex instead of creating one, and grows the array first when it is
    /// full. position is written into _rotatedVertex.
    /// </summary>
    public Vertex AddVertex(Vector3 position)
    {
        if (_elementCount >= _capacity)
        {
            Grow();
        }

        var vertex = (Vertex)_elements[_elementCount];
        vertex._rotatedVertex.SetFromVector(position);
        _elementCount++;
        return vertex;
    }
}

}
