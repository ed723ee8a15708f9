/*
 * Smoke-tests each demo part by building it on a fresh DemoStage, running one of its perform
 * methods through Play for a few hundred milliseconds, and then inspecting the shared 400x225 back
 * buffer. Most tests only require some drawn colour via AssertDrawn. Part03 checks single pixels
 * against its source picture, and both Part05 scenes require at least one pixel to differ from
 * their backdrop.
 */
using GarvoVan.apex;
using GarvoVan.apex10;
using Xunit;

namespace GarvoVan.Tests
{
    /// <summary>
    /// Each part is built and played as Demo does, for a moment, and must have drawn a frame.
    /// </summary>
    public class PartTests
    {
        [Fact]
        public void Part02_FadesInRingScene()
        {
            // A new stage per test resets the working directory to the repository root and gives
            // the part an untouched buffer, renderer and scene graph.
            var stage = new DemoStage();
            var part = new Part02(stage.BackBuffer, stage.Renderer, stage.SceneGraph, stage.Context, stage.Projection, stage.Demo);
            // The fade-in starts from black and takes two seconds.
            stage.Play(part.Perform, 1800);
            stage.AssertDrawn();
        }

        [Fact]
        public void Part03_DrawsGlowLines()
        {
            var stage = new DemoStage();
            var part = new Part03(stage.BackBuffer, stage.Demo);
            // The picture is read again from disk as the reference. Indexing it with the frame's
            // offsets assumes it has the back buffer's 400-pixel row width.
            int[] picture = new ImagePixelBuffer(stage.Demo.LoadImage("data/glowpicture.jpg"))._pixels;
            stage.Play(part.Perform, 300);

            // The mask's dark pixels fill an 80x45 block in the top-left corner, where the lines
            // start and add their blue gradient to the picture; the far corner keeps the picture.
            int[] frame = stage.BackBuffer._imageBuffer;
            // Row 22, column 40 of the 400-wide buffer: 22 * 400 + 40 = 8840, inside the 80x45
            // block.
            int inMask = 22 * 400 + 40;
            // The low byte is blue, so the lines must have raised it above the picture's own blue.
            Assert.True((frame[inMask] & 0xFF) > (picture[inMask] & 0xFF));
            // The last index is the bottom-right pixel, and the frame's top byte is masked off
            // before comparing.
            Assert.Equal(picture[frame.Length - 1], frame[frame.Length - 1] & 0xFFFFFF);
        }

        [Fact]
        public void Part04_DrawsWaterPlane()
        {
            var stage = new DemoStage();
            var part = new Part04(stage.BackBuffer, stage.Context, stage.Demo);
            stage.Play(part.Perform, 300);
            stage.AssertDrawn();
        }

        [Fact]
        public void Part05_DrawsFloorBlobsOverBackdrop()
        {
            var stage = new DemoStage();
            var part = new Part05(stage.BackBuffer, stage.Context, stage.Demo);
            // Part05 has two scenes, each with its own backdrop image, so each is played and
            // checked separately.
            stage.Play(part.PerformFloorBlobs, 300);
            AssertDiffersFromBackdrop(stage, "data/meta1back.jpg");
        }

        [Fact]
        public void Part05_DrawsQuicksilverOverBackdrop()
        {
            var stage = new DemoStage();
            var part = new Part05(stage.BackBuffer, stage.Context, stage.Demo);
            stage.Play(part.PerformQuicksilver, 300);
            AssertDiffersFromBackdrop(stage, "data/meta2back.jpg");
        }

        [Fact]
        public void Part06_DrawsLevelFlight()
        {
            var stage = new DemoStage();
            var part = new Part06(stage.BackBuffer, stage.Renderer, stage.SceneGraph, stage.Context, stage.Projection, stage.Demo);
            stage.Play(part.Perform, 300);
            stage.AssertDrawn();
        }

        [Fact]
        public void Part07_DrawsRotozoomer()
        {
            var stage = new DemoStage();
            var part = new Part07(stage.BackBuffer, stage.Context, stage.Demo);
            stage.Play(part.Perform, 300);
            stage.AssertDrawn();
        }

        [Fact]
        public void Part08_DrawsPlasmaAndParticles()
        {
            var stage = new DemoStage();
            var part = new Part08(stage.BackBuffer, stage.Context, stage.Demo);
            stage.Play(part.Perform, 300);
            stage.AssertDrawn();
        }

        [Fact]
        public void Part09_DrawsFloorPlane()
        {
            var stage = new DemoStage();
            var part = new Part09(stage.BackBuffer, stage.Context, stage.Demo);
            stage.Play(part.Perform, 300);
            stage.AssertDrawn();
        }

        [Fact]
        public void Part10_DrawsHall()
        {
            var stage = new DemoStage();
            // Part10 takes the projection before the scene graph, unlike Part02 and Part06.
            var part = new Part10(stage.BackBuffer, stage.Renderer, stage.Projection, stage.SceneGraph, stage.Context, stage.Demo);
            stage.Play(part.Perform, 300);
            stage.AssertDrawn();
        }

        [Fact]
        public void Part11_DrawsTunnelAndScroller()
        {
            var stage = new DemoStage();
            var part = new Part11(stage.BackBuffer, stage.Context, 1, stage.Demo);
            stage.Play(part.Perform, 300);
            stage.AssertDrawn();
        }

        /// <summary>
        /// Part05 copies its backdrop over the whole frame before the blobs, so only the blobs
        /// can make a pixel differ from it.
        /// </summary>
        private static void AssertDiffersFromBackdrop(DemoStage stage, string backdropPath)
        {
            int[] backdrop = new ImagePixelBuffer(stage.Demo.LoadImage(backdropPath))._pixels;
            int[] frame = stage.BackBuffer._imageBuffer;
            int differing = 0;
            for (int i = 0; i < frame.Length; i++)
            {
                // Only the colour bits of the frame are compared. The backdrop is indexed by the
                // same offset, so it must have at least the frame's pixel count.
                if ((frame[i] & 0xFFFFFF) != backdrop[i])
                {
                    differing++;
                }
            }
            // One changed pixel is enough to pass.
            Assert.NotEqual(0, differing);
        }
    }
}
