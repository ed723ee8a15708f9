/*
 * A fixed-size per-frame list of faces to draw. Nodes append with AddFace, and before sorting
 * FixUpLinkedList chains the stored faces through _nextFace in insertion order. Clear resets only
 * the counters, leaving old references in the array to be overwritten.
 */
namespace GarvoVan.apex8
{
    public class FaceBuffer
    {
        private int _faceCount;
        private int _bufferCapacity;
        private int _tailOffset;
        private int _writeIndex;
        private Face[] _faceBuffer;

        public FaceBuffer(int capacity)
        {
            _faceCount = 0;
            _bufferCapacity = capacity;
            _faceBuffer = new Face[capacity];
            _tailOffset = 0;
            _writeIndex = 0;
        }

        public bool IsEmpty()
        {
            return _faceCount == 0;
        }

        public int GetFaceCount()
        {
            return _faceCount;
        }

        public Face[] GetFaceBuffer()
        {
            return _faceBuffer;
        }

        public void Clear()
        {
            _faceCount = 0;
            _writeIndex = 0;
            _tailOffset = 0;
        }

        public void RemoveLastFace()
        {
            _faceCount--;
            _tailOffset--;
            _writeIndex--;
        }

        /// <summary>
        /// Appends at the write index; capacity is fixed at construction (RenderContext passes
        /// MaxFaces) and the array never grows.
        /// </summary>
        public void AddFace(Face face)
        {
            _faceCount++;
            _faceBuffer[_writeIndex++] = face;
        }

        /// <summary>
        /// With n faces, slots 0 to n-2 point to their successor and slot n-1 ends the list. With
        /// zero faces slot 0 is still written, so RenderFaceList calls this only when the count is
        /// nonzero.
        /// </summary>
        public void FixUpLinkedList()
        {
            int index = 0;
            for (; index < _faceCount - 1; index++)
            {
                _faceBuffer[index]._nextFace = _faceBuffer[index + 1];
            }
            _faceBuffer[index]._nextFace = null;
        }
    }
}
