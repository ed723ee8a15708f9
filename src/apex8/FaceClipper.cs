/*
 * Clips a triangle against six clip planes and emits the pieces that survive as projected faces.
 * CalculateVertexFlags gives each input vertex one bit for each plane it lies outside. ClipFace
 * handles one plane bit per call. It drops the triangle, keeps it, or cuts it into one or two
 * smaller triangles, then recurses with the next lower bit. ClipEdge computes each intersection
 * point with its interpolated attributes and its flags for the planes still to come. Call
 * Initialize first, then SetFaceAttributes and CalculateVertexFlags, then ClipFace. Intermediate
 * vertices live in fixed pools indexed by the shared recursion depth _clipDepth.
 */
using GarvoVan.apex4;

namespace GarvoVan.apex8
{
    /// <summary>
    /// Class: FaceClipper
    /// Clips and renders clippable objects.
    /// </summary>
    public class FaceClipper
    {
        /// <summary>
        /// The pools have 64 slots. Each ClipFace call takes the next one and gives it back when it
        /// returns, so a slot stays in use only while the calls nested in it run.
        /// </summary>
        protected static int ClipPoolSize = 64;

        // Clip Flags
        protected static int ClipFlagNone = 0;
        /// <summary>
        /// Each plane flag is a single bit, so one int can hold all of a vertex's outside tests and
        /// ClipFace can test one plane with &amp;. Shifting right by one gives the next plane:
        /// starting from ClipFlagNearPlane the order is near, right, left, top, bottom, far, then
        /// 0, which emits the face.
        /// </summary>
        protected static int ClipFlagFarPlane = 1;
        protected static int ClipFlagBottom = 2;
        protected static int ClipFlagTop = 4;
        protected static int ClipFlagLeft = 8;
        protected static int ClipFlagRight = 16;
        protected static int ClipFlagNearPlane = 32;

        private ProjectionMatrix _projectionMatrix;
        private FaceBuffer _faceBuffer;
        private VertexArray _vertexArray;
        private VertexDataArray _vertexDataArray;
        private FaceArray _faceArray;
        /// <summary>
        /// Index of the pool slot owned by the ClipFace call now running, with -1 meaning none. It
        /// rises on entry and falls on every return, so it tracks the recursion depth.
        /// </summary>
        private int _clipDepth;
        /// <summary>
        /// Points made at depth d go into slot d and are read by calls at depth d+1 and deeper.
        /// Those calls use their own slots, so slot d is not overwritten while it is still being
        /// read.
        /// </summary>
        private Vertex[] _clipVertices1;
        private Vertex[] _clipVertices2;
        private VertexData[] _clipVertexData1;
        private VertexData[] _clipVertexData2;
        /// <summary>
        /// Held by reference and given to every face emitted until the next SetFaceAttributes call.
        /// </summary>
        private Vector3 _faceNormal;
        private Material _material;
        private int _shadingFlags;

        /// <summary>
        /// Constructor:
        /// Creates the pools of intermediate clip vertices.
        /// </summary>
        public FaceClipper()
        {
            // Every slot is filled up front, so ClipEdge writes into existing objects during
            // clipping.
            _clipVertices1 = new Vertex[64];
            _clipVertices2 = new Vertex[64];
            _clipVertexData1 = new VertexData[64];
            _clipVertexData2 = new VertexData[64];
            for (int i = 0; i < 64; i++)
            {
                _clipVertices1[i] = new Vertex();
                _clipVertices2[i] = new Vertex();
                _clipVertexData1[i] = new VertexData();
                _clipVertexData2[i] = new VertexData();
            }
        }

        /// <summary>
        /// Method: Initialize
        /// Sets the "global" information used for clipping.
        /// </summary>
        /// <param name="projectionMatrix">Projection matrix</param>
        /// <param name="faceBuffer">Face buffer</param>
        /// <param name="vertexArray">Vertex array</param>
        /// <param name="vertexDataArray">Vertex data array</param>
        /// <param name="faceArray">Face array</param>
        /// <param name="material">material of the emitted faces</param>
        public void Initialize(ProjectionMatrix projectionMatrix, FaceBuffer faceBuffer, VertexArray vertexArray, VertexDataArray vertexDataArray, FaceArray faceArray, Material material)
        {
            // Must run before CalculateVertexFlags or ClipFace, because both read the projection
            // matrix. The arrays and buffer stored here receive every surviving face.
            _projectionMatrix = projectionMatrix;
            _faceBuffer = faceBuffer;
            _vertexArray = vertexArray;
            _vertexDataArray = vertexDataArray;
            _faceArray = faceArray;
            _material = material;
        }

        /// <summary>
        /// Method: SetFaceAttributes
        /// Sets the shading parameters to be used for this object.
        /// </summary>
        /// <param name="flags">shaders flags</param>
        /// <param name="faceNormal">normal passed on to each emitted face</param>
        public void SetFaceAttributes(int flags, Vector3 faceNormal)
        {
            // Resetting to -1 makes the next top-level ClipFace call start at slot 0.
            _clipDepth = -1;
            _faceNormal = faceNormal;
            _shadingFlags = flags;
        }

        /// <summary>
        /// Method: CalculateVertexFlags  
        /// Calculate the flags for this vertex (currently rotated vertex)
        /// </summary>
        /// <param name="vertex">vertex</param>
        public void CalculateVertexFlags(Vertex vertex)
        {
            // The side planes are x = ±z and y = ±z. For example, (3, 0, 2) has x > z and so gets
            // ClipFlagRight.
            vertex._flags = 0;
            if (vertex._rotatedVertex._x > vertex._rotatedVertex._z)
            {
                vertex._flags += ClipFlagRight;
            }
            if (vertex._rotatedVertex._x < -vertex._rotatedVertex._z)
            {
                vertex._flags += ClipFlagLeft;
            }
            if (vertex._rotatedVertex._y > vertex._rotatedVertex._z)
            {
                vertex._flags += ClipFlagTop;
            }
            if (vertex._rotatedVertex._y < -vertex._rotatedVertex._z)
            {
                vertex._flags += ClipFlagBottom;
            }
            if (vertex._rotatedVertex._z > _projectionMatrix.GetClipSpaceFarPlane())
            {
                // Adds 1, which is the value of ClipFlagFarPlane.
                vertex._flags++;
            }
            if (vertex._rotatedVertex._z < _projectionMatrix.GetClipSpaceNearPlane())
            {
                vertex._flags = ClipFlagNearPlane;
            }
        }

        /// <summary>
        /// Method: ClipFace
        /// Recursive clips triangle to face boundary
        /// </summary>
        /// <param name="vertex1">vertex 1</param>
        /// <param name="vertex2">vertex 2</param>
        /// <param name="vertex3">vertex 3</param>
        /// <param name="data1">vertex data 1</param>
        /// <param name="data2">vertex data 2</param>
        /// <param name="data3">vertex data 3</param>
        /// <param name="plane">what plane to clip to</param>
        public void ClipFace(Vertex vertex1, Vertex vertex2, Vertex vertex3, VertexData data1, VertexData data2, VertexData data3, int plane)
        {
            // Claims this depth's pair of scratch vertices and data entries; a nested call takes
            // the next slot.
            _clipDepth++;
            Vertex clipVertex1 = _clipVertices1[_clipDepth];
            Vertex clipVertex2 = _clipVertices2[_clipDepth];
            VertexData clipData1 = _clipVertexData1[_clipDepth];
            VertexData clipData2 = _clipVertexData2[_clipDepth];
            if (plane == 0)
            {
                // Plane 0 means all planes are done. The output face is built from the vertices
                // and data entries returned by the arrays, not from the arguments, which may be
                // pool slots that later calls rewrite.
                Vertex vertex = _vertexArray.AddVertex(vertex1._rotatedVertex);
                Vertex vertexB = _vertexArray.AddVertex(vertex2._rotatedVertex);
                Vertex vertexC = _vertexArray.AddVertex(vertex3._rotatedVertex);
                // Projection happens only here, so all clip tests above work on the rotated,
                // unprojected coordinates.
                _projectionMatrix.ProjectVertex(vertex);
                _projectionMatrix.ProjectVertex(vertexB);
                _projectionMatrix.ProjectVertex(vertexC);
                Face face = _faceArray.AddFace(_material, vertex, vertexB, vertexC, _vertexDataArray.AddVertexData(data1), _vertexDataArray.AddVertexData(data2), _vertexDataArray.AddVertexData(data3), _faceNormal, _shadingFlags);
                // The new face is stored in the face array and also queued in the face buffer.
                _faceBuffer.AddFace(face);
                // Every exit path decrements the depth, which keeps the slot index in step with
                // the recursion.
                _clipDepth--;
                return;
            }
            // A set bit means that vertex is outside this plane. The branches cover all eight
            // in/out combinations, and every output triangle keeps the input's vertex order around
            // the triangle.
            if ((vertex1._flags & plane) != 0)
            {
                if ((vertex2._flags & plane) != 0)
                {
                    if ((vertex3._flags & plane) != 0)
                    {
                        // All three vertices are outside, so nothing is emitted.
                        _clipDepth--;
                        return;
                    }
                    // Only vertex3 is inside. Both edges leaving it are cut, which leaves one
                    // smaller triangle.
                    ClipEdge(plane, vertex3, vertex1, clipVertex1, data3, data1, clipData1);
                    ClipEdge(plane, vertex3, vertex2, clipVertex2, data3, data2, clipData2);
                    ClipFace(vertex3, clipVertex1, clipVertex2, data3, clipData1, clipData2, plane >> 1);
                    _clipDepth--;
                    return;
                }
                else if ((vertex3._flags & plane) != 0)
                {
                    // Only vertex2 is inside; it is handled the same way.
                    ClipEdge(plane, vertex2, vertex1, clipVertex1, data2, data1, clipData1);
                    ClipEdge(plane, vertex2, vertex3, clipVertex2, data2, data3, clipData2);
                    ClipFace(clipVertex1, vertex2, clipVertex2, clipData1, data2, clipData2, plane >> 1);
                    _clipDepth--;
                    return;
                }
                // Only vertex1 is outside. Cutting its two edges leaves a four-sided piece, which
                // is split into two triangles sharing clipVertex1. ClipEdge always receives the
                // inside vertex first.
                ClipEdge(plane, vertex2, vertex1, clipVertex1, data2, data1, clipData1);
                ClipEdge(plane, vertex3, vertex1, clipVertex2, data3, data1, clipData2);
                ClipFace(clipVertex1, vertex2, vertex3, clipData1, data2, data3, plane >> 1);
                ClipFace(clipVertex1, vertex3, clipVertex2, clipData1, data3, clipData2, plane >> 1);
                _clipDepth--;
                return;
            }
            else
            {
                if ((vertex2._flags & plane) != 0)
                {
                    if ((vertex3._flags & plane) != 0)
                    {
                        // Only vertex1 is inside, so one smaller triangle remains.
                        ClipEdge(plane, vertex1, vertex2, clipVertex1, data1, data2, clipData1);
                        ClipEdge(plane, vertex1, vertex3, clipVertex2, data1, data3, clipData2);
                        ClipFace(vertex1, clipVertex1, clipVertex2, data1, clipData1, clipData2, plane >> 1);
                        _clipDepth--;
                        return;
                    }
                    // Only vertex2 is outside. The remaining quad is split along the line from
                    // clipVertex1 to vertex3.
                    ClipEdge(plane, vertex1, vertex2, clipVertex1, data1, data2, clipData1);
                    ClipEdge(plane, vertex3, vertex2, clipVertex2, data3, data2, clipData2);
                    ClipFace(vertex1, clipVertex1, vertex3, data1, clipData1, data3, plane >> 1);
                    ClipFace(clipVertex1, clipVertex2, vertex3, clipData1, clipData2, data3, plane >> 1);
                    _clipDepth--;
                    return;
                }
                else
                {
                    if ((vertex3._flags & plane) != 0)
                    {
                        // Only vertex3 is outside. The quad is split along the line from
                        // clipVertex1 to vertex2.
                        ClipEdge(plane, vertex1, vertex3, clipVertex1, data1, data3, clipData1);
                        ClipEdge(plane, vertex2, vertex3, clipVertex2, data2, data3, clipData2);
                        ClipFace(clipVertex1, vertex1, vertex2, clipData1, data1, data2, plane >> 1);
                        ClipFace(clipVertex1, vertex2, clipVertex2, clipData1, data2, clipData2, plane >> 1);
                        _clipDepth--;
                        return;
                    }
                    // No vertex is outside, so the triangle passes unchanged to the next plane.
                    ClipFace(vertex1, vertex2, vertex3, data1, data2, data3, plane >> 1);
                    _clipDepth--;
                    return;
                }
            }
        }

        /// <summary>
        /// Method: ClipEdge
        /// Clips a line to the clip plane, stores the result in the destination vertex and vertex data.
        /// </summary>
        /// <param name="plane">clip plane</param>
        /// <param name="source1">source vertex 1</param>
        /// <param name="source2">source vertex 2</param>
        /// <param name="destination">destination vertex</param>
        /// <param name="sourceData1">source vertex data 1</param>
        /// <param name="sourceData2">source vertex data 2</param>
        /// <param name="destinationData">destination vertex data</param>
        private void ClipEdge(int plane, Vertex source1, Vertex source2, Vertex destination, VertexData sourceData1, VertexData sourceData2, VertexData destinationData)
        {
            // Each case gives a signed distance that is zero on the plane and has opposite signs
            // on its two sides, for example z + x for the left plane x = -z.
            float distance1 = 0f;
            float distance2 = 0f;
            switch (plane)
            {
                case 32:
                    distance1 = source1._rotatedVertex._z - _projectionMatrix.GetClipSpaceNearPlane();
                    distance2 = source2._rotatedVertex._z - _projectionMatrix.GetClipSpaceNearPlane();
                    break;
                case 1:
                    distance1 = source1._rotatedVertex._z - _projectionMatrix.GetClipSpaceFarPlane();
                    distance2 = source2._rotatedVertex._z - _projectionMatrix.GetClipSpaceFarPlane();
                    break;
                case 8:
                    distance1 = source1._rotatedVertex._z + source1._rotatedVertex._x;
                    distance2 = source2._rotatedVertex._z + source2._rotatedVertex._x;
                    break;
                case 16:
                    distance1 = source1._rotatedVertex._z - source1._rotatedVertex._x;
                    distance2 = source2._rotatedVertex._z - source2._rotatedVertex._x;
                    break;
                case 4:
                    distance1 = source1._rotatedVertex._z - source1._rotatedVertex._y;
                    distance2 = source2._rotatedVertex._z - source2._rotatedVertex._y;
                    break;
                case 2:
                    distance1 = source1._rotatedVertex._z + source1._rotatedVertex._y;
                    distance2 = source2._rotatedVertex._z + source2._rotatedVertex._y;
                    break;
            }
            // t is where the distance reaches zero along the edge from source1 to source2. For a
            // near plane at 1 and z values 3 and -1, the distances are 2 and -2, so t = 0.5 and
            // the new z is 1, which lies on the plane.
            float t = distance1 / (distance1 - distance2);
            float oneMinusT = 1f - t;

            // Position, texture coordinates, environment coordinates and light color are all
            // blended with the same t, so they stay consistent along the edge.
            destination._rotatedVertex._x = t * source2._rotatedVertex._x + oneMinusT * source1._rotatedVertex._x;
            destination._rotatedVertex._y = t * source2._rotatedVertex._y + oneMinusT * source1._rotatedVertex._y;
            destination._rotatedVertex._z = t * source2._rotatedVertex._z + oneMinusT * source1._rotatedVertex._z;
            destination._flags = 0;
            destinationData._u = t * sourceData2._u + oneMinusT * sourceData1._u;
            destinationData._v = t * sourceData2._v + oneMinusT * sourceData1._v;
            // Environment coordinates are ints, so the blended value is truncated toward zero.
            destinationData._envU = (int)(t * sourceData2._envU + oneMinusT * sourceData1._envU);
            destinationData._envV = (int)(t * sourceData2._envV + oneMinusT * sourceData1._envV);
            destinationData._lightColor._x = t * sourceData2._lightColor._x + oneMinusT * sourceData1._lightColor._x;
            destinationData._lightColor._y = t * sourceData2._lightColor._y + oneMinusT * sourceData1._lightColor._y;
            destinationData._lightColor._z = t * sourceData2._lightColor._z + oneMinusT * sourceData1._lightColor._z;

            // The new vertex only needs flags for the planes that are still to be clipped against.
            if (plane != ClipFlagNearPlane && plane != ClipFlagRight && plane != ClipFlagLeft && plane != ClipFlagTop && plane != ClipFlagBottom)
            {
                // Only emission follows the far plane, so the flags stay 0 here.
                return;
            }
            // plane > ClipFlagRight holds only while clipping the near plane, so the right bit is
            // set only then. In the same way, each lower bit is tested only for planes above it.
            if (plane > ClipFlagRight && destination._rotatedVertex._x > destination._rotatedVertex._z)
            {
                destination._flags |= ClipFlagRight;
            }
            if (plane > ClipFlagLeft && destination._rotatedVertex._x < -destination._rotatedVertex._z)
            {
                destination._flags |= ClipFlagLeft;
            }
            if (plane > ClipFlagTop && destination._rotatedVertex._y > destination._rotatedVertex._z)
            {
                destination._flags |= ClipFlagTop;
            }
            if (plane > ClipFlagBottom && destination._rotatedVertex._y < -destination._rotatedVertex._z)
            {
                destination._flags |= ClipFlagBottom;
            }
            // The far plane comes last in the order, so its bit is computed for every plane that
            // passes the check above.
            if (destination._rotatedVertex._z > _projectionMatrix.GetClipSpaceFarPlane())
            {
                destination._flags |= ClipFlagFarPlane;
            }
        }
    }
}
