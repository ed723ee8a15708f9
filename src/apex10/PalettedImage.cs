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
			int[] ai = new int[_width * _height];
			// Alpha is kept here, so colours that differ only in alpha get separate entries.
			image.ReadPixels(ai);
			CalculatePalette(ai);
		}

		public int GetWidth()
		{
			return _width;
		}
		
		public int GetHeight()
		{
			return _height;
		}
		
		/// <summary>
		/// Indices follow first-seen order. For example, pixels A,B,A give palette [A,B] and buffer
		/// [0,1,0].
		/// </summary>
		void CalculatePalette(int[] inputImage)
		{
			int i = _width * _height;
			int j = 0;
			for(int k = 0; k < i; k++)
			{
				int l = inputImage[k];
				bool flag = false;
				int j1 = 0;
				do
				{
					// Linear search over the colours found so far.
					if(j1 >= j || flag)
						break;
					if(_palette[j1] == l)
					{
						flag = true;
						continue;
					}
					j1++;
				} while(true);
				byte byte0;
				if(flag)
				{
					byte0 = (byte)j1;
					_buffer[k] = byte0;
				} else
				{
					// A 257th distinct colour indexes past the 256-entry palette and throws
					// IndexOutOfRangeException.
					_palette[j] = l;
					byte0 = (byte)j;
					_buffer[k] = byte0;
					j++;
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
