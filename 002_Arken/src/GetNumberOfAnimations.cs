/*
 * Ctrl+Space starts a coroutine that walks every .rwmeta file under the inspector-set path. It
 * loads each file as tile metadata and counts those whose category is Animated or Video. It
 * handles one file per frame and logs the total once every file has been checked.
 */
using System.Collections;
using UnityEngine;

public class GetNumberOfAnimations: MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space) && InputManager.CtrlHeld)
        {
            // Each press starts its own coroutine with its own counter, so overlapping scans log
            // separate totals.
            base.StartCoroutine(this.GetAssetCount());
        }
    }

    private IEnumerator GetAssetCount()
    {
        Debug.Log("Getting animated asset count!");
        int noOfAnimated = 0;
        foreach (string assetPath in FilesManager.FilesInAllSubDirectories(this.path, "*.rwmeta"))
        {
            Debug.Log("Testing asset: " + assetPath);
            ArkenTileMeta arkenTileMeta = FilesManager.LoadFile(assetPath, false) as ArkenTileMeta;
            if (arkenTileMeta.TileCategory == ArkenTileUpgrade.TileCategory.Animated || arkenTileMeta.TileCategory == ArkenTileUpgrade.TileCategory.Video)
            {
                noOfAnimated++;
            }
            // Yielding after each file spreads the loading over many frames instead of stalling a
            // single frame.
            yield return null;
        }
        Debug.Log("No of animated assets: " + noOfAnimated.ToString());
        yield break;
    }

    public string path;
}
