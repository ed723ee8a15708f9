/*
 * Builds a 256-entry palette that runs linearly from startColor at index 0 towards endColor at
 * index 255. Each 8-bit channel steps by its difference divided by 255 and is truncated to int,
 * and the top bytes are ignored.
 */
namespace GarvoVan.apex10 {
	public class GradientPalette {
		public int[] Palette;

		public GradientPalette(int startColor, int endColor) {
			Palette = new int[256];
			float stepRed = (float)((endColor & 16711680) - (startColor & 16711680) >> 16) / 255F;
			float stepGreen = (float)((endColor & 65280) - (startColor & 65280) >> 8) / 255F;
			float stepBlue = (float)((endColor & 255) - (startColor & 255)) / 255F;
			float red = (float)((startColor & 16711680) >> 16);
			float green = (float)((startColor & 65280) >> 8);
			float blue = (float)(startColor & 255);
			for(int k = 0; k < 256; k++) {
				Palette[k] = ((int)red << 16) + ((int)green << 8) + (int)blue;
				red += stepRed;
				green += stepGreen;
				blue += stepBlue;
			}
		}
	}
}
