using GarvoVan.apex10;
using GarvoVan.apex8;
using Xunit;

namespace GarvoVan.Tests
{
    public class TmdLoaderTests
    {
        [Fact]
        public void TriMeshData_ReadsShippedMeshIntoFacesAndVertices()
        {
            TestData.UseRepoRoot();

            // The same call Part02 makes; TMDLoader gets the texture size to scale UVs to texels.
            var mesh = new TriMeshData("data/objects/apextorus.tmd", 5, new ImagePixelBuffer(256, 256), null, null, null, 1);

            // The counts show the file was read.
            Assert.NotEmpty(mesh._faces);
            Assert.Equal(mesh._faceCount, mesh._faces.Length);
            Assert.Equal(mesh._vertexCount, mesh._vertices.Length);
            foreach (var face in mesh._faces)
            {
                Assert.All(face._vertices, vertex => Assert.Contains(vertex, mesh._vertices));
                Assert.All(face._vertexData, data => Assert.NotNull(data));
            }
        }
    }
}
