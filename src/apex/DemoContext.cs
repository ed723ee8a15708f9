using GarvoVan.apex10;

namespace GarvoVan.apex
{
    /// <summary>
    /// Shared 2D drawing into the demo's back buffer: plain copies, saturating adds, scaled
    /// additive sprites and whole-frame fades. Pixels are 0x00RRGGBB and every draw is clipped to
    /// the buffer.
    /// </summary>
    public class DemoContext
    {
        private readonly RenderBackBuffer _backBuffer;

        public DemoContext(RenderBackBuffer backBuffer)
        {
            _backBuffer = backBuffer;
        }

        /// <summary>
        /// Subtracts the packed grey level from every channel, stopping at 0: 0 leaves the frame
        /// unchanged and 0xFFFFFF turns it black.
        /// </summary>
        public void Fade(int level)
        {
            int[] buffer = _backBuffer._imageBuffer;
            int length = buffer.Length;
            for (int i = 0; i < length; i++)
            {
                // 255 - min(255, (255 - c) + level) is max(0, c - level) in every channel.
                buffer[i] = AddSaturated(buffer[i] ^ 0xffffff, level) ^ 0xffffff;
            }
        }

        /// <summary>
        /// Copies the image with its top-left corner at (x, y).
        /// </summary>
        public void DrawImage(int x, int y, ImagePixelBuffer image)
        {
            Blit(x, y, image, false);
        }

        /// <summary>
        /// Copies the scroller's text strip, black background included, so the text stays readable
        /// over the tunnel.
        /// </summary>
        public void DrawScroller(int x, int y, Scroller scroller)
        {
            Blit(x, y, scroller, false);
        }

        /// <summary>
        /// Adds the image with its top-left corner at (x, y), each channel saturating at 255.
        /// </summary>
        public void AddImage(int x, int y, ImagePixelBuffer image)
        {
            Blit(x, y, image, true);
        }

        /// <summary>
        /// Stretches the image over x0..x1-1, y0..y1-1 and adds it, each source channel first
        /// scaled by the matching channel of colour (0xFFFFFF is full brightness, 0 adds nothing).
        /// </summary>
        public void AddStretched(ImagePixelBuffer image, int x0, int y0, int x1, int y1, int colour)
        {
            int width = x1 - x0;
            int height = y1 - y0;
            if (width <= 0 || height <= 0)
            {
                return;
            }
            int bufferWidth = _backBuffer._imagePixelBuffer._width;
            int bufferHeight = _backBuffer._imagePixelBuffer._height;
            int startX = x0 < 0 ? 0 : x0;
            int startY = y0 < 0 ? 0 : y0;
            int endX = x1 > bufferWidth ? bufferWidth : x1;
            int endY = y1 > bufferHeight ? bufferHeight : y1;
            if (startX >= endX || startY >= endY)
            {
                return;
            }
            // 16.16 source steps per screen pixel; clipped-off columns and rows are skipped by
            // starting the source coordinate further in.
            int du = (image._width << 16) / width;
            int dv = (image._height << 16) / height;
            int r = colour >> 16 & 0xff;
            int g = colour >> 8 & 0xff;
            int b = colour & 0xff;
            int[] buffer = _backBuffer._imageBuffer;
            int[] pixels = image._pixels;
            int v = (startY - y0) * dv;
            for (int y = startY; y < endY; y++)
            {
                int row = (v >> 16) * image._width;
                int u = (startX - x0) * du;
                int index = y * bufferWidth + startX;
                for (int x = startX; x < endX; x++)
                {
                    int p = pixels[row + (u >> 16)];
                    int scaled = ((p >> 16 & 0xff) * r / 255 << 16) + ((p >> 8 & 0xff) * g / 255 << 8) + (p & 0xff) * b / 255;
                    buffer[index] = AddSaturated(buffer[index], scaled);
                    index++;
                    u += du;
                }
                v += dv;
            }
        }

        /// <summary>
        /// Stretches a flare over x0..x1-1, y0..y1-1 and adds it at full brightness.
        /// </summary>
        public void AddFlare(ImagePixelBuffer image, int x0, int y0, int x1, int y1)
        {
            AddStretched(image, x0, y0, x1, y1, 0xffffff);
        }

        /// <summary>
        /// Adds the packed grey to every channel, stopping at 255: 0 leaves the frame unchanged
        /// and 0xFFFFFF turns it white, so a falling grey fades in from white.
        /// </summary>
        public void Brighten(int grey)
        {
            int[] buffer = _backBuffer._imageBuffer;
            int length = buffer.Length;
            for (int i = 0; i < length; i++)
            {
                buffer[i] = AddSaturated(buffer[i], grey);
            }
        }

        private void Blit(int x, int y, ImagePixelBuffer image, bool additive)
        {
            int bufferWidth = _backBuffer._imagePixelBuffer._width;
            int bufferHeight = _backBuffer._imagePixelBuffer._height;
            int startX = x < 0 ? 0 : x;
            int startY = y < 0 ? 0 : y;
            int endX = x + image._width > bufferWidth ? bufferWidth : x + image._width;
            int endY = y + image._height > bufferHeight ? bufferHeight : y + image._height;
            int[] buffer = _backBuffer._imageBuffer;
            int[] pixels = image._pixels;
            for (int row = startY; row < endY; row++)
            {
                int src = (row - y) * image._width + (startX - x);
                int dest = row * bufferWidth + startX;
                for (int column = startX; column < endX; column++)
                {
                    buffer[dest] = additive ? AddSaturated(buffer[dest], pixels[src]) : pixels[src];
                    src++;
                    dest++;
                }
            }
        }

        /// <summary>
        /// Adds two 0x00RRGGBB colours channel by channel, capping each at 255 without losing the
        /// low bits.
        /// </summary>
        private static int AddSaturated(int a, int b)
        {
            // Sums of the low seven bits cannot carry into the next channel; bit 7 of each
            // channel is then put back with XOR.
            int low = (a & 0x7f7f7f) + (b & 0x7f7f7f);
            int high = (a ^ b) & 0x808080;
            // A channel overflows when both top bits are set, or one is and the low sum carried
            // into bit 7.
            int carry = ((a & b) | (low & high)) & 0x808080;
            // Each carry bit at 7 becomes 0xFF over its own channel, e.g. 0x100 - 0x1.
            return (low ^ high) | ((carry << 1) - (carry >> 7));
        }
    }
}
