/*
 * Checks DemoContext's drawing calls on a 400 x 225 back buffer: clipped and stretched copies, a
 * saturating add, and whole-buffer Fade and Brighten. Each test sets known pixels, calls one
 * method and compares exact values, so a change in clipping or rounding shows as a wrong number.
 */
using GarvoVan.apex;
using GarvoVan.apex10;
using Xunit;

namespace GarvoVan.Tests
{
    public class DemoContextTests
    {
        private const int Width = 400;
        private const int Height = 225;

        private static ImagePixelBuffer MakeImage(int width, int height, params int[] pixels)
        {
            ImagePixelBuffer image = new ImagePixelBuffer(width, height);
            pixels.CopyTo(image._pixels, 0);
            return image;
        }

        [Fact]
        public void DrawsClipAtEveryEdge()
        {
            RenderBackBuffer backBuffer = new RenderBackBuffer(Width, Height);
            DemoContext context = new DemoContext(backBuffer);
            int[] buffer = backBuffer._imageBuffer;
            // Pixel (column c, row r) holds 0x10 * r + c + 1.
            ImagePixelBuffer image = MakeImage(3, 3, 0x01, 0x02, 0x03, 0x11, 0x12, 0x13, 0x21, 0x22, 0x23);

            context.DrawImage(-2, -1, image);
            context.DrawImage(Width - 1, -2, image);
            context.DrawImage(-1, Height - 2, image);
            context.DrawImage(Width - 2, Height - 1, image);
            // Lies wholly past the right edge; if it wrapped into row 1 it would overwrite
            // buffer[Width] with 0x01, which the 0x23 check below rules out.
            context.DrawImage(Width, 0, image);
            context.DrawImage(0, -3, image);

            // The first draw covers x -2..0 and y -1..1, so screen (0, 0) is source column 2, row
            // 1, and (0, 1) is column 2, row 2.
            Assert.Equal(0x13, buffer[0]);
            Assert.Equal(0x23, buffer[Width]);
            Assert.Equal(0, buffer[1]);
            // The draw at x 399 puts source column 0 in the last column, and its screen row 0 is
            // source row 2 because it starts at y -2.
            Assert.Equal(0x21, buffer[Width - 1]);
            Assert.Equal(0, buffer[Width - 2]);
            Assert.Equal(0x02, buffer[(Height - 2) * Width]);
            Assert.Equal(0x13, buffer[(Height - 1) * Width + 1]);
            Assert.Equal(0x02, buffer[Width * Height - 1]);

            // A stretched draw hanging over all four edges still starts and ends on the right
            // source pixels: each source pixel covers 600 x 450 screen pixels.
            ImagePixelBuffer flare = MakeImage(2, 2, 0x000001, 0x000100, 0x010000, 0x010101);
            backBuffer.ClearImageBufferBlack();
            context.AddFlare(flare, -400, -300, 800, 600);

            // Source column 0 spans x -400..199 and source row 0 spans y -300..149, so the change
            // to the second pixel falls inside the screen on both axes.
            Assert.Equal(0x000001, buffer[0]);
            Assert.Equal(0x000100, buffer[Width - 1]);
            Assert.Equal(0x010000, buffer[(Height - 1) * Width]);
            Assert.Equal(0x010101, buffer[Width * Height - 1]);
        }

        [Fact]
        public void ScaledDrawFillsItsRectangleAtTheGivenBrightness()
        {
            RenderBackBuffer backBuffer = new RenderBackBuffer(Width, Height);
            DemoContext context = new DemoContext(backBuffer);
            int[] buffer = backBuffer._imageBuffer;
            ImagePixelBuffer image = MakeImage(2, 1, 0xFF00FF, 0x00FF00);
            backBuffer.ClearImageBuffer(0x101010);

            // 2x1 stretched to 4x3 at x 10..13, y 20..22, half brightness.
            context.AddStretched(image, 10, 20, 14, 23, 0x808080);

            // The loop takes in a one-pixel border, so it also shows that the end coordinates 14
            // and 23 are exclusive.
            for (int y = 19; y <= 23; y++)
            {
                for (int x = 9; x <= 14; x++)
                {
                    int expected = 0x101010;
                    if (y >= 20 && y < 23 && x >= 10 && x < 12)
                    {
                        // A 0xFF channel at half brightness adds 0x80 to the 0x10 background,
                        // giving 0x90, while zero channels leave 0x10.
                        expected = 0x901090;
                    }
                    else if (y >= 20 && y < 23 && x >= 12 && x < 14)
                    {
                        expected = 0x109010;
                    }
                    Assert.Equal(expected, buffer[y * Width + x]);
                }
            }
        }

        [Fact]
        public void AddedImageSaturatesEachChannel()
        {
            RenderBackBuffer backBuffer = new RenderBackBuffer(Width, Height);
            DemoContext context = new DemoContext(backBuffer);
            backBuffer.ClearImageBuffer(0x804021);

            context.AddImage(0, 0, MakeImage(1, 1, 0x90C010));

            // Red 0x80 + 0x90 and green 0x40 + 0xC0 both pass 0xFF and clamp, while blue 0x21 +
            // 0x10 = 0x31 keeps its sum.
            Assert.Equal(0xFFFF31, backBuffer._imageBuffer[0]);
            Assert.Equal(0x804021, backBuffer._imageBuffer[1]);
        }

        [Fact]
        public void FadeDarkensFromUnchangedAtZeroToBlackAtFull()
        {
            RenderBackBuffer backBuffer = new RenderBackBuffer(Width, Height);
            DemoContext context = new DemoContext(backBuffer);
            int[] buffer = backBuffer._imageBuffer;
            buffer[0] = 0xFF4081;
            buffer[1] = 0x010203;

            context.Fade(0);
            Assert.Equal(0xFF4081, buffer[0]);
            Assert.Equal(0x010203, buffer[1]);

            context.Fade(0x808080);
            // Fade subtracts per channel and stops at zero: 0xFF - 0x80 = 0x7F, 0x40 - 0x80 floors
            // to 0, and 0x81 - 0x80 = 1.
            Assert.Equal(0x7F0001, buffer[0]);

            context.Fade(0xFFFFFF);
            Assert.Equal(0, buffer[0]);
        }

        [Fact]
        public void F1BrightensFromUnchangedAtZeroToWhiteAtFull()
        {
            RenderBackBuffer backBuffer = new RenderBackBuffer(Width, Height);
            DemoContext context = new DemoContext(backBuffer);
            int[] buffer = backBuffer._imageBuffer;
            buffer[0] = 0x7F4081;

            context.Brighten(0);
            Assert.Equal(0x7F4081, buffer[0]);

            context.Brighten(0x808080);
            // Brighten adds per channel with saturation: 0x7F + 0x80 = 0xFF, 0x40 + 0x80 = 0xC0,
            // and 0x81 + 0x80 clamps to 0xFF.
            Assert.Equal(0xFFC0FF, buffer[0]);

            context.Brighten(0xFFFFFF);
            Assert.Equal(0xFFFFFF, buffer[0]);
            Assert.Equal(0xFFFFFF, buffer[Width * Height - 1]);
        }
    }
}
