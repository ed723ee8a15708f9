/*
 * Checks that constructing a second rasterizer on a narrower target does not change how the first
 * shades its own, wider target.
 */
using GarvoVan.apex11;
using GarvoVan.apex12;
using Xunit;

namespace GarvoVan.Tests
{
    public class TexturedTriangleRasterizerTests
    {
        [Fact]
        public void DrawShadedTriangle_AfterANarrowerRasterizerIsMade_ShadesTheWholeSpan()
        {
            var target = new TextureImage(64, 16);
            var rasterizer = new TexturedTriangleRasterizer(target);
            // Made only for its construction and then dropped.
            new TexturedTriangleRasterizer(new TextureImage(16, 16));
            var vertices = new[]
            {
                new TexturedColoredVertex { _posX = 0, _posY = 0, _colorR = 200, _colorG = 0, _colorB = 0 },
                new TexturedColoredVertex { _posX = 40, _posY = 0, _colorR = 200, _colorG = 0, _colorB = 0 },
                new TexturedColoredVertex { _posX = 0, _posY = 10, _colorR = 200, _colorG = 0, _colorB = 0 },
            };

            // Pixel 30 of row 0 is inside the 0 to 40 span but past the 16-pixel width of the
            // other target.
            rasterizer.DrawShadedTriangle(new TextureImage(256, 256), vertices);

            // Half the vertex colour plus half of the black texture.
            Assert.Equal(0x640000, target._buffer[30]);
        }
    }
}
