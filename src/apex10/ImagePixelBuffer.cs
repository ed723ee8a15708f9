/*
 * Stores an image as a flat int array of width times height pixels, either read from an Image with
 * its alpha bits cleared or allocated blank at a given size.
 */
namespace GarvoVan.apex10
{
	public class ImagePixelBuffer
	{
		public ImagePixelBuffer(Image image)
		{
			_width = image.getWidth(null);
			_height = image.getHeight(null);
			_widthFloat = _width;
			_heightFloat = _height;
			_pixels = new int[_width * _height];
			image.ReadPixels(_pixels);
			ClearAlpha();
		}

		public ImagePixelBuffer(int width, int height)
		{
			_width = width;
			_height = height;
			_widthFloat = _width;
			_heightFloat = _height;
			_pixels = new int[_width * _height];
		}
		
		void ClearAlpha()
		{
			int length = _pixels.Length;

			for(int i = 0; i < length; i++)
				_pixels[i] = (_pixels[i] & 0xffffff);
		}
		
		public int GetWidth()
		{
			return _width;
		}
		
		public int GetHeight()
		{
			return _height;
		}
		
		public int[] _pixels;
		
		public int _height;
		
		public int _width;
		
		public float _heightFloat;
		
		/// <summary>
		/// Float copies of the size, set once in each sizing constructor.
		/// </summary>
		public float _widthFloat;
		
		public ImagePixelBuffer()
		{
		}
	}
} // namespace GarvoVan.apex10
