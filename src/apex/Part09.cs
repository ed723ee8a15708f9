/*
 * Runs a timed section. First, 15 seconds of a floor render with an additive overlay. Then
 * ImageWipe brings a still image in row by row and makes it solid from the top down. The still is
 * held until two seconds before the cue, when a centered image is drawn over it and held until the
 * cue. _offsets, filled by Init, sets each row's slide position during the wipe.
 */
using System;

namespace GarvoVan.apex
{
	public class Part09
	{
		public Part09(GarvoVan.apex10.RenderBackBuffer backBuffer, DemoContext context, Demo demo)
		{
			_demo = demo;
			_backBuffer = backBuffer;
			_imageBlender = context;
			Init();
		}

		public void Init()
		{
			_frameCounter = 0;
			_imgWaterPlane2A = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/waterplane2a.jpg"));
			_imgWaterPlane2B = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/waterplane2b.jpg"));
			_imgSuburbs = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/suburbs.jpg"));
			_imgWaterPlane2C = new BlendSource(new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/waterplane2c.jpg")));
			_imgWarning = new GarvoVan.apex10.ImagePixelBuffer(_demo.LoadImage("data/warning.jpg"));
			_floorRenderer = new FloorRenderer(
				_imgWaterPlane2B._pixels,
				_imgWaterPlane2A._pixels, _screenWidth, _screenHeight);
			// Holds 400 * cos(i * pi / 400): 400 at index 0, about 0 at index 200, nearly -400 at
			// the end. The wipe reads only indices 0 to 200.
			_offsets = new float[400];
			float step = 3.141593f / _offsets.Length;
			float angle = 0f;
			for (int i = 0; i < _offsets.Length; i++)
			{
				_offsets[i] = (float) Math.Cos(angle) * 400f;
				angle += step;
			}
		}

		public void Perform()
		{
			_partStartTime = Program.CurrentTimeMillis();
			long now = _partStartTime;
			while (now - _partStartTime < 15000L)
			{
				_floorRenderer.RenderFloor(_backBuffer._imageBuffer);
				ImageBlendLibrary.BlendAddSaturated(_imgWaterPlane2C, _backBuffer, 0, 0);
				_frameCounter++;
				_demo.Paint();
				now = Program.CurrentTimeMillis();
			}
			ImageWipe();
			// After the wipe the whole still replaces the buffer, and only paints follow, so the
			// buffer keeps that image.
			Program.ArrayCopy(_imgSuburbs._pixels, 0L, _backBuffer._imageBuffer, 0L, _imgSuburbs._pixels.Length);
			while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs9 - 2000L)
			{
				_frameCounter++;
				_demo.Paint();
			}
			// Drawn once; the loop below only repaints the buffer.
			_imageBlender.DrawImage((400 - _imgWarning._width) / 2, (225 - _imgWarning._height) / 2, _imgWarning);
			while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs9)
			{
				_frameCounter++;
				_demo.Paint();
			}
			_imgWaterPlane2A = null;
			_imgWaterPlane2B = null;
			_imgExtra = null;
			_floorRenderer = null;
			_imgSuburbs = null;
			_imgWarning = null;
			_imgWaterPlane2C = null;
		}

		/// <summary>
		/// In the first phase, row i uses d = position - i. Even rows slide in from the right and
		/// odd rows from the left, each averaged with the floor. Example: position 300 and row 150
		/// give offsets[150] = 153, so that row starts at column 153. Once d &gt; 200 a row is in
		/// place; row 224 needs position 425, which is the first loop's limit.
		/// </summary>
		private void ImageWipe()
		{
			float progress = 0f;
			while (progress <= 425f)
			{
				_floorRenderer.RenderFloor(_backBuffer._imageBuffer);
				ImageBlendLibrary.BlendAddSaturated(_imgWaterPlane2C, _backBuffer, 0, 0);
				int position = (int)progress;
				for (int i = 0; i < 225; i++)
				{
					if (position - i > 200)
					{
						RenderSlantedImage(i, 0);
					}
					else if ((i & 1) == 0)
					{
						RenderSlantedImage(i, (int)_offsets[Math.Max(0, Math.Min(_offsets.Length - 1, position - i))]);
					}
					else
					{
						RenderSlantedImageInverse(i, 400 - (int)_offsets[Math.Max(0, Math.Min(_offsets.Length - 1, position - i))]);
					}
				}
				progress += 3f * Program.Delta(30f);
				_frameCounter++;
				_demo.Paint();
			}
			// In the second phase, rows above progress are copied solid and the rest stay
			// averaged, so the image becomes solid from the top down.
			progress = 0f;
			while (progress <= 225f)
			{
				_floorRenderer.RenderFloor(_backBuffer._imageBuffer);
				ImageBlendLibrary.BlendAddSaturated(_imgWaterPlane2C, _backBuffer, 0, 0);
				int copiedLines = (int)progress;
				for (int j = 0; j < copiedLines; j++)
				{
					CopyImageLine(j);
				}
				for (int k = copiedLines; k < 225; k++)
				{
					RenderSlantedImage(k, 0);
				}
				progress += 3f * Program.Delta(30f);
				_frameCounter++;
				_demo.Paint();
			}
		}

		private void CopyImageLine(int y)
		{
			int[] pixels = _imgSuburbs._pixels;
			int[] imageBuffer = _backBuffer._imageBuffer;
			int index = y * 400;
			for (int i = 0; i < 400; i++)
			{
				// The left index is evaluated before index++, so each pixel is copied to the same
				// position.
				imageBuffer[index] = pixels[index++];
			}
		}

		/// <summary>
		/// Shifts row y right by offset, averaging it with the buffer. Offsets outside 0 to 399
		/// draw nothing.
		/// </summary>
		private void RenderSlantedImage(int y, int offset)
		{
			if (offset >= 400 || offset < 0)
			{
				return;
			}
			int[] pixels = _imgSuburbs._pixels;
			int[] imageBuffer = _backBuffer._imageBuffer;
			int srcIndex = y * 400;
			int destIndex = y * 400 + offset;
			int count = 400 - offset;
			for (int i = 0; i < count; i++)
			{
				imageBuffer[destIndex] = ((imageBuffer[destIndex] >> 1 & 8355711) + (pixels[srcIndex++] >> 1 & 8355711));
				destIndex++;
			}
		}

		/// <summary>
		/// Draws the rightmost offset pixels of row y at the left edge; an offset of 0 draws
		/// nothing.
		/// </summary>
		private void RenderSlantedImageInverse(int y, int offset)
		{
			if (offset >= 400 || offset < 0)
			{
				return;
			}
			int[] pixels = _imgSuburbs._pixels;
			int[] imageBuffer = _backBuffer._imageBuffer;
			int srcIndex = y * 400 + (400 - offset);
			int destIndex = y * 400;
			for (int i = 0; i < offset; i++)
			{
				imageBuffer[destIndex] = ((imageBuffer[destIndex] >> 1 & 8355711) + (pixels[srcIndex++] >> 1 & 8355711));
				destIndex++;
			}
		}

		private static int _screenWidth = 400;

		private static int _screenHeight = 225;

		private GarvoVan.apex10.RenderBackBuffer _backBuffer;

		private GarvoVan.apex10.ImagePixelBuffer _imgWaterPlane2A;

		private GarvoVan.apex10.ImagePixelBuffer _imgWaterPlane2B;

		private GarvoVan.apex10.ImagePixelBuffer _imgExtra;

		private FloorRenderer _floorRenderer;

		private GarvoVan.apex10.ImagePixelBuffer _imgSuburbs;

		private GarvoVan.apex10.ImagePixelBuffer _imgWarning;

		private DemoContext _imageBlender;

		private BlendSource _imgWaterPlane2C;

		private float[] _offsets;

		private long _partStartTime;

		private int _frameCounter;

		private Demo _demo;
	}
}
