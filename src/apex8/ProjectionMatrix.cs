/*
 * A 4x4 matrix that carries the camera's perspective constants and turns object-space vertices
 * into screen pixels and 16-bit depth. EnvMapMeshNode2, for example, calls SetDimensions, which
 * resets the matrix to identity and bumps the static transform hash, then adds its rotation and
 * translation and calls ConvertToProjectionMatrix to apply the perspective scales. The transform
 * and project methods then fill a Vertex's cached fields. They skip any vertex whose stored hash
 * already matches, so a vertex shared by several faces is worked out once per node.
 */
using GarvoVan.apex4;
namespace GarvoVan.apex8
{
    public class ProjectionMatrix : Matrix44f
    {
        private float _clipSpaceNearPlane;
        private float _clipSpaceFarPlane;
        private float _scaleY;
        private float _scaleX;
        private float _depthScale;
        private float _depthRange;
        public float _centerX;
        public float _centerY;
        /// <summary>
        /// Static, so one counter serves every ProjectionMatrix and every Vertex compares against
        /// it.
        /// </summary>
        public static int _transformHash;

        /// <summary>
        /// FOV is in radians, as Math.Tan takes it. Example: near 1, far 100, FOV pi/2 and aspect
        /// 1.6 give clip near 0.01, scaleY 0.01, scaleX 0.016, depthScale 0.01 and depthRange
        /// 1/0.99. depthRange is computed while the clip far value is still 1; it is set to 0.95
        /// only afterwards.
        /// </summary>
        public ProjectionMatrix(float FOV, float nearPlane, float farPlane, float aspectRatio)
        {
            _clipSpaceNearPlane = nearPlane / farPlane;
            _clipSpaceFarPlane = 1f;
            _scaleY = _clipSpaceNearPlane / (nearPlane * (float)System.Math.Tan(FOV / 2.0));
            _scaleX = _scaleY * aspectRatio;
            _depthScale = _clipSpaceNearPlane / nearPlane;
            _depthRange = 1f / (_clipSpaceFarPlane - _clipSpaceNearPlane);
            _clipSpaceFarPlane = 0.95f;
        }

        public float GetClipSpaceNearPlane()
        {
            return _clipSpaceNearPlane;
        }

        public float GetClipSpaceFarPlane()
        {
            return _clipSpaceFarPlane;
        }

        public float GetScaleY()
        {
            return _scaleY;
        }

        public float GetScaleX()
        {
            return _scaleX;
        }

        public float GetDepthScale()
        {
            return _depthScale;
        }

        public float GetDepthRange()
        {
            return _depthRange;
        }

        /// <summary>
        /// Centres use integer halves, so 320 x 200 gives 160 and 100, and an odd width of 321 also
        /// gives 160. Incrementing the hash makes every vertex's stored stamp stale.
        /// </summary>
        public void SetDimensions(int width, int height)
        {
            _centerX = width / 2;
            _centerY = height / 2;
            SetIdentity();
            _transformHash++;
        }

        public Matrix44f ConvertToProjectionMatrix()
        {
            return Scale(_scaleY, _scaleX, _depthScale);
        }

        /// <summary>
        /// Returns false without touching the vertex when it was already handled since the last
        /// SetDimensions. Points are row vectors times the matrix, with row 3 as the translation.
        /// </summary>
        public bool TransformAndProjectVertex(Vertex vertex)
        {
            if (_transformHash == vertex._lastTransformHash)
            {
                return false;
            }
            vertex._lastTransformHash = _transformHash;
            vertex._rotatedVertex._x = vertex._objectVertex._x * Elements[0, 0] + vertex._objectVertex._y * Elements[1, 0] + vertex._objectVertex._z * Elements[2, 0] + Elements[3, 0];
            vertex._rotatedVertex._y = vertex._objectVertex._x * Elements[0, 1] + vertex._objectVertex._y * Elements[1, 1] + vertex._objectVertex._z * Elements[2, 1] + Elements[3, 1];
            vertex._rotatedVertex._z = vertex._objectVertex._x * Elements[0, 2] + vertex._objectVertex._y * Elements[1, 2] + vertex._objectVertex._z * Elements[2, 2] + Elements[3, 2];
            float invZ = 1f / vertex._rotatedVertex._z;
            vertex._reciprocalZ = invZ;
            // Screen x is x/z scaled by centre minus 1 around the centre: with centre 160, x/z = 1
            // gives 319 and -1 gives 1.
            vertex._projectedX = (int)(vertex._rotatedVertex._x * invZ * (_centerX - 1f) + _centerX);
            vertex._projectedY = (int)(vertex._rotatedVertex._y * invZ * (_centerY - 1f) + _centerY);
            // Depth is (1 - near/z) scaled by depthRange and 65536, so it is 0 when z equals the
            // clip near plane and 65536 at z = 1.
            vertex._depth16 = (int)((1f - _clipSpaceNearPlane * invZ) * _depthRange * 65536f);
            return true;
        }

        /// <summary>
        /// Transforms only, but it stamps _lastTransformHash too. A later TransformAndProjectVertex
        /// under the same hash then returns false without projecting, and ProjectVertex, which has
        /// its own stamp, must do the projection.
        /// </summary>
        public void TransformVertex(Vertex vertex)
        {
            if (_transformHash == vertex._lastTransformHash)
            {
                return;
            }
            vertex._lastTransformHash = _transformHash;
            vertex._rotatedVertex._x = vertex._objectVertex._x * Elements[0, 0] + vertex._objectVertex._y * Elements[1, 0] + vertex._objectVertex._z * Elements[2, 0] + Elements[3, 0];
            vertex._rotatedVertex._y = vertex._objectVertex._x * Elements[0, 1] + vertex._objectVertex._y * Elements[1, 1] + vertex._objectVertex._z * Elements[2, 1] + Elements[3, 1];
            vertex._rotatedVertex._z = vertex._objectVertex._x * Elements[0, 2] + vertex._objectVertex._y * Elements[1, 2] + vertex._objectVertex._z * Elements[2, 2] + Elements[3, 2];
        }

        public void TransformVertexAndCalcFlags(Vertex vertex)
        {
            if (_transformHash == vertex._lastTransformHash)
            {
                return;
            }
            vertex._lastTransformHash = _transformHash;
            vertex._rotatedVertex._x = vertex._objectVertex._x * Elements[0, 0] + vertex._objectVertex._y * Elements[1, 0] + vertex._objectVertex._z * Elements[2, 0] + Elements[3, 0];
            vertex._rotatedVertex._y = vertex._objectVertex._x * Elements[0, 1] + vertex._objectVertex._y * Elements[1, 1] + vertex._objectVertex._z * Elements[2, 1] + Elements[3, 1];
            vertex._rotatedVertex._z = vertex._objectVertex._x * Elements[0, 2] + vertex._objectVertex._y * Elements[1, 2] + vertex._objectVertex._z * Elements[2, 2] + Elements[3, 2];
            // Clip flags come from the rotated position, computed by the shared Clipper that
            // RenderContext creates.
            RenderContext.Clipper.CalculateVertexFlags(vertex);
        }

        public void ProjectVertex(Vertex vertex)
        {
            if (_transformHash == vertex._lastProjectionHash)
            {
                return;
            }
            vertex._lastProjectionHash = _transformHash;
            float invZ = 1f / vertex._rotatedVertex._z;
            vertex._reciprocalZ = invZ;
            vertex._projectedX = (int)(vertex._rotatedVertex._x * invZ * (_centerX - 1f) + _centerX);
            vertex._projectedY = (int)(vertex._rotatedVertex._y * invZ * (_centerY - 1f) + _centerY);
            vertex._depth16 = (int)((1f - _clipSpaceNearPlane * invZ) * _depthRange * 65536f);
        }

        /// <summary>
        /// Uses the same depth formula as the projection methods, for a z that is not stored on a
        /// vertex.
        /// </summary>
        public int ComputeDepth16(float z)
        {
            float invZ = 1f / z;
            return (int)((1f - _clipSpaceNearPlane * invZ) * _depthRange * 65536f);
        }
    }
}
