/*
 * Runs a rotating, zooming texture effect until its cue time. On each pass RenderEffect rotates a
 * square of texture coordinates around the texture centre, and RenderZoomer walks its left and
 * right edges down the screen. RenderZoomerScanline then fills each row with bilinearly filtered
 * texels averaged with what the back buffer already holds. Perform never clears the buffer, so
 * each frame blends with the previous one, overlay included, before painting.
 */
using GarvoVan.apex10;
using System;

namespace GarvoVan.apex
{
    public class Part07
    {
        private RenderBackBuffer _backBuffer;
        private int _width;
        private int _height;
        private ImagePixelBuffer _imgZoomRot1;
        private BlendSource _imgZoomRot2;
        private DemoContext _context;
        private float _rotation;
        private float _zoom;
        private long _partStartTime;
        private int _frameCounter;
        private Demo _demo;

        public Part07(RenderBackBuffer backBuffer, DemoContext context, Demo demo)
        {
            _backBuffer = backBuffer;
            _context = context;
            _demo = demo;
            Init();
        }

        public void Init()
        {
            _width = 400;
            _height = 225;
            // Sampling treats this image as 256 rows of 256 pixels, so it needs at least 65536
            // pixels.
            _imgZoomRot1 = new ImagePixelBuffer(_demo.LoadImage("data/zoomrot1.jpg"));
            _imgZoomRot2 = new BlendSource(new ImagePixelBuffer(_demo.LoadImage("data/zoomrot2.jpg")));
            _rotation = 0.0f;
            _zoom = 1.0f;
        }

        public void Perform()
        {
            _partStartTime = Program.CurrentTimeMillis();
            _frameCounter = 0;
            while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs6)
            {
                RenderEffect();
                ImageBlendLibrary.BlendAddSaturated(_imgZoomRot2, _backBuffer, 0, 0);
                // _zoom falls without bound, so the sine in RenderEffect keeps cycling the scale
                // through zero and through negative values, which mirror the texture.
                _zoom -= 0.05f * Program.Delta(30.0f);
                _frameCounter++;
                Paint();
            }
            _imgZoomRot1 = null;
            _imgZoomRot2 = null;
        }

        public void Paint()
        {
            _demo.Paint();
        }

        private void RenderEffect()
        {
            _rotation += 0.046f * Program.Delta(30.0f);
            // Corners 1 to 4 are the screen's top-left, top-right, bottom-right and bottom-left.
            // RenderZoomer interpolates 1 to 4 down the left edge and 2 to 3 down the right.
            float scale = (float)Math.Sin(_zoom) * 2f;
            float x1 = (-128f * scale);
            float y1 = (-128f * scale);
            float x2 = (128f * scale);
            float y2 = (-128f * scale);
            float x3 = (128f * scale);
            float y3 = (128f * scale);
            float x4 = (-128f * scale);
            float y4 = (128f * scale);
            float sin = (float)Math.Sin(_rotation);
            float cos = (float)Math.Cos(_rotation);
            // Rotates each corner, converts it to 16.16 and adds 8388608, which is 128 << 16, to
            // centre on texel (128, 128). With rotation 0 and scale 1, u1 is 0 and u2 is 256 <<
            // 16, so one row spans the full texture width.
            int u1 = (int)((((cos * x1) + (sin * y1)) * 65536.0f)) + 8388608;
            int v1 = (int)((((-sin * x1) + (cos * y1)) * 65536.0f)) + 8388608;
            int u2 = (int)((((cos * x2) + (sin * y2)) * 65536.0f)) + 8388608;
            int v2 = (int)((((-sin * x2) + (cos * y2)) * 65536.0f)) + 8388608;
            int u3 = (int)((((cos * x3) + (sin * y3)) * 65536.0f)) + 8388608;
            int v3 = (int)((((-sin * x3) + (cos * y3)) * 65536.0f)) + 8388608;
            int u4 = (int)((((cos * x4) + (sin * y4)) * 65536.0f)) + 8388608;
            int v4 = (int)((((-sin * x4) + (cos * y4)) * 65536.0f)) + 8388608;
            RenderZoomer(u1, v1, u2, v2, u3, v3, u4, v4);
        }

        private void RenderZoomer(int u1, int v1, int u2, int v2, int u3, int v3, int u4, int v4)
        {
            int[] texture = _imgZoomRot1._pixels;
            int[] buffer = _backBuffer._imageBuffer;
            int rows = _height;
            // Per-row edge steps. The division truncates, and the loop stops one step short of
            // corners 4 and 3.
            int du1 = (u4 - u1) / rows;
            int dv1 = (v4 - v1) / rows;
            int du2 = (u3 - u2) / rows;
            int dv2 = (v3 - v2) / rows;
            for (int y = 0; y < rows; y++)
            {
                RenderZoomerScanline(y * _width, _width, texture, buffer, u1, v1, u2, v2);
                u1 += du1;
                v1 += dv1;
                u2 += du2;
                v2 += dv2;
            }
        }

        private void RenderZoomerScanline(int lineStart, int width, int[] texture, int[] backBuffer, int u, int v, int uEnd, int vEnd)
        {
            int du = (uEnd - u) / width;
            int dv = (vEnd - v) / width;
            // Added as a uint to the int u, this makes a long sum. 0xFFFF0000 adds 65535 to the
            // integer part, which after & 255 selects the column to the left with wrap; for
            // example, column 0 becomes 255.
            uint neighbourOffsetU = (uint)4294901760L;
            // In the >> 8 space a row is 256, so 0xFFFFFF00 is minus one row; only bits 8..15
            // survive the 65280 mask, so it selects the neighbouring row within the 256-row wrap.
            uint neighbourOffsetV = (uint)4294967040L;
            for (int i = 0; i < width; i++)
            {
                // The byte just below each coordinate's integer part is the 8-bit fraction used as
                // a blend weight. Its inverse is 255 minus it, so each weight pair sums to 255.
                uint fracU = (uint)((u >> 8) & 255);
                uint invFracU = 255 - fracU;
                uint fracV = (uint)((v >> 8) & 255);
                uint invFracV = 255 - fracV;
                int texel00 = texture[(((u >> 16) & 255) + ((v >> 8) & 65280))];
                uint texel10 = (uint)texture[(((u + neighbourOffsetU >> 16) & 255L) + ((v >> 8) & 65280))];
                uint texel01 = (uint)texture[(((u >> 16) & 255) + (((v >> 8) + neighbourOffsetV) & 65280))];
                uint texel11 = (uint)texture[(((u + neighbourOffsetU >> 16) & 255L) + (((v >> 8) + neighbourOffsetV) & 65280))];
                // Red and blue are scaled in one multiply: an 8-bit channel times an 8-bit weight
                // fits in 16 bits, so the 0xFF00FF00 mask keeps both high bytes without overlap,
                // and >> 8 brings them back. Green is scaled alone the same way. The current texel
                // takes fracU and its left neighbour takes invFracU.
                uint rb00 = (((uint)((texel00 & (uint)16711935)) * fracU & 4278255360) >> 8);
                uint g00 = (((uint)((texel00 & (uint)65280)) * fracU & (uint)16711680) >> 8);
                uint rb10 = (((texel10 & 16711935) * invFracU & 4278255360) >> 8);
                uint g10 = (((texel10 & 65280) * invFracU & (uint)16711680) >> 8);
                uint rb01 = ((texel01 & 16711935) * fracU & 4278255360) >> 8;
                uint g01 = ((texel01 & 65280) * fracU & (uint)16711680) >> 8;
                uint rb11 = ((texel11 & 16711935) * invFracU & 4278255360) >> 8;
                uint g11 = ((texel11 & 65280) * invFracU & (uint)16711680) >> 8;
                // The horizontal results are summed and masked back into separate channels. They
                // are then weighted vertically: the current row by fracV and the row above by
                // invFracV.
                rb00 += rb10;
                rb00 &= 16711935;
                rb00 = ((rb00 * fracV & 4278255360) >> 8);
                g00 = (((g00 + g10) * fracV & (uint)16711680) >> 8);
                rb01 += rb11;
                rb01 &= 16711935;
                rb01 = ((rb01 * invFracV & 4278255360) >> 8);
                g01 = (((g01 + g11) * invFracV & (uint)16711680) >> 8);
                int background = backBuffer[lineStart + i];
                // The four terms add up to the filtered colour. It is halved per channel and added
                // to the halved background, a 50/50 blend that cannot overflow a byte.
                backBuffer[lineStart + i] = ((int)(rb00 + g00 + rb01 + g01) >> 1 & 8355711) + ((background >> 1) & 8355711);
                u += du;
                v += dv;
            }
        }
    }
}
