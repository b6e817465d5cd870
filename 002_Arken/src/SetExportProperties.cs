/*
 * Renders a chosen map region through the export camera into an off-screen texture and turns that
 * render into JPG, WebP or PNG data, a Texture2D, or a multi-page PDF. SetExportArea runs first:
 * it frames the orthographic export camera on the region, sizes a RenderTexture from the region
 * and DPI, makes it the camera's target and renders once. CreateJPG, CreateWebP and CreateImage
 * each read that target back, encode it, detach and destroy the render texture, and disable the
 * camera. GetExportTexture also detaches the target, so one SetExportArea feeds one capture. The
 * JPG and WebP saves ask for a path through a save dialog and write the bytes, and SavePDF repeats
 * the set-and-capture cycle for each page rectangle.
 */
using Quavobex.DPIConverter.PNGConverter;
using System.IO;
using System;
using UnityEngine;

public class SetExportProperties : MonoBehaviour
{
    /// <summary>
    /// Fetched again from CameraManagement on each SetExportArea; the capture methods treat a null
    /// targetTexture as having no region set.
    /// </summary>
    public Camera exportCamera;
    private Vector2 imageSize;
    /// <summary>
    /// Output pixels per inch, used to size the render texture and written into PNG and PDF output.
    /// </summary>
    public int DPI = 50;
    public RenderTextureFormat format;

    public bool landscape;

    private bool validSelection;
    private bool validTexture;

    /// <summary>
    /// Most recent render target made by SetExportArea; SavePDF reads its pixel size after each
    /// page capture.
    /// </summary>
    public RenderTexture tex;

    /// <summary>
    /// Unlike SetExportArea, which rejects only a zero side, this requires both sides to be
    /// positive.
    /// </summary>
    public bool ValidExportAreaSelected(Rect exportArea)
    {
        return exportArea.width > 0 && exportArea.height > 0;
    }

    /// <summary>
    /// Returns false with an alert when a side is zero or the texture could not be allocated;
    /// otherwise true, with the region already rendered.
    /// </summary>
    public bool SetExportArea(Rect exportArea)
    {
        if(exportArea.width == 0 || exportArea.height == 0)
        {
            PromptManager.AlertPrompt("Width and height must be greater than 0");
            return false;
        }

        exportCamera = CameraManagement.GetCamera(CameraManagement.Cameras.Export);
        exportCamera.enabled = true;

        // The camera is centred on the region and pulled back 100 units on z; an orthographic size
        // of half the height and an aspect of width over height make the view cover exactly the
        // region.
        exportCamera.transform.position = new Vector3(exportArea.center.x, exportArea.center.y);
        exportCamera.transform.position += new Vector3(0, 0, -100);
        exportCamera.orthographicSize = exportArea.height / 2f;
        exportCamera.aspect = exportArea.width / exportArea.height;

        // Pixel size is the scene size times DPI divided by 2.56; for example, a 25.6-unit wide
        // area at DPI 50 gives 500 pixels.
        int width = Mathf.FloorToInt(exportArea.width * DPI / 2.56f);
        int height = Mathf.FloorToInt(exportArea.height * DPI / 2.56f);

        //Fix any number ending in 9 or 1 (due to floating point errors)
        if (width.ToString().EndsWith('9'))
        {
            // These checks run in order, so 499 becomes 500 and 501 becomes 500, and a value
            // raised from 9 then ends in 0 and does not trip the check for 1.
            width += 1;
        }
        if (width.ToString().EndsWith('1'))
        {
            width -= 1;
        }
        if (height.ToString().EndsWith('9'))
        {
            height += 1;
        }
        if (height.ToString().EndsWith('1'))
        {
            height -= 1;
        }

        //Fix any odd numbers to make them even makes the best practice for many file formats dealing with pixel arrays
        if (width % 2 != 0)
        {
            // Runs after the digit checks; for example, 503 is not changed by them and becomes 504
            // here.
            width += 1;
        }
        if (height % 2 != 0)
        {
            height += 1;
        }

        // The previous texture is detached from the camera if still assigned, then released and
        // destroyed, before the new one takes its place.
        if (tex != null)
        {
            if (exportCamera.targetTexture == tex)
            {
                exportCamera.targetTexture = null;
            }
            tex.Release();
            Destroy(tex);
        }

        // 24-bit depth buffer; the colour format comes from the serialized field.
        RenderTexture r = new RenderTexture(width, height, 24, format);
        r.Create();
        tex = r;

        //Check if the calculated DPI did not result in tex being created due to memory issues
        if (r.IsCreated())
        {
            // Rendering straight away fixes the capture to the scene as it is now; later captures
            // only read this texture back.
            exportCamera.targetTexture = r;
            exportCamera.Render();
            return true;
        } else
        {
            PromptManager.AlertPrompt("Intended texture is too large!\nPlease reduce DPI or select a smaller area");
            return false;
        }
    }

    /// <summary>
    /// Returns null with an alert when no target is set. Otherwise it encodes the render as JPG at
    /// quality 75 and frees the render texture, so a second call without another SetExportArea
    /// takes the null branch.
    /// </summary>
    public byte[] CreateJPG()
    {
        if(exportCamera.targetTexture == null)
        {
            PromptManager.AlertPrompt("You must select an area to export using the EXPORT SELECTION button");
            return null;
        }

        try
        {
            RenderTexture rt = exportCamera.targetTexture;

            // ReadPixels copies from the active render texture, so rt must be made active first.
            RenderTexture.active = rt;
            Texture2D screenShot = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);

            imageSize = new Vector2(rt.width, rt.height);

            screenShot.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);

            Color32[] c = screenShot.GetPixels32();
            screenShot.SetPixels32(c);
            screenShot.Apply();

            byte[] jpg = screenShot.EncodeToJPG(75);
            
            RenderTexture.active = null; // added to avoid errors
            exportCamera.targetTexture = null;

            // The render texture is destroyed through the camera's reference, the same object that
            // tex holds.
            rt.DiscardContents();
            Destroy(rt);
            Destroy(screenShot);
            exportCamera.enabled = false;

            return jpg;
        }catch(Exception e)
        {
            Debug.Log($"MAP EXPORT CREATE IMAGE BUG! DETAILS:");
            Debug.Log($"Export cam: {exportCamera?.ToString()}");
            Debug.Log($"Export texture: {exportCamera.targetTexture?.ToString()}");
            throw new NullReferenceException(e.Message, e.InnerException);
        }
    }

    /// <summary>
    /// Same capture steps as CreateJPG, but encoded as WebP at quality 75; cleanup runs before the
    /// error code is checked, so a failed encode still uses up the render.
    /// </summary>
    public byte[] CreateWebP()
    {
        if (exportCamera.targetTexture == null)
        {
            PromptManager.AlertPrompt("You must select an area to export using the EXPORT SELECTION button");
            return null;
        }

        try
        {
            RenderTexture rt = exportCamera.targetTexture;

            RenderTexture.active = rt;
            Texture2D screenShot = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);

            imageSize = new Vector2(rt.width, rt.height);

            screenShot.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);

            Color32[] c = screenShot.GetPixels32();
            screenShot.SetPixels32(c);
            screenShot.Apply();

            var webpData = screenShot.EncodeToWebP(75f, out var error);

            RenderTexture.active = null; // added to avoid errors
            exportCamera.targetTexture = null;

            rt.DiscardContents();
            Destroy(rt);
            Destroy(screenShot);
            exportCamera.enabled = false;

            if(error == WebP.Error.Success)
            {
                return webpData;
            }
            else
            {
                return null;
            }
        }
        catch (Exception e)
        {
            Debug.Log($"MAP EXPORT CREATE IMAGE BUG! DETAILS:");
            Debug.Log($"Export cam: {exportCamera?.ToString()}");
            Debug.Log($"Export texture: {exportCamera.targetTexture?.ToString()}");
            Debug.Log("Error message: " + e.Message);
            Debug.Log("Stack trace: " + e.StackTrace);
            throw new NullReferenceException(e.Message, e.InnerException);
        }
    }

    /// <summary>
    /// Same capture as CreateJPG, but PNG-encoded, wrapped with the map name and tagged with DPI on
    /// both axes.
    /// </summary>
    public PNG CreateImage(string mapName)
    {
        if (exportCamera.targetTexture == null)
        {
            PromptManager.AlertPrompt("You must select an area to export using the EXPORT SELECTION button");
            return null;
        }

        try
        {
            RenderTexture rt = exportCamera.targetTexture;

            RenderTexture.active = rt;
            Texture2D screenShot = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);

            imageSize = new Vector2(rt.width, rt.height);

            screenShot.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);

            Color32[] c = screenShot.GetPixels32();
            screenShot.SetPixels32(c);
            screenShot.Apply();

            PNG png = new PNG(screenShot.EncodeToPNG(), mapName);
            png.SetDPI(DPI, DPI);

            RenderTexture.active = null; // added to avoid errors
            exportCamera.targetTexture = null;

            rt.DiscardContents();
            Destroy(rt);
            Destroy(screenShot);
            exportCamera.enabled = false;

            return png;
        }
        catch (Exception e)
        {
            Debug.Log($"MAP EXPORT CREATE IMAGE BUG! DETAILS:");
            Debug.Log($"Export cam: {exportCamera?.ToString()}");
            Debug.Log($"Export texture: {exportCamera.targetTexture?.ToString()}");
            throw new NullReferenceException(e.Message, e.InnerException);
        }
    }

    /// <summary>
    /// Hands back the captured Texture2D itself, so the caller owns it; the camera is detached and
    /// disabled, but the render texture is not destroyed here.
    /// </summary>
    public Texture2D GetExportTexture()
    {
        if (exportCamera.targetTexture == null)
        {
            PromptManager.AlertPrompt("You must select an area to export using the EXPORT SELECTION button");
            return null;
        }

        try
        {
            RenderTexture rt = exportCamera.targetTexture;

            RenderTexture.active = rt;
            Texture2D screenShot = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);

            imageSize = new Vector2(rt.width, rt.height);

            screenShot.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);

            Color32[] c = screenShot.GetPixels32();
            screenShot.SetPixels32(c);
            screenShot.Apply();

            RenderTexture.active = null; // added to avoid errors
            exportCamera.targetTexture = null;
            exportCamera.enabled = false;

            return screenShot;
        }
        catch (Exception e)
        {
            Debug.Log($"MAP EXPORT CREATE IMAGE BUG! DETAILS:");
            Debug.Log($"Export cam: {exportCamera?.ToString()}");
            Debug.Log($"Export texture: {exportCamera.targetTexture?.ToString()}");
            throw new NullReferenceException(e.Message, e.InnerException);
        }
    }

    /// <summary>
    /// Returns the written path, or null when capture failed, the dialog returned an empty path, or
    /// writing threw; an access-denied error also shows an alert.
    /// </summary>
    public string SaveJPG(string mapName, bool showWhenComplete)
    {
        byte[] jpg = CreateJPG();

        string path = null;
        if (jpg != null)
        {
            Debug.Log("Opening save browser");
            string mapPath = FilesManager.OpenSaveFileBrowser(mapName, "jpg");

            try
            {
                if (!string.IsNullOrEmpty(mapPath))
                {
                    System.IO.File.WriteAllBytes(mapPath, jpg);
                    path = mapPath;

                    if (showWhenComplete)
                    {
                        OpenInFileBrowser.Open(mapPath);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                jpg = null;
                PromptManager.AlertPrompt("Your OS is not allowing your map to be saved to this location.\nTry saving to a different folder");
                return null;
            }
            catch (Exception)
            {
                jpg = null;
                return null;
            }
        }

        jpg = null;
        return path;
    }

    /// <summary>
    /// Returns an empty string, not null, when there is no capture; otherwise it returns whatever
    /// PNG.SavePNG gives and opens it only if that is non-empty.
    /// </summary>
    public string SavePNG(string mapName, bool showWhenComplete)
    {
        string path = "";
        var image = CreateImage(mapName);
        if (image != null)
        {
            string saveFilePath = image.SavePNG(mapName);
            if (showWhenComplete && !string.IsNullOrEmpty(saveFilePath))
            {
                OpenInFileBrowser.Open(saveFilePath);
            }

            path = saveFilePath;
        }

        image = null;
        return path;
    }

    /// <summary>
    /// Same flow as SaveJPG, with an alert when encoding produced no data.
    /// </summary>
    public string SaveWebP(string mapName, bool showWhenComplete)
    {
        byte[] webpData = CreateWebP();
        if(webpData == null)
        {
            PromptManager.AlertPrompt("An error occurred creating this image");
        }

        string path = null;
        if (webpData != null)
        {
            Debug.Log("Opening save browser");
            string mapPath = FilesManager.OpenSaveFileBrowser(mapName, "webp");

            try
            {
                if (!string.IsNullOrEmpty(mapPath))
                {
                    System.IO.File.WriteAllBytes(mapPath, webpData);
                    path = mapPath;

                    if (showWhenComplete)
                    {
                        OpenInFileBrowser.Open(mapPath);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                webpData = null;
                PromptManager.AlertPrompt("Your OS is not allowing your map to be saved to this location.\nTry saving to a different folder");
                return null;
            }
            catch (Exception)
            {
                webpData = null;
                return null;
            }
        }

        webpData = null;
        return path;
    }

    /// <summary>
    /// Needs an existing render target as evidence that an area was chosen. It then creates the
    /// document with the paper size looked up by name and the stored landscape flag, and adds one
    /// page for each rectangle.
    /// </summary>
    public string SavePDF(string mapName, Rect[] images, string pageSize, float margin, bool showWhenComplete)
    {
        if(exportCamera.targetTexture == null)
        {
            PromptManager.AlertPrompt("You must select an area to export using the EXPORT SELECTION button");
            return "";
        }

        ExportPDF ep = new ExportPDF();
        ep.CreatePDF(mapName, PageSize.GetSizeForPaper(pageSize), landscape);

        bool validExport = false;

        for(int i = 0; i < images.Length; i++)
        {
            // Rectangles narrower or shorter than 0.256 units are skipped; if every one is
            // skipped, no file is written and null is returned.
            if(images[i].width < (0.1f * 2.56f))
            {
                continue;
            }

            if (images[i].height < (0.1f * 2.56f))
            {
                continue;
            }

            validExport = true;

            // Each page runs SetExportArea again, replacing tex and the camera target; a failure
            // there abandons the whole document and returns null.
            if (!SetExportArea(images[i]))
            {
                return null;
            }

            byte[] jpg = CreateJPG();
            // The page is placed using the pixel size of the texture SetExportArea has just
            // assigned, together with DPI and margin.
            ep.AddImage(jpg, new Vector2(tex.width, tex.height), DPI, margin);

            Destroy(tex);
        }

        string path = null;
        if (validExport)
        {
            path = ep.SavePDF();
            ep = null;
        }

        if (showWhenComplete)
        {
            if(!string.IsNullOrEmpty(path))
            {
                OpenInFileBrowser.Open(path);
            }
        }

        return path;
    }
}
