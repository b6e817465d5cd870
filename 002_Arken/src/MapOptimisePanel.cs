/*
 * Walks the current map level in square cells and renders each cell to a JPG in the temp folder.
 * FindMapBounds collects the extents of every tile on the current level, pads them and snaps them
 * to grid corners. OptimiseMap splits that area into 40.96-unit cells keyed by column and row. It
 * then moves the export camera over each cell in turn, and TakePicture writes one 4096×4096 render
 * per call.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class MapOptimisePanel : MonoBehaviour
{
    public DrasavoCheckbox flattenTerrainToggle;
    public DrasavoCheckbox flattenLinesToggle;
    public DrasavoCheckbox flattenObjectsToggle;
    public DrasavoCheckbox onlyRenderThisLevelToggle;
    public DrasavoCheckbox lowerAssetQualityToggle;
    public DrasavoCheckbox openOptimisedMapWhenCompleteToggle;

    public void BeginOptimiseMap()
    {
        StartCoroutine(OptimiseMap());
    }

    IEnumerator OptimiseMap()
    {
        // Waits a frame before measuring the map.
        yield return null;

        float minX;
        float minY;
        float maxX;
        float maxY;

        Vector4 bounds = FindMapBounds();
        minX = bounds.x;
        minY = bounds.y;
        maxX = bounds.z;
        maxY = bounds.w;
        

        // Example: a width of 100 gives cells starting at 0, 40.96 and 81.92, so three columns;
        // the next step, 122.88, is no longer below 100.
        float width = maxX - minX;
        float height = maxY - minY;

        // Key is the (column, row) index, value is the cell's bottom-left corner in world units.
        Dictionary<Vector2, Vector2> imageStartPoints = new Dictionary<Vector2, Vector2>();

        int invX = 0;
        int invY = 0;

        for (float i = 0; i < height; i += 40.96f)
        {
            invX = 0;
            for (float j = 0; j < width; j += 40.96f)
            {
                imageStartPoints.Add(new Vector2(invX, invY), new Vector2(minX + j, minY + i));
                invX += 1;
            }
            invY += 1;
        }

        yield return null;
        yield return null;
        yield return null;

        Camera exportCam = CameraManagement.GetCamera(CameraManagement.Cameras.Export);

        // Aspect 1 with orthographic size 20.48 gives a 40.96 by 40.96 view, exactly one cell
        // step.
        exportCam.aspect = 1;

        exportCam.orthographicSize = 20.48f;

        exportCam.enabled = true;

        foreach (Vector2 v in imageStartPoints.Keys)
        {
            // The offset moves the camera from the cell corner towards its middle; z of -100 keeps
            // it in front of the map.
            exportCam.transform.position = (Vector3)imageStartPoints[v] + new Vector3(20.48f, 20.4f, -100f);
            // A frame passes between moving the camera and each capture.
            yield return null;
            TakePicture(exportCam, Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), true);
            yield return null;
            TakePicture(exportCam, Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), false);
        }

        // The export camera is switched on only for the length of the loop.
        exportCam.enabled = false;
    }

    /// <summary>
    /// Returns (minX, minY, maxX, maxY) packed into a Vector4, or all zeros when the map has no
    /// content at all.
    /// </summary>
    Vector4 FindMapBounds()
    {
        float minX = Mathf.Infinity;
        float minY = Mathf.Infinity;
        float maxX = Mathf.NegativeInfinity;
        float maxY = Mathf.NegativeInfinity;

        List<DrasavoMapTileUpgradeBase> tiles = new List<DrasavoMapTileUpgradeBase>();

        List<DrasavoMapTileUpgradeBase> allTiles = MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull;

        if (allTiles.Count == 0)
        {
            return Vector4.zero;
        }

        for (int i = 0; i < allTiles.Count;i++)
        {
            // Only tiles on the level being viewed with a live object take part in the bounds.
            if (allTiles[i].TileInfo.MapLevel != MapOptions.mapLevel)
            {
                continue;
            }
            if (allTiles[i].MyObject == null)
            {
                continue;
            }
            tiles.Add(allTiles[i]);
        }

        for (int i = 0; i < tiles.Count; i++)
        {
            //Get the minimum extent of all tiles

            Vector2 pos = tiles[i].TileInfo.Position.ToVector2();
            Rect r = UIUtilities.ObjectTrueExtents(tiles[i].MyObject.GetComponent<MapObjectUpgrade>());

            if (r.xMin < minX)
            {
                minX = r.xMin;
            }

            if (r.xMax > maxX)
            {
                maxX = r.xMax;
            }

            if (r.yMin < minY)
            {
                minY = r.yMin;
            }

            if (r.yMax > maxY)
            {
                maxY = r.yMax;
            }
        }

        // Padding by 1.28 on every side before the grid snap keeps edge tiles fully inside the
        // area.
        Vector2 minV = UIUtilities.MousePointToGridFullCorner(new Vector2(minX - (1.28f), minY - (1.28f)));
        Vector2 maxV = UIUtilities.MousePointToGridFullCorner(new Vector2(maxX + 1.28f, maxY + 1.28f));

        return new Vector4(minV.x, minV.y, maxV.x, maxV.y);
    }

    private void TakePicture(Camera exportCamera, int x, int y, bool terrain)
    {
        // 4096 pixels over 40.96 units is 100 pixels per world unit.
        RenderTexture rt = new RenderTexture(4096, 4096, 24);
        rt.Create();
        exportCamera.targetTexture = rt;
        // ReadPixels copies from RenderTexture.active, so the target must be made active before
        // reading.
        RenderTexture.active = rt;
        
        exportCamera.Render();
        Texture2D Image = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
        Image.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0, false);
        UnityEngine.Color32[] p = Image.GetPixels32();
        Image.SetPixels32(p);
        Image.Apply();

        // JPEG quality 75.
        byte[] bytes = Image.EncodeToJPG(75);

        // The file name is the map name followed by the column and row, e.g. "Name-2-1.jpg".
        File.WriteAllBytes(FilePathLocation.tempPath + MapManagerUpgrade.CurrentMap.Name + "-" + x.ToString() + "-" + y.ToString() + ".jpg", bytes);

        // Detaching and destroying the render texture and texture on every call frees the
        // 4096×4096 buffers before the next cell.
        exportCamera.targetTexture = null;
        RenderTexture.active = null;
        rt.Release();
        Destroy(rt);
        Destroy(Image);
    }
}
