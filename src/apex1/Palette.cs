/*
 * Builds and queries a table of colours stored as consecutive red, green and blue bytes, three per
 * entry. Both constructors fill the table with a linear gradient between two 0xRRGGBB colours.
 * GetEntry packs an entry back into that form. The GetPaletteIndex overloads search the other way,
 * from a colour to its index, and throw when nothing matches.
 */
namespace GarvoVan.apex1
{
    using System;
    
    
    public class Palette
    {

        /// <summary>
        /// Number of colours in the table; _entries holds three bytes per colour, so its length is
        /// three times this in both constructors.
        /// </summary>
        private int _entryCount;

        private byte[] _entries;
        
        public Palette(int color1, int color2)
        {
            this._entryCount = 256;
            this._entries = new byte[(this._entryCount * 3)];
            // Each channel's step is its difference between the two colours spread over 255
            // intervals. The masked values are subtracted before the shift, and the arithmetic
            // shift keeps a falling channel negative. Example: red going from 0 to 255 gives a
            // step of 1.0, so entry i has red i.
            float redStep = ((float)((((color2 & 16711680) - (color1 & 16711680)) >> 16))) / 255.0F;
            float greenStep = ((float)((((color2 & 65280) - (color1 & 65280)) >> 8))) / 255.0F;
            float blueStep = ((float)(((color2 & 255) - (color1 & 255)))) / 255.0F;
            float red = ((float)(((color1 & 16711680) >> 16)));
            float green = ((float)(((color1 & 65280) >> 8)));
            float blue = ((float)((color1 & 255)));
            for (int i = 0; (i < this._entryCount); i = (i + 1))
            {
                // The (int) cast truncates toward zero before the byte cast.
                this._entries[(i * 3)] = unchecked((byte)((int)(red)));
                this._entries[(i * 3 + 1)] = unchecked((byte)((int)(green)));
                this._entries[(i * 3 + 2)] = unchecked((byte)((int)(blue)));
                red = (red + redStep);
                green = (green + greenStep);
                blue = (blue + blueStep);
            }
        }
        
        /// <summary>
        /// Gradient from color1 to color2 over count entries, so the last entry reaches color2. count
        /// must be at least 2, since count = 1 divides by zero and gives an infinite step.
        /// </summary>
        public Palette(int color1, int color2, int count)
        {
            this._entryCount = count;
            this._entries = new byte[(this._entryCount * 3)];
            // Example: count 5 with red going from 0 to 200 gives a step of 0.25 and a red step of
            // 50, so the entries' red values are 0, 50, 100, 150 and 200.
            float step = 1.0F / (count - 1);
            float redStep = ((float)((((color2 & 16711680) - (color1 & 16711680)) >> 16))) * step;
            float greenStep = ((float)((((color2 & 65280) - (color1 & 65280)) >> 8))) * step;
            float blueStep = ((float)(((color2 & 255) - (color1 & 255)))) * step;
            float red = ((float)(((color1 & 16711680) >> 16)));
            float green = ((float)(((color1 & 65280) >> 8)));
            float blue = ((float)((color1 & 255)));
            for (int i = 0; (i < count); i = (i + 1))
            {
                this._entries[(i * 3)] = unchecked((byte)((int)(red)));
                this._entries[(i * 3 + 1)] = unchecked((byte)((int)(green)));
                this._entries[(i * 3 + 2)] = unchecked((byte)((int)(blue)));
                red = (red + redStep);
                green = (green + greenStep);
                blue = (blue + blueStep);
            }
        }
        
        public virtual int GetEntryCount()
        {
            return this._entryCount;
        }
        
        /// <summary>
        /// Returns the table itself, not a copy, so writes through the result change this palette.
        /// </summary>
        public virtual byte[] GetEntries()
        {
            return this._entries;
        }
        
        public virtual int GetEntry(int i)
        {
            // Packs entry i as 0xRRGGBB; i is not range-checked, so an index past the table fails
            // on the array access.
            return (((this._entries[(i * 3)] << 16) 
                        + ((this._entries[(i * 3 + 1)] << 8) + this._entries[(i * 3 + 2)])));
        }
        
        public virtual byte GetPaletteIndex(int r, int g, int b)
        {
            // Linear search in table order: with duplicate colours the lowest index wins, and
            // channel values outside 0 to 255 can never match, so they end in the throw.
            for (int i = 0; (i < this._entryCount); i = (i + 1))
            {
                if (((r == this._entries[(i * 3)]) 
                            && ((g == this._entries[(i * 3 + 1)]) 
                            && (b == this._entries[(i * 3 + 2)]))))
                {
                    return ((byte)((i)));
                }
            }
            throw new Exception();
        }
        
        public virtual byte GetPaletteIndex(int rgb)
        {
            // Bits 24 to 31 are masked off, so any alpha byte in rgb is ignored.
            byte red = unchecked((byte)(((rgb & 16711680) >> 16)));
            byte green = unchecked((byte)(((rgb & 65280) >> 8)));
            byte blue = unchecked((byte)((rgb & 255)));
            for (int j = 0; (j < this._entryCount); j = (j + 1))
            {
                if (((red == this._entries[(j * 3)]) 
                            && ((green == this._entries[(j * 3 + 1)]) 
                            && (blue == this._entries[(j * 3 + 2)]))))
                {
                    return ((byte)((j)));
                }
            }
            throw new Exception();
        }
    }
}
