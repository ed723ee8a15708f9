/*
 * Runs a 256×256 ripple simulation and uses its heights to displace a water image into a texture
 * that a WaterRenderer draws each frame, with an overlay added on top. Init allocates the images
 * and three height arrays. Perform loops until a cue time and steps the simulation through
 * UpdateWater, which drops a random disturbance, runs Convolve and then runs
 * ConvertHeightMapToPixels. The texture's pixel array is shared with the renderer, so rewriting it
 * in place is enough for the next Render call to pick it up.
 */
using GarvoVan.apex10;

namespace GarvoVan.apex
{
    /// <summary>
    /// Water renderer thingie.
    /// </summary>
    public class Part04
    {
        private static int _width = 400;
        private static int _height = 225;
        private readonly RenderBackBuffer _backBuffer;
        private ImagePixelBuffer _imgFloor;
        private ImagePixelBuffer _imgWater;
        private ImagePixelBuffer _imgTexture;
        private WaterRenderer _waterRenderer;
        private readonly DemoContext _context;
        private BlendSource _imgOverlay;
        private float[] _heightMapPrev;
        private float[] _heightMap;
        /// <summary>
        /// Per-cell velocity carried between simulation steps, stored already damped by 0.92.
        /// </summary>
        private float[] _heightFeedback;
        private float[] _prevHeightPtr;
        private float[] _heightMapPtr;
        private long _startTime;

        private int _frameCounter;

        private Demo _demo;

        public Part04(RenderBackBuffer backBuffer, DemoContext context, Demo demo)
        {
            _demo = demo;
            _backBuffer = backBuffer;
            _context = context;
            Init();
        }

        public void Init()
        {
            _frameCounter = 0;
            _imgFloor = new ImagePixelBuffer(_demo.LoadImage("data/waterplane1a.jpg"));
            _imgWater = new ImagePixelBuffer(_demo.LoadImage("data/waterplane1b.jpg"));
            _imgTexture = new ImagePixelBuffer(256, 256);
            _imgOverlay = new BlendSource(new ImagePixelBuffer(_demo.LoadImage("data/waterplane1c.jpg")));
            // The renderer receives the texture's own pixel array, which ConvertHeightMapToPixels
            // later overwrites in place.
            _waterRenderer = new WaterRenderer(_imgTexture._pixels, _imgFloor._pixels, _width, _height);
            // The 65536 cells match the 256×256 texture, indexed as y * 256 + x.
            _heightMapPrev = new float[65536];
            _heightMap = new float[65536];
            _heightFeedback = new float[65536];
            _prevHeightPtr = _heightMapPrev;
            _heightMapPtr = _heightMap;
        }

        public void Perform()
        {
            _startTime = Program.CurrentTimeMillis();
            float waterTime = 0.0f;
            while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs3)
            {
                // The simulation steps once the summed Delta(30f) passes 1, and then the sum
                // restarts. Stepping therefore depends on that sum rather than on the frame count.
                if (waterTime > 1.0f)
                {
                    UpdateWater();
                    waterTime = 0.0f;
                }
                waterTime += Program.Delta(30f);
                _waterRenderer.Render(_backBuffer._imageBuffer);
                ImageBlendLibrary.BlendAddSaturated(_imgOverlay, _backBuffer, 0, 0);
                _frameCounter++;
                _demo.Paint();
            }
            // Release images
            _imgFloor = null;
            _imgWater = null;
            _imgTexture = null;
            _waterRenderer = null;
            _imgOverlay = null;
        }

        private void UpdateWater()
        {
            // Alternates which array _heightMapPtr points at. Convolve ends by copying _heightMap
            // into _heightMapPrev, so both arrays hold the same values when
            // ConvertHeightMapToPixels reads it.
            if (_prevHeightPtr == _heightMapPrev)
            {
                _prevHeightPtr = _heightMap;
                _heightMapPtr = _heightMapPrev;
            }
            else
            {
                _prevHeightPtr = _heightMapPrev;
                _heightMapPtr = _heightMap;
            }
            // The modulo and +1 keep the drop in columns and rows 1 to 253 for non-negative random
            // values, inside the border that Convolve never writes.
            int dropX = (int)(Program.MathRandom() * 24543.0) % 253 + 1;
            int dropY = (int)(Program.MathRandom() * 23543.0) % 253 + 1;
            for (int i = 0; i < 1; i++)
            {
                for (int j = 0; j < 1; j++)
                {
                    // Sets one cell of the current heights to a random value. For example, a
                    // random value of 0.75 gives 256 × 0.25 × 20 = 1280.
                    _heightMapPrev[(dropY + i) * 256 + dropX + j] = 256f * (Program.MathRandom() - 0.5f) * 20f;
                }
            }
            Convolve();
            ConvertHeightMapToPixels();
        }

        private void Convolve()
        {
            // The loops skip the outer row and column, so the neighbour reads at k±1 and k±256
            // stay in range. Border cells of _heightMap keep their initial zero.
            for (int i = 1; i < 255; i++)
            {
                int k = i * 256 + 1;
                for (int j = 1; j < 255; j++)
                {
                    float height = _heightMapPrev[k];
                    float velocity = _heightFeedback[k];
                    float neighbours = _heightMapPrev[k - 1] + _heightMapPrev[k + 1] + _heightMapPrev[k - 256] + _heightMapPrev[k + 256];
                    // Wave step: the neighbour sum minus four times the centre pulls the cell
                    // towards its neighbours' mean, scaled by 0.42.
                    velocity += (neighbours - height * 4.0f) * 0.42f;
                    _heightFeedback[k] = velocity * 0.92f;
                    // The new height uses the undamped velocity, while the stored velocity is
                    // damped, so ripples lose energy step by step.
                    _heightMap[k++] = height + velocity;
                }
            }
            Program.ArrayCopy(_heightMap, 0, _heightMapPrev, 0, _heightMapPrev.Length);
        }

        private void ConvertHeightMapToPixels()
        {
            int[] texturePixels = _imgTexture._pixels;
            int[] waterPixels = _imgWater._pixels;
            for (int i = 0; i < 65536; i++)
            {
                // Shift binds tighter than &, so the height is divided by 4 and wrapped to 0–255.
                // A height of 1280 gives 320 & 255 = 64, and -40 gives -10 & 255 = 246. That
                // offset shifts the sample along the flat array, wrapping at 65536.
                int j = (int)_heightMapPtr[i] >> 2 & 255;
                texturePixels[i] = waterPixels[(i + j) & 65535];
            }
        }
    }
}
