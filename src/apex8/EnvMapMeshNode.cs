/*
 * Mesh node that also writes per-vertex environment-map coordinates each frame, taken from its
 * vertex normals turned by the node's world rotation. Construction scales the normals in place by
 * half the texture width. ProcessNode repeats the base mesh pipeline but fills _envU and _envV
 * after the bounding-box test and before the faces are transformed, so vertex data that the
 * clipper copies carries the new values.
 */
using System;

namespace GarvoVan.apex8
{
    public class EnvMapMeshNode : MeshNode
    {
        private GarvoVan.apex4.Matrix44f _rotationMatrix;
        
        public EnvMapMeshNode(TriMeshData meshData) : base(meshData)
        {
            InitializeEnvironmentMap();
        }
        
        public EnvMapMeshNode(GarvoVan.apex4.Vector3 position, GarvoVan.apex4.Quaternion rotation, TriMeshData meshData) : base(position, rotation, meshData)
        {
            InitializeEnvironmentMap();
        }
        
        private void InitializeEnvironmentMap()
        {
            // U and V both use the width for scale and centre, so a non-square texture only
            // produces a warning and is not rejected.
            if (_triMeshData.GetTexture1()._width != _triMeshData.GetTexture1()._height)
            {
                Console.WriteLine("Warning - your UV mapping will look funny if the width and height of the texture is not equal!");
            }
            for (int index = 0; index < _triMeshData._vertexDataCount; index++)
            {
                // Scales the normals of the shared TriMeshData in place, once per construction;
                // the later envU/envV arithmetic relies on them already being in texel units.
                _triMeshData._vertexData[index]._normal.Scale(_triMeshData.GetTexture1()._width / 2);
            }
            _rotationMatrix = new GarvoVan.apex4.Matrix44f();
        }
        
        public override void ProcessNode(GarvoVan.apex4.Vector3 parentPosition, GarvoVan.apex4.Quaternion parentRotation)
        {
            worldPosition.SetFromVector(localPosition);
            worldPosition.RotateByQuaternion(parentRotation);
            worldPosition.Add(parentPosition);
            worldRotation.SetFromQuat(localRotation);
            worldRotation.Multiply(parentRotation);
            SceneGraphNode child = GetFirstChild();
            for (; child != null; )
            {
                child.ProcessNode(worldPosition, worldRotation);
                child = child.GetNextSibling();
            }
            ProjectionMatrix matrix;
            (matrix = RenderContext._projectionMatrix).SetDimensions(RenderContext.Current.GetWidth(), RenderContext.Current.GetHeight());
            matrix.MultiplyByQuaternion(worldRotation);
            matrix.Translate(worldPosition);
            matrix.ConvertToProjectionMatrix();
            _faceArray.Clear();
            _vertexArray.Clear();
            _vertexDataArray.Clear();
            int clipStatus = _boundingBox.TestClipStatus(matrix);
            // A fully outside box returns after the arrays have been cleared, so no faces remain
            // from the previous frame and no coordinates are computed.
            if (clipStatus == BoundingBox.OutsideStatus)
            {
                return;
            }
            CalculateEnvMapTexCoordinates();
            TransformFacesToBuffer(RenderContext.Current.GetFaceBuffer(), matrix, clipStatus);
        }
        
        private void CalculateEnvMapTexCoordinates()
        {
            _rotationMatrix.SetIdentity();
            _rotationMatrix.MultiplyByQuaternion(worldRotation);
            // Example with a 128-wide texture: the normals were scaled by 64 and center is 63, so
            // a component of 64 rotated onto the axis gives 127, and a zero component gives 63.
            int center = _triMeshData.GetTexture1()._width / 2 - 1;
            for (int index = 0; index < _triMeshData._vertexDataCount; index++)
            {
                _triMeshData._vertexData[index]._envU = (int) (_triMeshData._vertexData[index]._normal._x * _rotationMatrix.Elements[0, 0] + _triMeshData._vertexData[index]._normal._y * _rotationMatrix.Elements[1, 0] + _triMeshData._vertexData[index]._normal._z * _rotationMatrix.Elements[2, 0] + _rotationMatrix.Elements[3, 0] + center);
                _triMeshData._vertexData[index]._envV = (int) (_triMeshData._vertexData[index]._normal._x * _rotationMatrix.Elements[0, 1] + _triMeshData._vertexData[index]._normal._y * _rotationMatrix.Elements[1, 1] + _triMeshData._vertexData[index]._normal._z * _rotationMatrix.Elements[2, 1] + _rotationMatrix.Elements[3, 1] + center);
            }
        }
    }
}
