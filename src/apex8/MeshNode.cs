/*
 * Draws a triangle mesh through the scene graph. ProcessNode passes world position and rotation to
 * the children, configures the shared projection matrix, resets the per-frame clip output arrays
 * and tests the bounding box. Unless the box is fully outside, TransformFacesToBuffer lights,
 * culls, clips or projects each face and adds it to the current face buffer. Faces that straddle
 * the view volume go to the shared clipper, which is given this node's arrays. Subclasses override
 * TransformFacesToBuffer or ProcessNode and reuse the arrays and the static view fields.
 */
namespace GarvoVan.apex8
{
    public class MeshNode :  SceneGraphNode
    {
        protected VertexArray _vertexArray;
        
        protected VertexDataArray _vertexDataArray;
        
        protected FaceArray _faceArray;
        
        protected BoundingBox _boundingBox;
        
        /// <summary>
        /// Scratch values shared by every mesh node; they are overwritten on each
        /// TransformFacesToBuffer call.
        /// </summary>
        protected static GarvoVan.apex4.Vector3 ViewDirection = new GarvoVan.apex4.Vector3();
        
        protected static GarvoVan.apex4.Quaternion ViewRotation = new GarvoVan.apex4.Quaternion();

        public TriMeshData _triMeshData;
        
        public void SetTexture(GarvoVan.apex10.ImagePixelBuffer texture)
        {
            _triMeshData.ApplyTexture(texture);
        }
        
        public MeshNode(TriMeshData meshData) : base(new GarvoVan.apex4.Vector3(), new GarvoVan.apex4.Quaternion())
        {
            Initialize(meshData);
        }
        
        public MeshNode(GarvoVan.apex4.Vector3 position, GarvoVan.apex4.Quaternion rotation, TriMeshData meshData) : base(position, rotation)
        {
            Initialize(meshData);
        }
        
        private void Initialize(TriMeshData meshData)
        {
            _triMeshData = meshData;
            int vertexCount = _triMeshData._vertices.Length;
            _boundingBox = new BoundingBox(vertexCount, _triMeshData._vertices);
            // Sizing example: 400 faces give a face capacity of 100 growing by 50, and a vertex
            // capacity of 300 growing by 150, which is three per face.
            int faceCapacity = _triMeshData._faceCount / 4;
            _faceArray = new FaceArray(faceCapacity, faceCapacity / 2);
            int vertexCapacity = faceCapacity * 3;
            int vertexGrowth = faceCapacity / 2 * 3;
            _vertexArray = new VertexArray(vertexCapacity, vertexGrowth);
            _vertexDataArray = new VertexDataArray(vertexCapacity, vertexGrowth);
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
            // These are cleared every frame before the clip test because they are the arrays
            // handed to the clipper below.
            _faceArray.Clear();
            _vertexArray.Clear();
            _vertexDataArray.Clear();
            int clipStatus = _boundingBox.TestClipStatus(matrix);
            if (clipStatus == BoundingBox.OutsideStatus)
            {
                return;
            }
            TransformFacesToBuffer(RenderContext.Current.GetFaceBuffer(), matrix, clipStatus);
        }
        
        public override void TransformFacesToBuffer(FaceBuffer faceBuffer, ProjectionMatrix matrix, int clipStatus)
        {
            // Bit 512 of the material face type turns lighting off; otherwise the light positions
            // are first brought into this mesh's frame.
            if ((_triMeshData.GetMaterialFaceType() & 512) != 512)
            {
                SoftBody.UpdateLights(this);
            }
            RenderContext.Clipper.Initialize(matrix, faceBuffer, _vertexArray, _vertexDataArray, _faceArray, _triMeshData.GetMaterial());
            // Rotating the world position by the inverse world rotation and negating it gives the
            // world origin in mesh-local coordinates, which is the point each face is tested
            // against.
            ViewDirection.SetFromVector(worldPosition);
            worldRotation.GetInverseInto(ViewRotation);
            ViewDirection.RotateByQuaternion(ViewRotation);
            ViewDirection.Negate();
            Face[] faces = _triMeshData._faces;
            for (int index = 0; index < _triMeshData._faceCount; index++)
            {
                Face face = faces[index];
                // With bit 256 set, every face is drawn regardless of which way it faces.
                if ((_triMeshData.GetMaterialFaceType() & 256) == 256 || face.IsFacingPoint(ViewDirection))
                {
                    if ((_triMeshData.GetMaterialFaceType() & 512) != 512)
                    {
                        SoftBody.ComputeVertexLighting(face);
                    }
                    if (clipStatus == BoundingBox.PartialStatus)
                    {
                        matrix.TransformVertexAndCalcFlags(face._vertices[0]);
                        matrix.TransformVertexAndCalcFlags(face._vertices[1]);
                        matrix.TransformVertexAndCalcFlags(face._vertices[2]);
                        // If all three outcodes share a bit, the triangle lies wholly outside one
                        // boundary, so the continue below drops it.
                        if ((face._vertices[0]._flags & face._vertices[1]._flags & face._vertices[2]._flags) == 0)
                        {
                            // Some bits are set but none is common, so the triangle crosses a
                            // boundary and the clipper produces output in place of the face
                            // itself.
                            if ((face._vertices[0]._flags | face._vertices[1]._flags | face._vertices[2]._flags) != 0)
                            {
                                RenderContext.Clipper.SetFaceAttributes(face.GetFlags(), face._faceNormal);
                                RenderContext.Clipper.ClipFace(face._vertices[0], face._vertices[1], face._vertices[2], face._vertexData[0], face._vertexData[1], face._vertexData[2], 32);
                                continue;
                            }
                            matrix.ProjectVertex(face._vertices[0]);
                            matrix.ProjectVertex(face._vertices[1]);
                            matrix.ProjectVertex(face._vertices[2]);
                            faceBuffer.AddFace(face);
                        }
                        continue;
                    }
                    // With the box fully inside no flags are needed, so each vertex is transformed
                    // and projected in one step.
                    matrix.TransformAndProjectVertex(face._vertices[0]);
                    matrix.TransformAndProjectVertex(face._vertices[1]);
                    matrix.TransformAndProjectVertex(face._vertices[2]);
                    faceBuffer.AddFace(face);
                }
            }
        }
    }
}
