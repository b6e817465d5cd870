// Stand-in for the fog-of-war asset's (FoW) FogOfWar component: the fog grid, revealed by units and polygons; drawing is left out.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FoW
{
    /// <summary>
    /// The fog is a grid of chunks (see FogOfWarChunk). Chunk (cx, cy) covers world x from
    /// cx * mapSize to (cx + 1) * mapSize, likewise y, in mapResolution cells a side. Cells outside
    /// every chunk hold the last value the whole fog was cleared to (full fog at first).
    /// ManualUpdate clears the cells inside each enabled FogOfWarUnit's shape and marks them as
    /// currently seen; cells cleared earlier but not seen now show partialFogAmount of fog. While
    /// the project's FogOfWarOptions.brushType is Brush (painting fog) the units cover their cells instead.
    /// </summary>
    public class FogOfWar : MonoBehaviour
    {
        /// <summary>Cells along one side of a chunk made by this fog.</summary>
        public int mapResolution = 512;
        /// <summary>World units along one side of a chunk.</summary>
        public float mapSize = 512f;
        public float partialFogAmount;
        public Color fogColor = Color.black;

        internal readonly Dictionary<long, FogOfWarChunk> chunks = new Dictionary<long, FogOfWarChunk>();
        internal byte outsideValue = 255;
        readonly HashSet<long> seenCells = new HashSet<long>();
        FogOfWarDrawer drawer;

        public FogOfWarDrawer Drawer
        {
            get
            {
                if (drawer == null)
                {
                    drawer = new FogOfWarDrawer(this);
                }
                return drawer;
            }
        }

        /// <summary>Sets every fog value, inside and outside the chunks.</summary>
        public void SetAll(byte value)
        {
            Drawer.Clear(value);
        }

        /// <summary>
        /// Clears the cells whose centres lie inside the polygon (world x, y). With updateNow the
        /// units are applied again too.
        /// </summary>
        public void Unfog(Vector2[] points, bool updateNow = true)
        {
            if (points == null || points.Length < 3)
            {
                return;
            }
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector2 p in points)
            {
                minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
            }
            float cell = CellSize;
            for (long gy = (long)Math.Floor(minY / cell); gy <= (long)Math.Floor(maxY / cell); gy++)
            {
                for (long gx = (long)Math.Floor(minX / cell); gx <= (long)Math.Floor(maxX / cell); gx++)
                {
                    if (InsidePolygon(points, (gx + 0.5f) * cell, (gy + 0.5f) * cell))
                    {
                        SetCell(gx, gy, 0);
                    }
                }
            }
            if (updateNow)
            {
                ManualUpdate();
            }
        }

        /// <summary>
        /// Applies the enabled units: their cells are cleared and become the currently seen set,
        /// or are covered while the brush type is Brush.
        /// </summary>
        public void ManualUpdate()
        {
            seenCells.Clear();
            float cell = CellSize;
            bool cover = FogOfWarOptions.brushType == FogOfWarOptions.FogType.Brush;
            foreach (FogOfWarUnit unit in FogOfWarUnit.registered.ToArray())
            {
                if (unit == null || !unit.isActiveAndEnabled || unit.radius <= 0)
                {
                    continue;
                }
                Vector3 centre = unit.transform.position;
                float r = unit.radius;
                for (long gy = (long)Math.Floor((centre.y - r) / cell); gy <= (long)Math.Floor((centre.y + r) / cell); gy++)
                {
                    for (long gx = (long)Math.Floor((centre.x - r) / cell); gx <= (long)Math.Floor((centre.x + r) / cell); gx++)
                    {
                        if (unit.Covers((gx + 0.5f) * cell - centre.x, (gy + 0.5f) * cell - centre.y))
                        {
                            SetCell(gx, gy, cover ? (byte)255 : (byte)0);
                            if (!cover) seenCells.Add(Key(gx, gy));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when fog shows at the position: the cell is not seen now and either was never
        /// cleared or partialFogAmount dims explored cells.
        /// </summary>
        public bool IsInPartialFog(Vector3 position)
        {
            float cell = CellSize;
            long gx = (long)Math.Floor(position.x / cell), gy = (long)Math.Floor(position.y / cell);
            if (seenCells.Contains(Key(gx, gy)))
            {
                return false;
            }
            return Math.Max(GetCell(gx, gy), partialFogAmount * 255f) > 0f;
        }

        float CellSize { get { return mapSize / Math.Max(1, mapResolution); } }

        internal static long Key(long x, long y)
        {
            return (x << 32) ^ (y & 0xFFFFFFFFL);
        }

        static long FloorDiv(long a, long b)
        {
            long q = a / b;
            return (a % b != 0 && (a < 0) != (b < 0)) ? q - 1 : q;
        }

        FogOfWarChunk ChunkFor(long gx, long gy, bool create, out int index)
        {
            long cx = FloorDiv(gx, mapResolution), cy = FloorDiv(gy, mapResolution);
            FogOfWarChunk chunk;
            chunks.TryGetValue(Key(cx, cy), out chunk);
            if (chunk == null && create)
            {
                int z = 0;
                foreach (FogOfWarChunk c in chunks.Values) { z = c.coordinate.z; break; }
                chunk = new FogOfWarChunk();
                chunk.coordinate = new Vector3i((int)cx, (int)cy, z);
                chunk.fogData = new byte[mapResolution * mapResolution];
                for (int i = 0; i < chunk.fogData.Length; i++) chunk.fogData[i] = outsideValue;
                chunks[Key(cx, cy)] = chunk;
            }
            index = -1;
            if (chunk != null && chunk.fogData != null)
            {
                int side = (int)Math.Sqrt(chunk.fogData.Length);
                // Chunks loaded with another side length are scaled onto this grid.
                long lx = (gx - cx * mapResolution) * side / mapResolution;
                long ly = (gy - cy * mapResolution) * side / mapResolution;
                index = (int)(ly * side + lx);
            }
            return chunk;
        }

        byte GetCell(long gx, long gy)
        {
            int index;
            FogOfWarChunk chunk = ChunkFor(gx, gy, false, out index);
            return chunk != null && index >= 0 ? chunk.fogData[index] : outsideValue;
        }

        void SetCell(long gx, long gy, byte value)
        {
            int index;
            FogOfWarChunk chunk = ChunkFor(gx, gy, value != outsideValue, out index);
            if (chunk != null && index >= 0)
            {
                chunk.fogData[index] = value;
            }
        }

        static bool InsidePolygon(Vector2[] poly, float x, float y)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if ((poly[i].y > y) != (poly[j].y > y) &&
                    x < (poly[j].x - poly[i].x) * (y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }

    /// <summary>
    /// The fog's texture writer; only its whole-fog clear is used.
    /// </summary>
    public class FogOfWarDrawer
    {
        readonly FogOfWar fog;

        internal FogOfWarDrawer(FogOfWar fog)
        {
            this.fog = fog;
        }

        /// <summary>
        /// Clears the drawn fog: each chunk is replaced by a new one of that value, so chunk lists
        /// handed out before (saved per map level) keep what they held.
        /// </summary>
        public void Clear(byte value)
        {
            fog.outsideValue = value;
            foreach (long key in new List<long>(fog.chunks.Keys))
            {
                FogOfWarChunk chunk = fog.chunks[key];
                if (chunk.fogData == null) continue;
                byte[] data = new byte[chunk.fogData.Length];
                for (int i = 0; i < data.Length; i++) data[i] = value;
                fog.chunks[key] = new FogOfWarChunk { coordinate = chunk.coordinate, fogData = data };
            }
        }
    }
}
