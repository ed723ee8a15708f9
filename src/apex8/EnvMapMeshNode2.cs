/*
 * A mesh node that, each frame it is visible, derives environment-map texture coordinates from its
 * vertex normals turned by the node's world rotation. The constructors scale the mesh's
 * vertex-data normals once by half the normal map's width. ProcessNode then places the node,
 * processes its children, tests the bounding box against the shared projection matrix and, unless
 * the box is outside, fills the env coordinates and sends the faces to the current face buffer.
 */
using GarvoVan.apex10;
namespace GarvoVan.apex8
{
    public class EnvMapMeshNode2 : MeshNode
    {
        private apex4.Matrix44f _envRotation;

        public EnvMapMeshNode2(TriMeshData meshData) : base(meshData)
        {
            InitEnvMap();
        }

        public EnvMapMeshNode2(apex4.Vector3 position, apex4.Quaternion rotation, TriMeshData meshData) : base(position, rotation, meshData)
        {
            InitEnvMap();
        }

        private void InitEnvMap()
        {
            // Scaling happens in place on the shared TriMeshData, so every node built on the same
            // mesh data scales its normals again.
            NormalMapImage normalMap = _triMeshData.GetNormalMap();
            if (normalMap._width != normalMap._height)
            {
                System.Console.WriteLine("Warning - your UV mapping will look funny if the width and height of the texture is not equal!");
            }
            for (int i = 0; i < _triMeshData._vertexDataCount; i++)
            {
                _triMeshData._vertexData[i]._normal.Scale(_triMeshData.GetNormalMap()._width / 2);
            }
            _envRotation = new apex4.Matrix44f();
        }

        public override void ProcessNode(apex4.Vector3 position, apex4.Quaternion rotation)
        {
            // World position is the local position rotated by the parent rotation plus the parent
            // position; world rotation starts from the local rotation and is then multiplied by
            // the parent rotation.
            worldPosition.SetFromVector(localPosition);
            worldPosition.RotateByQuaternion(rotation);
            worldPosition.Add(position);
            worldRotation.SetFromQuat(localRotation);
            worldRotation.Multiply(rotation);
            ProjectionMatrix matrix;
            int visibility;
            // Children run before this node's own visibility test, so a node culled below still
            // has its children processed.
            for (SceneGraphNode child = GetFirstChild(); child != null; child = child.GetNextSibling())
            {
                child.ProcessNode(worldPosition, worldRotation);
            }
            // The static projection matrix is shared by all nodes. SetDimensions resets it to
            // identity and bumps the transform hash, which makes vertex results cached for any
            // earlier node stale.
            matrix = RenderContext._projectionMatrix;
            matrix.SetDimensions(RenderContext.Current.GetWidth(), RenderContext.Current.GetHeight());
            matrix.MultiplyByQuaternion(worldRotation);
            matrix.Translate(worldPosition);
            matrix.ConvertToProjectionMatrix();
            visibility = _boundingBox.TestClipStatus(matrix);
            if (visibility == BoundingBox.OutsideStatus)
            {
                return;
            }
            CalcEnvMapTexCoordinates();
            TransformFacesToBuffer(RenderContext.Current.GetFaceBuffer(), matrix, visibility);
        }

        private void CalcEnvMapTexCoordinates()
        {
            _envRotation.SetIdentity();
            _envRotation.MultiplyByQuaternion(worldRotation);
            // The offset centres the result on the first texture: for a 256-wide texture and
            // normals scaled by 128, a scaled component from -128 to 128 maps to -1 to 255. The
            // normal scale comes from the normal map, the offset from texture1.
            int offset = _triMeshData.GetTexture1()._width / 2 - 1;
            for (int i = 0; i < _triMeshData._vertexDataCount; i++)
            {
                _triMeshData._vertexData[i]._envU = (int)(_triMeshData._vertexData[i]._normal._x * _envRotation.Elements[0, 0] + _triMeshData._vertexData[i]._normal._y * _envRotation.Elements[1, 0] + _triMeshData._vertexData[i]._normal._z * _envRotation.Elements[2, 0] + _envRotation.Elements[3, 0] + offset);
                _triMeshData._vertexData[i]._envV = (int)(_triMeshData._vertexData[i]._normal._x * _envRotation.Elements[0, 1] + _triMeshData._vertexData[i]._normal._y * _envRotation.Elements[1, 1] + _triMeshData._vertexData[i]._normal._z * _envRotation.Elements[2, 1] + _envRotation.Elements[3, 1] + offset);
            }
        }
    }
}
