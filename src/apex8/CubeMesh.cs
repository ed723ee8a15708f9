/*
 * Builds a textured cube mesh: eight shared corner vertices spanning -20 to 20 on each axis, eight
 * per-corner texture records in texel units, and twelve triangles, two per side, each with an
 * axis-aligned face normal. The constructor writes the base TriMeshData count and array fields
 * directly, so the result can go wherever a TriMeshData is taken, for instance into a MeshNode.
 * Only the texture's width and height are read, and the texture itself is not kept.
 */
using GarvoVan.apex10;
namespace GarvoVan.apex8
{
    public class CubeMesh : TriMeshData
    {
        public CubeMesh(ImagePixelBuffer texture)
        {
            // Vertices and vertex data are shared by reference between faces, so a corner
            // transformed or lit once serves every triangle that uses it.
            Vertex[] verts = new Vertex[8];
            VertexData[] data = new VertexData[8];
            Face[] faces = new Face[12];
            // The arrays start out holding null, and the faces below only store references to
            // these objects, so every slot must be filled first.
            for (int i = 0; i < 8; i++)
            {
                verts[i] = new Vertex();
                data[i] = new VertexData();
            }
            for (int j = 0; j < 12; j++)
            {
                faces[j] = new Face();
            }
            // Corners 0 to 3 lie on the z = -20 plane and 4 to 7 on z = 20, each quad in the same
            // x/y order, so corner k and k+4 differ only in z. The cube's edge is 40 units.
            verts[0]._objectVertex.Set(-20f, 20f, -20f);
            verts[1]._objectVertex.Set(-20f, -20f, -20f);
            verts[2]._objectVertex.Set(20f, -20f, -20f);
            verts[3]._objectVertex.Set(20f, 20f, -20f);
            verts[4]._objectVertex.Set(-20f, 20f, 20f);
            verts[5]._objectVertex.Set(-20f, -20f, 20f);
            verts[6]._objectVertex.Set(20f, -20f, 20f);
            verts[7]._objectVertex.Set(20f, 20f, 20f);
            // Texture coordinates are in texels rather than 0..1: with a 256 x 128 texture, corner
            // 2 gets (256, 128). Corners 4 to 7 repeat the pattern of 0 to 3, so the z = 20 side
            // carries the same mapping as the z = -20 side.
            data[0]._u = 0f;
            data[0]._v = 0f;
            data[1]._u = texture._width;
            data[1]._v = 0f;
            data[2]._u = texture._width;
            data[2]._v = texture._height;
            data[3]._u = 0f;
            data[3]._v = texture._height;
            data[4]._u = 0f;
            data[4]._v = 0f;
            data[5]._u = texture._width;
            data[5]._v = 0f;
            data[6]._u = texture._width;
            data[6]._v = texture._height;
            data[7]._u = 0f;
            data[7]._v = texture._height;
            // Each side is two triangles sharing a diagonal, and each triangle's vertex data uses
            // the same indices as its vertices, so a corner always carries its own UV. Face 0 is
            // corners (-20,20,-20), (-20,-20,-20), (20,-20,-20) with UVs (0,0), (w,0), (w,h).
            faces[0]._vertices[0] = verts[0];
            faces[0]._vertices[1] = verts[1];
            faces[0]._vertices[2] = verts[2];
            faces[0]._vertexData[0] = data[0];
            faces[0]._vertexData[1] = data[1];
            faces[0]._vertexData[2] = data[2];
            // Face normals are set by hand rather than derived from the winding, and both
            // triangles of a side get the same normal, here -z for the z = -20 side.
            faces[0]._faceNormal.Set(0f, 0f, -1f);
            faces[1]._vertices[0] = verts[0];
            faces[1]._vertices[1] = verts[2];
            faces[1]._vertices[2] = verts[3];
            faces[1]._vertexData[0] = data[0];
            faces[1]._vertexData[1] = data[2];
            faces[1]._vertexData[2] = data[3];
            faces[1]._faceNormal.Set(0f, 0f, -1f);
            faces[2]._vertices[0] = verts[0];
            faces[2]._vertices[1] = verts[3];
            faces[2]._vertices[2] = verts[7];
            faces[2]._vertexData[0] = data[0];
            faces[2]._vertexData[1] = data[3];
            faces[2]._vertexData[2] = data[7];
            faces[2]._faceNormal.Set(0f, 1f, 0f);
            faces[3]._vertices[0] = verts[0];
            faces[3]._vertices[1] = verts[7];
            faces[3]._vertices[2] = verts[4];
            faces[3]._vertexData[0] = data[0];
            faces[3]._vertexData[1] = data[7];
            faces[3]._vertexData[2] = data[4];
            faces[3]._faceNormal.Set(0f, 1f, 0f);
            faces[4]._vertices[0] = verts[2];
            faces[4]._vertices[1] = verts[6];
            faces[4]._vertices[2] = verts[7];
            faces[4]._vertexData[0] = data[2];
            faces[4]._vertexData[1] = data[6];
            faces[4]._vertexData[2] = data[7];
            faces[4]._faceNormal.Set(1f, 0f, 0f);
            faces[5]._vertices[0] = verts[2];
            faces[5]._vertices[1] = verts[7];
            faces[5]._vertices[2] = verts[3];
            faces[5]._vertexData[0] = data[2];
            faces[5]._vertexData[1] = data[7];
            faces[5]._vertexData[2] = data[3];
            faces[5]._faceNormal.Set(1f, 0f, 0f);
            faces[6]._vertices[0] = verts[1];
            faces[6]._vertices[1] = verts[5];
            faces[6]._vertices[2] = verts[6];
            faces[6]._vertexData[0] = data[1];
            faces[6]._vertexData[1] = data[5];
            faces[6]._vertexData[2] = data[6];
            faces[6]._faceNormal.Set(0f, -1f, 0f);
            faces[7]._vertices[0] = verts[1];
            faces[7]._vertices[1] = verts[6];
            faces[7]._vertices[2] = verts[2];
            faces[7]._vertexData[0] = data[1];
            faces[7]._vertexData[1] = data[6];
            faces[7]._vertexData[2] = data[2];
            faces[7]._faceNormal.Set(0f, -1f, 0f);
            faces[8]._vertices[0] = verts[0];
            faces[8]._vertices[1] = verts[4];
            faces[8]._vertices[2] = verts[5];
            faces[8]._vertexData[0] = data[0];
            faces[8]._vertexData[1] = data[4];
            faces[8]._vertexData[2] = data[5];
            faces[8]._faceNormal.Set(-1f, 0f, 0f);
            faces[9]._vertices[0] = verts[0];
            faces[9]._vertices[1] = verts[5];
            faces[9]._vertices[2] = verts[1];
            faces[9]._vertexData[0] = data[0];
            faces[9]._vertexData[1] = data[5];
            faces[9]._vertexData[2] = data[1];
            faces[9]._faceNormal.Set(-1f, 0f, 0f);
            faces[10]._vertices[0] = verts[4];
            faces[10]._vertices[1] = verts[7];
            faces[10]._vertices[2] = verts[6];
            faces[10]._vertexData[0] = data[4];
            faces[10]._vertexData[1] = data[7];
            faces[10]._vertexData[2] = data[6];
            faces[10]._faceNormal.Set(0f, 0f, 1f);
            faces[11]._vertices[0] = verts[4];
            faces[11]._vertices[1] = verts[6];
            faces[11]._vertices[2] = verts[5];
            faces[11]._vertexData[0] = data[4];
            faces[11]._vertexData[1] = data[6];
            faces[11]._vertexData[2] = data[5];
            faces[11]._faceNormal.Set(0f, 0f, 1f);
            // Counts come from the array lengths, 8, 8 and 12; loops such as DebugPrint iterate by
            // these counts rather than by the arrays.
            _vertexCount = verts.Length;
            _vertexDataCount = data.Length;
            _faceCount = faces.Length;
            _vertices = verts;
            _vertexData = data;
            _faces = faces;
        }
    }
}
