/*
 * Holds a triangle mesh as counts and arrays of vertices, per-corner vertex data and faces, plus
 * the Material its faces share. It is filled in one of three ways: from a TMD file, from arrays
 * the caller supplies, or by a subclass writing the fields after the empty constructor, as
 * CubeMesh does. Only the file constructor creates a Material, and the material getters read
 * through that field.
 */
using System.IO;
using GarvoVan.apex10;
namespace GarvoVan.apex8
{
    public class TriMeshData
    {
        public int _vertexCount;
        public int _vertexDataCount;
        public int _faceCount;
        public Vertex[] _vertices;
        public VertexData[] _vertexData;
        public Face[] _faces;
        private Material _material;
        /// <summary>
        /// Walks the whole _faces array by its length, not by _faceCount, handing the texture to
        /// each face.
        /// </summary>
        public void ApplyTexture(ImagePixelBuffer texture)
        {
            for (int count = _faces.Length, i = 0; i < count; i++)
            {
                _faces[i].ApplyTexture(texture);
            }
        }

        public TriMeshData()
        {
        }

        /// <summary>
        /// TMDLoader fills this object's fields. It gets the texture1 size, or 0, 0 when there is
        /// no texture. An IOException is printed and passed on to the caller.
        /// </summary>
        public TriMeshData(string path, int faceType, ImagePixelBuffer texture1, ImagePixelBuffer texture2, NormalMapImage normalMap, GradientPalette palette, int flag)
        {
            // The branch only decides the texture size handed to the loader. Both paths print and
            // rethrow on IOException, so no Material is built when loading fails.
            if (texture1 == null)
            {
                try
                {
                    new TMDLoader(this, path, 0, 0);
                }
                catch (IOException)
                {
                    System.Console.WriteLine("TriMeshData: not able to get 3d-data from .TMD file");
                    throw;
                }
            }
            else
            {
                try
                {
                    new TMDLoader(this, path, texture1._width, texture1._height);
                }
                catch (IOException)
                {
                    System.Console.WriteLine("TriMeshData: not able to get 3d-data from .TMD file");
                    throw;
                }
            }
            // One Material object is shared by every face, and all faces get the same flag value.
            _material = new Material(faceType, texture1, texture2, normalMap, palette);
            for (int i = 0; i < _faceCount; i++)
            {
                _faces[i].SetMaterial(_material);
                _faces[i].SetFlags(flag);
            }
        }

        /// <summary>
        /// The arrays are kept by reference, not copied, and the counts come from their lengths.
        /// </summary>
        public TriMeshData(Vertex[] vertices, VertexData[] vertexData, Face[] faces)
        {
            _vertexCount = vertices.Length;
            _vertexDataCount = vertexData.Length;
            _faceCount = faces.Length;
            _vertices = vertices;
            _vertexData = vertexData;
            _faces = faces;
        }

        public int GetMaterialFaceType()
        {
            return _material.GetFaceType();
        }

        public ImagePixelBuffer GetTexture1()
        {
            return _material.GetTexture1();
        }

        public ImagePixelBuffer GetTexture2()
        {
            return _material.GetTexture2();
        }

        public NormalMapImage GetNormalMap()
        {
            return _material.GetNormalMap();
        }

        public Vertex[] GetVertices()
        {
            return _vertices;
        }

        public VertexData[] GetVertexData()
        {
            return _vertexData;
        }

        public Face[] GetFaces()
        {
            return _faces;
        }

        public Material GetMaterial()
        {
            return _material;
        }

        /// <summary>
        /// The setters replace an array without touching its count field, so callers keep the
        /// counts in step; DebugPrint and other loops driven by the counts read them.
        /// </summary>
        public void SetVertices(Vertex[] vertices)
        {
            _vertices = vertices;
        }

        public void SetVertexData(VertexData[] vertexData)
        {
            _vertexData = vertexData;
        }

        public void SetFaces(Face[] faces)
        {
            _faces = faces;
        }

        /// <summary>
        /// Prints the three counts, then each vertex, vertex-data record and face up to those
        /// counts.
        /// </summary>
        public void DebugPrint()
        {
            System.Console.WriteLine("TriMeshData object:");
            System.Console.WriteLine(" " + _vertexCount.ToString() + " vertices");
            System.Console.WriteLine(" " + _vertexDataCount.ToString() + " vertex data");
            System.Console.WriteLine(" " + _faceCount.ToString() + " faces");
            for (int i = 0; i < _vertexCount; i++)
            {
                _vertices[i].DebugPrint();
            }
            for (int j = 0; j < _vertexDataCount; j++)
            {
                _vertexData[j].DebugPrint();
            }
            for (int k = 0; k < _faceCount; k++)
            {
                _faces[k].DebugPrint();
            }
        }
    }
}
