using GarvoVan.apex;
using Xunit;

namespace GarvoVan.Tests
{
    public class FontTests
    {
        [Fact]
        public void DrawStringDrawsGlyphBitsHighBitLeft()
        {
            var buffer = new int[400 * 225];
            var writer = new StringWriter(buffer, new Font()._fontPixels, 400, 225);
            writer.LoadString("F");
            while (writer.DrawString())
            {
            }

            // The first line lands on text row 1, column 0. Set bits keep the glyph's green byte;
            // Scroller's masks make bit 7 - col the pixel in column col.
            int glyph = ('F' - 32) * 8;
            for (int row = 0; row < 8; row++)
            {
                for (int col = 0; col < 8; col++)
                {
                    bool set = (Font._fontData[glyph + row] & (128 >> col)) != 0;
                    Assert.Equal(set, buffer[(8 + row) * 400 + col] == 0xFF00);
                }
            }
        }
    }
}
