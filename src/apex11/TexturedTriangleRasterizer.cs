/*
 * Rasterizes screen-space triangles into the int pixel array of one target image, reading texels
 * from a second image at index row * 256 + column with 8.8 fixed-point coordinates. Each public
 * Draw method first calls SetupTriangle, which rejects triangles lying wholly off one side of the
 * target, sorts the vertices by y, and fills static edge slopes, the point on the long edge at the
 * middle vertex's row, and constant per-pixel steps. The matching Render method then walks the
 * upper and lower halves row by row and hands each span to a scanline method. The unclipped path
 * is taken only when every vertex lies inside the target; otherwise the clipped variants skip rows
 * and columns outside it. Setup results and the current row offset live in static fields shared by
 * every instance, so each render step relies on the SetupTriangle call made just before it.
 */
namespace GarvoVan.apex11 {

	using GarvoVan.apex12;
	using System;

	/// <summary>
	/// Draws textured triangles straight into the pixel buffer of a target image.
	/// </summary>
	public class TexturedTriangleRasterizer : ITexturedRenderer {
		private TextureImage _image;
		/// <summary>
		/// Target pixels, one packed 0x00RRGGBB int per pixel laid out row by row, so pixel (x, y)
		/// is at index y * _width + x; every scanline method writes here.
		/// </summary>
		private int[] _buffer;
		private int _width;
		private int _height;
		/// <summary>
		/// One entry per column of this instance's image. SetupTriangle refills it for each
		/// colour-shaded triangle.
		/// </summary>
		private int[] _colorBuffer;
		/// <summary>
		/// Scratch copy of the current triangle's vertices, sorted by SetupTriangle so index 0 is
		/// the top vertex (smallest y) and index 2 the bottom one.
		/// </summary>
		private TexturedColoredVertex[] _vertices;
		/// <summary>
		/// Heights of the edges 0→1, 0→2 and 1→2 of the sorted triangle.
		/// </summary>
		private static float _dy10;
		private static float _dy20;
		private static float _dy21;
		/// <summary>
		/// Per-row slopes along those edges: x, u and v change by these amounts for each row down.
		/// The digits name the edge, so 10 runs from vertex 0 to vertex 1.
		/// </summary>
		private static float _sx10;
		private static float _su10;
		private static float _sv10;
		private static float _sx20;
		private static float _su20;
		private static float _sv20;
		private static float _sx21;
		private static float _su21;
		private static float _sv21;
		/// <summary>
		/// Per-row colour slopes for the same three edges; they are only filled when the colour
		/// flag is set.
		/// </summary>
		private static float _sr10;
		private static float _sr20;
		private static float _sr21;
		private static float _sg10;
		private static float _sg20;
		private static float _sg21;
		private static float _sb10;
		private static float _sb20;
		private static float _sb21;
		/// <summary>
		/// Per-pixel changes of u and v along a row, measured at the middle vertex's row and used
		/// unchanged for every row of the triangle.
		/// </summary>
		private static float _duX;
		private static float _dvX;
		/// <summary>
		/// _duX and _dvX packed like a texture coordinate (8.8 fixed point, u in the high 16 bits,
		/// v in the low 16), so one integer add advances both along a span.
		/// </summary>
		private static int _uvInc;
		/// <summary>
		/// Per-pixel colour changes along a row; the clipped shaded span uses them to move the row
		/// colour to column 0.
		/// </summary>
		private static float _drX;
		private static float _dgX;
		private static float _dbX;
		/// <summary>
		/// Whole pixels between the middle vertex and the long edge on the middle vertex's row.
		/// </summary>
		private static int _spanWidth;
		/// <summary>
		/// True when the long edge 0→2 lies left of the middle vertex, which decides which edge
		/// bounds each end of the spans.
		/// </summary>
		private static bool _middleOnLeft;
		/// <summary>
		/// Bits for SetupTriangle's flags; FlagColor turns on the colour slopes and the filling of
		/// _colorBuffer.
		/// </summary>
		private static readonly int FlagTexture = 1;
		private static readonly int FlagColor = 2;
		/// <summary>
		/// Index of the first pixel of the current row in _buffer (row * _width); the triangle
		/// loops set and advance it, and every scanline method adds its x to it.
		/// </summary>
		private static int _y;
		/// <summary>
		/// Pixels of the current Draw call's texture, indexed as row * 256 + column.
		/// </summary>
		private static int[] _textureData;
		/// <summary>
		/// The point on the long edge at the middle vertex's row, with its u, v and colour; it
		/// starts the lower half on the long-edge side.
		/// </summary>
		private static float _halfX;
		private static float _halfU;
		private static float _halfV;
		private static float _halfR;
		private static float _halfG;
		private static float _halfB;

		/// <summary>
		/// Binds the rasterizer to one target image for its lifetime; the scratch colour row is
		/// sized to that image's width.
		/// </summary>
		public TexturedTriangleRasterizer(TextureImage texture) {
			this._image = texture;
			this._buffer = this._image._buffer;
			this._width = texture._width;
			this._height = texture._height;
			this._vertices = new TexturedColoredVertex[3];
			this._colorBuffer = new int[this._width];
		}

		public void Reset() {

		}

		/// <summary>
		/// Prepares the shared static state for one triangle and returns false when nothing is to
		/// be drawn: either all three vertices lie beyond the same side of the target, or the
		/// triangle is under one pixel wide at the middle vertex's row.
		/// </summary>
		private bool SetupTriangle(TexturedColoredVertex[] vertices, int flags) {
			//if the three points are lying on the same side outside the viewport
			if (((vertices[0]._posX < 0 && vertices[1]._posX < 0 && vertices[2]._posX < 0)
					|| (vertices[0]._posX > _width && vertices[1]._posX > _width && vertices[2]._posX > _width)
					|| (vertices[0]._posY < 0 && vertices[1]._posY < 0 && vertices[2]._posY < 0) || (vertices[0]._posY > _height && vertices[1]._posY > _height && vertices[2]._posY > _height))) {
				//early reject
				return false;
			}
			// The caller's array keeps its order; only this scratch copy is sorted.
			for (int i = 0; i < 3; i++) {
				this._vertices[i] = vertices[i];
			}
			//1st we sort the 3 points by y
			if (this._vertices[1]._posY <= this._vertices[0]._posY) {
				// The three compare-and-swap steps (0,1), (0,2), (1,2) sort any three vertices by
				// y, and on equal y the vertex with the smaller x goes first. Example: y values 5,
				// 2, 8 become 2, 5, 8 after the first swap and need no more.
				if (this._vertices[1]._posY < this._vertices[0]._posY || this._vertices[1]._posX < this._vertices[0]._posX) {
					TexturedColoredVertex t = this._vertices[0];
					this._vertices[0] = this._vertices[1];
					this._vertices[1] = t;
				}
			}
			if (this._vertices[2]._posY <= this._vertices[0]._posY) {
				if (this._vertices[2]._posY < this._vertices[0]._posY || this._vertices[2]._posX < this._vertices[0]._posX) {
					TexturedColoredVertex t = this._vertices[0];
					this._vertices[0] = this._vertices[2];
					this._vertices[2] = t;
				}
			}
			if (this._vertices[2]._posY <= this._vertices[1]._posY) {
				if (this._vertices[2]._posY < this._vertices[1]._posY || this._vertices[2]._posX < this._vertices[1]._posX) {
					TexturedColoredVertex t = this._vertices[2];
					this._vertices[2] = this._vertices[1];
					this._vertices[1] = t;
				}
			}
			//2nd we compute the derivatives of the ordered points
			_dy10 = this._vertices[1]._posY - this._vertices[0]._posY;
			_dy20 = this._vertices[2]._posY - this._vertices[0]._posY;
			_dy21 = this._vertices[2]._posY - this._vertices[1]._posY;
			if (_dy10 != 0f) {
				float divDy10 = 1f / _dy10;
				_sx10 = (this._vertices[1]._posX - this._vertices[0]._posX) * divDy10;
				_su10 = (this._vertices[1]._u - this._vertices[0]._u) * divDy10;
				_sv10 = (this._vertices[1]._v - this._vertices[0]._v) * divDy10;
				if ((flags & FlagColor) == FlagColor) {
					_sr10 = (this._vertices[1]._colorR - this._vertices[0]._colorR) * divDy10;
					_sg10 = (this._vertices[1]._colorG - this._vertices[0]._colorG) * divDy10;
					_sb10 = (this._vertices[1]._colorB - this._vertices[0]._colorB) * divDy10;
				}
			}
			if (_dy20 != 0f) {
				float divDy20 = 1f / _dy20;
				_sx20 = (this._vertices[2]._posX - this._vertices[0]._posX) * divDy20;
				_su20 = (this._vertices[2]._u - this._vertices[0]._u) * divDy20;
				_sv20 = (this._vertices[2]._v - this._vertices[0]._v) * divDy20;
				if ((flags & FlagColor) == FlagColor) {
					_sr20 = (this._vertices[2]._colorR - this._vertices[0]._colorR) * divDy20;
					_sg20 = (this._vertices[2]._colorG - this._vertices[0]._colorG) * divDy20;
					_sb20 = (this._vertices[2]._colorB - this._vertices[0]._colorB) * divDy20;
				}
			}
			if (_dy21 != 0f) {
				float divDy21 = 1f / _dy21;
				_sx21 = (this._vertices[2]._posX - this._vertices[1]._posX) * divDy21;
				_su21 = (this._vertices[2]._u - this._vertices[1]._u) * divDy21;
				_sv21 = (this._vertices[2]._v - this._vertices[1]._v) * divDy21;
				if ((flags & FlagColor) == FlagColor) {
					_sr21 = (this._vertices[2]._colorR - this._vertices[1]._colorR) * divDy21;
					_sg21 = (this._vertices[2]._colorG - this._vertices[1]._colorG) * divDy21;
					_sb21 = (this._vertices[2]._colorB - this._vertices[1]._colorB) * divDy21;
				}
			}
			//3rd let's find the middle point
			_halfX = this._vertices[0]._posX + _dy10 * _sx20;
			_halfU = this._vertices[0]._u + _dy10 * _su20;
			_halfV = this._vertices[0]._v + _dy10 * _sv20;
			if ((flags & FlagColor) == FlagColor) {
				_halfR = this._vertices[0]._colorR + _dy10 * _sr20;
				_halfG = this._vertices[0]._colorG + _dy10 * _sg20;
				_halfB = this._vertices[0]._colorB + _dy10 * _sb20;
			}
			//4th we compute the slope for the upper triangle
			float dx = _halfX - this._vertices[1]._posX;
			_middleOnLeft = dx < 0;
			_spanWidth = Math.Abs((int)dx);
			if (_spanWidth <= 0) {
				return false;
			}
			// The divisor is moved one further from zero, so the steps spread the difference over
			// |dx| + 1 pixels: dx = 15 becomes 1/16, and a u difference of 32 then gives _duX = 2.
			if (dx < 0) {
				dx--;
			} else {
				dx++;
			}
			dx = 1f / dx;
			if (dx != 0f) {
				_duX = (_halfU - this._vertices[1]._u) * dx;
				_dvX = (_halfV - this._vertices[1]._v) * dx;
				// Each step is scaled by 256 into 8.8 fixed point and cut to 16 bits; for example
				// _duX = 0.5 and _dvX = 0.25 give 0x0080 in the high half and 0x0040 in the low
				// half, so _uvInc = 0x00800040.
				_uvInc = (((int)(_duX * 256) & 0xFFFF) << 16) + ((int)(_dvX * 256) & 0xFFFF);
				if ((flags & FlagColor) == FlagColor) {
					_drX = (_halfR - this._vertices[1]._colorR) * dx;
					_dgX = (_halfG - this._vertices[1]._colorG) * dx;
					_dbX = (_halfB - this._vertices[1]._colorB) * dx;
				}
			}
			// Entry 0 is no change, and entries 1 up to index min(_width - 2, _spanWidth + 1) hold
			// the colour change after that many pixels, packed as 0x00RRGGBB with each channel
			// truncated; the shaded spans add these to the row's start colour. Example: _drX = 2,
			// _dgX = 0, _dbX = 1 give entry 1 = 0x020001 and entry 2 = 0x040002.
			if ((flags & FlagColor) == FlagColor) {
				int i = Math.Min(this._width - 1, Math.Abs(_spanWidth) + 2);
				float colorR = _drX;
				float colorG = _dgX;
				float colorB = _dbX;
				_colorBuffer[0] = 0;
				for (int j = 1; j < i; j++) {
					_colorBuffer[j] = (((int)colorR) << 16) + (((int)colorG) << 8) + (int)colorB;
					colorR += _drX;
					colorG += _dgX;
					colorB += _dbX;
				}
			}
			return true;
		}

		/// <summary>
		/// Draws the triangle with texels copied unchanged; setup runs without the colour flag, so
		/// the vertex colours play no part.
		/// </summary>
		public void DrawTexturedTriangle(TextureImage texture, TexturedColoredVertex[] vertices) {
			if (!this.SetupTriangle(vertices, FlagTexture))
				return;
			// The scanline methods read the texture from this static field.
			_textureData = texture._buffer;
			// The fast path neither clamps rows nor columns, so it needs every vertex inside [0,
			// _width) × [0, _height); one vertex outside sends the triangle to the clipped path.
			// The caller's unsorted array holds the same three points, so testing it gives the
			// same answer.
			if (vertices[0]._posX >= 0 && vertices[1]._posX >= 0 && vertices[2]._posX >= 0 && vertices[0]._posX < this._width && vertices[1]._posX < this._width && vertices[2]._posX < this._width && vertices[0]._posY >= 0 && vertices[1]._posY >= 0 && vertices[2]._posY >= 0 && vertices[0]._posY < this._height && vertices[1]._posY < this._height && vertices[2]._posY < this._height) {
				this.RenderTexturedTriangle();
			} else {
				this.RenderTexturedTriangleClipped();
			}
		}

		/// <summary>
		/// Walks rows from the top vertex: the upper half draws rows i to j - 1 with both span ends
		/// starting at vertex 0, the lower half rows j to k inclusive starting from vertex 1 and
		/// the long-edge point. u and v follow the left edge only, and _uvInc supplies their change
		/// across each span.
		/// </summary>
		private void RenderTexturedTriangle() {
			float scanStart = this._vertices[0]._posX;
			float scanEnd = scanStart;
			float u = this._vertices[0]._u;
			float v = this._vertices[0]._v;
			int i = (int) this._vertices[0]._posY;
			int j = (int) this._vertices[1]._posY;
			int k = (int) this._vertices[2]._posY;
			float scanSpeedStart, scanSpeedEnd, uSpeed, vSpeed;
			// When the long edge is on the left it bounds the span start and edge 0→1 the end;
			// otherwise the roles swap.
			if (_middleOnLeft) {
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx10;
				uSpeed = _su20;
				vSpeed = _sv20;
			} else {
				scanSpeedStart = _sx10;
				scanSpeedEnd = _sx20;
				uSpeed = _su10;
				vSpeed = _sv10;
			}
			_y = i * this._width;
			for (; i < j; i++) {
				// Packs the row-start u and v into 8.8 fixed point in the high and low 16 bits,
				// the same layout as _uvInc.
				this.RenderTexturedScanline((((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF), (int)scanStart, (int)scanEnd);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				_y += this._width;
			}
			// The lower half restarts from values computed for the middle row instead of carrying
			// on from the upper loop: on the long-edge side from _halfX, _halfU and _halfV, on the
			// other side from vertex 1, with edge 1→2 taking over from edge 0→1.
			if (_middleOnLeft) {
				//right triangle
				scanStart = _halfX;
				scanEnd = this._vertices[1]._posX;
				u = _halfU;
				v = _halfV;
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx21;
				uSpeed = _su20;
				vSpeed = _sv20;
			} else {
				scanStart = this._vertices[1]._posX;
				u = this._vertices[1]._u;
				v = this._vertices[1]._v;
				scanEnd = _halfX;
				scanSpeedStart = _sx21;
				scanSpeedEnd = _sx20;
				uSpeed = _su21;
				vSpeed = _sv21;
			}
			_y = j * this._width;
			// The bound is inclusive, so the bottom vertex's row is drawn; the middle row j is
			// drawn here once and not in the upper loop.
			for (; j <= k; j++) {
				this.RenderTexturedScanline((((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF), (int)scanStart, (int)scanEnd);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				_y += this._width;
			}
		}

		/// <summary>
		/// Copies texels into pixels x0 through x1 inclusive of the row at _y; the post-decrement
		/// test runs count + 1 times, so x0 = 5, x1 = 7 writes 5, 6 and 7, while x1 &lt; x0 writes
		/// nothing. Indices are not checked against the target, so only fully inside triangles
		/// reach this method.
		/// </summary>
		private void RenderTexturedScanline(int uv, int x0, int x1) {
			int count = x1 - x0;
			int scanAddress = _y + x0;
			int[] texture = _textureData;
			int[] backBuffer = this._buffer;
			for (; count-- >= 0; scanAddress++) {
				// Texel lookup: uv & 0xFF00 is the whole part of v times 256 (the row offset) and
				// (uv >> 24) & 0xFF the whole part of u (the column), each wrapping at 256.
				// Example: u = 3.5, v = 2.25 pack to 0x03800240, giving 0x0200 + 3 = 515, row 2
				// column 3.
				backBuffer[scanAddress] = texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)];
				uv += _uvInc;
			}
		}

		/// <summary>
		/// Same two-half walk as RenderTexturedTriangle, but rows above row 0 or below the last row
		/// are skipped by advancing the start values, and each span goes through
		/// RenderTexturedScanlineClipped with float u and v.
		/// </summary>
		private void RenderTexturedTriangleClipped() {
			float scanStart = this._vertices[0]._posX;
			float scanEnd = scanStart;
			float u = this._vertices[0]._u;
			float v = this._vertices[0]._v;
			int i = (int) this._vertices[0]._posY;
			int j = (int) this._vertices[1]._posY;
			int k = (int) this._vertices[2]._posY;
			//we save a lot of multiplications in the following loop
			float scanSpeedStart, scanSpeedEnd, uSpeed, vSpeed;
			// With the middle vertex at or above row 0 the whole upper half is off the target and
			// is skipped.
			if (j > 0) {
				if (_middleOnLeft) {
					scanSpeedStart = _sx20;
					scanSpeedEnd = _sx10;
					uSpeed = _su20;
					vSpeed = _sv20;
				} else {
					scanSpeedStart = _sx10;
					scanSpeedEnd = _sx20;
					uSpeed = _su10;
					vSpeed = _sv10;
				}
				//scanline clipping
				if (i < 0) {
					// Advances every edge value past the -i hidden rows at once; for example i =
					// -5 moves scanStart by 5 * scanSpeedStart and drawing starts at row 0.
					float tempFloat = -i;
					scanStart += (tempFloat * scanSpeedStart);
					scanEnd += (tempFloat * scanSpeedEnd);
					u += (tempFloat * uSpeed);
					v += (tempFloat * vSpeed);
					i = 0;
				}
				// Rows stop before _height; if the middle row is at or past the bottom, the check
				// after the loop ends the method, since the lower half then lies wholly below the
				// target.
				if (j > this._height)
					j = this._height;
				_y = i * this._width;
				for (; i < j; i++) {
					this.RenderTexturedScanlineClipped(u, v, (int)scanStart, (int)scanEnd);
					scanStart += scanSpeedStart;
					scanEnd += scanSpeedEnd;
					u += uSpeed;
					v += vSpeed;
					_y += this._width;
				}
			}
			if (j >= this._height)
				return;
			if (_middleOnLeft) {
				//right triangle
				scanStart = _halfX;
				scanEnd = this._vertices[1]._posX;
				u = _halfU;
				v = _halfV;
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx21;
				uSpeed = _su20;
				vSpeed = _sv20;
			} else {
				scanStart = this._vertices[1]._posX;
				u = this._vertices[1]._u;
				v = this._vertices[1]._v;
				scanEnd = _halfX;
				scanSpeedStart = _sx21;
				scanSpeedEnd = _sx20;
				uSpeed = _su21;
				vSpeed = _sv21;
			}
			//scanline clipping
			if (j < 0) {
				// Same skip for the lower half when the middle row is above the target.
				float tempFloat = -j;
				scanStart += (tempFloat * scanSpeedStart);
				scanEnd += (tempFloat * scanSpeedEnd);
				u += (tempFloat * uSpeed);
				v += (tempFloat * vSpeed);
				j = 0;
			}
			// k is an inclusive bound here, so it is clamped to the last row, _height - 1.
			if (k >= this._height)
				k = this._height - 1;
			_y = j * this._width;
			for (; j <= k; j++) {
				this.RenderTexturedScanlineClipped(u, v, (int)scanStart, (int)scanEnd);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				_y += this._width;
			}
		}

		/// <summary>
		/// Clamps the span to the target's columns before packing u and v. Spans starting at or
		/// right of _width, or ending at or left of column 0, are dropped; a left overhang advances
		/// u and v by -x0 pixel steps. Example: x0 = -3, x1 = 10 starts at column 0 with u + 3 *
		/// _duX.
		/// </summary>
		private void RenderTexturedScanlineClipped(float u, float v, int x0, int x1) {
			if (x0 >= this._width || x1 <= 0) {
				return;
			}
			if (x0 < 0) {
				float tempFloat = -x0;
				u += (tempFloat * _duX);
				v += (tempFloat * _dvX);
				x0 = 0;
			}
			if (x1 >= this._width)
				x1 = this._width - 1;
			// After clamping, a span with x1 - x0 <= 0 writes nothing; otherwise pixels x0 to x1
			// inclusive are written as in the unclipped scanline.
			int count = x1 - x0;
			if (count <= 0)
				return;
			int scanAddress = _y + x0;
			int uv = (((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF);
			int[] texture = _textureData;
			int[] backBuffer = this._buffer;
			for (; count-- >= 0; scanAddress++) {
				backBuffer[scanAddress] = texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)];
				uv += _uvInc;
			}
		}

		/// <summary>
		/// Like DrawTexturedTriangle, but setup also computes the colour slopes and _colorBuffer,
		/// and each pixel mixes the interpolated vertex colour with the texel.
		/// </summary>
		public void DrawShadedTriangle(TextureImage texture, TexturedColoredVertex[] vertices) {
			if (!this.SetupTriangle(vertices, FlagTexture | FlagColor))
				return;
			_textureData = texture._buffer;
			if (vertices[0]._posX >= 0 && vertices[1]._posX >= 0 && vertices[2]._posX >= 0 && vertices[0]._posX < this._width && vertices[1]._posX < this._width && vertices[2]._posX < this._width && vertices[0]._posY >= 0 && vertices[1]._posY >= 0 && vertices[2]._posY >= 0 && vertices[0]._posY < this._height && vertices[1]._posY < this._height && vertices[2]._posY < this._height) {
				this.RenderShadedTriangle();
			} else {
				this.RenderShadedTriangleClipped();
			}
		}

		/// <summary>
		/// Adds vertex colour to the two-half walk: R, G and B follow the left edge like u and v
		/// and are packed per row into 0x00RRGGBB.
		/// </summary>
		private void RenderShadedTriangle() {
			float scanStart = this._vertices[0]._posX;
			float scanEnd = scanStart;
			float u = this._vertices[0]._u;
			float v = this._vertices[0]._v;
			float colorR = this._vertices[0]._colorR;
			float colorG = this._vertices[0]._colorG;
			float colorB = this._vertices[0]._colorB;
			int i = (int) this._vertices[0]._posY;
			int j = (int) this._vertices[1]._posY;
			int k = (int) this._vertices[2]._posY;
			float scanSpeedStart, scanSpeedEnd, uSpeed, vSpeed, colorSpeedR, colorSpeedG, colorSpeedB;
			if (_middleOnLeft) {
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx10;
				uSpeed = _su20;
				vSpeed = _sv20;
				colorSpeedR = _sr20;
				colorSpeedG = _sg20;
				colorSpeedB = _sb20;
			} else {
				scanSpeedStart = _sx10;
				scanSpeedEnd = _sx20;
				uSpeed = _su10;
				vSpeed = _sv10;
				colorSpeedR = _sr10;
				colorSpeedG = _sg10;
				colorSpeedB = _sb10;
			}
			_y = i * this._width;
			for (; i < j; i++) {
				// Packs the row-start colour with each channel truncated; for example r = 32.7, g
				// = 64, b = 96 give 0x204060.
				int color = (((int)colorR) << 16) + (((int)colorG) << 8) + (int)colorB;
				this.RenderShadedScanline((((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF), (int)scanStart, (int)scanEnd, color);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				colorR += colorSpeedR;
				colorG += colorSpeedG;
				colorB += colorSpeedB;
				_y += this._width;
			}
			// In the lower half the colours restart at _halfR, _halfG, _halfB or at vertex 1,
			// exactly as u and v do.
			if (_middleOnLeft) {
				//right triangle
				scanStart = _halfX;
				scanEnd = this._vertices[1]._posX;
				u = _halfU;
				v = _halfV;
				colorR = _halfR;
				colorG = _halfG;
				colorB = _halfB;
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx21;
				uSpeed = _su20;
				vSpeed = _sv20;
				colorSpeedR = _sr20;
				colorSpeedG = _sg20;
				colorSpeedB = _sb20;
			} else {
				scanStart = this._vertices[1]._posX;
				u = this._vertices[1]._u;
				v = this._vertices[1]._v;
				scanEnd = _halfX;
				colorR = this._vertices[1]._colorR;
				colorG = this._vertices[1]._colorG;
				colorB = this._vertices[1]._colorB;
				scanSpeedStart = _sx21;
				scanSpeedEnd = _sx20;
				uSpeed = _su21;
				vSpeed = _sv21;
				colorSpeedR = _sr21;
				colorSpeedG = _sg21;
				colorSpeedB = _sb21;
			}
			_y = j * this._width;
			for (; j <= k; j++) {
				int color = (((int)colorR) << 16) + (((int)colorG) << 8) + (int)colorB;
				this.RenderShadedScanline((((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF), (int)scanStart, (int)scanEnd, color);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				colorR += colorSpeedR;
				colorG += colorSpeedG;
				colorB += colorSpeedB;
				_y += this._width;
			}
		}

		/// <summary>
		/// Each pixel is half the shaded colour plus half the texel; k walks _colorBuffer from 0,
		/// so pixel n of the span uses the row colour plus n steps of the horizontal colour change.
		/// </summary>
		private void RenderShadedScanline(int uv, int x0, int x1, int color) {
			int count = x1 - x0;
			int scanAddress = _y + x0;
			int[] texture = _textureData;
			int[] backBuffer = this._buffer;
			int k = 0;
			int[] colorBuffer = _colorBuffer;
			for (; count-- >= 0; scanAddress++) {
				// Shifting right by one and masking with 0x7F7F7F halves every channel and clears
				// the bit that slides in from the channel above, so each half is at most 0x7F and
				// the sum cannot carry between channels. Example: colour 0x204060 and texel
				// 0xFFFFFF give 0x102030 + 0x7F7F7F = 0x8F9FAF.
				backBuffer[scanAddress] = ((colorBuffer[k++] + color) >> 1 & 0x7F7F7F) + ((texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)]) >> 1 & 0x7F7F7F);
				uv += _uvInc;
			}
		}

		/// <summary>
		/// Clipped counterpart of RenderShadedTriangle; skipping rows above the target also
		/// advances R, G and B by the same number of row steps.
		/// </summary>
		private void RenderShadedTriangleClipped() {
			float scanStart = this._vertices[0]._posX;
			float scanEnd = scanStart;
			float u = this._vertices[0]._u;
			float v = this._vertices[0]._v;
			float colorR = this._vertices[0]._colorR;
			float colorG = this._vertices[0]._colorG;
			float colorB = this._vertices[0]._colorB;
			int i = (int) this._vertices[0]._posY;
			int j = (int) this._vertices[1]._posY;
			int k = (int) this._vertices[2]._posY;
			//we save a lot of multiplications in the following loop
			float scanSpeedStart, scanSpeedEnd, uSpeed, vSpeed, colorSpeedR, colorSpeedG, colorSpeedB;
			if (j > 0) {
				if (_middleOnLeft) {
					scanSpeedStart = _sx20;
					scanSpeedEnd = _sx10;
					uSpeed = _su20;
					vSpeed = _sv20;
					colorSpeedR = _sr20;
					colorSpeedG = _sg20;
					colorSpeedB = _sb20;
				} else {
					scanSpeedStart = _sx10;
					scanSpeedEnd = _sx20;
					uSpeed = _su10;
					vSpeed = _sv10;
					colorSpeedR = _sr10;
					colorSpeedG = _sg10;
					colorSpeedB = _sb10;
				}
				//scanline clipping
				if (i < 0) {
					float tempFloat = -i;
					scanStart += (tempFloat * scanSpeedStart);
					scanEnd += (tempFloat * scanSpeedEnd);
					u += (tempFloat * uSpeed);
					v += (tempFloat * vSpeed);
					colorR += (tempFloat * colorSpeedR);
					colorG += (tempFloat * colorSpeedG);
					colorB += (tempFloat * colorSpeedB);
					i = 0;
				}
				if (j > this._height)
					j = this._height;
				_y = i * this._width;
				for (; i < j; i++) {
					this.RenderShadedScanlineClipped(u, v, (int)scanStart, (int)scanEnd, colorR, colorG, colorB);
					scanStart += scanSpeedStart;
					scanEnd += scanSpeedEnd;
					u += uSpeed;
					v += vSpeed;
					colorR += colorSpeedR;
					colorG += colorSpeedG;
					colorB += colorSpeedB;
					_y += this._width;
				}
			}
			if (j >= this._height)
				return;
			if (_middleOnLeft) {
				//right triangle
				scanStart = _halfX;
				scanEnd = this._vertices[1]._posX;
				u = _halfU;
				v = _halfV;
				colorR = _halfR;
				colorG = _halfG;
				colorB = _halfB;
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx21;
				uSpeed = _su20;
				vSpeed = _sv20;
				colorSpeedR = _sr20;
				colorSpeedG = _sg20;
				colorSpeedB = _sb20;
			} else {
				scanStart = this._vertices[1]._posX;
				u = this._vertices[1]._u;
				v = this._vertices[1]._v;
				colorR = this._vertices[1]._colorR;
				colorG = this._vertices[1]._colorG;
				colorB = this._vertices[1]._colorB;
				scanEnd = _halfX;
				scanSpeedStart = _sx21;
				scanSpeedEnd = _sx20;
				uSpeed = _su21;
				vSpeed = _sv21;
				colorSpeedR = _sr21;
				colorSpeedG = _sg21;
				colorSpeedB = _sb21;
			}
			//scanline clipping
			if (j < 0) {
				float tempFloat = -j;
				scanStart += (tempFloat * scanSpeedStart);
				scanEnd += (tempFloat * scanSpeedEnd);
				u += (tempFloat * uSpeed);
				v += (tempFloat * vSpeed);
				colorR += (tempFloat * colorSpeedR);
				colorG += (tempFloat * colorSpeedG);
				colorB += (tempFloat * colorSpeedB);
				j = 0;
			}
			if (k >= this._height)
				k = this._height - 1;
			_y = j * this._width;
			for (; j <= k; j++) {
				this.RenderShadedScanlineClipped(u, v, (int)scanStart, (int)scanEnd, colorR, colorG, colorB);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				colorR += colorSpeedR;
				colorG += colorSpeedG;
				colorB += colorSpeedB;
				_y += this._width;
			}
		}

		/// <summary>
		/// A left overhang moves u, v and the colour to column 0 with the per-pixel steps; the
		/// packed colour then belongs to the first visible pixel, and _colorBuffer offsets are read
		/// from index 0 there.
		/// </summary>
		private void RenderShadedScanlineClipped(float u, float v, int x0, int x1, float r, float g, float b) {
			if (x0 >= this._width || x1 <= 0) {
				return;
			}
			if (x0 < 0) {
				float tempFloat = -x0;
				u += (tempFloat * _duX);
				v += (tempFloat * _dvX);
				r += (tempFloat * _drX);
				g += (tempFloat * _dgX);
				b += (tempFloat * _dbX);
				x0 = 0;
			}
			if (x1 >= this._width)
				x1 = this._width - 1;
			int count = x1 - x0;
			if (count <= 0)
				return;
			int scanAddress = _y + x0;
			int uv = (((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF);
			int[] texture = _textureData;
			int[] backBuffer = this._buffer;
			int m = 0;
			// Packed once for the clamped start; the _colorBuffer offsets supply the change along
			// the span.
			int color = (((int)r) << 16) + (((int)g) << 8) + (int)b;
			int[] colorBuffer = _colorBuffer;
			for (; count-- >= 0; scanAddress++) {
				backBuffer[scanAddress] = ((colorBuffer[m++] + color) >> 1 & 0x7F7F7F) + ((texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)]) >> 1 & 0x7F7F7F);
				uv += _uvInc;
			}
		}

		/// <summary>
		/// Combines texels with the pixels already in the target according to blendMode, which
		/// picks one of four per-pixel rules in the scanline methods; any other value writes no
		/// pixels.
		/// </summary>
		public void DrawBlendedTriangle(TextureImage texture, TexturedColoredVertex[] vertices, int blendMode) {
			if (!this.SetupTriangle(vertices, FlagTexture))
				return;
			_textureData = texture._buffer;
			if (vertices[0]._posX >= 0 && vertices[1]._posX >= 0 && vertices[2]._posX >= 0 && vertices[0]._posX < this._width && vertices[1]._posX < this._width && vertices[2]._posX < this._width && vertices[0]._posY >= 0 && vertices[1]._posY >= 0 && vertices[2]._posY >= 0 && vertices[0]._posY < this._height && vertices[1]._posY < this._height && vertices[2]._posY < this._height) {
				this.RenderBlendedTriangle(blendMode);
			} else {
				this.RenderBlendedTriangleClipped(blendMode);
			}
		}

		/// <summary>
		/// Same row walk as RenderTexturedTriangle, with the rows named j, k and l and blendMode
		/// passed on to each span.
		/// </summary>
		private void RenderBlendedTriangle(int blendMode) {
			float scanStart = this._vertices[0]._posX;
			float scanEnd = scanStart;
			float u = this._vertices[0]._u;
			float v = this._vertices[0]._v;
			int j = (int) this._vertices[0]._posY;
			int k = (int) this._vertices[1]._posY;
			int l = (int) this._vertices[2]._posY;
			float scanSpeedStart, scanSpeedEnd, uSpeed, vSpeed;
			if (_middleOnLeft) {
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx10;
				uSpeed = _su20;
				vSpeed = _sv20;
			} else {
				scanSpeedStart = _sx10;
				scanSpeedEnd = _sx20;
				uSpeed = _su10;
				vSpeed = _sv10;
			}
			_y = j * this._width;
			for (; j < k; j++) {
				this.RenderBlendedScanline((((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF), (int)scanStart, (int)scanEnd, blendMode);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				_y += this._width;
			}
			if (_middleOnLeft) {
				scanStart = _halfX;
				scanEnd = this._vertices[1]._posX;
				u = _halfU;
				v = _halfV;
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx21;
				uSpeed = _su20;
				vSpeed = _sv20;
			} else {
				scanStart = this._vertices[1]._posX;
				u = this._vertices[1]._u;
				v = this._vertices[1]._v;
				scanEnd = _halfX;
				scanSpeedStart = _sx21;
				scanSpeedEnd = _sx20;
				uSpeed = _su21;
				vSpeed = _sv21;
			}
			_y = k * this._width;
			for (; k <= l; k++) {
				this.RenderBlendedScanline((((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF), (int)scanStart, (int)scanEnd, blendMode);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				_y += this._width;
			}
		}

		/// <summary>
		/// Each mode repeats the texel lookup described at RenderTexturedScanline.
		/// </summary>
		private void RenderBlendedScanline(int uv, int x0, int x1, int blendMode) {
			// Modes 1 to 3 write pixels x0 through x1 inclusive, like RenderTexturedScanline.
			int count = x1 - x0;
			int scanAddress = _y + x0;
			int[] texture = _textureData;
			int[] backBuffer = this._buffer;
			if (blendMode == 1) {
				// Additive
				for (; count-- >= 0; scanAddress++) {
					// Additive blend with saturation. Masking with 0xfefefe clears each channel's
					// lowest bit, so a channel's carry lands in a cleared bit and goes no further;
					// the carries at 0x1010100 become 0xFF masks through overflow - (overflow >>
					// 8). Example: blue 0xC0 + 0x80 = 0x140, overflow 0x100, 0x100 - 0x1 = 0xFF,
					// so blue becomes 0xFF.
					int sum = (backBuffer[scanAddress] & 0xfefefe) + (texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)] & 0xfefefe);
					int overflow = sum & 0x1010100;
					backBuffer[scanAddress] = (overflow - (overflow >> 8)) | sum;
					uv += _uvInc;
				}
				return;
			}
			if (blendMode == 2) {
				// 50% transparency
				for (; count-- >= 0; scanAddress++) {
					// Average of destination and texel: clearing each low bit before the shift
					// keeps it from sliding into the channel below; for example 0x200000 and
					// 0x000040 give 0x100000 + 0x000020 = 0x100020.
					int halfDestination = (backBuffer[scanAddress] & 0xfefefe) >> 1;
					int halfSource = ((texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)] & 0xfefefe) >> 1);
					backBuffer[scanAddress] = halfDestination + halfSource;
					uv += _uvInc;
				}

				return;
			}
			if (blendMode == 3) {
				for (; count-- >= 0; scanAddress++) {
					int destination = backBuffer[scanAddress];
					int source = texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)];
					// By C# precedence this groups as ((((s ^ d) >> 1) ^ ((s >> 1) + (d >> 1))) &
					// 0x80808080L) >> 7, times 255, ANDed with (s + d) + 1. The long mask keeps
					// bit 7 of each byte in 64 bits, >> 7 moves those bits to bit 0 of each byte,
					// and * 255 widens every set bit to 0xFF for that byte.
					backBuffer[scanAddress] = (int) (((((source ^ destination) >> 1 ^ (source >> 1) + (destination >> 1)) & 0x80808080L) >> 7) * 255L & (source + destination) + 1);
					uv += _uvInc;
				}
				return;
			}
			if (blendMode == 4) {
				// Copies texels straight to every second pixel and steps uv twice per write; count
				// = 4 writes offsets 0, 2 and 4 from x0.
				int doubleUvInc = _uvInc + _uvInc;
				for (; count >= 0; count -= 2) {
					backBuffer[scanAddress] = texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)];
					uv += doubleUvInc;
					scanAddress += 2;
				}
			}
		}

		/// <summary>
		/// Clipped counterpart of RenderBlendedTriangle; the temp values hold the per-row edge and
		/// u/v steps.
		/// </summary>
		private void RenderBlendedTriangleClipped(int blendMode) {
			float scanStart = this._vertices[0]._posX;
			float scanEnd = scanStart;
			float u = this._vertices[0]._u;
			float v = this._vertices[0]._v;
			int j = (int) this._vertices[0]._posY;
			int k = (int) this._vertices[1]._posY;
			int l = (int) this._vertices[2]._posY;
			float tempStart, tempEnd, tempU, tempV;
			if (k > 0) {
				if (_middleOnLeft) {
					tempStart = _sx20;
					tempEnd = _sx10;
					tempU = _su20;
					tempV = _sv20;
				} else {
					tempStart = _sx10;
					tempEnd = _sx20;
					tempU = _su10;
					tempV = _sv10;
				}
				//scanline clipping
				if (j < 0) {
					float tempFloat = -j;
					scanStart += (tempFloat * tempStart);
					scanEnd += (tempFloat * tempEnd);
					u += (tempFloat * tempU);
					v += (tempFloat * tempV);
					j = 0;
				}
				if (k > this._height)
					k = this._height;
				_y = j * this._width;
				for (; j < k; j++) {
					this.RenderBlendedScanlineClipped(u, v, (int)scanStart, (int)scanEnd, blendMode);
					scanStart += tempStart;
					scanEnd += tempEnd;
					u += tempU;
					v += tempV;
					_y += this._width;
				}
			}
			if (k >= this._height)
				return;
			if (_middleOnLeft) {
				//right triangle
				scanStart = _halfX;
				scanEnd = this._vertices[1]._posX;
				u = _halfU;
				v = _halfV;
				tempStart = _sx20;
				tempEnd = _sx21;
				tempU = _su20;
				tempV = _sv20;
			} else {
				scanStart = this._vertices[1]._posX;
				u = this._vertices[1]._u;
				v = this._vertices[1]._v;
				scanEnd = _halfX;
				tempStart = _sx21;
				tempEnd = _sx20;
				tempU = _su21;
				tempV = _sv21;
			}
			//scanline clipping
			if (k < 0) {
				float tempFloat = -k;
				scanStart += (tempFloat * tempStart);
				scanEnd += (tempFloat * tempEnd);
				u += (tempFloat * tempU);
				v += (tempFloat * tempV);
				k = 0;
			}
			if (l >= this._height)
				l = this._height - 1;
			_y = k * this._width;
			for (; k <= l; k++) {
				this.RenderBlendedScanlineClipped(u, v, (int)scanStart, (int)scanEnd, blendMode);
				scanStart += tempStart;
				scanEnd += tempEnd;
				u += tempU;
				v += tempV;
				_y += this._width;
			}
		}

		/// <summary>
		/// Clamps the span like RenderTexturedScanlineClipped, then applies the same four blend
		/// rules as RenderBlendedScanline from the clamped start.
		/// </summary>
		private void RenderBlendedScanlineClipped(float u, float v, int x0, int x1, int blendMode) {
			if (x0 >= this._width || x1 <= 0) {
				return;
			}
			if (x0 < 0) {
				float tempFloat = -x0;
				u += (tempFloat * _duX);
				v += (tempFloat * _dvX);
				x0 = 0;
			}
			if (x1 >= this._width) {
				x1 = this._width - 1;
			}
			int count = x1 - x0;
			if (count <= 0) {
				return;
			}
			int scanAddress = _y + x0;
			int uv = (((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF);
			int[] texture = _textureData;
			int[] backBuffer = this._buffer;
			if (blendMode == 1) {
				// Additive
				for (; count-- >= 0; scanAddress++) {
					int sum = (backBuffer[scanAddress] & 0xfefefe) + ((texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)]) & 0xfefefe);
					int overflow = sum & 0x1010100;
					backBuffer[scanAddress] = (overflow - (overflow >> 8)) | sum;
					uv += _uvInc;
				}
				return;
			}
			if (blendMode == 2) {
				for (; count-- >= 0; scanAddress++) {
					int halfDestination = (backBuffer[scanAddress] & 0xfefefe) >> 1;
					int halfSource = ((texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)]) & 0xfefefe) >> 1;
					backBuffer[scanAddress] = halfDestination + halfSource;
					uv += _uvInc;
				}
				return;
			}
			if (blendMode == 3) {
				for (; count-- >= 0; scanAddress++) {
					int destination = backBuffer[scanAddress];
					int source = texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)];
					backBuffer[scanAddress] = (int) (((((source ^ destination) >> 1 ^ (source >> 1) + (destination >> 1)) & 0x80808080L) >> 7) * 255L & (source + destination) + 1);
					uv += _uvInc;
				}
				return;
			}
			if (blendMode == 4) {
				int doubleUvInc = _uvInc + _uvInc;
				for (; count >= 0; count -= 2) {
					backBuffer[scanAddress] = texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)];
					uv += doubleUvInc;
					scanAddress += 2;
				}
			}
		}

		/// <summary>
		/// Mixes the texture with one colour for the whole triangle, the mean of the three vertex
		/// colours; no colour slopes are needed, so setup runs without the colour flag.
		/// </summary>
		public void DrawFlatTriangle(TextureImage texture, TexturedColoredVertex[] vertices) {
			if (!this.SetupTriangle(vertices, FlagTexture))
				return;
			_textureData = texture._buffer;
			if (vertices[0]._posX >= 0 && vertices[1]._posX >= 0 && vertices[2]._posX >= 0 && vertices[0]._posX < this._width && vertices[1]._posX < this._width && vertices[2]._posX < this._width && vertices[0]._posY >= 0 && vertices[1]._posY >= 0 && vertices[2]._posY >= 0 && vertices[0]._posY < this._height && vertices[1]._posY < this._height && vertices[2]._posY < this._height) {
				this.RenderFlatTriangle();
			} else {
				this.RenderFlatTriangleClipped();
			}
		}

		private void RenderFlatTriangle() {
			float scanStart = this._vertices[0]._posX;
			float scanEnd = scanStart;
			float u = this._vertices[0]._u;
			float v = this._vertices[0]._v;
			int i = (int) this._vertices[0]._posY;
			int j = (int) this._vertices[1]._posY;
			int k = (int) this._vertices[2]._posY;
			// Each channel is averaged over the three vertices and truncated before packing; for
			// example reds 30, 60, 90 give 60 (0x3C), which the next line halves to 0x1E.
			int color = (((int)((this._vertices[0]._colorR + this._vertices[1]._colorR + this._vertices[2]._colorR) / 3f)) << 16) + (((int)((this._vertices[0]._colorG + this._vertices[1]._colorG + this._vertices[2]._colorG) / 3f)) << 8) + (int)((this._vertices[0]._colorB + this._vertices[1]._colorB + this._vertices[2]._colorB) / 3f);
			color = (color >> 1) & 0x7F7F7F;//to handle saturation
			float tempStart, tempEnd, tempU, tempV;
			if (_middleOnLeft) {
				tempStart = _sx20;
				tempEnd = _sx10;
				tempU = _su20;
				tempV = _sv20;
			} else {
				tempStart = _sx10;
				tempEnd = _sx20;
				tempU = _su10;
				tempV = _sv10;
			}
			_y = i * this._width;
			for (; i < j; i++) {
				this.RenderFlatScanline((((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF), (int)scanStart, (int)scanEnd, color);
				scanStart += tempStart;
				scanEnd += tempEnd;
				u += tempU;
				v += tempV;
				_y += this._width;
			}
			if (_middleOnLeft) {
				scanStart = _halfX;
				scanEnd = this._vertices[1]._posX;
				u = _halfU;
				v = _halfV;
				tempStart = _sx20;
				tempEnd = _sx21;
				tempU = _su20;
				tempV = _sv20;
			} else {
				scanStart = this._vertices[1]._posX;
				u = this._vertices[1]._u;
				v = this._vertices[1]._v;
				scanEnd = _halfX;
				tempStart = _sx21;
				tempEnd = _sx20;
				tempU = _su21;
				tempV = _sv21;
			}
			_y = j * this._width;
			for (; j <= k; j++) {
				this.RenderFlatScanline((((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF), (int)scanStart, (int)scanEnd, color);
				scanStart += tempStart;
				scanEnd += tempEnd;
				u += tempU;
				v += tempV;
				_y += this._width;
			}
		}

		/// <summary>
		/// Each pixel is half the texel plus the pre-halved flat colour; both halves are at most
		/// 0x7F per channel, so their sum stays inside its channel.
		/// </summary>
		private void RenderFlatScanline(int uv, int x0, int x1, int color) {
			int count = x1 - x0;
			int scanAddress = _y + x0;
			int[] texture = _textureData;
			int[] backBuffer = this._buffer;
			for (; count-- >= 0; scanAddress++) {
				backBuffer[scanAddress] = ((texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)]) >> 1 & 0x7F7F7F) + color;
				uv += _uvInc;
			}
		}

		/// <summary>
		/// Clipped counterpart of RenderFlatTriangle; the flat colour is the same for every row, so
		/// only x, u and v are advanced when rows are skipped.
		/// </summary>
		private void RenderFlatTriangleClipped() {
			float scanStart = this._vertices[0]._posX;
			float scanEnd = scanStart;
			float u = this._vertices[0]._u;
			float v = this._vertices[0]._v;
			int i = (int) this._vertices[0]._posY;
			int j = (int) this._vertices[1]._posY;
			int k = (int) this._vertices[2]._posY;
			//we save a lot of multiplications in the following loop (and we compute the mean of the color per vertexs)
			int color = (((int)((this._vertices[0]._colorR + this._vertices[1]._colorR + this._vertices[2]._colorR) / 3f)) << 16) + (((int)((this._vertices[0]._colorG + this._vertices[1]._colorG + this._vertices[2]._colorG) / 3f)) << 8) + (int)((this._vertices[0]._colorB + this._vertices[1]._colorB + this._vertices[2]._colorB) / 3f);
			color = (color >> 1) & 0x7F7F7F;//to handle saturation
			float scanSpeedStart, scanSpeedEnd, uSpeed, vSpeed;
			if (j > 0) {
				if (_middleOnLeft) {
					scanSpeedStart = _sx20;
					scanSpeedEnd = _sx10;
					uSpeed = _su20;
					vSpeed = _sv20;
				} else {
					scanSpeedStart = _sx10;
					scanSpeedEnd = _sx20;
					uSpeed = _su10;
					vSpeed = _sv10;
				}
				//scanline clipping
				if (i < 0) {
					float tempFloat = -i;
					scanStart += (tempFloat * scanSpeedStart);
					scanEnd += (tempFloat * scanSpeedEnd);
					u += (tempFloat * uSpeed);
					v += (tempFloat * vSpeed);
					i = 0;
				}
				if (j > this._height)
					j = this._height;
				_y = i * this._width;
				for (; i < j; i++) {
					this.RenderFlatScanlineClipped(u, v, (int)scanStart, (int)scanEnd, color);
					scanStart += scanSpeedStart;
					scanEnd += scanSpeedEnd;
					u += uSpeed;
					v += vSpeed;
					_y += this._width;
				}
			}
			if (j >= this._height)
				return;
			if (_middleOnLeft) {
				//right triangle
				scanStart = _halfX;
				scanEnd = this._vertices[1]._posX;
				u = _halfU;
				v = _halfV;
				scanSpeedStart = _sx20;
				scanSpeedEnd = _sx21;
				uSpeed = _su20;
				vSpeed = _sv20;
			} else {
				scanStart = this._vertices[1]._posX;
				u = this._vertices[1]._u;
				v = this._vertices[1]._v;
				scanEnd = _halfX;
				scanSpeedStart = _sx21;
				scanSpeedEnd = _sx20;
				uSpeed = _su21;
				vSpeed = _sv21;
			}
			//scanline clipping
			if (j < 0) {
				float tempFloat = -j;
				scanStart += (tempFloat * scanSpeedStart);
				scanEnd += (tempFloat * scanSpeedEnd);
				u += (tempFloat * uSpeed);
				v += (tempFloat * vSpeed);
				j = 0;
			}
			if (k >= this._height)
				k = this._height - 1;
			_y = j * this._width;
			for (; j <= k; j++) {
				this.RenderFlatScanlineClipped(u, v, (int)scanStart, (int)scanEnd, color);
				scanStart += scanSpeedStart;
				scanEnd += scanSpeedEnd;
				u += uSpeed;
				v += vSpeed;
				_y += this._width;
			}
		}

		/// <summary>
		/// Clamped version of RenderFlatScanline; a left overhang moves only u and v, because the
		/// colour does not change along the span.
		/// </summary>
		private void RenderFlatScanlineClipped(float u, float v, int x0, int x1, int color) {
			if (x0 >= this._width || x1 <= 0) {
				return;
			}
			if (x0 < 0) {
				float tempFloat = -x0;
				u += (tempFloat * _duX);
				v += (tempFloat * _dvX);
				x0 = 0;
			}
			if (x1 >= this._width)
				x1 = this._width - 1;
			int count = x1 - x0;
			if (count <= 0)
				return;
			int scanAddress = _y + x0;
			int uv = (((int)(u * 256) & 0xFFFF) << 16) + ((int)(v * 256) & 0xFFFF);
			int[] texture = _textureData;
			int[] backBuffer = this._buffer;
			for (; count-- >= 0; scanAddress++) {
				backBuffer[scanAddress] = ((texture[(uv & 0xFF00) + ((uv >> 24) & 0xFF)]) >> 1 & 0x7F7F7F) + color;
				uv += _uvInc;
			}
		}
	}
}
