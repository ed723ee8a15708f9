/*
 * Draws one frame by walking a tree of wall segments stored in RenderState.walls, projecting each
 * segment into screen columns and writing wall columns and textured floor and ceiling spans into
 * RenderState's render target. Render opens every column's window (xLookup as top row, yLookup as
 * the row past the bottom) and resets the open-column count, then recurses from node 0. Each drawn
 * segment can shrink those windows, so anything drawn later only fills what earlier draws left
 * open, and the walk stops once no column is open. DrawFrontSegment and DrawBackSegment set the
 * per-segment texture and plane fields before calling DrawWalls or DrawPortals, which read them
 * through DrawCeilingSpan, DrawFloorSpan and DrawColumn. Floor and ceiling pixels are gathered
 * into horizontal spans in static per-row start-column arrays and drawn when a row leaves the
 * covered range.
 */
using System;
using GarvoVan.apex10;

namespace GarvoVan.apex
{
    public class SectorRenderer : RenderState
    {
        /// <summary>
        /// Resizes the base state, then recomputes the static column and row limits and reallocates
        /// both span-start arrays from RenderState.defaultWidth and defaultHeight. These statics
        /// are shared by every instance, so resizing one renderer changes them for all.
        /// </summary>
        public void SetSize(int width, int height)
        {
            base.SetSize(width, height);
            leftEdge = -RenderState.defaultWidth / 2;
            rightEdge = RenderState.defaultWidth / 2;
            topLimit = -RenderState.defaultHeight / 2 * 65536;
            bottomLimit = RenderState.defaultHeight / 2 * 65536;
            ceilingSpanStarts = new int[RenderState.defaultHeight];
            floorSpanStarts = new int[RenderState.defaultHeight];
        }

        /// <summary>
        /// Screen-column limits in centre-relative coordinates, half the default width on each side
        /// of column 0; projected segment ends are clamped to them.
        /// </summary>
        private static int leftEdge = -RenderState.defaultWidth / 2;
        private static int rightEdge = RenderState.defaultWidth / 2;
        /// <summary>
        /// Half the default height scaled by 65536, negative above the centre and positive below.
        /// </summary>
        private static int topLimit = -RenderState.defaultHeight / 2 * 65536;
        private static int bottomLimit = RenderState.defaultHeight / 2 * 65536;
        /// <summary>
        /// Bits of the flags byte passed to DrawWalls and DrawPortals: floorFlag and ceilingFlag
        /// enable floor and ceiling spans, clipStartFlag moves a column's xLookup and clipEndFlag
        /// moves its yLookup. The callers use 9 for floor plus clip-end, 18 for ceiling plus
        /// clip-start and 27 for all four.
        /// </summary>
        private static int floorFlag = 1;
        private static int ceilingFlag = 2;
        private static int clipEndFlag = 8;
        private static int clipStartFlag = 16;
        /// <summary>
        /// Set per segment by DrawFrontSegment or DrawBackSegment and read by DrawColumn and
        /// DrawSpan through DrawWalls and DrawPortals; DrawBackSegment leaves wallTexture
        /// unchanged.
        /// </summary>
        private ImagePixelBuffer wallTexture;
        private ImagePixelBuffer floorTexture;
        private ImagePixelBuffer ceilingTexture;
        /// <summary>
        /// Plane heights relative to the eye, signed so both are positive when the eye is between
        /// floor and ceiling; they scale span steps and span shade.
        /// </summary>
        private int ceilingHeight;
        private int floorHeight;
        /// <summary>
        /// Count of screen columns whose window is still open; DrawWalls decrements it when a
        /// column closes and RenderNode stops recursing at zero.
        /// </summary>
        private int openColumns;
        /// <summary>
        /// Plane height times 1024 times the view sine or cosine; dividing by a row's distance from
        /// the horizon gives that row's per-pixel texture steps.
        /// </summary>
        private int ceilingSin;
        private int ceilingCos;
        private int floorSin;
        private int floorCos;
        /// <summary>
        /// Camera position times 1024, kept to 16 bits, the same scale the span coordinates use, so
        /// floor and ceiling textures repeat every 64 world units.
        /// </summary>
        private int cameraU;
        private int cameraV;
        /// <summary>
        /// Per-segment texture offsets stored as bytes; U is added to the wall's texture column
        /// before it wraps to 0..127.
        /// </summary>
        private byte textureOffsetU;
        private byte textureOffsetV;
        /// <summary>
        /// Sine and cosine of the view angle, read from RenderState's tables once per frame by
        /// Render and used to rotate segment endpoints into view space.
        /// </summary>
        private float viewSin;
        private float viewCos;
        public static int ShadeScale = 512;
        /// <summary>
        /// Per-row start column of the floor or ceiling span currently open on that row; static and
        /// sized by defaultHeight, so row indices must stay below it.
        /// </summary>
        private static int[] ceilingSpanStarts = new int[RenderState.defaultHeight];
        private static int[] floorSpanStarts = new int[RenderState.defaultHeight];

        /// <summary>
        /// Tests the sign of the 2D cross product of the segment direction (point 1 minus point 2)
        /// and the vector from the camera to point 1, which tells which side of the segment's line
        /// the camera is on. A camera exactly on the line gives false and is handled as the back
        /// side.
        /// </summary>
        private bool IsFacing(int index)
        {
            return (
                RenderState.walls[index].Y1 - RenderState.walls[index].Y2
            ) * (RenderState.walls[index].X1 - RenderState.cameraX)
                > (RenderState.walls[index].X1 - RenderState.walls[index].X2)
                * (RenderState.walls[index].Y1 - RenderState.cameraY);
        }

        /// <summary>
        /// Draws one ceiling row starting at column for length pixels. The texture coordinates of
        /// every pixel come from one packed integer that DrawSpan advances by a constant step, and
        /// the row's distance from the horizon sets both the step size and the shade.
        /// </summary>
        private void DrawCeilingSpan(int column, int row, int length)
        {
            int step;
            int coord;
            int shade;
            // A row on the horizon would divide by zero, so it gets a zero step and the camera
            // position as a constant coordinate.
            if (RenderState.centreY - row + RenderState.offsetY != 0)
            {
                // Height over rows-from-horizon is proportional to the plane's distance at this
                // row, so farther rows take larger texture steps; each step is masked to 16 bits
                // after the division.
                int stepV = ceilingCos / (RenderState.centreY - row + RenderState.offsetY) & 65535;
                int stepU = ceilingSin / (RenderState.centreY - row + RenderState.offsetY) & 65535;
                // Packs both steps into one integer: adding it raises the high half by stepV and
                // lowers the low half by stepU, with borrows from the low half spilling into the
                // high half.
                step = (stepV << 16) - stepU;
                // Starting coordinate: the camera position plus halfWidth steps in each half, then
                // moved to this span's first column by whole packed steps counted from centreX.
                coord = (cameraU + RenderState.halfWidth * stepU << 16)
                    + (cameraV + RenderState.halfWidth * stepV & 65535)
                    + (column - RenderState.centreX) * step;
            }
            else
            {
                step = 0;
                coord = (cameraU << 16) + (cameraV & 65535);
            }
            // Shade grows with distance from the horizon and is clamped to 0..255; for example,
            // ceilingHeight 64 and a row 20 above the horizon give 512 * 20 / 64 = 160. A zero
            // height would divide by zero, so it takes the full 255.
            if (ceilingHeight != 0)
            {
                int level = 512 * (RenderState.centreY - row + RenderState.offsetY) / ceilingHeight;
                if (level < 0)
                {
                    level = 0;
                }
                if (level > 255)
                {
                    level = 255;
                }
                shade = level;
            }
            else
            {
                shade = 255;
            }
            // rowOffsets[row] is where the row starts in the render target, so the span is written
            // left to right from that column.
            DrawSpan(RenderState.rowOffsets[row] + column, length, ceilingTexture, step, coord, shade);
        }

        /// <summary>
        /// Same method as DrawCeilingSpan for rows below the horizon, using the floor's sine and
        /// cosine terms and the row's distance below the horizon.
        /// </summary>
        private void DrawFloorSpan(int column, int row, int length)
        {
            int step;
            int coord;
            int shade;
            if (row - RenderState.centreY - RenderState.offsetY != 0)
            {
                int stepV = floorCos / (row - RenderState.centreY - RenderState.offsetY) & 65535;
                int stepU = floorSin / (row - RenderState.centreY - RenderState.offsetY) & 65535;
                step = (stepV << 16) - stepU;
                coord = (cameraU + RenderState.halfWidth * stepU << 16)
                     + (cameraV + RenderState.halfWidth * stepV & 65535)
                     + (column - RenderState.centreX) * step;
            }
            else
            {
                step = 0;
                coord = (cameraU << 16) + (cameraV & 65535);
            }
            // Shade is rows below the horizon over floorHeight, clamped to 0..255, and 255 when
            // floorHeight is zero.
            if (floorHeight != 0)
            {
                int level = 512 * (row - RenderState.centreY - RenderState.offsetY) / floorHeight;
                if (level < 0)
                {
                    level = 0;
                }
                if (level > 255)
                {
                    level = 255;
                }
                shade = level;
            }
            else
            {
                shade = 255;
            }
            DrawSpan(RenderState.rowOffsets[row] + column, length, floorTexture, step, coord, shade);
        }

        /// <summary>
        /// Walks screen columns from startColumn up to, but not including, endColumn (both
        /// centre-relative). In each column it draws a textured wall column between the
        /// interpolated top and bottom rows, clipped to the column's open window, and collects
        /// ceiling rows above and floor rows below it into horizontal spans. top, bottom, texU and
        /// depth each advance by their step once per column, and scale divided by depth is the
        /// world-units-per-row ratio. The flags choose which planes are drawn and which window
        /// edges the wall then moves.
        /// </summary>
        private void DrawWalls(int startColumn, int endColumn, float top, float topStep, float bottom, float bottomStep, byte flags, float texU, float texUStep, float depth, float depthStep, float scale)
        {
            // Any exception ends this call's drawing for the rest of the range without being
            // reported.
            try
            {
                int[] ceilingStarts = ceilingSpanStarts;
                int[] floorStarts = floorSpanStarts;
                // Converts centre-relative columns to buffer columns, and heights above the
                // horizon to buffer rows, which grow downward.
                startColumn += RenderState.centreX;
                endColumn += RenderState.centreX;
                top = RenderState.centreY - top + RenderState.offsetY;
                bottom = RenderState.centreY - bottom + RenderState.offsetY;
                int ceilingTo;
                // Ceiling rows in use are [ceilingFrom, ceilingTo) and floor rows are [floorFrom,
                // floorTo); both start empty, at the top and bottom edges of the first column's
                // window.
                int ceilingFrom = ceilingTo = RenderState.xLookup[startColumn];
                int floorTo;
                int floorFrom = floorTo = RenderState.yLookup[startColumn];
                int column = startColumn;
                while (column < endColumn)
                {
                    bool closed = false;
                    // A column whose window has closed has no ceiling or floor, so every open span
                    // is drawn up to this column and the range becomes empty.
                    if (RenderState.xLookup[column] >= RenderState.yLookup[column])
                    {
                        if (((int)flags & ceilingFlag) != 0)
                        {
                            for (int row = ceilingFrom; row < ceilingTo; row++)
                            {
                                if (column - ceilingStarts[row] > 0)
                                {
                                    DrawCeilingSpan(ceilingStarts[row], row, column - ceilingStarts[row]);
                                }
                            }

                            ceilingFrom = ceilingTo;
                        }
                        if (((int)flags & floorFlag) != 0)
                        {
                            for (int row = floorFrom; row < floorTo; row++)
                            {
                                if (column - floorStarts[row] > 0)
                                {
                                    DrawFloorSpan(floorStarts[row], row, column - floorStarts[row]);
                                }
                            }

                            floorFrom = floorTo;
                        }
                        closed = true;
                    }
                    if (!closed)
                    {
                        // Clamps the wall to the column's window; rows outside it are already
                        // covered.
                        int wallTop = (int)top;
                        int wallBottom = (int)bottom;
                        if (wallTop < RenderState.xLookup[column])
                        {
                            wallTop = RenderState.xLookup[column];
                        }
                        if (wallBottom > RenderState.yLookup[column])
                        {
                            wallBottom = RenderState.yLookup[column];
                        }
                        if (((int)flags & ceilingFlag) != 0)
                        {
                            // When the wall starts below the window, the ceiling fills the whole
                            // window, so wallTop is limited to the window's bottom.
                            if (wallTop > RenderState.yLookup[column])
                            {
                                wallTop = RenderState.yLookup[column];
                            }
                            // The ceiling now covers [xLookup, wallTop). Rows entering the range
                            // record this column as their span start, and rows leaving it draw
                            // their span from the recorded start up to this column. For example,
                            // going from rows 10..39 to rows 10..29 draws rows 30..39 and changes
                            // no start.
                            int newCeilingFrom = RenderState.xLookup[column];
                            int newCeilingTo = wallTop;
                            for (int row = newCeilingFrom; row < ceilingFrom; row++)
                            {
                                ceilingStarts[row] = column;
                            }
                            for (int row = ceilingTo; row < newCeilingTo; row++)
                            {
                                ceilingStarts[row] = column;
                            }
                            // The > 0 test skips rows whose start was just set to this column.
                            // That happens when the old range was empty at a row outside the new
                            // range, so the marking loops above also touched rows between that
                            // position and the new range.
                            for (int row = ceilingFrom; row < newCeilingFrom; row++)
                            {
                                if (column - ceilingStarts[row] > 0)
                                {
                                    DrawCeilingSpan(ceilingStarts[row], row, column - ceilingStarts[row]);
                                }
                            }
                            for (int row = newCeilingTo; row < ceilingTo; row++)
                            {
                                if (column - ceilingStarts[row] > 0)
                                {
                                    DrawCeilingSpan(ceilingStarts[row], row, column - ceilingStarts[row]);
                                }
                            }
                            ceilingFrom = newCeilingFrom;
                            ceilingTo = newCeilingTo;
                        }
                        if (((int)flags & floorFlag) != 0)
                        {
                            // Mirror of the ceiling case: the floor covers [wallBottom, yLookup),
                            // and a wall ending above the window gives the floor the whole window.
                            if (wallBottom < RenderState.xLookup[column])
                            {
                                wallBottom = RenderState.xLookup[column];
                            }
                            int newFloorFrom = wallBottom;
                            int newFloorTo = RenderState.yLookup[column];
                            for (int row = newFloorFrom; row < floorFrom; row++)
                            {
                                floorStarts[row] = column;
                            }
                            for (int row = floorTo; row < newFloorTo; row++)
                            {
                                floorStarts[row] = column;
                            }
                            for (int row = floorFrom; row < newFloorFrom; row++)
                            {
                                if (column - floorStarts[row] > 0)
                                {
                                    DrawFloorSpan(floorStarts[row], row, column - floorStarts[row]);
                                }
                            }
                            for (int row = newFloorTo; row < floorTo; row++)
                            {
                                if (column - floorStarts[row] > 0)
                                {
                                    DrawFloorSpan(floorStarts[row], row, column - floorStarts[row]);
                                }
                            }
                            floorFrom = newFloorFrom;
                            floorTo = newFloorTo;
                        }
                        // Shrinks the window behind this wall: clip-start moves the top edge down
                        // to the wall's bottom, and clip-end moves the bottom edge up to the
                        // wall's top. With both set, as for a solid wall, the window becomes
                        // empty.
                        if (((int)flags & clipStartFlag) != 0 && wallBottom > RenderState.xLookup[column])
                        {
                            RenderState.xLookup[column] = wallBottom;
                        }
                        if (((int)flags & clipEndFlag) != 0 && wallTop < RenderState.yLookup[column])
                        {
                            RenderState.yLookup[column] = wallTop;
                        }
                        // Counted once per column: a closed column takes the branch at the top of
                        // the loop from then on and never reaches this line again in the frame.
                        if (RenderState.xLookup[column] >= RenderState.yLookup[column])
                        {
                            openColumns--;
                        }
                        // ratio is world units per screen row at this column, since a height h
                        // projects to h / ratio rows. For example, a wall 100 units ahead with
                        // halfWidth 160 gives ratio 0.625, step 0.625 * 65536 = 40960 and level
                        // 512 / 0.625 = 819, clamped to 255; farther columns get smaller levels.
                        float ratio = scale / depth;
                        int level = (int)(512f / ratio);
                        if (level < 0)
                        {
                            level = 0;
                        }
                        if (level > 255)
                        {
                            level = 255;
                        }
                        int shade = level;
                        int step = (int)(ratio * 65536f);
                        // Vertical texture start in 16.16 fixed point, counted from the horizon
                        // and offset by the segment's V offset and eyeHeight.
                        int coord = (wallTop - RenderState.centreY - RenderState.offsetY) * step - (textureOffsetV + RenderState.eyeHeight) * 65536;
                        // texU and depth are both linear in the screen column, so their quotient
                        // gives a perspective-correct texture column. For a wall from (-50,100) to
                        // (50,100) in view space, it runs from 0 at the left end to Length at the
                        // right end, before textureOffsetU is added.
                        int textureColumn = (int)(texU / depth + (float)textureOffsetU);
                        if (wallBottom - wallTop > 0)
                        {
                            // Wall textures are read as 128 texels per texture column, so the
                            // wrapped column times 128 selects the column and DrawColumn adds the
                            // wrapped row.
                            DrawColumn(RenderState.rowOffsets[wallTop] + column,
                                wallBottom - wallTop,
                                wallTexture,
                                step,
                                coord,
                                shade,
                                (textureColumn & 127) << 7);
                        }
                    }
                    // top and bottom are subtracted because they are now rows, which grow
                    // downward, while their steps were computed for heights.
                    texU += texUStep;
                    depth += depthStep;
                    top -= topStep;
                    bottom -= bottomStep;
                    column++;
                }
                // Draws the spans still open at the right end of the range, up to endColumn.
                if (((int)flags & ceilingFlag) != 0)
                {
                    for (int row = ceilingFrom; row < ceilingTo; row++)
                    {
                        if (column - ceilingStarts[row] > 0)
                        {
                            DrawCeilingSpan(ceilingStarts[row], row, column - ceilingStarts[row]);
                        }
                    }
                }
                if (((int)flags & floorFlag) != 0)
                {
                    for (int row = floorFrom; row < floorTo; row++)
                    {
                        if (column - floorStarts[row] > 0)
                        {
                            DrawFloorSpan(floorStarts[row], row, column - floorStarts[row]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Uses the same column walk and span collection as DrawWalls but draws no wall column. It
        /// draws the ceiling above the top line and the floor below the bottom line, then narrows
        /// each window to the gap between them. Unlike DrawWalls, it never changes openColumns.
        /// </summary>
        private void DrawPortals(int startColumn, int endColumn, float top, float topStep, float bottom, float bottomStep, byte flags)
        {
            try
            {
                // One array holds the span starts for both ceiling rows and floor rows.
                int[] spanStarts = ceilingSpanStarts;
                startColumn += RenderState.centreX;
                endColumn += RenderState.centreX;
                top = RenderState.centreY - top + RenderState.offsetY;
                bottom = RenderState.centreY - bottom + RenderState.offsetY;
                int ceilingTo;
                int ceilingFrom = ceilingTo = RenderState.xLookup[startColumn];
                int floorTo;
                int floorFrom = floorTo = RenderState.yLookup[startColumn];
                int column = startColumn;
                for (; column < endColumn; column++)
                {
                    bool closed = false;
                    if (RenderState.xLookup[column] >= RenderState.yLookup[column])
                    {
                        if (((int)flags & ceilingFlag) != 0)
                        {
                            for (int row = ceilingFrom; row < ceilingTo; row++)
                            {
                                if (column - spanStarts[row] > 0)
                                {
                                    DrawCeilingSpan(spanStarts[row], row, column - spanStarts[row]);
                                }
                            }
                            ceilingFrom = ceilingTo;
                        }
                        if (((int)flags & floorFlag) != 0)
                        {
                            for (int row = floorFrom; row < floorTo; row++)
                            {
                                if (column - spanStarts[row] > 0)
                                {
                                    DrawFloorSpan(spanStarts[row], row, column - spanStarts[row]);
                                }
                            }
                            floorFrom = floorTo;
                        }
                        closed = true;
                    }
                    if (!closed)
                    {
                        int wallTop = (int)top;
                        int wallBottom = (int)bottom;
                        if (wallTop < RenderState.xLookup[column])
                        {
                            wallTop = RenderState.xLookup[column];
                        }
                        if (wallBottom > RenderState.yLookup[column])
                        {
                            wallBottom = RenderState.yLookup[column];
                        }
                        // 2 is the value of ceilingFlag.
                        if (((int)flags & 2) != 0)
                        {
                            if (wallTop > RenderState.yLookup[column])
                            {
                                wallTop = RenderState.yLookup[column];
                            }
                            int newCeilingFrom = RenderState.xLookup[column];
                            int newCeilingTo = wallTop;
                            for (int row = newCeilingFrom; row < ceilingFrom; row++)
                            {
                                spanStarts[row] = column;
                            }
                            for (int row = ceilingTo; row < newCeilingTo; row++)
                            {
                                spanStarts[row] = column;
                            }
                            for (int row = ceilingFrom; row < newCeilingFrom; row++)
                            {
                                if (column - spanStarts[row] > 0)
                                {
                                    DrawCeilingSpan(spanStarts[row], row, column - spanStarts[row]);
                                }
                            }
                            for (int row = newCeilingTo; row < ceilingTo; row++)
                            {
                                if (column - spanStarts[row] > 0)
                                {
                                    DrawCeilingSpan(spanStarts[row], row, column - spanStarts[row]);
                                }
                            }
                            ceilingFrom = newCeilingFrom;
                            ceilingTo = newCeilingTo;
                        }
                        if (((int)flags & floorFlag) != 0)
                        {
                            if (wallBottom < RenderState.xLookup[column])
                            {
                                wallBottom = RenderState.xLookup[column];
                            }
                            int newFloorFrom = wallBottom;
                            int newFloorTo = RenderState.yLookup[column];
                            for (int row = newFloorFrom; row < floorFrom; row++)
                            {
                                spanStarts[row] = column;
                            }
                            for (int row = floorTo; row < newFloorTo; row++)
                            {
                                spanStarts[row] = column;
                            }
                            for (int row = floorFrom; row < newFloorFrom; row++)
                            {
                                if (column - spanStarts[row] > 0)
                                {
                                    DrawFloorSpan(spanStarts[row], row, column - spanStarts[row]);
                                }
                            }
                            for (int row = newFloorTo; row < floorTo; row++)
                            {
                                if (column - spanStarts[row] > 0)
                                {
                                    DrawFloorSpan(spanStarts[row], row, column - spanStarts[row]);
                                }
                            }
                            floorFrom = newFloorFrom;
                            floorTo = newFloorTo;
                        }
                        // Here the window keeps the gap: clip-start moves the top edge down to the
                        // top line and clip-end moves the bottom edge up to the bottom line, the
                        // reverse pairing from DrawWalls.
                        if (((int)flags & clipStartFlag) != 0 && wallTop > RenderState.xLookup[column])
                        {
                            RenderState.xLookup[column] = wallTop;
                        }
                        if (((int)flags & clipEndFlag) != 0 && wallBottom < RenderState.yLookup[column])
                        {
                            RenderState.yLookup[column] = wallBottom;
                        }
                    }
                    top -= topStep;
                    bottom -= bottomStep;
                }
                // As in DrawWalls, spans still open at the end of the range are drawn up to it.
                if (((int)flags & ceilingFlag) != 0)
                {
                    for (int row = ceilingFrom; row < ceilingTo; row++)
                    {
                        if (column - spanStarts[row] > 0)
                        {
                            DrawCeilingSpan(spanStarts[row], row, column - spanStarts[row]);
                        }
                    }
                }
                if (((int)flags & floorFlag) != 0)
                {
                    for (int row = floorFrom; row < floorTo; row++)
                    {
                        if (column - spanStarts[row] > 0)
                        {
                            DrawFloorSpan(spanStarts[row], row, column - spanStarts[row]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Projects a segment seen from its front side and draws it. If BackFloorHeight equals
        /// BackCeilingHeight it is drawn as one solid wall; otherwise a lower piece is drawn first
        /// and then an upper piece.
        /// </summary>
        private void DrawFrontSegment(int index)
        {
            // Makes the endpoints relative to the camera, then rotates them so that y is depth
            // ahead of the view and x is the sideways offset.
            float ax = RenderState.walls[index].X1 - RenderState.cameraX;
            float ay = RenderState.walls[index].Y1 - RenderState.cameraY;
            float bx = RenderState.walls[index].X2 - RenderState.cameraX;
            float by = RenderState.walls[index].Y2 - RenderState.cameraY;
            // The rotated x goes into a temporary because ay is overwritten before ax, and both
            // results need the unrotated values.
            float rotatedAx = ax * viewCos - ay * viewSin;
            ay = ax * viewSin + ay * viewCos;
            ax = rotatedAx;
            float rotatedBx = bx * viewCos - by * viewSin;
            by = bx * viewSin + by * viewCos;
            bx = rotatedBx;
            // Skips a segment lying wholly behind the camera.
            if (ay < 0.0F && by < 0.0F)
            {
                return;
            }
            // Twice the signed area of the triangle camera-A-B, used as the divisor for every
            // interpolation below; zero means the camera lies on the segment's line.
            float cross = ax * by - bx * ay;
            if (cross == 0.0F)
            {
                return;
            }
            float dy = by - ay;
            float dx = bx - ax;
            float leftColumn;
            // Projects endpoint A to a centre-relative column as x * halfWidth / depth; for
            // example, x 10 at depth 20 with halfWidth 160 gives column 80. An endpoint behind the
            // camera takes the screen edge instead.
            if (ay >= 0.0F)
            {
                leftColumn = ax * (float)RenderState.halfWidth / ay;
                if (leftColumn < (float)leftEdge)
                {
                    leftColumn = leftEdge;
                }
            }
            else
            {
                leftColumn = leftEdge;
            }
            float rightColumn;
            if (by >= 0.0F)
            {
                rightColumn = bx * (float)RenderState.halfWidth / by;
                if (rightColumn > (float)rightEdge)
                {
                    rightColumn = rightEdge;
                }
            }
            else
            {
                rightColumn = rightEdge;
            }
            // An empty or reversed column range is skipped.
            if (leftColumn >= rightColumn)
            {
                return;
            }
            // Starts as floor plus clip-end (9). A segment whose back floor and back ceiling
            // heights match is closed, so ceiling and clip-start (18) are added, giving 27.
            byte flags = 9;
            if (RenderState.walls[index].BackFloorHeight == RenderState.walls[index].BackCeilingHeight)
            {
                flags |= 18;
            }
            // A closed segment is drawn from ceiling to floor in one pass; an open one first draws
            // only the lower piece, from BackFloorHeight down to FloorHeight.
            int upperHeight = ((flags & ceilingFlag) == 0 ? RenderState.walls[index].BackFloorHeight : RenderState.walls[index].CeilingHeight)
                - RenderState.eyeHeight;
            int lowerHeight = RenderState.walls[index].FloorHeight - RenderState.eyeHeight;
            int offsetBottom;
            int offsetTop = offsetBottom = 0;
            // With both offsets zero this reduces to top = upperHeight * (dy * column - dx *
            // halfWidth) / cross, which is linear in the column. For a wall from (-50,100) to
            // (50,100) in view space, cross is -10000, and upperHeight 32 gives top 32 * 100 * 160
            // / 10000 = 51.2 rows above the horizon with topStep 0.
            float topNumerator = (float)upperHeight * dy - (float)offsetTop * ay;
            float term = (float)offsetTop * ax - (float)upperHeight * dx;
            float top = (topNumerator * leftColumn + term * RenderState.halfWidth) / cross;
            float topStep = topNumerator / cross;
            float bottomNumerator = (float)lowerHeight * dy - (float)offsetBottom * ay;
            term = (float)offsetBottom * ax - (float)lowerHeight * dx;
            float bottom = (bottomNumerator * leftColumn + term * RenderState.halfWidth) / cross;
            float bottomStep = bottomNumerator / cross;
            // Texture numbers are 1-based indexes into RenderState's arrays; floor and ceiling
            // textures come from overlayImages.
            wallTexture = RenderState.textureImages[RenderState.walls[index].WallTexture - 1];
            floorTexture = RenderState.overlayImages[RenderState.walls[index].FloorTexture - 1];
            ceilingTexture = RenderState.overlayImages[RenderState.walls[index].CeilingTexture - 1];
            textureOffsetU = (byte)RenderState.walls[index].OffsetX;
            textureOffsetV = (byte)RenderState.walls[index].OffsetY;
            // Set before DrawWalls runs, so the spans drawn inside it use this segment's planes.
            ceilingHeight = RenderState.walls[index].CeilingHeight - RenderState.eyeHeight;
            floorHeight = RenderState.eyeHeight - RenderState.walls[index].FloorHeight;
            ceilingSin = (int)((float)ceilingHeight * 1024f * viewSin);
            ceilingCos = (int)((float)ceilingHeight * 1024f * viewCos);
            floorSin = (int)((float)floorHeight * 1024f * viewSin);
            floorCos = (int)((float)floorHeight * 1024f * viewCos);
            // texU and depth are the numerator and denominator of the texture column, each linear
            // in the screen column; cross is passed as scale so that scale / depth gives world
            // units per row.
            float texU = RenderState.walls[index].Length * ((float)RenderState.halfWidth * ax - leftColumn * ay);
            float texUStep = -RenderState.walls[index].Length * ay;
            float depth = leftColumn * dy - (float)RenderState.halfWidth * dx;
            float depthStep = dy;
            DrawWalls((int)leftColumn,
                (int)rightColumn,
                top,
                topStep,
                bottom,
                bottomStep,
                flags,
                texU,
                texUStep,
                depth,
                depthStep,
                cross);

            // A closed segment was drawn whole in the first pass.
            if ((flags & 2) != 0)
            {
                return;
            }
            // Upper piece of an open segment, from CeilingHeight down to BackCeilingHeight: flags
            // 18 draw the ceiling above it and move each window's top edge to its bottom. The
            // texture and depth values from the first pass are reused, since the column range is
            // the same.
            upperHeight = RenderState.walls[index].CeilingHeight - RenderState.eyeHeight;
            lowerHeight = RenderState.walls[index].BackCeilingHeight - RenderState.eyeHeight;
            offsetTop = offsetBottom = 0;
            if (cross != 0.0F)
            {
                float upperNumerator = (float)upperHeight * dy - (float)offsetTop * ay;
                float upperTerm = (float)offsetTop * ax - (float)upperHeight * dx;
                top = (upperNumerator * leftColumn + upperTerm * RenderState.halfWidth) / cross;
                topStep = upperNumerator / cross;
                float lowerNumerator = (float)lowerHeight * dy - (float)offsetBottom * ay;
                upperTerm = (float)offsetBottom * ax - (float)lowerHeight * dx;
                bottom = (lowerNumerator * leftColumn + upperTerm * RenderState.halfWidth) / cross;
                bottomStep = lowerNumerator / cross;
            }
            else
            {
                top = upperHeight >= 0 ? (float)bottomLimit : (float)topLimit;
                topStep = 0.0F;
                bottom = lowerHeight >= 0 ? (float)bottomLimit : (float)topLimit;
                bottomStep = 0.0F;
            }
            flags = 18;
            DrawWalls((int)leftColumn,
                (int)rightColumn,
                top,
                topStep,
                bottom,
                bottomStep,
                flags,
                texU,
                texUStep,
                depth,
                depthStep,
                cross);
        }

        /// <summary>
        /// Projects a segment seen from its back side as an opening and fills its floor and ceiling
        /// through DrawPortals. A segment with BackFloorHeight equal to BackCeilingHeight has no
        /// opening and is skipped.
        /// </summary>
        private void DrawBackSegment(int index)
        {
            // A segment with matching back floor and back ceiling heights has no opening to draw
            // through.
            if (RenderState.walls[index].BackFloorHeight == RenderState.walls[index].BackCeilingHeight)
            {
                return;
            }
            float ax = RenderState.walls[index].X1 - RenderState.cameraX;
            float ay = RenderState.walls[index].Y1 - RenderState.cameraY;
            float bx = RenderState.walls[index].X2 - RenderState.cameraX;
            float by = RenderState.walls[index].Y2 - RenderState.cameraY;
            // Seen from the back, B is the left endpoint and A the right, so the two points swap
            // roles in every formula below, including cross.
            float rotatedBx = bx * viewCos - by * viewSin;
            by = bx * viewSin + by * viewCos;
            bx = rotatedBx;
            float rotatedAx = ax * viewCos - ay * viewSin;
            ay = ax * viewSin + ay * viewCos;
            ax = rotatedAx;
            if (by < 0.0F && ay < 0.0F)
            {
                return;
            }
            float cross = bx * ay - ax * by;
            if (cross == 0.0F)
            {
                return;
            }
            float dy = ay - by;
            float dx = ax - bx;
            float leftColumn;
            if (by >= 0.0F)
            {
                leftColumn = bx * (float)RenderState.halfWidth / by;
                if (leftColumn < (float)leftEdge)
                {
                    leftColumn = leftEdge;
                }
            }
            else
            {
                leftColumn = leftEdge;
            }
            float rightColumn;
            if (ay >= 0.0F)
            {
                rightColumn = ax * (float)RenderState.halfWidth / ay;
                if (rightColumn > (float)rightEdge)
                {
                    rightColumn = rightEdge;
                }
            }
            else
            {
                rightColumn = rightEdge;
            }
            if (leftColumn >= rightColumn)
            {
                return;
            }
            // The opening runs from BackFloorHeight to BackCeilingHeight; its edges are projected
            // as in DrawFrontSegment.
            int upperHeight = RenderState.walls[index].BackCeilingHeight - RenderState.eyeHeight;
            int lowerHeight = RenderState.walls[index].BackFloorHeight - RenderState.eyeHeight;
            int offsetBottom;
            int offsetTop = offsetBottom = 0;
            float topNumerator = (float)upperHeight * dy - (float)offsetTop * by;
            float term = (float)offsetTop * bx - (float)upperHeight * dx;
            float top = (topNumerator * leftColumn + term * RenderState.halfWidth) / cross;
            float topStep = topNumerator / cross;
            float bottomNumerator = (float)lowerHeight * dy - (float)offsetBottom * by;
            term = (float)offsetBottom * bx - (float)lowerHeight * dx;
            float bottom = (bottomNumerator * leftColumn + term * RenderState.halfWidth) / cross;
            float bottomStep = bottomNumerator / cross;
            // The planes around the opening use LowerTexture for the floor and UpperTexture for
            // the ceiling, with heights from the back values; DrawPortals does not read
            // wallTexture or the texture offsets.
            floorTexture = RenderState.overlayImages[RenderState.walls[index].LowerTexture - 1];
            ceilingTexture = RenderState.overlayImages[RenderState.walls[index].UpperTexture - 1];
            ceilingHeight = RenderState.walls[index].BackCeilingHeight - RenderState.eyeHeight;
            floorHeight = RenderState.eyeHeight - RenderState.walls[index].BackFloorHeight;
            ceilingSin = (int)((float)ceilingHeight * 1024F * viewSin);
            ceilingCos = (int)((float)ceilingHeight * 1024F * viewCos);
            floorSin = (int)((float)floorHeight * 1024F * viewSin);
            floorCos = (int)((float)floorHeight * 1024F * viewCos);
            // All four flags: draws both planes and narrows each window to the opening.
            byte flags = 27;
            DrawPortals((int)leftColumn, (int)rightColumn, top, topStep, bottom, bottomStep, flags);
        }

        /// <summary>
        /// Recursive walk of the segment tree in RenderState.walls. A child index of 0 means no
        /// child, so node 0 can only be the root. When IsFacing is true, FrontChild is visited
        /// before the segment is drawn and BackChild after; otherwise the order is reversed.
        /// Whatever is drawn earlier clips what is drawn later through the shared windows.
        /// </summary>
        private void RenderNode(int index)
        {
            // Every column is closed, so nothing further can be drawn.
            if (openColumns == 0)
            {
                return;
            }
            // Out-of-range indexes are ignored rather than followed.
            if (index >= RenderState.walls.Length || index < 0)
            {
                return;
            }
            if (IsFacing(index))
            {
                if (RenderState.walls[index].FrontChild != 0)
                {
                    RenderNode(RenderState.walls[index].FrontChild);
                }
                DrawFrontSegment(index);
                // Drawing the segment may have closed the last open columns, in which case the
                // second subtree is skipped.
                if (openColumns == 0)
                {
                    return;
                }
                if (RenderState.walls[index].BackChild != 0)
                {
                    RenderNode(RenderState.walls[index].BackChild);
                }
            }
            else
            {
                if (RenderState.walls[index].BackChild != 0)
                {
                    RenderNode(RenderState.walls[index].BackChild);
                }
                DrawBackSegment(index);
                if (openColumns == 0)
                {
                    return;
                }
                if (RenderState.walls[index].FrontChild != 0)
                {
                    RenderNode(RenderState.walls[index].FrontChild);
                }
            }
        }

        private void FinishFrame()
        {
        }

        /// <summary>
        /// Draws one frame: reads the view sine and cosine, scales the camera position into span
        /// coordinates, opens every column's window to the full buffer height, then walks the tree
        /// from node 0.
        /// </summary>
        public void Render()
        {
            viewSin = RenderState.sinTable[RenderState.viewAngle];
            viewCos = RenderState.cosTable[RenderState.viewAngle];
            // For example, cameraX 10.5 gives 10752, whose top six of 16 bits select texel 10.
            cameraU = (int)(RenderState.cameraX * 1024f) & 65535;
            cameraV = (int)(RenderState.cameraY * 1024f) & 65535;
            // xLookup holds each column's top open row and yLookup the row just past its bottom;
            // drawing only happens between them.
            for (int column = 0; column < RenderState.bufferWidth; column++)
            {
                RenderState.xLookup[column] = 0;
                RenderState.yLookup[column] = RenderState.bufferHeight;
            }
            // Every column starts open, and DrawWalls counts them down.
            openColumns = RenderState.bufferWidth;
            RenderNode(0);
            FinishFrame();
        }

        /// <summary>
        /// Writes length pixels along one screen row starting at offset. coord holds two 16-bit
        /// texture coordinates whose top six bits each index a 64 by 64 texture, and step advances
        /// both once per pixel. Shade plus RenderState.defaultDepth is clamped to 0..255 and
        /// combined with every texel.
        /// </summary>
        private void DrawSpan(int offset, int length, ImagePixelBuffer texture, int step, int coord, int shade)
        {
            if (texture == null)
            {
                return;
            }
            int[] target = RenderState._renderTarget;
            int[] pixels = texture._pixels;
            int position = coord;
            shade += RenderState.defaultDepth;
            if (shade > 255)
            {
                shade = 255;
            }
            if (shade < 0)
            {
                shade = 0;
            }
            // Copies shade into all three low bytes, and the mask 16711422 (0xFEFEFE) then clears
            // the low bit of each byte.
            shade = (shade << 16) + (shade << 8) + shade;
            shade &= 16711422;
            int tint = shade;
            for (; length > 0; length--)
            {
                // (position >> 20) & 4032 is the top six bits of the high half times 64 (4032 is
                // 63 << 6), and (position >> 10) & 63 is the top six bits of the low half, giving
                // row * 64 + column.
                int color = pixels[(position >> 20 & 4032) + (position >> 10 & 63)];
                // Per-byte bit test: the combined value is masked with 0x80808080 (2155905152) as
                // a long so bit 31 is kept, and the shift by 7 leaves 0 or 1 in the low bit of
                // each byte.
                int mask = (int)((((tint ^ color) >> 1 ^ (tint >> 1) + (color >> 1)) & 2155905152L) >> 7);
                // Turns each byte's 0 or 1 into 0x00 or 0xFF, since x * 256 - x is 255 times x in
                // each byte.
                mask = (mask << 8) - mask;
                // Each channel keeps its byte of tint + color + 1 where the mask is 0xFF and
                // becomes 0 elsewhere.
                color = mask & (tint + color + 1);
                target[offset++] = color;
                position += step;
            }
        }

        /// <summary>
        /// Writes length pixels down one screen column starting at offset, moving defaultWidth
        /// entries per pixel. textureRow selects a 128-texel texture column, and the high 16 bits
        /// of the position, wrapped to 0..127, select the texel in it. Shade and per-channel
        /// blending work as in DrawSpan.
        /// </summary>
        private void DrawColumn(int offset, int length, ImagePixelBuffer texture, int step, int coord, int shade, int textureRow)
        {
            if (texture == null)
            {
                return;
            }
            int stride = RenderState.defaultWidth;
            int[] target = RenderState._renderTarget;
            int[] pixels = texture._pixels;
            int position = coord;
            shade += RenderState.defaultDepth;
            if (shade > 255)
            {
                shade = 255;
            }
            if (shade < 0)
            {
                shade = 0;
            }
            shade = (shade << 16) + (shade << 8) + shade;
            shade &= 16711422;
            int tint = shade;
            while (length > 0)
            {
                int color = pixels[(position >> 16 & 127) + textureRow];
                int mask = (int)((((tint ^ color) >> 1 ^ (tint >> 1) + (color >> 1)) & 2155905152L) >> 7);
                mask = (mask << 8) - mask;
                color = mask & (tint + color + 1);
                target[offset] = color;
                position += step;
                length--;
                offset += stride;
            }
        }
    }
}
