/*
 * Loads the level into the shared RenderState: ReadMap parses the text lines of MapData._mapData,
 * fills the camera fields and the walls array, and loads each texture number the first time a wall
 * uses it. Wall textures come from WALLnn.gif files into RenderState.textureImages, transposed so
 * each column lies contiguously. Floor, ceiling, upper and lower textures all come from
 * FLOORnn.gif files into RenderState.overlayImages. Texture number n is cached at index n - 1, so
 * a number shared by several walls is read from disk once.
 */
using System;

namespace GarvoVan.apex
{
    public class Map
    {
        /// <summary>
        /// Used only to load images.
        /// </summary>
        private Part06 _part06;

        // Map constructor
        public Map(Part06 part06)
        {
            _part06 = part06;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Expects an image of at least 128 by 128 pixels; the file number is the texture number
        /// padded to two digits.
        /// </summary>
        private bool LoadWallTexture(int i)
        {
            var filename = i.ToString();
            if (filename.Length == 1)
            {
                // For example, 7 becomes "07", while numbers from 10 up are used unchanged.
                filename = "0" + filename;
            }
            var imagePixelBuffer = new GarvoVan.apex10.ImagePixelBuffer(_part06.LoadImage("data/WALL" + filename + ".gif"));

            // Transposes in place. Swapping only the cells with x < y visits each off-diagonal
            // pair once, so the pixel at (x, y) moves to (y, x). Each source column then becomes a
            // run of 128 consecutive ints.
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < y; x++)
                {
                    int swap = imagePixelBuffer._pixels[y * 128 + x];
                    imagePixelBuffer._pixels[y * 128 + x] = imagePixelBuffer._pixels[x * 128 + y];
                    imagePixelBuffer._pixels[x * 128 + y] = swap;
                }
            }

            // A texture number of 0 would index -1; ReadMap prevents this by turning 0 into 1.
            RenderState.textureImages[i - 1] = imagePixelBuffer;
            return true;
        }

        private bool LoadFloorTexture(int i)
        {
            var filename = i.ToString();
            if(filename.Length == 1)
            {
                filename = "0" + filename;
            }
            var imagePixelBuffer = new GarvoVan.apex10.ImagePixelBuffer(_part06.LoadImage("data/FLOOR" + filename + ".gif"));
            // Floor, ceiling, upper and lower textures share this array, so one number means the
            // same image in all four roles.
            RenderState.overlayImages[i - 1] = imagePixelBuffer;
            return true;
        }

        /// <summary>
        /// The map comes from MapData._mapData rather than from fileName. The method returns true
        /// once every wall has been read.
        /// </summary>
        public bool ReadMap(string fileName)
        {
            var index = 0;
            // The first line holds the wall count, camera X, camera Y, eye height and view angle.
            // These must be separated by single spaces, because empty tokens are not skipped here
            // and would fail to convert.
            var stringTokenizer = new StringTokenizer(MapData._mapData[index++], " ");
            // wallCount sets how many wall lines follow and how many entries
            // RenderState.walls is expected to hold.
            RenderState.wallCount = Convert.ToInt32(stringTokenizer.nextToken().Trim());
            var cameraX = Convert.ToInt32(stringTokenizer.nextToken().Trim());
            var cameraY = Convert.ToInt32(stringTokenizer.nextToken().Trim());
            RenderState.eyeHeight = Convert.ToInt32(stringTokenizer.nextToken().Trim());
            // The angle is truncated to 16 bits.
            RenderState.viewAngle = (short)Convert.ToInt32(stringTokenizer.nextToken().Trim());
            RenderState.cameraX = cameraX;
            RenderState.cameraY = cameraY;
            RenderState.offsetY = 0;
            // The zoom level starts equal to the eye height.
            RenderState.zoomLevel = RenderState.eyeHeight;
            RenderState.shiftX = 0;

            // Each following line describes one wall. RenderState.walls[i] must already exist,
            // since only its fields are set here.
            for (var i = 0; i < RenderState.wallCount; i++)
            {
                stringTokenizer = new StringTokenizer(MapData._mapData[index++], " ");

                // Runs of spaces leave empty tokens, so each field skips them before converting;
                // the same pattern repeats for every field below.
                var token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                // Field order per line: X1 Y1 X2 Y2, back floor, offsetX offsetY, back ceiling, five
                // textures, front child, back child, floor height, ceiling height.
                RenderState.walls[i].X1 = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].Y1 = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].X2 = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].Y2 = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].BackFloorHeight = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].OffsetX = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].OffsetY = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].BackCeilingHeight = Convert.ToInt32(token);


                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                // The cast to byte keeps only the low eight bits. A value of 0 is replaced by 1,
                // so every cache index computed below is at least 0.
                RenderState.walls[i].WallTexture = (byte)Convert.ToInt32(token);
                if (RenderState.walls[i].WallTexture == 0)
                {
                    RenderState.walls[i].WallTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].FloorTexture = (byte)Convert.ToInt32(token);
                if (RenderState.walls[i].FloorTexture == 0)
                {
                    RenderState.walls[i].FloorTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].CeilingTexture = (byte)Convert.ToInt32(token);
                if (RenderState.walls[i].CeilingTexture == 0)
                {
                    RenderState.walls[i].CeilingTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].UpperTexture = (byte)Convert.ToInt32(token);
                if (RenderState.walls[i].UpperTexture == 0)
                {
                    RenderState.walls[i].UpperTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].LowerTexture = (byte)Convert.ToInt32(token);
                if (RenderState.walls[i].LowerTexture == 0)
                {
                    RenderState.walls[i].LowerTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                // The child indices are held in locals until both heights are read, then stored as
                // bytes.
                var frontChild = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                var backChild = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].FloorHeight = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.walls[i].CeilingHeight = Convert.ToInt32(token);

                RenderState.walls[i].FrontChild = (byte)frontChild;
                RenderState.walls[i].BackChild = (byte)backChild;
                // Length is the truncated Euclidean distance between the endpoints. From (0, 0) to
                // (3, 4) it is 5; from (0, 0) to (1, 1) it is 1.
                float dx = RenderState.walls[i].X2 - RenderState.walls[i].X1;
                float dy = RenderState.walls[i].Y2 - RenderState.walls[i].Y1;
                RenderState.walls[i].Length = (int)Math.Sqrt(dx * dx + dy * dy);

                // The texture is loaded only if its cache slot is still empty.
                if (RenderState.walls[i].WallTexture > 0 && RenderState.textureImages[RenderState.walls[i].WallTexture - 1] == null)
                {
                     if(!LoadWallTexture(RenderState.walls[i].WallTexture))
                        return false;
                }

                if (RenderState.walls[i].FloorTexture > 0 && RenderState.overlayImages[RenderState.walls[i].FloorTexture - 1] == null)
                {
                    if (!LoadFloorTexture(RenderState.walls[i].FloorTexture))
                        return false;
                }

                // Ceiling textures use the same FLOOR files and cache as floor textures, and so do
                // the upper and lower textures below.
                if (RenderState.walls[i].CeilingTexture > 0 && RenderState.overlayImages[RenderState.walls[i].CeilingTexture - 1] == null)
                {
                    if (!LoadFloorTexture(RenderState.walls[i].CeilingTexture))
                        return false;
                }

                if (RenderState.walls[i].UpperTexture > 0 && RenderState.overlayImages[RenderState.walls[i].UpperTexture - 1] == null)
                {
                    if (!LoadFloorTexture(RenderState.walls[i].UpperTexture))
                        return false;
                }

                if (RenderState.walls[i].LowerTexture > 0 && RenderState.overlayImages[RenderState.walls[i].LowerTexture - 1] == null)
                {
                    if (!LoadFloorTexture(RenderState.walls[i].LowerTexture))
                        return false;
                }
            }

            return true;
        }



    }
}
