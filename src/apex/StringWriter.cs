/*
 * Draws text into an int pixel buffer as rows of 8×8 glyphs taken from a font array of 64 pixels
 * per character. LoadString moves to the next text row, scrolls the buffer up once the bottom is
 * reached, and primes per-character counters. Each later DrawString call advances those counters
 * and returns false once every character has finished.
 */
namespace GarvoVan.apex
{
    /// <summary>
    /// Writes the loading text a line at a time; each character appears in turn on a green block
    /// that fades to black.
    /// </summary>
    public class StringWriter
    {
        private int[] _buffer;
        private int[] _fontPixels;
        private int _width;
        private int _height;
        private int[] _charOffsets;
        private int[] _bgGradient;
        private int _lineNum;
        private int _stringStart;
        private int _stringEnd;

        public StringWriter(int[] buffer, int[] fontPixels, int width, int height)
        {
            _buffer = buffer;
            _fontPixels = fontPixels;
            _width = width;
            _height = height;
            _charOffsets = new int[_width / 8];
            _bgGradient = new int[_width / 8];
            _lineNum = _stringStart = _stringEnd = 0;
        }

        /// <summary>
        /// Moves the buffer up by i text rows of 8 pixels and zeroes the freed rows. With width
        /// 400, height 200 and i = 1, 76800 pixels move from offset 3200 to 0 and the last 3200 are
        /// cleared.
        /// </summary>
        public void ScrollUp(int i)
        {
            Program.ArrayCopy(_buffer, i * 8 * _width, _buffer, 0, _width * _height - i * 8 * _width);
            int num = _width * _height - i * 8 * _width;
            i = i * _width * 8;
            for (int j = 0; j < i; j++)
            {
                _buffer[num++] = 0;
            }
        }

        public void LoadString(string s)
        {
            int l = s.Length;
            char[] ac = s.ToCharArray();
            int k = 255;
            if (l >= _width / 8)
            {
                l = _width / 8;
            }
            for (int i = 0; i < l; i++)
            {
                // Glyphs start at the space character, 64 pixels each; for example, 'A' (65) gives
                // 33 × 64 = 2112.
                _charOffsets[i] = (ac[i] - 32) * 64;
                // Counters start at 255 + i, so character i waits i calls before its first draw.
                // This makes characters appear one per call, left to right.
                _bgGradient[i] = k++;
            }
            _stringStart = 0;
            _stringEnd = l;
            // The row advances before drawing, so the first string lands on row 1. An empty string
            // still uses up a row, but DrawString then returns false at once.
            _lineNum++;
            if (_lineNum >= _height / 8)
            {
                _lineNum = _height / 8 - 1;
                ScrollUp(1);
            }
        }

        public bool DrawString()
        {
            if (_stringEnd <= 0)
            {
                return false;
            }
            if (_stringStart >= _stringEnd)
            {
                return false;
            }
            int position = _lineNum * 8 * _width + _stringStart * 8;
            for (int j = _stringStart; j < _stringEnd; j++)
            {
                if (_bgGradient[j] > 255)
                {
                    _bgGradient[j]--;
                }
                else if (_bgGradient[j] < 0)
                {
                    // Each draw lowers the counter by 8, so a character is drawn 32 times (255
                    // down to 7) and then skipped. Moving _stringStart past finished characters
                    // ends the work once all have faded.
                    _stringStart = j + 1;
                }
                else
                {
                    DrawCharacter(position, _charOffsets[j], _bgGradient[j]);
                    _bgGradient[j] -= 8;
                }
                position += 8;
            }
            return true;
        }

        private void DrawCharacter(int pos, int charOffset, int bg)
        {
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    int l = _fontPixels[charOffset + i * 8 + j];
                    if (l != 0)
                    {
                        // Glyph pixels keep only their green byte. Empty pixels get the counter as
                        // green, which darkens as the counter falls.
                        _buffer[pos + (i * _width) + j] = l & 65280;
                    }
                    else
                    {
                        _buffer[pos + (i * _width) + j] = bg << 8;
                    }
                }
            }
        }
    }
}
