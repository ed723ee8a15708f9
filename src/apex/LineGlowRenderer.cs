/*
 * Draws glowing lines that start at every zero pixel of a mask image, adding a colour gradient
 * along each line with per-channel saturation. The constructor turns the mask into a flat array of
 * x, y start points and builds the gradient table. Animate then moves a focus point on sine paths
 * and, for each start point, draws a line to a far end derived from its offset to that focus.
 * DrawBlurredLine clips and rasterises each line. _mode chooses between the back buffer, where the
 * gradient also fades in over successive calls, and a separate offscreen array.
 */
using GarvoVan.apex1;
using GarvoVan.apex10;

namespace GarvoVan.apex
{
    public class LineGlowRenderer
    {
        private static int MinX = 0;
        private static int MaxX = 399;
        private static int MinY = 0;
        private static int MaxY = 224;
        private RenderBackBuffer _backBuffer;
        private ImagePixelBuffer _image;
        private int _offsetX;
        private int _offsetY;
        private float _phaseX;
        private float _phaseY;
        private int _pointCount;
        private int _coordCount;
        private int[] _points;
        private int[] _gradient;
        private int[] _spareTable;
        private int _spareValue;
        private int[] _offscreen;
        private float _scale;
        private float _angle;
        private int _gradientStart;
        private int _mode;

        public LineGlowRenderer(RenderBackBuffer backBuffer, Texture8 mask, ImagePixelBuffer image)
        {
            _scale = 1.0f;
            _angle = 1.570796f;
            _gradientStart = 128;
            _backBuffer = backBuffer;
            _image = image;
            // The table has 512 entries, but BuildGradient fills only indices 0 to 127. The rest
            // stay 0, so line pixels read from index 128 onward add nothing.
            _gradient = new int[512];
            BuildGradient(_gradient, 1053792, 132416);
            _offscreen = new int[_backBuffer.GetWidth() * _backBuffer.GetHeight()];
            int count = 0;

            // The first pass only counts zero pixels so _points can be sized exactly; the second
            // pass stores them in the same row-major order.
            for (int i = 0; i < mask.GetHeight(); i++)
            {
                for (int j = 0; j < mask.GetWidth(); j++)
                {
                    if (mask.GetPixel(j, i) == 0)
                    {
                        count++;
                    }
                }
            }

            _points = new int[count * 2];
            _pointCount = count;
            _coordCount = count * 2;
            int index = 0;

            for (int y = 0; y < mask.GetHeight(); y++)
            {
                for (int x = 0; x < mask.GetWidth(); x++)
                {
                    if (mask.GetPixel(x, y) == 0)
                    {
                        _points[index++] = x;
                        _points[index++] = y;
                    }
                }
            }
        }

        public int GetMode()
        {
            return _mode;
        }

        public void SetMode(int mode)
        {
            _mode = mode;
        }

        private void BuildGradient(int[] table, int fromColor, int toColor)
        {
            // 0.007874016 is 1/127, so entries 0 through 127 run from fromColor to toColor
            // inclusive. The right shift is arithmetic, so a negative channel difference stays
            // negative.
            float stepRed = (((toColor & 16711680) - (fromColor & 16711680)) >> 16) * 0.007874016f;
            float stepGreen = (((toColor & 65280) - (fromColor & 65280)) >> 8) * 0.007874016f;
            float stepBlue = ((toColor & 255) - (fromColor & 255)) * 0.007874016f;
            float red = (fromColor & 16711680) >> 16;
            float green = (fromColor & 65280) >> 8;
            float blue = fromColor & 255;

            for (int i = 0; i < 128; i++)
            {
                // The & binds after the additions, clearing the low bit of every byte so the entry
                // can take part in the saturating add.
                table[i] = ((int)red << 16) + ((int)green << 8) + (int)blue & 16711422;
                red += stepRed;
                green += stepGreen;
                blue += stepBlue;
            }
        }

        public void Animate()
        {
            // The focus swings up to 96 pixels off the screen centre on each axis, at different
            // speeds.
            int offsetX = (int)(System.Math.Sin((double)_phaseX) * 96.0);
            int offsetY = (int)(System.Math.Sin((double)_phaseY) * 96.0);
            _phaseX += 0.08f * Program.Delta(30.0f);
            _phaseY += 0.14f * Program.Delta(30.0f);
            int width = _backBuffer.GetWidth();
            int height = _backBuffer.GetHeight();
            float scale = width >> 1;
            int centerX = (width >> 1) - offsetX;
            int centerY = (height >> 1) - offsetY;
            int index = 0;
            while (index < _coordCount)
            {
                float dx = _points[index] - centerX;
                float dy = _points[index + 1] - centerY;
                // Arguments are evaluated left to right, so the two index++ reads give x and then
                // y; dx and dy were read before them. The end point is the offset from the focus
                // scaled by width/2 and shifted by width and height, then left to DrawBlurredLine
                // to clip.
                DrawBlurredLine(_points[index++], _points[index++], (int)(dx * scale + width), (int)(dy * scale + height));
            }

            if (_mode == 0)
            {
                // In mode 0 the first gradient index drops by 4 per call, from 128 to 0. Lines
                // therefore brighten in from nothing over 32 calls.
                _gradientStart -= 4;
                if (_gradientStart < 0)
                {
                    _gradientStart = 0;
                }
            }
        }

        /// <summary>
        /// Clips against x 0..399 and y 0..224 using the original slope, then draws with Bresenham
        /// stepping. The final end point itself is not drawn, because the loops stop on reaching
        /// it.
        /// </summary>
        public void DrawBlurredLine(int x1, int y1, int x2, int y2)
        {
            int dx = x2 - x1;
            int dy = y2 - y1;
            if (x1 < 0)
            {
                // Slides the start along the line to x = 0 by similar triangles, measured from the
                // other end point.
                y1 = -x2 * dy / dx + y2;
                x1 = 0;
            }
            else if (x1 > MaxX)
            {
                y1 = (MaxX - x2) * dy / dx + y2;
                x1 = MaxX;
            }

            if (x2 < 0)
            {
                y2 = -x1 * dy / dx + y1;
                x2 = 0;
            }
            else if (x2 > MaxX)
            {
                y2 = (MaxX - x1) * dy / dx + y1;
                x2 = MaxX;
            }

            if (y1 < 0)
            {
                x1 = -y2 * dx / dy + x2;
                y1 = 0;
            }
            else if (y1 > 224)
            {
                x1 = (224 - y2) * dx / dy + x2;
                y1 = 224;
            }

            if (y2 < 0)
            {
                x2 = -y1 * dx / dy + x1;
                y2 = 0;
            }
            else if (y2 > 224)
            {
                x2 = (224 - y1) * dx / dy + x1;
                y2 = 224;
            }

            dx = x2 - x1;
            dy = y2 - y1;
            var gradient = _gradient;
            var colorIndex = _gradientStart;
            var target = _backBuffer._imageBuffer;
            if (_mode == 0)
            {
                target = _backBuffer._imageBuffer;
            }
            else
            {
                target = _offscreen;
            }

            int twoDx;
            sbyte stepX;
            if (dx >= 0)
            {
                stepX = 1;
                twoDx = dx << 1;
            }
            else
            {
                stepX = -1;
                twoDx = -(dx << 1);
            }

            int twoDy, stepY;
            if (dy >= 0)
            {
                // Vertical steps move lineStart by a whole row, so y is tracked as a buffer offset
                // rather than as a row number.
                stepY = _backBuffer.GetWidth();
                twoDy = dy << 1;
            }
            else
            {
                stepY = -_backBuffer.GetWidth();
                twoDy = -(dy << 1);
            }

            int x = x1;
            var lineStart = y1 * _backBuffer.GetWidth();
            // y2 becomes a row offset so the Y-major loop can compare it with lineStart directly.
            y2 *= _backBuffer.GetWidth();
            if (twoDx > twoDy)
            {
                int error = twoDy - (twoDx >> 1);
                while (x != x2)
                {
                    // colorIndex advances once per pixel, so the added colour shifts from
                    // fromColor toward toColor with distance from the start point.
                    var glow = gradient[colorIndex++];
                    int sum = (target[lineStart + x] & 16711422) + glow;
                    int carry = sum & 16843008;
                    target[lineStart + x] = carry - (carry >> 8) | sum;
                    if (error >= 0)
                    {
                        lineStart += stepY;
                        error -= twoDx;
                    }

                    x += stepX;
                    error += twoDy;
                }
            }
            else
            {
                int error = twoDx - (twoDy >> 1);
                while (lineStart != y2)
                {
                    var glow = gradient[colorIndex++];
                    int sum = (target[lineStart + x] & 16711422) + glow;
                    int carry = sum & 16843008;
                    target[lineStart + x] = carry - (carry >> 8) | sum;

                    if (error >= 0)
                    {
                        x += stepX;
                        error -= twoDy;
                    }

                    lineStart += stepY;
                    error += twoDx;
                }
            }
        }
    }
}
