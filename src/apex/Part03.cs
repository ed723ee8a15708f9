using GarvoVan.apex1;
using GarvoVan.apex10;

namespace GarvoVan.apex
{
    /// <summary>
    /// Glow lines from the dark pixels of a mask over a full-screen picture, until 53 s after the
    /// demo start.
    /// </summary>
    public class Part03
    {
        private RenderBackBuffer _backBuffer;
        private ImagePixelBuffer _picture;
        private LineGlowRenderer _lineGlowRenderer;
        private Demo _demo;

        public Part03(RenderBackBuffer backBuffer, Demo demo)
        {
            _backBuffer = backBuffer;
            _demo = demo;
            Init();
        }

        public void Init()
        {
            // A black to white palette has every grey level, so any grey mask reads; black pixels
            // (index 0) are where the lines start.
            var mask = new Texture8(_demo.LoadImage("data/glowmask.gif"), new Palette(0, 16777215));
            _picture = new ImagePixelBuffer(_demo.LoadImage("data/glowpicture.jpg"));
            _lineGlowRenderer = new LineGlowRenderer(_backBuffer, mask, _picture);
        }

        public void Perform()
        {
            while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs2)
            {
                // The lines add to what is in the buffer, so the picture is laid down fresh
                // every frame.
                Program.ArrayCopy(_picture._pixels, 0L, _backBuffer._imageBuffer, 0L, _picture._pixels.Length);
                _lineGlowRenderer.Animate();
                Paint();
            }
            // Drops the picture so it can be collected once the part has finished.
            _picture = null;
        }

        public void Paint()
        {
            _demo.Paint();
        }
    }
}
