/*
 * Imports one local media file as map content. LoadFile chooses a path by extension; videos become
 * a tile that is placed as a map object once a thumbnail exists, and images are read from disk in
 * a coroutine and stored as the tile's content and thumbnail. Both paths build a tile named after
 * the file, wrap it in a preset and give it the current map level.
 */
using System.Collections;
using UnityEngine;
using System.IO;

public class ImportMediaButton : MonoBehaviour
{
    public GameObject browserPrefab;
    public Transform tileHolder;

    bool firstFileSampled = false;
    Vector2 dimensions;
    string[] extensions = { ".mp4", ".m4v", ".png", ".jpg", ".jpeg", ".gif", "mp4", "m4v" };

    public void SelectFile()
    {
    }

    void LoadFile(string[] file)
    {
        // Only the first path in the array is used; an empty array returns with nothing imported.
        if(file.Length == 0)
        {
            return;
        }
        Debug.Log("Importing file: " + file[0]);
        // The extension match ignores case, so "CLIP.MP4" takes the video branch; .gif and any
        // other extension is logged but creates nothing.
        switch (Path.GetExtension(file[0]).ToLower())
        {
            case ".mp4":
            case ".m4v":
                StartCoroutine(CreateVideoTile(file[0]));
                break;
            case ".png":
            case ".jpg":
            case ".jpeg":
                CreateImageTile(file[0]);
                break;
            case ".gif":
                break;
            default:
                break;
        }

    }

    IEnumerator CreateVideoTile(string path)
    {
        DrasavoTileUpgrade tile = new DrasavoTileUpgrade(Path.GetFileNameWithoutExtension(path), "", "", DrasavoTileUpgrade.TileCategory.Video);
        DrasavoVideo content = new DrasavoVideo();
        content.SetVideo(path);
        tile.SetVideoContent(content);

        DrasavoTilePresetVideo preset = new DrasavoTilePresetVideo(tile);

        // Waits one frame at a time until the tile's thumbnail is non-null, and only then creates
        // the map object.
        while(tile.Thumbnail == null)
        {
            yield return null;
        }

        GameObject obj = Instantiate(GameObjectReference.instance.mapBaseObject, tileHolder);

        // The screen centre uses integer halves of the first display's size, e.g. 1920×1080 gives
        // (960, 540), which the main camera turns into a world point.
        Vector2 spawnPosition = (Vector2)GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().ScreenToWorldPoint(new Vector2(Display.displays[0].renderingWidth / 2, Display.displays[0].renderingHeight / 2));
        preset.SetPosition(spawnPosition);
        preset.SetMapLevel(MapOptions.mapLevel);

        DrasavoMapTileUpgradeBase mapTile = new DrasavoMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Video, MapOptions.PlacementType.Single);
        obj.GetComponent<MapObjectUpgrade>().Initialize(mapTile, false);

    }

    void CreateImageTile(string path)
    {
        Debug.Log("Preset created");
        DrasavoTileUpgrade tile = new DrasavoTileUpgrade(Path.GetFileNameWithoutExtension(path), "", "", DrasavoTileUpgrade.TileCategory.Image);
        DrasavoTilePresetBase preset = new DrasavoTilePresetBase(tile);
        preset.SetMapLevel(MapOptions.mapLevel);

        StartCoroutine(AddTile(preset, tile, path));
    }

    IEnumerator AddTile(DrasavoTilePresetBase preset, DrasavoTileUpgrade tile, string filePath)
    {
        WWW imgPath = new WWW("file:///" + filePath);
        yield return imgPath;

        Texture2D splitTexture = imgPath.texture;
        splitTexture.Apply();

        DrasavoImage contentTexture = new DrasavoImage();
        contentTexture.SetTexture(splitTexture);

        // PNG files keep their original bytes, while other formats are re-encoded to PNG; the test
        // looks at the whole lowercased path, not only the extension.
        if (filePath.ToLower().Contains(".png"))
        {
            contentTexture.SetTexRAW(File.ReadAllBytes(filePath), -1, -1, splitTexture.format);
        }
        else
        {
            contentTexture.SetTexRAW(splitTexture.EncodeToPNG(), -1, -1, splitTexture.format);
        }
        
        tile.SetContent(contentTexture);

        DrasavoImage thumbnail = new DrasavoImage(contentTexture);
        tile.SetThumbnail(thumbnail);
    }
}
