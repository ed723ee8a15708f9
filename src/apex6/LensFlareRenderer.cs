/*
 * Queues lens-flare sprites and hands each one to DemoContext.AddFlare when drawn. AddLensFlares
 * places one sprite per image along the line from a light's screen position, through the screen
 * center, to its mirror point. Reset empties the queue; without it, flares keep accumulating until
 * capacity is reached and later ones are dropped.
 */
using GarvoVan.apex;
using GarvoVan.apex7;
using GarvoVan.apex10;

namespace GarvoVan.apex6
{
	public class LensFlareRenderer
	{
		public LensFlareRenderer(int capacity, RenderBackBuffer backBuffer, DemoContext context)
		{
			_spanBuffer = backBuffer._spanBuffer;
			_context = context;
			_capacity = capacity;
			_flareCount = 0;
			_width = backBuffer._imagePixelBuffer._width;
			_height = backBuffer._imagePixelBuffer._height;
			_centerX = backBuffer._imagePixelBuffer._width >> 1;
			_centerY = backBuffer._imagePixelBuffer._height >> 1;
			_x0 = new int[capacity];
			_y0 = new int[capacity];
			_x1 = new int[capacity];
			_y1 = new int[capacity];
			_images = new ImagePixelBuffer[capacity];
			_sprites = new LensFlareSprite[capacity];
		}

		public void AddLensFlares(int x0, int y0, int width, int height, ImagePixelBuffer[] images)
		{
			if (x0 < 0 || x0 >= _width || y0 < 0 || y0 >= _height)
			{
				return;
			}
			// The flare chain is added only when the span buffer entry at the light pixel is zero.
			if (_spanBuffer[y0 * _width + x0] != 0)
			{
				return;
			}
			int count = images.Length;
			float x = x0;
			float y = y0;
			float mirrorX = _centerX + (_centerX - x0);
			float mirrorY = _centerY + (_centerY - y0);
			// On a 320-wide buffer, centerX is 160, so x0 = 100 mirrors to 220 and three images
			// sit at 100, 160 and 220. With one image the step is infinite or NaN, but it is never
			// used.
			float stepX = (mirrorX - x) / (count - 1);
			float stepY = (mirrorY - y) / (count - 1);
			float halfWidth = width >> 1;
			float halfHeight = height >> 1;
			for (int j = 0; j < count; j++)
			{
				AddSingleLensFlare((int)(x - halfWidth), (int)(y - halfHeight), (int)(x + halfWidth), (int)(y + halfHeight), images[j]);
				x += stepX;
				y += stepY;
			}
		}

		public void Reset()
		{
			_flareCount = 0;
		}

		private void AddSingleLensFlare(int x0, int y0, int x1, int y1, ImagePixelBuffer image)
		{
			// Flares past capacity are dropped without notice.
			if (_flareCount >= _capacity)
			{
				return;
			}
			_x0[_flareCount] = x0;
			_y0[_flareCount] = y0;
			_x1[_flareCount] = x1;
			_y1[_flareCount] = y1;
			_images[_flareCount] = image;
			_flareCount++;
		}

		public void Draw(RenderBackBuffer backBuffer)
		{
			if (_flareCount == 0)
			{
				return;
			}
			for (int i = 0; i < _flareCount; i++)
			{
				_context.AddFlare(_images[i], _x0[i], _y0[i], _x1[i], _y1[i]);
			}
		}


		private int[] _x0;

		private int[] _y0;

		private int[] _x1;

		private int[] _y1;

		private ImagePixelBuffer[] _images;

		private LensFlareSprite[] _sprites;

		private int _flareCount;

		private int _capacity;

		private int _width;

		private int _height;

		private int _centerX;

		private int _centerY;

		private DemoContext _context;

		private int[] _spanBuffer;
	}
}
