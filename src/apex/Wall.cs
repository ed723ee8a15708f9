using System;

namespace GarvoVan.apex
{
    /// <summary>
    /// One wall line from (X1,Y1) to (X2,Y2), with sector links, heights and texture indices from
    /// the level data.
    /// </summary>
    public class Wall
    {
        public int X1;
        public int Y1;
        public int X2;
        public int Y2;
        public int FloorHeight;
        public int CeilingHeight;
        public int LightLevel;
        public int OffsetX;
        public int OffsetY;
        public int Flags;
        /// <summary>
        /// Sector and texture numbers are stored as bytes, so values over 255 wrap.
        /// </summary>
        public byte FrontSector;
        public byte BackSector;
        public byte WallTexture;
        public byte FloorTexture;
        public byte CeilingTexture;
        public byte UpperTexture;
        public byte LowerTexture;
        /// <summary>
        /// Integer length of the line, set when the level is read.
        /// </summary>
        public int Length;

    }
}
