/*
 * Wraps an image as an array of int pixels plus its width and height. The pixels come from an
 * Image, from a caller's array, or from a new blank allocation. Width and height hold -1 while no
 * pixel array is set.
 */
namespace GarvoVan.apex12
{
    
    
    public class TextureImage
    {
        
        public int[] _buffer;

        public int _width;

        public int _height;

        private string _name;
        
        public TextureImage()
        {
            this._width = -1;
            this._height = -1;
        }
        
        public TextureImage(Image image)
        {
            this._width = -1;
            this._height = -1;
            this._buffer = this.GrabPixels(image);
            // The size is taken only when a pixel array was obtained, so a null buffer keeps the
            // -1 size marker.
            if ((this._buffer != null))
            {
                this._width = image.getWidth(null);
                this._height = image.getHeight(null);
            }
        }
        
        /// <summary>
        /// Takes over the caller's array without copying it, so later changes to either side are
        /// seen by both; the array length is not checked against width * height.
        /// </summary>
        public TextureImage(int[] pixels, int width, int height)
        {
            this._width = -1;
            this._height = -1;
            this._buffer = pixels;
            this._width = width;
            this._height = height;
        }
        
        public TextureImage(int width, int height)
        {
            this._width = -1;
            this._height = -1;
            // A new int array is all zeros, so the image starts zeroed.
            this._buffer = new int[(width * height)];
            this._width = width;
            this._height = height;
        }
        
        private int[] GrabPixels(Image image)
        {
            int width = image.getWidth(null);
            int height = image.getHeight(null);
            // Allocates width * height ints, which ReadPixels fills with one int per pixel.
            int[] pixels = new int[(width * height)];
            image.ReadPixels(pixels);
            return pixels;
        }
    }
}
