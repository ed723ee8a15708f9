/*
 * Holds renderer-wide state entirely in static fields, so every instance reads and writes the same
 * walls, textures, lookup tables and camera values. Only the first constructed instance fills
 * them. It builds a full-circle sine and cosine table and per-row offsets for the default 400×400
 * size, and SetSize later resizes the screen lookups.
 */
using System;
using GarvoVan.apex10;

namespace GarvoVan.apex
{
	/// <summary>
    /// Shared state for the 3D renderer.
    /// </summary>
	public class RenderState
	{
		public static int defaultWidth = 400;
		public static int defaultHeight = 400;
		public static int wallTotal = 3000;
		public static Wall[] walls;
		public static int wallCount;
		public static GarvoVan.apex10.ImagePixelBuffer[] textureImages;
		public static GarvoVan.apex10.ImagePixelBuffer[] overlayImages;
		public static int gridWidth = 79;
		public static int gridHeight = 60;
		public static byte[,] gridCells = new byte[79, 60];
		public static float[] sinTable;
		public static float[] cosTable;
		public static int sinTableSize = 2048;
		public static float cameraX;
		public static float cameraY;
		public static int eyeHeight;
		public static int offsetY;
		public static int zoomLevel;
		public static int shiftX;
		public static int shiftY;
		public static int viewAngle;
		public static int defaultDepth = 100;
		/// <summary>
		/// Counts constructions, so Initialize can make only the first one allocate.
		/// </summary>
		private static int instanceCount;
		public static byte[] bufferBytes;
		public static int[] rowOffsets;
		public static int[] xLookup;
		public static int[] yLookup;
		public static int bufferWidth;
		public static int bufferHeight;
		public static int centreX;
		public static int centreY;
		
		public static int[] _renderTarget;
		public static int halfWidth;
		
		public RenderState()
		{
			this.Initialize();
		}
		
		/// <summary>
		/// Rebuilds only the size-based lookups; the sine tables and walls stay as they are.
		/// </summary>
		public void SetSize(int i, int j)
		{
			defaultWidth = i;
			defaultHeight = j;
			// xLookup and yLookup come back as new zero-filled arrays; only rowOffsets is refilled
			// here.
			rowOffsets = new int[defaultHeight];
			xLookup = new int[defaultWidth];
			yLookup = new int[defaultWidth];
			halfWidth = defaultWidth / 2;
			bufferWidth = defaultWidth;
			bufferHeight = defaultHeight;
			centreX = defaultWidth / 2;
			centreY = defaultHeight / 2;
			for (int k = 0; k < defaultHeight; k++)
			{
				rowOffsets[k] = k * defaultWidth;
			}
		}
		
		private void Initialize()
		{
			// Later instances stop here and leave the shared arrays as they are.
			instanceCount++;
			if (instanceCount > 1)
			{
				return;
			}
			walls = new Wall[3000];
			int i = 0;
			for (; i < walls.Length; i++)
			{
				walls[i] = new Wall();
			}
			textureImages = new GarvoVan.apex10.ImagePixelBuffer[10];
			overlayImages = new GarvoVan.apex10.ImagePixelBuffer[10];
			gridCells = new byte[79, 60];
			sinTable = new float[2048];
			cosTable = new float[2048];
			rowOffsets = new int[defaultHeight];
			xLookup = new int[defaultWidth];
			yLookup = new int[defaultWidth];
			// atan(1) is π/4, so entry i is the sine of i × 8 × π/4 / 2048 = 2πi/2048. The 2048
			// steps cover one full turn, and i = 512 gives sin(π/2) = 1.
			double d = System.Math.Atan(1.0);
			halfWidth = defaultWidth / 2;
			bufferWidth = defaultWidth;
			bufferHeight = defaultHeight;
			centreX = defaultWidth / 2;
			centreY = defaultHeight / 2;
			i = 0;
			while (i < 2048)
			{
				sinTable[i] = (float) (System.Math.Sin((double) (i * 8) * d / 2048));
				cosTable[i] = (float) (System.Math.Cos((double) (i * 8) * d / 2048));
				i++;
			}
			for (i = 0; i < defaultHeight; i++)
			{
				// rowOffsets[y] + x gives a pixel's index in a row-major buffer of the current
				// width.
				rowOffsets[i] = i * defaultWidth;
			}
		}
	}
}
