using System.Collections.Generic;
using GarvoVan.apex10;

namespace GarvoVan.apex
{
    /// <summary>
    /// A picture stored as rows of runs for ImageBlendLibrary: a count below zero is followed by
    /// one colour repeated that many times (colour 0: skip those pixels), a count of zero or more
    /// by that many literal pixels. Every row's runs cover the whole width.
    /// </summary>
    public class BlendSource
    {
        /// <summary>
        /// Runs of three or more equal pixels are stored once; black (0) is always a run, so every
        /// transparent pixel is skipped rather than drawn.
        /// </summary>
        private static int MinRepeat = 3;

        public int _width;
        public int _height;
        /// <summary>
        /// Each row's start index into _runData.
        /// </summary>
        public int[] _rowStarts;
        public int[] _runData;

        public BlendSource(ImagePixelBuffer image)
        {
            _width = image._width;
            _height = image._height;
            _rowStarts = new int[_height];
            var data = new List<int>();
            int[] pixels = image._pixels;
            for (int y = 0; y < _height; y++)
            {
                _rowStarts[y] = data.Count;
                int rowStart = y * _width;
                int x = 0;
                while (x < _width)
                {
                    int color = pixels[rowStart + x];
                    int repeat = 1;
                    while (x + repeat < _width && pixels[rowStart + x + repeat] == color)
                    {
                        repeat++;
                    }
                    if (color == 0 || repeat >= MinRepeat)
                    {
                        data.Add(-repeat);
                        data.Add(color);
                        x += repeat;
                        continue;
                    }
                    // Literal pixels run up to the next black pixel or the next long repeat.
                    int countIndex = data.Count;
                    data.Add(0);
                    while (x < _width && pixels[rowStart + x] != 0 && !StartsRepeat(pixels, rowStart, x))
                    {
                        data.Add(pixels[rowStart + x]);
                        x++;
                    }
                    data[countIndex] = data.Count - countIndex - 1;
                }
            }
            _runData = data.ToArray();
        }

        private bool StartsRepeat(int[] pixels, int rowStart, int x)
        {
            if (x + MinRepeat > _width)
            {
                return false;
            }
            for (int i = 1; i < MinRepeat; i++)
            {
                if (pixels[rowStart + x + i] != pixels[rowStart + x])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
