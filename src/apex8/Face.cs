/*
 * A triangle: three vertices, three per-vertex data entries, a face normal, a material, flags and
 * a _nextFace link. Render reads the low byte of the material's face type and hands the face to
 * the matching method of the static SceneGraph._renderer, choosing among some of them by flags.
 * The normal is computed from the vertices' object coordinates or set directly, and IsFacingPoint
 * and GetFurthestDepth support visibility and depth ordering.
 */
using GarvoVan.apex4;
using GarvoVan.apex10;

namespace GarvoVan.apex8
{

public class Face
{
    public static int FlagNone = 0;
    public static int FlagUseEnvMap = 1;
    public static int FlagUseTexture = 2;
    public static int FlagTransparent = 4;
    public static int FlagSpecial = 8;

    public void ApplyTexture(ImagePixelBuffer texture)
    {
        _material.SetTexture1(texture);
    }

    /// <summary>
    /// Leaves the vertex and vertex data slots null and the normal unset. Callers must fill them
    /// before CalculateFaceNormal, IsFacingPoint or Render.
    /// </summary>
    public Face()
    {
        _vertices = new Vertex[3];
        _vertexData = new VertexData[3];
        _faceNormal = new Vector3();
    }

    public Face(Vertex v0, Vertex v1, Vertex v2, VertexData vd0, VertexData vd1, VertexData vd2)
    {
        _faceNormal = new Vector3();
        _vertices = new Vertex[3];
        _vertices[0] = v0;
        _vertices[1] = v1;
        _vertices[2] = v2;
        _vertexData = new VertexData[3];
        _vertexData[0] = vd0;
        _vertexData[1] = vd1;
        _vertexData[2] = vd2;
        CalculateFaceNormal();
    }

    public void SetMaterial(Material material)
    {
        _material = material;
    }

    public void SetFlags(int flags)
    {
        _flags = flags;
    }

    public int GetFlags()
    {
        return _flags;
    }

    /// <summary>
    /// Returns the largest _depth16 of the three vertices, starting from 0. Depths 3, 7 and −2 give
    /// 7, and a face with all depths negative gives 0.
    /// </summary>
    public virtual int GetFurthestDepth()
    {
        var furthest = 0;
        if (_vertices[0]._depth16 > furthest)
        {
            furthest = _vertices[0]._depth16;
        }

        if (_vertices[1]._depth16 > furthest)
        {
            furthest = _vertices[1]._depth16;
        }

        if (_vertices[2]._depth16 > furthest)
        {
            furthest = _vertices[2]._depth16;
        }

        return furthest;
    }

    /// <summary>
    /// Copies the vector as given, without normalizing, unlike SetFaceNormal.
    /// </summary>
    public void SetFaceNormalFromVector(Vector3 normal)
    {
        _faceNormal.SetFromVector(normal);
    }

    public void SetFaceNormal(float x, float y, float z)
    {
        _faceNormal.Set(x, y, z);
        _faceNormal.Normalize();
    }

    /// <summary>
    /// Tests the sign of the dot product of (vertex 0 − v) and the normal. Example: normal (0, 0,
    /// 1), vertex 0 at z = 0 and v at z = 5 give −5, so the result is true, meaning the point lies
    /// on the side the normal points to.
    /// </summary>
    public virtual bool IsFacingPoint(Vector3 v)
    {
        var x = _vertices[0]._objectVertex._x;
        var y = _vertices[0]._objectVertex._y;
        var z = _vertices[0]._objectVertex._z;
        var dx = x - v._x;
        y -= v._y;
        z -= v._z;
        var dotX = dx * _faceNormal._x;
        y *= _faceNormal._y;
        z *= _faceNormal._z;
        return (dotX + y + z) < 0f;
    }

    /// <summary>
    /// The normal is (v1 − v2) × (v1 − v0), normalized. Swapping the vertex order reverses it,
    /// which flips the result of IsFacingPoint.
    /// </summary>
    public virtual void CalculateFaceNormal()
    {
        var a = new Vector3();
        var b = new Vector3();
        a.SetFromVector(_vertices[1]._objectVertex);
        a.Subtract(_vertices[2]._objectVertex);
        b.SetFromVector(_vertices[1]._objectVertex);
        b.Subtract(_vertices[0]._objectVertex);
        a.CrossProduct(b);
        _faceNormal.SetFromVector(a);
        _faceNormal.Normalize();
    }

    public virtual void Render()
    {
        // Only the low 8 bits of the face type select a case. Types 2, 6 and 11, and any value not
        // listed, draw nothing.
        switch (_material.GetFaceType() & 0xff)
        {
            default:
                break;
            case 1:
                SceneGraph._renderer.RenderSolidFace(this);
                break;
            case 3:
                SceneGraph._renderer.RenderSolidFaceBlended(this);
                break;
            case 4:
                SceneGraph._renderer.RenderBufferFlat(this, _material.GetTexture1());
                break;
            case 5:
                // Bit 1 is tested before bit 4, so flags of 5 render in perspective, never alpha.
                if ((_flags & 1) == 1)
                {
                    SceneGraph._renderer.RenderBufferPerspective(this, _material.GetTexture1());
                }
                else if ((_flags & FlagTransparent) == FlagTransparent)
                {
                    SceneGraph._renderer.RenderBufferAlpha(this, _material.GetTexture1());
                }
                else
                {
                    SceneGraph._renderer.RenderBufferFlat(this, _material.GetTexture1());
                }
                break;
            case 7:
                SceneGraph._renderer.RenderBufferBlended(this, _material.GetTexture1());
                break;
            case 8:
                SceneGraph._renderer.RenderBufferMapped(this, _material.GetTexture1(), _material.GetTexture2());
                break;
            case 9:
                // Overwrites the face's texture coordinates with the environment coordinates
                // before drawing. The original u and v are not kept.
                _vertexData[0]._u = _vertexData[0]._envU;
                _vertexData[0]._v = _vertexData[0]._envV;
                _vertexData[1]._u = _vertexData[1]._envU;
                _vertexData[1]._v = _vertexData[1]._envV;
                _vertexData[2]._u = _vertexData[2]._envU;
                _vertexData[2]._v = _vertexData[2]._envV;
                if ((_flags & 1) == 1)
                {
                    SceneGraph._renderer.RenderBufferPerspective(this, _material.GetTexture1());
                }
                else
                {
                    SceneGraph._renderer.RenderBufferFlat(this, _material.GetTexture1());
                }
                break;
            case 10:
                SceneGraph._renderer.RenderBufferBumped(this, _material.GetTexture1(), _material.GetNormalMap());
                break;
            case 12:
                SceneGraph._renderer.RenderBufferBumpedBlended(this, _material.GetTexture1(), _material.GetTexture2(), _material.GetNormalMap());
                break;
            // Type 13 makes the same call as type 12.
            case 13:
                SceneGraph._renderer.RenderBufferBumpedBlended(this, _material.GetTexture1(), _material.GetTexture2(), _material.GetNormalMap());
                break;
            case 2:
            case 6:
            case 11:
                break;
        }
    }

    public void DebugPrint()
    {
        System.Console.WriteLine("**FACE DATA**");
        System.Console.WriteLine("Vertices:");
        _vertices[0].DebugPrint();
        _vertices[1].DebugPrint();
        _vertices[2].DebugPrint();
        System.Console.WriteLine("Vertex data:");
        _vertexData[0].DebugPrint();
        _vertexData[1].DebugPrint();
        _vertexData[2].DebugPrint();
        System.Console.WriteLine("Face normal:");
        _faceNormal.DebugPrint();
    }

    public Vertex[] _vertices;
    public VertexData[] _vertexData;
    public Vector3 _faceNormal;
    public Face _nextFace;
    private Material _material;
    private int _flags;
}

}
