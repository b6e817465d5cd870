/*
 * On Ctrl+Space, writes a tiled PNG of the first frame of each tile placed in the current map to a
 * fixed folder, one tile per frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RipTexturesFromCurrentMap : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space) && InputManager.CtrlHeld)
            StartCoroutine(RipAllTextures());
    }

    private IEnumerator RipAllTextures()
    {
        foreach (DrasavoMapTileUpgradeBase b in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
        {
            DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(b.TileInfo);
            // The file is named after the preset, so placed tiles that share a preset write to the
            // same path and the last one wins.
            File.WriteAllBytes("E:/Temp2/RippedTex/" + b.TileInfo.PresetName + ".png", tile.FirstFrame.GetTiledTexture(-1).EncodeToPNG());
            Debug.Log("Texture ripped: " + b.TileInfo.PresetName + ".png");
            // Yielding after each file spreads the encoding and disk writes across frames instead
            // of stalling a single frame.
            yield return null;
        }
        Debug.Log("Complete");
    }
}
