/*
 * Static, preallocated storage shared by point and face code. It provides 10000 entries each for
 * point positions, translated, projected and normal vectors, and 8000 faces with their normals,
 * end positions and areas. It also holds 5000 depth buckets and a 2 × 64 × 16 grid of MatrixEntry
 * cells with 2 × 64 weights. The arrays are created when the class is first used, but their
 * element objects exist only after InitPools runs.
 */
namespace GarvoVan.apex
{
    public class PointPools
    {
        /// <summary>
        /// These counts match the array sizes below, but the arrays use literal lengths, so
        /// changing a count alone resizes no pool.
        /// </summary>
        public static int _slotCount = 8000;
        public static int _pointCount = 10000;
        public static int _frameRate = 120;
        public static float _timeStep = 0.001666667f;
        public static float _scaleFactor = 200f;
        public static float _screenHeight = 112f;
        public static int _indexCount = 5000;
        public static int _maxDepth = 250;
        public static Tuple3f[] _pointPositions = new Tuple3f[10000];
        public static Tuple3f[] _translatedPoints = new Tuple3f[10000];
        public static Tuple3f[] _projectedPoints = new Tuple3f[10000];
        public static Tuple3f[] _pointNormals = new Tuple3f[10000];
        public static Tuple3f[] _transformedNormals = new Tuple3f[10000];
        public static int[] _depthBuckets = new int[5000];
        public static ParticleSlot[] _faces = new ParticleSlot[8000];
        public static Tuple3f[] _faceNormals = new Tuple3f[8000];
        public static Tuple3f[] _slotEndPos = new Tuple3f[8000];
        public static int[] _faceAreas = new int[8000];
        public static int _renderPass = 1;
        public static int _renderPassAlt = 0;
        public static MatrixEntry[,,] _cells = new MatrixEntry[2, 64, 16];
        public static float[,] _cellWeights = new float[2, 64];
        public static int _poolCursor;
        public static int _faceCount;

        /// <summary>
        /// Must be called before any element is read, because it fills every slot of the
        /// reference-type arrays with a new object. _depthBuckets and _faceAreas are int arrays and
        /// need no filling.
        /// </summary>
        public static void InitPools()
        {
            for (int index1 = 0; index1 < 2; ++index1)
            {
                for (int index2 = 0; index2 < 64; ++index2)
                {
                    for (int index3 = 0; index3 < 16; ++index3)
                        PointPools._cells[index1, index2, index3] = new MatrixEntry();
                }
            }
            for (int index = 0; index < 10000; ++index)
            {
                PointPools._pointPositions[index] = new Tuple3f();
                PointPools._translatedPoints[index] = new Tuple3f();
                PointPools._projectedPoints[index] = new Tuple3f();
                PointPools._pointNormals[index] = new Tuple3f();
                PointPools._transformedNormals[index] = new Tuple3f();
            }
            for (int index = 0; index < 8000; ++index)
            {
                PointPools._faces[index] = new ParticleSlot();
                PointPools._faceNormals[index] = new Tuple3f();
                PointPools._slotEndPos[index] = new Tuple3f();
            }
        }
    }
}
