/*
 * Mesh node that replaces lighting with a colour field. Eight corner colours drift toward random
 * targets over a random number of frames, and each fully visible vertex's colour is blended from
 * them using its screen position and camera depth. TransformFacesToBuffer advances the colours
 * once per call, then culls, clips or projects faces like MeshNode, but without the two-sided bit
 * or lighting. Vertices of faces that go through the clip path keep the colour they last received.
 */
using GarvoVan.apex4;

namespace GarvoVan.apex8
{
    /// <summary>
    /// Mesh whose vertex _lightColor values are blended from eight drifting corner colours instead of
    /// being lit.
    /// </summary>
    public class WobbleMeshNode : MeshNode
    {
        /// <summary>
        /// Both counters start at 0, so the first UpdateColors call picks new targets instead of
        /// stepping.
        /// </summary>
        private int _frame;
        
        private int _frameCount;
        
        private Tuple3[] _colors;
        
        private Tuple3[] _targetColors;
        
        /// <summary>
        /// Per-frame increments that move each colour to its target in _frameCount steps, up to
        /// float rounding.
        /// </summary>
        private Tuple3[] _colorSteps;
        
        public WobbleMeshNode(TriMeshData meshData) : base(meshData)
        {
            InitializeColors();
        }
        
        public WobbleMeshNode(GarvoVan.apex4.Vector3 position, GarvoVan.apex4.Quaternion rotation, TriMeshData meshData) : base(position, rotation, meshData)
        {
            InitializeColors();
        }
        
        private void InitializeColors()
        {
            _colors = new Tuple3[8];
            _targetColors = new Tuple3[8];
            _colorSteps = new Tuple3[8];
            for (int index = 0; index < 8; index++)
            {
                _colors[index] = new Tuple3(0f, 0f, 0f);
                _targetColors[index] = new Tuple3(0f, 0f, 0f);
                _colorSteps[index] = new Tuple3(0f, 0f, 0f);
            }
        }
        
        public override void TransformFacesToBuffer(FaceBuffer faceBuffer, ProjectionMatrix matrix, int clipStatus)
        {
            UpdateColors();
            RenderContext.Clipper.Initialize(matrix, faceBuffer, _vertexArray, _vertexDataArray, _faceArray, _triMeshData.GetMaterial());
            ViewDirection.SetFromVector(worldPosition);
            worldRotation.GetInverseInto(ViewRotation);
            ViewDirection.RotateByQuaternion(ViewRotation);
            ViewDirection.Negate();
            Face[] faces = _triMeshData._faces;
            for (int index = 0; index < _triMeshData._faceCount; index++)
            {
                Face face = faces[index];
                // Unlike MeshNode, every face is tested for facing, and no lighting is computed.
                if (face.IsFacingPoint(ViewDirection))
                {
                    if (clipStatus == BoundingBox.PartialStatus)
                    {
                        matrix.TransformVertexAndCalcFlags(face._vertices[0]);
                        matrix.TransformVertexAndCalcFlags(face._vertices[1]);
                        matrix.TransformVertexAndCalcFlags(face._vertices[2]);
                        if ((face._vertices[0]._flags & face._vertices[1]._flags & face._vertices[2]._flags) == 0)
                        {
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
                    // The colour is refreshed only when TransformAndProjectVertex returns true.
                    // Otherwise the vertex keeps its previous _lightColor.
                    if (matrix.TransformAndProjectVertex(face._vertices[0]))
                    {
                        // The weights are the projected x and y divided by 256 and the rotated z
                        // times 6.5. They are not clamped, so values outside 0..1 extrapolate past
                        // the corner colours. Example: a projected x of 128 gives 0.5, an even mix
                        // of each colour pair.
                        float x0 = face._vertices[0]._projectedX / 256f;
                        float y0 = face._vertices[0]._projectedY / 256f;
                        float z0 = face._vertices[0]._rotatedVertex._z * 6.5f;
                        InterpolateColor(x0, y0, z0, face._vertexData[0]);
                    }
                    if (matrix.TransformAndProjectVertex(face._vertices[1]))
                    {
                        float x1 = face._vertices[1]._projectedX / 256f;
                        float y1 = face._vertices[1]._projectedY / 256f;
                        float z1 = face._vertices[1]._rotatedVertex._z * 6.5f;
                        InterpolateColor(x1, y1, z1, face._vertexData[1]);
                    }
                    if (matrix.TransformAndProjectVertex(face._vertices[2]))
                    {
                        float x2 = face._vertices[2]._projectedX / 256f;
                        float y2 = face._vertices[2]._projectedY / 256f;
                        float z2 = face._vertices[2]._rotatedVertex._z * 6.5f;
                        InterpolateColor(x2, y2, z2, face._vertexData[2]);
                    }
                    faceBuffer.AddFace(face);
                }
            }
        }
        
        /// <summary>
        /// Trilinear blend: x weights the even colour of each pair against the odd one, y weights
        /// pair 0-1 against 2-3 and pair 4-5 against 6-7, and z weights the front result against
        /// the back. All weights at 1 give colour 0; all at 0 give colour 7.
        /// </summary>
        private void InterpolateColor(float x, float y, float z, VertexData vertexData)
        {
            float inverseX = 1f - x;
            float inverseY = 1f - y;
            float inverseZ = 1f - z;
            float edge01X = x * _colors[0]._x + inverseX * _colors[1]._x;
            float edge01Y = x * _colors[0]._y + inverseX * _colors[1]._y;
            float edge01Z = x * _colors[0]._z + inverseX * _colors[1]._z;
            float edge23X = x * _colors[2]._x + inverseX * _colors[3]._x;
            float edge23Y = x * _colors[2]._y + inverseX * _colors[3]._y;
            float edge23Z = x * _colors[2]._z + inverseX * _colors[3]._z;
            float edge45X = x * _colors[4]._x + inverseX * _colors[5]._x;
            float edge45Y = x * _colors[4]._y + inverseX * _colors[5]._y;
            float edge45Z = x * _colors[4]._z + inverseX * _colors[5]._z;
            float edge67X = x * _colors[6]._x + inverseX * _colors[7]._x;
            float edge67Y = x * _colors[6]._y + inverseX * _colors[7]._y;
            float edge67Z = x * _colors[6]._z + inverseX * _colors[7]._z;
            float frontX = y * edge01X + inverseY * edge23X;
            float frontY = y * edge01Y + inverseY * edge23Y;
            float frontZ = y * edge01Z + inverseY * edge23Z;
            float backX = y * edge45X + inverseY * edge67X;
            float backY = y * edge45Y + inverseY * edge67Y;
            float backZ = y * edge45Z + inverseY * edge67Z;
            vertexData._lightColor._x = z * frontX + inverseZ * backX;
            vertexData._lightColor._y = z * frontY + inverseZ * backY;
            vertexData._lightColor._z = z * frontZ + inverseZ * backZ;
        }
        
        private void UpdateColors()
        {
            // The frame count is 5 plus the truncated value of 32 times a random number, and it is
            // recomputed along with the targets and steps. The call that picks new targets does
            // not move the colours, so one cycle spans _frameCount + 1 calls.
            if (_frame == _frameCount)
            {
                _frameCount = (int) (Program.MathRandom() * 32) + 5;
                _frame = 0;
                for (int index = 0; index < 8; index++)
                {
                    _targetColors[index]._x = Program.MathRandom();
                    _targetColors[index]._y = Program.MathRandom();
                    _targetColors[index]._z = Program.MathRandom();
                    // Example: going from 0.2 to a target of 0.7 over 10 frames gives a step of
                    // 0.05, which reaches 0.7 after the tenth increment.
                    _colorSteps[index]._x = (_targetColors[index]._x - _colors[index]._x) / _frameCount;
                    _colorSteps[index]._y = (_targetColors[index]._y - _colors[index]._y) / _frameCount;
                    _colorSteps[index]._z = (_targetColors[index]._z - _colors[index]._z) / _frameCount;
                }
            }
            else
            {
                for (int index = 0; index < 8; index++)
                {
                    _colors[index]._x += _colorSteps[index]._x;
                    _colors[index]._y += _colorSteps[index]._y;
                    _colors[index]._z += _colorSteps[index]._z;
                }
                _frame++;
            }
        }
    }
}
