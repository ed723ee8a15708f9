using GarvoVan.apex;
using Xunit;

namespace GarvoVan.Tests
{
    public class LevelTests
    {
        [Fact]
        public void ReadMapFillsWallsAndRendererCoversWholeTarget()
        {
            // Part06.Init sets up RenderState, reads the map and points the sector renderer at the
            // texture of its level mesh.
            var stage = new DemoStage();
            new Part06(stage.BackBuffer, stage.Renderer, stage.SceneGraph, stage.Context, stage.Projection, stage.Demo);
            Assert.Equal(MapData._mapData.Length - 1, RenderState.wallCount);

            int[] target = RenderState._renderTarget;
            const int unset = unchecked((int)0xDEADBEEF);
            for (int i = 0; i < target.Length; i++)
            {
                target[i] = unset;
            }
            new SectorRenderer().Render();

            // The level is closed, so walls, floor and ceiling cover every pixel of the view.
            Assert.DoesNotContain(unset, target);
        }
    }
}
