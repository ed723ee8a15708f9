/*
 * Draws a textured tunnel from two 256×256 images blended over the back buffer, with a text
 * scroller near the bottom and an overlay image on top. A lookup table built once maps each of the
 * 400×225 screen pixels to a texture index. The index's high byte comes from distance to the
 * screen centre and its low byte from the vertical direction, so each frame only adds a moving
 * offset per pixel. Perform first runs a 1500 ms phase that passes a shrinking grey value to
 * Brighten. It then keeps drawing the same frame sequence in a loop with no exit condition.
 */
using System;
using GarvoVan.apex10;

namespace GarvoVan.apex
{
    /// <summary>
    /// Prepares the scroller and tunnel renderer.
    /// Handles tunnel rendering.
    /// </summary>
    public class Part11
    {
        private const float TunnelScale = 230.0f;
        /// <summary>
        /// These two sizes give the 90000 entries of _distanceLUT, one per back-buffer pixel in row
        /// order.
        /// </summary>
        private const int BufferWidth = 400;
        private const int BufferHeight = 225;
        private readonly RenderBackBuffer _backBuffer;
        private readonly DemoContext _context;
        private ImagePixelBuffer _imgSide;
        private ImagePixelBuffer _imgNat;
        private ImagePixelBuffer _imgOverlay;
        private Scroller _scroller;
        private readonly int _backgroundColor;
        private readonly string _scrollText;
        /// <summary>
        /// Per-pixel texture index masked to 16 bits, with depth in the high byte and the angle
        /// term in the low byte.
        /// </summary>
        private int[] _distanceLUT;
        /// <summary>
        /// Accumulated scroll amounts. Their integer parts build the per-frame offset passed to the
        /// tunnel renderers.
        /// </summary>
        private float _sideTextureRotX;
        private float _sideTextureRotY;
        private float _natTextureRotX;
        private float _natTextureRotY;
        private Demo _demo;

        public Part11(RenderBackBuffer backBuffer, DemoContext context, int backgroundColor, Demo demo)
        {
            _scrollText = "Hello and welcome... You have been watching our finest production so far. " +
                          "Apex is a 100% pure java (platform independent) demo. It was released at The Party 1998 held in Aars, Denmark. " +
                          "Here are some more detailed credits: All the main coding was done by Velbetia (as usual), the two metaballs parts were coded by Ralmerix, the particles and the Apex titel with the 'laser beams' effect were coded by Moonpike, the graphics were created by me and both tunes were composed by Ralmerix. " +
                          "And now the greetings part of this scroll... I greet the following people in no order: Qvx/Pixel Harbor, hey! the site would be only half as good without you! :) " +
                          "Ferrit/Blinkwave - dzieki za wywiad, po TP wysle Ci caly kompakt z PXH :)" +
                          "Umbra/Noctiluca - thanks for your help when we looked for a new site :), " +
                          "rdq/oxo&plimp/oxo - BIG thanks to you guys for letting the PXH in on your server :), " +
                          "KLV - haaber vi ses til TP. Er du ved at lave en Wild demo? Marlo - hello! " +
                          "Tobbe - will you get back? Quibbler - ses vi til TP? Frostbit/Stingray - will we see eachother again? Lurker/Vortexa - how is the CD project going? .. no time for more writing as we are very close to the deadline now. I should greet everybody who is reading this from Velbetia as he won't be able to write his scroller... " +
                          "                        " +
                          "....ok  this part of the scroller was written about 1 day before the deadline, here it goes : " +
                          "A bit about the production of this demo. Well, most parts(code) were done a good while before TP. " +
                          "Velbetia sent me half of the parts about one week before TP so I could make some cool graphics. " +
                          "The last two days before the deadline, Velbetia and me sat at my place putting the demo together. " +
                          "Ralmerix was composing at the same time and sending us frequent updates of his work. " +
                          "We both did heck of a lot twisting to make the demo look as good as possible and we are very happy with the results :) " +
                          "The last two weeks had been quite hard for me. While putting finishing touches on my pic for the trace compo(Suburbs 2100). " +
                          "I was also making graphics and scenes for the OXO PC demo and started working on this one as well. Lots of work.. " +
                          "Ralmerix wants to start coding javademos, which is great! His metaballs ruleS! Let's hope we'll see lot's of cool stuff from him soon :) " +
                          "I'm also working on my first slideshow now, and hope to finish it before The Gathering'99. " +
                          "For all of you raytracers out there here is some info you may find interesting about my trace compo pic, Suburbs 2100. " +
                          "It was done over  a 3 weeks period, working 8-14 hours almost every day. The pic is not exactly finished, as I wanted to add a great city in the " +
                          "background behind the 'train bridge', also many textures should be better, but I ran out of time... " +
                          "Anyway, the scene consists of over 1 500 000 faces (all cabels are splines), over 8000  objects. There are more than 20 light sources in there " +
                          "both raytraced and shadow mapped, some 80+ textures/mapps in total, maybe 6 materials. Everything was ofcourse modelled by myself in MAX2, the same goes for 95% " +
                          "of the  textures which were drawn in Photoshop. Look out for a new kick ass trace at TG'99 :)  Don't forget to check our homepage at: http://www.demogroup.example/      " +
                          "And always remember : AMIGA FREAKS DO IT BETTER!              ";
            _backBuffer = backBuffer;
            _context = context;
            _demo = demo;
            _backgroundColor = backgroundColor;
            LoadImages();
        }

        public void LoadImages()
        {
            _imgSide = new ImagePixelBuffer(_demo.LoadImage("data/f_side.jpg"));
            _imgNat = new ImagePixelBuffer(_demo.LoadImage("data/f_nat.jpg"));
            _imgOverlay = new ImagePixelBuffer(_demo.LoadImage("data/f.jpg"));
            // The table must exist before any RenderTunnel call, since those calls index it for
            // every pixel.
            CalculateLUT();
            _scroller = new Scroller(_scrollText);
        }

        private void CalculateLUT()
        {
            _distanceLUT = new int[90000];
            int index = 0;
            for (int y = 0; y < BufferHeight; y++)
            {
                for (int x = 0; x < BufferWidth; x++)
                {
                    CalculateLUTPixel(x, y, index);
                    index++;
                }
            }
        }

        private void CalculateLUTPixel(int x, int y, int idx)
        {
            // Both terms are measured from (200, 112). Sine is the vertical component of the
            // direction from that point, between -1 and 1.
            float sine = (112 - y) / (float)Math.Sqrt((x - 200) * (x - 200) + (y - 112) * (y - 112));
            // Example: x = 100, y = 112 gives distance 100, depth 111, sine 0 and angle 0, so the
            // left-half entry is 111 × 256 = 28416.
            int depth = (int)(1.113043f * (float)Math.Sqrt((x - 200) * (x - 200) + (y - 112) * (y - 112)));
            int angle = (int)(sine * 63.66198f);
            // Right-half pixels subtract the angle and a further 128, so the two halves run in
            // opposite directions along the low byte. For example, x = 300, y = 112 gives 28416 -
            // 128 = 28288.
            if (x < 200)
            {
                _distanceLUT[idx] = (depth * 256 + angle) & 65535;
                return;
            }
            _distanceLUT[idx] = (depth * 256 - angle - 128) & 65535;
        }

        /// <summary>
        /// Returns the same distance from (200, 112) that CalculateLUTPixel computes inline.
        /// </summary>
        private float Distance(int x, int y)
        {
            return (float)Math.Sqrt((x - 200) * (x - 200) + (y - 112) * (y - 112));
        }

        /// <summary>
        /// Halves the existing buffer and adds the texture. The image must hold at least 65536
        /// pixels, since the index is masked to 16 bits.
        /// </summary>
        private void RenderTunnel1(int uv, ImagePixelBuffer image)
        {
            var buf = _backBuffer._imageBuffer;
            int len = _distanceLUT.Length;
            for (int i = 0; i < len; i++)
            {
                int pixel = buf[i];
                // The + binds tighter than &, so the offset is added before the index wraps to
                // 0–65535.
                int imgIdx = _distanceLUT[i] + uv & 0xFFFF;
                
                // Shifting right by 1 and masking with 0x7F7F7F halves each channel without bits
                // spilling into the channel below. Masking both terms with 0xFEFEFE clears each
                // channel's low bit, so bits 8, 16 and 24 are left free to hold per-channel
                // carries.
                int sum = (((pixel >> 1) & 0x7F7F7F) & 0xFEFEFE) + (image._pixels[imgIdx] & 0xFEFEFE);
                // A set carry bit means the channel below it passed 255. The expression carry -
                // (carry >> 8) turns each carry into 0xFF in that channel, and ORing it into sum
                // saturates the channel. For example, blue 0xF0 + 0x64 = 0x154 reads back as 0xFF.
                int carry = sum & 0x01010100;
                buf[i] = carry - (carry >> 8) | sum;
            }
        }

        private void RenderTunnel2(int uv, ImagePixelBuffer image)
        {
            var buf = _backBuffer._imageBuffer;
            int len = _distanceLUT.Length;
            for (int i = 0; i < len; i++)
            {
                int pixel = buf[i];
                int imgIdx = _distanceLUT[i] + uv & 0xFFFF;
                
                // Uses the same saturating add as RenderTunnel1 but without halving, so this
                // texture lands at full strength over the first.
                int sum = (pixel & 0xFEFEFE) + (image._pixels[imgIdx] & 0xFEFEFE);
                int carry = sum & 0x01010100;
                buf[i] = carry - (carry >> 8) | sum;
            }
        }

        public void Perform()
        {
            long currentTimeMillis = Program.CurrentTimeMillis();
            // Resetting the offsets makes each call start the tunnel from the same position.
            _sideTextureRotX = 0.0f;
            _sideTextureRotY = 0.0f;
            _natTextureRotX = 0.0f;
            _natTextureRotY = 0.0f;
            float scrollerTime = 0.0f;
            {
                long fadeStart = Program.CurrentTimeMillis();
                // First phase lasts 1500 ms; fade falls from 255 towards 0, e.g. 255 - 1500 *
                // 0.17 = 0 at the end.
                while (Program.CurrentTimeMillis() - fadeStart < 1500L)
                {
                    int fade = 255 - (int)((Program.CurrentTimeMillis() - fadeStart) * 0.17f);
                    _sideTextureRotX += 5.0f * Program.Delta(30.0f);
                    _sideTextureRotY -= 3.0f * Program.Delta(30.0f);
                    _natTextureRotX -= 2.0f * Program.Delta(30.0f);
                    _natTextureRotY += 7.0f * Program.Delta(30.0f);
                    // The integer part of the Y offset moves whole texture rows (depth), and the X
                    // offset moves within a row. For example, X 10 and Y -6 give -6 × 256 + 10 =
                    // -1526, masked to 64010. Both renderers run in this order each frame, with
                    // the second adding on top of the first.
                    RenderTunnel1(((int)_sideTextureRotY * 256 + (int)_sideTextureRotX) & 65535, _imgSide);
                    RenderTunnel2(((int)_natTextureRotY * 256 + (int)_natTextureRotX) & 65535, _imgNat);
                    // The scroller steps only once the summed Delta(30f) passes 0.333, and then
                    // the sum restarts.
                    if (scrollerTime > 0.333)
                    {
                        _scroller.Advance();
                        scrollerTime = 0.0f;
                    }
                    scrollerTime += Program.Delta(30.0f);
                    // The scroller is drawn at y = 215, ten rows above the 225-pixel bottom. It is
                    // drawn before the overlay, so the overlay is added over it.
                    _context.DrawScroller(0, 215, _scroller);
                    _context.AddImage(0, 0, _imgOverlay);

                    // Packs the same grey into red, green and blue; for example, 128 gives
                    // 0x808080.
                    int grey = Math.Min(255, fade);
                    _context.Brighten((grey << 16) + (grey << 8) + grey);
                    _demo.Paint();
                }

                // Same as the loop above without the Brighten call, so the frame is shown unfaded.
                while (true)
                {
                    _sideTextureRotX += 5.0f * Program.Delta(30.0f);
                    _sideTextureRotY -= 3.0f * Program.Delta(30.0f);
                    _natTextureRotX -= 2.0f * Program.Delta(30.0f);
                    _natTextureRotY += 7.0f * Program.Delta(30.0f);
                    RenderTunnel1(((int)_sideTextureRotY * 256 + (int)_sideTextureRotX) & 65535, _imgSide);
                    RenderTunnel2(((int)_natTextureRotY * 256 + (int)_natTextureRotX) & 65535, _imgNat);
                    if (scrollerTime > 0.333)
                    {
                        _scroller.Advance();
                        scrollerTime = 0.0f;
                    }
                    scrollerTime += Program.Delta(30.0f);
                    _context.DrawScroller(0, 215, _scroller);
                    _context.AddImage(0, 0, _imgOverlay);
                    _demo.Paint();
                }
            }
        }
    }
}
