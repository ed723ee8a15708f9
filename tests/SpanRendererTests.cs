/*
 * Checks that a blended face drawn across a gap partly filled by an opaque face leaves each
 * uncovered pixel exactly as the blended face alone would. Draw renders the same scene with and
 * without the opaque face. It uses either a SpanRenderer or a RegularRenderer subclass that writes
 * its queued runs out, with a buffer or paletted texture in glow or alpha mode. The theory then
 * accepts each pixel only as the opaque colour or the lone-face value.
 */
using System.Runtime.Serialization;
using GarvoVan.apex10;
using GarvoVan.apex8;
using Xunit;

namespace GarvoVan.Tests
{
    public class SpanRendererTests
    {
        /// <summary>
        /// The pixel value the theory accepts where the opaque face covers the blended one.
        /// </summary>
        private const int Solid = 0x660000;

        /// <summary>
        /// RegularRenderer keeps its queued runs; this writes them out as SpanRenderer does.
        /// </summary>
        private class FlushedRegularRenderer : RegularRenderer
        {
            public FlushedRegularRenderer(RenderBackBuffer backBuffer) : base(backBuffer, 100, 100)
            {
            }

            public void Flush(RenderBackBuffer backBuffer)
            {
                // Writes the blender's queued runs into the back buffer, which the regular path
                // needs before its pixels can be read.
                _imageBlender.RenderToBuffer(backBuffer);
            }
        }

        /// <summary>
        /// A screen-space triangle whose u is its x, so each column samples its own texel.
        /// </summary>
        private static Face Triangle(params int[] xy)
        {
            var v = new Vertex[3];
            var d = new VertexData[3];
            for (int i = 0; i < 3; i++)
            {
                v[i] = new Vertex { _projectedX = xy[2 * i], _projectedY = xy[2 * i + 1] };
                d[i] = new VertexData { _u = xy[2 * i] };
            }
            return new Face(v[0], v[1], v[2], d[0], d[1], d[2]);
        }

        /// <summary>
        /// Blends a face across columns 0 to 60 over black, after an opaque face over columns 10
        /// to 20 when covered is set, and returns the pixels.
        /// </summary>
        private static int[] Draw(bool regular, bool paletted, bool additive, bool covered)
        {
            var backBuffer = new RenderBackBuffer(64, 16);
            backBuffer.AllocateSpanBuffer();
            // Texel column c is green 2c, which both blend modes keep apart over black.
            var image = new ImagePixelBuffer(256, 256);
            // Made without its constructor, so the renderer sees only the fields set below; the
            // rest keep default values.
            var palettedImage = (PalettedImage)FormatterServices.GetUninitializedObject(typeof(PalettedImage));
            palettedImage._width = 256;
            palettedImage._widthFloat = 256;
            palettedImage._buffer = new byte[65536];
            palettedImage._palette = new int[256];
            for (int i = 0; i < 65536; i++)
            {
                // For column 5: 5 << 9 = 0xA00, green 10. The palette holds the same colour per
                // index, so both textures match.
                image._pixels[i] = (i & 127) << 9;
                palettedImage._buffer[i] = (byte)i;
                palettedImage._palette[i & 255] = (i & 127) << 9;
            }
            IRenderer renderer = regular ? new FlushedRegularRenderer(backBuffer) : (IRenderer)new SpanRenderer(backBuffer, 100, 100);
            if (covered)
            {
                // Drawn before the blended face, over columns 10 to 20 of rows 0 to 15.
                renderer.RenderSolidFace(Triangle(10, 0, 20, 0, 10, 15));
            }
            Face face = Triangle(0, 0, 60, 0, 0, 15);
            if (paletted && additive)
            {
                renderer.RenderPalettedAlpha(face, palettedImage);
            }
            else if (paletted)
            {
                renderer.RenderPalettedGlow(face, palettedImage);
            }
            else if (additive)
            {
                renderer.RenderBufferAlpha(face, image);
            }
            else
            {
                renderer.RenderBufferGlow(face, image);
            }
            if (regular)
            {
                ((FlushedRegularRenderer)renderer).Flush(backBuffer);
            }
            else
            {
                renderer.RenderImageBlenderToBuffer();
            }
            return backBuffer._imageBuffer;
        }

        /// <summary>
        /// Four cases in which each flag is true twice and false twice.
        /// </summary>
        [Theory]
        [InlineData(false, false, true)]
        [InlineData(false, true, false)]
        [InlineData(true, false, false)]
        [InlineData(true, true, true)]
        public void BlendedFace_AcrossCoveredGap_BlendsEveryFreePixelWithItsOwnTexel(bool regular, bool paletted, bool additive)
        {
            int[] alone = Draw(regular, paletted, additive, false);
            int[] behind = Draw(regular, paletted, additive, true);

            for (int i = 0; i < alone.Length; i++)
            {
                // With the 64-wide buffer, i % 64 and i / 64 give the column and row.
                Assert.True(behind[i] == Solid || behind[i] == alone[i], $"pixel {i % 64},{i / 64}: {behind[i]:X6} for {alone[i]:X6}");
            }
        }
    }
}
