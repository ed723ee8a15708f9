/*
 * Converts an image to indexed form: each distinct pixel value gets one palette entry, and the
 * byte buffer holds each pixel's palette index.
 */
namespace GarvoVan.apex10
{
	public class PalettedImage
	{
		public PalettedImage(Image image)
		{
			_width = image.getWidth(null);
			_height = image.getHeight(null);
			_widthFloat = _width;
			_heightFloat = _height;
			_buffer = new byte[_width * _height];
			_palette = new int[256];
			int[] pixels = new int[_width * _height];
			image.ReadPixels(pixels);
			CalculatePalette(pixels);
		}

		public int GetWidth()
		{
			return _width;
		}
		
		public int GetHeight()
		{
			return _height;
		}
		
		void CalculatePalette(int[] inputImage)
		{
			int pixelCount = _width * _height;
			int colorCount = 0;
			for(int pixel = 0; pixel < pixelCount; pixel++)
			{
				int color = inputImage[pixel];
				bool found = false;
				int index = 0;
				// Linear search of the palette built so far; on a match, continue jumps to the top
				// check, which breaks with index left on the matching entry.
				do
				{
					if(index >= colorCount || found)
						break;
					if(_palette[index] == color)
					{
						found = true;
						continue;
					}
					index++;
				} while(true);
				if(found)
				{
					_buffer[pixel] = (byte)index;
				} else
				{
					// Example: pixels A, B, A give palette [A, B] and buffer [0, 1, 0]. Assumes at
					// most 256 distinct colours, the palette size, which also keeps the byte cast
					// exact.
					_palette[colorCount] = color;
					_buffer[pixel] = (byte)colorCount;
					colorCount++;
				}
			}
		}
		
		public byte[] _buffer;
		
		public int[] _palette;
		
		public int _height;
		
		public int _width;
		
		public float _heightFloat;
		
		public float _widthFloat;
	}
} // namespace GarvoVan.apex10
