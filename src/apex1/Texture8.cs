/*
 * Holds an 8-bit indexed image: one palette index byte per pixel, stored row by row. The Image
 * constructor converts each pixel to its Palette index and aborts the whole conversion at the
 * first colour missing from the palette. The getters then read single bytes either by coordinates
 * or by flat index.
 */
namespace GarvoVan.apex1
{
    using System;
    
    
    public class Texture8
    {
        
        /// <summary>
        /// The same array that GetBuffer returns; because the field is public, it can also be
        /// written or replaced directly.
        /// </summary>
        public byte[] _buffer;

        private int _width;

        private int _height;
        
        public Texture8(int width, int height)
        {
            this._width = width;
            this._height = height;
            this._buffer = new byte[(this._width * this._height)];
        }
        
        public Texture8(Image image, Palette palette)
        {
            this._width = image.getWidth(null);
            this._height = image.getHeight(null);
            System.Console.WriteLine((("Texture8 size: " + this._width.ToString()) 
                            + ("*" + this._height.ToString())));
            this._buffer = new byte[(this._width * this._height)];
            int[] pixels = new int[(this._width * this._height)];
            image.ReadPixels(pixels);
            for (int i = 0; (i < (this._height * this._width)); i = (i + 1))
            {
                try
                {
                    // The top byte is masked off so alpha does not take part in the palette
                    // lookup.
                    this._buffer[i] = palette.GetPaletteIndex((pixels[i] & 16777215));
                }
                catch (Exception)
                {
                    // Prints the unmatched colour's red, green and blue values, then rethrows, so
                    // the constructor fails with the original exception.
                    System.Console.WriteLine("Palette.getPaletteIndex() failed.");
                    System.Console.WriteLine(((((pixels[i] & 16711680) >> 16).ToString() 
                                        + (" " + ((pixels[i] & 65280) >> 8).ToString()))
                                        + (" " + (pixels[i] & 255).ToString())));
                    throw;
                }
            }
        }
        
        public virtual byte[] GetBuffer()
        {
            return this._buffer;
        }
        
        public virtual int GetWidth()
        {
            return this._width;
        }
        
        public virtual int GetHeight()
        {
            return this._height;
        }
        
        /// <summary>
        /// Row-major indexing: the pixel at (x, y) sits at y * width + x, with no bounds check
        /// beyond the array's own.
        /// </summary>
        public virtual byte GetPixel(int x, int y)
        {
            return this._buffer[(y * this._width + x)];
        }
        
        /// <summary>
        /// Same lookup as GetPixel, but with 16-bit coordinates, which widen to int before the
        /// index is computed.
        /// </summary>
        public virtual byte GetPixel16(short x, short y)
        {
            return this._buffer[(y * this._width + x)];
        }
        
        public virtual byte GetPixelByte(int i)
        {
            return this._buffer[i];
        }
        
        public virtual int GetPixelInt(int i)
        {
            return (this._buffer[i] & 255);
        }
        
        /// <summary>
        /// A short index can only reach the first 32768 pixels, and a negative one throws on the
        /// array access.
        /// </summary>
        public virtual byte GetPixelWord(short index)
        {
            return this._buffer[index];
        }
    }
}
