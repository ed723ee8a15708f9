/*
 * Draws screen-space triangles into the back buffer's int pixel array one row at a time, with
 * flat, Gouraud-lit, perspective, environment-mapped, bump-mapped and blended variants. Each
 * public Render method sorts the face's vertices by Y, works out per-row edge slopes and per-pixel
 * gradients from the row through the middle vertex, then walks the triangle in two halves and
 * hands each row to a matching private span drawer. The vertices, gradients, texture arrays and
 * light table are static fields, so each call overwrites the state the previous call left. Many
 * span drawers read and write a coverage array in which a pixel claimed by an earlier face blocks
 * later ones.
 */
using GarvoVan.apex8;

namespace GarvoVan.apex10
{
    /// <summary>
    /// Implements IRenderer over one RenderBackBuffer, whose width, pixel array and coverage array
    /// it takes at construction. No method here clips, so every projected vertex and every span end
    /// must fall inside that buffer.
    /// </summary>
    public class RegularRenderer : IRenderer
    {
        private RenderBackBuffer _renderTarget;

        /// <summary>
        /// Pixels per buffer row. Multiplying a projected Y by it gives the flat index of that
        /// row's first pixel; for example, width 320 and row 5 give 1600.
        /// </summary>
        private int _bufferWidth;

        /// <summary>
        /// The back buffer's colour array. The drawers write colours packed as 0xRRGGBB, one int
        /// per pixel, by flat index.
        /// </summary>
        private int[] _imagePixels;

        /// <summary>
        /// Coverage array shared with the back buffer, one int per pixel. Zero marks a pixel no
        /// face has claimed. A drawer that claims a pixel stores how many pixels its span still had
        /// from there, so a later span can jump the whole claimed run in one step.
        /// </summary>
        private int[] _spanBuffer;
        /// <summary>
        /// Per-pixel light offsets along one row, rebuilt by each Gouraud render call and indexed
        /// by distance from the row's left end. It has one entry per buffer column, so the widest
        /// row of a face must fit in the buffer.
        /// </summary>
        private int[] _spanLight;

        /// <summary>
        /// Receives the runs found by the Queue span drawers, which pass them here instead of
        /// writing pixels.
        /// </summary>
        protected ImageBlender _imageBlender;

        /// <summary>
        /// The face's three vertices after SortVertices, top row first. _tmpV is only swap space.
        /// </summary>
        private static Vertex _v0, _v1, _v2, _tmpV;

        /// <summary>
        /// Per-vertex attributes (texture and environment coordinates, light colour) kept in the
        /// same order as the vertices above, so index n always pairs with vertex n.
        /// </summary>
        private static VertexData _vd0, _vd1, _vd2, _tmpVD;

        /// <summary>
        /// Row counts between sorted vertices: 01 is the top short edge, 02 the long edge, 12 the
        /// bottom short edge. When one is zero, that edge's slopes are not recomputed and keep the
        /// previous call's values.
        /// </summary>
        private static float _dy01, _dy02, _dy12;
        /// <summary>
        /// Per-row slopes named d&lt;quantity&gt;dy&lt;edge&gt;; for example, _dudy02 is how much U
        /// changes per row down the 0-to-2 edge. _reciprocal holds 1 over the current divisor, so
        /// each edge divides once and then multiplies.
        /// </summary>
        private static float _reciprocal, _dxdy01, _dudy01, _dvdy01, _drdy01;
        private static float _dgdy01, _dbdy01, _dzdy01, _deudy01, _devdy01;
        private static float _dxdy02, _dudy02, _dvdy02, _drdy02, _dgdy02;
        private static float _dbdy02, _dzdy02, _deudy02, _devdy02;
        private static float _dxdy12, _dudy12, _dvdy12, _drdy12, _dgdy12;
        private static float _dbdy12, _dzdy12, _deudy12;
        /// <summary>
        /// The _mid values are each quantity on the long edge at the middle vertex's row. Paired
        /// with the middle vertex's own values, they give the across-row gradients, which are the
        /// same on every row of the triangle.
        /// </summary>
        private static float _devdy12, _midX, _midU, _midV;
        private static float _spanWidth, _midR, _midG, _midB, _midZ;
        private static float _midEnvU, _midEnvV, _dudx, _dvdx;
        /// <summary>
        /// _dudx and _dvdx packed into one int in the same layout as a row's start UV, so one
        /// integer add per pixel moves both coordinates.
        /// </summary>
        private static int _uvInc;
        public static int DefaultSpanCount = 2;
        public static int DefaultStepCount = 1;
        /// <summary>
        /// Perspective gradients over 16 pixels, the length of one perspective block in the span
        /// drawers.
        /// </summary>
        private static float _dudx16, _dvdx16, _deudx, _devdx;
        /// <summary>
        /// Packed per-pixel step for environment or bump-displaced coordinates, built like _uvInc.
        /// </summary>
        private static int _envUvInc;
        /// <summary>
        /// Per-pixel change of 1/Z across a row, and the same over a 16-pixel block.
        /// </summary>
        private static float _dzdx, _dzdx16;
        /// <summary>
        /// Sources for the current call, copied from the image arguments so the span drawers can
        /// read them without parameters. Paletted textures hold byte indices into an int palette;
        /// buffer images hold ints already in pixel layout.
        /// </summary>
        private static byte[] _texture;
        private static int[] _palette;
        private static int[] _texturePixels;
        private static int[] _envPixels;
        private static byte[] _envTexture;
        private static int[] _envPalette;
        /// <summary>
        /// Set by the blended-face methods and read by the Queue drawers together with _renderMode.
        /// </summary>
        private static ImagePixelBuffer _blendImage;
        private static PalettedImage _blendPalettedImage;
        /// <summary>
        /// Int buffer of a NormalMapImage, read as index offsets by the bumped drawers.
        /// </summary>
        private static int[] _bumpMap;
        private static BlendableImage.RenderMode _renderMode;
        private static int _auxIndex;
        private static float _auxFactor;

        /// <summary>
        /// Takes the back buffer's width, pixel array and coverage array and keeps the references,
        /// so the drawers index them directly. If the back buffer later replaces one of those
        /// arrays, this renderer keeps writing the array it took here. The blender is built from
        /// the given base count and expansion size.
        /// </summary>
        public RegularRenderer(RenderBackBuffer backbuffer, int baseCount, int expansionSize)
        {
            _renderTarget = backbuffer;
            _bufferWidth = backbuffer._imagePixelBuffer._width;
            _imagePixels = backbuffer._imageBuffer;
            _spanBuffer = backbuffer._spanBuffer;
            // Sized to one buffer row, the widest row a face can have inside the buffer.
            _spanLight = new int[_bufferWidth];
            if (_imageBlender == null)
            {
                _imageBlender = new ImageBlender(baseCount, expansionSize);
            }
        }

        public bool IsReady()
        {
            return false;
        }

        public void ClearImageBlender()
        {

        }

        public void ClearSpanBuffer()
        {

        }

        public void RenderImageBlenderToBuffer()
        {

        }

        /// <summary>
        /// Sorts the face's three vertices and their data by projected Y, ascending, so _v0 is the
        /// top row and _v2 the bottom. A tie in Y is broken by X, smaller first. Three
        /// compare-and-swap steps (0-1, 0-2, 1-2) sort any three items. Example: rows 8, 3, 5
        /// become 3, 8, 5 after the first step, stay that way after the second and become 3, 5, 8
        /// after the third.
        /// </summary>
        private void SortVertices(Face face)
        {
            _v0 = face._vertices[0];
            _v1 = face._vertices[1];
            _v2 = face._vertices[2];
            _vd0 = face._vertexData[0];
            _vd1 = face._vertexData[1];
            _vd2 = face._vertexData[2];
            // The outer test lets equal rows through. The inner test then swaps only on a strictly
            // higher row or, on the same row, a smaller X, so two identical points are left as
            // they are.
            if (_v1._projectedY <= _v0._projectedY)
            {
                if (_v1._projectedY < _v0._projectedY || _v1._projectedX < _v0._projectedX)
                {
                    // The vertex and its data are swapped together so the attributes stay with
                    // their position.
                    _tmpV = _v0;
                    _v0 = _v1;
                    _v1 = _tmpV;
                    _tmpVD = _vd0;
                    _vd0 = _vd1;
                    _vd1 = _tmpVD;
                }
            }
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
        /// Draws an affine-textured triangle from a paletted texture with no light and no coverage
        /// test, so every pixel between the edges is overwritten. U and V are interpolated linearly
        /// in screen space. Rows run from the top vertex's row through the bottom vertex's row
        /// inclusive.
        /// </summary>
        public void RenderPalettedFlat(Face face, PalettedImage texture)
        {
            SortVertices(face);
            // Projected Y is an integer row, so these are whole row counts, held as float for the
            // divisions below.
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            // An edge with no rows is skipped, since dividing would give infinity. Its old slopes
            // may still be assigned as steps below, but they are never applied to a drawn row
            // because that edge's half of the loop has no rows.
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
            }
            // Point on the long edge at the middle vertex's row. Example: v0 (10,0), v1 (0,10) and
            // v2 (20,20) give a long-edge slope of 0.5, so _midX = 10 * 0.5 + 10 = 15.
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            // Signed width of the widest row, from the middle vertex to the long edge: 15 - 0 = 15
            // in the example. Zero means the middle vertex lies on the long edge, the triangle has
            // no area and nothing is drawn.
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            // Moves the divisor one pixel further from zero, so 15 becomes 16 in the example and
            // the gradient is spread over the pixel count with both ends included. Keeping the
            // sign makes the gradient a change per pixel to the right on whichever side the long
            // edge lies.
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            // Per-pixel U and V gradients across a row. They are the same on every row of the
            // triangle, so one pair serves the whole face.
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            // Packs both gradients into one int: U in the upper 16 bits as 8.8 fixed point, V in
            // the lower 16 scaled by the texture's _widthFloat. Example: _dudx 0.5 gives 128 <<
            // 16, and _dvdx 0.25 with _widthFloat 256 gives 64, so _uvInc is 0x00800040.
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * texture._widthFloat) & 65535);
            // Flat indices of the first pixel of the top, middle and bottom rows.
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Taken into statics so DrawPalettedSpan can read them without extra parameters.
            _texture = texture._buffer;
            _palette = texture._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float leftXStep, uStep, vStep, rightXStep;
            // If the long edge lies left of the middle vertex, the left side follows it for the
            // whole triangle and carries U and V, while the right side follows 0 to 1 and then 1
            // to 2. Otherwise the left side walks the two short edges and the right side the long
            // one. Only the left side carries texture values because each row is sampled from its
            // left end.
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                rightXStep = _dxdy02;
            }
            // Two passes: the top half from the top vertex's row down to the middle vertex's row,
            // then the bottom half through the bottom vertex's row.
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // The row covers pixels from the truncated left X up to, but not including,
                    // the truncated right X. Its start UV is packed in the same layout as _uvInc,
                    // with V scaled by 256.
                    DrawPalettedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    row += _bufferWidth;
                }
                // The second half ends after the bottom vertex's row, so that row is drawn too.
                // row already stands at the middle vertex's row when the first pass ends.
                rowEnd = lastRow + _bufferWidth;
                // Only the side that walks the short edges changes. On the right it restarts at
                // the middle vertex's X. On the left it also reloads U and V from the middle
                // vertex, while the long edge's accumulated values carry on.
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                }
            }
        }

        /// <summary>
        /// Writes end - start pixels from flat index start, each a palette colour looked up through
        /// the texel at the packed UV. The top byte of uv is the column and bits 8 to 15 are the
        /// row, so the texture is read 256 texels per row and both coordinates wrap at 256.
        /// Example: uv 0x05000300 (U 5.0, V 3.0) reads texel 3 * 256 + 5 = 773. A zero or negative
        /// width draws nothing.
        /// </summary>
        private void DrawPalettedSpan(int start, int end, int uv)
        {
            for (int remaining = end - start; remaining > 0; remaining--)
            {
                _imagePixels[start++] = _palette[_texture[(uv & 65280) + ((uv >> 24) & 255)] & 255];
                uv += _uvInc;
            }
        }

        /// <summary>
        /// Same setup and edge walk as RenderPalettedFlat, but it reads an int pixel image instead
        /// of a paletted one. The V part of _uvInc uses this image's _widthFloat.
        /// </summary>
        public void RenderBufferFlat(Face face, ImagePixelBuffer image)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * image._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Only the pixel array is needed; DrawBufferSpan reads it through this static.
            _texturePixels = image._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float leftXStep, uStep, vStep, rightXStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawBufferSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                }
            }
        }

        /// <summary>
        /// Same walk and UV lookup as DrawPalettedSpan, but texels are already colours, so there is
        /// no palette step and no coverage test.
        /// </summary>
        private void DrawBufferSpan(int start, int end, int uv)
        {
            for (int remaining = end - start; remaining > 0; remaining--)
            {
                _imagePixels[start++] = _texturePixels[(uv & 65280) + ((uv >> 24) & 255)];
                uv += _uvInc;
            }
        }

        /// <summary>
        /// Averages an affine texture with Gouraud-interpolated light, overwriting every pixel
        /// between the edges without a coverage test. Light has two parts: the left edge's colour,
        /// stepped once per row, and a per-pixel offset table built once for the face, which works
        /// because the light gradient across rows is the same for the whole triangle.
        /// </summary>
        public void RenderBufferBlended(Face face, ImagePixelBuffer image)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
                // _lightColor holds the per-vertex light as x=red, y=green, z=blue, interpolated like
                // U and V.
                _drdy01 = (_vd1._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy01 = (_vd1._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy01 = (_vd1._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
                _drdy02 = (_vd2._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy02 = (_vd2._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy02 = (_vd2._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
                _drdy12 = (_vd2._lightColor._x - _vd1._lightColor._x) * _reciprocal;
                _dgdy12 = (_vd2._lightColor._y - _vd1._lightColor._y) * _reciprocal;
                _dbdy12 = (_vd2._lightColor._z - _vd1._lightColor._z) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            // Light on the long edge at the middle row, which with the middle vertex's light gives
            // the across-row light gradient.
            _midR = _dy01 * _drdy02 + _vd0._lightColor._x;
            _midG = _dy01 * _dgdy02 + _vd0._lightColor._y;
            _midB = _dy01 * _dbdy02 + _vd0._lightColor._z;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            // The table starts at zero because the row's own left-end light is added separately in
            // the span drawer.
            float spanRed = 0f;
            float spanGreen = 0f;
            float spanBlue = 0f;
            // Scaled by 255 so table entries are already in channel units, matching the row light,
            // which is multiplied by 255 when packed. Example: red going from 0 to 1 over a
            // widened width of 16 steps 255 / 16, about 15.9, per pixel.
            _reciprocal = 255 / _spanWidth;
            float spanRedStep = (_midR - _vd1._lightColor._x) * _reciprocal;
            float spanGreenStep = (_midG - _vd1._lightColor._y) * _reciprocal;
            float spanBlueStep = (_midB - _vd1._lightColor._z) * _reciprocal;
            // The table covers the pixel count of the widest row, with the sign dropped.
            int length = (int)_spanWidth;
            if (length < 0)
            {
                length = -length;
            }
            for (int i = 0; i < length; i++)
            {
                // Each entry packs red, green and blue offsets as 0xRRGGBB. Entry i is the light
                // change i pixels to the right of a row's left end.
                _spanLight[i] = ((int)spanRed << 16) + ((int)spanGreen << 8) + (int)spanBlue;
                spanRed += spanRedStep;
                spanGreen += spanGreenStep;
                spanBlue += spanBlueStep;
            }
            // In this method both the packed U step and the row start U below are scaled by 255,
            // so the two agree with each other.
            _uvInc = ((int)(_dudx * 255) << 16) + ((int)(_dvdx * image._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texturePixels = image._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            // Row light starts at the top vertex and, like U and V, is carried only by the left
            // side.
            float red = _vd0._lightColor._x;
            float green = _vd0._lightColor._y;
            float blue = _vd0._lightColor._z;
            float leftXStep, uStep, vStep, redStep, greenStep, blueStep, rightXStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                redStep = _drdy02;
                greenStep = _dgdy02;
                blueStep = _dbdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                redStep = _drdy01;
                greenStep = _dgdy01;
                blueStep = _dbdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Row light is packed 0xRRGGBB from components scaled by 255; a component of
                    // 0.5 becomes 127.
                    DrawBufferBlendedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 255) << 16) + ((int)(v * 255) & 65535), ((int)(red * 255) << 16) + ((int)(green * 255) << 8) + (int)(blue * 255));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    red += redStep;
                    green += greenStep;
                    blue += blueStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    // When the left side restarts at the middle vertex, it reloads light and light
                    // steps as well as U and V.
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    red = _vd1._lightColor._x;
                    green = _vd1._lightColor._y;
                    blue = _vd1._lightColor._z;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    redStep = _drdy12;
                    greenStep = _dgdy12;
                    blueStep = _dbdy12;
                }
            }
        }

        /// <summary>
        /// For each pixel, adds the row's left-end light to the table entry for that offset, reads
        /// the texel at the packed UV and stores the channel mean of the two. The table index
        /// starts at 0 for each row.
        /// </summary>
        private void DrawBufferBlendedSpan(int start, int end, int uv, int light)
        {
            for (int count = end - start, i = 0; i < count; i++)
            {
                int lit = _spanLight[i] + light;
                int texel = _texturePixels[(uv & 65280) + ((uv >> 24) & 255)];
                // Clearing each byte's low bit with 0xFEFEFEFE before halving stops that bit
                // falling into the byte below, so the two halves add without carries. Example:
                // texel 0xFF0000 and light 0x000080 give 0x7F0000 + 0x000040 = 0x7F0040. The mask
                // is a long because 0xFEFEFEFE is out of int range, and the sum is cast back.
                _imagePixels[start++] = (int)(((texel & 4278124286L) >> 1) + ((lit & 4278124286L) >> 1));
                uv += _uvInc;
            }
        }

        /// <summary>
        /// Paletted counterpart of RenderBufferBlended, with the same edge, light and table setup
        /// and no coverage test. Texels come through the texture's palette before the average.
        /// </summary>
        public void RenderPalettedBlended(Face face, PalettedImage texture)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
                _drdy01 = (_vd1._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy01 = (_vd1._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy01 = (_vd1._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
                _drdy02 = (_vd2._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy02 = (_vd2._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy02 = (_vd2._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
                _drdy12 = (_vd2._lightColor._x - _vd1._lightColor._x) * _reciprocal;
                _dgdy12 = (_vd2._lightColor._y - _vd1._lightColor._y) * _reciprocal;
                _dbdy12 = (_vd2._lightColor._z - _vd1._lightColor._z) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _midR = _dy01 * _drdy02 + _vd0._lightColor._x;
            _midG = _dy01 * _dgdy02 + _vd0._lightColor._y;
            _midB = _dy01 * _dbdy02 + _vd0._lightColor._z;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            float spanRed = 0f;
            float spanGreen = 0f;
            float spanBlue = 0f;
            // Same 255-scaled light gradient as RenderBufferBlended, spread over the widened
            // width.
            _reciprocal = 255 / _spanWidth;
            float spanRedStep = (_midR - _vd1._lightColor._x) * _reciprocal;
            float spanGreenStep = (_midG - _vd1._lightColor._y) * _reciprocal;
            float spanBlueStep = (_midB - _vd1._lightColor._z) * _reciprocal;
            int length = (int)_spanWidth;
            if (length < 0)
            {
                length = -length;
            }
            // The table is overwritten by every Gouraud render call, so it holds this face's
            // offsets only until the next one starts.
            for (int i = 0; i < length; i++)
            {
                _spanLight[i] = ((int)spanRed << 16) + ((int)spanGreen << 8) + (int)spanBlue;
                spanRed += spanRedStep;
                spanGreen += spanGreenStep;
                spanBlue += spanBlueStep;
            }
            // As in RenderBufferBlended, the U step here is scaled by 255 to match the 255-scaled
            // row start.
            _uvInc = ((int)(_dudx * 255) << 16) + ((int)(_dvdx * texture._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = texture._buffer;
            _palette = texture._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float red = _vd0._lightColor._x;
            float green = _vd0._lightColor._y;
            float blue = _vd0._lightColor._z;
            float leftXStep, uStep, vStep, redStep, greenStep, blueStep, rightXStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                redStep = _drdy02;
                greenStep = _dgdy02;
                blueStep = _dbdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                redStep = _drdy01;
                greenStep = _dgdy01;
                blueStep = _dbdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Passes the left end's packed UV and packed light, both recomputed from the
                    // float accumulators on every row.
                    DrawPalettedBlendedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 255) << 16) + ((int)(v * 255) & 65535), ((int)(red * 255) << 16) + ((int)(green * 255) << 8) + (int)(blue * 255));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    red += redStep;
                    green += greenStep;
                    blue += blueStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    red = _vd1._lightColor._x;
                    green = _vd1._lightColor._y;
                    blue = _vd1._lightColor._z;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    redStep = _drdy12;
                    greenStep = _dgdy12;
                    blueStep = _dbdy12;
                }
            }
        }

        /// <summary>
        /// Palette lookup followed by the same masked average with the light as
        /// DrawBufferBlendedSpan. The light table is indexed from 0 at the row's left end.
        /// </summary>
        private void DrawPalettedBlendedSpan(int start, int end, int uv, int light)
        {
            for (int count = end - start, i = 0; i < count; i++)
            {
                int lit = _spanLight[i] + light;
                int texel = _palette[_texture[(uv & 65280) + ((uv >> 24) & 255)] & 255];
                _imagePixels[start++] = (int)(((texel & 4278124286L) >> 1) + ((lit & 4278124286L) >> 1));
                uv += _uvInc;
            }
        }

        /// <summary>
        /// Perspective-correct paletted fill with no light and no coverage test. U/Z, V/Z and 1/Z
        /// change linearly across the screen, so these values are interpolated along the edges and
        /// rows, and the span drawer divides them back into true U and V.
        /// </summary>
        public void RenderPalettedPerspective(Face face, PalettedImage texture)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            // Texture coordinates multiplied by each vertex's _reciprocalZ. These products, not U
            // and V, are what the edge slopes and row gradients below track.
            float uz0 = _vd0._u * _v0._reciprocalZ;
            float vz0 = _vd0._v * _v0._reciprocalZ;
            float uz1 = _vd1._u * _v1._reciprocalZ;
            float vz1 = _vd1._v * _v1._reciprocalZ;
            float uz2 = _vd2._u * _v2._reciprocalZ;
            float vz2 = _vd2._v * _v2._reciprocalZ;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (uz1 - uz0) * _reciprocal;
                _dvdy01 = (vz1 - vz0) * _reciprocal;
                // Slope of 1/Z per row down the top edge, walked beside U/Z and V/Z.
                _dzdy01 = (_v1._reciprocalZ - _v0._reciprocalZ) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (uz2 - uz0) * _reciprocal;
                _dvdy02 = (vz2 - vz0) * _reciprocal;
                _dzdy02 = (_v2._reciprocalZ - _v0._reciprocalZ) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (uz2 - uz1) * _reciprocal;
                _dvdy12 = (vz2 - vz1) * _reciprocal;
                _dzdy12 = (_v2._reciprocalZ - _v1._reciprocalZ) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + uz0;
            _midV = _dy01 * _dvdy02 + vz0;
            // 1/Z on the long edge at the middle row, for the across-row 1/Z gradient.
            _midZ = _dy01 * _dzdy02 + _v0._reciprocalZ;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - uz1) * _reciprocal;
            _dvdx = (_midV - vz1) * _reciprocal;
            _dzdx = (_midZ - _v1._reciprocalZ) * _reciprocal;
            // Gradients over 16 pixels, the distance between the two exact divisions made at each
            // block start in the span drawer.
            _dudx16 = _dudx * 16;
            _dvdx16 = _dvdx * 16;
            _dzdx16 = _dzdx * 16;
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = texture._buffer;
            _palette = texture._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = uz0;
            float v = vz0;
            // The left side carries 1/Z along with U/Z and V/Z, and restarts all three at the
            // middle vertex if it switches edges.
            float z = _v0._reciprocalZ;
            float leftXStep;
            float uStep;
            float vStep;
            float rightXStep;
            float zStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                zStep = _dzdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                zStep = _dzdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Passes the left end's U/Z, V/Z and 1/Z unpacked; the drawer packs UV itself
                    // at each block start.
                    DrawPalettedPerspectiveSpan(row + (int)leftX, row + (int)rightX, u, v, z);
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    z += zStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = uz1;
                    v = vz1;
                    z = _v1._reciprocalZ;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    zStep = _dzdy12;
                }
            }
        }

        /// <summary>
        /// Divides out perspective only at block starts, not at every pixel. At each block start it
        /// takes U/Z, V/Z and 1/Z at the current pixel and 16 pixels further on, turns both ends
        /// into true U and V, and steps linearly between them, so the error stays within a block.
        /// </summary>
        private void DrawPalettedPerspectiveSpan(int start, int end, float u, float v, float z)
        {
            int count = end - start;
            // -1 makes the first pixel start a block.
            int blockLeft = -1;
            int uv = 0;
            int uvStep = 0;
            for (int remaining = count; remaining > 0; remaining--)
            {
                if (blockLeft < 0)
                {
                    // count - remaining is the number of pixels already drawn in this row, so this
                    // is 1/Z at the current pixel.
                    float startZ = z + (count - remaining) * _dzdx;
                    float endZ = startZ + _dzdx16;
                    // The reciprocal of 1/Z is Z, which turns U/Z and V/Z back into U and V at
                    // both ends of the block.
                    startZ = 1 / startZ;
                    endZ = 1 / endZ;
                    blockLeft = 16;
                    float startU = u + (count - remaining) * _dudx;
                    float startV = v + (count - remaining) * _dvdx;
                    float endU = startU + _dudx16;
                    float endV = startV + _dvdx16;
                    startU *= startZ;
                    startV *= startZ;
                    endU *= endZ;
                    endV *= endZ;
                    // Packs V into the low 16 bits and U into the upper 16, both 8.8 fixed point,
                    // as the flat drawers do.
                    uv = (int)(startV * 256) + ((int)(startU * 256) << 16);
                    // Per-pixel step across the block: the 16-pixel difference times 256 for fixed
                    // point, divided by 16 pixels, is the difference times 16. Example: U rising
                    // from 2.0 to 3.0 across the block steps 16 per pixel and reaches one whole
                    // texel after 16 pixels.
                    uvStep = (int)((endV - startV) * 16) + ((int)((endU - startU) * 16) << 16);
                }
                // The + binds before &, so row and column are summed first and the sum is masked
                // to 16 bits, keeping the index within 65536 texels.
                _imagePixels[start++] = _palette[_texture[(uv & 65280) + (uv >> 24) & 65535] & 255];
                uv += uvStep;
                blockLeft--;
            }
        }

        /// <summary>
        /// Perspective-correct fill from a direct-colour image. It applies no light and has no
        /// coverage test.
        /// </summary>
        public void RenderBufferPerspective(Face face, ImagePixelBuffer image)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            // Same U/Z and V/Z products as RenderPalettedPerspective; the two methods differ only
            // in the texture array and the span drawer.
            float uz0 = _vd0._u * _v0._reciprocalZ;
            float vz0 = _vd0._v * _v0._reciprocalZ;
            float uz1 = _vd1._u * _v1._reciprocalZ;
            float vz1 = _vd1._v * _v1._reciprocalZ;
            float uz2 = _vd2._u * _v2._reciprocalZ;
            float vz2 = _vd2._v * _v2._reciprocalZ;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (uz1 - uz0) * _reciprocal;
                _dvdy01 = (vz1 - vz0) * _reciprocal;
                _dzdy01 = (_v1._reciprocalZ - _v0._reciprocalZ) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (uz2 - uz0) * _reciprocal;
                _dvdy02 = (vz2 - vz0) * _reciprocal;
                _dzdy02 = (_v2._reciprocalZ - _v0._reciprocalZ) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (uz2 - uz1) * _reciprocal;
                _dvdy12 = (vz2 - vz1) * _reciprocal;
                _dzdy12 = (_v2._reciprocalZ - _v1._reciprocalZ) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + uz0;
            _midV = _dy01 * _dvdy02 + vz0;
            _midZ = _dy01 * _dzdy02 + _v0._reciprocalZ;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - uz1) * _reciprocal;
            _dvdx = (_midV - vz1) * _reciprocal;
            _dzdx = (_midZ - _v1._reciprocalZ) * _reciprocal;
            // These feed DrawBufferPerspectiveSpan's block ends; no _uvInc is built because the
            // drawer makes its own step for each block.
            _dudx16 = _dudx * 16;
            _dvdx16 = _dvdx * 16;
            _dzdx16 = _dzdx * 16;
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Int image read directly by the perspective span drawer.
            _texturePixels = image._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = uz0;
            float v = vz0;
            float z = _v0._reciprocalZ;
            float leftXStep;
            float uStep;
            float vStep;
            float rightXStep;
            float zStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                zStep = _dzdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                zStep = _dzdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawBufferPerspectiveSpan(row + (int)leftX, row + (int)rightX, u, v, z);
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    z += zStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = uz1;
                    v = vz1;
                    z = _v1._reciprocalZ;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    zStep = _dzdy12;
                }
            }
        }

        /// <summary>
        /// Same 16-pixel perspective blocks as DrawPalettedPerspectiveSpan, reading int texels with
        /// no palette and no coverage test.
        /// </summary>
        private void DrawBufferPerspectiveSpan(int start, int end, float u, float v, float z)
        {
            int count = end - start;
            int blockLeft = -1;
            int uv = 0;
            int uvStep = 0;
            for (int remaining = count; remaining > 0; remaining--)
            {
                if (blockLeft < 0)
                {
                    float startZ = z + (count - remaining) * _dzdx;
                    float endZ = startZ + _dzdx16;
                    startZ = 1 / startZ;
                    endZ = 1 / endZ;
                    blockLeft = 16;
                    float startU = u + (count - remaining) * _dudx;
                    float startV = v + (count - remaining) * _dvdx;
                    float endU = startU + _dudx16;
                    float endV = startV + _dvdx16;
                    startU *= startZ;
                    startV *= startZ;
                    endU *= endZ;
                    endV *= endZ;
                    uv = (int)(startV * 256) + ((int)(startU * 256) << 16);
                    uvStep = (int)((endV - startV) * 16) + ((int)((endU - startU) * 16) << 16);
                }
                // Same precedence as in the paletted drawer: row plus column, then masked to 16
                // bits.
                _imagePixels[start++] = _texturePixels[(uv & 65280) + (uv >> 24) & 65535];
                uv += uvStep;
                blockLeft--;
            }
        }

        /// <summary>
        /// Averages an affine texture with an environment image whose coordinates come from each
        /// vertex's _envU and _envV, drawing only into unclaimed pixels. The environment
        /// coordinates get their own edge slopes, long-edge values, row gradients and packed step,
        /// and are walked beside U and V.
        /// </summary>
        public void RenderBufferMapped(Face face, ImagePixelBuffer image, ImagePixelBuffer envImage)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
                // Environment coordinate slopes per row along the top edge, walked beside the
                // texture slopes.
                _deudy01 = (_vd1._envU - _vd0._envU) * _reciprocal;
                _devdy01 = (_vd1._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
                _deudy02 = (_vd2._envU - _vd0._envU) * _reciprocal;
                _devdy02 = (_vd2._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
                _deudy12 = (_vd2._envU - _vd1._envU) * _reciprocal;
                _devdy12 = (_vd2._envV - _vd1._envV) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            // Environment coordinates on the long edge at the middle row.
            _midEnvU = _dy01 * _deudy02 + _vd0._envU;
            _midEnvV = _dy01 * _devdy02 + _vd0._envV;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            // Across-row environment gradients, from the same widened width as U and V.
            _deudx = (_midEnvU - _vd1._envU) * _reciprocal;
            _devdx = (_midEnvV - _vd1._envV) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * image._widthFloat) & 65535);
            // Packed like _uvInc, with the V part scaled by the environment image's _widthFloat.
            _envUvInc = ((int)(_deudx * 256) << 16) + ((int)(_devdx * envImage._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texturePixels = image._pixels;
            _envPixels = envImage._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, rightXStep, envUStep, envVStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                envUStep = _deudy02;
                envVStep = _devdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                envUStep = _deudy01;
                envVStep = _devdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Both start positions are packed the same way and stepped together in the
                    // drawer.
                    DrawBufferMappedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535), ((int)(envU * 256) << 16) + ((int)(envV * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    // When the left side switches edges, the environment coordinates restart at
                    // the middle vertex as well.
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    envUStep = _deudy12;
                    envVStep = _devdy12;
                }
            }
        }

        /// <summary>
        /// Draws only unclaimed pixels and claims each one it draws. At a claimed pixel, the stored
        /// count tells how many pixels the earlier span still had, so the walk jumps all of them at
        /// once and advances both UVs by that many steps to stay aligned with the screen.
        /// </summary>
        private void DrawBufferMappedSpan(int start, int end, int uv, int envUv)
        {
            int remaining = end - start;
            while (remaining > 0)
            {
                // Example: an earlier span of 5 pixels from index 100 stored 5, 4, 3, 2, 1. A span
                // arriving at 102 reads 3 and jumps to 105, the first pixel past it.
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
                    // Stores this span's own remaining count, so later faces can jump from here to
                    // the end of this span.
                    _spanBuffer[start] = remaining;
                    int texel = _texturePixels[(uv & 65280) + ((uv >> 24) & 255)];
                    int envTexel = _envPixels[(envUv & 65280) + ((envUv >> 24) & 255)];
                    // Channel mean of the two colours over 24 bits; 0xFEFEFE drops each channel's
                    // low bit before the shift.
                    _imagePixels[start++] = ((envTexel & 16711422) >> 1) + ((texel & 16711422) >> 1);
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }

        /// <summary>
        /// Paletted counterpart of RenderBufferMapped. The texture and the environment map are both
        /// byte images with their own palettes.
        /// </summary>
        public void RenderPalettedMapped(Face face, PalettedImage texture, PalettedImage envTexture)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
                _deudy01 = (_vd1._envU - _vd0._envU) * _reciprocal;
                _devdy01 = (_vd1._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
                _deudy02 = (_vd2._envU - _vd0._envU) * _reciprocal;
                _devdy02 = (_vd2._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
                _deudy12 = (_vd2._envU - _vd1._envU) * _reciprocal;
                _devdy12 = (_vd2._envV - _vd1._envV) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _midEnvU = _dy01 * _deudy02 + _vd0._envU;
            _midEnvV = _dy01 * _devdy02 + _vd0._envV;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            _deudx = (_midEnvU - _vd1._envU) * _reciprocal;
            _devdx = (_midEnvV - _vd1._envV) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * texture._widthFloat) & 65535);
            // Uses the environment texture's _widthFloat for its V step, independently of the main
            // texture.
            _envUvInc = ((int)(_deudx * 256) << 16) + ((int)(_devdx * envTexture._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = texture._buffer;
            _palette = texture._palette;
            // The environment palette is separate from the texture's, so each image keeps its own
            // colours.
            _envTexture = envTexture._buffer;
            _envPalette = envTexture._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, rightXStep, envUStep, envVStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                envUStep = _deudy02;
                envVStep = _devdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                envUStep = _deudy01;
                envVStep = _devdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawPalettedMappedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535), ((int)(envU * 256) << 16) + ((int)(envV * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    envUStep = _deudy12;
                    envVStep = _devdy12;
                }
            }
        }

        /// <summary>
        /// Claims and skips pixels as DrawBufferMappedSpan does. Both samples go through their own
        /// palettes before being averaged.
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
                    int envTexel = _envPalette[_envTexture[(envUv & 65280) + ((envUv >> 24) & 255)] & 255];
                    _imagePixels[start++] = ((envTexel & 16711422) >> 1) + ((texel & 16711422) >> 1);
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }

        /// <summary>
        /// Draws unclaimed pixels from an int image sampled at the environment coordinates, each
        /// moved by an offset read from the bump map at the texture coordinates. The setup follows
        /// RenderBufferMapped, except that the environment step is scaled by the bump map's
        /// _widthFloat.
        /// </summary>
        public void RenderBufferBumped(Face face, ImagePixelBuffer image, NormalMapImage bumpMap)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
                _deudy01 = (_vd1._envU - _vd0._envU) * _reciprocal;
                _devdy01 = (_vd1._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
                _deudy02 = (_vd2._envU - _vd0._envU) * _reciprocal;
                _devdy02 = (_vd2._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
                _deudy12 = (_vd2._envU - _vd1._envU) * _reciprocal;
                _devdy12 = (_vd2._envV - _vd1._envV) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _midEnvU = _dy01 * _deudy02 + _vd0._envU;
            _midEnvV = _dy01 * _devdy02 + _vd0._envV;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            _deudx = (_midEnvU - _vd1._envU) * _reciprocal;
            _devdx = (_midEnvV - _vd1._envV) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * image._widthFloat) & 65535);
            // The environment step uses the bump map's width factor, not the image's.
            _envUvInc = ((int)(_deudx * 256) << 16) + ((int)(_devdx * bumpMap._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texturePixels = image._pixels;
            // The bump map's int buffer; each entry is a flat index offset added to the image
            // lookup.
            _bumpMap = bumpMap._buffer;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, rightXStep, envUStep, envVStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                envUStep = _deudy02;
                envVStep = _devdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                envUStep = _deudy01;
                envVStep = _devdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawBufferBumpedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535), ((int)(envU * 256) << 16) + ((int)(envV * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    envUStep = _deudy12;
                    envVStep = _devdy12;
                }
            }
        }

        /// <summary>
        /// Coverage walk as in DrawBufferMappedSpan, with one bump read and one displaced image
        /// read per drawn pixel.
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
                    // The bump map is sampled at the texture UV, and its value shifts the flat
                    // index of the image sample.
                    int bumpOffset = _bumpMap[(uv & 65280) + ((uv >> 24) & 255)];
                    // Row times 256, plus column, plus offset, masked to 16 bits so it wraps
                    // within 65536 entries. Example: envUv at row 3, column 5 with offset 258
                    // reads 773 + 258 = 1031, which is one row down and two columns right.
                    _imagePixels[start++] = _texturePixels[(envUv & 65280) + ((envUv >> 24) & 255) + bumpOffset & 65535];
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }

        /// <summary>
        /// Paletted counterpart of RenderBufferBumped. The displaced sample comes from the paletted
        /// texture argument, and the bump map is read at U and V.
        /// </summary>
        public void RenderPalettedBumped(Face face, PalettedImage texture, NormalMapImage bumpMap)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
                _deudy01 = (_vd1._envU - _vd0._envU) * _reciprocal;
                _devdy01 = (_vd1._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
                _deudy02 = (_vd2._envU - _vd0._envU) * _reciprocal;
                _devdy02 = (_vd2._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
                _deudy12 = (_vd2._envU - _vd1._envU) * _reciprocal;
                _devdy12 = (_vd2._envV - _vd1._envV) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _midEnvU = _dy01 * _deudy02 + _vd0._envU;
            _midEnvV = _dy01 * _devdy02 + _vd0._envV;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            _deudx = (_midEnvU - _vd1._envU) * _reciprocal;
            _devdx = (_midEnvV - _vd1._envV) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * texture._widthFloat) & 65535);
            _envUvInc = ((int)(_deudx * 256) << 16) + ((int)(_devdx * bumpMap._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = texture._buffer;
            _palette = texture._palette;
            // The bump map buffer is the same int layout as in RenderBufferBumped.
            _bumpMap = bumpMap._buffer;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, rightXStep, envUStep, envVStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                envUStep = _deudy02;
                envVStep = _devdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                envUStep = _deudy01;
                envVStep = _devdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawPalettedBumpedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535), ((int)(envU * 256) << 16) + ((int)(envV * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    envUStep = _deudy12;
                    envVStep = _devdy12;
                }
            }
        }

        /// <summary>
        /// Reads the bump offset at UV, then the paletted texture at the displaced environment
        /// index through its palette. There is no averaging.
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
                    int bumpOffset = _bumpMap[(uv & 65280) + ((uv >> 24) & 255)];
                    _imagePixels[start++] = _palette[_texture[(envUv & 65280) + ((envUv >> 24) & 255) + bumpOffset & 65535] & 255];
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }

        /// <summary>
        /// Samples the environment image at bump-displaced environment coordinates and averages it
        /// with the plain texture at U and V, drawing only into unclaimed pixels. The environment
        /// step is scaled by the bump map's _widthFloat, as in RenderBufferBumped.
        /// </summary>
        public void RenderBufferBumpedBlended(Face face, ImagePixelBuffer image, ImagePixelBuffer envImage, NormalMapImage bumpMap)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
                _deudy01 = (_vd1._envU - _vd0._envU) * _reciprocal;
                _devdy01 = (_vd1._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
                _deudy02 = (_vd2._envU - _vd0._envU) * _reciprocal;
                _devdy02 = (_vd2._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
                _deudy12 = (_vd2._envU - _vd1._envU) * _reciprocal;
                _devdy12 = (_vd2._envV - _vd1._envV) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _midEnvU = _dy01 * _deudy02 + _vd0._envU;
            _midEnvV = _dy01 * _devdy02 + _vd0._envV;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            _deudx = (_midEnvU - _vd1._envU) * _reciprocal;
            _devdx = (_midEnvV - _vd1._envV) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * image._widthFloat) & 65535);
            _envUvInc = ((int)(_deudx * 256) << 16) + ((int)(_devdx * bumpMap._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texturePixels = image._pixels;
            // Three sources this time: texture, environment image and bump map.
            _envPixels = envImage._pixels;
            _bumpMap = bumpMap._buffer;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, rightXStep, envUStep, envVStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                envUStep = _deudy02;
                envVStep = _devdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                envUStep = _deudy01;
                envVStep = _devdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawBufferBumpedBlendedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535), ((int)(envU * 256) << 16) + ((int)(envV * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    envUStep = _deudy12;
                    envVStep = _devdy12;
                }
            }
        }

        /// <summary>
        /// Bump map and texture are read at the same UV, so both follow the face's texture
        /// coordinates; only the environment sample is displaced.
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
                    int bumpOffset = _bumpMap[(uv & 65280) + ((uv >> 24) & 255)];
                    int envTexel = _envPixels[(envUv & 65280) + ((envUv >> 24) & 255) + bumpOffset & 65535];
                    int texel = _texturePixels[(uv & 65280) + ((uv >> 24) & 255)];
                    // Mean of the displaced environment colour and the texture colour, with
                    // 0xFEFEFE masking before the halving.
                    _imagePixels[start++] = ((envTexel & 16711422) >> 1) + ((texel & 16711422) >> 1);
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }

        /// <summary>
        /// Paletted counterpart of RenderBufferBumpedBlended, with separate palettes for the
        /// texture and the environment image.
        /// </summary>
        public void RenderPalettedBumpedBlended(Face face, PalettedImage texture, PalettedImage envTexture, NormalMapImage bumpMap)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
                _deudy01 = (_vd1._envU - _vd0._envU) * _reciprocal;
                _devdy01 = (_vd1._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
                _deudy02 = (_vd2._envU - _vd0._envU) * _reciprocal;
                _devdy02 = (_vd2._envV - _vd0._envV) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
                _deudy12 = (_vd2._envU - _vd1._envU) * _reciprocal;
                _devdy12 = (_vd2._envV - _vd1._envV) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _midEnvU = _dy01 * _deudy02 + _vd0._envU;
            _midEnvV = _dy01 * _devdy02 + _vd0._envV;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            _deudx = (_midEnvU - _vd1._envU) * _reciprocal;
            _devdx = (_midEnvV - _vd1._envV) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * texture._widthFloat) & 65535);
            _envUvInc = ((int)(_deudx * 256) << 16) + ((int)(_devdx * bumpMap._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = texture._buffer;
            _palette = texture._palette;
            // The environment image's bytes and palette are kept apart from the texture's.
            _envTexture = envTexture._buffer;
            _envPalette = envTexture._palette;
            _bumpMap = bumpMap._buffer;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float envU = _vd0._envU;
            float envV = _vd0._envV;
            float leftXStep, uStep, vStep, rightXStep, envUStep, envVStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                envUStep = _deudy02;
                envVStep = _devdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                envUStep = _deudy01;
                envVStep = _devdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawPalettedBumpedBlendedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535), ((int)(envU * 256) << 16) + ((int)(envV * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    envU += envUStep;
                    envV += envVStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    envU = _vd1._envU;
                    envV = _vd1._envV;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    envUStep = _deudy12;
                    envVStep = _devdy12;
                }
            }
        }

        /// <summary>
        /// Same order as DrawBufferBumpedBlendedSpan: bump offset, displaced environment colour
        /// through its palette, texture colour through its palette, then the 0xFEFEFE average.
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
                    int bumpOffset = _bumpMap[(uv & 65280) + ((uv >> 24) & 255)];
                    int envTexel = _envPalette[_envTexture[(envUv & 65280) + ((envUv >> 24) & 255) + bumpOffset & 65535] & 255];
                    int texel = _palette[_texture[(uv & 65280) + ((uv >> 24) & 255)] & 255];
                    _imagePixels[start++] = ((envTexel & 16711422) >> 1) + ((texel & 16711422) >> 1);
                    uv += _uvInc;
                    envUv += _envUvInc;
                    remaining--;
                }
            }
        }

        /// <summary>
        /// Gouraud-shaded fill with no texture, drawn only into unclaimed pixels. Each pixel is the
        /// row's left-end light plus the table entry for its offset, written directly rather than
        /// averaged.
        /// </summary>
        public void RenderSolidFaceBlended(Face face)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                // Only X and light get per-row slopes, since there are no texture coordinates.
                _drdy01 = (_vd1._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy01 = (_vd1._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy01 = (_vd1._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _drdy02 = (_vd2._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy02 = (_vd2._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy02 = (_vd2._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _drdy12 = (_vd2._lightColor._x - _vd1._lightColor._x) * _reciprocal;
                _dgdy12 = (_vd2._lightColor._y - _vd1._lightColor._y) * _reciprocal;
                _dbdy12 = (_vd2._lightColor._z - _vd1._lightColor._z) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midR = _dy01 * _drdy02 + _vd0._lightColor._x;
            _midG = _dy01 * _dgdy02 + _vd0._lightColor._y;
            _midB = _dy01 * _dbdy02 + _vd0._lightColor._z;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            float spanRed = 0f;
            float spanGreen = 0f;
            float spanBlue = 0f;
            // Light gradient in channel units across the widened width, as in the textured Gouraud
            // methods.
            _reciprocal = 255 / _spanWidth;
            float spanRedStep = (_midR - _vd1._lightColor._x) * _reciprocal;
            float spanGreenStep = (_midG - _vd1._lightColor._y) * _reciprocal;
            float spanBlueStep = (_midB - _vd1._lightColor._z) * _reciprocal;
            int length = (int)_spanWidth;
            if (length < 0)
            {
                length = -length;
            }
            // Fills the offset table once; every row below reuses it.
            for (int i = 0; i < length; i++)
            {
                _spanLight[i] = ((int)spanRed << 16) + ((int)spanGreen << 8) + (int)spanBlue;
                spanRed += spanRedStep;
                spanGreen += spanGreenStep;
                spanBlue += spanBlueStep;
            }
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float red = _vd0._lightColor._x;
            float green = _vd0._lightColor._y;
            float blue = _vd0._lightColor._z;
            float leftXStep, rightXStep, redStep, greenStep, blueStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                redStep = _drdy02;
                greenStep = _dgdy02;
                blueStep = _dbdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                redStep = _drdy01;
                greenStep = _dgdy01;
                blueStep = _dbdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Left-end light packed 0xRRGGBB with components scaled by 255.
                    DrawSolidBlendedSpan(row + (int)leftX, row + (int)rightX, ((int)(red * 255) << 16) + ((int)(green * 255) << 8) + (int)(blue * 255));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    red += redStep;
                    green += greenStep;
                    blue += blueStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    red = _vd1._lightColor._x;
                    green = _vd1._lightColor._y;
                    blue = _vd1._lightColor._z;
                    leftXStep = _dxdy12;
                    redStep = _drdy12;
                    greenStep = _dgdy12;
                    blueStep = _dbdy12;
                }
            }
        }

        /// <summary>
        /// Coverage walk with a light offset per pixel. count - remaining is the offset from the
        /// row's left end. A jump lowers remaining by the same amount it moves start, so the offset
        /// stays right after covered pixels are skipped.
        /// </summary>
        private void DrawSolidBlendedSpan(int start, int end, int light)
        {
            int remaining = end - start;
            int count = remaining;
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
                    // Sum of row light and offset, stored as is; a channel carrying past 255 runs
                    // into the next byte.
                    _imagePixels[start++] = _spanLight[count - remaining] + light;
                    remaining--;
                }
            }
        }

        /// <summary>
        /// Perspective-correct paletted texture averaged with Gouraud light, drawn only into
        /// unclaimed pixels. It joins the setups of RenderPalettedPerspective and
        /// RenderPalettedBlended: U/Z, V/Z and 1/Z drive the texture, while the light is the row
        /// colour plus the per-pixel table.
        /// </summary>
        public void RenderPalettedLit(Face face, PalettedImage texture)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            // U/Z and V/Z per vertex, as in the other perspective methods; light is interpolated
            // without the 1/Z factor.
            float uz0 = _vd0._u * _v0._reciprocalZ;
            float vz0 = _vd0._v * _v0._reciprocalZ;
            float uz1 = _vd1._u * _v1._reciprocalZ;
            float vz1 = _vd1._v * _v1._reciprocalZ;
            float uz2 = _vd2._u * _v2._reciprocalZ;
            float vz2 = _vd2._v * _v2._reciprocalZ;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (uz1 - uz0) * _reciprocal;
                _dvdy01 = (vz1 - vz0) * _reciprocal;
                _dzdy01 = (_v1._reciprocalZ - _v0._reciprocalZ) * _reciprocal;
                _drdy01 = (_vd1._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy01 = (_vd1._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy01 = (_vd1._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (uz2 - uz0) * _reciprocal;
                _dvdy02 = (vz2 - vz0) * _reciprocal;
                _dzdy02 = (_v2._reciprocalZ - _v0._reciprocalZ) * _reciprocal;
                _drdy02 = (_vd2._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy02 = (_vd2._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy02 = (_vd2._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (uz2 - uz1) * _reciprocal;
                _dvdy12 = (vz2 - vz1) * _reciprocal;
                _dzdy12 = (_v2._reciprocalZ - _v1._reciprocalZ) * _reciprocal;
                _drdy12 = (_vd2._lightColor._x - _vd1._lightColor._x) * _reciprocal;
                _dgdy12 = (_vd2._lightColor._y - _vd1._lightColor._y) * _reciprocal;
                _dbdy12 = (_vd2._lightColor._z - _vd1._lightColor._z) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + uz0;
            _midV = _dy01 * _dvdy02 + vz0;
            _midZ = _dy01 * _dzdy02 + _v0._reciprocalZ;
            _midR = _dy01 * _drdy02 + _vd0._lightColor._x;
            _midG = _dy01 * _dgdy02 + _vd0._lightColor._y;
            _midB = _dy01 * _dbdy02 + _vd0._lightColor._z;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - uz1) * _reciprocal;
            _dvdx = (_midV - vz1) * _reciprocal;
            _dzdx = (_midZ - _v1._reciprocalZ) * _reciprocal;
            _dudx16 = _dudx * 16;
            _dvdx16 = _dvdx * 16;
            _dzdx16 = _dzdx * 16;
            float spanRed = 0f;
            float spanGreen = 0f;
            float spanBlue = 0f;
            // The light table uses the same widened width as the texture gradients.
            _reciprocal = 255 / _spanWidth;
            float spanRedStep = (_midR - _vd1._lightColor._x) * _reciprocal;
            float spanGreenStep = (_midG - _vd1._lightColor._y) * _reciprocal;
            float spanBlueStep = (_midB - _vd1._lightColor._z) * _reciprocal;
            int length = (int)_spanWidth;
            if (length < 0)
            {
                length = -length;
            }
            for (int i = 0; i < length; i++)
            {
                _spanLight[i] = ((int)spanRed << 16) + ((int)spanGreen << 8) + (int)spanBlue;
                spanRed += spanRedStep;
                spanGreen += spanGreenStep;
                spanBlue += spanBlueStep;
            }
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            _texture = texture._buffer;
            _palette = texture._palette;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = uz0;
            float v = vz0;
            float z = _v0._reciprocalZ;
            float red = _vd0._lightColor._x;
            float green = _vd0._lightColor._y;
            float blue = _vd0._lightColor._z;
            float leftXStep, uStep, vStep, rightXStep, zStep, redStep, greenStep, blueStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                zStep = _dzdy02;
                rightXStep = _dxdy01;
                redStep = _drdy02;
                greenStep = _dgdy02;
                blueStep = _dbdy02;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                zStep = _dzdy01;
                rightXStep = _dxdy02;
                redStep = _drdy01;
                greenStep = _dgdy01;
                blueStep = _dbdy01;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Passes the left end's U/Z, V/Z and 1/Z unpacked for the perspective blocks,
                    // and the row light already packed.
                    DrawPalettedLitSpan(row + (int)leftX, row + (int)rightX, u, v, z, ((int)(red * 255) << 16) + ((int)(green * 255) << 8) + (int)(blue * 255));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    z += zStep;
                    red += redStep;
                    green += greenStep;
                    blue += blueStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    // When the left side switches edges, texture, 1/Z and light all restart at the
                    // middle vertex with the bottom edge's steps.
                    leftX = _v1._projectedX;
                    u = uz1;
                    v = vz1;
                    z = _v1._reciprocalZ;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    zStep = _dzdy12;
                    red = _vd1._lightColor._x;
                    green = _vd1._lightColor._y;
                    blue = _vd1._lightColor._z;
                    redStep = _drdy12;
                    greenStep = _dgdy12;
                    blueStep = _dbdy12;
                }
            }
        }

        /// <summary>
        /// Combines the coverage walk with 16-pixel perspective blocks. A jump over claimed pixels
        /// moves the packed UV by that many steps and counts them off the current block, so a block
        /// that ends inside the jump is recomputed at the next drawn pixel from that pixel's true
        /// offset.
        /// </summary>
        private void DrawPalettedLitSpan(int start, int end, float u, float v, float z, int light)
        {
            int remaining = end - start;
            int count = remaining;
            int blockLeft = -1;
            int uv = 0;
            int uvStep = 0;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    // Uses uvStep, the current block's step, not _uvInc. Before any block exists
                    // it is 0, but the first drawn pixel still starts a fresh block because
                    // blockLeft stays negative.
                    uv += uvStep * skip;
                    remaining -= skip;
                    start += skip;
                    blockLeft -= skip;
                }
                else
                {
                    if (blockLeft < 0)
                    {
                        // count - remaining is the offset of this pixel from the row's left end,
                        // even after jumps.
                        float startZ = z + (count - remaining) * _dzdx;
                        float endZ = startZ + _dzdx16;
                        startZ = 1 / startZ;
                        endZ = 1 / endZ;
                        blockLeft = 16;
                        float startU = u + (count - remaining) * _dudx;
                        float startV = v + (count - remaining) * _dvdx;
                        float endU = startU + _dudx16;
                        float endV = startV + _dvdx16;
                        startU *= startZ;
                        startV *= startZ;
                        endU *= endZ;
                        endV *= endZ;
                        uv = (int)(startV * 256) + ((int)(startU * 256) << 16);
                        uvStep = (int)((endV - startV) * 16) + ((int)((endU - startU) * 16) << 16);
                    }
                    _spanBuffer[start] = remaining;
                    // Light offset by position in the row, as in DrawSolidBlendedSpan.
                    int lit = _spanLight[count - remaining] + light;
                    int texel = _palette[_texture[(uv & 65280) + (uv >> 24) & 65535] & 255];
                    // Average of texel and light over 24 bits with 0xFEFEFE masking.
                    _imagePixels[start++] = ((texel & 16711422) >> 1) + ((lit & 16711422) >> 1);
                    uv += uvStep;
                    remaining--;
                    blockLeft--;
                }
            }
        }

        /// <summary>
        /// Direct-colour version of RenderPalettedLit, with perspective texture averaged with
        /// Gouraud light and only uncovered pixels drawn.
        /// </summary>
        public void RenderBufferLit(Face face, ImagePixelBuffer image)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            // Same perspective products as RenderPalettedLit; only the texture array and span
            // drawer differ.
            float uz0 = _vd0._u * _v0._reciprocalZ;
            float vz0 = _vd0._v * _v0._reciprocalZ;
            float uz1 = _vd1._u * _v1._reciprocalZ;
            float vz1 = _vd1._v * _v1._reciprocalZ;
            float uz2 = _vd2._u * _v2._reciprocalZ;
            float vz2 = _vd2._v * _v2._reciprocalZ;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (uz1 - uz0) * _reciprocal;
                _dvdy01 = (vz1 - vz0) * _reciprocal;
                _dzdy01 = (_v1._reciprocalZ - _v0._reciprocalZ) * _reciprocal;
                _drdy01 = (_vd1._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy01 = (_vd1._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy01 = (_vd1._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (uz2 - uz0) * _reciprocal;
                _dvdy02 = (vz2 - vz0) * _reciprocal;
                _dzdy02 = (_v2._reciprocalZ - _v0._reciprocalZ) * _reciprocal;
                _drdy02 = (_vd2._lightColor._x - _vd0._lightColor._x) * _reciprocal;
                _dgdy02 = (_vd2._lightColor._y - _vd0._lightColor._y) * _reciprocal;
                _dbdy02 = (_vd2._lightColor._z - _vd0._lightColor._z) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (uz2 - uz1) * _reciprocal;
                _dvdy12 = (vz2 - vz1) * _reciprocal;
                _dzdy12 = (_v2._reciprocalZ - _v1._reciprocalZ) * _reciprocal;
                _drdy12 = (_vd2._lightColor._x - _vd1._lightColor._x) * _reciprocal;
                _dgdy12 = (_vd2._lightColor._y - _vd1._lightColor._y) * _reciprocal;
                _dbdy12 = (_vd2._lightColor._z - _vd1._lightColor._z) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + uz0;
            _midV = _dy01 * _dvdy02 + vz0;
            _midZ = _dy01 * _dzdy02 + _v0._reciprocalZ;
            _midR = _dy01 * _drdy02 + _vd0._lightColor._x;
            _midG = _dy01 * _dgdy02 + _vd0._lightColor._y;
            _midB = _dy01 * _dbdy02 + _vd0._lightColor._z;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - uz1) * _reciprocal;
            _dvdx = (_midV - vz1) * _reciprocal;
            _dzdx = (_midZ - _v1._reciprocalZ) * _reciprocal;
            _dudx16 = _dudx * 16;
            _dvdx16 = _dvdx * 16;
            _dzdx16 = _dzdx * 16;
            float spanRed = 0f;
            float spanGreen = 0f;
            float spanBlue = 0f;
            // The light table is built exactly as in RenderPalettedLit.
            _reciprocal = 255 / _spanWidth;
            float spanRedStep = (_midR - _vd1._lightColor._x) * _reciprocal;
            float spanGreenStep = (_midG - _vd1._lightColor._y) * _reciprocal;
            float spanBlueStep = (_midB - _vd1._lightColor._z) * _reciprocal;
            int length = (int)_spanWidth;
            if (length < 0)
            {
                length = -length;
            }
            for (int i = 0; i < length; i++)
            {
                _spanLight[i] = ((int)spanRed << 16) + ((int)spanGreen << 8) + (int)spanBlue;
                spanRed += spanRedStep;
                spanGreen += spanGreenStep;
                spanBlue += spanBlueStep;
            }
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Int image for the lit span drawer; the light table built above reaches it through
            // _spanLight.
            _texturePixels = image._pixels;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = uz0;
            float v = vz0;
            float z = _v0._reciprocalZ;
            float red = _vd0._lightColor._x;
            float green = _vd0._lightColor._y;
            float blue = _vd0._lightColor._z;
            float leftXStep, uStep, vStep, rightXStep, zStep, redStep, greenStep, blueStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                zStep = _dzdy02;
                rightXStep = _dxdy01;
                redStep = _drdy02;
                greenStep = _dgdy02;
                blueStep = _dbdy02;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                zStep = _dzdy01;
                rightXStep = _dxdy02;
                redStep = _drdy01;
                greenStep = _dgdy01;
                blueStep = _dbdy01;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Same arguments as in RenderPalettedLit: unpacked perspective values and
                    // packed row light.
                    DrawBufferLitSpan(row + (int)leftX, row + (int)rightX, u, v, z, ((int)(red * 255) << 16) + ((int)(green * 255) << 8) + (int)(blue * 255));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    z += zStep;
                    red += redStep;
                    green += greenStep;
                    blue += blueStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = uz1;
                    v = vz1;
                    z = _v1._reciprocalZ;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                    zStep = _dzdy12;
                    red = _vd1._lightColor._x;
                    green = _vd1._lightColor._y;
                    blue = _vd1._lightColor._z;
                    redStep = _drdy12;
                    greenStep = _dgdy12;
                    blueStep = _dbdy12;
                }
            }
        }

        /// <summary>
        /// Same walk as DrawPalettedLitSpan, reading int texels with no palette step.
        /// </summary>
        private void DrawBufferLitSpan(int start, int end, float u, float v, float z, int light)
        {
            int remaining = end - start;
            int count = remaining;
            int blockLeft = -1;
            int uv = 0;
            int uvStep = 0;
            while (remaining > 0)
            {
                int skip = _spanBuffer[start];
                if (skip != 0)
                {
                    // Keeps UV and the block count in step across claimed pixels, as in the
                    // paletted drawer.
                    uv += uvStep * skip;
                    remaining -= skip;
                    start += skip;
                    blockLeft -= skip;
                }
                else
                {
                    if (blockLeft < 0)
                    {
                        float startZ = z + (count - remaining) * _dzdx;
                        float endZ = startZ + _dzdx16;
                        startZ = 1 / startZ;
                        endZ = 1 / endZ;
                        blockLeft = 16;
                        float startU = u + (count - remaining) * _dudx;
                        float startV = v + (count - remaining) * _dvdx;
                        float endU = startU + _dudx16;
                        float endV = startV + _dvdx16;
                        startU *= startZ;
                        startV *= startZ;
                        endU *= endZ;
                        endV *= endZ;
                        uv = (int)(startV * 256) + ((int)(startU * 256) << 16);
                        uvStep = (int)((endV - startV) * 16) + ((int)((endU - startU) * 16) << 16);
                    }
                    _spanBuffer[start] = remaining;
                    int lit = _spanLight[count - remaining] + light;
                    // Row plus column masked to 16 bits, the same precedence as the other
                    // perspective drawers.
                    int texel = _texturePixels[(uv & 65280) + (uv >> 24) & 65535];
                    _imagePixels[start++] = ((texel & 16711422) >> 1) + ((lit & 16711422) >> 1);
                    uv += uvStep;
                    remaining--;
                    blockLeft--;
                }
            }
        }

        /// <summary>
        /// Fills unclaimed pixels with one colour taken from the light of the top vertex after
        /// sorting. With no gradients, the slopes are plain divisions and the span width only picks
        /// the sides and drops zero-area faces, so it is not widened.
        /// </summary>
        public void RenderSolidFace(Face face)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _dxdy01 = (_v1._projectedX - _v0._projectedX) / _dy01;
            }
            if (_dy02 != 0)
            {
                _dxdy02 = (_v2._projectedX - _v0._projectedX) / _dy02;
            }
            if (_dy12 != 0)
            {
                _dxdy12 = (_v2._projectedX - _v1._projectedX) / _dy12;
            }
            // Long-edge X at the middle row decides which side walks the short edges.
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Packs 0xRRGGBB from the light components scaled by 255; for example, (1, 0.5, 0)
            // gives 0xFF7F00.
            int color = ((int)(_vd0._lightColor._x * 255) << 16) + ((int)(_vd0._lightColor._y * 255) << 8) + (int)(_vd0._lightColor._z * 255);
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float leftXStep, rightXStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    DrawSolidSpan(row + (int)leftX, row + (int)rightX, color);
                    leftX += leftXStep;
                    rightX += rightXStep;
                    row += _bufferWidth;
                }
                rowEnd = lastRow + _bufferWidth;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    leftXStep = _dxdy12;
                }
            }
        }

        /// <summary>
        /// Coverage walk with a constant colour: jump claimed runs, and claim and fill the rest.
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
        /// Writes one pixel by row and column, with no bounds or coverage check.
        /// </summary>
        public void SetPixel(int x, int y, int color)
        {
            _imagePixels[y * _bufferWidth + x] = color;
        }

        /// <summary>
        /// Adds a colour to a pixel per channel, clamping each channel at 255.
        /// </summary>
        public void AddPixel(int x, int y, int color)
        {
            int index = y * _bufferWidth + x;
            // Clearing the low bits with 0xFEFEFE keeps each channel sum, at most 254 + 254,
            // within its own byte plus one carry bit.
            int sum = (_imagePixels[index] & 16711422) + (color & 16711422);
            // 0x1010100 keeps only the carry bits, one just above each channel.
            color = sum & 16843008;
            // Carry minus carry shifted right by 8 turns each carry bit into 0xFF for the channel
            // below it, and the OR sets that channel to 0xFF. Example: red 200 plus red 100 sums
            // to 300, 0x12C, in red's place. Its carry 0x1000000 minus 0x10000 is 0xFF0000, and
            // the OR makes the red byte 0xFF.
            _imagePixels[index] = color - (color >> 8) | sum;
        }

        /// <summary>
        /// Channel mean of the pixel and the colour, using the same masked halving as the span
        /// drawers.
        /// </summary>
        public void AveragePixel(int x, int y, int color)
        {
            int index = y * _bufferWidth + x;
            _imagePixels[index] = ((_imagePixels[index] & 16711422) >> 1) + ((color & 16711422) >> 1);
        }

        /// <summary>
        /// Writes only where the coverage array is zero and, unlike the span drawers, does not
        /// claim the pixel, so a face drawn later can still cover it.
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
        /// Same saturating add as AddPixel, applied only to an unclaimed pixel, which is left
        /// unclaimed.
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
        /// Same average as AveragePixel, applied only to an unclaimed pixel, which is left
        /// unclaimed.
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
        /// Blends an int-image face using the blender's Additive mode.
        /// </summary>
        public void RenderBufferAlpha(Face face, ImagePixelBuffer image)
        {
            RenderBlendedBufferFace(face, image, BlendableImage.RenderMode.Additive);
        }

        /// <summary>
        /// Blends an int-image face using the blender's Mix mode.
        /// </summary>
        public void RenderBufferGlow(Face face, ImagePixelBuffer image)
        {
            RenderBlendedBufferFace(face, image, BlendableImage.RenderMode.Mix);
        }

        /// <summary>
        /// Sets up an affine texture walk like RenderBufferFlat but writes no pixels. Each
        /// unclaimed run of a row, with its start UV and _uvInc, is passed to the image blender
        /// with the chosen mode. It never writes the coverage array, so blended faces do not hide
        /// faces drawn after them.
        /// </summary>
        public void RenderBlendedBufferFace(Face face, ImagePixelBuffer image, BlendableImage.RenderMode renderMode)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * image._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Read by QueueBlendedSpan for every run of this face.
            _blendImage = image;
            _renderMode = renderMode;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float leftXStep, uStep, vStep, rightXStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    // Row start UV packed as in the flat drawers; the blender receives it with
                    // _uvInc.
                    QueueBlendedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    row += _bufferWidth;
                }
                // rowEnd is set to the bottom vertex's row, not the row after it, so this method's
                // second half stops one row above the bottom vertex.
                rowEnd = lastRow;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                }
            }
        }

        /// <summary>
        /// Splits a row into runs of unclaimed pixels and passes each run to the blender. Claimed
        /// pixels are jumped as in the other coverage drawers, but no pixel is claimed here.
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
                    // Measures the run; start moves past each checked pixel even when the check
                    // fails. Example: start s, remaining 5, pixel s + 2 claimed. Two pixels pass,
                    // remaining drops to 3 and start ends at s + 3, so length is 2 and the run
                    // begins at start - length - 1 = s.
                    int length = remaining;
                    while (_spanBuffer[start++] == 0 && remaining > 0)
                    {
                        remaining--;
                    }
                    length -= remaining;
                    // Passes the run's first flat index, its length, its packed UV and the step;
                    // the caller stored the image and mode.
                    _imageBlender.AddImage(_blendImage, start - length - 1, length, uv, _uvInc, _renderMode);
                    // Moves the packed UV past the queued run so the next run samples from the
                    // right texel. The loop above has already taken the run from remaining; start
                    // steps back onto the pixel that ended it, so a covered pixel's jump is read
                    // next.
                    uv += length * _uvInc;
                    start--;
                }
            }
        }

        /// <summary>
        /// Blends a paletted face using the blender's Additive mode.
        /// </summary>
        public void RenderPalettedAlpha(Face face, PalettedImage texture)
        {
            RenderBlendedPalettedFace(face, texture, BlendableImage.RenderMode.Additive);
        }

        /// <summary>
        /// Blends a paletted face using the blender's Mix mode.
        /// </summary>
        public void RenderPalettedGlow(Face face, PalettedImage texture)
        {
            RenderBlendedPalettedFace(face, texture, BlendableImage.RenderMode.Mix);
        }

        /// <summary>
        /// Palette version of RenderBlendedBufferFace. Runs go to the blender's palette path.
        /// </summary>
        public void RenderBlendedPalettedFace(Face face, PalettedImage texture, BlendableImage.RenderMode renderMode)
        {
            SortVertices(face);
            _dy01 = _v1._projectedY - _v0._projectedY;
            _dy02 = _v2._projectedY - _v0._projectedY;
            _dy12 = _v2._projectedY - _v1._projectedY;
            if (_dy01 != 0)
            {
                _reciprocal = 1 / _dy01;
                _dxdy01 = (_v1._projectedX - _v0._projectedX) * _reciprocal;
                _dudy01 = (_vd1._u - _vd0._u) * _reciprocal;
                _dvdy01 = (_vd1._v - _vd0._v) * _reciprocal;
            }
            if (_dy02 != 0)
            {
                _reciprocal = 1 / _dy02;
                _dxdy02 = (_v2._projectedX - _v0._projectedX) * _reciprocal;
                _dudy02 = (_vd2._u - _vd0._u) * _reciprocal;
                _dvdy02 = (_vd2._v - _vd0._v) * _reciprocal;
            }
            if (_dy12 != 0)
            {
                _reciprocal = 1 / _dy12;
                _dxdy12 = (_v2._projectedX - _v1._projectedX) * _reciprocal;
                _dudy12 = (_vd2._u - _vd1._u) * _reciprocal;
                _dvdy12 = (_vd2._v - _vd1._v) * _reciprocal;
            }
            _midX = _dy01 * _dxdy02 + _v0._projectedX;
            _midU = _dy01 * _dudy02 + _vd0._u;
            _midV = _dy01 * _dvdy02 + _vd0._v;
            _spanWidth = _midX - _v1._projectedX;
            if (_spanWidth == 0)
            {
                return;
            }
            if (_spanWidth < 0)
            {
                _spanWidth--;
            }
            else
            {
                _spanWidth++;
            }
            _reciprocal = 1 / _spanWidth;
            _dudx = (_midU - _vd1._u) * _reciprocal;
            _dvdx = (_midV - _vd1._v) * _reciprocal;
            _uvInc = ((int)(_dudx * 256) << 16) + ((int)(_dvdx * texture._widthFloat) & 65535);
            int row = _v0._projectedY * _bufferWidth;
            int rowEnd = _v1._projectedY * _bufferWidth;
            int lastRow = _v2._projectedY * _bufferWidth;
            // Stored for QueueBlendedPalettedSpan, which passes it to the blender's paletted path.
            _blendPalettedImage = texture;
            _renderMode = renderMode;
            float rightX;
            float leftX = rightX = _v0._projectedX;
            float u = _vd0._u;
            float v = _vd0._v;
            float leftXStep, uStep, vStep, rightXStep;
            if (_midX < _v1._projectedX)
            {
                leftXStep = _dxdy02;
                uStep = _dudy02;
                vStep = _dvdy02;
                rightXStep = _dxdy01;
            }
            else
            {
                leftXStep = _dxdy01;
                uStep = _dudy01;
                vStep = _dvdy01;
                rightXStep = _dxdy02;
            }
            for (int half = 0; half < 2; half++)
            {
                while (row < rowEnd)
                {
                    QueueBlendedPalettedSpan(row + (int)leftX, row + (int)rightX, ((int)(u * 256) << 16) + ((int)(v * 256) & 65535));
                    leftX += leftXStep;
                    rightX += rightXStep;
                    u += uStep;
                    v += vStep;
                    row += _bufferWidth;
                }
                // As in RenderBlendedBufferFace, the second half ends at the bottom vertex's row
                // without drawing it.
                rowEnd = lastRow;
                if (_midX < _v1._projectedX)
                {
                    rightX = _v1._projectedX;
                    rightXStep = _dxdy12;
                }
                else
                {
                    leftX = _v1._projectedX;
                    u = _vd1._u;
                    v = _vd1._v;
                    leftXStep = _dxdy12;
                    uStep = _dudy12;
                    vStep = _dvdy12;
                }
            }
        }

        /// <summary>
        /// Same run splitting as QueueBlendedSpan, with runs passed to the blender's paletted entry
        /// point.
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
                    int length = remaining;
                    // The same run measure as QueueBlendedSpan: start finishes one past the pixel
                    // that stopped the loop.
                    while (_spanBuffer[start++] == 0 && remaining > 0)
                    {
                        remaining--;
                    }
                    length -= remaining;
                    _imageBlender.AddPalettedImage(_blendPalettedImage, start - length - 1, length, uv, _uvInc, _renderMode);
                    // Moves UV past the run; the step back that follows leaves start on the pixel
                    // that ended the run.
                    uv += length * _uvInc;
                    start--;
                }
            }
        }
    }
}
