/*
 * Rasterizes projected triangles into a back buffer in flat, affine-textured,
 * perspective-corrected, light-shaded, environment-mapped and bump-mapped forms, for paletted and
 * for direct-colour images. The Render methods sort the vertices, compute edge slopes and
 * per-pixel gradients from the widest row, then walk the rows in two halves split at the middle
 * vertex. Each row goes to a private span routine, which reads the shared static fields. Spans
 * skip pixels already marked in the coverage array and mark those they draw, so the first span to
 * reach a pixel keeps it until ClearSpanBuffer. Alpha and Glow faces queue runs on an
 * ImageBlender, which RenderImageBlenderToBuffer later passes the back buffer to.
 */
namespace GarvoVan.apex10
{
    /// <summary>
    /// No method here clips. Callers must supply faces whose projected x and y already lie inside
    /// the buffer, because every pixel index is a row start plus a truncated edge x and is used
    /// unchecked. Rows are filled from the top vertex downwards, and each row from its left edge
    /// rightwards.
    /// </summary>
    public class SpanRenderer : IRenderer
    {
        /// <summary>
        /// Held only so RenderImageBlenderToBuffer can pass the back buffer to the blender.
        /// </summary>
        private RenderBackBuffer _renderTarget;
		/// <summary>
		/// Row stride in pixels. A projected Y times this value is the index of that row's first
		/// pixel in both _imagePixels and _spanBuffer, and every span address below is built that
		/// way.
		/// </summary>
		private int _bufferWidth;
		/// <summary>
		/// The back buffer's own _imageBuffer array, taken by reference, so every span write lands
		/// in the back buffer at once. Entries are packed colours.
		/// </summary>
		private int[] _imagePixels;
		/// <summary>
		/// The back buffer's coverage array. Zero marks a pixel that no span has filled since the
		/// last ClearSpanBuffer. Any other value is how many pixels were left in the span that
		/// filled it, counting that pixel, so adding it to an index jumps to the first pixel after
		/// that earlier fill.
		/// </summary>
		private int[] _spanBuffer;
		/// <summary>
		/// Per-pixel colour offsets for the current light-shaded face, packed as 0xRRGGBB and
		/// indexed by distance from a span's left end. Each span adds its own left-edge colour to
		/// an entry, so one table serves every row of the face.
		/// </summary>
		private int[] _spanLight;
		/// <summary>
		/// Queue for translucent runs. QueueBlendedSpan and QueueBlendedPalettedSpan add to it,
		/// RenderImageBlenderToBuffer hands it the back buffer, and ClearImageBlender clears it.
		/// </summary>
		protected ImageBlender _imageBlender;
		/// <summary>
		/// Vertices of the face being drawn, in the order SortVertices leaves them. _v0 has the
		/// smallest projected Y and _v2 the largest. _v1 is the middle vertex, where the row walk
		/// switches edges.
		/// </summary>
		private static GarvoVan.apex8.Vertex _v0;
		private static GarvoVan.apex8.Vertex _v1;
		private static GarvoVan.apex8.Vertex _v2;
		/// <summary>
		/// Swap slot used only inside SortVertices.
		/// </summary>
		private static GarvoVan.apex8.Vertex _tmpV;
		/// <summary>
		/// Per-vertex attributes (u, v, env u and v, light colour), kept in the same order as _v0
		/// to _v2 because SortVertices swaps each one together with its vertex.
		/// </summary>
		private static GarvoVan.apex8.VertexData _vd0;
		private static GarvoVan.apex8.VertexData _vd1;
		private static GarvoVan.apex8.VertexData _vd2;
		/// <summary>
		/// Swap slot for the vertex data, used only inside SortVertices.
		/// </summary>
		private static GarvoVan.apex8.VertexData _tmpVD;
		/// <summary>
		/// Row counts of the three edges after sorting. The top edge runs from _v0 to _v1, the long
		/// edge from _v0 to _v2 and the bottom edge from _v1 to _v2. So _dyTop plus _dyBottom
		/// equals _dyLong, and none of them is negative.
		/// </summary>
		private static float _dyTop;
		private static float _dyLong;
		private static float _dyBottom;
		/// <summary>
		/// Reciprocal of the current divisor. It is computed once and then multiplied into every
		/// attribute of an edge or a span.
		/// </summary>
		private static float _invDelta;
		/// <summary>
		/// Per-row changes along the top edge for x, u, v, red, green, blue, _reciprocalZ, env u
		/// and env v. Each Render method fills only the ones it reads; the others keep values from
		/// earlier faces.
		/// </summary>
		private static float _dxTop;
		private static float _duTop;
		private static float _dvTop;
		private static float _drTop;
		private static float _dgTop;
		private static float _dbTop;
		private static float _dzTop;
		private static float _dEnvUTop;
		private static float _dEnvVTop;
		/// <summary>
		/// Per-row changes along the long edge, in the same order as the top-edge set. The long
		/// edge spans both halves, so these steps apply all the way from _v0 to _v2.
		/// </summary>
		private static float _dxLong;
		private static float _duLong;
		private static float _dvLong;
		private static float _drLong;
		private static float _dgLong;
		private static float _dbLong;
		private static float _dzLong;
		private static float _dEnvULong;
		private static float _dEnvVLong;
		/// <summary>
		/// Per-row changes along the bottom edge. They are used only in the second half, once the
		/// row walk has passed _v1.
		/// </summary>
		private static float _dxBottom;
		private static float _duBottom;
		private static float _dvBottom;
		private static float _drBottom;
		private static float _dgBottom;
		private static float _dbBottom;
		private static float _dzBottom;
		private static float _dEnvUBottom;
		private static float _dEnvVBottom;
		/// <summary>
		/// Attribute values where the long edge crosses _v1's row. That row is the widest of the
		/// face. The difference between these values and _v1's own, divided by the row's width,
		/// gives per-pixel gradients that hold for every row.
		/// </summary>
		private static float _splitX;
		private static float _splitU;
		private static float _splitV;
		/// <summary>
		/// Signed width of _v1's row: split x minus _v1's x. It is negative when the long edge lies
		/// left of _v1. Render methods that divide by it first widen it by one pixel away from
		/// zero.
		/// </summary>
		private static float _spanWidth;
		private static float _splitR;
		private static float _splitG;
		private static float _splitB;
		private static float _splitZ;
		private static float _splitEnvU;
		private static float _splitEnvV;
		/// <summary>
		/// Per-pixel change of u and v across a row. In the perspective paths these are changes of
		/// u and v already multiplied by _reciprocalZ.
		/// </summary>
		private static float _spanDu;
		private static float _spanDv;
		/// <summary>
		/// Packed per-pixel step for affine spans. The upper 16 bits step u and the lower 16 bits
		/// step v, in the same layout as the packed start value each row passes, so one integer add
		/// moves both coordinates.
		/// </summary>
		private static int _uvInc;
		/// <summary>
		/// Sixteen-pixel multiples of the perspective gradients. They let a span reach the next
		/// correction point with one add each instead of a multiply.
		/// </summary>
		private static float _spanDu16;
		private static float _spanDv16;
		/// <summary>
		/// Per-pixel change of env u and env v across a row. The Mapped and Bumped paths pack these
		/// into _envUvInc.
		/// </summary>
		private static float _spanDEnvU;
		private static float _spanDEnvV;
		/// <summary>
		/// Packed per-pixel step for the second coordinate pair, in the same layout as _uvInc.
		/// </summary>
		private static int _envUvInc;
		/// <summary>
		/// Per-pixel change of _reciprocalZ across a row; _spanDz16 holds its 16-pixel multiple.
		/// </summary>
		private static float _spanDz;
		private static float _spanDz16;
		/// <summary>
		/// Index bytes and palette of the current paletted image. A texel's colour is
		/// _palette[_texture[index] &amp; 255].
		/// </summary>
		private static byte[] _texture;
		private static int[] _palette;
		/// <summary>
		/// Colours of the current direct-colour image, read without a palette.
		/// </summary>
		private static int[] _pixels;
		/// <summary>
		/// Direct-colour second image for the Mapped and BumpedBlended paths.
		/// </summary>
		private static int[] _envPixels;
		/// <summary>
		/// Index bytes of the paletted second image, read through _envPalette.
		/// </summary>
		private static byte[] _envTexture;
		private static int[] _envPalette;
		/// <summary>
		/// Images handed to the blender with each queued run of the current translucent face. Only
		/// one of them is read, depending on which Render method set it.
		/// </summary>
		private static ImagePixelBuffer _blendImage;
		private static PalettedImage _blendPalettedImage;
		/// <summary>
		/// Bump values of the current face. Each one is added to an env index as a texel offset
		/// before the 16-bit mask.
		/// </summary>
		private static int[] _bumpMap;
		/// <summary>
		/// Blend mode of the current translucent face, passed along with every queued run.
		/// </summary>
		private static BlendableImage.RenderMode _renderMode;
		public static int HalfSpanCount = 2;
		public static int DefaultBlendStep = 1;
        /// <summary>
        /// The back buffer's pixel and coverage arrays are taken once by reference, and this
        /// renderer always writes into those same arrays. _spanLight holds one entry per pixel of a
        /// row.
        /// </summary>
        public SpanRenderer(RenderBackBuffer backbuffer, int baseCount, int expansionSize)
        {
            _renderTarget = backbuffer;
            // The row stride is the width of the back buffer's image pixel buffer, so _imageBuffer
            // and _spanBuffer are indexed as rows of that width.
            _bufferWidth = backbuffer._imagePixelBuffer._width;
            _imagePixels = backbuffer._imageBuffer;
            _spanBuffer = backbuffer._spanBuffer;
            // Each light-shaded face rewrites the first |_spanWidth| entries before any of its
            // spans read them. That is enough for its widest row, widened by one.
            _spanLight = new int[_bufferWidth];
            // A new instance starts with no blender, so one is made here from baseCount and
            // expansionSize. What those two values mean is up to ImageBlender.
            if (_imageBlender == null)
            {
                _imageBlender = new ImageBlender(baseCount, expansionSize);
            }
        }
        /// <summary>
        /// All setup happens in the constructor, so nothing is pending and the result is always
        /// true.
        /// </summary>
        public bool IsReady()
        {
            return true;
        }
        /// <summary>
        /// Forwards to the blender's Clear. It is the counterpart of the AddImage and
        /// AddPalettedImage calls made while translucent faces are queued.
        /// </summary>
        public void ClearImageBlender()
        {
            _imageBlender.Clear();
        }
        /// <summary>
        /// Zeroes coverage so that the next faces can draw anywhere. Until this runs, every pixel
        /// filled by an earlier span is skipped by all later spans, which is what gives earlier
        /// faces priority within one pass.
        /// </summary>
        public void ClearSpanBuffer()
        {
            // The order does not matter, since every entry ends at zero.
            for (int m = _spanBuffer.Length - 1; m >= 0; m--)
            {
                _spanBuffer[m] = 0;
            }
        }
        /// <summary>
        /// Passes the back buffer to the blender so it can handle the runs queued by
        /// RenderBlendedBufferFace and RenderBlendedPalettedFace. Opaque spans have already written
        /// their pixels directly.
        /// </summary>
        public void RenderImageBlenderToBuffer()
        {
            _imageBlender.RenderToBuffer(_renderTarget);
        }
        /// <summary>
        /// Sorts the three vertices by projected Y, smallest first, with three compare-and-swap
        /// steps (0 with 1, 0 with 2, 1 with 2), which is enough for three items. When Y is equal,
        /// the smaller projected X goes first. Example: Y values 40, 10, 25 become 10, 40, 25 after
        /// the first step, stay that way after the second, and end as 10, 25, 40.
        /// </summary>
        private void SortVertices(GarvoVan.apex8.Face face)
        {
            _v0 = face._vertices[0];
            _v1 = face._vertices[1];
            _v2 = face._vertices[2];
            _vd0 = face._vertexData[0];
            _vd1 = face._vertexData[1];
            _vd2 = face._vertexData[2];
            // The outer test lets equal Y through. The inner test then swaps only if Y is strictly
            // smaller, or if Y is equal and X is smaller. Vertices with equal X and Y stay as they
            // are.
            if (_v1._projectedY <= _v0._projectedY)
            {
                if (_v1._projectedY < _v0._projectedY || _v1._projectedX < _v0._projectedX)
                {
                    _tmpV = _v0;
                    _v0 = _v1;
                    _v1 = _tmpV;
                    _tmpVD = _vd0;
                    _vd0 = _vd1;
                    _vd1 = _tmpVD;
                }
            }
            // The second step compares the top slot with the third vertex, so afterwards _v0 holds
            // the topmost of all three.
            if (_v2._projectedY <= _v0._projectedY)
            {
                if (_v2._projectedY < _v0._projectedY || _v2._projectedX < _v0._projectedX)
                {
                    _tmpV = _v0;
                    _v0 = _v2;
                    _v2 = _tmpV;
                    _tmpVD = _vd0;
                    _vd0 = _vd2;
                    _vd2 = _tmpVD;
                }
            }
            // The last step orders the remaining two, leaving the lowest vertex in _v2.
            if (_v2._projectedY <= _v1._projectedY)
            {
                if (_v2._projectedY < _v1._projectedY || _v2._projectedX < _v1._projectedX)
                {
                    _tmpV = _v1;
                    _v1 = _v2;
                    _v2 = _tmpV;
                    _tmpVD = _vd1;
                    _vd1 = _vd2;
                    _vd2 = _tmpVD;
                }
            }
        }
        /// <summary>
        /// Draws a face with an affine palette texture: u and v change linearly in screen space,
        /// along the left edge and across each row, with no division by depth. Every other Render
        /// method repeats this set-up: split point, widened width, edge choice and the two-half row
        /// walk.
        /// </summary>
        public void RenderPalettedFlat(GarvoVan.apex8.Face face, PalettedImage image)
        {
            SortVertices(face);
            // Projected Y values are whole row numbers, since they are multiplied into int buffer
            // indices below. So these are row counts, and none is negative after sorting.
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            // A slope is computed only when its edge spans at least one row; otherwise the static
            // keeps an earlier face's value. No drawn row depends on such a stale slope. A flat
            // top leaves the first half empty and makes _splitX equal _v0's x. A flat bottom
            // leaves one row, which is drawn before any bottom step is added.
            if (_dyTop != 0.0f)
            {
                // One division per edge; every attribute of that edge is then a multiply.
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
            }
            // Follows the long edge down _dyTop rows to _v1's row. Example: _v0 at (100, 10), _v2
            // at (40, 70) and _v1 at (120, 40) give _dxLong = -60 / 60 = -1, so _splitX = 30 * -1
            // + 100 = 70.
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            // A zero width means _v1 lies on the long edge. The face then has no area and nothing
            // is drawn.
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            // Dividing by the signed width gives the left-to-right step wherever _v1 lies. (split
            // - _v1) / (split x - _v1 x) is the same ratio as (_v1 - split) / (_v1 x - split x).
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            // Packs the per-pixel step as 8.8 fixed point: u in the upper 16 bits and v in the
            // lower 16. The v part is masked, so a negative step becomes its 16-bit two's
            // complement. u is scaled by 256, and v by the image's _widthFloat.
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            // Buffer index of the first pixel of _v0's row. rowEnd is the same for _v1's row, so
            // the first half covers rows from _v0 up to, but not including, _v1.
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            // Index of _v2's row. The second half runs until one row past it, so the bottom row is
            // drawn.
            int lastRow = _v2._projectedY * _bufferWidth;
            // The image goes into statics because the span routine reads it from there rather than
            // taking it as a parameter.
            _texture = image._buffer;
            _palette = image._palette;
            float rightX;
            // Both edges start at the top vertex. u and v follow the left edge only, because
            // across a row they change by the constant per-pixel step.
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float leftXStep, uStep, vStep, rightXStep;
            // Picks the left edge. If the long edge lies left of _v1, it stays the left edge for
            // the whole face and only the right edge changes at _v1. Otherwise the top edge is
            // left first and the bottom edge replaces it. On a flat top, SortVertices put the
            // smaller x in _v0, so the long edge is left.
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                rightXStep = _dxLong;
            }
            // Two passes: first the top half with the edges chosen above, then the bottom half
            // after the switch at the end of the first pass. The switch also runs after the second
            // pass, but by then the loop is done.
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // A span runs from the truncated left x to the truncated right x, end
                    // excluded. A row whose right end is not past its left end draws nothing.
                    // Example: u = 10.5 and v = 3.25 pack to 0x0A800340, which the span reads as
                    // texel row 3, column 10.
                    DrawPalettedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    row += _bufferWidth;
                }
                // From here rows run through _v2's row inclusive. If the top half was empty, the
                // walk still starts at _v0's row, which is also _v1's row.
                rowEnd = lastRow + _bufferWidth;
                // The switch at _v1: whichever edge was the top edge is replaced by the bottom
                // edge, starting exactly at _v1's x. If the left edge changes, u and v restart at
                // _v1's values and take the bottom edge's steps. The long edge's running values
                // need no reset.
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                }
            }
        }
        /// <summary>
        /// Fills one row from start up to end, skipping covered pixels and marking the ones it
        /// writes. The packed uv holds u as 8.8 in its upper 16 bits and v as 8.8 in its lower 16.
        /// A texel index is v's whole part times 256 plus u's whole part, so the texture is read
        /// 256 texels per row and both coordinates wrap at 256.
        /// </summary>
        private void DrawPalettedSpan(int start, int end, int uv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                // A nonzero entry is how much was left of an earlier span from this pixel. Jumping
                // by it lands on the first pixel after that span, and uv advances by as many steps
                // so the texture stays aligned. The jump may pass end, which leaves remaining at
                // or below zero and ends the loop.
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    // Marking with remaining makes this pixel cover itself and every later pixel
                    // of this span. Example: a span of 5 marks 5, 4, 3, 2, 1.
                    _spanBuffer[start] = remaining;
                    // uv & 0xFF00 is v's whole part already multiplied by 256, and (uv >> 24) &
                    // 255 is u's whole part. The byte found there is masked to 0..255 before it
                    // indexes the palette.
                    _imagePixels[start++] = _palette[_texture[(uv & 65280) + ((uv >> 24) & 255)] & 255];
                    uv += _uvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Same set-up as RenderPalettedFlat. The only difference is that texels are colours taken
        /// straight from the image's _pixels, with no palette.
        /// </summary>
        public void RenderBufferFlat(GarvoVan.apex8.Face face, ImagePixelBuffer image)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            // Zero-width faces are skipped here as well, before any gradient is divided by the
            // width.
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            // Same packing as the paletted path: the u step is scaled by 256 and the v step by the
            // image's _widthFloat.
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Only _pixels is set; _texture and _palette keep whatever an earlier paletted face
            // left in them.
            _pixels = image._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float leftXStep, uStep, vStep, rightXStep;
            // Same edge choice as in RenderPalettedFlat: the long edge is left when the split lies
            // left of _v1.
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawBufferSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                }
            }
        }
        /// <summary>
        /// Affine span for direct-colour textures. It skips, marks and wraps the lookup at 256
        /// texels per row exactly as DrawPalettedSpan does, but copies the texel without a palette.
        /// </summary>
        private void DrawBufferSpan(int start, int end, int uv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                // Jumps are handled as in DrawPalettedSpan: uv moves by the same number of steps,
                // so the pixel after the jump reads the right texel.
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    // The image's int is stored unchanged, with no blending and no palette step.
                    _imagePixels[start++] = _pixels[(uv & 65280) + ((uv >> 24) & 255)];
                    uv += _uvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Affine texture averaged 50/50 with a vertex colour interpolated from _lightColor.
        /// </summary>
        public void RenderBufferBlended(GarvoVan.apex8.Face face, ImagePixelBuffer image)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
                // Light colour gets per-row steps along each edge, just like u and v, so each row
                // knows its left-edge colour.
                _drTop = (_vd1._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgTop = (_vd1._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbTop = (_vd1._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
                _drLong = (_vd2._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgLong = (_vd2._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbLong = (_vd2._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
                _drBottom = (_vd2._lightColor._x - _vd1._lightColor._x) * _invDelta;
                _dgBottom = (_vd2._lightColor._y - _vd1._lightColor._y) * _invDelta;
                _dbBottom = (_vd2._lightColor._z - _vd1._lightColor._z) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            // Light colour where the long edge meets _v1's row; it gives the colour gradient
            // across rows.
            _splitR = _dyTop * _drLong + _vd0._lightColor._x;
            _splitG = _dyTop * _dgLong + _vd0._lightColor._y;
            _splitB = _dyTop * _dbLong + _vd0._lightColor._z;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            // The shade table starts at zero because each row adds its own left-edge colour. The
            // entries hold only the change from the left end of the row.
            float green;
            float blue = 0.0f;
            green = 0.0f;
            float red = 0.0f;
            // Scales by 255 so table entries are whole 0..255 channel amounts rather than
            // fractions. Example: red 0.5 at _v1, 1.0 at the split and a widened width of 11 give
            // a red step of 0.5 * 255 / 11, about 11.6, so entry 2 holds red 23.
            _invDelta = 255.0f / _spanWidth;
            float redStep = (_splitR - _vd1._lightColor._x) * _invDelta;
            float greenStep = (_splitG - _vd1._lightColor._y) * _invDelta;
            float blueStep = (_splitB - _vd1._lightColor._z) * _invDelta;
            // The table is as long as the widest row, widened by one. Narrower rows read only its
            // start.
            int count = (int)(_spanWidth);
            if (count < 0)
            {
                count = -count;
            }
            for (int index = 0; index < count; index++)
            {
                // Each entry is truncated red, green and blue, shifted into their 0xRRGGBB
                // positions and summed.
                _spanLight[index] = ((int)red << 16) + ((int)green << 8) + (int)blue;
                red += redStep;
                green += greenStep;
                blue += blueStep;
            }
            // The u step uses 255 as its scale, matching the row start values; v uses the image's
            // _widthFloat.
            _uvInc = ((int)((_spanDu * 255.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _pixels = image._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            // Colour rides the left edge together with u and v and is packed once per row for the
            // span.
            float edgeR = _vd0._lightColor._x;
            float edgeG = _vd0._lightColor._y;
            float edgeB = _vd0._lightColor._z;
            float leftXStep, uStep, vStep, rStep, gStep, bStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                rStep = _drLong;
                gStep = _dgLong;
                bStep = _dbLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                rStep = _drTop;
                gStep = _dgTop;
                bStep = _dbTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Left-edge colour packed as 0xRRGGBB. Each _lightColor component is expected in
                    // 0..1, so multiplying by 255 gives one byte. The u and v start values here
                    // are scaled by 255, not 256.
                    DrawBufferBlendedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 255.0f)) << 16) + ((int)((v * 255.0f)) & 65535), ((int)((edgeR * 255.0f)) << 16) + ((int)((edgeG * 255.0f)) << 8) + (int)((edgeB * 255.0f)));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    edgeR += rStep;
                    edgeG += gStep;
                    edgeB += bStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                // Same edge switch as in the other paths; when the left edge changes, colour also
                // restarts at _v1.
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    edgeR = _vd1._lightColor._x;
                    edgeG = _vd1._lightColor._y;
                    edgeB = _vd1._lightColor._z;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                    rStep = _drBottom;
                    gStep = _dgBottom;
                    bStep = _dbBottom;
                }
            }
        }
        /// <summary>
        /// Averages an affine texel with the interpolated shade. The shade is the row's left-edge
        /// colour plus the table entry for the pixel's offset, so colour varies linearly across the
        /// row without per-pixel float work.
        /// </summary>
        private void DrawBufferBlendedSpan(int start, int end, int uv, int color)
        {
            int remaining = end - start;
            int length = remaining;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    // length - remaining is this pixel's distance from the span's left end. A jump
                    // lowers remaining too, so the offset stays correct after skipping.
                    int shade = _spanLight[length - remaining] + color;
                    int texel = _pixels[(uv & 65280) + ((uv >> 24) & 255)];
                    // Averages two colours per byte. Masking with 0xFEFEFEFE clears each byte's
                    // lowest bit, so the shift right by one cannot move a bit into the byte below;
                    // then the halves are added. The mask is a long, so the work is done in 64
                    // bits and cast back. Example: 0x00C86400 and 0x00640000 give 0x00963200.
                    _imagePixels[start++] = (int)((((texel & 4278124286L) >> 1) + ((shade & 4278124286L) >> 1)));
                    uv += _uvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Paletted counterpart of RenderBufferBlended: the same edge colours, shade table and 255
        /// scaling, with texels looked up through the image's palette.
        /// </summary>
        public void RenderPalettedBlended(GarvoVan.apex8.Face face, PalettedImage image)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
                _drTop = (_vd1._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgTop = (_vd1._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbTop = (_vd1._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
                _drLong = (_vd2._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgLong = (_vd2._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbLong = (_vd2._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
                _drBottom = (_vd2._lightColor._x - _vd1._lightColor._x) * _invDelta;
                _dgBottom = (_vd2._lightColor._y - _vd1._lightColor._y) * _invDelta;
                _dbBottom = (_vd2._lightColor._z - _vd1._lightColor._z) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            _splitR = _dyTop * _drLong + _vd0._lightColor._x;
            _splitG = _dyTop * _dgLong + _vd0._lightColor._y;
            _splitB = _dyTop * _dbLong + _vd0._lightColor._z;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            float green;
            float blue = 0.0f;
            green = 0.0f;
            float red = 0.0f;
            _invDelta = 255.0f / _spanWidth;
            float redStep = (_splitR - _vd1._lightColor._x) * _invDelta;
            float greenStep = (_splitG - _vd1._lightColor._y) * _invDelta;
            float blueStep = (_splitB - _vd1._lightColor._z) * _invDelta;
            int count = (int)(_spanWidth);
            if (count < 0)
            {
                count = -count;
            }
            for (int index = 0; index < count; index++)
            {
                _spanLight[index] = ((int)red << 16) + ((int)green << 8) + (int)blue;
                red += redStep;
                green += greenStep;
                blue += blueStep;
            }
            // As in RenderBufferBlended, the u step is scaled by 255 to match the start values
            // each row packs.
            _uvInc = ((int)((_spanDu * 255.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Both the index bytes and the palette go into statics for DrawPalettedBlendedSpan.
            _texture = image._buffer;
            _palette = image._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float edgeR = _vd0._lightColor._x;
            float edgeG = _vd0._lightColor._y;
            float edgeB = _vd0._lightColor._z;
            float leftXStep, uStep, vStep, rStep, gStep, bStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                rStep = _drLong;
                gStep = _dgLong;
                bStep = _dbLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                rStep = _drTop;
                gStep = _dgTop;
                bStep = _dbTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawPalettedBlendedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 255.0f)) << 16) + ((int)((v * 255.0f)) & 65535), ((int)((edgeR * 255.0f)) << 16) + ((int)((edgeG * 255.0f)) << 8) + (int)((edgeB * 255.0f)));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    edgeR += rStep;
                    edgeG += gStep;
                    edgeB += bStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    edgeR = _vd1._lightColor._x;
                    edgeG = _vd1._lightColor._y;
                    edgeB = _vd1._lightColor._z;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                    rStep = _drBottom;
                    gStep = _dgBottom;
                    bStep = _dbBottom;
                }
            }
        }
        /// <summary>
        /// Palette-lookup version of DrawBufferBlendedSpan.
        /// </summary>
        private void DrawPalettedBlendedSpan(int start, int end, int uv, int color)
        {
            int remaining = end - start;
            int length = remaining;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    int shade = _spanLight[length - remaining] + color;
                    // The texel is resolved through the palette, then averaged with the shade
                    // exactly as in DrawBufferBlendedSpan.
                    int texel = _palette[_texture[(uv & 65280) + ((uv >> 24) & 255)] & 255];
                    _imagePixels[start++] = (int)((((texel & 4278124286L) >> 1) + ((shade & 4278124286L) >> 1)));
                    uv += _uvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Draws a palette texture with perspective correction. Instead of u and v it interpolates
        /// u and v multiplied by each vertex's _reciprocalZ, plus _reciprocalZ itself. The span
        /// routine divides them back out to recover true u and v.
        /// </summary>
        public void RenderPalettedPerspective(GarvoVan.apex8.Face face, PalettedImage image)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            // The products are taken once per vertex, and every edge step and split value below is
            // built from them. They are interpolated in a straight line and only divided
            // afterwards.
            float uz0 = _vd0._u * _v0._reciprocalZ;
            float vz0 = _vd0._v * _v0._reciprocalZ;
            float uz1 = _vd1._u * _v1._reciprocalZ;
            float vz1 = _vd1._v * _v1._reciprocalZ;
            float uz2 = _vd2._u * _v2._reciprocalZ;
            float vz2 = _vd2._v * _v2._reciprocalZ;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (uz1 - uz0) * _invDelta;
                _dvTop = (vz1 - vz0) * _invDelta;
                _dzTop = (_v1._reciprocalZ - _v0._reciprocalZ) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (uz2 - uz0) * _invDelta;
                _dvLong = (vz2 - vz0) * _invDelta;
                _dzLong = (_v2._reciprocalZ - _v0._reciprocalZ) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (uz2 - uz1) * _invDelta;
                _dvBottom = (vz2 - vz1) * _invDelta;
                _dzBottom = (_v2._reciprocalZ - _v1._reciprocalZ) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + uz0;
            _splitV = _dyTop * _dvLong + vz0;
            // _reciprocalZ at the split, which gives its per-pixel change across a row.
            _splitZ = _dyTop * _dzLong + _v0._reciprocalZ;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - uz1) * _invDelta;
            _spanDv = (_splitV - vz1) * _invDelta;
            _spanDz = (_splitZ - _v1._reciprocalZ) * _invDelta;
            // Sixteen-pixel multiples let a span reach the next correction point with one add
            // instead of a multiply.
            _spanDu16 = _spanDu * 16.0f;
            _spanDv16 = _spanDv * 16.0f;
            _spanDz16 = _spanDz * 16.0f;
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = image._buffer;
            _palette = image._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float uz = uz0;
            float vz = vz0;
            float rz = _v0._reciprocalZ;
            float leftXStep, uzStep, vzStep, rzStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uzStep = _duLong;
                vzStep = _dvLong;
                rzStep = _dzLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uzStep = _duTop;
                vzStep = _dvTop;
                rzStep = _dzTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Rows pass unpacked floats; the span does its own division and packing.
                    DrawPalettedPerspectiveSpan(row + (int)(leftX), row + (int)(rightX), uz, vz, rz);
                    leftX += leftXStep;
                    rightX += rightXStep;
                    uz += uzStep;
                    vz += vzStep;
                    // _reciprocalZ follows the left edge together with the two products.
                    rz += rzStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    // When the left edge switches, all three interpolants restart at _v1's values.
                    uz = uz1;
                    vz = vz1;
                    rz = _v1._reciprocalZ;
                    leftXStep = _dxBottom;
                    uzStep = _duBottom;
                    vzStep = _dvBottom;
                    rzStep = _dzBottom;
                }
            }
        }
        /// <summary>
        /// Every 16 written pixels, finds true u and v at the current pixel and at 16 pixels
        /// further on, by dividing the interpolated products by interpolated _reciprocalZ. In
        /// between it steps linearly in fixed point. Skipped pixels still move uv and the
        /// countdown, so a jump within a segment keeps the same step.
        /// </summary>
        private void DrawPalettedPerspectiveSpan(int start, int end, float uzStart, float vzStart, float rzStart)
        {
            int remaining = end - start;
            int length = remaining;
            // Starts below zero so the first pixel written triggers the first division.
            int untilRecalc = -1;
            int uv = 0;
            int uvStep = 0;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    // A jump follows the current linear segment. If the jump leaves the segment,
                    // the countdown is already negative, and the next written pixel recalculates
                    // from its true offset.
                    uv += uvStep * skip;
                    remaining -= skip;
                    start += skip;
                    untilRecalc -= skip;
                }
                else
                {
                    if (untilRecalc < 0)
                    {
                        // length - remaining is the pixel's distance from the span's left end. The
                        // recomputed values therefore do not depend on how many pixels were
                        // skipped.
                        float zA = rzStart + (length - remaining) * _spanDz;
                        float zB = zA + _spanDz16;
                        // Turns interpolated _reciprocalZ back into a factor for both ends of the
                        // segment, one division each.
                        zA = 1.0f / zA;
                        zB = 1.0f / zB;
                        // The counter is reset to 16 and lowered once per pixel. The next division
                        // happens once it drops below zero.
                        untilRecalc = 16;
                        float uA = uzStart + (length - remaining) * _spanDu;
                        float vA = vzStart + (length - remaining) * _spanDv;
                        float uB = uA + _spanDu16;
                        float vBPerZ = vA + _spanDv16;
                        uA *= zA;
                        vA *= zA;
                        uB *= zB;
                        float vB = vBPerZ * zB;
                        // Packs v as 8.8 in the low 16 bits and u as 8.8 in the upper 16. Here v
                        // is added without a 16-bit mask.
                        uv = (int)((vA * 256.0f)) + ((int)((uA * 256.0f)) << 16);
                        // Per-pixel step: the change over 16 pixels, times 256 for 8.8, divided by
                        // 16, is the change times 16. Example: u going from 10 to 14 across a
                        // segment gives a u step of 64, a quarter texel per pixel.
                        uvStep = (int)(((vB - vA) * 16.0f)) + ((int)(((uB - uA) * 16.0f)) << 16);
                    }
                    _spanBuffer[start] = remaining;
                    // Unlike the affine lookup, u's whole part comes from an arithmetic shift with
                    // no byte mask. The sum is then masked to 16 bits, which keeps the index
                    // within 0..65535.
                    _imagePixels[start++] = _palette[_texture[((uv & 65280) + (uv >> 24)) & 65535] & 255];
                    uv += uvStep;
                    remaining--;
                    untilRecalc--;
                }
            }
        }
        /// <summary>
        /// Direct-colour twin of RenderPalettedPerspective. The set-up is identical apart from
        /// reading image._pixels.
        /// </summary>
        public void RenderBufferPerspective(GarvoVan.apex8.Face face, ImagePixelBuffer image)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            float uz0 = _vd0._u * _v0._reciprocalZ;
            float vz0 = _vd0._v * _v0._reciprocalZ;
            float uz1 = _vd1._u * _v1._reciprocalZ;
            float vz1 = _vd1._v * _v1._reciprocalZ;
            float uz2 = _vd2._u * _v2._reciprocalZ;
            float vz2 = _vd2._v * _v2._reciprocalZ;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (uz1 - uz0) * _invDelta;
                _dvTop = (vz1 - vz0) * _invDelta;
                _dzTop = (_v1._reciprocalZ - _v0._reciprocalZ) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (uz2 - uz0) * _invDelta;
                _dvLong = (vz2 - vz0) * _invDelta;
                _dzLong = (_v2._reciprocalZ - _v0._reciprocalZ) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (uz2 - uz1) * _invDelta;
                _dvBottom = (vz2 - vz1) * _invDelta;
                _dzBottom = (_v2._reciprocalZ - _v1._reciprocalZ) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + uz0;
            _splitV = _dyTop * _dvLong + vz0;
            _splitZ = _dyTop * _dzLong + _v0._reciprocalZ;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - uz1) * _invDelta;
            _spanDv = (_splitV - vz1) * _invDelta;
            _spanDz = (_splitZ - _v1._reciprocalZ) * _invDelta;
            _spanDu16 = _spanDu * 16.0f;
            _spanDv16 = _spanDv * 16.0f;
            _spanDz16 = _spanDz * 16.0f;
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Only _pixels is set; DrawBufferPerspectiveSpan never reads the palette fields.
            _pixels = image._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float uz = uz0;
            float vz = vz0;
            float rz = _v0._reciprocalZ;
            float leftXStep, uzStep, vzStep, rzStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uzStep = _duLong;
                vzStep = _dvLong;
                rzStep = _dzLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uzStep = _duTop;
                vzStep = _dvTop;
                rzStep = _dzTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawBufferPerspectiveSpan(row + (int)(leftX), row + (int)(rightX), uz, vz, rz);
                    leftX += leftXStep;
                    rightX += rightXStep;
                    uz += uzStep;
                    vz += vzStep;
                    rz += rzStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    uz = uz1;
                    vz = vz1;
                    rz = _v1._reciprocalZ;
                    leftXStep = _dxBottom;
                    uzStep = _duBottom;
                    vzStep = _dvBottom;
                    rzStep = _dzBottom;
                }
            }
        }
        /// <summary>
        /// Direct-colour version of DrawPalettedPerspectiveSpan.
        /// </summary>
        private void DrawBufferPerspectiveSpan(int start, int end, float uzStart, float vzStart, float rzStart)
        {
            int remaining = end - start;
            int length = remaining;
            int untilRecalc = -1;
            int uv = 0;
            int uvStep = 0;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += uvStep * skip;
                    remaining -= skip;
                    start += skip;
                    untilRecalc -= skip;
                }
                else
                {
                    if (untilRecalc < 0)
                    {
                        float zA = rzStart + (length - remaining) * _spanDz;
                        float zB = zA + _spanDz16;
                        zA = 1.0f / zA;
                        zB = 1.0f / zB;
                        untilRecalc = 16;
                        float uA = uzStart + (length - remaining) * _spanDu;
                        float vA = vzStart + (length - remaining) * _spanDv;
                        float uB = uA + _spanDu16;
                        float vBPerZ = vA + _spanDv16;
                        uA *= zA;
                        vA *= zA;
                        uB *= zB;
                        float vB = vBPerZ * zB;
                        uv = (int)((vA * 256.0f)) + ((int)((uA * 256.0f)) << 16);
                        uvStep = (int)(((vB - vA) * 16.0f)) + ((int)(((uB - uA) * 16.0f)) << 16);
                    }
                    _spanBuffer[start] = remaining;
                    // Same unmasked-u, 16-bit-masked index as the paletted version, with the
                    // colour copied unchanged.
                    _imagePixels[start++] = _pixels[((uv & 65280) + (uv >> 24)) & 65535];
                    uv += uvStep;
                    remaining--;
                    untilRecalc--;
                }
            }
        }
        /// <summary>
        /// Draws an affine texture averaged half and half with a second image. The second image is
        /// addressed by env u and env v, which are interpolated the same way as u and v, each pair
        /// with its own packed per-pixel step.
        /// </summary>
        public void RenderBufferMapped(GarvoVan.apex8.Face face, ImagePixelBuffer image, ImagePixelBuffer envImage)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
                // env u and env v get edge steps just like u and v, so they follow the left edge
                // through both halves.
                _dEnvUTop = (_vd1._envU - _vd0._envU) * _invDelta;
                _dEnvVTop = (_vd1._envV - _vd0._envV) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
                _dEnvULong = (_vd2._envU - _vd0._envU) * _invDelta;
                _dEnvVLong = (_vd2._envV - _vd0._envV) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
                _dEnvUBottom = (_vd2._envU - _vd1._envU) * _invDelta;
                _dEnvVBottom = (_vd2._envV - _vd1._envV) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            // env u and env v at the split, for their per-pixel gradients.
            _splitEnvU = _dyTop * _dEnvULong + _vd0._envU;
            _splitEnvV = _dyTop * _dEnvVLong + _vd0._envV;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            // Per-pixel env gradients come from the same widened width as u and v.
            _spanDEnvU = (_splitEnvU - _vd1._envU) * _invDelta;
            _spanDEnvV = (_splitEnvV - _vd1._envV) * _invDelta;
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            // The env step's v part is scaled by envImage's _widthFloat; u is scaled by 256, as
            // for the first image.
            _envUvInc = ((int)((_spanDEnvU * 256.0f)) << 16) + ((int)((_spanDEnvV * envImage._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _pixels = image._pixels;
            // The second image's colours go into a static of their own, so the span can read both
            // images without parameters.
            _envPixels = envImage._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, envUStep, envVStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                envUStep = _dEnvULong;
                envVStep = _dEnvVLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                envUStep = _dEnvUTop;
                envVStep = _dEnvVTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Both start values use the same 8.8 packing, so the span can look up both
                    // images with one formula.
                    DrawBufferMappedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535), ((int)((envU * 256.0f)) << 16) + ((int)((envV * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                    envUStep = _dEnvUBottom;
                    envVStep = _dEnvVBottom;
                }
            }
        }
        /// <summary>
        /// Two affine lookups per pixel, each with the 256-per-row wrapping index, averaged per
        /// channel.
        /// </summary>
        private void DrawBufferMappedSpan(int start, int end, int uv, int envUv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    // Both coordinate pairs advance over a jump, so neither falls out of step with
                    // the pixel position.
                    envUv += _envUvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    int texel = _pixels[(uv & 65280) + ((uv >> 24) & 255)];
                    // The env index is formed exactly like the texture index, from its own packed
                    // value.
                    int envTexel = _envPixels[(envUv & 65280) + ((envUv >> 24) & 255)];
                    // Masking with 0xFEFEFE clears each channel's low bit and the top byte, so the
                    // halves add without carries and the result has a zero top byte. Example:
                    // 0xFF0000 and 0x0000FF give 0x7F007F.
                    _imagePixels[start++] = ((envTexel & 16711422) >> 1) + ((texel & 16711422) >> 1);
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Paletted counterpart of RenderBufferMapped: both images are index bytes, each read
        /// through its own palette.
        /// </summary>
        public void RenderPalettedMapped(GarvoVan.apex8.Face face, PalettedImage image, PalettedImage envImage)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
                _dEnvUTop = (_vd1._envU - _vd0._envU) * _invDelta;
                _dEnvVTop = (_vd1._envV - _vd0._envV) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
                _dEnvULong = (_vd2._envU - _vd0._envU) * _invDelta;
                _dEnvVLong = (_vd2._envV - _vd0._envV) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
                _dEnvUBottom = (_vd2._envU - _vd1._envU) * _invDelta;
                _dEnvVBottom = (_vd2._envV - _vd1._envV) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            _splitEnvU = _dyTop * _dEnvULong + _vd0._envU;
            _splitEnvV = _dyTop * _dEnvVLong + _vd0._envV;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            _spanDEnvU = (_splitEnvU - _vd1._envU) * _invDelta;
            _spanDEnvV = (_splitEnvV - _vd1._envV) * _invDelta;
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            // The env step's v part is scaled by envImage's _widthFloat, as in the direct-colour
            // version.
            _envUvInc = ((int)((_spanDEnvU * 256.0f)) << 16) + ((int)((_spanDEnvV * envImage._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = image._buffer;
            _palette = image._palette;
            // The env image's bytes and palette are stored separately from the main image's, since
            // the span reads both.
            _envTexture = envImage._buffer;
            _envPalette = envImage._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, envUStep, envVStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                envUStep = _dEnvULong;
                envVStep = _dEnvVLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                envUStep = _dEnvUTop;
                envVStep = _dEnvVTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawPalettedMappedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535), ((int)((envU * 256.0f)) << 16) + ((int)((envV * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                    envUStep = _dEnvUBottom;
                    envVStep = _dEnvVBottom;
                }
            }
        }
        /// <summary>
        /// As DrawBufferMappedSpan, but both texels are resolved through their own palettes before
        /// the average.
        /// </summary>
        private void DrawPalettedMappedSpan(int start, int end, int uv, int envUv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    envUv += _envUvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    int texel = _palette[_texture[(uv & 65280) + ((uv >> 24) & 255)] & 255];
                    // The env index is masked to a byte before it indexes the env palette, the
                    // same as for the main texture.
                    int envTexel = _envPalette[_envTexture[(envUv & 65280) + ((envUv >> 24) & 255)] & 255];
                    // The same per-channel average as DrawBufferMappedSpan, with a zero top byte.
                    _imagePixels[start++] = ((envTexel & 16711422) >> 1) + ((texel & 16711422) >> 1);
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Draws image displaced by a bump map. The bump map is read at the interpolated u and v,
        /// and its value is added to the index built from env u and env v; image is then read at
        /// that index. Nothing is averaged: each output pixel is one texel of image.
        /// </summary>
        public void RenderBufferBumped(GarvoVan.apex8.Face face, ImagePixelBuffer image, NormalMapImage bumpMap)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
                _dEnvUTop = (_vd1._envU - _vd0._envU) * _invDelta;
                _dEnvVTop = (_vd1._envV - _vd0._envV) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
                _dEnvULong = (_vd2._envU - _vd0._envU) * _invDelta;
                _dEnvVLong = (_vd2._envV - _vd0._envV) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
                _dEnvUBottom = (_vd2._envU - _vd1._envU) * _invDelta;
                _dEnvVBottom = (_vd2._envV - _vd1._envV) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            _splitEnvU = _dyTop * _dEnvULong + _vd0._envU;
            _splitEnvV = _dyTop * _dEnvVLong + _vd0._envV;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            _spanDEnvU = (_splitEnvU - _vd1._envU) * _invDelta;
            _spanDEnvV = (_splitEnvV - _vd1._envV) * _invDelta;
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            // The env step's v part takes its scale from bumpMap's _widthFloat.
            _envUvInc = ((int)((_spanDEnvU * 256.0f)) << 16) + ((int)((_spanDEnvV * bumpMap._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _pixels = image._pixels;
            // Bump values go into a static so the span can read them without parameters.
            _bumpMap = bumpMap._buffer;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, envUStep, envVStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                envUStep = _dEnvULong;
                envVStep = _dEnvVLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                envUStep = _dEnvUTop;
                envVStep = _dEnvVTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // The u and v pair addresses the bump map, and the env pair addresses image.
                    DrawBufferBumpedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535), ((int)((envU * 256.0f)) << 16) + ((int)((envV * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                    envUStep = _dEnvUBottom;
                    envVStep = _dEnvVBottom;
                }
            }
        }
        /// <summary>
        /// Reads a bump value at u and v, adds it to the env index, and copies the texel of image
        /// found there.
        /// </summary>
        private void DrawBufferBumpedSpan(int start, int end, int uv, int envUv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    envUv += _envUvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    // The bump value works as an index offset into a 256-per-row layout. A value
                    // of 1 moves the lookup one texel along; a value of 256 moves it one texel row
                    // on.
                    int bump = _bumpMap[(uv & 65280) + ((uv >> 24) & 255)];
                    // The displaced index is masked to 16 bits, so an offset pushing it past 65535
                    // or below zero wraps around within that range.
                    _imagePixels[start++] = _pixels[((envUv & 65280) + ((envUv >> 24) & 255) + bump) & 65535];
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Paletted counterpart of RenderBufferBumped: the displaced index picks a byte of the
        /// image, which is then looked up in its palette.
        /// </summary>
        public void RenderPalettedBumped(GarvoVan.apex8.Face face, PalettedImage image, NormalMapImage bumpMap)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
                _dEnvUTop = (_vd1._envU - _vd0._envU) * _invDelta;
                _dEnvVTop = (_vd1._envV - _vd0._envV) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
                _dEnvULong = (_vd2._envU - _vd0._envU) * _invDelta;
                _dEnvVLong = (_vd2._envV - _vd0._envV) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
                _dEnvUBottom = (_vd2._envU - _vd1._envU) * _invDelta;
                _dEnvVBottom = (_vd2._envV - _vd1._envV) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            _splitEnvU = _dyTop * _dEnvULong + _vd0._envU;
            _splitEnvV = _dyTop * _dEnvVLong + _vd0._envV;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            _spanDEnvU = (_splitEnvU - _vd1._envU) * _invDelta;
            _spanDEnvV = (_splitEnvV - _vd1._envV) * _invDelta;
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            _envUvInc = ((int)((_spanDEnvU * 256.0f)) << 16) + ((int)((_spanDEnvV * bumpMap._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = image._buffer;
            _palette = image._palette;
            // Bump values are stored the same way as in the direct-colour version.
            _bumpMap = bumpMap._buffer;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, envUStep, envVStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                envUStep = _dEnvULong;
                envVStep = _dEnvVLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                envUStep = _dEnvUTop;
                envVStep = _dEnvVTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawPalettedBumpedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535), ((int)((envU * 256.0f)) << 16) + ((int)((envV * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                    envUStep = _dEnvUBottom;
                    envVStep = _dEnvVBottom;
                }
            }
        }
        /// <summary>
        /// Skips, marks and advances both coordinate pairs the same way as DrawBufferBumpedSpan.
        /// </summary>
        private void DrawPalettedBumpedSpan(int start, int end, int uv, int envUv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    envUv += _envUvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    int bump = _bumpMap[(uv & 65280) + ((uv >> 24) & 255)];
                    // As in DrawBufferBumpedSpan, but the displaced index selects a palette entry.
                    _imagePixels[start++] = _palette[_texture[((envUv & 65280) + ((envUv >> 24) & 255) + bump) & 65535] & 255];
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Averages two things half and half: the texel of image at u and v, and envImage read at
        /// env u and env v displaced by the bump value. So the bump map perturbs only the env
        /// image, not the base texture.
        /// </summary>
        public void RenderBufferBumpedBlended(GarvoVan.apex8.Face face, ImagePixelBuffer image, ImagePixelBuffer envImage, NormalMapImage bumpMap)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
                _dEnvUTop = (_vd1._envU - _vd0._envU) * _invDelta;
                _dEnvVTop = (_vd1._envV - _vd0._envV) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
                _dEnvULong = (_vd2._envU - _vd0._envU) * _invDelta;
                _dEnvVLong = (_vd2._envV - _vd0._envV) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
                _dEnvUBottom = (_vd2._envU - _vd1._envU) * _invDelta;
                _dEnvVBottom = (_vd2._envV - _vd1._envV) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            _splitEnvU = _dyTop * _dEnvULong + _vd0._envU;
            _splitEnvV = _dyTop * _dEnvVLong + _vd0._envV;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            _spanDEnvU = (_splitEnvU - _vd1._envU) * _invDelta;
            _spanDEnvV = (_splitEnvV - _vd1._envV) * _invDelta;
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            // As in the other bump paths, the env step's v part takes its scale from bumpMap's
            // _widthFloat.
            _envUvInc = ((int)((_spanDEnvU * 256.0f)) << 16) + ((int)((_spanDEnvV * bumpMap._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _pixels = image._pixels;
            _envPixels = envImage._pixels;
            // All three arrays are set, since the span reads the bump map, the base image and the
            // env image.
            _bumpMap = bumpMap._buffer;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, envUStep, envVStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                envUStep = _dEnvULong;
                envVStep = _dEnvVLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                envUStep = _dEnvUTop;
                envVStep = _dEnvVTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawBufferBumpedBlendedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535), ((int)((envU * 256.0f)) << 16) + ((int)((envV * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                    envUStep = _dEnvUBottom;
                    envVStep = _dEnvVBottom;
                }
            }
        }
        /// <summary>
        /// Three lookups per written pixel: bump value, displaced env texel and base texel. The two
        /// texels are then averaged per channel.
        /// </summary>
        private void DrawBufferBumpedBlendedSpan(int start, int end, int uv, int envUv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    envUv += _envUvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    // The same packed uv addresses both the bump map and the base image, so bumps
                    // line up with the base texture.
                    int bump = _bumpMap[(uv & 65280) + ((uv >> 24) & 255)];
                    // The env index plus the bump value is masked to 16 bits before the read.
                    int envTexel = _envPixels[((envUv & 65280) + ((envUv >> 24) & 255) + bump) & 65535];
                    int texel = _pixels[(uv & 65280) + ((uv >> 24) & 255)];
                    // The same zero-top-byte per-channel average as in the Mapped spans.
                    _imagePixels[start++] = ((envTexel & 16711422) >> 1) + ((texel & 16711422) >> 1);
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Paletted counterpart of RenderBufferBumpedBlended: the base and env images each go
        /// through their own palettes.
        /// </summary>
        public void RenderPalettedBumpedBlended(GarvoVan.apex8.Face face, PalettedImage image, PalettedImage envImage, NormalMapImage bumpMap)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
                _dEnvUTop = (_vd1._envU - _vd0._envU) * _invDelta;
                _dEnvVTop = (_vd1._envV - _vd0._envV) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
                _dEnvULong = (_vd2._envU - _vd0._envU) * _invDelta;
                _dEnvVLong = (_vd2._envV - _vd0._envV) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
                _dEnvUBottom = (_vd2._envU - _vd1._envU) * _invDelta;
                _dEnvVBottom = (_vd2._envV - _vd1._envV) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            _splitEnvU = _dyTop * _dEnvULong + _vd0._envU;
            _splitEnvV = _dyTop * _dEnvVLong + _vd0._envV;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            _spanDEnvU = (_splitEnvU - _vd1._envU) * _invDelta;
            _spanDEnvV = (_splitEnvV - _vd1._envV) * _invDelta;
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            _envUvInc = ((int)((_spanDEnvU * 256.0f)) << 16) + ((int)((_spanDEnvV * bumpMap._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = image._buffer;
            _palette = image._palette;
            _envTexture = envImage._buffer;
            _envPalette = envImage._palette;
            // Five array references are set here, and the span reads every one of them.
            _bumpMap = bumpMap._buffer;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, envUStep, envVStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                envUStep = _dEnvULong;
                envVStep = _dEnvVLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                envUStep = _dEnvUTop;
                envVStep = _dEnvVTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawPalettedBumpedBlendedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535), ((int)((envU * 256.0f)) << 16) + ((int)((envV * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                    envUStep = _dEnvUBottom;
                    envVStep = _dEnvVBottom;
                }
            }
        }
        /// <summary>
        /// Reads the bump value, then the displaced env byte and the base byte, each through its
        /// palette, and averages the two colours.
        /// </summary>
        private void DrawPalettedBumpedBlendedSpan(int start, int end, int uv, int envUv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    envUv += _envUvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    int bump = _bumpMap[(uv & 65280) + ((uv >> 24) & 255)];
                    // The displaced env index is masked to 16 bits before the env byte is read,
                    // and that byte is masked again before it indexes the palette.
                    int envTexel = _envPalette[_envTexture[((envUv & 65280) + ((envUv >> 24) & 255) + bump) & 65535] & 255];
                    int texel = _palette[_texture[(uv & 65280) + ((uv >> 24) & 255)] & 255];
                    _imagePixels[start++] = ((envTexel & 16711422) >> 1) + ((texel & 16711422) >> 1);
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Draws an untextured face with smooth shading. Light colour is interpolated along the
        /// left edge and added to the per-pixel table across each row; no u, v or depth is tracked.
        /// </summary>
        public void RenderSolidFaceBlended(GarvoVan.apex8.Face face)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _drTop = (_vd1._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgTop = (_vd1._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbTop = (_vd1._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _drLong = (_vd2._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgLong = (_vd2._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbLong = (_vd2._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _drBottom = (_vd2._lightColor._x - _vd1._lightColor._x) * _invDelta;
                _dgBottom = (_vd2._lightColor._y - _vd1._lightColor._y) * _invDelta;
                _dbBottom = (_vd2._lightColor._z - _vd1._lightColor._z) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitR = _dyTop * _drLong + _vd0._lightColor._x;
            _splitG = _dyTop * _dgLong + _vd0._lightColor._y;
            _splitB = _dyTop * _dbLong + _vd0._lightColor._z;
            // A zero width means _v1 is on the long edge, and the face is skipped before the table
            // is built.
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            float green;
            float blue = 0.0f;
            green = 0.0f;
            float red = 0.0f;
            // The table is built from the widest row as in RenderBufferBlended; it holds colour
            // changes only.
            _invDelta = 255.0f / _spanWidth;
            float redStep = (_splitR - _vd1._lightColor._x) * _invDelta;
            float greenStep = (_splitG - _vd1._lightColor._y) * _invDelta;
            float blueStep = (_splitB - _vd1._lightColor._z) * _invDelta;
            int count = (int)(_spanWidth);
            if (count < 0)
            {
                count = -count;
            }
            for (int index = 0; index < count; index++)
            {
                _spanLight[index] = ((int)red << 16) + ((int)green << 8) + (int)blue;
                red += redStep;
                green += greenStep;
                blue += blueStep;
            }
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float edgeR = _vd0._lightColor._x;
            float edgeG = _vd0._lightColor._y;
            float edgeB = _vd0._lightColor._z;
            float leftXStep, rStep, gStep, bStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                rStep = _drLong;
                gStep = _dgLong;
                bStep = _dbLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                rStep = _drTop;
                gStep = _dgTop;
                bStep = _dbTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Each row passes its left-edge colour, packed to bytes by scaling each 0..1
                    // component by 255.
                    DrawSolidBlendedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((edgeR * 255.0f)) << 16) + ((int)((edgeG * 255.0f)) << 8) + (int)((edgeB * 255.0f)));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    edgeR += rStep;
                    edgeG += gStep;
                    edgeB += bStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    edgeR = _vd1._lightColor._x;
                    edgeG = _vd1._lightColor._y;
                    edgeB = _vd1._lightColor._z;
                    leftXStep = _dxBottom;
                    rStep = _drBottom;
                    gStep = _dgBottom;
                    bStep = _dbBottom;
                }
            }
        }
        /// <summary>
        /// Writes left-edge colour plus the table entry for the pixel's offset, with no averaging.
        /// The packed sum is stored as the final colour.
        /// </summary>
        private void DrawSolidBlendedSpan(int start, int end, int color)
        {
            int remaining = end - start;
            int length = remaining;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    // Jumps need no coordinate update: the table offset is derived from remaining,
                    // which the jump already lowers.
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    // The table offset and the row colour are added channel by channel in one int
                    // add.
                    _imagePixels[start++] = _spanLight[length - remaining] + color;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Draws a perspective-correct palette texture averaged half and half with light colour
        /// that is linear in screen space. It combines RenderPalettedPerspective's depth handling
        /// with the shade table of RenderBufferBlended.
        /// </summary>
        public void RenderPalettedLit(GarvoVan.apex8.Face face, PalettedImage image)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            float uz0 = _vd0._u * _v0._reciprocalZ;
            float vz0 = _vd0._v * _v0._reciprocalZ;
            float uz1 = _vd1._u * _v1._reciprocalZ;
            float vz1 = _vd1._v * _v1._reciprocalZ;
            float uz2 = _vd2._u * _v2._reciprocalZ;
            float vz2 = _vd2._v * _v2._reciprocalZ;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (uz1 - uz0) * _invDelta;
                _dvTop = (vz1 - vz0) * _invDelta;
                _dzTop = (_v1._reciprocalZ - _v0._reciprocalZ) * _invDelta;
                _drTop = (_vd1._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgTop = (_vd1._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbTop = (_vd1._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (uz2 - uz0) * _invDelta;
                _dvLong = (vz2 - vz0) * _invDelta;
                _dzLong = (_v2._reciprocalZ - _v0._reciprocalZ) * _invDelta;
                _drLong = (_vd2._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgLong = (_vd2._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbLong = (_vd2._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (uz2 - uz1) * _invDelta;
                _dvBottom = (vz2 - vz1) * _invDelta;
                _dzBottom = (_v2._reciprocalZ - _v1._reciprocalZ) * _invDelta;
                _drBottom = (_vd2._lightColor._x - _vd1._lightColor._x) * _invDelta;
                _dgBottom = (_vd2._lightColor._y - _vd1._lightColor._y) * _invDelta;
                _dbBottom = (_vd2._lightColor._z - _vd1._lightColor._z) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + uz0;
            _splitV = _dyTop * _dvLong + vz0;
            _splitZ = _dyTop * _dzLong + _v0._reciprocalZ;
            _splitR = _dyTop * _drLong + _vd0._lightColor._x;
            _splitG = _dyTop * _dgLong + _vd0._lightColor._y;
            _splitB = _dyTop * _dbLong + _vd0._lightColor._z;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - uz1) * _invDelta;
            _spanDv = (_splitV - vz1) * _invDelta;
            _spanDz = (_splitZ - _v1._reciprocalZ) * _invDelta;
            _spanDu16 = _spanDu * 16.0f;
            _spanDv16 = _spanDv * 16.0f;
            _spanDz16 = _spanDz * 16.0f;
            float green;
            float blue = 0.0f;
            green = 0.0f;
            float red = 0.0f;
            // The colour table uses the same widened width as the texture gradients, scaled to
            // 0..255 per channel.
            _invDelta = 255.0f / _spanWidth;
            float redStep = (_splitR - _vd1._lightColor._x) * _invDelta;
            float greenStep = (_splitG - _vd1._lightColor._y) * _invDelta;
            float blueStep = (_splitB - _vd1._lightColor._z) * _invDelta;
            int count = (int)(_spanWidth);
            if (count < 0)
            {
                count = -count;
            }
            for (int index = 0; index < count; index++)
            {
                _spanLight[index] = ((int)red << 16) + ((int)green << 8) + (int)blue;
                red += redStep;
                green += greenStep;
                blue += blueStep;
            }
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = image._buffer;
            _palette = image._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float uz = uz0;
            float vz = vz0;
            float rz = _v0._reciprocalZ;
            float edgeR = _vd0._lightColor._x;
            float edgeG = _vd0._lightColor._y;
            float edgeB = _vd0._lightColor._z;
            float leftXStep, uzStep, vzStep, rzStep, rStep, gStep, bStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uzStep = _duLong;
                vzStep = _dvLong;
                rzStep = _dzLong;
                rStep = _drLong;
                gStep = _dgLong;
                bStep = _dbLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uzStep = _duTop;
                vzStep = _dvTop;
                rzStep = _dzTop;
                rStep = _drTop;
                gStep = _dgTop;
                bStep = _dbTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Each row passes the three float interpolants for the texture and one packed
                    // left-edge colour for the shade.
                    DrawPalettedLitSpan(row + (int)(leftX), row + (int)(rightX), uz, vz, rz, ((int)((edgeR * 255.0f)) << 16) + ((int)((edgeG * 255.0f)) << 8) + (int)((edgeB * 255.0f)));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    uz += uzStep;
                    vz += vzStep;
                    rz += rzStep;
                    edgeR += rStep;
                    edgeG += gStep;
                    edgeB += bStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    uz = uz1;
                    vz = vz1;
                    rz = _v1._reciprocalZ;
                    leftXStep = _dxBottom;
                    uzStep = _duBottom;
                    vzStep = _dvBottom;
                    rzStep = _dzBottom;
                    // When the left edge switches at _v1, colour restarts there together with the
                    // texture interpolants.
                    edgeR = _vd1._lightColor._x;
                    edgeG = _vd1._lightColor._y;
                    edgeB = _vd1._lightColor._z;
                    rStep = _drBottom;
                    gStep = _dgBottom;
                    bStep = _dbBottom;
                }
            }
        }
        /// <summary>
        /// Combines DrawPalettedPerspectiveSpan's 16-pixel correction with a shade read from the
        /// table. Both use the pixel's offset from the span's left end, so they stay aligned across
        /// jumps.
        /// </summary>
        private void DrawPalettedLitSpan(int start, int end, float uzStart, float vzStart, float rzStart, int color)
        {
            int remaining = end - start;
            int length = remaining;
            int untilRecalc = -1;
            int uv = 0;
            int uvStep = 0;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    // A jump moves uv, the countdown and, through remaining, the shade offset by
                    // the same count.
                    uv += uvStep * skip;
                    remaining -= skip;
                    start += skip;
                    untilRecalc -= skip;
                }
                else
                {
                    int shade, texel;
                    if (untilRecalc < 0)
                    {
                        float zA = rzStart + (length - remaining) * _spanDz;
                        float zB = zA + _spanDz16;
                        zA = 1.0f / zA;
                        zB = 1.0f / zB;
                        untilRecalc = 16;
                        float uA = uzStart + (length - remaining) * _spanDu;
                        float vA = vzStart + (length - remaining) * _spanDv;
                        float uB = uA + _spanDu16;
                        float vBPerZ = vA + _spanDv16;
                        uA *= zA;
                        vA *= zA;
                        uB *= zB;
                        float vB = vBPerZ * zB;
                        uv = (int)((vA * 256.0f)) + ((int)((uA * 256.0f)) << 16);
                        uvStep = (int)(((vB - vA) * 16.0f)) + ((int)(((uB - uA) * 16.0f)) << 16);
                    }
                    _spanBuffer[start] = remaining;
                    // The shade for this pixel is the row colour plus its table entry, as in the
                    // affine blended spans.
                    shade = _spanLight[length - remaining] + color;
                    texel = _palette[_texture[((uv & 65280) + (uv >> 24)) & 65535] & 255];
                    // Unlike the affine blended spans, the int mask 0xFEFEFE also clears the top
                    // byte, so the result has a zero top byte.
                    _imagePixels[start++] = ((texel & 16711422) >> 1) + ((shade & 16711422) >> 1);
                    uv += uvStep;
                    remaining--;
                    untilRecalc--;
                }
            }
        }
        /// <summary>
        /// Direct-colour counterpart of RenderPalettedLit.
        /// </summary>
        public void RenderBufferLit(GarvoVan.apex8.Face face, ImagePixelBuffer image)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            float uz0 = _vd0._u * _v0._reciprocalZ;
            float vz0 = _vd0._v * _v0._reciprocalZ;
            float uz1 = _vd1._u * _v1._reciprocalZ;
            float vz1 = _vd1._v * _v1._reciprocalZ;
            float uz2 = _vd2._u * _v2._reciprocalZ;
            float vz2 = _vd2._v * _v2._reciprocalZ;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (uz1 - uz0) * _invDelta;
                _dvTop = (vz1 - vz0) * _invDelta;
                _dzTop = (_v1._reciprocalZ - _v0._reciprocalZ) * _invDelta;
                _drTop = (_vd1._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgTop = (_vd1._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbTop = (_vd1._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (uz2 - uz0) * _invDelta;
                _dvLong = (vz2 - vz0) * _invDelta;
                _dzLong = (_v2._reciprocalZ - _v0._reciprocalZ) * _invDelta;
                _drLong = (_vd2._lightColor._x - _vd0._lightColor._x) * _invDelta;
                _dgLong = (_vd2._lightColor._y - _vd0._lightColor._y) * _invDelta;
                _dbLong = (_vd2._lightColor._z - _vd0._lightColor._z) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (uz2 - uz1) * _invDelta;
                _dvBottom = (vz2 - vz1) * _invDelta;
                _dzBottom = (_v2._reciprocalZ - _v1._reciprocalZ) * _invDelta;
                _drBottom = (_vd2._lightColor._x - _vd1._lightColor._x) * _invDelta;
                _dgBottom = (_vd2._lightColor._y - _vd1._lightColor._y) * _invDelta;
                _dbBottom = (_vd2._lightColor._z - _vd1._lightColor._z) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + uz0;
            _splitV = _dyTop * _dvLong + vz0;
            _splitZ = _dyTop * _dzLong + _v0._reciprocalZ;
            _splitR = _dyTop * _drLong + _vd0._lightColor._x;
            _splitG = _dyTop * _dgLong + _vd0._lightColor._y;
            _splitB = _dyTop * _dbLong + _vd0._lightColor._z;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - uz1) * _invDelta;
            _spanDv = (_splitV - vz1) * _invDelta;
            _spanDz = (_splitZ - _v1._reciprocalZ) * _invDelta;
            _spanDu16 = _spanDu * 16.0f;
            _spanDv16 = _spanDv * 16.0f;
            _spanDz16 = _spanDz * 16.0f;
            float green;
            float blue = 0.0f;
            green = 0.0f;
            float red = 0.0f;
            _invDelta = 255.0f / _spanWidth;
            float redStep = (_splitR - _vd1._lightColor._x) * _invDelta;
            float greenStep = (_splitG - _vd1._lightColor._y) * _invDelta;
            float blueStep = (_splitB - _vd1._lightColor._z) * _invDelta;
            int count = (int)(_spanWidth);
            if (count < 0)
            {
                count = -count;
            }
            for (int index = 0; index < count; index++)
            {
                _spanLight[index] = ((int)red << 16) + ((int)green << 8) + (int)blue;
                red += redStep;
                green += greenStep;
                blue += blueStep;
            }
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Only _pixels is set; DrawBufferLitSpan reads colours without a palette.
            _pixels = image._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float uz = uz0;
            float vz = vz0;
            float rz = _v0._reciprocalZ;
            float edgeR = _vd0._lightColor._x;
            float edgeG = _vd0._lightColor._y;
            float edgeB = _vd0._lightColor._z;
            float leftXStep, uzStep, vzStep, rzStep, rStep, gStep, bStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uzStep = _duLong;
                vzStep = _dvLong;
                rzStep = _dzLong;
                rStep = _drLong;
                gStep = _dgLong;
                bStep = _dbLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uzStep = _duTop;
                vzStep = _dvTop;
                rzStep = _dzTop;
                rStep = _drTop;
                gStep = _dgTop;
                bStep = _dbTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawBufferLitSpan(row + (int)(leftX), row + (int)(rightX), uz, vz, rz, ((int)((edgeR * 255.0f)) << 16) + ((int)((edgeG * 255.0f)) << 8) + (int)((edgeB * 255.0f)));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    uz += uzStep;
                    vz += vzStep;
                    rz += rzStep;
                    edgeR += rStep;
                    edgeG += gStep;
                    edgeB += bStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    uz = uz1;
                    vz = vz1;
                    rz = _v1._reciprocalZ;
                    leftXStep = _dxBottom;
                    uzStep = _duBottom;
                    vzStep = _dvBottom;
                    rzStep = _dzBottom;
                    edgeR = _vd1._lightColor._x;
                    edgeG = _vd1._lightColor._y;
                    edgeB = _vd1._lightColor._z;
                    rStep = _drBottom;
                    gStep = _dgBottom;
                    bStep = _dbBottom;
                }
            }
        }
        /// <summary>
        /// Direct-colour counterpart of DrawPalettedLitSpan.
        /// </summary>
        private void DrawBufferLitSpan(int start, int end, float uzStart, float vzStart, float rzStart, int color)
        {
            int remaining = end - start;
            int length = remaining;
            int untilRecalc = -1;
            int uv = 0;
            int uvStep = 0;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += uvStep * skip;
                    remaining -= skip;
                    start += skip;
                    untilRecalc -= skip;
                }
                else
                {
                    int shade, texel;
                    if (untilRecalc < 0)
                    {
                        float zA = rzStart + (length - remaining) * _spanDz;
                        float zB = zA + _spanDz16;
                        zA = 1.0f / zA;
                        zB = 1.0f / zB;
                        untilRecalc = 16;
                        float uA = uzStart + (length - remaining) * _spanDu;
                        float vA = vzStart + (length - remaining) * _spanDv;
                        float uB = uA + _spanDu16;
                        float vBPerZ = vA + _spanDv16;
                        uA *= zA;
                        vA *= zA;
                        uB *= zB;
                        float vB = vBPerZ * zB;
                        uv = (int)((vA * 256.0f)) + ((int)((uA * 256.0f)) << 16);
                        uvStep = (int)(((vB - vA) * 16.0f)) + ((int)(((uB - uA) * 16.0f)) << 16);
                    }
                    _spanBuffer[start] = remaining;
                    // The shade offset comes from remaining, so it matches the pixel even after a
                    // jump.
                    shade = _spanLight[length - remaining] + color;
                    texel = _pixels[((uv & 65280) + (uv >> 24)) & 65535];
                    // Same 24-bit average as DrawPalettedLitSpan. The colour comes from the shade
                    // table, which is linear in screen space, while the texture is
                    // perspective-corrected.
                    _imagePixels[start++] = ((texel & 16711422) >> 1) + ((shade & 16711422) >> 1);
                    uv += uvStep;
                    remaining--;
                    untilRecalc--;
                }
            }
        }
        /// <summary>
        /// Fills a face with one colour, taken from the light colour of _v0 after sorting and
        /// scaled to bytes. Only x is interpolated.
        /// </summary>
        public void RenderSolidFace(GarvoVan.apex8.Face face)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                // Divides directly: with no other attributes, a reciprocal would not be reused.
                _dxTop = (_v1._projectedX - _v0._projectedX) / _dyTop;
            }
            if (_dyLong != 0.0f)
            {
                _dxLong = (_v2._projectedX - _v0._projectedX) / _dyLong;
            }
            if (_dyBottom != 0.0f)
            {
                _dxBottom = (_v2._projectedX - _v1._projectedX) / _dyBottom;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _spanWidth = _splitX - _v1._projectedX;
            // Only the zero test is needed. The width is not widened because no gradient is
            // divided by it.
            if (_spanWidth == 0.0f)
            {
                return;
            }
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Uses the colour of the top vertex only; the other vertices' light colours are not
            // read. Example: light (1, 0.5, 0) packs to 0xFF7F00.
            int color = ((int)((_vd0._lightColor._x * 255.0f)) << 16) + ((int)((_vd0._lightColor._y * 255.0f)) << 8) + (int)((_vd0._lightColor._z * 255.0f));
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float leftXStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawSolidSpan(row + (int)(leftX), row + (int)(rightX), color);
                    leftX += leftXStep;
                    rightX += rightXStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                // Same edge switch as the textured paths, with only x to reset.
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    leftXStep = _dxBottom;
                }
            }
        }
        /// <summary>
        /// Writes the same colour over every uncovered pixel of the row and marks each one.
        /// </summary>
        private void DrawSolidSpan(int start, int end, int color)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    _spanBuffer[start] = remaining;
                    _imagePixels[start++] = color;
                    remaining--;
                }
            }
        }
        /// <summary>
        /// Writes one pixel at x, y with no coverage test and without marking the span buffer. x
        /// and y must lie inside the buffer.
        /// </summary>
        public void SetPixel(int x, int y, int color)
        {
            _imagePixels[y * _bufferWidth + x] = color;
        }
        /// <summary>
        /// Adds color to the pixel per channel, with each channel saturating at 255.
        /// </summary>
        public void AddPixel(int x, int y, int color)
        {
            int index = y * _bufferWidth + x;
            // Masking clears bit 0 of every byte. A channel's carry then lands in the next byte's
            // bit 0 instead of changing that channel's value.
            int sum = (_imagePixels[index] & 16711422) + (color & 16711422);
            // Keeps only the carry bits: 0x01010100 picks bits 8, 16 and 24, one for each channel
            // that overflowed.
            color = sum & 16843008;
            // A carry bit minus itself shifted down by 8 gives 0xFF in the channel that
            // overflowed, and OR-ing that into the sum saturates it. The subtraction happens
            // before the OR. Example: blue 200 plus 100 sums to 300, carries into bit 8, and the
            // OR sets blue to 255.
            _imagePixels[index] = color - (color >> 8) | sum;
        }
        /// <summary>
        /// Replaces the pixel with the per-channel average of itself and color, using the same
        /// low-bit mask as the span averages.
        /// </summary>
        public void AveragePixel(int x, int y, int color)
        {
            int index = y * _bufferWidth + x;
            _imagePixels[index] = ((_imagePixels[index] & 16711422) >> 1) + ((color & 16711422) >> 1);
        }
        /// <summary>
        /// Writes only where no span has filled the pixel, so it draws behind faces already
        /// rendered. It leaves the coverage entry at zero, so later spans may still overwrite the
        /// pixel.
        /// </summary>
        public void SetPixelIfUnfilled(int x, int y, int color)
        {
            int index = y * _bufferWidth + x;
            if (_spanBuffer[index] == 0)
            {
                _imagePixels[y * _bufferWidth + x] = color;
            }
        }
        /// <summary>
        /// The same saturating add as AddPixel, applied only where coverage is still zero.
        /// </summary>
        public void AddPixelIfUnfilled(int x, int y, int color)
        {
            int index = y * _bufferWidth + x;
            if (_spanBuffer[index] == 0)
            {
                int sum = (_imagePixels[index] & 16711422) + (color & 16711422);
                color = sum & 16843008;
                _imagePixels[index] = color - (color >> 8) | sum;
            }
        }
        /// <summary>
        /// The same average as AveragePixel, applied only where coverage is still zero.
        /// </summary>
        public void AveragePixelIfUnfilled(int x, int y, int color)
        {
            int index = y * _bufferWidth + x;
            if (_spanBuffer[index] == 0)
            {
                _imagePixels[index] = ((_imagePixels[index] & 16711422) >> 1) + ((color & 16711422) >> 1);
            }
        }
        /// <summary>
        /// Queues the face with the Additive mode; the pixels are combined later, when the blender
        /// gets the back buffer.
        /// </summary>
        public void RenderBufferAlpha(GarvoVan.apex8.Face face, ImagePixelBuffer image)
        {
            RenderBlendedBufferFace(face, image, BlendableImage.RenderMode.Additive);
        }
        /// <summary>
        /// Same as RenderBufferAlpha but with the Mix mode.
        /// </summary>
        public void RenderBufferGlow(GarvoVan.apex8.Face face, ImagePixelBuffer image)
        {
            RenderBlendedBufferFace(face, image, BlendableImage.RenderMode.Mix);
        }
        /// <summary>
        /// Sets up an affine face as RenderBufferFlat does. Row by row, it hands uncovered runs to
        /// the blender instead of writing pixels. Coverage is only read here, never written, so
        /// translucent faces leave later faces free to draw over the same pixels.
        /// </summary>
        public void RenderBlendedBufferFace(GarvoVan.apex8.Face face, ImagePixelBuffer image, BlendableImage.RenderMode renderMode)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            // The packed step is computed as in the opaque path and passed along with every queued
            // run.
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // The image is stored for QueueBlendedSpan, which passes it with each run.
            _blendImage = image;
            // Stored in statics for QueueBlendedSpan, which runs once per row.
            _renderMode = renderMode;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float leftXStep, uStep, vStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // The packed start uv goes to the blender together with _uvInc. The image is
                    // not sampled here.
                    QueueBlendedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    row += _bufferWidth;
                }
                // Unlike the opaque renderers, the second half stops before _v2's row rather than
                // after it.
                rowEnd = lastRow;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                }
            }
        }
        /// <summary>
        /// Splits one row into runs of uncovered pixels and queues each run with its start index,
        /// length, starting uv and per-pixel step. Covered pixels are jumped over as in the draw
        /// spans.
        /// </summary>
        private void QueueBlendedSpan(int start, int end, int uv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    // Counts uncovered pixels from start until a covered one or the end of the
                    // span. The start++ also runs on the test that stops the loop, so start ends
                    // one past the stopping pixel; the index arithmetic below undoes that.
                    // Example: with 5 pixels left and the fourth covered, remaining drops to 2,
                    // run becomes 3 and start - run - 1 is the run's first pixel.
                    int run = remaining;
                    while (_spanBuffer[start++] == 0 && remaining > 0)
                    {
                        remaining--;
                    }
                    run -= remaining;
                    _imageBlender.AddImage(_blendImage, start - run - 1, run, uv, _uvInc, _renderMode);
                    // Moves uv to the pixel after the run. The loop above has already taken the run
                    // from remaining; start steps back onto the pixel that ended it, so a covered
                    // pixel's jump is read next.
                    uv += run * _uvInc;
                    start--;
                }
            }
        }
        public void RenderPalettedAlpha(GarvoVan.apex8.Face face, PalettedImage image)
        {
            RenderBlendedPalettedFace(face, image, BlendableImage.RenderMode.Additive);
        }
        public void RenderPalettedGlow(GarvoVan.apex8.Face face, PalettedImage image)
        {
            RenderBlendedPalettedFace(face, image, BlendableImage.RenderMode.Mix);
        }
        /// <summary>
        /// Paletted counterpart of RenderBlendedBufferFace.
        /// </summary>
        public void RenderBlendedPalettedFace(GarvoVan.apex8.Face face, PalettedImage image, BlendableImage.RenderMode renderMode)
        {
            SortVertices(face);
            _dyTop = _v1._projectedY - _v0._projectedY;
            _dyLong = _v2._projectedY - _v0._projectedY;
            _dyBottom = _v2._projectedY - _v1._projectedY;
            if (_dyTop != 0.0f)
            {
                _invDelta = 1.0f / _dyTop;
                _dxTop = (_v1._projectedX - _v0._projectedX) * _invDelta;
                _duTop = (_vd1._u - _vd0._u) * _invDelta;
                _dvTop = (_vd1._v - _vd0._v) * _invDelta;
            }
            if (_dyLong != 0.0f)
            {
                _invDelta = 1.0f / _dyLong;
                _dxLong = (_v2._projectedX - _v0._projectedX) * _invDelta;
                _duLong = (_vd2._u - _vd0._u) * _invDelta;
                _dvLong = (_vd2._v - _vd0._v) * _invDelta;
            }
            if (_dyBottom != 0.0f)
            {
                _invDelta = 1.0f / _dyBottom;
                _dxBottom = (_v2._projectedX - _v1._projectedX) * _invDelta;
                _duBottom = (_vd2._u - _vd1._u) * _invDelta;
                _dvBottom = (_vd2._v - _vd1._v) * _invDelta;
            }
            _splitX = _dyTop * _dxLong + _v0._projectedX;
            _splitU = _dyTop * _duLong + _vd0._u;
            _splitV = _dyTop * _dvLong + _vd0._v;
            _spanWidth = _splitX - _v1._projectedX;
            if (_spanWidth == 0.0f)
            {
                return;
            }
            else if (_spanWidth < 0.0f)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _invDelta = 1.0f / _spanWidth;
            _spanDu = (_splitU - _vd1._u) * _invDelta;
            _spanDv = (_splitV - _vd1._v) * _invDelta;
            _uvInc = ((int)((_spanDu * 256.0f)) << 16) + ((int)((_spanDv * image._widthFloat)) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // The paletted image is stored for QueueBlendedPalettedSpan.
            _blendPalettedImage = image;
            _renderMode = renderMode;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float leftXStep, uStep, vStep, rightXStep;
            if (_splitX < _v1._projectedX)
            {
                leftXStep = _dxLong;
                uStep = _duLong;
                vStep = _dvLong;
                rightXStep = _dxTop;
            }
            else
            {
                leftXStep = _dxTop;
                uStep = _duTop;
                vStep = _dvTop;
                rightXStep = _dxLong;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // As in RenderBlendedBufferFace, rows queue runs rather than drawing.
                    QueueBlendedPalettedSpan(row + (int)(leftX), row + (int)(rightX), ((int)((u * 256.0f)) << 16) + ((int)((v * 256.0f)) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    row += _bufferWidth;
                }
                // The second half stops before _v2's row here too.
                rowEnd = lastRow;
                if (_splitX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxBottom;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    leftXStep = _dxBottom;
                    uStep = _duBottom;
                    vStep = _dvBottom;
                }
            }
        }
        /// <summary>
        /// Splits a row into uncovered runs and queues each one with the paletted image.
        /// </summary>
        private void QueueBlendedPalettedSpan(int start, int end, int uv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    uv += _uvInc * skip;
                    remaining -= skip;
                    start += skip;
                }
                else
                {
                    int run = remaining;
                    while (_spanBuffer[start++] == 0 && remaining > 0)
                    {
                        remaining--;
                    }
                    run -= remaining;
                    // Same run hand-off as QueueBlendedSpan, using the paletted image.
                    _imageBlender.AddPalettedImage(_blendPalettedImage, start - run - 1, run, uv, _uvInc, _renderMode);
                    uv += run * _uvInc;
                    start--;
                }
            }
        }
    }
}
