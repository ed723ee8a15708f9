/*
 * Checks that FaceBuffer's linked list holds exactly the faces added, in order, and that
 * FaceClipper can split an oversized triangle into the buffer. Chain links the buffer with
 * FixUpLinkedList and follows _nextFace from slot 0, so a wrong count or a stale slot shows up as
 * a different array.
 */
using System.Collections.Generic;
using GarvoVan.apex4;
using GarvoVan.apex8;
using Xunit;

namespace GarvoVan.Tests
{
    public class FaceBufferTests
    {
        private static Face[] Chain(FaceBuffer buffer)
        {
            buffer.FixUpLinkedList();
            var faces = new List<Face>();
            // The walk stops at the first null _nextFace, so the last linked face must have no
            // successor.
            for (Face face = buffer.GetFaceBuffer()[0]; face != null; face = face._nextFace)
            {
                faces.Add(face);
            }
            return faces.ToArray();
        }

        [Fact]
        public void FixUpLinkedList_LinksABufferFilledToCapacity()
        {
            var buffer = new FaceBuffer(2);
            Face first = new Face(), second = new Face();
            buffer.AddFace(first);
            buffer.AddFace(second);

            // A full buffer is the edge case here: the face in the last slot must still end the
            // chain.
            Assert.Equal(new[] { first, second }, Chain(buffer));
        }

        [Fact]
        public void AddFace_AfterRemoveLastFace_TakesTheRemovedFacesPlace()
        {
            var buffer = new FaceBuffer(3);
            Face kept = new Face(), removed = new Face(), added = new Face();
            buffer.AddFace(kept);
            buffer.AddFace(removed);
            buffer.RemoveLastFace();
            buffer.AddFace(added);

            // The removed face is absent, and added follows kept directly.
            Assert.Equal(new[] { kept, added }, Chain(buffer));
        }

        [Fact]
        public void ClipFace_SplitsAFaceLargerThanTheViewWithoutRunningOutOfPoolSlots()
        {
            var matrix = new ProjectionMatrix(1.047198f, 5f, 1024f, 400f / 225f);
            matrix.SetDimensions(400, 225);
            var buffer = new FaceBuffer(1000);
            var clipper = new FaceClipper();
            clipper.Initialize(matrix, buffer, new VertexArray(8, 8), new VertexDataArray(8, 8), new FaceArray(8, 8), null);
            // In clip space: one corner behind the eye, one past the far plane, one above and to the
            // right of the view. Split at most planes, its pieces take more than 64 ClipFace calls.
            var vertices = new[] { new Vertex(), new Vertex(), new Vertex() };
            vertices[0]._rotatedVertex.Set(-1f, -0.5f, 1.3f);
            vertices[1]._rotatedVertex.Set(-0.6f, -1.3f, -0.1f);
            vertices[2]._rotatedVertex.Set(0.85f, 1.4f, 0.7f);
            foreach (var vertex in vertices)
            {
                clipper.CalculateVertexFlags(vertex);
            }
            clipper.SetFaceAttributes(0, new Vector3());
            clipper.ClipFace(vertices[0], vertices[1], vertices[2], new VertexData(), new VertexData(), new VertexData(), 32);

            // A non-empty buffer shows that at least one clipped piece was stored after all the
            // splitting.
            Assert.False(buffer.IsEmpty());
        }
    }
}
