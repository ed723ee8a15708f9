using GarvoVan.apex5;

namespace GarvoVan.apex8
{
    public class VertexDataArray :  Array
    {
        public VertexDataArray(int i, int j) : base(i, j)
        {
        }
        
        public override object AllocateElement()
        {
            return new VertexData();
        }

        /// <summary>
        /// Copies vd's values into the next preallocated element rather than storing vd itself.
        /// Only the UVs, environment UVs and _fld046E are copied.
        /// </summary>
        public VertexData AddVertexData(VertexData vd)
        {
            if (_elementCount >= _baseCapacity)
            {
                Grow();
            }
            VertexData element = (VertexData) _elements[_elementCount];
            element._u = vd._u;
            element._v = vd._v;
            element._envU = vd._envU;
            element._envV = vd._envV;
            element._fld046E._x = vd._fld046E._x;
            element._fld046E._y = vd._fld046E._y;
            element._fld046E._z = vd._fld046E._z;
            _elementCount++;
            return element;
        }
    }
}
