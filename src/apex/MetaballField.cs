/*
 * Each frame, a summed field from the active blobs is sampled at all 3375 grid corners, and the
 * iso-surface is rebuilt from the corner values. Corner positions are fixed by the constructor,
 * and per-frame work only rewrites each corner's _power and its edge slots. Reset must run before
 * the first update or rebuild, because until then the _blobs entries are null and CalculateBlobs
 * would dereference them. The intended frame order is an Update method to move the blobs, then
 * CalculateBlobs. That call resets the static PointPools counters, fills its point and normal
 * pools, and hands faces to Emitter, so any other user of PointPools is overwritten.
 */
using GarvoVan.apex11;
using System;

namespace GarvoVan.apex
{
    /// <summary>
    /// Metaballs for Part05: moves the blobs of both scenes, samples their summed field on a
    /// 15 x 15 x 15 grid of MarchingCube corners (one CubeGrid per layer) and rebuilds Emitter's
    /// points and faces from the iso-surface with marching cubes every frame.
    /// </summary>
    public class MetaballField
    {
        /// <summary>
        /// Corners per axis, so 14 cubes per axis.
        /// </summary>
        private const int GridSize = 15;
        /// <summary>
        /// The 14 steps per axis span 224 units, so corner offsets run from -112 to +112 around the
        /// grid centre.
        /// </summary>
        private const float GridStep = 16f;
        /// <summary>
        /// Grid centre in pool coordinates: SurfaceMesh.TranslateVertices subtracts (0, 114, 240),
        /// which puts this point on Part05's rotation centre and so in the middle of the screen.
        /// </summary>
        private const float CentreY = 114f;
        /// <summary>
        /// With GridStep 16 and a middle index of 7, the z layers sit at 128..352 and the y rows at
        /// 2..226.
        /// </summary>
        private const float CentreZ = 240f;
        /// <summary>
        /// A blob alone reaches this field value at the distance sqrt(_power - 1).
        /// </summary>
        private const float IsoLevel = 1f;
        /// <summary>
        /// The length SurfaceMesh.ComputeVertexNormals gives, which RenderFaces' offset of 128
        /// turns into environment map coordinates of 41..215.
        /// </summary>
        private const float NormalLength = 87f;
        /// <summary>
        /// The 11 blobs are laid out in _blobs as indices 0-4 for the floor ring, 5 for the body
        /// and 6-10 for the droplets.
        /// </summary>
        private const int FloorBlobCount = 5;
        private const int DropletCount = 5;
        /// <summary>
        /// A blob's _power is its radius squared, so a lone floor blob's surface lies about 24
        /// units, or 1.5 grid steps, from its centre.
        /// </summary>
        private const float FloorBlobRadius = 24f;
        /// <summary>
        /// The body reaches about 36 units, a little over two grid steps, so it stays well inside
        /// the ±112 grid even with droplets merged in.
        /// </summary>
        private const float BodyRadius = 36f;
        private const float DropletRadius = 22f;

        /// <summary>
        /// Corner offsets of a cube: corners 0-3 go round the lower z face, 4-7 round the upper.
        /// </summary>
        private static readonly int[] CornerX = { 0, 1, 1, 0, 0, 1, 1, 0 };
        /// <summary>
        /// Entry k of these three tables gives the offset of corner k, and that corner sets bit k
        /// of the case index in AddCubeFaces.
        /// </summary>
        private static readonly int[] CornerY = { 0, 0, 1, 1, 0, 0, 1, 1 };
        private static readonly int[] CornerZ = { 0, 0, 0, 0, 1, 1, 1, 1 };
        /// <summary>
        /// Each cube edge is the x, y or z edge (slot 0, 3 or 8) that starts at one of its corners;
        /// edges 0-3 join corners 0-1, 1-2, 2-3, 3-0, edges 4-7 the same above, 8-11 go up from 0-3.
        /// </summary>
        private static readonly int[] EdgeCorner = { 0, 1, 3, 0, 4, 5, 7, 4, 0, 1, 2, 3 };
        /// <summary>
        /// For example, edge 1 joins corners 1 and 2. That is the y edge starting at corner 1, so
        /// it is read from slot 3 of the corner one step along x. Edge 10 rises from corner 2, so
        /// it is read from slot 8 of the corner at (x+1, y+1).
        /// </summary>
        private static readonly int[] EdgeSlot = { 0, 3, 0, 3, 0, 3, 0, 3, 8, 8, 8, 8 };

        /// <summary>
        /// Emitter receives the faces. The points they index live in PointPools, not in the mesh
        /// itself.
        /// </summary>
        public SurfaceMesh Emitter;
        /// <summary>
        /// There is one layer per z index, and each layer's _cubes[x, y] doubles as a grid corner
        /// and as the cube whose lower corner it is.
        /// </summary>
        private CubeGrid[] _layers;
        /// <summary>
        /// The entries stay null until Reset fills them.
        /// </summary>
        private Blob[] _blobs;
        /// <summary>
        /// The blobs of the group range CalculateBlobs was called with.
        /// </summary>
        private Blob[] _activeBlobs;
        /// <summary>
        /// Only the first _activeCount entries of _activeBlobs are current; later entries may hold
        /// blobs from an earlier, wider group range.
        /// </summary>
        private int _activeCount;

        public MetaballField(ITexturedRenderer renderer)
        {
            Emitter = new SurfaceMesh(renderer);
            _layers = new CubeGrid[GridSize];
            // Integer division gives 7, so index 7 on each axis lands exactly on the grid centre.
            int half = GridSize / 2;
            for (int z = 0; z < GridSize; z++)
            {
                _layers[z] = new CubeGrid();
                for (int y = 0; y < GridSize; y++)
                {
                    for (int x = 0; x < GridSize; x++)
                    {
                        MarchingCube corner = _layers[z]._cubes[x, y];
                        // For example, x = 0 gives -112 and x = 14 gives +112. The grid is centred
                        // on x = 0, while y and z are centred on CentreY and CentreZ.
                        corner._x = (x - half) * GridStep;
                        corner._y = CentreY + (y - half) * GridStep;
                        corner._z = CentreZ + (z - half) * GridStep;
                    }
                }
            }
            // The array holds exactly the floor blobs, one body and the droplets, matching the
            // index ranges Reset fills.
            _blobs = new Blob[FloorBlobCount + 1 + DropletCount];
            // Every blob could fall in the requested range, so the active list needs the same
            // length.
            _activeBlobs = new Blob[_blobs.Length];
        }

        /// <summary>
        /// Creates the blobs: group 1 for the floor scene, group 3 the quicksilver body and group 4
        /// its droplets.
        /// </summary>
        public void Reset()
        {
            // Calling Reset again replaces every blob with a new object. Floor blobs and droplets
            // have no set position until their Update method runs.
            for (int i = 0; i < FloorBlobCount; i++)
            {
                _blobs[i] = NewBlob(1, FloorBlobRadius);
            }
            // Only y and z of the body are set here, and neither Update method moves it, so it
            // keeps this position for the whole scene.
            _blobs[FloorBlobCount] = NewBlob(3, BodyRadius);
            _blobs[FloorBlobCount]._y = CentreY;
            _blobs[FloorBlobCount]._z = CentreZ;
            for (int i = 0; i < DropletCount; i++)
            {
                _blobs[FloorBlobCount + 1 + i] = NewBlob(4, DropletRadius);
            }
        }

        /// <summary>
        /// Group decides which CalculateBlobs range includes the blob. For example, a range of 1..1
        /// takes the floor ring alone, and 3..4 takes the body with its droplets.
        /// </summary>
        private static Blob NewBlob(int group, float radius)
        {
            // The field's +1 makes the surface radius sqrt(radius * radius - 1), close enough.
            return new Blob { Group = group, _power = radius * radius };
        }

        /// <summary>
        /// Floor scene: the group 1 blobs circle the centre in the horizontal plane on one radius
        /// that swings between 25 and 70, so the ring melts into one mass and breaks apart again,
        /// each blob bobbing up and down a little.
        /// </summary>
        public void UpdateOrbitBlobsSlow(float timer)
        {
            for (int i = 0; i < FloorBlobCount; i++)
            {
                Blob blob = _blobs[i];
                // The five blobs are spaced 72 degrees apart and all advance together at 0.03
                // radians per timer unit.
                float angle = timer * 0.03f + i * (2f * (float)Math.PI / FloorBlobCount);
                // Sin swings between -1 and 1, so the ring radius runs from 47.5 - 22.5 = 25 to
                // 47.5 + 22.5 = 70. At radius 70 plus the 24 reach, a blob's edge is about 94 from
                // the centre, inside the grid's 112.
                float radius = 47.5f + 22.5f * (float)Math.Sin(timer * 0.05f);
                blob._x = radius * (float)Math.Cos(angle);
                // Each blob gets its own phase (i * 1.3), so the ring does not rise and fall as
                // one piece. The ±20 bob keeps the surface between about y 70 and 158.
                blob._y = CentreY + 20f * (float)Math.Sin(timer * 0.07f + i * 1.3f);
                blob._z = CentreZ + radius * (float)Math.Sin(angle);
            }
        }

        /// <summary>
        /// Quicksilver scene: the body (group 3) stays at the centre while the droplets (group 4)
        /// swing through it on Lissajous paths of their own speeds, splitting off and flowing back.
        /// </summary>
        public void UpdateQuicksilverSceneBlobs(float timer)
        {
            for (int i = 0; i < DropletCount; i++)
            {
                Blob blob = _blobs[FloorBlobCount + 1 + i];
                // Droplet speeds step from 0.02 to 0.036 across the five droplets, so their paths
                // drift out of step with each other over time.
                float t = timer * (0.02f + i * 0.004f);
                // The x and z swings of 72 plus the 22 reach stay inside the grid's ±112.
                // Different frequencies per axis and phases of i, 2i and 3i give each droplet its
                // own path.
                blob._x = 72f * (float)Math.Sin(t * 1.3f + i);
                // The y swing of ±50 keeps a lone droplet's surface between about y 42 and 186.
                blob._y = CentreY + 50f * (float)Math.Sin(t * 1.7f + i * 2f);
                blob._z = CentreZ + 72f * (float)Math.Cos(t * 1.1f + i * 3f);
            }
        }

        /// <summary>
        /// Rebuilds Emitter's points and faces from the iso-surface of the blobs whose Group lies in
        /// firstGroup..lastGroup. The timer is not needed here: the Update methods have already
        /// moved the blobs for it.
        /// </summary>
        public void CalculateBlobs(float timer, int firstGroup, int lastGroup)
        {
            // Counting restarts on every call, so a narrower range than last time simply leaves
            // stale entries past _activeCount unused.
            _activeCount = 0;
            foreach (Blob blob in _blobs)
            {
                // Both ends of the range are inclusive.
                if (blob.Group >= firstGroup && blob.Group <= lastGroup)
                {
                    _activeBlobs[_activeCount++] = blob;
                }
            }
            // All 15 * 15 * 15 = 3375 corners are sampled, each costing one pass over the active
            // blobs.
            for (int z = 0; z < GridSize; z++)
            {
                for (int y = 0; y < GridSize; y++)
                {
                    for (int x = 0; x < GridSize; x++)
                    {
                        MarchingCube corner = _layers[z]._cubes[x, y];
                        corner._power = FieldAt(corner._x, corner._y, corner._z);
                    }
                }
            }
            // Both counters restart at zero, so each call overwrites the previous frame's points
            // and faces instead of appending.
            PointPools._poolCursor = 0;
            PointPools._faceCount = 0;
            // This must run before AddCubeFaces, which builds triangles from the point indices
            // stored here.
            AddEdgePoints();
            AddCubeFaces();
        }

        /// <summary>
        /// For example, a floor blob with _power 576 and a corner 16 units away gives 576 / 257 ≈
        /// 2.24, which is inside. At 24 units it gives 576 / 577 ≈ 0.998, which is just outside.
        /// </summary>
        private float FieldAt(float x, float y, float z)
        {
            float sum = 0f;
            for (int i = 0; i < _activeCount; i++)
            {
                Blob blob = _activeBlobs[i];
                float dx = x - blob._x;
                float dy = y - blob._y;
                float dz = z - blob._z;
                // The 1 keeps a blob sitting exactly on a corner finite.
                sum += blob._power / (dx * dx + dy * dy + dz * dz + 1f);
            }
            return sum;
        }

        /// <summary>
        /// Puts one point on every grid edge the surface crosses and stores its index in slot 0, 3
        /// or 8 (the x, y or z edge) of the edge's lower corner. At most 3 * 15 * 15 * 14 = 9450
        /// edges exist, so the 10000 points of PointPools always suffice.
        /// </summary>
        private void AddEdgePoints()
        {
            // A point is made once per edge, not once per cube, so the neighbouring cubes that
            // share an edge reuse the same point index.
            for (int z = 0; z < GridSize; z++)
            {
                for (int y = 0; y < GridSize; y++)
                {
                    for (int x = 0; x < GridSize; x++)
                    {
                        MarchingCube corner = _layers[z]._cubes[x, y];
                        // The last corner on an axis has no edge beyond it, so its slot is left
                        // unwritten. No cube reads that slot, because cubes only start at indices
                        // 0..13.
                        if (x + 1 < GridSize)
                        {
                            corner._edgeIndices[0] = AddEdgePoint(corner, _layers[z]._cubes[x + 1, y]);
                        }
                        if (y + 1 < GridSize)
                        {
                            corner._edgeIndices[3] = AddEdgePoint(corner, _layers[z]._cubes[x, y + 1]);
                        }
                        if (z + 1 < GridSize)
                        {
                            corner._edgeIndices[8] = AddEdgePoint(corner, _layers[z + 1]._cubes[x, y]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the new point, or -1 when the surface does not cross the edge.
        /// </summary>
        private int AddEdgePoint(MarchingCube a, MarchingCube b)
        {
            // A corner exactly at IsoLevel counts as outside. Because one end is above and the
            // other is not, the two powers always differ and the division below cannot be by zero.
            if ((a._power > IsoLevel) == (b._power > IsoLevel))
            {
                return -1;
            }
            // This interpolates linearly to where the field would cross IsoLevel. For example, a =
            // 0.5 and b = 2 give t = 0.5 / 1.5 = 1/3, placing the point a third of the way from a
            // to b.
            float t = (IsoLevel - a._power) / (b._power - a._power);
            // The post-increment claims the next free pool slot and advances the cursor for the
            // following point.
            int index = PointPools._poolCursor++;
            // The pooled Tuple3f objects are overwritten in place, so nothing new is allocated per
            // frame.
            Tuple3f point = PointPools._pointPositions[index];
            point._x = a._x + t * (b._x - a._x);
            point._y = a._y + t * (b._y - a._y);
            point._z = a._z + t * (b._z - a._z);
            // The normal goes into the pool slot with the same index as the position, keeping the
            // two pools parallel.
            SetNormal(point, PointPools._pointNormals[index]);
            return index;
        }

        /// <summary>
        /// Writes the field gradient at the point, which points into the blobs. That way round the
        /// environment map is not mirrored, since the projection flips both screen axes.
        /// </summary>
        private void SetNormal(Tuple3f point, Tuple3f normal)
        {
            float nx = 0f;
            float ny = 0f;
            float nz = 0f;
            for (int i = 0; i < _activeCount; i++)
            {
                Blob blob = _activeBlobs[i];
                // The offsets run from the point towards each blob, which is the opposite sign of
                // FieldAt's offsets, so the sum points up the field towards the blobs.
                float dx = blob._x - point._x;
                float dy = blob._y - point._y;
                float dz = blob._z - point._z;
                float d2 = dx * dx + dy * dy + dz * dz + 1f;
                // The derivative of power / (d² + 1) brings in a square in the denominator. Its
                // constant factor of 2 is dropped, since the vector is rescaled below anyway.
                float weight = blob._power / (d2 * d2);
                // Near blobs dominate through the squared denominator, so where two blobs merge
                // the normal bends smoothly from one to the other.
                nx += dx * weight;
                ny += dy * weight;
                nz += dz * weight;
            }
            // The summed vector is scaled to length NormalLength whatever the field strength, so
            // every normal has the same length.
            float scale = NormalLength / (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
            normal._x = nx * scale;
            normal._y = ny * scale;
            normal._z = nz * scale;
        }

        private void AddCubeFaces()
        {
            // There are 14 cubes per axis, 2744 in all, each with its lower corner at (x, y, z).
            for (int z = 0; z < GridSize - 1; z++)
            {
                for (int y = 0; y < GridSize - 1; y++)
                {
                    for (int x = 0; x < GridSize - 1; x++)
                    {
                        // A cube adds at most 5 faces; stop before the 8000 face slots run out.
                        if (PointPools._faceCount > PointPools._slotCount - 5)
                        {
                            // Returning here drops the remaining cubes for this frame only; the
                            // next CalculateBlobs starts again from zero.
                            return;
                        }
                        // For example, if only corner 0 is inside, the case is 1, and row 1 gives
                        // the single triangle on edges 0, 3 and 8 that cuts that corner off.
                        int caseIndex = 0;
                        for (int k = 0; k < 8; k++)
                        {
                            if (_layers[z + CornerZ[k]]._cubes[x + CornerX[k], y + CornerY[k]]._power > IsoLevel)
                            {
                                caseIndex |= 1 << k;
                            }
                        }
                        // Cases 0 and 255 have every corner on one side, so no surface passes
                        // through the cube.
                        if (caseIndex == 0 || caseIndex == 255)
                        {
                            continue;
                        }
                        // Slots 0, 3 and 8 of the cube's own corner already hold its edges 0, 3
                        // and 8; the other nine edges are copied in from the corners they start at.
                        MarchingCube cube = _layers[z]._cubes[x, y];
                        // Only slots 0, 3 and 8 ever serve as sources, because EdgeSlot names no
                        // others. Overwriting this corner's other nine slots therefore cannot
                        // disturb a neighbouring cube.
                        for (int e = 0; e < 12; e++)
                        {
                            int c = EdgeCorner[e];
                            // Every slot read here was written by AddEdgePoints this frame. It
                            // holds -1 only when that edge is not crossed, and the table for this
                            // case never names such an edge.
                            cube._edgeIndices[e] = _layers[z + CornerZ[c]]._cubes[x + CornerX[c], y + CornerY[c]]._edgeIndices[EdgeSlot[e]];
                        }
                        // Each row holds at most 15 edge entries, and its first unused column is
                        // -1 by column 15 at the latest, so t never runs past the row.
                        for (int t = 0; TriangleTable[caseIndex, t] != -1; t += 3)
                        {
                            // The table winds faces to face out of the blobs; the swap flag turns
                            // them so outside faces get the positive screen area RenderFaces draws.
                            Emitter.AddFace(1, cube._edgeIndices[TriangleTable[caseIndex, t]], cube._edgeIndices[TriangleTable[caseIndex, t + 1]], cube._edgeIndices[TriangleTable[caseIndex, t + 2]], 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marching cubes triangle table: for each case (bit k set when corner k is inside, its
        /// field above IsoLevel) up to five triangles as edge triples, ended by -1. An ambiguous
        /// cube side always cuts its two inside corners off separately, on both cubes that share
        /// it, so the surface has no cracks.
        /// </summary>
        private static readonly int[,] TriangleTable =
        {
            { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 8, 1, 8, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 1, 10, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 10, 0, 10, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 8, 2, 8, 9, 2, 9, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 11, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 11, 0, 11, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 2, 11, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 2, 11, 1, 11, 8, 1, 8, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 11, 1, 11, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 10, 0, 10, 11, 0, 11, 8, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 10, 0, 10, 11, 0, 11, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 8, 9, 10, 8, 10, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 8, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 7, 0, 7, 4, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 4, 8, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 7, 1, 7, 4, 1, 4, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 2, 4, 8, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 7, 0, 7, 4, 1, 10, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 10, 0, 10, 2, 4, 8, 7, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 7, 2, 7, 4, 2, 4, 9, 2, 9, 10, -1, -1, -1, -1 },
            { 2, 11, 3, 4, 8, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 11, 0, 11, 7, 0, 7, 4, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 2, 11, 3, 4, 8, 7, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 2, 11, 1, 11, 7, 1, 7, 4, 1, 4, 9, -1, -1, -1, -1 },
            { 1, 10, 11, 1, 11, 3, 4, 8, 7, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 10, 0, 10, 11, 0, 11, 7, 0, 7, 4, -1, -1, -1, -1 },
            { 0, 9, 10, 0, 10, 11, 0, 11, 3, 4, 8, 7, -1, -1, -1, -1 },
            { 4, 9, 10, 4, 10, 11, 4, 11, 7, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 5, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 4, 5, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 4, 5, 0, 5, 1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 8, 1, 8, 4, 1, 4, 5, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 2, 4, 5, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 1, 10, 2, 4, 5, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 4, 5, 0, 5, 10, 0, 10, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 8, 2, 8, 4, 2, 4, 5, 2, 5, 10, -1, -1, -1, -1 },
            { 2, 11, 3, 4, 5, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 11, 0, 11, 8, 4, 5, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 4, 5, 0, 5, 1, 2, 11, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 2, 11, 1, 11, 8, 1, 8, 4, 1, 4, 5, -1, -1, -1, -1 },
            { 1, 10, 11, 1, 11, 3, 4, 5, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 10, 0, 10, 11, 0, 11, 8, 4, 5, 9, -1, -1, -1, -1 },
            { 0, 4, 5, 0, 5, 10, 0, 10, 11, 0, 11, 3, -1, -1, -1, -1 },
            { 4, 5, 10, 4, 10, 11, 4, 11, 8, -1, -1, -1, -1, -1, -1, -1 },
            { 5, 9, 8, 5, 8, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 7, 0, 7, 5, 0, 5, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 8, 7, 0, 7, 5, 0, 5, 1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 7, 1, 7, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 2, 5, 9, 8, 5, 8, 7, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 7, 0, 7, 5, 0, 5, 9, 1, 10, 2, -1, -1, -1, -1 },
            { 0, 8, 7, 0, 7, 5, 0, 5, 10, 0, 10, 2, -1, -1, -1, -1 },
            { 2, 3, 7, 2, 7, 5, 2, 5, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 11, 3, 5, 9, 8, 5, 8, 7, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 11, 0, 11, 7, 0, 7, 5, 0, 5, 9, -1, -1, -1, -1 },
            { 0, 8, 7, 0, 7, 5, 0, 5, 1, 2, 11, 3, -1, -1, -1, -1 },
            { 1, 2, 11, 1, 11, 7, 1, 7, 5, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 11, 1, 11, 3, 5, 9, 8, 5, 8, 7, -1, -1, -1, -1 },
            { 0, 1, 10, 0, 10, 11, 0, 11, 7, 0, 7, 5, 0, 5, 9, -1 },
            { 0, 8, 7, 0, 7, 5, 0, 5, 10, 0, 10, 11, 0, 11, 3, -1 },
            { 5, 10, 11, 5, 11, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 5, 6, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 8, 1, 8, 9, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 5, 6, 1, 6, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 1, 5, 6, 1, 6, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 5, 0, 5, 6, 0, 6, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 8, 2, 8, 9, 2, 9, 5, 2, 5, 6, -1, -1, -1, -1 },
            { 2, 11, 3, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 11, 0, 11, 8, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 2, 11, 3, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 2, 11, 1, 11, 8, 1, 8, 9, 5, 6, 10, -1, -1, -1, -1 },
            { 1, 5, 6, 1, 6, 11, 1, 11, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 5, 0, 5, 6, 0, 6, 11, 0, 11, 8, -1, -1, -1, -1 },
            { 0, 9, 5, 0, 5, 6, 0, 6, 11, 0, 11, 3, -1, -1, -1, -1 },
            { 5, 6, 11, 5, 11, 8, 5, 8, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 8, 7, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 7, 0, 7, 4, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 4, 8, 7, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 7, 1, 7, 4, 1, 4, 9, 5, 6, 10, -1, -1, -1, -1 },
            { 1, 5, 6, 1, 6, 2, 4, 8, 7, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 7, 0, 7, 4, 1, 5, 6, 1, 6, 2, -1, -1, -1, -1 },
            { 0, 9, 5, 0, 5, 6, 0, 6, 2, 4, 8, 7, -1, -1, -1, -1 },
            { 2, 3, 7, 2, 7, 4, 2, 4, 9, 2, 9, 5, 2, 5, 6, -1 },
            { 2, 11, 3, 4, 8, 7, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 11, 0, 11, 7, 0, 7, 4, 5, 6, 10, -1, -1, -1, -1 },
            { 0, 9, 1, 2, 11, 3, 4, 8, 7, 5, 6, 10, -1, -1, -1, -1 },
            { 1, 2, 11, 1, 11, 7, 1, 7, 4, 1, 4, 9, 5, 6, 10, -1 },
            { 1, 5, 6, 1, 6, 11, 1, 11, 3, 4, 8, 7, -1, -1, -1, -1 },
            { 0, 1, 5, 0, 5, 6, 0, 6, 11, 0, 11, 7, 0, 7, 4, -1 },
            { 0, 9, 5, 0, 5, 6, 0, 6, 11, 0, 11, 3, 4, 8, 7, -1 },
            { 4, 9, 5, 4, 5, 6, 4, 6, 11, 4, 11, 7, -1, -1, -1, -1 },
            { 4, 6, 10, 4, 10, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 4, 6, 10, 4, 10, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 4, 6, 0, 6, 10, 0, 10, 1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 8, 1, 8, 4, 1, 4, 6, 1, 6, 10, -1, -1, -1, -1 },
            { 1, 9, 4, 1, 4, 6, 1, 6, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 1, 9, 4, 1, 4, 6, 1, 6, 2, -1, -1, -1, -1 },
            { 0, 4, 6, 0, 6, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 8, 2, 8, 4, 2, 4, 6, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 11, 3, 4, 6, 10, 4, 10, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 11, 0, 11, 8, 4, 6, 10, 4, 10, 9, -1, -1, -1, -1 },
            { 0, 4, 6, 0, 6, 10, 0, 10, 1, 2, 11, 3, -1, -1, -1, -1 },
            { 1, 2, 11, 1, 11, 8, 1, 8, 4, 1, 4, 6, 1, 6, 10, -1 },
            { 1, 9, 4, 1, 4, 6, 1, 6, 11, 1, 11, 3, -1, -1, -1, -1 },
            { 0, 1, 9, 0, 9, 4, 0, 4, 6, 0, 6, 11, 0, 11, 8, -1 },
            { 0, 4, 6, 0, 6, 11, 0, 11, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 6, 11, 4, 11, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 6, 10, 9, 6, 9, 8, 6, 8, 7, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 7, 0, 7, 6, 0, 6, 10, 0, 10, 9, -1, -1, -1, -1 },
            { 0, 8, 7, 0, 7, 6, 0, 6, 10, 0, 10, 1, -1, -1, -1, -1 },
            { 1, 3, 7, 1, 7, 6, 1, 6, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 9, 8, 1, 8, 7, 1, 7, 6, 1, 6, 2, -1, -1, -1, -1 },
            { 0, 3, 7, 0, 7, 6, 0, 6, 2, 0, 2, 1, 0, 1, 9, -1 },
            { 0, 8, 7, 0, 7, 6, 0, 6, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 7, 2, 7, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 11, 3, 6, 10, 9, 6, 9, 8, 6, 8, 7, -1, -1, -1, -1 },
            { 0, 2, 11, 0, 11, 7, 0, 7, 6, 0, 6, 10, 0, 10, 9, -1 },
            { 0, 8, 7, 0, 7, 6, 0, 6, 10, 0, 10, 1, 2, 11, 3, -1 },
            { 1, 2, 11, 1, 11, 7, 1, 7, 6, 1, 6, 10, -1, -1, -1, -1 },
            { 1, 9, 8, 1, 8, 7, 1, 7, 6, 1, 6, 11, 1, 11, 3, -1 },
            { 0, 1, 9, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 8, 7, 0, 7, 6, 0, 6, 11, 0, 11, 3, -1, -1, -1, -1 },
            { 6, 11, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 6, 7, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 8, 1, 8, 9, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 2, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 1, 10, 2, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 10, 0, 10, 2, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 8, 2, 8, 9, 2, 9, 10, 6, 7, 11, -1, -1, -1, -1 },
            { 2, 6, 7, 2, 7, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 6, 0, 6, 7, 0, 7, 8, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 2, 6, 7, 2, 7, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 2, 6, 1, 6, 7, 1, 7, 8, 1, 8, 9, -1, -1, -1, -1 },
            { 1, 10, 6, 1, 6, 7, 1, 7, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 10, 0, 10, 6, 0, 6, 7, 0, 7, 8, -1, -1, -1, -1 },
            { 0, 9, 10, 0, 10, 6, 0, 6, 7, 0, 7, 3, -1, -1, -1, -1 },
            { 6, 7, 8, 6, 8, 9, 6, 9, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 8, 11, 4, 11, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 11, 0, 11, 6, 0, 6, 4, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 4, 8, 11, 4, 11, 6, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 11, 1, 11, 6, 1, 6, 4, 1, 4, 9, -1, -1, -1, -1 },
            { 1, 10, 2, 4, 8, 11, 4, 11, 6, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 11, 0, 11, 6, 0, 6, 4, 1, 10, 2, -1, -1, -1, -1 },
            { 0, 9, 10, 0, 10, 2, 4, 8, 11, 4, 11, 6, -1, -1, -1, -1 },
            { 2, 3, 11, 2, 11, 6, 2, 6, 4, 2, 4, 9, 2, 9, 10, -1 },
            { 2, 6, 4, 2, 4, 8, 2, 8, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 6, 0, 6, 4, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 2, 6, 4, 2, 4, 8, 2, 8, 3, -1, -1, -1, -1 },
            { 1, 2, 6, 1, 6, 4, 1, 4, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 6, 1, 6, 4, 1, 4, 8, 1, 8, 3, -1, -1, -1, -1 },
            { 0, 1, 10, 0, 10, 6, 0, 6, 4, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 10, 0, 10, 6, 0, 6, 4, 0, 4, 8, 0, 8, 3, -1 },
            { 4, 9, 10, 4, 10, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 5, 9, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 4, 5, 9, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 4, 5, 0, 5, 1, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 8, 1, 8, 4, 1, 4, 5, 6, 7, 11, -1, -1, -1, -1 },
            { 1, 10, 2, 4, 5, 9, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 1, 10, 2, 4, 5, 9, 6, 7, 11, -1, -1, -1, -1 },
            { 0, 4, 5, 0, 5, 10, 0, 10, 2, 6, 7, 11, -1, -1, -1, -1 },
            { 2, 3, 8, 2, 8, 4, 2, 4, 5, 2, 5, 10, 6, 7, 11, -1 },
            { 2, 6, 7, 2, 7, 3, 4, 5, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 6, 0, 6, 7, 0, 7, 8, 4, 5, 9, -1, -1, -1, -1 },
            { 0, 4, 5, 0, 5, 1, 2, 6, 7, 2, 7, 3, -1, -1, -1, -1 },
            { 1, 2, 6, 1, 6, 7, 1, 7, 8, 1, 8, 4, 1, 4, 5, -1 },
            { 1, 10, 6, 1, 6, 7, 1, 7, 3, 4, 5, 9, -1, -1, -1, -1 },
            { 0, 1, 10, 0, 10, 6, 0, 6, 7, 0, 7, 8, 4, 5, 9, -1 },
            { 0, 4, 5, 0, 5, 10, 0, 10, 6, 0, 6, 7, 0, 7, 3, -1 },
            { 4, 5, 10, 4, 10, 6, 4, 6, 7, 4, 7, 8, -1, -1, -1, -1 },
            { 5, 9, 8, 5, 8, 11, 5, 11, 6, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 11, 0, 11, 6, 0, 6, 5, 0, 5, 9, -1, -1, -1, -1 },
            { 0, 8, 11, 0, 11, 6, 0, 6, 5, 0, 5, 1, -1, -1, -1, -1 },
            { 1, 3, 11, 1, 11, 6, 1, 6, 5, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 2, 5, 9, 8, 5, 8, 11, 5, 11, 6, -1, -1, -1, -1 },
            { 0, 3, 11, 0, 11, 6, 0, 6, 5, 0, 5, 9, 1, 10, 2, -1 },
            { 0, 8, 11, 0, 11, 6, 0, 6, 5, 0, 5, 10, 0, 10, 2, -1 },
            { 2, 3, 11, 2, 11, 6, 2, 6, 5, 2, 5, 10, -1, -1, -1, -1 },
            { 2, 6, 5, 2, 5, 9, 2, 9, 8, 2, 8, 3, -1, -1, -1, -1 },
            { 0, 2, 6, 0, 6, 5, 0, 5, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 8, 3, 0, 3, 2, 0, 2, 6, 0, 6, 5, 0, 5, 1, -1 },
            { 1, 2, 6, 1, 6, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 10, 6, 1, 6, 5, 1, 5, 9, 1, 9, 8, 1, 8, 3, -1 },
            { 0, 1, 10, 0, 10, 6, 0, 6, 5, 0, 5, 9, -1, -1, -1, -1 },
            { 0, 8, 3, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 5, 10, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 5, 7, 11, 5, 11, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 5, 7, 11, 5, 11, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 5, 7, 11, 5, 11, 10, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 8, 1, 8, 9, 5, 7, 11, 5, 11, 10, -1, -1, -1, -1 },
            { 1, 5, 7, 1, 7, 11, 1, 11, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 1, 5, 7, 1, 7, 11, 1, 11, 2, -1, -1, -1, -1 },
            { 0, 9, 5, 0, 5, 7, 0, 7, 11, 0, 11, 2, -1, -1, -1, -1 },
            { 2, 3, 8, 2, 8, 9, 2, 9, 5, 2, 5, 7, 2, 7, 11, -1 },
            { 2, 10, 5, 2, 5, 7, 2, 7, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 10, 0, 10, 5, 0, 5, 7, 0, 7, 8, -1, -1, -1, -1 },
            { 0, 9, 1, 2, 10, 5, 2, 5, 7, 2, 7, 3, -1, -1, -1, -1 },
            { 1, 2, 10, 1, 10, 5, 1, 5, 7, 1, 7, 8, 1, 8, 9, -1 },
            { 1, 5, 7, 1, 7, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 5, 0, 5, 7, 0, 7, 8, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 5, 0, 5, 7, 0, 7, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 5, 7, 8, 5, 8, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 8, 11, 4, 11, 10, 4, 10, 5, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 11, 0, 11, 10, 0, 10, 5, 0, 5, 4, -1, -1, -1, -1 },
            { 0, 9, 1, 4, 8, 11, 4, 11, 10, 4, 10, 5, -1, -1, -1, -1 },
            { 1, 3, 11, 1, 11, 10, 1, 10, 5, 1, 5, 4, 1, 4, 9, -1 },
            { 1, 5, 4, 1, 4, 8, 1, 8, 11, 1, 11, 2, -1, -1, -1, -1 },
            { 0, 3, 11, 0, 11, 2, 0, 2, 1, 0, 1, 5, 0, 5, 4, -1 },
            { 0, 9, 5, 0, 5, 4, 0, 4, 8, 0, 8, 11, 0, 11, 2, -1 },
            { 2, 3, 11, 4, 9, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 10, 5, 2, 5, 4, 2, 4, 8, 2, 8, 3, -1, -1, -1, -1 },
            { 0, 2, 10, 0, 10, 5, 0, 5, 4, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 1, 2, 10, 5, 2, 5, 4, 2, 4, 8, 2, 8, 3, -1 },
            { 1, 2, 10, 1, 10, 5, 1, 5, 4, 1, 4, 9, -1, -1, -1, -1 },
            { 1, 5, 4, 1, 4, 8, 1, 8, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 5, 0, 5, 4, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 9, 5, 0, 5, 4, 0, 4, 8, 0, 8, 3, -1, -1, -1, -1 },
            { 4, 9, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 7, 11, 4, 11, 10, 4, 10, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 8, 4, 7, 11, 4, 11, 10, 4, 10, 9, -1, -1, -1, -1 },
            { 0, 4, 7, 0, 7, 11, 0, 11, 10, 0, 10, 1, -1, -1, -1, -1 },
            { 1, 3, 8, 1, 8, 4, 1, 4, 7, 1, 7, 11, 1, 11, 10, -1 },
            { 1, 9, 4, 1, 4, 7, 1, 7, 11, 1, 11, 2, -1, -1, -1, -1 },
            { 0, 3, 8, 1, 9, 4, 1, 4, 7, 1, 7, 11, 1, 11, 2, -1 },
            { 0, 4, 7, 0, 7, 11, 0, 11, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 8, 2, 8, 4, 2, 4, 7, 2, 7, 11, -1, -1, -1, -1 },
            { 2, 10, 9, 2, 9, 4, 2, 4, 7, 2, 7, 3, -1, -1, -1, -1 },
            { 0, 2, 10, 0, 10, 9, 0, 9, 4, 0, 4, 7, 0, 7, 8, -1 },
            { 0, 4, 7, 0, 7, 3, 0, 3, 2, 0, 2, 10, 0, 10, 1, -1 },
            { 1, 2, 10, 4, 7, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 9, 4, 1, 4, 7, 1, 7, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 9, 0, 9, 4, 0, 4, 7, 0, 7, 8, -1, -1, -1, -1 },
            { 0, 4, 7, 0, 7, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 4, 7, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 8, 11, 10, 8, 10, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 11, 0, 11, 10, 0, 10, 9, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 8, 11, 0, 11, 10, 0, 10, 1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 3, 11, 1, 11, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 9, 8, 1, 8, 11, 1, 11, 2, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 3, 11, 0, 11, 2, 0, 2, 1, 0, 1, 9, -1, -1, -1, -1 },
            { 0, 8, 11, 0, 11, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 3, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 2, 10, 9, 2, 9, 8, 2, 8, 3, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 2, 10, 0, 10, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 8, 3, 0, 3, 2, 0, 2, 10, 0, 10, 1, -1, -1, -1, -1 },
            { 1, 2, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 1, 9, 8, 1, 8, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 1, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { 0, 8, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 },
            { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 }
        };
    }
}
