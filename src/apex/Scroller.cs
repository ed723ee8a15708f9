/*
 * Scrolls a text through a 400 by 8 pixel buffer one pixel column per Advance call, drawing each
 * column from an 8 by 8 bitmap font. Advance shifts the whole buffer left and draws the next glyph
 * column at the right edge. After eight columns it moves to the next character, wrapping to the
 * start of the text.
 */
using System;
using GarvoVan.apex10;

namespace GarvoVan.apex
{
    public class Scroller : ImagePixelBuffer
    {
        private char[] _chars;
        private int    _currentChar;
        private int    _currentCol;
        /// <summary>
        /// Each glyph is eight bytes, one per row, and the font starts at character 32.
        /// </summary>
        private static sbyte[] _fontData;

        public Scroller(string text)
        {
            _fontData = Font._fontData;
            _pixels = new int[400 * 8];
            _width = 400;
            _height = 8;

            _chars = text.ToCharArray();
            _currentChar = 0;
            _currentCol = 0;
        }

        public void Advance()
        {
            // The index wraps before drawing, so the text repeats without a gap.
            if (_currentChar >= _chars.Length)
            {
                _currentChar = 0;
            }
            MoveScreenLeft();
            char col;
            // Column 0 selects bit 7 (mask 128), the glyph's leftmost pixel, down to column 7,
            // which selects bit 0.
            if (_currentCol == 0)
            {
                col = (char)128;
            }
            else if (_currentCol == 1)
            {
                col = (char)64;
            }
            else if (_currentCol == 2)
            {
                col = (char)32;
            }
            else if (_currentCol == 3)
            {
                col = (char)16;
            }
            else if (_currentCol == 4)
            {
                col = (char)8;
            }
            else if (_currentCol == 5)
            {
                col = (char)4;
            }
            else if (_currentCol == 6)
            {
                col = (char)2;
            }
            else
            {
                col = (char)1;
            }
            RenderColumn(col);
            _currentCol++;
            if (_currentCol == 8)
            {
                _currentChar++;
                _currentCol = 0;
            }
        }

        private void MoveScreenLeft()
        {
            // Shifts each of the eight rows left by one pixel. The last column keeps its old value
            // until RenderColumn overwrites it.
            for (int i = 1; i < 400; i++)
            {
                _pixels[i - 1] = _pixels[i];
                _pixels[i - 1 + 400] = _pixels[i + 400];
                _pixels[i - 1 + 800] = _pixels[i + 800];
                _pixels[i - 1 + 1200] = _pixels[i + 1200];
                _pixels[i - 1 + 1600] = _pixels[i + 1600];
                _pixels[i - 1 + 2000] = _pixels[i + 2000];
                _pixels[i - 1 + 2400] = _pixels[i + 2400];
                _pixels[i - 1 + 2800] = _pixels[i + 2800];
            }
        }

        private void RenderColumn(int mask)
        {
            // For example, 'A' (65) starts at (65 - 32) * 8 = 264.
            int offset = (_chars[_currentChar] - 32) * 8;

            // The clamp maps characters below 32 to the first glyph and characters above 127 to
            // the glyph at offset 760, which is character 127.
            offset = Math.Max(0, Math.Min(760, offset));

            for (int row = 0; row < 8; row++)
            {
                if ((_fontData[offset + row] & mask) != 0)
                {
                    // Set bits become white pixels and clear bits become black.
                    _pixels[row * 400 + (400 - 1)] = 0xFFFFFF;
                }
                else
                {
                    _pixels[row * 400 + (400 - 1)] = 0x000000;
                }
            }
        }
    }
}
