using GarvoVan.apex5;

namespace GarvoVan.apex8
{
    public class VertexDataArray :  Array
    {
        public VertexDataArray(int initialCapacity, int capacityIncrement) : base(initialCapacity, capacityIncrement)
        {
        }
        
        public override object AllocateElement()
        {
            return new VertexData();
        }

        /// <summary>
        /// Copies vd's values into the next preallocated element rather than storing vd itself.
        /// Only the UVs, environment UVs and _lightColor are copied.
        /// </summary>
        public VertexData AddVertexData(VertexData vd)
        {
            if (_elementCount >= _capacity)
            {
                Grow();
            }
            VertexData element = (VertexData) _elements[_elementCount];
            element._u = vd._u;
            element._v = vd._v;
            element._envU = vd._envU;
            element._envV = vd._envV;
            element._lightColor._x = vd._lightColor._x;
            element._lightColor._y = vd._lightColor._y;
            element._lightColor._z = vd._lightColor._z;
            _elementCount++;
            return element;
        }
    }
}
