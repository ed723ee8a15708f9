namespace GarvoVan.apex
{
    /// <summary>
    /// A small stand-in for the level Part06 flies through, as text lines read by Map.ReadMap.
    /// The first line holds the wall count, the start camera X and Y, the eye height and the view
    /// angle (2048 to a turn, 0 looking along +Y). Each later line is one wall: X1 Y1 X2 Y2, back
    /// floor, texture offsets U and V, back ceiling, wall texture, floor and ceiling textures,
    /// back ceiling and back floor textures, front child, back child, floor, ceiling.
    /// </summary>
    /// <remarks>
    /// Three rooms around the camera path, each with a higher floor and a lower ceiling than the
    /// last: A (x 1500-2800, y 2900-3350, floor 0, ceiling 256), B (x 1500-2150, y 3350-4200,
    /// 24-200) and C (x 1500-2000, y 4200-4950, 48-176). Walls run clockwise seen from above, so
    /// a room lies on their right, the front side. Equal back floor and back ceiling make a wall
    /// solid; the two openings face the room with the lower floor, so their step faces are drawn
    /// from there. The walls form the renderer's partition tree from wall 0: the A-B opening
    /// splits A (walls 1-4 on its front side) from B and C (wall 5 on its back side), and the B-C
    /// opening splits B (6-8) from C (9-11).
    /// </remarks>
    public class MapData
    {
        public static string[] _mapData =
        {
            "12 1600 3100 90 0",
            // 0: opening from A into B.
            "1500 3350 2150 3350 24 0 0 200 2 1 4 4 2 1 5 0 256",
            // 1-4: room A.
            "1500 2900 1500 3350 0 0 0 0 1 1 4 0 0 2 0 0 256",
            "2150 3350 2800 3350 0 0 0 0 1 1 4 0 0 3 0 0 256",
            "2800 3350 2800 2900 0 0 0 0 1 1 4 0 0 4 0 0 256",
            "2800 2900 1500 2900 0 0 0 0 1 1 4 0 0 0 0 0 256",
            // 5: opening from B into C.
            "1500 4200 2000 4200 48 0 0 176 3 2 4 4 3 6 9 24 200",
            // 6-8: room B.
            "1500 3350 1500 4200 0 0 0 0 2 2 4 0 0 7 0 24 200",
            "2000 4200 2150 4200 0 0 0 0 2 2 4 0 0 8 0 24 200",
            "2150 4200 2150 3350 0 0 0 0 2 2 4 0 0 0 0 24 200",
            // 9-11: room C.
            "1500 4200 1500 4950 0 0 0 0 3 3 4 0 0 10 0 48 176",
            "1500 4950 2000 4950 0 0 0 0 3 3 4 0 0 11 0 48 176",
            "2000 4950 2000 4200 0 0 0 0 3 3 4 0 0 0 0 48 176",
        };
    }
}
