using System;
using System.Windows.Media.Imaging;

namespace GarvoVan
{
    /// <summary>
    /// Loads an image and converts it to 32-bit BGRA so every pixel fits one int.
    /// </summary>
    public class Image
    {
        private string _path;
        private FormatConvertedBitmap _bitmapImage;

        public Image(string path)
        {
            _path = path;
            // Path is relative, so it resolves against the working directory.
            var image = new BitmapImage(new Uri(path, UriKind.Relative));
            _bitmapImage = new FormatConvertedBitmap();
            _bitmapImage.BeginInit();
            _bitmapImage.Source = image;
            _bitmapImage.DestinationFormat = System.Windows.Media.PixelFormats.Bgra32;
            _bitmapImage.EndInit();
        }

        /// <summary>
        /// The argument is ignored.
        /// </summary>
        public int getWidth(object o)
        {
            return _bitmapImage.PixelWidth;
        }

        public int getHeight(object o)
        {
            return _bitmapImage.PixelHeight;
        }

        public void ReadPixels(int[] pixels)
        {
            // Stride is width times 4 bytes; the array must hold at least width times height ints.
            _bitmapImage.CopyPixels(pixels, _bitmapImage.PixelWidth * 4, 0);
        }
    }
}
