/*
 * Reads a triangle mesh from a binary file into a TriMeshData supplied by the caller. The
 * constructor opens the path through BinFileWeb and runs LoadData. LoadData reads, in order: a
 * four-character header, the vertex, texture-coordinate and face counts, the vertices, texture
 * coordinates, per-vertex normals, face normals, and then the vertex, texture and normal index
 * lists. The format value acts as two bit flags, one for normals derived from the geometry and one
 * for absent texture coordinates, and each flag skips its sections of the file. A bad header,
 * count or index ends the load with an IOException.
 */
using System;
using GarvoVan.apex4;
using GarvoVan.apex3;

namespace GarvoVan.apex8
{
    /// <summary>
    /// Class: TMDLoader
    /// Takes in a <c>TriMeshData</c> object to be filled with appropriate geometry and a
    /// full path to load the geometry from.
    /// </summary>
    public class TMDLoader
    {
        // Geometry format
        private int _format;

        // External binary file for loading data
        private BinFileWeb _file;

        // Texture width, height
        private int _width;
        /// <summary>
        /// Texture size in pixels; texture coordinates read from the file are multiplied by these
        /// values.
        /// </summary>
        private int _height;

        // Geometry file format types
        private static int FormatFull = 0;
        /// <summary>
        /// Bit 1: normals are not stored in the file and are derived from the faces.
        /// </summary>
        private static int FormatComputedNormals = 1;
        /// <summary>
        /// Bit 2: texture coordinates and texture indices are not stored in the file.
        /// </summary>
        private static int FormatNoTextureCoords = 2;

        /// <summary>
        /// Constructor: TMDLoader
        /// Passes in an incomplete <c>TriMeshData</c> object and some path data to load the
        /// geometry from.
        /// </summary>
        public TMDLoader(TriMeshData tmd, string path, int width, int height)
        {
            // Set width and height
            _width = width;
            _height = height;

            // Attempt to open the TMD specified by the path.
            try
            {
                // An IOException raised while opening the file goes straight to the caller.
                _file = new BinFileWeb(path);
            }
            catch (System.IO.IOException ioException)
            {
                throw ioException;
            }

            // Load in the data
            try
            {
                // LoadData writes into tmd as it reads, so after a failure tmd may already hold
                // counts or arrays from the partial read.
                LoadData(tmd);
            }
            catch (System.IO.IOException ioException2)
            {
                // Logs the failure before passing the exception on to the caller.
                Console.WriteLine("TMDLoader: loadData() failed.");
                throw ioException2;
            }
        }

        // Load in the data
        void LoadData(TriMeshData tmd)
        {
            DataInputStream dataInputStream = _file.GetStream();
            try
            {
                // The first four characters name the format.
                string header = new string(new char[]
                {
                    dataInputStream.readChar(),
                    dataInputStream.readChar(),
                    dataInputStream.readChar(),
                    dataInputStream.readChar()
                });
                if (header.CompareTo("TMD0") == 0)
                {
                    _format = FormatFull;
                }
                else if (header.CompareTo("TMD1") == 0)
                {
                    _format = FormatComputedNormals;
                }
                else if (header.CompareTo("TMD2") == 0)
                {
                    _format = FormatNoTextureCoords;
                }
                else if (header.CompareTo("TMD3") == 0)
                {
                    // TMD3 maps to 3, which has both bits set, so neither normals nor texture
                    // coordinates are read.
                    _format = 3;
                }
                else
                {
                    // Any other header rejects the file before any counts are read.
                    throw new System.IO.IOException();
                }
                // The counts are stored in tmd before they are checked.
                tmd._vertexCount = dataInputStream.readInt();
                int texCoordCount = dataInputStream.readInt();
                tmd._faceCount = dataInputStream.readInt();
                // Negative counts are rejected. faceCount is capped at int.MaxValue / 3
                // (715,827,882) so that faceCount * 3 for the index arrays cannot overflow int;
                // 800,000,000 faces, for example, would need 2,400,000,000 entries.
                if (tmd._vertexCount < 0 || texCoordCount < 0 || tmd._faceCount < 0 || tmd._faceCount > int.MaxValue / 3)
                {
                    throw new System.IO.IOException();
                }
                tmd._vertices = new Vertex[tmd._vertexCount];
                for (int i = 0; i < tmd._vertexCount; i++)
                {
                    // Each vertex is three floats, read in file order.
                    tmd._vertices[i] = new Vertex(dataInputStream.readFloat(), dataInputStream.readFloat(), dataInputStream.readFloat());
                }
                // These arrays are sized by texCoordCount even in formats that have no texture
                // coordinates.
                int[] texU = new int[texCoordCount];
                int[] texV = new int[texCoordCount];
                if ((_format & FormatNoTextureCoords) != FormatNoTextureCoords)
                {
                    for (int j = 0; j < texCoordCount; j++)
                    {
                        // Coordinates are scaled to texture pixels and truncated, and V is also
                        // negated. With a 256 by 128 texture, (0.5, 0.25) becomes (128, -32).
                        texU[j] = (int)(dataInputStream.readFloat() * _width);
                        texV[j] = (int)(dataInputStream.readFloat() * _height) * -1;
                    }
                }
                Vector3[] normals = new Vector3[tmd._vertexCount];
                // When normals are stored, one is read per vertex; otherwise each starts as a new
                // Vector3 to be summed later.
                if ((_format & FormatComputedNormals) != FormatComputedNormals)
                {
                    for (int k = 0; k < tmd._vertexCount; k++)
                    {
                        normals[k] = new Vector3(dataInputStream.readFloat(), dataInputStream.readFloat(), dataInputStream.readFloat());
                    }
                }
                else
                {
                    for (int l = 0; l < tmd._vertexCount; l++)
                    {
                        normals[l] = new Vector3();
                    }
                }
                // Face normals are read and normalized only when the format stores normals.
                tmd._faces = new Face[tmd._faceCount];
                if ((_format & FormatComputedNormals) != FormatComputedNormals)
                {
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        tmd._faces[l] = new Face();
                        Face face = tmd._faces[l];
                        float nx = dataInputStream.readFloat();
                        float ny = dataInputStream.readFloat();
                        float nz = dataInputStream.readFloat();
                        face._faceNormal.Set(nx, ny, nz);
                        face._faceNormal.Normalize();
                    }
                }
                else
                {
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        tmd._faces[l] = new Face();
                    }
                }
                int[] vertexIndices = new int[tmd._faceCount * 3];
                // The index width depends on the count being indexed: one byte below 127, a short
                // below 32768, otherwise an int. So 100 vertices use bytes, 5000 use shorts and
                // 40000 use ints. The file must use the same widths, or every later section is
                // read from the wrong offset.
                if (tmd._vertexCount < 127)
                {
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        vertexIndices[l * 3] = dataInputStream.readByte();
                        vertexIndices[l * 3 + 1] = dataInputStream.readByte();
                        vertexIndices[l * 3 + 2] = dataInputStream.readByte();
                    }
                }
                else if (tmd._vertexCount < 32768)
                {
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        vertexIndices[l * 3] = dataInputStream.readShort();
                        vertexIndices[l * 3 + 1] = dataInputStream.readShort();
                        vertexIndices[l * 3 + 2] = dataInputStream.readShort();
                    }
                }
                else
                {
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        vertexIndices[l * 3] = dataInputStream.readInt();
                        vertexIndices[l * 3 + 1] = dataInputStream.readInt();
                        vertexIndices[l * 3 + 2] = dataInputStream.readInt();
                    }
                }
                // Checked before linking, so a bad index ends the load with an IOException rather
                // than an out-of-range array access.
                CheckIndices(vertexIndices, tmd._vertexCount);
                for (int l = 0; l < tmd._faceCount; l++)
                {
                    // Faces reference the shared Vertex objects, so faces that use the same index
                    // share one vertex.
                    tmd._faces[l]._vertices[0] = tmd._vertices[vertexIndices[l * 3]];
                    tmd._faces[l]._vertices[1] = tmd._vertices[vertexIndices[l * 3 + 1]];
                    tmd._faces[l]._vertices[2] = tmd._vertices[vertexIndices[l * 3 + 2]];
                }
                int[] texIndices = new int[tmd._faceCount * 3];
                if ((_format & FormatNoTextureCoords) != FormatNoTextureCoords)
                {
                    // Texture indices follow the same width rule, based on texCoordCount.
                    if (texCoordCount < 127)
                    {
                        for (int l = 0; l < tmd._faceCount; l++)
                        {
                            texIndices[l * 3] = dataInputStream.readByte();
                            texIndices[l * 3 + 1] = dataInputStream.readByte();
                            texIndices[l * 3 + 2] = dataInputStream.readByte();
                        }
                    }
                    else if (texCoordCount < 32768)
                    {
                        for (int l = 0; l < tmd._faceCount; l++)
                        {
                            texIndices[l * 3] = dataInputStream.readShort();
                            texIndices[l * 3 + 1] = dataInputStream.readShort();
                            texIndices[l * 3 + 2] = dataInputStream.readShort();
                        }
                    }
                    else
                    {
                        for (int l = 0; l < tmd._faceCount; l++)
                        {
                            texIndices[l * 3] = dataInputStream.readInt();
                            texIndices[l * 3 + 1] = dataInputStream.readInt();
                            texIndices[l * 3 + 2] = dataInputStream.readInt();
                        }
                    }
                }
                if ((_format & FormatNoTextureCoords) != FormatNoTextureCoords)
                {
                    // Texture indices must be below texCoordCount. In untextured formats the array
                    // stays all zeros and is not checked.
                    CheckIndices(texIndices, texCoordCount);
                }
                int[] normalIndices = new int[tmd._faceCount * 3];
                if ((_format & FormatComputedNormals) != FormatComputedNormals)
                {
                    // Normal indices point into the per-vertex normals array, so both their width
                    // and their range use vertexCount.
                    if (tmd._vertexCount < 127)
                    {
                        for (int l = 0; l < tmd._faceCount; l++)
                        {
                            normalIndices[l * 3] = dataInputStream.readByte();
                            normalIndices[l * 3 + 1] = dataInputStream.readByte();
                            normalIndices[l * 3 + 2] = dataInputStream.readByte();
                        }
                    }
                    else if (tmd._vertexCount < 32768)
                    {
                        for (int l = 0; l < tmd._faceCount; l++)
                        {
                            normalIndices[l * 3] = dataInputStream.readShort();
                            normalIndices[l * 3 + 1] = dataInputStream.readShort();
                            normalIndices[l * 3 + 2] = dataInputStream.readShort();
                        }
                    }
                    else
                    {
                        for (int l = 0; l < tmd._faceCount; l++)
                        {
                            normalIndices[l * 3] = dataInputStream.readInt();
                            normalIndices[l * 3 + 1] = dataInputStream.readInt();
                            normalIndices[l * 3 + 2] = dataInputStream.readInt();
                        }
                    }
                }
                if ((_format & FormatComputedNormals) != FormatComputedNormals)
                {
                    CheckIndices(normalIndices, tmd._vertexCount);
                }
                // Textured formats key VertexData slots by texture index and untextured formats by
                // vertex index, so the array takes the larger count. For example, 8 vertices and
                // 14 texture coordinates give 14 slots.
                if (texCoordCount >= tmd._vertexCount)
                {
                    tmd._vertexDataCount = texCoordCount;
                    tmd._vertexData = new VertexData[texCoordCount];
                }
                else
                {
                    tmd._vertexDataCount = tmd._vertexCount;
                    tmd._vertexData = new VertexData[tmd._vertexCount];
                }
                if (_format == FormatFull)
                {
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        int index0 = texIndices[l * 3];
                        int index1 = texIndices[l * 3 + 1];
                        int index2 = texIndices[l * 3 + 2];
                        // A VertexData is created the first time a texture index is seen and
                        // reused afterwards. A later face with the same texture index but a
                        // different normal index therefore keeps the first face's normal.
                        if (tmd._vertexData[index0] == null)
                        {
                            tmd._vertexData[index0] = new VertexData(normals[normalIndices[l * 3]], texU[index0], texV[index0]);
                        }
                        if (tmd._vertexData[index1] == null)
                        {
                            tmd._vertexData[index1] = new VertexData(normals[normalIndices[l * 3 + 1]], texU[index1], texV[index1]);
                        }
                        if (tmd._vertexData[index2] == null)
                        {
                            tmd._vertexData[index2] = new VertexData(normals[normalIndices[l * 3 + 2]], texU[index2], texV[index2]);
                        }
                        tmd._faces[l]._vertexData[0] = tmd._vertexData[index0];
                        tmd._faces[l]._vertexData[1] = tmd._vertexData[index1];
                        tmd._faces[l]._vertexData[2] = tmd._vertexData[index2];
                    }
                    // The full format is complete here; the branches below handle formats with at
                    // least one bit set.
                    return;
                }
                if ((_format & FormatComputedNormals) == FormatComputedNormals)
                {
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        // Each face's own normal is computed first, because the vertex normals are
                        // built from these.
                        tmd._faces[l].CalculateFaceNormal();
                    }
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        // Each vertex sums the normals of the faces that use it, and normalizing
                        // gives an averaged normal. A vertex on faces with normals (0,0,1) and
                        // (0,1,0) sums to (0,1,1), which normalizes to about (0, 0.707, 0.707).
                        normals[vertexIndices[l * 3]].Add(tmd._faces[l]._faceNormal);
                        normals[vertexIndices[l * 3 + 1]].Add(tmd._faces[l]._faceNormal);
                        normals[vertexIndices[l * 3 + 2]].Add(tmd._faces[l]._faceNormal);
                    }
                    for (int l = 0; l < tmd._vertexCount; l++)
                    {
                        normals[l].Normalize();
                    }
                    if ((_format & FormatNoTextureCoords) != FormatNoTextureCoords)
                    {
                        for (int l = 0; l < tmd._faceCount; l++)
                        {
                            // TMD1: slots are keyed by texture index, and the normal comes from
                            // the vertex index because no normal indices are stored.
                            int index0 = texIndices[l * 3];
                            int index1 = texIndices[l * 3 + 1];
                            int index2 = texIndices[l * 3 + 2];
                            if (tmd._vertexData[index0] == null)
                            {
                                tmd._vertexData[index0] = new VertexData(normals[vertexIndices[l * 3]], texU[index0], texV[index0]);
                            }
                            if (tmd._vertexData[index1] == null)
                            {
                                tmd._vertexData[index1] = new VertexData(normals[vertexIndices[l * 3 + 1]], texU[index1], texV[index1]);
                            }
                            if (tmd._vertexData[index2] == null)
                            {
                                tmd._vertexData[index2] = new VertexData(normals[vertexIndices[l * 3 + 2]], texU[index2], texV[index2]);
                            }
                            tmd._faces[l]._vertexData[0] = tmd._vertexData[index0];
                            tmd._faces[l]._vertexData[1] = tmd._vertexData[index1];
                            tmd._faces[l]._vertexData[2] = tmd._vertexData[index2];
                        }
                        return;
                    }
                    if ((_format & FormatNoTextureCoords) == FormatNoTextureCoords)
                    {
                        for (int l = 0; l < tmd._faceCount; l++)
                        {
                            // TMD3: slots are keyed by vertex index, and texture coordinates are
                            // set to 0, 0.
                            int index0 = vertexIndices[l * 3];
                            int index1 = vertexIndices[l * 3 + 1];
                            int index2 = vertexIndices[l * 3 + 2];
                            if (tmd._vertexData[index0] == null)
                            {
                                tmd._vertexData[index0] = new VertexData(normals[vertexIndices[l * 3]], 0, 0);
                            }
                            if (tmd._vertexData[index1] == null)
                            {
                                tmd._vertexData[index1] = new VertexData(normals[vertexIndices[l * 3 + 1]], 0, 0);
                            }
                            if (tmd._vertexData[index2] == null)
                            {
                                tmd._vertexData[index2] = new VertexData(normals[vertexIndices[l * 3 + 2]], 0, 0);
                            }
                            tmd._faces[l]._vertexData[0] = tmd._vertexData[index0];
                            tmd._faces[l]._vertexData[1] = tmd._vertexData[index1];
                            tmd._faces[l]._vertexData[2] = tmd._vertexData[index2];
                        }
                        return;
                    }
                }
                else if (_format == FormatNoTextureCoords)
                {
                    // TMD2: slots are keyed by vertex index. The normal is chosen by the stored
                    // normal index of the first face that uses the vertex.
                    for (int l = 0; l < tmd._faceCount; l++)
                    {
                        int index0 = vertexIndices[l * 3];
                        int index1 = vertexIndices[l * 3 + 1];
                        int index2 = vertexIndices[l * 3 + 2];
                        if (tmd._vertexData[index0] == null)
                        {
                            tmd._vertexData[index0] = new VertexData(normals[normalIndices[l * 3]], 0, 0);
                        }
                        if (tmd._vertexData[index1] == null)
                        {
                            tmd._vertexData[index1] = new VertexData(normals[normalIndices[l * 3 + 1]], 0, 0);
                        }
                        if (tmd._vertexData[index2] == null)
                        {
                            tmd._vertexData[index2] = new VertexData(normals[normalIndices[l * 3 + 2]], 0, 0);
                        }
                        tmd._faces[l]._vertexData[0] = tmd._vertexData[index0];
                        tmd._faces[l]._vertexData[1] = tmd._vertexData[index1];
                        tmd._faces[l]._vertexData[2] = tmd._vertexData[index2];
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                // Read errors inside LoadData reach the constructor, which logs them.
                throw ex;
            }
        }

        // Verify that every index refers to an element of a list with the given count
        private static void CheckIndices(int[] indices, int count)
        {
            // An empty array passes; with a count of 0, any index fails.
            for (int i = 0; i < indices.Length; i++)
            {
                if (indices[i] < 0 || indices[i] >= count)
                {
                    throw new System.IO.IOException();
                }
            }
        }
    }
}
