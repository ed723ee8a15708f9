using System;
using System.Reflection;
using System.Runtime.Serialization;
using GarvoVan.apex;
using GarvoVan.apex10;
using Xunit;

namespace GarvoVan.Tests
{
    public class LevelTests
    {
        [Fact]
        public void ReadMapFillsWallsAndRendererCoversWholeTarget()
        {
            TestData.UseRepoRoot();
            // Part06's constructor also loads its meshes, so only the Demo it loads images through
            // is set; the RenderState setup below is the one Part06.Init does.
            var part06 = (Part06)FormatterServices.GetUninitializedObject(typeof(Part06));
            typeof(Part06).GetField("_demo", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(part06, FormatterServices.GetUninitializedObject(typeof(Demo)));
            RenderState.defaultHeight = 256;
            RenderState.defaultWidth = 256;
            new RenderState();
            RenderState.halfWidth = 128;
            RenderState.bufferWidth = 256;
            RenderState.bufferHeight = 256;
            RenderState.centreX = 128;
            RenderState.centreY = 128;
            for (int row = 0; row < 256; row++)
            {
                RenderState.rowOffsets[row] = row * 256;
            }

            Assert.True(new Map(part06).ReadMap("data/level1.bsp"));
            Assert.Equal(MapData._mapData.Length - 1, RenderState.particleCount);

            var target = new ImagePixelBuffer(256, 256);
            const int unset = unchecked((int)0xDEADBEEF);
            for (int i = 0; i < target._pixels.Length; i++)
            {
                target._pixels[i] = unset;
            }
            RenderState._renderTarget = target._pixels;
            new SectorRenderer().Render();

            // The level is closed, so walls, floor and ceiling cover every pixel of the view.
            Assert.DoesNotContain(unset, target._pixels);
        }
    }
}
