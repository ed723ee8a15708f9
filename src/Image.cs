/*
 * Wraps a Bitmap loaded from a file so callers can query its size and copy its pixels into an int
 * array, one ARGB value per int in row-major order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace GarvoVan
{
    /// <summary>
    /// Loads an image and converts it to 32-bit ARGB so every pixel fits one int.
    /// </summary>
    public class Image
    {
        private string _path;
        private Bitmap _bitmapImage;

        public Image(string path)
        {
            _path = path;
            _bitmapImage = new Bitmap(path);
        }

        /// <summary>
        /// The argument is ignored, and getHeight ignores its argument in the same way.
        /// </summary>
        public int getWidth(object o)
        {
            return _bitmapImage.Width;
        }

        public int getHeight(object o)
        {
            return _bitmapImage.Height;
        }

        public void ReadPixels(int[] pixels)
        {
            // At 32 bits per pixel the rows carry no padding, so a single copy of Width*Height
            // ints fills pixels row by row. pixels must hold at least that many values.
            var data = _bitmapImage.LockBits(new Rectangle(0, 0, _bitmapImage.Width, _bitmapImage.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(data.Scan0, pixels, 0, _bitmapImage.Width * _bitmapImage.Height);
            _bitmapImage.UnlockBits(data);
        }
    }
}
