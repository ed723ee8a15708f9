/*
 * Renders one timed demo section into a 400 × 225 back buffer. Each frame fills the whole buffer
 * with a rotozoomed plasma, draws the particle system over it, and adds a saturating overlay image
 * before asking the demo to present the frame. The plasma is built into a half-resolution texture:
 * two images, indexed as 256-pixel rows, are sampled through a precomputed angle table and summed
 * per channel with saturation. The rotozoom then maps that texture onto a warped quad. Perform
 * first runs a 2000 ms phase without text, then runs until Demo._cueTimeMs7 past the demo's start
 * while zooming greeting images in one after another. Init, which the constructor calls, must run
 * before Perform, and Perform drops the loaded resources when it ends.
 */
using System;
using System.Linq;
using GarvoVan.apex10;

using GarvoVan.apex4;

namespace GarvoVan.apex
{
    public class Part08
    {
        /// <summary>
        /// Target whose _imageBuffer is written row by row with a stride of _width; the same array
        /// is also handed to the particle system.
        /// </summary>
        private RenderBackBuffer _backBuffer;
        private ImagePixelBuffer _imgTwang1;
        private ImagePixelBuffer _imgTwang2;
        private BlendSource _imgTwang3;
        private DemoContext _context;
        private float _ofs1X;
        private float _ofs1Y;
        private float _ofs2X;
        private float _ofs2Y;
        /// <summary>
        /// Both tables hold one entry per pixel of a half-resolution 200-wide grid. The angle table
        /// is fixed after Init, while the plasma texture is rebuilt every frame.
        /// </summary>
        private int[] _atanTab;
        private int[] _plasmaTex;
        /// <summary>
        /// Phase angles of the four rotozoom quad corners. Each advances at its own rate, so the
        /// quad rotates and shears rather than spinning rigidly.
        /// </summary>
        private float _rot1 = 1f;
        private float _rot2 = 1.4f;
        private float _rot3 = 1.8f;
        private float _rot4 = 2f;
        private ParticleSystem _particleSystem;
        private Vector3 _origin;
        private Quaternion _unitQuat;
        private Vector3 _cameraEye;
        private Quaternion _cameraRot;
        private ImagePixelBuffer[] _imgGreets;
        private long _introStartTime;
        private int _frameCounter;
        private int _width = 400;
        private int _height = 225;

        Demo _demo;


        public Part08(RenderBackBuffer backBuffer, DemoContext context, Demo demo)
        {

            _backBuffer = backBuffer;
            _context = context;
            _demo = demo;
            Init();
        }

        public void Init()
        {
            _imgTwang1 = new ImagePixelBuffer(_demo.LoadImage("data/twang1.jpg"));
            _imgTwang2 = new ImagePixelBuffer(_demo.LoadImage("data/twang2.jpg"));
            // Evaluated left to right: 400 / 2 = 200, times 225, divided by 2 gives 22500 entries.
            _plasmaTex = new int[_width / 2 * _height / 2];
            _imgTwang3 = new BlendSource(new ImagePixelBuffer(_demo.LoadImage("data/twang3.jpg")));
            _atanTab = new int[_width / 2 * _height / 2];
            // The table must exist before the first UpdatePlasmaTex, which takes its loop length
            // from it.
            this.CalcAtanTab(_atanTab);
            _origin = new Vector3();
            _unitQuat = new Quaternion();
            _cameraEye = new Vector3();
            _cameraRot = new Quaternion();
            _origin._x = 0f;
            _origin._y = 0f;
            _origin._z = -100f;
            // The particle system draws straight into the same pixel array that the rotozoom
            // fills.
            _particleSystem = new ParticleSystem(_backBuffer._imageBuffer);
            _imgGreets = new ImagePixelBuffer[12];
            _imgGreets[0] = new ImagePixelBuffer(_demo.LoadImage("data/greetings01.jpg"));
            _imgGreets[1] = new ImagePixelBuffer(_demo.LoadImage("data/greetings02.jpg"));
            _imgGreets[2] = new ImagePixelBuffer(_demo.LoadImage("data/greetings03.jpg"));
            _imgGreets[3] = new ImagePixelBuffer(_demo.LoadImage("data/greetings04.jpg"));
            _imgGreets[4] = new ImagePixelBuffer(_demo.LoadImage("data/greetings05.jpg"));
            _imgGreets[5] = new ImagePixelBuffer(_demo.LoadImage("data/greetings06.jpg"));
            _imgGreets[6] = new ImagePixelBuffer(_demo.LoadImage("data/greetings07.jpg"));
            _imgGreets[7] = new ImagePixelBuffer(_demo.LoadImage("data/greetings08.jpg"));
            _imgGreets[8] = new ImagePixelBuffer(_demo.LoadImage("data/greetings09.jpg"));
            _imgGreets[9] = new ImagePixelBuffer(_demo.LoadImage("data/greetings10.jpg"));
            _imgGreets[10] = new ImagePixelBuffer(_demo.LoadImage("data/greetings11.jpg"));
            _imgGreets[11] = new ImagePixelBuffer(_demo.LoadImage("data/greetings12.jpg"));
        }

        public void Perform()
        {
            _introStartTime = Program.CurrentTimeMillis();
            float scale = 10f;
            // Greeting state: scale starts at 10 and shrinks to 1, then holdTime counts up before
            // the next image is taken.
            ImagePixelBuffer greetImage = _imgGreets[0];
            float holdTime = 0f;
            int greetIndex = 0;

            while (Program.CurrentTimeMillis() - _introStartTime < 2000L)
            {
                // Order matters. The plasma texture must be refreshed before the rotozoom samples
                // it, and the rotozoom overwrites every back buffer pixel, so it must come before
                // anything drawn on top.
                UpdatePlasmaTex();
                this.RenderRotozoom();
                // The eye and rotation are rebuilt from _origin and _unitQuat every frame, because
                // ParticleSystem.Render overwrites the rotation and adds its offsets to the
                // position it is given.
                _cameraEye.SetFromVector(_origin);
                _cameraEye.Negate();
                _cameraRot.SetFromQuat(_unitQuat);
                _cameraRot.Invert();
                _cameraEye.RotateByQuaternion(_cameraRot);
                _particleSystem.Render(_cameraEye, _cameraRot);
                // The overlay is added last, so it brightens the plasma and the particles alike.
                ImageBlendLibrary.BlendAddSaturated(_imgTwang3, _backBuffer, 0, 0);


                ++_frameCounter;
                _demo.Paint();

            }




            // This phase ends at an absolute time, Demo._cueTimeMs7 after the demo's _startTime,
            // not at a time relative to this part's start.
            while (Program.CurrentTimeMillis() < _demo._startTime + Demo._cueTimeMs7)
            {
                UpdatePlasmaTex();
                RenderRotozoom();
                _cameraEye.SetFromVector(_origin);
                _cameraEye.Negate();
                _cameraRot.SetFromQuat(_unitQuat);
                _cameraRot.Invert();
                _cameraEye.RotateByQuaternion(_cameraRot);
                _particleSystem.Render(_cameraEye, _cameraRot);
                // Brightness falls with size: scale 10 gives 250 and scale 1 gives 25. The clamp
                // keeps the level within 0..255.
                int level = (int)(scale * 25.055f);
                int clamped = Math.Max(0, Math.Min(byte.MaxValue, level));
                // Packs the same level into the red, green and blue bytes, giving a grey tint for
                // AddStretched.
                int newColor = (clamped << 16) + (clamped << 8) + clamped;
                _context.AddStretched(greetImage, 30, 160, 30 + (int)(greetImage._width * scale), 160 + (int)(greetImage._height * scale), newColor);
                // Shrinking from 10 to 1 at 0.2 per Program.Delta(30) unit takes 45 units.
                scale -= 0.2f * Program.Delta(30);
                if ((double)scale < 1.0)
                {
                    scale = 1f;
                    // Once at full size, the image is held for 25 units before the next one
                    // starts.
                    holdTime += Program.Delta(30);
                    if ((double)holdTime > 25.0)
                    {
                        int nextIndex;
                        // Advances the index and wraps to 0 after the twelfth image, so the
                        // greetings cycle until the phase ends.
                        greetIndex = (nextIndex = greetIndex + 1) >= this._imgGreets.Length ? 0 : nextIndex;
                        greetImage = this._imgGreets[greetIndex];
                        scale = 10f;
                        holdTime = 0.0f;
                    }
                }
                ImageBlendLibrary.BlendAddSaturated(_imgTwang3, _backBuffer, 0, 0);
                ++_frameCounter;
                _demo.Paint();

            }




            // Dropping these references lets the images, tables and particles be collected.
            // Perform cannot run again afterwards unless Init runs first.
            this._imgTwang1 = null;
            this._imgTwang2 = null;
            this._imgTwang3 = null;
            this._atanTab = null;
            this._particleSystem = null;
            this._imgGreets = null;
        }

        private void RenderRotozoom()
        {
            // Corner coordinates are in plasma texture pixels. Each corner moves on a circle of
            // radius about 21 (15·√2) around a point 30 in from its corner of a 200 × 112.5 area.
            // This keeps u within 8.8..191.2 and v within 8.8..103.7, inside the 200-wide, 112-row
            // texture.
            float halfWidth = (float)this._width / 2f;
            float halfHeight = (float)this._height / 2f;
            float sin1 = (float)Math.Sin((double)this._rot1);
            float cos1 = (float)Math.Cos((double)this._rot1);
            float u00 = (cos1 + sin1) * 15f + 30f;
            float v00 = (-sin1 + cos1) * 15f + 30f;
            float sin2 = (float)Math.Sin((double)this._rot2);
            float cos2 = (float)Math.Cos((double)this._rot2);
            float u01 = halfWidth - ((cos2 + sin2) * 15f + 30f);
            float v01 = (-sin2 + cos2) * 15f + 30f;
            float sin3 = (float)Math.Sin((double)this._rot3);
            float cos3 = (float)Math.Cos((double)this._rot3);
            float u10 = (cos3 + sin3) * 15f + 30f;
            float v10 = halfHeight - ((-sin3 + cos3) * 15f + 30f);
            float sin4 = (float)Math.Sin((double)this._rot4);
            float cos4 = (float)Math.Cos((double)this._rot4);
            float u11 = halfWidth - ((cos4 + sin4) * 15f + 30f);
            float v11 = halfHeight - ((-sin4 + cos4) * 15f + 30f);
            // The phases advance after the corners are computed, so the new angles apply from the
            // next frame.
            this._rot1 += 0.0423f * Program.Delta(30);
            this._rot2 += 0.0523f * Program.Delta(30);
            this._rot3 += 0.0556f * Program.Delta(30);
            this._rot4 += 0.06113f * Program.Delta(30);
            this.Rotozoom(u00, v00, u01, v01, u10, v10, u11, v11);
        }

        private void Rotozoom(float u00, float v00, float u01, float v01, float u10, float v10, float u11, float v11)
        {
            float height = (float)this._height;
            // Per-row steps along the left edge (u00,v00)→(u10,v10) and the right edge
            // (u01,v01)→(u11,v11), spread over all output rows.
            float du0 = (u10 - u00) / height;
            float dv0 = (v10 - v00) / height;
            float du1 = (u11 - u01) / height;
            float dv1 = (v11 - v01) / height;
            float u0 = u00;
            float v0 = v00;
            float u1 = u01;
            float v1 = v01;
            for (int index = 0; index < this._height; ++index)
            {
                this.RotozoomScanline(index, u0, v0, u1, v1);
                u0 += du0;
                v0 += dv0;
                u1 += du1;
                v1 += dv1;
            }
        }

        private void RotozoomScanline(int y, float u0, float v0, float u1, float v1)
        {
            int[] texture = this._plasmaTex;
            int[] imageBuffer = this._backBuffer._imageBuffer;
            // Texture coordinates are held as 16.16 fixed point: multiplying by 65536 puts the
            // whole pixel in the top 16 bits, which >> 16 reads back. For example, u0 = 30.5 gives
            // 1998848, and 1998848 >> 16 = 30.
            int u = (int)(u0 * 256f * 256f);
            int v = (int)(v0 * 256f * 256f);
            float du = (u1 - u0) / (float)this._width;
            float dv = (v1 - v0) / (float)this._width;
            int uStep = (int)(du * 256f * 256f);
            int vStep = (int)(dv * 256f * 256f);
            int count = this._width;
            int offset = y * this._width;
            // The texture is half the output width, 200 pixels per row.
            int texWidth = this._width >> 1;
            for (int x = 0; x < count; ++x)
            {
                // There is no per-pixel bounds check; this relies on the corner ranges set in
                // RenderRotozoom to keep samples inside the texture.
                imageBuffer[offset++] = texture[(v >> 16) * texWidth + (u >> 16)];
                v += vStep;
                u += uStep;
            }
        }

        private void UpdatePlasmaTex()
        {
            int[] atanTab = this._atanTab;
            int[] plasmaTex = this._plasmaTex;
            int[] pixels1 = this._imgTwang1._pixels;
            int[] pixels2 = this._imgTwang2._pixels;
            int length = this._atanTab.Length;
            // Scroll offsets as a row * 256 + column index into the images. The two offsets move
            // in opposite directions.
            int ofs1 = (int)this._ofs1Y * 256 + (int)this._ofs1X;
            int ofs2 = (int)this._ofs2Y * 256 + (int)this._ofs2X;
            for (int index = 0; index < length; ++index)
            {
                int angle = atanTab[index];
                // 16711422 is 0xFEFEFE. It drops the top byte and the lowest bit of each colour
                // channel, so a channel's overflow past 255 lands in the cleared bit of the
                // channel above. Each lookup is masked to 16 bits, so it wraps within 65536
                // pixels.
                int sum = (pixels1[angle + ofs1 & (int)ushort.MaxValue] & 16711422) + (pixels2[angle + ofs2 & (int)ushort.MaxValue] & 16711422);
                // 16843008 is 0x1010100: the three overflow bits just above blue, green and red.
                int carry = sum & 16843008;
                // carry - (carry >> 8) turns each overflow bit into 0xFF across the channel below
                // it, and OR-ing that into the sum saturates those channels. Example: blue 200 +
                // 100 = 300 = 0x12C, carry is 0x100, and 0x100 - 0x1 = 0xFF, so blue ends at 255.
                plasmaTex[index] = carry - (carry >> 8) | sum;
            }
            this._ofs1Y += 2f * Program.Delta(30);
            this._ofs1X += 1f * Program.Delta(30);
            this._ofs2Y -= 2f * Program.Delta(30);
            this._ofs2X -= 1f * Program.Delta(30);
        }

        private void CalcAtanTab(int[] tab)
        {
            // Centre of the 200 × 112 half-resolution grid: (100, 56).
            int centerX = this._width / 4;
            int centerY = this._height / 4;
            int pos = 0;
            for (int y = 0; y < this._height / 2; ++y)
            {
                for (int x = 0; x < this._width / 2; ++x)
                {
                    // Each axis is mapped on its own. atan2 of the centre distance against the
                    // signed offset stretched by 2.15 gives 0..π, which times 64 gives 0..201. For
                    // x = 0, atan2(100, 215) ≈ 0.435 rad gives 27; at x = 100 the angle is π/2,
                    // giving 100.
                    int angleX = (int)(Math.Atan2((double)centerX, (centerX - x) * 2.15) * 64.0);
                    int angleY = (int)(Math.Atan2((double)centerY, (centerY - y) * 2.15) * 64.0);
                    // Puts the row value in the high byte and the column value in the low byte,
                    // forming an index into the 256-wide images. The loops write 112 × 200 = 22400
                    // entries.
                    tab[pos++] = (angleY * 256 + angleX & (int)ushort.MaxValue);
                }
            }
        }
    }
}
