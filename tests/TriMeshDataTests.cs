/*
 * Checks that an IOException, or a subclass, from a missing mesh file escapes TriMeshData's
 * constructor.
 */
using System.IO;
using GarvoVan.apex10;
using GarvoVan.apex8;
using Xunit;

namespace GarvoVan.Tests
{
    public class TriMeshDataTests
    {
        [Fact]
        public void Constructor_MissingFile_ReachesTheCaller()
        {
            // The relative data path resolves against the repository root set here.
            TestData.UseRepoRoot();

            // Both branches: without a texture and with one.
            Assert.ThrowsAny<IOException>(() => new TriMeshData("data/objects/missing.tmd", 5, null, null, null, null, 1));
            Assert.ThrowsAny<IOException>(() => new TriMeshData("data/objects/missing.tmd", 5, new ImagePixelBuffer(256, 256), null, null, null, 1));
        }
    }
}
