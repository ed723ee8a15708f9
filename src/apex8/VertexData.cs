/*
 * Per-corner attributes kept apart from positions: a normal used for lighting and as the source of
 * environment-map coordinates, texture u and v in texels, the integer env-map coordinates
 * EnvMapMeshNode2 writes each frame, and a light colour. Each constructor gives the record its own
 * normal vector, so scaling it in place affects only this record.
 */
using GarvoVan.apex4;
namespace GarvoVan.apex8
{
    public class VertexData
    {
        public Vector3 _normal;
        public float _u;
        public float _v;
        public int _envU;
        public int _envV;
        public Tuple3 _lightColor;

        public VertexData()
        {
            _normal = new Vector3();
            _u = 0.0f;
            _v = 0.0f;
            _lightColor = new Tuple3(0.4f, 0.0f, 0.0f);
        }

        public VertexData(Vector3 normal, int u, int v)
        {
            _normal = new Vector3();
            _normal.SetFromVector(normal);
            _u = u;
            _v = v;
            _lightColor = new Tuple3(0.3f, 0.0f, 0.0f);
        }

        public void DebugPrint()
        {
            System.Console.WriteLine("*VERTEXDATA DATA*");
            System.Console.WriteLine("Normal:");
            _normal.DebugPrint();
            System.Console.WriteLine("U, V:");
            System.Console.WriteLine(_u.ToString() + ", " + _v.ToString());
        }
    }
}
