using GarvoVan.apex4;
using GarvoVan.apex5;

namespace GarvoVan.apex8
{

public class VertexArray : Array
{
    public VertexArray(int i, int j) : base(i, j)
    {
    }

    public override object AllocateElement()
    {
        return new Vertex();
    }

    /// <summary>
    /// Reuses a preallocated Vertex instead of creating one, and grows the array first when it is
    /// full. qc1 is written into _rotatedVertex.
    /// </summary>
    public Vertex AddVertex(Vector3 qc1)
    {
        if (_elementCount >= _capacity)
        {
            Grow();
        }

        var jb1 = (Vertex)_elements[_elementCount];
        jb1._rotatedVertex.SetFromVector(qc1);
        _elementCount++;
        return jb1;
    }
}

}
