/*
 * Wraps an ImagePixelBuffer as a drawing target. _imageBuffer refers to the wrapped buffer's own
 * pixel array, so clears and writes through GetBuffer change that ImagePixelBuffer. Float and span
 * buffers of the same pixel count stay null until their Allocate methods are called.
 */
namespace GarvoVan.apex10
{
	public class RenderBackBuffer {

	    public RenderBackBuffer(int width, int height) : this(new ImagePixelBuffer(width, height))
	    {
	    }

	    public RenderBackBuffer(ImagePixelBuffer imagePB)
	    {
		    _imagePixelBuffer = imagePB;
		    // Array assignment copies the reference, not the pixels.
		    _imageBuffer      = imagePB._pixels;
	    }
	    
	    /// <summary>
	    /// Leaves every field null for derived types to fill.
	    /// </summary>
	    protected RenderBackBuffer()
	    {
	    }

	    public int [] GetBuffer()
	    {
		    return _imageBuffer;
	    }

	    public int GetWidth()
	    {
		    return _imagePixelBuffer._width;
	    }

	    public int GetHeight()
	    {
		    return _imagePixelBuffer._height;
	    }

	    public void ClearImageBufferBlack()
	    {
	        ClearImageBuffer(0);
	    }

	    public void ClearImageBuffer(int color)
	    {
		    // Width times height equals the array length for buffers built by either public
		    // constructor.
		    int len = _imagePixelBuffer._width * _imagePixelBuffer._height;
		    
		    int[] buffer = _imageBuffer;

		    for(int i = 0; i < len; i++)
			    buffer[i] = color;
	    }

	    public void AllocateBufferFloat()
	    {
		    _bufferFloat  = new float[_imagePixelBuffer._width * _imagePixelBuffer._height];
	    }

	    public void AllocateSpanBuffer()
	    {
	        _spanBuffer = new int[_imagePixelBuffer._width * _imagePixelBuffer._height];
	    }
	    
	    public ImagePixelBuffer _imagePixelBuffer;

	    public int[] _imageBuffer;

	    public float[] _bufferFloat;

	    public int [] _spanBuffer;

	}

} // namespace GarvoVan.apex10
