/*
 * Keeps a growable pool of reusable BlendableImage slots on top of apex5.Array, with
 * AllocateElement supplying a new BlendableImage as the element object. Each Add method takes the
 * next free slot, growing first when full, increments the count and then re-initialises that
 * existing object in place, so adding an image allocates nothing. RenderToBuffer then draws every
 * added image into a RenderBackBuffer.
 */
namespace GarvoVan.apex10
{
	public class ImageBlender : apex5.Array
    {
        public ImageBlender(int baseCount, int expansionSize) : base(baseCount, expansionSize)
        {
        }

        public void Clear()
        {
           base.Clear();
        } 
		
		public override object AllocateElement()
		{
			return new BlendableImage();
		}
		
		public void AddImage(ImagePixelBuffer image, int start, int pixelCount, int uv, int uvInc, BlendableImage.RenderMode renderMode)
		{
			// The slot is fetched at the current count before it is incremented, so Grow must
			// already have made room for index _elementCount.
			if(_elementCount >= _capacity)
				Grow();
			
			BlendableImage img = (BlendableImage)_elements[_elementCount];
			 
			_elementCount += 1;
			
			img.InitImage(image, start, pixelCount, uv, uvInc, renderMode);
		}
		
		public void AddPalettedImage(PalettedImage palettedImage, int start, int pixelCount, int uv, int uvInc, BlendableImage.RenderMode renderMode)
		{
			if(_elementCount >= _capacity)
				Grow();
			
			BlendableImage img = (BlendableImage)_elements[_elementCount];
			 
			_elementCount += 1;
			
			img.InitPalettedImage(palettedImage, start, pixelCount, uv, uvInc, renderMode);
		}
		
		public void AddBlankImage(int start, int pixelCount, int color, BlendableImage.RenderMode renderMode)
		{
			if(_elementCount >= _capacity)
				Grow();
			
			BlendableImage img = (BlendableImage)_elements[_elementCount];
			 
			_elementCount += 1;
			
			img.InitBlankImage(start, pixelCount, color, renderMode);
		}
		
		public void RenderToBuffer(RenderBackBuffer buffer)
		{
			if(_elementCount == 0)
				return;
			
			// Walks backwards, so the first image added is drawn last; with three images added as
			// A, B, C, the order is C, B, A.
			for(int i = _elementCount - 1; i >= 0; i--)
			{
				BlendableImage img = (BlendableImage) _elements[i];
				
				img.RenderToBuffer(buffer);
			}
		}
    
		public static int PrimaryFlag = 1;
		
		public static int SecondaryFlag = 2;
    }
} // namespace GarvoVan.apex10
