/*
 * Owns one viewport's per-frame rendering: it builds the camera's inverse transform, lets the
 * scene graph fill a shared face buffer, sorts the buffered faces by depth with a byte-wise radix
 * sort and draws them in sorted order. RenderScene publishes this instance and its projection
 * matrix through static fields, so nodes reach the active face buffer and matrix through
 * RenderContext.Current and _projectionMatrix rather than through parameters. The constructor also
 * replaces the static Clipper, so the last context built supplies the clipper for all.
 */
using GarvoVan.apex10;
namespace GarvoVan.apex8
{
    public class RenderContext
    {
        private int _x;
        private int _y;
        private int _width;
        private int _height;
        private float _aspectRatio;
        private ProjectionInfo _camera;
        private FaceBuffer _faceBuffer;
        private ProjectionMatrix _matrix;
        private Face[] _bucketHeads;
        private Face[] _bucketHeadsSwap;
        private Face[] _bucketTails;
        private apex4.Vector3 _cameraPosition;
        private apex4.Quaternion _cameraRotation;
        /// <summary>
        /// Read at each construction as the face buffer capacity; changing it later affects only
        /// contexts built afterwards.
        /// </summary>
        public static int MaxFaces = 10000;
        public static FaceClipper Clipper;
        public static RenderContext Current;
        public static ProjectionMatrix _projectionMatrix;

        public RenderContext(int x, int y, int width, int height, ProjectionInfo projection)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
            _camera = projection;
            // Float division keeps the fraction: 640 x 480 gives 1.333.
            _aspectRatio = (float)width / (float)height;
            _faceBuffer = new FaceBuffer(MaxFaces);
            _matrix = new ProjectionMatrix(_camera.GetFOV(), _camera.GetNearPlane(), _camera.GetFarPlane(), _aspectRatio);
            _projectionMatrix = _matrix;
            Clipper = new FaceClipper();
            // 256 buckets, one per value of a key byte. Heads and swap heads alternate as source
            // and target between passes, while tails mark each bucket's last face.
            _bucketHeads = new Face[256];
            _bucketHeadsSwap = new Face[256];
            _bucketTails = new Face[256];
            _cameraPosition = new apex4.Vector3();
            _cameraRotation = new apex4.Quaternion();
        }

        public int GetWidth()
        {
            return _width;
        }

        public int GetHeight()
        {
            return _height;
        }

        public FaceBuffer GetFaceBuffer()
        {
            return _faceBuffer;
        }

        public void RenderScene(SceneGraphNode root)
        {
            _faceBuffer.Clear();
            // Negating the camera position, inverting its rotation and rotating the negated
            // position by that inverse gives the transform that moves the world into camera space;
            // nodes receive it as their parent position and rotation.
            _camera.GetAccumulatedPosition(_cameraPosition);
            _cameraPosition.Negate();
            _camera.GetAccumulatedRotation(_cameraRotation);
            _cameraRotation.Invert();
            _cameraPosition.RotateByQuaternion(_cameraRotation);
            SceneGraph._renderer.ClearImageBlender();
            // Current and the static matrix must be set before ProcessNode, because nodes read
            // them to get the face buffer and projection matrix.
            Current = this;
            _projectionMatrix = _matrix;
            root.ProcessNode(_cameraPosition, _cameraRotation);
            RenderFaceList();
        }

        private void RenderFaceList()
        {
            // An empty frame returns before FixUpLinkedList and the sort, both of which assume at
            // least one face.
            if (_faceBuffer.GetFaceCount() == 0)
            {
                return;
            }
            _faceBuffer.FixUpLinkedList();
            // 16 bits means two 8-bit passes over GetFurthestDepth; bits above 15 do not affect
            // the order.
            Face face = SortFacesByDepth(_faceBuffer.GetFaceBuffer()[0], 16);
            // The count bounds the walk, and the sorted list holds exactly that many faces.
            for (int i = 0; i < _faceBuffer.GetFaceCount(); i++)
            {
                face.Render();
                face = face._nextFace;
            }
            SceneGraph._renderer.RenderImageBlenderToBuffer();
        }

        /// <summary>
        /// Least-significant-digit radix sort over a linked list. Each pass distributes faces into
        /// 256 FIFO buckets by one key byte, keeping earlier order within a bucket, and the final
        /// joining of buckets 0 to 255 gives the result. IsReady chooses the key: the depth itself,
        /// or its negation before masking. Returns the new head.
        /// </summary>
        private Face SortFacesByDepth(Face first, int bits)
        {
            Face[] backHeads, backSwap;
            Face backLast;
            Face[] frontHeads, frontSwap;
            Face frontLast;
            int index;
            Face face;
            int key, shift, clearIndex, bucket;
            Face bucketFace;
            int bucketKey, outBucket;
            Face outFace;
            if (SceneGraph._renderer.IsReady())
            {
                for (index = 0; index < 256; index++)
                {
                    _bucketHeads[index] = null;
                    _bucketTails[index] = null;
                }
                frontHeads = _bucketHeads;
                frontSwap = _bucketHeadsSwap;
                face = first;
                while (face != null)
                {
                    // Appending at the bucket tail keeps each bucket first-in first-out, which is
                    // what keeps later passes stable.
                    key = face.GetFurthestDepth() & 255;
                    if (_bucketTails[key] != null)
                    {
                        _bucketTails[key]._nextFace = face;
                    }
                    else
                    {
                        _bucketHeads[key] = face;
                    }
                    _bucketTails[key] = face;
                    // The next face must be read before the tail's link is cleared, since the tail
                    // is this same face.
                    face = face._nextFace;
                    _bucketTails[key]._nextFace = null;
                }
                // With bits = 16, as RenderFaceList passes, this loop runs once, for shift 8.
                for (shift = 8; shift < bits; shift += 8)
                {
                    for (clearIndex = 0; clearIndex < 256; clearIndex++)
                    {
                        _bucketHeadsSwap[clearIndex] = null;
                        _bucketTails[clearIndex] = null;
                    }
                    for (bucket = 0; bucket < 256; bucket++)
                    {
                        bucketFace = frontHeads[bucket];
                        while (bucketFace != null)
                        {
                            bucketKey = bucketFace.GetFurthestDepth() >> shift & 255;
                            if (_bucketTails[bucketKey] != null)
                            {
                                _bucketTails[bucketKey]._nextFace = bucketFace;
                            }
                            else
                            {
                                frontSwap[bucketKey] = bucketFace;
                            }
                            _bucketTails[bucketKey] = bucketFace;
                            bucketFace = bucketFace._nextFace;
                            _bucketTails[bucketKey]._nextFace = null;
                        }
                    }
                    // Swapping makes the buckets just filled the source for the next pass or the
                    // final gather.
                    Face[] frontTmp = frontHeads;
                    frontHeads = frontSwap;
                    frontSwap = frontTmp;
                }
                frontLast = null;
                for (outBucket = 0; outBucket < 256; outBucket++)
                {
                    for (outFace = frontHeads[outBucket]; outFace != null; outFace = outFace._nextFace)
                    {
                        if (frontLast != null)
                        {
                            frontLast._nextFace = outFace;
                        }
                        else
                        {
                            first = outFace;
                        }
                        frontLast = outFace;
                    }
                }
                // RenderFaceList returns on an empty buffer, so at least one face reached the
                // buckets and frontLast is set here.
                frontLast._nextFace = null;
                return first;
            }
            int backIndex;
            for (backIndex = 0; backIndex < 256; backIndex++)
            {
                _bucketHeads[backIndex] = null;
                _bucketTails[backIndex] = null;
            }
            backHeads = _bucketHeads;
            backSwap = _bucketHeadsSwap;
            Face backFace = first;
            while (backFace != null)
            {
                // Here the key byte comes from the negated depth: a depth of 3 falls in bucket 253
                // and a depth of 0 in bucket 0.
                int backKey = -backFace.GetFurthestDepth() & 255;
                if (_bucketTails[backKey] != null)
                {
                    _bucketTails[backKey]._nextFace = backFace;
                }
                else
                {
                    _bucketHeads[backKey] = backFace;
                }
                _bucketTails[backKey] = backFace;
                backFace = backFace._nextFace;
                _bucketTails[backKey]._nextFace = null;
            }
            for (int backShift = 8; backShift < bits; backShift += 8)
            {
                for (int backClear = 0; backClear < 256; backClear++)
                {
                    _bucketHeadsSwap[backClear] = null;
                    _bucketTails[backClear] = null;
                }
                for (int backBucket = 0; backBucket < 256; backBucket++)
                {
                    Face backBucketFace = backHeads[backBucket];
                    while (backBucketFace != null)
                    {
                        int backBucketKey = -(backBucketFace.GetFurthestDepth() >> backShift) & 255;
                        if (_bucketTails[backBucketKey] != null)
                        {
                            _bucketTails[backBucketKey]._nextFace = backBucketFace;
                        }
                        else
                        {
                            backSwap[backBucketKey] = backBucketFace;
                        }
                        _bucketTails[backBucketKey] = backBucketFace;
                        backBucketFace = backBucketFace._nextFace;
                        _bucketTails[backBucketKey]._nextFace = null;
                    }
                }
                Face[] backTmp = backHeads;
                backHeads = backSwap;
                backSwap = backTmp;
            }
            backLast = null;
            for (int backOutBucket = 0; backOutBucket < 256; backOutBucket++)
            {
                for (Face backOutFace = backHeads[backOutBucket]; backOutFace != null; backOutFace = backOutFace._nextFace)
                {
                    if (backLast != null)
                    {
                        backLast._nextFace = backOutFace;
                    }
                    else
                    {
                        first = backOutFace;
                    }
                    backLast = backOutFace;
                }
            }
            backLast._nextFace = null;
            return first;
        }
    }
}
