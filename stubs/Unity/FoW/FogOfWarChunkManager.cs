// Stand-in for the fog-of-war asset's (FoW) FogOfWarChunkManager: hands the FogOfWar's chunks out and takes chunks in.
using System.Collections.Generic;
using UnityEngine;

namespace FoW
{
    /// <summary>
    /// Works on the FogOfWar of its own GameObject. The chunks are shared, not copied: edits to the
    /// fog show in lists obtained earlier, and chunks passed in are edited in place.
    /// </summary>
    public class FogOfWarChunkManager : MonoBehaviour
    {
        /// <summary>
        /// The fog's chunks. Without includeFullFog, chunks that are entirely full fog are left out.
        /// </summary>
        public List<FogOfWarChunk> GetChunkData(bool includeFullFog)
        {
            List<FogOfWarChunk> list = new List<FogOfWarChunk>();
            foreach (FogOfWarChunk chunk in GetComponent<FogOfWar>().chunks.Values)
            {
                if (includeFullFog || chunk.fogData == null || System.Array.Exists(chunk.fogData, b => b != 255))
                {
                    list.Add(chunk);
                }
            }
            return list;
        }

        /// <summary>
        /// Replaces the fog's chunks with these; cells outside them become full fog.
        /// </summary>
        public void SetChunkData(List<FogOfWarChunk> data)
        {
            FogOfWar fog = GetComponent<FogOfWar>();
            fog.chunks.Clear();
            fog.outsideValue = 255;
            if (data == null)
            {
                return;
            }
            foreach (FogOfWarChunk chunk in data)
            {
                if (chunk != null)
                {
                    fog.chunks[FogOfWar.Key(chunk.coordinate.x, chunk.coordinate.y)] = chunk;
                }
            }
        }
    }
}
