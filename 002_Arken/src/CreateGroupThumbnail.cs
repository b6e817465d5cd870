/*
 * Renders a square orthographic snapshot of a tile preset group. It saves the image as the group's
 * thumbnail and also writes a new group meta file. GenerateThumbnail aims the camera and starts a
 * coroutine that copies the render texture into a PNG a frame later, stores it, saves the meta
 * file and disables the camera. When the call comes from the tile holder, the preset is finalised
 * one frame after that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreateGroupThumbnail : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awoken instance.
    /// </summary>
    public static CreateGroupThumbnail instance;

    private void Awake()
    {
        instance = this;
    }

    public void GenerateThumbnail(DrasavoTilePresetGroup group, Vector3 position, float radius, bool fromTileHolder = true)
    {
        Camera cam = GetComponent<Camera>();
        cam.enabled = true;
        cam.aspect = 1;
        cam.orthographicSize = radius;

        // The camera stays centred on the given point in x and y and sits 100 units back along z.
        transform.position = position - new Vector3(0, 0, 100);

        StartCoroutine(TakeSnapshot(group, fromTileHolder));
    }


    IEnumerator TakeSnapshot(DrasavoTilePresetGroup group, bool fromTileHolder)
    {
        // Waits one frame so the newly enabled camera has rendered into its target texture before
        // its pixels are read.
        yield return null;



        Camera cam = GetComponent<Camera>();
        RenderTexture renderTexture = cam.targetTexture;

        RenderTexture.active = renderTexture;

        Texture2D image = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        // ReadPixels copies from RenderTexture.active, which is why the camera's texture is made
        // active first.
        image.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);

        Color32[] pixels = image.GetPixels32();

        image.SetPixels32(pixels);

        image.Apply();


        DrasavoImage img = new DrasavoImage();
        img.SetTexRAW(image.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);

        // Example: a radius of 6.4 passes 6.4 * 2 / 1.28 = 10.
        group.SetThumbnail(img, cam.orthographicSize * 2f / 1.28f);

        DrasavoTileMeta meta = new DrasavoTileMeta("", group.PresetName, "", DrasavoTileUpgrade.TileCategory.Group);

        meta.AddVariant(group);
        meta.SetThumbnail(img);

        FilesManager.SaveFile(meta, FilePathLocation.ReturnCartographerMediaPath("", "") + Utilities.AllowableFilenameString(meta.Name) + ".rwmeta");

        // The temporary texture is destroyed and the active render texture is reset once the PNG
        // bytes have been taken.
        Destroy(image);
        RenderTexture.active = null;
        renderTexture.DiscardContents();

        cam.enabled = false;

        yield return null;

        if (fromTileHolder)
        {
            TileHolder.instance.FinaliseGroupPreset();
        }
    }
}
