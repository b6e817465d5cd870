// Stand-in for the fog-of-war asset's (FoW) saved fog data: FogOfWarChunk and its Vector3i coordinate, kept in .rwmap files.
using System;
using UnityEngine;

namespace FoW
{
    [Serializable]
    public struct Vector3i
    {
        public int x;
        public int y;
        public int z;

        public Vector3i(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector2 vector2 { get { return new Vector2(x, y); } }
    }

    /// <summary>
    /// One square block of fog values: 255 is full fog, 0 is clear. Its side in cells is the square
    /// root of fogData's length; coordinate x and y number the block on the fog grid.
    /// </summary>
    [Serializable]
    public class FogOfWarChunk
    {
        public Vector3i coordinate;
        public byte[] fogData;

        public FogOfWarChunk()
        {
        }

        /// <summary>
        /// A copy with its own fogData array.
        /// </summary>
        public FogOfWarChunk(FogOfWarChunk other)
        {
            coordinate = other.coordinate;
            fogData = other.fogData == null ? null : (byte[])other.fogData.Clone();
        }
    }

    public enum FogOfWarShapeType
    {
        Circle,
        Square,
        BoxDrag,
        Polygon
    }
}
