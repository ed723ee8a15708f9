using System.Linq;
using GarvoVan.apex;
using GarvoVan.apex10;
using Xunit;

namespace GarvoVan.Tests
{
    public class BlendSourceTests
    {
        [Fact]
        public void BlendAddSaturated_ClippedAtEdges_AddsOnlyColouredPixels()
        {
            // Black is transparent; the rest mixes a long repeat, single literals and a colour
            // whose red channel saturates.
            int[] picture =
            {
                0, 0, 0x400000, 0x400000, 0x400000, 0x400000,
                0x002000, 0, 0x000040, 0xF00000, 0, 0,
                0, 0x400000, 0, 0, 0, 0x002000,
                0x000040, 0x000040, 0x000040, 0, 0x400000, 0,
            };
            var image = new ImagePixelBuffer(6, 4);
            picture.CopyTo(image._pixels, 0);
            var backBuffer = new RenderBackBuffer(400, 225);
            // Odd channels show where a pixel went through the add, which drops each low bit.
            const int background = 0x112131;
            for (int i = 0; i < backBuffer._imageBuffer.Length; i++)
            {
                backBuffer._imageBuffer[i] = background;
            }

            // Two columns hang off the left edge and two rows off the bottom.
            ImageBlendLibrary.BlendAddSaturated(new BlendSource(image), backBuffer, -2, 223);

            for (int y = 0; y < 225; y++)
            {
                for (int x = 0; x < 400; x++)
                {
                    int expected = background;
                    int sourceX = x + 2;
                    int sourceY = y - 223;
                    if (sourceX < 6 && sourceY >= 0 && picture[sourceY * 6 + sourceX] != 0)
                    {
                        int color = picture[sourceY * 6 + sourceX];
                        expected = color == 0xF00000 ? 0xFF2030 : 0x102030 + color;
                    }
                    // The saturating add leaves red's carry above the colour bits; only they show.
                    Assert.Equal(expected, backBuffer._imageBuffer[y * 400 + x] & 0xFFFFFF);
                }
            }
        }

        [Fact]
        public void BlendCopy_SkipsTransparentRuns()
        {
            var image = new ImagePixelBuffer(6, 1);
            new[] { 0x400000, 0x400000, 0x400000, 0, 0, 0x002000 }.CopyTo(image._pixels, 0);
            var backBuffer = new RenderBackBuffer(400, 225);
            for (int i = 0; i < backBuffer._imageBuffer.Length; i++)
            {
                backBuffer._imageBuffer[i] = 0x112131;
            }

            ImageBlendLibrary.BlendCopy(new BlendSource(image), backBuffer, 0, 0);

            Assert.Equal(new[] { 0x400000, 0x400000, 0x400000, 0x112131, 0x112131, 0x002000, 0x112131 }, backBuffer._imageBuffer.Take(7));
        }
    }
}
