/*
 * Draws run-length coded BlendSource images into a RenderBackBuffer in three ways: plain
 * overwrite, a 50/50 per-channel average, and a per-channel add that clamps at 0xFF. All three
 * share one clipping and decoding path. Horizontal clipping is worked out in source columns (skipX
 * up to endX) and vertical clipping in destination rows. For each row, runs left of skipX are
 * consumed without drawing, the run that crosses skipX is finished, and whole runs are then
 * decoded until column reaches endX. Only the per-pixel write differs between the methods.
 */
using System;
using GarvoVan.apex10;

namespace GarvoVan.apex
{
	/// <summary>
	/// Draws sources stored as rows of runs. A count below zero is followed by one color repeated
	/// that many times, where color 0 means skip those pixels. A count of zero or more is followed
	/// by that many literal pixels. The row start table (_rowStarts) gives each row's index into the
	/// run data.
	/// </summary>
	public class ImageBlendLibrary
	{
		/// <summary>
		/// Writes visible source pixels straight over the destination. Zero-color repeat runs leave
		/// the destination untouched, but literal pixels of value 0 are still written.
		/// </summary>
		public static void BlendCopy(BlendSource input, RenderBackBuffer output, int x, int y)
		{
			if (x >= output._imagePixelBuffer._width || y >= output._imagePixelBuffer._height || x + input._width < 0 || y + input._height < 0)
			{
				return;
			}
			int[] dest = output._imageBuffer;
			int[] data = input._runData;
			if (x > 0 && x + input._width < output._imagePixelBuffer._width && y > 0 && y + input._height < output._imagePixelBuffer._height)
			{
				return;
			}
			int destX;
			int skipX;
			// skipX counts the source columns hidden past the left edge, and destX is where the
			// first visible column lands.
			if (x < 0)
			{
				destX = 0;
				skipX = -x;
			}
			else
			{
				destX = x;
				skipX = 0;
			}
			int endX;
			// endX is the exclusive source column where a row stops. Example with a 400-wide
			// buffer and a 100-wide source: at x = 350, endX = 400 - 350 = 50; at x = -30, skipX =
			// 30 and endX = 100 + 30 = 130, which the clamp below cuts back to 100.
			if (x + input._width >= output._imagePixelBuffer._width)
			{
				endX = output._imagePixelBuffer._width - destX + skipX;
			}
			else
			{
				endX = input._width + skipX;
			}
			endX = Math.Min(endX, input._width);
			int destY;
			int srcRow;
			// Rows above the top edge are dropped by starting at source row -y. The endY below is
			// an exclusive destination row, not a source row.
			if (y < 0)
			{
				destY = 0;
				srcRow = -y;
			}
			else
			{
				destY = y;
				srcRow = 0;
			}
			int endY;
			if (y + input._height >= output._imagePixelBuffer._height)
			{
				endY = output._imagePixelBuffer._height;
			}
			else
			{
				endY = y + input._height;
			}
			while (destY < endY)
			{
				// Each row starts again from the row start table, so the undrawn tail of a run cut
				// at endX on the previous row never needs to be consumed.
				int srcIndex = input._rowStarts[srcRow];
				int column = 0;
				int destIndex = destY * output._imagePixelBuffer._width + destX;
				int run = 0;
				// A run that ends at or before skipX is skipped whole: one color word for a repeat
				// run, runSize words for literals. A run that crosses skipX is cut. Example:
				// column 20, skipX 30 and a literal run of 15 leave run = 5, with srcIndex moved
				// past the 10 hidden literals. A repeat run of -15 leaves run = -5, with srcIndex
				// still on its color word.
				while (column < skipX)
				{
					run = data[srcIndex++];
					int runSize = Math.Abs(run);
					if (column + runSize <= skipX)
					{
						column += runSize;
						if (run < 0)
						{
							srcIndex++;
						}
						else
						{
							srcIndex += runSize;
						}
						run = 0;
					}
					else
					{
						if (run < 0)
						{
							run += skipX - column;
						}
						else
						{
							run -= skipX - column;
							srcIndex += skipX - column;
						}
						column = skipX;
					}
				}
				// run is 0 here when skipX is 0 or when the last skipped run ended exactly on
				// skipX.
				if (run != 0)
				{
					if (run < 0)
					{
						int runColor = data[srcIndex++];
						if (runColor == 0)
						{
							// run is negative, so subtracting it moves destIndex and column
							// forward by the remaining count. If column passes endX, the row
							// simply ends.
							destIndex -= run;
							column -= run;
						}
						else
						{
							while (run < 0 && column < endX)
							{
								dest[destIndex++] = runColor;
								column++;
								run++;
							}
						}
					}
					else
					{
						while (run > 0 && column < endX)
						{
							dest[destIndex++] = data[srcIndex++];
							column++;
							run--;
						}
					}
				}
				// Both pixel loops below also stop at endX, so a run crossing the right edge is
				// drawn only up to that edge.
				while (column < endX)
				{
					int length = data[srcIndex++];
					if (length < 0)
					{
						int color = data[srcIndex++];
						if (color == 0)
						{
							destIndex -= length;
							column -= length;
							continue;
						}
						while (length < 0 && column < endX)
						{
							dest[destIndex++] = color;
							column++;
							length++;
						}
					}
					else
					{
						while (length > 0 && column < endX)
						{
							dest[destIndex++] = data[srcIndex++];
							column++;
							length--;
						}
					}
				}
				srcRow++;
				destY++;
			}
		}

		/// <summary>
		/// Shifting each value right by one and masking it with 8355711 (0x7F7F7F) keeps bits from
		/// crossing between channels, and adding the two halves gives the average. Example:
		/// channels 0xFF and 0x01 give 0x7F + 0x00 = 0x7F. The low bit of each channel is lost, and
		/// every written result has a top byte of 0.
		/// </summary>
		public static void BlendAverage(BlendSource input, RenderBackBuffer output, int x, int y)
		{
			if (x >= output._imagePixelBuffer._width || y >= output._imagePixelBuffer._height || x + input._width < 0 || y + input._height < 0)
			{
				return;
			}
			int[] dest = output._imageBuffer;
			int[] data = input._runData;
			if (x > 0 && x + input._width < output._imagePixelBuffer._width && y > 0 && y + input._height < output._imagePixelBuffer._height)
			{
				return;
			}
			int destX;
			int skipX;
			if (x < 0)
			{
				destX = 0;
				skipX = -x;
			}
			else
			{
				destX = x;
				skipX = 0;
			}
			int endX;
			if (x + input._width >= output._imagePixelBuffer._width)
			{
				endX = output._imagePixelBuffer._width - destX + skipX;
			}
			else
			{
				endX = input._width + skipX;
			}
			endX = Math.Min(endX, input._width);
			int destY;
			int srcRow;
			if (y < 0)
			{
				destY = 0;
				srcRow = -y;
			}
			else
			{
				destY = y;
				srcRow = 0;
			}
			int endY;
			if (y + input._height >= output._imagePixelBuffer._height)
			{
				endY = output._imagePixelBuffer._height;
			}
			else
			{
				endY = y + input._height;
			}
			while (destY < endY)
			{
				int srcIndex = input._rowStarts[srcRow];
				int column = 0;
				int destIndex = destY * output._imagePixelBuffer._width + destX;
				int run = 0;
				while (column < skipX)
				{
					run = data[srcIndex++];
					int runSize = Math.Abs(run);
					if (column + runSize <= skipX)
					{
						column += runSize;
						if (run < 0)
						{
							srcIndex++;
						}
						else
						{
							srcIndex += runSize;
						}
						run = 0;
					}
					else
					{
						if (run < 0)
						{
							run += skipX - column;
						}
						else
						{
							run -= skipX - column;
							srcIndex += skipX - column;
						}
						column = skipX;
					}
				}
				if (run != 0)
				{
					if (run < 0)
					{
						int runColor = data[srcIndex++];
						if (runColor == 0)
						{
							destIndex -= run;
							column -= run;
						}
						else
						{
							while (run < 0 && column < endX)
							{
								int blended = (runColor >> 1 & 8355711) + (dest[destIndex] >> 1 & 8355711);
								dest[destIndex++] = blended;
								column++;
								run++;
							}
						}
					}
					else
					{
						while (run > 0 && column < endX)
						{
							int blended = (data[srcIndex++] >> 1 & 8355711) + (dest[destIndex] >> 1 & 8355711);
							// Only in this path is a blended result of 0 not written; the
							// destination pixel keeps its value.
							if (blended != 0)
							{
								dest[destIndex++] = blended;
							}
							else
							{
								destIndex++;
							}
							column++;
							run--;
						}
					}
				}
				while (column < endX)
				{
					int length = data[srcIndex++];
					if (length < 0)
					{
						int color = data[srcIndex++];
						if (color != 0)
						{
							while (length < 0 && column < endX)
							{
								int blended = (color >> 1 & 8355711) + (dest[destIndex] >> 1 & 8355711);
								dest[destIndex++] = blended;
								column++;
								length++;
							}
						}
						else
						{
							destIndex -= length;
							column -= length;
						}
					}
					else
					{
						while (length > 0 && column < endX)
						{
							int blended = (data[srcIndex++] >> 1 & 8355711) + (dest[destIndex] >> 1 & 8355711);
							dest[destIndex++] = blended;
							column++;
							length--;
						}
					}
				}
				srcRow++;
				destY++;
			}
		}

		/// <summary>
		/// Adds source to destination per channel with whole-word integer operations, clamping each
		/// channel at 0xFF. Zero-color repeat runs are skipped; literal pixels are always added.
		/// </summary>
		public static void BlendAddSaturated(BlendSource input, RenderBackBuffer output, int x, int y)
		{
			if (x >= output._imagePixelBuffer._width || y >= output._imagePixelBuffer._height || x + input._width < 0 || y + input._height < 0)
			{
				return;
			}
			int[] dest = output._imageBuffer;
			int[] data = input._runData;
			if (x > 0 && x + input._width < output._imagePixelBuffer._width && y > 0 && y + input._height < output._imagePixelBuffer._height)
			{
				return;
			}
			int destX;
			int skipX;
			if (x < 0)
			{
				destX = 0;
				skipX = -x;
			}
			else
			{
				destX = x;
				skipX = 0;
			}
			int endX;
			if (x + input._width >= output._imagePixelBuffer._width)
			{
				endX = output._imagePixelBuffer._width - destX + skipX;
			}
			else
			{
				endX = input._width + skipX;
			}
			endX = Math.Min(endX, input._width);
			int destY;
			int srcRow;
			if (y < 0)
			{
				destY = 0;
				srcRow = -y;
			}
			else
			{
				destY = y;
				srcRow = 0;
			}
			int endY;
			if (y + input._height >= output._imagePixelBuffer._height)
			{
				endY = output._imagePixelBuffer._height;
			}
			else
			{
				endY = y + input._height;
			}
			while (destY < endY)
			{
				int srcIndex = input._rowStarts[srcRow];
				int column = 0;
				int destIndex = destY * output._imagePixelBuffer._width + destX;
				int run = 0;
				while (column < skipX)
				{
					run = data[srcIndex++];
					int runSize = Math.Abs(run);
					if (column + runSize <= skipX)
					{
						column += runSize;
						if (run < 0)
						{
							srcIndex++;
						}
						else
						{
							srcIndex += runSize;
						}
						run = 0;
					}
					else
					{
						if (run < 0)
						{
							run += skipX - column;
						}
						else
						{
							run -= skipX - column;
							srcIndex += skipX - column;
						}
						column = skipX;
					}
				}
				if (run != 0)
				{
					if (run < 0)
					{
						int runColor = data[srcIndex++];
						if (runColor == 0)
						{
							destIndex -= run;
							column -= run;
						}
						else
						{
							// Masking with 16711422 (0xFEFEFE) clears each channel's low bit. Two
							// channels of at most 0xFE sum to at most 0x1FC, and the carry lands
							// in the cleared low bit of the channel above.
							runColor &= 16711422;
							while (run < 0 && column < endX)
							{
								int sum = (dest[destIndex] & 16711422) + runColor;
								// overflow keeps only the carry bits at positions 8, 16 and 24.
								// overflow - (overflow >> 8) turns each carry into 0xFF over the
								// channel below it, and the OR clamps that channel. Example for
								// blue: 0xC0 + 0x80 = 0x140, giving overflow 0x100 and 0x100 - 0x1
								// = 0xFF, so 0x140 | 0xFF sets blue to 0xFF.
								int overflow = sum & 16843008;
								dest[destIndex++] = (overflow - (overflow >> 8) | sum);
								run++;
								column++;
							}
						}
					}
					else
					{
						while (run > 0 && column < endX)
						{
							int sum = (data[srcIndex++] & 16711422) + (dest[destIndex] & 16711422);
							int overflow = sum & 16843008;
							dest[destIndex++] = (overflow - (overflow >> 8) | sum);
							run--;
							column++;
						}
					}
				}
				while (column < endX)
				{
					int length = data[srcIndex++];
					if (length < 0)
					{
						int color = data[srcIndex++];
						if (color != 0)
						{
							color &= 16711422;
							while (length < 0 && column < endX)
							{
								int sum = (dest[destIndex] & 16711422) + color;
								int overflow = sum & 16843008;
								dest[destIndex++] = (overflow - (overflow >> 8) | sum);
								length++;
								column++;
							}
						}
						else
						{
							destIndex -= length;
							column -= length;
						}
					}
					else
					{
						while (length > 0 && column < endX)
						{
							int sum = (data[srcIndex++] & 16711422) + (dest[destIndex] & 16711422);
							int overflow = sum & 16843008;
							dest[destIndex++] = (overflow - (overflow >> 8) | sum);
							length--;
							column++;
						}
					}
				}
				srcRow++;
				destY++;
			}
		}
	}
}
