/*
 * Turns an Image into a signed slope per pixel from the mean RGB brightness of its neighbours. The
 * value is right minus left plus (below minus above) times the width, so it reads as an offset
 * into a buffer of that width. Neighbours wrap at the edges by masking, which only wraps correctly
 * when width and height are powers of two.
 */
namespace GarvoVan.apex10 {
	public class NormalMapImage {
		public int[] _buffer;
		public int _height;
		public int _width;
		public float _heightFloat;
		public float _widthFloat;

		public NormalMapImage(Image image) {
			_width = image.getWidth(null);
			_height = image.getHeight(null);
			_widthFloat = (float) _width;
			_heightFloat = (float) _height;
			_buffer = new int[_width * _height];
			int[] pixels = new int[_width * _height];
			image.ReadPixels(pixels);
			for(int y = 0; y < _height; y++) {
				int rowOffset = y * _width;
				for(int x = 0; x < _width; x++) {
					_buffer[x + rowOffset] = -(CalcBrightness(x - 1, y, pixels) - CalcBrightness(x + 1, y, pixels) + (CalcBrightness(x, y - 1, pixels) - CalcBrightness(x, y + 1, pixels)) * _width);
				}
			}
		}

		public int GetWidth() {
			return _width;
		}

		public int GetHeight() {
			return _height;
		}

		private int CalcBrightness(int x, int y, int[] buffer) {
			int val = buffer[(x & _width - 1) + (y & _height - 1) * _width];
			return ((val >> 16 & 255) + (val >> 8 & 255) + (val & 255)) / 3;
		}
	}
}
