namespace GarvoVan.apex1
{
    using System;
    
    
    /// <summary>
    /// Stores entries as packed RGB triples, three bytes per entry, in red, green, blue order.
    /// </summary>
    public class Palette
    {

        private int _entryCount;

        private byte[] _entries;
        
        /// <summary>
        /// Builds a 256-entry gradient from color1 to color2, stepping each channel by (end -
        /// start) / 255; for example, red going from 0 to 255 rises by exactly 1 per entry.
        /// </summary>
        public Palette(int color1, int color2)
        {
            this._entryCount = 256;
            this._entries = new byte[(this._entryCount * 3)];
            // The masked channels are subtracted before shifting; a negative difference stays
            // negative because >> keeps the sign.
            float f = ((float)((((color2 & 16711680) - (color1 & 16711680)) >> 16))) / 255.0F;
            float f1 = ((float)((((color2 & 65280) - (color1 & 65280)) >> 8))) / 255.0F;
            float f2 = ((float)(((color2 & 255) - (color1 & 255)))) / 255.0F;
            float f3 = ((float)(((color1 & 16711680) >> 16)));
            float f4 = ((float)(((color1 & 65280) >> 8)));
            float f5 = ((float)((color1 & 255)));
            for (int i = 0; (i < 256); i = (i + 1))
            {
                this._entries[(i * 3)] = unchecked((byte)((int)(f3)));
                this._entries[(i * 3 + 1)] = unchecked((byte)((int)(f4)));
                this._entries[(i * 3 + 2)] = unchecked((byte)((int)(f5)));
                f3 = (f3 + f);
                f4 = (f4 + f1);
                f5 = (f5 + f2);
            }
        }
        
        /// <summary>
        /// Gradient from colour i to colour j over k entries, so the last entry reaches j. k must
        /// be at least 2, since k = 1 divides by zero and gives an infinite step.
        /// </summary>
        public Palette(int i, int j, int k)
        {
            this._entryCount = k;
            this._entries = new byte[(this._entryCount * 3)];
            float f = 1.0F / (k - 1);
            float f1 = ((float)((((j & 16711680) - (i & 16711680)) >> 16))) * f;
            float f2 = ((float)((((j & 65280) - (i & 65280)) >> 8))) * f;
            float f3 = ((float)(((j & 255) - (i & 255)))) * f;
            float f4 = ((float)(((i & 16711680) >> 16)));
            float f5 = ((float)(((i & 65280) >> 8)));
            float f6 = ((float)((i & 255)));
            for (int l = 0; (l < k); l = (l + 1))
            {
                // Truncation to int drops fractional parts, so entries can land one below the
                // exact interpolated value.
                this._entries[(l * 3)] = unchecked((byte)((int)(f4)));
                this._entries[(l * 3 + 1)] = unchecked((byte)((int)(f5)));
                this._entries[(l * 3 + 2)] = unchecked((byte)((int)(f6)));
                f4 = (f4 + f1);
                f5 = (f5 + f2);
                f6 = (f6 + f3);
            }
        }
        
        public virtual int GetEntryCount()
        {
            return this._entryCount;
        }
        
        public virtual byte[] GetEntries()
        {
            return this._entries;
        }
        
        /// <summary>
        /// Repacks the stored triple as 0xRRGGBB, with alpha zero.
        /// </summary>
        public virtual int GetEntry(int i)
        {
            return (((this._entries[(i * 3)] << 16) 
                        + ((this._entries[(i * 3 + 1)] << 8) + this._entries[(i * 3 + 2)])));
        }
        
        /// <summary>
        /// Linear search that returns the first exact match; it throws when nothing matches, and
        /// indices above 255 wrap when cast to byte.
        /// </summary>
        public virtual byte GetPaletteIndex(int r, int g, int b)
        {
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
        
        /// <summary>
        /// Same search as the three-argument overload, taking packed 0xRRGGBB; bits above 24 are
        /// ignored.
        /// </summary>
        public virtual byte GetPaletteIndex(int i)
        {
            byte red = unchecked((byte)(((i & 16711680) >> 16)));
            byte green = unchecked((byte)(((i & 65280) >> 8)));
            byte blue = unchecked((byte)((i & 255)));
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
