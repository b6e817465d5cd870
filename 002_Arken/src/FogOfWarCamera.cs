/*
 * Stores fog chunk data per map level for one camera's FogOfWar and swaps it into the
 * FogOfWarChunkManager when the level changes. Leaving a level saves the manager's current chunks
 * under the previous level. Entering a level with no stored data creates fully fogged defaults.
 * prevLevel records which level the manager currently holds, and SetCurrentFOW sets it.
 */
using FoW;
using System.Collections.Generic;
using UnityEngine;

public class FogOfWarCamera : MonoBehaviour
{
    public Dictionary<int, List<FogOfWarChunk>> fogLevelValues;

    private int prevLevel;

    void Awake()
    {
        // Starts at int.MinValue, so the first level change always differs from it and saves the
        // manager's chunks under that key.
        prevLevel = int.MinValue;
        fogLevelValues = new Dictionary<int, List<FogOfWarChunk>>();

        FogOfWarOptions.OnFogEnabled += ShowFogOfWar;
        MapOptions.OnMapLevelChanged += MapLevelChanged;
        MapManagerUpgrade.OnMapCleared += ClearFoW;
    }

    void ShowFogOfWar(bool enable)
    {
        GetComponent<FogOfWar>().enabled = enable;
    }

    void ClearFoW()
    {
    }

    public void UpdateFogValues(List<FogOfWarChunk> fogData, int mapLevel)
    {
        if (!fogLevelValues.ContainsKey(mapLevel))
        {
            fogLevelValues.Add(mapLevel, new List<FogOfWarChunk>());
        }

        // The list passed in is stored itself, not copied, and replaces any earlier entry.
        fogLevelValues[mapLevel] = fogData;

        SetCurrentFOW();
        GetComponent<FogOfWar>().ManualUpdate();
    }

    void MapLevelChanged(int level)
    {
        if (prevLevel != level)
        {
            SetFOWForLevel(prevLevel);
        }

        if (!fogLevelValues.ContainsKey(level))
        {
            GetComponent<FogOfWar>().Drawer.Clear(255);
            SetDefaultFogData(level);
        }

        SetCurrentFOW();
        GetComponent<FogOfWar>().ManualUpdate();
    }

    public void SetFOWForLevel(int level)
    {
        fogLevelValues[level] = GetComponent<FogOfWarChunkManager>().GetChunkData(true);
    }

    void SetCurrentFOW()
    {
        if (!fogLevelValues.ContainsKey(MapOptions.mapLevel))
        {
            SetDefaultFogData(MapOptions.mapLevel);
        }

        GetComponent<FogOfWarChunkManager>().SetChunkData(fogLevelValues[MapOptions.mapLevel]);
        prevLevel = MapOptions.mapLevel;
    }

    private void SetDefaultFogData(int level)
    {
        // Creates four chunks of 512 × 512 = 262144 bytes each, at x/y -1 and 0 around the origin,
        // all set to 255, the same value SetFullFog passes to SetAll.
        fogLevelValues.Add(level, new List<FogOfWarChunk>());

        FogOfWarChunk fw1, fw2, fw3, fw4;
        fw1 = new FogOfWarChunk();
        fw1.coordinate = new Vector3i(-1, -1, -11);
        fw1.fogData = new byte[512 * 512];
        fw2 = new FogOfWarChunk();
        fw2.coordinate = new Vector3i(-1, 0, -11);
        fw2.fogData = new byte[512 * 512];
        fw3 = new FogOfWarChunk();
        fw3.coordinate = new Vector3i(0, -1, -11);
        fw3.fogData = new byte[512 * 512];
        fw4 = new FogOfWarChunk();
        fw4.coordinate = new Vector3i(0, 0, -11);
        fw4.fogData = new byte[512 * 512];

        for (int i = 0; i < fw1.fogData.Length; i++)
        {
            fw1.fogData[i] = 255;
            fw2.fogData[i] = 255;
            fw3.fogData[i] = 255;
            fw4.fogData[i] = 255;
        }

        fogLevelValues[level].Add(fw1);
        fogLevelValues[level].Add(fw2);
        fogLevelValues[level].Add(fw3);
        fogLevelValues[level].Add(fw4);
    }

    public void SetFOWData(Dictionary<int, List<FogOfWarChunk>> data)
    {
        // Each level's list is copied into a new list, and the current level is pushed to the
        // chunk manager. SetCurrentFOW then updates prevLevel and creates defaults if the data
        // lacks the current level.
        fogLevelValues = new Dictionary<int, List<FogOfWarChunk>>();
        foreach (int key in data.Keys)
        {
            fogLevelValues.Add(key, new List<FogOfWarChunk>());
            foreach (FogOfWarChunk chunk in data[key])
            {
                fogLevelValues[key].Add(chunk);
            }
            if(MapOptions.mapLevel == key)
            {
                GetComponent<FogOfWarChunkManager>().SetChunkData(fogLevelValues[key]);
            }
        }
        SetCurrentFOW();
    }
}
