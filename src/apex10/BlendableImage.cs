/*
 * Fills a run of consecutive pixels in a RenderBackBuffer's _imageBuffer from one of three
 * sources: a flat colour, a true-colour ImagePixelBuffer, or a PalettedImage read through its
 * palette. One of the three Init methods must be called first. It sets the source, the run
 * (_start, _pixelCount), the packed texture coordinate and its per-pixel step, and the blend mode.
 * RenderToBuffer then reads that state. Mix averages source and destination, and Additive adds
 * them with each colour channel clamped at 0xFF.
 */
using System;

namespace GarvoVan.apex10 {

	public class BlendableImage {

		public enum RenderMode { Mix = 1, Additive = 2 }

		protected PalettedImage _palettedImage;
		protected ImagePixelBuffer _image;
		protected int _start;
		protected int _pixelCount;
		/// <summary>
		/// Packs both texture coordinates in one int. The column sits in the top byte. The row,
		/// already multiplied by the image width, sits in bits 8–15 for 256-wide images or bits
		/// 7–13 for 128-wide ones.
		/// </summary>
		protected int _uv;
		/// <summary>
		/// Added to the packed coordinate once per pixel, so one addition steps column and row
		/// together.
		/// </summary>
		protected int _uvInc;
		protected RenderMode _renderMode;
		/// <summary>
		/// Read only when both image references are null; InitImage and InitPalettedImage leave it
		/// unchanged.
		/// </summary>
		protected int _flatColor;

		public BlendableImage() { }

		public void InitImage(ImagePixelBuffer image, int start, int pixelCount, int uv, int uvInc, RenderMode renderMode) {
			_image = image;
			// Clearing the paletted reference makes RenderToBuffer take the true-colour branch.
			_palettedImage = null;
			_start = start;
			_pixelCount = pixelCount;
			_uv = uv;
			_uvInc = uvInc;
			_renderMode = renderMode;
		}

		public void InitPalettedImage(PalettedImage palettedImage, int start, int pixelCount, int uv, int uvInc, RenderMode renderMode) {
			_palettedImage = palettedImage;
			// Clearing the true-colour reference makes RenderToBuffer take the paletted branch.
			_image = null;
			_start = start;
			_pixelCount = pixelCount;
			_uv = uv;
			_uvInc = uvInc;
			_renderMode = renderMode;
		}

		/// <summary>
		/// Clearing both image references is what makes RenderToBuffer take the flat-colour path.
		/// The texture coordinate fields are left as they were and are not read on that path.
		/// </summary>
		public void InitBlankImage(int start, int pixelCount, int color, RenderMode renderMode) {
			_image = null;
			_palettedImage = null;
			_start = start;
			_pixelCount = pixelCount;
			_flatColor = color;
			_renderMode = renderMode;
		}

		/// <summary>
		/// Writes pixels _start to _start + _pixelCount - 1, and a count of zero or less writes
		/// nothing. It steps local copies, so _uv is not advanced and a repeated call draws the
		/// same span. Texture sources draw only when their width is 256 or 128; any other width
		/// returns without writing. On a fresh instance both images are null and _renderMode is 0,
		/// so the call takes the flat branch's default case and logs.
		/// </summary>
		public void RenderToBuffer(RenderBackBuffer buffer) {
			int start = _start;
			int pixelEnd = start + _pixelCount;
			int uv = _uv;
			int duv = _uvInc;

			ImagePixelBuffer image = _image;
			PalettedImage palImage = _palettedImage;
			if(image == null && palImage == null) {
				int flatColor = _flatColor;
				switch(_renderMode) {
					case RenderMode.Mix:
						for(; start < pixelEnd; start++) {
							int p = buffer._imageBuffer[start];
							// 0xFEFEFEFE clears the low bit of every byte, so the shift by one
							// cannot move a bit into the byte below. The two halves then add to at
							// most 0xFE per byte with no carry; channels 0x80 and 0x40 give 0x40 +
							// 0x20 = 0x60. The casts to long keep the top byte's shift unsigned.
							buffer._imageBuffer[start] = (int)(((((long)(uint)flatColor & 4278124286L) >> 1) + (((long)(uint)p & 4278124286L) >> 1)));
						}
						return;
					case RenderMode.Additive:
						// Masking drops the top byte and each channel's low bit. Because the green
						// and red low bits start at zero, bits 8 and 16 of the sum hold only the
						// carry from the channel below.
						int addingColor = flatColor & 0xfefefe;
						for(; start < pixelEnd; start++) {
							int sum = (buffer._imageBuffer[start] & 0xfefefe) + addingColor;
							// carry keeps only the carry bits out of blue, green and red. Subtracting
							// carry >> 8 turns each carry into 0xFF across the channel that
							// overflowed, so the OR saturates it at 0xFF. For example, 0xFE + 0x02
							// = 0x100, which becomes 0xFF.
							int carry = sum & 0x1010100;
							buffer._imageBuffer[start] = (carry - (carry >> 8)) | sum;
						}
						return;
					default:
						// Reached only for a RenderMode value other than Mix or Additive, such as
						// 0.
						Console.WriteLine($"{("Unsupported render mode (" + _renderMode + ") at : " + this)}");
						return;
				}
			} else if(image != null) {
				if(image._width == 256) {
					switch(_renderMode) {
						case RenderMode.Mix:
							for(; start < pixelEnd; start++) {
								int p = buffer._imageBuffer[start];
								// uv & 65280 (0xFF00) is the row times 256, and uv >> 24 & 255 is
								// the column, so both wrap at 256 and _pixels needs 65536 entries.
								// For uv = 0x05000300, row 3 gives 768 and column 5 gives index
								// 773.
								int texel = image._pixels[(uv & 65280) + (uv >> 24 & 255)];
								buffer._imageBuffer[start] = (int)(((((long)(uint)texel & 4278124286L) >> 1) + (((long)(uint)p & 4278124286L) >> 1)));
								uv += duv;
							}
							return;
						case RenderMode.Additive:
							for(; start < pixelEnd; start++) {
								// The same saturating add as the flat case, with the masked texel
								// in place of the fixed colour.
								int sum = (buffer._imageBuffer[start] & 0xfefefe) + (image._pixels[(uv & 65280) + (uv >> 24 & 255)] & 0xfefefe);
								int carry = sum & 0x1010100;
								buffer._imageBuffer[start] = (carry - (carry >> 8)) | sum;
								uv += duv;
							}
							return;
						default:
							Console.WriteLine($"{("Unsupported render mode (" + _renderMode + ") at : " + this)}");
							return;
					}
				} else if(image._width == 128) {
					switch(_renderMode) {
						case RenderMode.Mix:
							for(; start < pixelEnd; start++) {
								int p = buffer._imageBuffer[start];
								// uv & 16256 (0x3F80) keeps bits 7–13, the row times 128, and the
								// column is masked to 0–127. Both wrap at 128, so _pixels needs
								// 16384 entries.
								int texel = image._pixels[(uv & 16256) + (uv >> 24 & 127)];
								buffer._imageBuffer[start] = (int)(((((long)(uint)texel & 4278124286L) >> 1) + (((long)(uint)p & 4278124286L) >> 1)));
								uv += duv;
							}
							return;
						case RenderMode.Additive:
							for(; start < pixelEnd; start++) {
								int sum = (buffer._imageBuffer[start] & 0xfefefe) + (image._pixels[(uv & 16256) + (uv >> 24 & 127)] & 0xfefefe);
								int carry = sum & 0x1010100;
								buffer._imageBuffer[start] = (carry - (carry >> 8)) | sum;
								uv += duv;
							}
							return;
						default:
							Console.WriteLine($"{("Unsupported render mode (" + _renderMode + ") at : " + this)}");
							return;
					}
				}
			} else if(palImage != null) {
				if(palImage._width == 256) {
					switch(_renderMode) {
						case RenderMode.Mix:
							for(; start < pixelEnd; start++) {
								int p = buffer._imageBuffer[start];
								// The byte from _buffer is masked with 0xff so the palette index
								// stays in 0–255. The palette entry is then blended like a
								// true-colour texel.
								int texel = palImage._palette[palImage._buffer[(uv & 65280) + (uv >> 24 & 255)] & 0xff];
								buffer._imageBuffer[start] = (int)(((((long)(uint)texel & 4278124286L) >> 1) + (((long)(uint)p & 4278124286L) >> 1)));
								uv += duv;
							}
							return;
						case RenderMode.Additive:
							for(; start < pixelEnd; start++) {
								int sum = (buffer._imageBuffer[start] & 0xfefefe) + (palImage._palette[palImage._buffer[(uv & 65280) + (uv >> 24 & 255)] & 0xff] & 0xfefefe);
								int carry = sum & 0x1010100;
								buffer._imageBuffer[start] = (carry - (carry >> 8)) | sum;
								uv += duv;
							}
							return;
						default:
							Console.WriteLine($"{("Unsupported render mode (" + _renderMode + ") at : " + this)}");
							return;
					}
				} else if(palImage._width == 128) {
					switch(_renderMode) {
						case RenderMode.Mix:
							for(; start < pixelEnd; start++) {
								int p = buffer._imageBuffer[start];
								int texel = palImage._palette[palImage._buffer[(uv & 16256) + (uv >> 24 & 127)] & 0xff];
								buffer._imageBuffer[start] = (int)(((((long)(uint)texel & 4278124286L) >> 1) + (((long)(uint)p & 4278124286L) >> 1)));
								uv += duv;
							}
							return;
						case RenderMode.Additive:
							for(; start < pixelEnd; start++) {
								int sum = (buffer._imageBuffer[start] & 0xfefefe) + (palImage._palette[palImage._buffer[(uv & 16256) + (uv >> 24 & 127)] & 0xff] & 0xfefefe);
								int carry = sum & 0x1010100;
								buffer._imageBuffer[start] = (carry - (carry >> 8)) | sum;
								uv += duv;
							}
							return;
						default:
							Console.WriteLine($"{("Unsupported render mode (" + _renderMode + ") at : " + this)}");
							return;
					}
				}
			}
		}
	}
}
