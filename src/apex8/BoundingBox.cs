using GarvoVan.apex4;

namespace GarvoVan.apex8
{
    /// <summary>
    /// Class: BoundingBox
    /// Class that defines a 3D bounding box defined by the vertices provided when it's created.
    /// </summary>
    public class BoundingBox
    {
        /// <summary>
        /// Scratch vector reused by every TestClipStatus call, so one box must not be tested from
        /// two threads at once.
        /// </summary>
        private Vector3 _workPoint;
        /// <summary>
        /// Eight corners in object space, fixed at construction. Bit 0 of the index selects max X,
        /// bit 1 max Y and bit 2 max Z.
        /// </summary>
        private Vector3[] _cubePoints;

        /// <summary>
        /// Constructor: BoundingBox
        /// Constructor for the <c>BoundingBox</c> object. This constructor accepts the vertices
        /// for an object, calculates its bounding box, then stores the corner points
        /// for the rest of the life of the object.
        /// </summary>
        /// <param name="vertexCount">Number of vertices on this object</param>
        /// <param name="vertexBuffer">Vertices of the object</param>
        public BoundingBox(int vertexCount, Vertex[] vertexBuffer)
        {
            // Calculate bounding box parameters.
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float minZ = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            float maxZ = float.MinValue;
            // Only the first vertexCount entries are read, so vertexBuffer must hold at least that
            // many. A count of zero leaves the starting values as the box.
            for (int i = 0; i < vertexCount; i++)
            {
                if (vertexBuffer[i]._objectVertex._x < minX)
                {
                    minX = vertexBuffer[i]._objectVertex._x;
                }
                if (vertexBuffer[i]._objectVertex._x > maxX)
                {
                    maxX = vertexBuffer[i]._objectVertex._x;
                }
                if (vertexBuffer[i]._objectVertex._y < minY)
                {
                    minY = vertexBuffer[i]._objectVertex._y;
                }
                if (vertexBuffer[i]._objectVertex._y > maxY)
                {
                    maxY = vertexBuffer[i]._objectVertex._y;
                }
                if (vertexBuffer[i]._objectVertex._z < minZ)
                {
                    minZ = vertexBuffer[i]._objectVertex._z;
                }
                if (vertexBuffer[i]._objectVertex._z > maxZ)
                {
                    maxZ = vertexBuffer[i]._objectVertex._z;
                }
            }

            // Create the 8x3 array of points required to describe the bounding box to the calling routine.
            _cubePoints = new Vector3[8];
            _cubePoints[0] = new Vector3(minX, minY, minZ);
            _cubePoints[1] = new Vector3(maxX, minY, minZ);
            _cubePoints[2] = new Vector3(minX, maxY, minZ);
            _cubePoints[3] = new Vector3(maxX, maxY, minZ);
            _cubePoints[4] = new Vector3(minX, minY, maxZ);
            _cubePoints[5] = new Vector3(maxX, minY, maxZ);
            _cubePoints[6] = new Vector3(minX, maxY, maxZ);
            _cubePoints[7] = new Vector3(maxX, maxY, maxZ);

            // Create a live point for math calculations
            _workPoint = new Vector3();
        }

        /// <summary>
        /// Method: TestClipStatus
        /// Test the bounding box against a projection matrix.
        /// InsideStatus meaning the box is entirely inside the boundaries of the view frustrum.
        /// PartialStatus meaning the box overlaps the edge of the view frustrum. OutsideStatus
        /// meaning the box is entirely outside the edge of the view frustrum.
        /// This test is conservative meaning that if part of the bounding box touches some
        /// frustrum, the caller will get a PartialStatus response not knowing if a face
        /// inside the box really is partially clipped.
        /// </summary>
        /// <param name="projectionMatrix">Projection matrix</param>
        /// <returns>clip status of the box</returns>
        public int TestClipStatus(ProjectionMatrix projectionMatrix)
        {
            // All bits start set so the first corner's flags pass through the AND unchanged. A bit
            // that survives means every corner is outside that same plane.
            int allFlags = ~0;
            int anyFlags = 0;
            for (int corner = 0; corner < 8; corner++)
            {
                _workPoint.SetFromVector(_cubePoints[corner]);
                _workPoint.TransformByMatrix4x4(projectionMatrix);
                // Same plane tests as the face clipper, but with different bit values: 1 right, 2
                // left, 4 top, 8 bottom, 16 far, 32 near.
                int flags = 0;
                if (_workPoint._x > _workPoint._z)
                {
                    flags++;
                }
                if (_workPoint._x < -_workPoint._z)
                {
                    flags += 2;
                }
                if (_workPoint._y > _workPoint._z)
                {
                    flags += 4;
                }
                if (_workPoint._y < -_workPoint._z)
                {
                    flags += 8;
                }
                if (_workPoint._z > projectionMatrix.GetClipSpaceFarPlane())
                {
                    flags += 16;
                }
                if (_workPoint._z < projectionMatrix.GetClipSpaceNearPlane())
                {
                    flags += 32;
                }
                allFlags &= flags;
                anyFlags |= flags;
            }
            // If every corner lies outside one common plane, the whole box is outside. Corners
            // outside different planes can still straddle the frustum, so that case falls through
            // to partial.
            if (allFlags != 0)
            {
                return BoundingBox.OutsideStatus;
            }
            // Some corner is outside some plane, so the box is treated as crossing an edge.
            if (anyFlags != 0)
            {
                return BoundingBox.PartialStatus;
            }
            return BoundingBox.InsideStatus;
        }

        /// <summary>
        /// Method: DebugPrint
        /// Prints a text version of the bounding box.
        /// </summary>
        public void DebugPrint()
        {
            for (int i = 0; i < 8; i++)
            {
                _cubePoints[i].DebugPrint();
            }
        }

        // Bounding box return codes for TestClipStatus
        public static int InsideStatus = 0;
        public static int PartialStatus = 1;
        public static int OutsideStatus = 2;
    }
}
