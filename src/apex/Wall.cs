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
        /// <summary>
        /// Floor and ceiling of the space on the front side, the side SectorRenderer draws the
        /// wall from.
        /// </summary>
        public int FloorHeight;
        public int CeilingHeight;
        /// <summary>
        /// Floor and ceiling heights on the back side; when the two are equal the wall is solid,
        /// otherwise it is an opening.
        /// </summary>
        public int BackFloorHeight;
        public int OffsetX;
        public int OffsetY;
        public int BackCeilingHeight;
        /// <summary>
        /// Sector and texture numbers are stored as bytes, so values over 255 wrap.
        /// </summary>
        /// <remarks>
        /// SectorRenderer walks the walls as a partition tree: FrontChild and BackChild are the
        /// indices of the child walls on the front and back side, 0 meaning none.
        /// </remarks>
        public byte FrontChild;
        public byte BackChild;
        public byte WallTexture;
        public byte FloorTexture;
        public byte CeilingTexture;
        /// <summary>
        /// Ceiling and floor textures of the back side, seen through an opening.
        /// </summary>
        public byte UpperTexture;
        public byte LowerTexture;
        /// <summary>
        /// Integer length of the line, set when the level is read.
        /// </summary>
        public int Length;

    }
}
