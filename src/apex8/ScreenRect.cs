/*
 * Plain holder for a screen rectangle's four integer edges, all zero until set.
 */
using GarvoVan.apex10;
namespace GarvoVan.apex8
{
    public class ScreenRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public ScreenRect()
        {
        }
    }
}
