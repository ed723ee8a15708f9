using System;

namespace GarvoVan.apex
{
    public class Map
    {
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
        /// Loads data/WALLnn.gif into textureImages[i-1], numbers padded to two digits.
        /// </summary>
        private bool LoadWallTexture(int i)
        {
            var filename = i.ToString();
            if (filename.Length == 1)
            {
                filename = "0" + filename;
            }
            var imagePixelBuffer = new GarvoVan.apex10.ImagePixelBuffer(_part06.LoadImage("data/WALL" + filename + ".gif"));

            // Transposes the assumed 128x128 image in place so each texture column lies contiguous
            // in memory; x < y swaps each pair only once.
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < y; x++)
                {
                    int swap = imagePixelBuffer._pixels[y * 128 + x];
                    imagePixelBuffer._pixels[y * 128 + x] = imagePixelBuffer._pixels[x * 128 + y];
                    imagePixelBuffer._pixels[x * 128 + y] = swap;
                }
            }

            RenderState.textureImages[i - 1] = imagePixelBuffer;
            return true;
        }

        /// <summary>
        /// Loads data/FLOORnn.gif into overlayImages[i-1]; floor, ceiling, upper and lower textures
        /// all use this table.
        /// </summary>
        private bool LoadFloorTexture(int i)
        {
            var filename = i.ToString();
            if(filename.Length == 1)
            {
                filename = "0" + filename;
            }
            var imagePixelBuffer = new GarvoVan.apex10.ImagePixelBuffer(_part06.LoadImage("data/FLOOR" + filename + ".gif"));
            RenderState.overlayImages[i - 1] = imagePixelBuffer;
            return true;
        }

        /// <summary>
        /// Builds the level from built-in MapData, not from fileName; the first line holds wall
        /// count, scales, offset and step count.
        /// </summary>
        public bool ReadMap(string fileName)
        {
            var index = 0;
            var stringTokenizer = new StringTokenizer(MapData._mapData[index++], " ");
            // particleCount sets how many wall lines follow and how many entries
            // RenderState.particles is expected to hold.
            RenderState.particleCount = Convert.ToInt32(stringTokenizer.nextToken().Trim());
            var scaleX = Convert.ToInt32(stringTokenizer.nextToken().Trim());
            var scaleY = Convert.ToInt32(stringTokenizer.nextToken().Trim());
            RenderState.offsetX = Convert.ToInt32(stringTokenizer.nextToken().Trim());
            RenderState.stepCount = (short)Convert.ToInt32(stringTokenizer.nextToken().Trim());
            RenderState.scaleX = scaleX;
            RenderState.scaleY = scaleY;
            RenderState.offsetY = 0;
            // Zoom level starts equal to the X offset read above.
            RenderState.zoomLevel = RenderState.offsetX;
            RenderState.shiftX = 0;

            for (var i = 0; i < RenderState.particleCount; i++)
            {
                stringTokenizer = new StringTokenizer(MapData._mapData[index++], " ");

                // Runs of spaces give empty tokens, which are skipped; a missing field makes the
                // loop spin forever, since nextToken keeps returning empty.
                var token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                // Field order per line: X1 Y1 X2 Y2, back floor, offsetX offsetY, back ceiling, five
                // textures, front child, back child, floor height, ceiling height.
                RenderState.particles[i].X1 = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].Y1 = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].X2 = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].Y2 = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].BackFloorHeight = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].OffsetX = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].OffsetY = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].BackCeilingHeight = Convert.ToInt32(token);


                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].WallTexture = (byte)Convert.ToInt32(token);
                // A texture index of 0 becomes 1, so index-1 never goes negative and every wall
                // has a texture.
                if (RenderState.particles[i].WallTexture == 0)
                {
                    RenderState.particles[i].WallTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].FloorTexture = (byte)Convert.ToInt32(token);
                if (RenderState.particles[i].FloorTexture == 0)
                {
                    RenderState.particles[i].FloorTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].CeilingTexture = (byte)Convert.ToInt32(token);
                if (RenderState.particles[i].CeilingTexture == 0)
                {
                    RenderState.particles[i].CeilingTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].UpperTexture = (byte)Convert.ToInt32(token);
                if (RenderState.particles[i].UpperTexture == 0)
                {
                    RenderState.particles[i].UpperTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].LowerTexture = (byte)Convert.ToInt32(token);
                if (RenderState.particles[i].LowerTexture == 0)
                {
                    RenderState.particles[i].LowerTexture = 1;
                }

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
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
                RenderState.particles[i].FloorHeight = Convert.ToInt32(token);

                token = stringTokenizer.nextToken();
                while (token.Trim().Length == 0)
                {
                    token = stringTokenizer.nextToken();
                }
                token = token.Trim();
                RenderState.particles[i].CeilingHeight = Convert.ToInt32(token);

                // Sector numbers are read as ints and cut to a byte only here.
                RenderState.particles[i].FrontChild = (byte)frontChild;
                RenderState.particles[i].BackChild = (byte)backChild;
                float dx = RenderState.particles[i].X2 - RenderState.particles[i].X1;
                float dy = RenderState.particles[i].Y2 - RenderState.particles[i].Y1;
                // Truncated Euclidean length; a 3,4 line gives 5.
                RenderState.particles[i].Length = (int)Math.Sqrt(dx * dx + dy * dy);

                // Each texture loads only the first time any wall uses it.
                if (RenderState.particles[i].WallTexture > 0 && RenderState.textureImages[RenderState.particles[i].WallTexture - 1] == null)
                {
                     if(!LoadWallTexture(RenderState.particles[i].WallTexture))
                        return false;
                }

                if (RenderState.particles[i].FloorTexture > 0 && RenderState.overlayImages[RenderState.particles[i].FloorTexture - 1] == null)
                {
                    if (!LoadFloorTexture(RenderState.particles[i].FloorTexture))
                        return false;
                }

                // Ceiling, upper and lower textures share the floor table, so one number loads one
                // FLOOR file for any of these roles.
                if (RenderState.particles[i].CeilingTexture > 0 && RenderState.overlayImages[RenderState.particles[i].CeilingTexture - 1] == null)
                {
                    if (!LoadFloorTexture(RenderState.particles[i].CeilingTexture))
                        return false;
                }

                if (RenderState.particles[i].UpperTexture > 0 && RenderState.overlayImages[RenderState.particles[i].UpperTexture - 1] == null)
                {
                    if (!LoadFloorTexture(RenderState.particles[i].UpperTexture))
                        return false;
                }

                if (RenderState.particles[i].LowerTexture > 0 && RenderState.overlayImages[RenderState.particles[i].LowerTexture - 1] == null)
                {
                    if (!LoadFloorTexture(RenderState.particles[i].LowerTexture))
                        return false;
                }
            }

            return true;
        }



    }
}
