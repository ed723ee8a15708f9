using System;
using GarvoVan.apex;
using GarvoVan.apex11;
using GarvoVan.apex12;
using Xunit;

namespace GarvoVan.Tests
{
    public class MetaballFieldTests
    {
        private static MetaballField NewQuicksilverField()
        {
            // Set up as Part05 does; CalculateBlobs itself draws nothing.
            PointPools.InitPools();
            MetaballField field = new MetaballField(new TexturedTriangleRasterizer(new TextureImage(new int[400 * 225], 400, 225)));
            field.Reset();
            field.UpdateQuicksilverSceneBlobs(0f);
            return field;
        }

        [Fact]
        public void CalculateBlobs_SingleBlob_FacePointsLieOnItsIsoSphere()
        {
            MetaballField field = NewQuicksilverField();

            // Group 3 is the quicksilver body alone: radius 36 at the grid centre (0, 114, 240).
            field.CalculateBlobs(0f, 3, 3);

            Assert.True(PointPools._faceCount > 0);
            for (int i = 0; i < PointPools._faceCount; i++)
            {
                ParticleSlot face = PointPools._faces[i];
                foreach (int index in new[] { face._vertexA, face._vertexB, face._vertexC })
                {
                    Tuple3f p = PointPools._pointPositions[index];
                    float distance = (float)Math.Sqrt(p._x * p._x + (p._y - 114f) * (p._y - 114f) + (p._z - 240f) * (p._z - 240f));
                    // Linear interpolation along 16-unit grid edges misplaces points a little.
                    Assert.InRange(distance, 33f, 39f);
                }
            }
        }

        [Fact]
        public void ComputeFaceNormals_ScalesEveryNormalTo64()
        {
            MetaballField field = NewQuicksilverField();
            field.CalculateBlobs(0f, 3, 3);

            field.Emitter.ComputeFaceNormals();

            for (int i = 0; i < PointPools._faceCount; i++)
            {
                Tuple3f n = PointPools._faceNormals[i];
                Assert.InRange((float)Math.Sqrt(n._x * n._x + n._y * n._y + n._z * n._z), 63.9f, 64.1f);
            }
        }

        [Fact]
        public void CalculateBlobs_NoBlobInGroupRange_GivesNoFaces()
        {
            MetaballField field = NewQuicksilverField();
            field.CalculateBlobs(0f, 3, 4);

            // No blob belongs to group 2, so the mesh of the call before is cleared, not kept.
            field.CalculateBlobs(1f, 2, 2);

            Assert.Equal(0, PointPools._faceCount);
            Assert.Equal(0, PointPools._poolCursor);
        }
    }
}
