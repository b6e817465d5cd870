/*
 * Provides static helpers for the app's UI and map: layout refreshes, starting drags, sprites and
 * textures, tile-preset thumbnails, snapping world points to square, hex or isometric grids, and
 * size and bounds measures for map objects. One scene instance sets the static singleton in Awake,
 * which the delayed layout methods need to start coroutines. It also owns a static list of
 * RectTransforms that dedupes refresh requests until the next EverythingManager update empties it.
 * Each layout refresh pass raises OnTriggerUIRefresh. The square snapping helpers work in
 * coordinates multiplied by 100, where a cell is 256 wide, and divide back at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A MonoBehaviour so that one scene instance can subscribe to input and update events and run
/// coroutines. Every public member is static, and the static methods that start coroutines reach
/// the scene object through the instance field.
/// </summary>
public class UIUtilities : MonoBehaviour
{
    /// <summary>
    /// Set by Awake. RefreshLayoutOneFrameDelay and DoubleLayoutRefresh return at once while it is
    /// null, since they need a live MonoBehaviour to start their coroutines. A second instance's
    /// Awake overwrites it.
    /// </summary>
    private static UIUtilities instance;
    /// <summary>
    /// Targets already handled since the last ManualUpdate. RefreshLayout skips the duplicate check
    /// while this is null, before any Awake has run. The delayed methods test only instance, whose
    /// being set implies Awake has also created this list.
    /// </summary>
    private static List<RectTransform> refreshingUIs;
    /// <summary>
    /// Raised once per refresh pass: before the rebuild in RefreshLayout, after it in the
    /// coroutines. Callers test for null because an event with no subscribers is null.
    /// </summary>
    public static event VoidEvent OnTriggerUIRefresh;

    /// <summary>
    /// Both subscriptions are to static events. The static StopDragging runs on every left-click
    /// release, and ManualUpdate runs on each EverythingManager.OnUpdate.
    /// </summary>
    private void Awake()
    {
        instance = this;
        refreshingUIs = new List<RectTransform>();
        InputManager.OnLeftClickRelease += StopDragging;
        EverythingManager.OnUpdate += ManualUpdate;
    }

    /// <summary>
    /// Replaces the list with a new, empty one only when something is queued, so a RectTransform
    /// refreshed this tick can be refreshed again on the next. Coroutines already started are
    /// unaffected, since each holds its own target.
    /// </summary>
    private void ManualUpdate()
    {
        if (refreshingUIs.Count > 0)
        {
            refreshingUIs = new List<RectTransform>();
        }
    }
    

    /// <summary>
    /// Destroys every child of list whose name is not in ignore. Unity defers Destroy until the end
    /// of the frame, so childCount and the child indices stay fixed during the loop, and counting
    /// upward visits each child once. The children stay present and counted until then. Calling
    /// with no names passes an empty array, an explicit null is accepted too, and either way all
    /// children go.
    /// </summary>
    public static void ClearButtons(Transform list,params string[] ignore)
    {
        List<string> ignoredButtons = new List<string>();
        if (ignore != null)
        {
            ignoredButtons = new List<string>(ignore);
        }

        for (int i = 0; i < list.childCount; i++)
        {
            if (!ignoredButtons.Contains(list.GetChild(i).name))
            {
                GameObject.Destroy(list.GetChild(i).gameObject);
            }
        }
    }
    
    /// <summary>
    /// Same name filter as ClearButtons, but the children are gone before it returns, so a layout
    /// rebuild or a childCount read straight afterwards already sees the list without them.
    /// </summary>
    public static void ClearButtonsInstant(Transform list, params string[] ignore)
    {
        List<string> ignoredButtons = new List<string>();
        if (ignore != null)
        {
            ignoredButtons = new List<string>(ignore);
        }

        // DestroyImmediate removes children at once, which shifts the indices, so the loop runs
        // from the last child backwards.
        for (int i = list.childCount - 1; i >= 0; i--)
        {
            if (!ignoredButtons.Contains(list.GetChild(i).name))
            {
                DestroyImmediate(list.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Rebuilds t, then each ancestor in turn, for as long as the current transform has a
    /// LayoutGroup. It stops at the first transform without one, which is not rebuilt, or at the
    /// root. A t already queued this tick returns at once, with no event and no rebuild. If t
    /// itself has no LayoutGroup, only the event fires.
    /// </summary>
    public static void RefreshLayout(RectTransform t)
    {
        if (t == null)
            return;

        // Null only before the first Awake; the duplicate check is then skipped and every call
        // goes on to rebuild.
        if (refreshingUIs != null)
        {
            if (refreshingUIs.Contains(t))
            {
                return;
            }

            refreshingUIs.Add(t);
        }

        // Fires before the rebuild loop below, so handlers run while the layout still has its old
        // sizes.
        if (OnTriggerUIRefresh != null)
        {
            OnTriggerUIRefresh();
        }

        while (t.GetComponent<LayoutGroup>())
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(t);
            if (t.parent != null)
                t = t.parent as RectTransform;
            else
                break;
        }
    }

    /// <summary>
    /// Finds the top of the layout chain, queues it and starts one coroutine that rebuilds it again
    /// a frame later. Because the top is the dedupe key, several children under the same top
    /// requested in one tick share a single coroutine.
    /// </summary>
    public static void RefreshLayoutOneFrameDelay(RectTransform t)
    {
        if (t == null || instance == null)
            return;

        // GetTopRectTransform already rebuilds every LayoutGroup level it climbs, so part of the
        // work happens immediately. The coroutine adds only the delayed rebuild of the top.
        var rect = GetTopRectTransform(t);

        if (!refreshingUIs.Contains(rect))
        {
            refreshingUIs.Add(rect);
            instance.StartCoroutine(instance.RefreshLayoutWithDelay(rect));
        }
    }

    /// <summary>
    /// Climbs while the current transform has a LayoutGroup, rebuilding each level at once. It
    /// stops after a level that also has a Canvas, at the root, or at the first transform without a
    /// LayoutGroup, and returns the transform it stopped on. Example: a Content with a LayoutGroup
    /// inside a Panel with one, inside a transform without one, rebuilds Content and Panel and
    /// returns the outer transform unrebuilt.
    /// </summary>
    private static RectTransform GetTopRectTransform(RectTransform t)
    {
        while (t.GetComponent<LayoutGroup>())
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(t);
            if (t.GetComponent<Canvas>() || t.parent == null)
                break;
            t = t.parent as RectTransform;
        }
        return t;
    }

    /// <summary>
    /// yield return null waits one frame, so the rebuild sees this frame's changes. The == null
    /// test uses Unity's overloaded equality, which is also true for a destroyed RectTransform, so
    /// a panel closed in the meantime ends the coroutine without an error.
    /// </summary>
    IEnumerator RefreshLayoutWithDelay(RectTransform t)
    {
        yield return null;

        if(t == null)
        {
            yield break;
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(t);
        if (OnTriggerUIRefresh != null)
        {
            OnTriggerUIRefresh();
        }
    }

    /// <summary>
    /// Unlike RefreshLayoutOneFrameDelay, the dedupe key is t itself, not the top of its chain, and
    /// nothing is rebuilt until the first frame has passed.
    /// </summary>
    public static void DoubleLayoutRefresh(RectTransform t)
    {
        if (t == null || instance == null)
            return;

        if (!refreshingUIs.Contains(t))
        {
            refreshingUIs.Add(t);
            instance.StartCoroutine(instance.DoubleRefreshLayoutWithDelay(t));
        }
    }

    /// <summary>
    /// Runs RefreshLayout's upward rebuild twice, one frame apart, each pass followed by
    /// OnTriggerUIRefresh. The climb reassigns t, so originalTransform keeps the starting point for
    /// the second pass.
    /// </summary>
    IEnumerator DoubleRefreshLayoutWithDelay(RectTransform t)
    {
        var originalTransform = t;
        yield return null;

        if (t == null)
        {
            yield break;
        }

        while (t.GetComponent<LayoutGroup>())
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(t);
            if (t.parent != null)
                t = t.parent as RectTransform;
            else
                break;
        }

        if(OnTriggerUIRefresh != null)
        {
            OnTriggerUIRefresh();
        }


        // The second pass restarts from the original target and checks it again, since it may have
        // been destroyed during the frame that passed.
        yield return null;
        t = originalTransform;
        if (t == null)
        {
            yield break;
        }

        while (t.GetComponent<LayoutGroup>())
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(t);
            if (t.parent != null)
                t = t.parent as RectTransform;
            else
                break;
        }

        if (OnTriggerUIRefresh != null)
        {
            OnTriggerUIRefresh();
        }
    }

    /// <summary>
    /// Instantiates the menu prefab under the popup canvas at the current mouse position and
    /// initializes it with the heading. It sets the global RightClickMenuOpen flag before returning
    /// the component.
    /// </summary>
    public static RightClickMenu2 RightClickMenu(string headingText)
    {
        GameObject rightClickMenu = GameObject.Instantiate(GameObjectReference.instance.rightClickMenu, CanvasManager.PopupCanvas);
        rightClickMenu.transform.position = InputManager.MousePositionRelative;
        RightClickMenu2 menu = rightClickMenu.GetComponent<RightClickMenu2>();
        menu.Initialize(headingText);
        RightClickMenuOpen.RCMenuOpen = true;

        return menu;
    }

    /// <summary>
    /// Starts a drag for the content at a library-relative path. When the library has no entry, a
    /// ContentItem is built from the dataPath-prefixed path with null content and false as its last
    /// argument. Returns false without creating anything while a drag is active; otherwise it
    /// returns what DraggedContent.Initialize reports.
    /// </summary>
    public static bool CreateDraggable(string path)
    {
        if (!DraggedContent.dragging)
        {
            var content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(path);
            if(content == null)
            {
                content = new ContentItem(FilePathLocation.dataPath + path, null, false);
            }

            // The prefab is loaded through Resources on every call and parented to the popup
            // canvas.
            return ((GameObject)Instantiate(Resources.Load("Prefabs/UI/DraggedContent"), CanvasManager.PopupCanvas)).GetComponent<DraggedContent>().Initialize(content);           
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The same drag start for a ContentItem the caller has already resolved.
    /// </summary>
    public static bool CreateDraggable(ContentItem content)
    {
        if (!DraggedContent.dragging)
        {
            return ((GameObject)Instantiate(Resources.Load("Prefabs/UI/DraggedContent"), CanvasManager.PopupCanvas)).GetComponent<DraggedContent>().Initialize(content);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Starts one drag carrying every currently multi-selected item, each resolved through
    /// GetSelectedContent. An item with none of the recognised components adds a null entry to the
    /// list.
    /// </summary>
    public static bool CreateDraggable()
    {
        if (!DraggedContent.dragging)
        {
            List<ContentItem> draggedContents = new List<ContentItem>();
            foreach (MultiSelectable item in FileSelection.SelectedContent)
            {
                draggedContents.Add(GetSelectedContent(item));
            }
            return ((GameObject)Instantiate(Resources.Load("Prefabs/UI/DraggedContent"), CanvasManager.PopupCanvas)).GetComponent<DraggedContent>().Initialize(draggedContents);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Hooked to InputManager.OnLeftClickRelease in Awake. Clearing the flag is what lets the next
    /// CreateDraggable call proceed.
    /// </summary>
    static void StopDragging()
    {
        DraggedContent.dragging = false;
    }

    /// <summary>
    /// Maps a selected UI element to its ContentItem by testing component types in a fixed order.
    /// The first match wins, so an element carrying two of these components yields the earlier one.
    /// Returns null when none matches.
    /// </summary>
    static ContentItem GetSelectedContent(MultiSelectable s)
    {
        if (s.GetComponent<DrasavoFileButton>())
        {
            // A plain file button stores no ContentItem, so one is built here. The file is loaded
            // from disk, and the third argument is true when the path does not contain the text
            // returned by ReturnPackPath("", "").
            var path = s.GetComponent<DrasavoFileButton>().GetFilePath;
            return new ContentItem(path, FilesManager.LoadFile(path), !path.Contains(FilePathLocation.ReturnPackPath("","")));
        }
        if (s.GetComponent<SongMetaListButton>())
        {
            return s.GetComponent<SongMetaListButton>().Content;
        }
        if (s.GetComponent<SFXMetaListButton>() != null)
        {
            return s.GetComponent<SFXMetaListButton>().Content;
        }
        if (s.GetComponent<AmbienceTrackButton>() != null)
        {
            return s.GetComponent<AmbienceTrackButton>().MyContent;
        }
        if (s.GetComponent<AmbiencePresetListUI>() != null)
        {
            return s.GetComponent<AmbiencePresetListUI>().Content;
        }
        if (s.GetComponent<PlaylistSongButton>() != null)
        {
            return s.GetComponent<PlaylistSongButton>().MyContent;
        }
        if (s.GetComponent<MusicQueueSongButton>() != null)
        {
            return s.GetComponent<MusicQueueSongButton>().MyContent;
        }
        if (s.GetComponent<DrasavoFileListButton>())
        {
            return s.GetComponent<DrasavoFileListButton>().Content;
        }
        if (s.GetComponent<DrasavoFileIconButton>())
        {
            return s.GetComponent<DrasavoFileIconButton>().Content;
        }
        if (s.GetComponent<DrasavoBaseMetaViewer>())
        {
            return s.GetComponent<DrasavoBaseMetaViewer>().Content;
        }
        return null;
    }

    /// <summary>
    /// Assigns a sprite built from image to an Image or, failing that, a SpriteRenderer on obj. A
    /// null image leaves the current sprite as it is. An object with both components has only its
    /// Image set, and one with neither is left untouched. fullRect chooses
    /// CreateFullRectSpriteFromTexture over CreateSpriteFromTexture.
    /// </summary>
    public static void SetSprite(Texture2D image, GameObject obj, bool fullRect = false)
    {
        if (image == null)
        {
            return;
        }

        if (obj.GetComponent<Image>())
        {
            if(fullRect)
            {
                obj.GetComponent<Image>().sprite = CreateFullRectSpriteFromTexture(image);
                return;
            }
            obj.GetComponent<Image>().sprite = CreateSpriteFromTexture(image);
            return;
        }
        if (obj.GetComponent<SpriteRenderer>())
        {
            if (fullRect)
            {
                obj.GetComponent<SpriteRenderer>().sprite = CreateFullRectSpriteFromTexture(image);
                return;
            }
            obj.GetComponent<SpriteRenderer>().sprite = CreateSpriteFromTexture(image);
            return;
        }
    }

    /// <summary>
    /// Covers the whole texture with a centred pivot at Sprite.Create's default of 100 pixels per
    /// unit, so a 256 by 256 texture is 2.56 world units across.
    /// </summary>
    public static Sprite CreateSpriteFromTexture(Texture2D image)
    {
        return Sprite.Create(image, new Rect(0.0f, 0.0f, image.width, image.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Multiplies every pixel's colour channels by its alpha in place and returns the same texture
    /// object. GetPixels needs a readable texture. SetPixels changes only the CPU copy, and nothing
    /// reaches the GPU until Apply is called on the texture.
    /// </summary>
    public static Texture2D PremultiplyAlpha(Texture2D texture)
    {
        Color[] pixels = texture.GetPixels();
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = Premultiply(pixels[i]);
        }
        texture.SetPixels(pixels);
        return texture; // if you need it
    }

    // Premultiply a color with its alpha
    private static Color Premultiply(Color color)
    {
        // Example: (1, 0.5, 0, 0.5) becomes (0.5, 0.25, 0, 0.5); alpha itself is kept.
        return new Color(color.r * color.a, color.g * color.a, color.b * color.a, color.a);
    }

    IEnumerator CreateSprite(Texture2D image)
    {
        yield return null;
        yield return Sprite.Create(image, new Rect(0.0f, 0.0f, image.width, image.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Builds a full-rect mesh sprite at 100 pixels per unit with no extrusion and no fallback
    /// physics shape. A null image is replaced by TextureReference's missingAssetSprite texture.
    /// The border vector holds half the width and height by integer division, so a 255-pixel-wide
    /// image gives -127 and 127.
    /// </summary>
    public static Sprite CreateFullRectSpriteFromTexture(Texture2D image)
    {
        if(image == null)
        {
            image = TextureReference.instance.missingAssetSprite;
        }
        return Sprite.Create(image, new Rect(0.0f, 0.0f, image.width, image.height), new Vector2(0.5f, 0.5f),100,0,SpriteMeshType.FullRect, new Vector4(-image.width/2, -image.height/2, image.width / 2, image.height / 2) ,false);
    }

    /// <summary>
    /// Creates a texture of the given dimensions, truncated to ints, in the given format with no
    /// mip chain. It fills the texture from raws and uploads it with Apply. Unity's
    /// LoadRawTextureData throws when raws holds fewer bytes than that size and format need.
    /// </summary>
    public static Texture2D BuildTextureFromRAW(byte[] raws, Vector2 dimensions, TextureFormat format)
    {
        Texture2D tex = new Texture2D((int)dimensions.x, (int)dimensions.y, format, false);
        tex.LoadRawTextureData(raws);
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Chooses a thumbnail by preset kind. A content link uses its linked library item: a note's
    /// own icon, else the icon for its content type, else the generic media sprite when the target
    /// is missing. Built-in assets are picked by name. Everything else uses a group's library
    /// thumbnail or the loaded tile's thumbnail, and checks the meta file when no tile is loaded.
    /// The media sprite is the fallback throughout.
    /// </summary>
    public static Texture2D GetThumbnailFromPreset(DrasavoTilePresetBase preset)
    {
        try
        {
            if (preset is DrasavoTilePresetContentLink)
            {
                var content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath((preset as DrasavoTilePresetContentLink).ContentPath);

                if (content != null)
                {
                    if (content.Content is DrasavoNoteUpgradeMeta)
                    {
                        return content.As<DrasavoNoteUpgradeMeta>().NoteIconTex;
                    }

                    return TextureReference.instance.GetContentIcon(FilesManager.TypeNiceName(DrasavoLibraryUpgrade.ContentNiceType(content.Content, content.FullFilePath)));
                }
                else
                {
                    return TextureReference.instance.mediaFileSprite;
                }
            }
            if (LoadedTiles.IsBuiltInAsset(preset))
            {
                // The exact name "Barrier" is tested first, then substrings in the order Light,
                // TEXT, Blur, Shadow, so a name containing both Light and Shadow gets the
                // light-source sprite. A built-in name matching none of these returns null rather
                // than the media sprite.
                if (preset.PresetName == "Barrier")
                {
                    return TextureReference.instance.barrierSprite;
                }
                else if (preset.PresetName.Contains("Light"))
                {
                    return TextureReference.instance.lightSourceSprite;
                }
                else if (preset.PresetName.Contains("TEXT"))
                {
                    return TextureReference.instance.textSprite;
                }
                else if (preset.PresetName.Contains("Blur"))
                {
                    return TextureReference.instance.blurSprite;
                }
                else if (preset.PresetName.Contains("Shadow"))
                {
                    return TextureReference.instance.shadowSprite;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(preset.TilePath))
                {
                    return TextureReference.instance.mediaFileSprite;
                }
                // Group presets are looked up only through the library. A group whose meta has no
                // thumbnail falls through to the media sprite at the end.
                if (preset.Category == DrasavoTileUpgrade.TileCategory.Group)
                {
                    var meta = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(preset.TilePath)?.As<DrasavoTileMeta>();
                    if (meta != null && meta.Thumbnail != null)
                    {
                        return meta.Thumbnail.GetLoadedTexture();
                    }
                }
                else
                {
                    // A tile already loaded for this preset is used first. Only when none is
                    // loaded are the meta file's presence on disk and its library entry checked.
                    var tile = LoadedTiles.GetTileForPreset(preset);
                    if (tile != null)
                    {
                        if (tile.Thumbnail != null)
                        {
                            return tile.Thumbnail.GetLoadedTexture();
                        }
                        else
                        {
                            return TextureReference.instance.mediaFileSprite;
                        }
                    }
                    else
                    {
                        // Each failed check shows a temporary prompt and returns the media sprite
                        // instead of throwing.
                        if (!FilesManager.FileExistsRelative(preset.TilePath))
                        {
                            PromptManager.TempPrompt("The meta file for this asset is no longer in its original location");
                            return TextureReference.instance.mediaFileSprite;
                        }
                        var content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(preset.TilePath);
                        if (content == null)
                        {
                            PromptManager.TempPrompt("There is something wrong with this asset's meta file");
                            return TextureReference.instance.mediaFileSprite;
                        }
                        if (content.Content == null)
                        {
                            PromptManager.TempPrompt("There is something wrong with this asset's meta file");
                            return TextureReference.instance.mediaFileSprite;
                        }
                        var meta = content.As<DrasavoTileMeta>();
                        if (meta != null && meta.Thumbnail != null)
                        {
                            return meta.Thumbnail.GetLoadedTexture();
                        }

                    }
                }

                return TextureReference.instance.mediaFileSprite;
            }
        }
        catch (Exception e)
        {
            // Logs the exception and a series of lookups for the preset to trace which step
            // failed, then rethrows so callers still see the failure.
            Debug.Log("Hand error: " + e.Message + "\n" + e.StackTrace);
            Debug.Log("Preset: " + preset);
            Debug.Log("Preset tile path: " + preset.TilePath);
            Debug.Log("Tile meta: " + DrasavoLibraryUpgrade.GetContentForRelativeFilePath(preset.TilePath).As<DrasavoTileMeta>());
            Debug.Log("Tile thumbnail: " + DrasavoLibraryUpgrade.GetContentForRelativeFilePath(preset.TilePath).As<DrasavoTileMeta>().Thumbnail);
            Debug.Log("Tile for preset: " + LoadedTiles.GetTileForPreset(preset));
            Debug.Log("Tile for preset thumbnail: " + LoadedTiles.GetTileForPreset(preset).Thumbnail);
            Debug.Log("Tile for preset thumbnail texture: " + LoadedTiles.GetTileForPreset(preset).Thumbnail.GetLoadedTexture());
            throw (e);
        }
        
    }

    /// <summary>
    /// Takes world corners 0 (bottom-left) and 2 (top-right) and tests them for overlap against a
    /// rect of the screen's pixel size at the origin. This treats the rect's world coordinates as
    /// screen pixels, as in a Screen Space - Overlay canvas. Rect.Overlaps needs a positive
    /// overlap, so a rect that only touches the screen edge counts as off screen.
    /// </summary>
    public static bool IsOnScreen(RectTransform rect)
    {
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        Rect r = new Rect(corners[0], corners[2] - corners[0]);
        return r.Overlaps(new Rect(0, 0, Screen.width, Screen.height));
    }

    /// <summary>
    /// Snaps a world point to a cell centre for the current MapOptions.gridType. Hex and
    /// HexPointyTop take the same steps, GetHexGridCoord followed by HexGridCoordToCenter. A grid
    /// type with no case here yields Vector2.zero.
    /// </summary>
    public static Vector2 MousePointToGridCenter(Vector2 mousePoint)
    {
        switch (MapOptions.gridType)
        {
            case MapOptions.GridType.Square:
                return SquareMousePointToGridCenter(mousePoint);
            case MapOptions.GridType.Hex:
                Vector2 hexGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToCenter((int)hexGridCoord.x, (int)hexGridCoord.y);
            case MapOptions.GridType.HexPointyTop:
                Vector2 hexPntGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToCenter((int)hexPntGridCoord.x, (int)hexPntGridCoord.y);
            case MapOptions.GridType.Iso:
                return IsoMousePointToGridCenter(mousePoint);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Square grids snap to the centres of half-size cells, a 1.28-unit grid offset by 0.64. Hex
    /// grids get the full cell centre, and Iso, having no case here, gets Vector2.zero.
    /// </summary>
    public static Vector2 MousePointToGridHalfCenter(Vector2 mousePoint)
    {
        switch (MapOptions.gridType)
        {
            case MapOptions.GridType.Square:
                return SquareMousePointToGridHalfCenter(mousePoint);
            case MapOptions.GridType.Hex:
                Vector2 hexGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToCenter((int)hexGridCoord.x, (int)hexGridCoord.y);
            case MapOptions.GridType.HexPointyTop:
                Vector2 hexPntGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToCenter((int)hexPntGridCoord.x, (int)hexPntGridCoord.y);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Square grids snap each axis to the nearest multiple of 1.28 units, which covers cell
    /// corners, edge midpoints and centres. Hex grids take the nearest of the cell centre and its
    /// six corners, and Iso uses IsoMousePointToGridHalfCorner.
    /// </summary>
    public static Vector2 MousePointToGridHalfCorner(Vector2 mousePoint)
    {
        switch (MapOptions.gridType)
        {
            case MapOptions.GridType.Square:
                return SquareMousePointToGridHalfCorner(mousePoint);
            case MapOptions.GridType.Hex:
                Vector2 hexGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToHalfCenter((int)hexGridCoord.x, (int)hexGridCoord.y, mousePoint);
            case MapOptions.GridType.HexPointyTop:
                Vector2 hexPntGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToHalfCenter((int)hexPntGridCoord.x, (int)hexPntGridCoord.y, mousePoint);
            case MapOptions.GridType.Iso:
                return IsoMousePointToGridHalfCorner(mousePoint);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Square grids snap to multiples of 0.64 units. The hex and Iso cases are the same as in
    /// MousePointToGridHalfCorner.
    /// </summary>
    public static Vector2 MousePointToGridQuarterCorner(Vector2 mousePoint)
    {
        switch (MapOptions.gridType)
        {
            case MapOptions.GridType.Square:
                return SquareMousePointToGridQuarterCorner(mousePoint);
            case MapOptions.GridType.Hex:
                Vector2 hexGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToHalfCenter((int)hexGridCoord.x, (int)hexGridCoord.y, mousePoint);
            case MapOptions.GridType.HexPointyTop:
                Vector2 hexPntGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToHalfCenter((int)hexPntGridCoord.x, (int)hexPntGridCoord.y, mousePoint);
            case MapOptions.GridType.Iso:
                return IsoMousePointToGridHalfCorner(mousePoint);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Square grids snap only to cell corners, at multiples of 2.56 units. The hex and Iso cases
    /// are the same as in MousePointToGridHalfCorner.
    /// </summary>
    public static Vector2 MousePointToGridFullCorner(Vector2 mousePoint)
    {
        switch (MapOptions.gridType)
        {
            case MapOptions.GridType.Square:
                return SquareMousePointToGridFullCorner(mousePoint);
            case MapOptions.GridType.Hex:
                Vector2 hexGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToHalfCenter((int)hexGridCoord.x, (int)hexGridCoord.y, mousePoint);
            case MapOptions.GridType.HexPointyTop:
                Vector2 hexPntGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToHalfCenter((int)hexPntGridCoord.x, (int)hexPntGridCoord.y, mousePoint);
            case MapOptions.GridType.Iso:
                return IsoMousePointToGridHalfCorner(mousePoint);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Square grids snap to a step set by MapOptions.gridSnappingPoints inside
    /// SquareMousePointToGridCustomCorner. The hex and Iso cases are the same as in
    /// MousePointToGridHalfCorner.
    /// </summary>
    public static Vector2 MousePointToGridCustomCorner(Vector2 mousePoint, int noOfSnapPoints)
    {
        switch (MapOptions.gridType)
        {
            case MapOptions.GridType.Square:
                return SquareMousePointToGridCustomCorner(mousePoint);
            case MapOptions.GridType.Hex:
                Vector2 hexGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToHalfCenter((int)hexGridCoord.x, (int)hexGridCoord.y, mousePoint);
            case MapOptions.GridType.HexPointyTop:
                Vector2 hexPntGridCoord = GetHexGridCoord(mousePoint);
                return HexGridCoordToHalfCenter((int)hexPntGridCoord.x, (int)hexPntGridCoord.y, mousePoint);
            case MapOptions.GridType.Iso:
                return IsoMousePointToGridHalfCorner(mousePoint);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Returns the integer cell index on the 2.56-unit square grid rather than a world position.
    /// The 128 added to the cell's lower multiple becomes half a cell after dividing by 256, and
    /// Floor drops it. Example: a lower multiple of 512 becomes 640, then 2.5, then 2.
    /// </summary>
    public static Vector2 GridPosition(Vector2 mousePoint)
    {
        mousePoint *= 100;
        var tilePosition = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 256), MathUtilities.RoundToNextLowest(mousePoint.y, 256));
        var centeredTilePosition = new Vector2(tilePosition.x + 128, tilePosition.y + 128);
        centeredTilePosition /= 256;
        centeredTilePosition = new Vector2(Mathf.Floor(centeredTilePosition.x), Mathf.Floor(centeredTilePosition.y));
        ///This bit makes it not extremely precise. Useful for asset objects that need to
        ///line up nicely, like the barrier tiles.
        ///Usually, we do a /=100 and then a /=256 to complete the transformation.
        ///This gives the same value as that. The Mathf.Floor() makes sure the value that
        ///comes out is an int, IE 113 and not 113.55436, which we need to avoid weird positioning stuff
        return centeredTilePosition;
    }

    /// <summary>
    /// Works in units scaled by 100, so a cell is 256 wide. It takes the lower multiple of 256 on
    /// each axis, adds half a cell and scales back. Example: a lower multiple of 256 becomes 384
    /// and is returned as 3.84.
    /// </summary>
    static Vector2 SquareMousePointToGridCenter(Vector2 mousePoint)
    {
        mousePoint *= 100;
        var tilePosition = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 256), MathUtilities.RoundToNextLowest(mousePoint.y, 256));
        var centeredTilePosition = new Vector2(tilePosition.x + 128, tilePosition.y + 128);
        return centeredTilePosition / 100;
    }

    /// <summary>
    /// Same as SquareMousePointToGridCenter with 128-unit cells, so results fall at 0.64 plus
    /// multiples of 1.28 world units.
    /// </summary>
    static Vector2 SquareMousePointToGridHalfCenter(Vector2 mousePoint)
    {
        mousePoint *= 100;
        var tilePosition = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 128), MathUtilities.RoundToNextLowest(mousePoint.y, 128));
        var centeredTilePosition = new Vector2(tilePosition.x + 64, tilePosition.y + 64);
        return centeredTilePosition / 100;
    }

    /// <summary>
    /// Each axis is handled on its own. A remainder above half the 128 step rounds up to the next
    /// multiple, and any other remainder rounds down, giving the nearest multiple of 1.28 world
    /// units. A remainder equal to half takes the lower branch. The four branches are the four
    /// up/down combinations of x and y.
    /// </summary>
    static Vector2 SquareMousePointToGridHalfCorner(Vector2 mousePoint)
    {
        mousePoint *= 100;
        Vector2 direction = Vector2.zero;
        if (MathUtilities.mod(mousePoint.x, 128) > 64)
        {
            if (MathUtilities.mod(mousePoint.y, 128) > 64)
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, 128), MathUtilities.RoundToNextHighest(mousePoint.y, 128));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, 128), MathUtilities.RoundToNextLowest(mousePoint.y, 128));
            }
        }
        else
        {
            if (MathUtilities.mod(mousePoint.y, 128) > 64)
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 128), MathUtilities.RoundToNextHighest(mousePoint.y, 128));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 128), MathUtilities.RoundToNextLowest(mousePoint.y, 128));
            }
        }
        return direction / 100;
    }

    /// <summary>
    /// Same nearest-multiple rule as SquareMousePointToGridHalfCorner with a 64-unit step, or 0.64
    /// world units, and a threshold of 32.
    /// </summary>
    static Vector2 SquareMousePointToGridQuarterCorner(Vector2 mousePoint)
    {
        mousePoint *= 100;
        Vector2 direction = Vector2.zero;
        if (MathUtilities.mod(mousePoint.x, 64) > 32)
        {
            if (MathUtilities.mod(mousePoint.y, 64) > 32)
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, 64), MathUtilities.RoundToNextHighest(mousePoint.y, 64));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, 64), MathUtilities.RoundToNextLowest(mousePoint.y, 64));
            }
        }
        else
        {
            if (MathUtilities.mod(mousePoint.y, 64) > 32)
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 64), MathUtilities.RoundToNextHighest(mousePoint.y, 64));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 64), MathUtilities.RoundToNextLowest(mousePoint.y, 64));
            }
        }
        return direction / 100;
    }

    /// <summary>
    /// Same nearest-multiple rule with a step of 256 divided by MapOptions.gridSnappingPoints. Four
    /// points give 64, as in the quarter version, and one gives 256, as in the full version. Zero
    /// points give an infinite step under float division.
    /// </summary>
    static Vector2 SquareMousePointToGridCustomCorner(Vector2 mousePoint)
    {
        mousePoint *= 100;
        Vector2 direction = Vector2.zero;
        float snapAmmount = 256f / MapOptions.gridSnappingPoints;
        float half = snapAmmount / 2;

        if (MathUtilities.mod(mousePoint.x, snapAmmount) > half)
        {
            if (MathUtilities.mod(mousePoint.y, snapAmmount) > half)
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, snapAmmount), MathUtilities.RoundToNextHighest(mousePoint.y, snapAmmount));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, snapAmmount), MathUtilities.RoundToNextLowest(mousePoint.y, snapAmmount));
            }
        }
        else
        {
            if (MathUtilities.mod(mousePoint.y, snapAmmount) > half)
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, snapAmmount), MathUtilities.RoundToNextHighest(mousePoint.y, snapAmmount));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, snapAmmount), MathUtilities.RoundToNextLowest(mousePoint.y, snapAmmount));
            }
        }
        return direction / 100;
    }

    /// <summary>
    /// Same rule with the full 256-unit cell, so only cell corners can be reached.
    /// </summary>
    static Vector2 SquareMousePointToGridFullCorner(Vector2 mousePoint)
    {
        mousePoint *= 100;
        Vector2 direction = Vector2.zero;
        if (MathUtilities.mod(mousePoint.x, 256) > 128)
        {
            if (MathUtilities.mod(mousePoint.y, 256) > 128)
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, 256), MathUtilities.RoundToNextHighest(mousePoint.y, 256));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, 256), MathUtilities.RoundToNextLowest(mousePoint.y, 256));
            }
        }
        else
        {
            if (MathUtilities.mod(mousePoint.y, 256) > 128)
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 256), MathUtilities.RoundToNextHighest(mousePoint.y, 256));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 256), MathUtilities.RoundToNextLowest(mousePoint.y, 256));
            }
        }
        return direction / 100;
    }

    static Vector2 HexMousePointToGridCorner(Vector2 mousePoint)
    {

        return Vector2.zero;
    }

    /// <summary>
    /// Converts a world point to axial hex coordinates for a flat-topped layout with circumradius
    /// 2.56/√3. It then rounds in cube space and converts to the column and row that
    /// HexGridCoordToCenter reads. Example: (2.2170, 1.28) gives q = 1 and r = 0, and the cube (1,
    /// -1, 0) after rounding.
    /// </summary>
    public static Vector2 GetHexGridCoord(Vector2 mousePoint, float modifier = 1.478132f)
    {
        float q = ((2f / 3f) * mousePoint.x / ((2.56f) / Mathf.Sqrt(3)));
        float r = ((-1f / 3f * mousePoint.x + Mathf.Sqrt(3) / 3 * mousePoint.y) / ((2.56f) / Mathf.Sqrt(3)));

        return cube_to_evenq(cube_round(axial_to_cube(new Vector2(q, r))));
    }

    /// <summary>
    /// Performs the same computation as GetHexGridCoord.
    /// </summary>
    public static Vector2 GetHexGridCoordHalf(Vector2 mousePoint)
    {
        float q = ((2f / 3f) * mousePoint.x / ((2.56f) / Mathf.Sqrt(3)));
        float r = ((-1f / 3f * mousePoint.x + Mathf.Sqrt(3) / 3 * mousePoint.y) / ((2.56f) / Mathf.Sqrt(3)));

        return cube_to_evenq(cube_round(axial_to_cube(new Vector2(q, r))));
    }

    /// <summary>
    /// Cube coordinates keep x + y + z = 0, so y is derived from axial q, stored as x, and r,
    /// stored as z.
    /// </summary>
    static Vector3 axial_to_cube(Vector2 hexAxial)
    {
        return new Vector3(hexAxial.x, -hexAxial.x - hexAxial.y, hexAxial.y);
    }

    static Vector2 cube_to_axial(Vector3 cube)
    {
        return new Vector2(cube.x, cube.z);
    }

    /// <summary>
    /// Turns a rounded cube coordinate into integer column q and row r. The row adds (x + mod(x,
    /// 2)) / 2, truncated, to z. HexGridCoordToCenter then reads this pair and lowers odd columns
    /// by half a cell.
    /// </summary>
    static Vector2 cube_to_evenq(Vector3 cube)
    {
        int q = (int)cube.x;
        int r = (int)cube.z + (int)(cube.x + MathUtilities.mod(cube.x, 2)) / 2;
        return new Vector2(q, r);
    }

    /// <summary>
    /// Rounds each cube component, then recomputes the one with the largest rounding error from the
    /// other two so the result still sums to zero. Example: (0.45, -0.9, 0.45) rounds to (0, -1,
    /// 0), which sums to -1. The x and z errors tie at 0.45, so the last branch sets z = 1, giving
    /// (0, -1, 1).
    /// </summary>
    static Vector3 cube_round(Vector3 hexCube)
    {
        var cube_x = Mathf.Round(hexCube.x);
        var cube_y = Mathf.Round(hexCube.y);
        var cube_z = Mathf.Round(hexCube.z);

        var xDiff = Mathf.Abs(cube_x - hexCube.x);
        var yDiff = Mathf.Abs(cube_y - hexCube.y);
        var zDiff = Mathf.Abs(cube_z - hexCube.z);

        if (xDiff > yDiff && xDiff > zDiff)
            cube_x = -cube_y - cube_z;
        else if (yDiff > zDiff)
            cube_y = -cube_x - cube_z;
        else
            cube_z = -cube_x - cube_y;

        return new Vector3(cube_x, cube_y, cube_z);
    }

    /// <summary>
    /// Column x sits at √3/2 × 2.56 × x. Even columns are at 2.56 × y, and odd columns sit 1.28
    /// lower. Example: (1, 1) gives (2.2170, 1.28), and (0, 0) gives the origin. For negative odd
    /// x, x % 2 is -1, which is not 0, so those columns drop as well.
    /// </summary>
    public static Vector2 HexGridCoordToCenter(int x, int y)
    {
        float z;
        if(x % 2 == 0)
        {
            z = 2.56f * y;
        }
        else
        {
            z = 2.56f * y - 1.28f;
        }
        return new Vector2(Mathf.Sqrt(3) / 2 * x * 2.56f, z);
    }

    /// <summary>
    /// Builds the cell centre C plus six corners of the flat-topped hexagon. A and B lie ±2.56/√3
    /// from the centre on its row, and D and E lie ±1.28/√3 from it, half a cell above and below.
    /// MathUtilities.GetClosestPoint then picks among these seven for the mouse position.
    /// </summary>
    static Vector2 HexGridCoordToHalfCenter(int x, int y, Vector2 mousePos)
    {
        float z;
        if (x % 2 == 0)//even row
        {
            z = 2.56f * y;
        }
        else//off row
        {
            z = 2.56f * y - 1.28f;
        }

        float A = Mathf.Sqrt(3) / 2 * x * 2.56f + 2.56f / Mathf.Sqrt(3);
        float B = Mathf.Sqrt(3) / 2 * x * 2.56f - 2.56f / Mathf.Sqrt(3);
        float C = Mathf.Sqrt(3) / 2 * x * 2.56f;
        float D = Mathf.Sqrt(3) / 2 * x * 2.56f + 1.28f / Mathf.Sqrt(3);
        float E = Mathf.Sqrt(3) / 2 * x * 2.56f - 1.28f / Mathf.Sqrt(3);

        var points = new Vector2[] { new Vector2(A, z), new Vector2(B, z), new Vector2(C, z), new Vector2(D, z + 1.28f), new Vector2(D, z - 1.28f), new Vector2(E, z + 1.28f), new Vector2(E, z - 1.28f) };

        return MathUtilities.GetClosestPoint(mousePos, points);
    }

    static Vector2 HexPointyTopMousePointToGridCorner(Vector2 mousePoint)
    {

        return Vector2.zero;
    }

    /// <summary>
    /// Same computation as GetHexGridCoord.
    /// </summary>
    public static Vector2 GetHexPointyTopGridCoord(Vector2 mousePoint, float modifier = 1.478132f)
    {
        float q = ((2f / 3f) * mousePoint.x / ((2.56f) / Mathf.Sqrt(3)));
        float r = ((-1f / 3f * mousePoint.x + Mathf.Sqrt(3) / 3 * mousePoint.y) / ((2.56f) / Mathf.Sqrt(3)));

        return cube_to_evenq(cube_round(axial_to_cube(new Vector2(q, r))));
    }

    /// <summary>
    /// Same computation as GetHexGridCoord.
    /// </summary>
    public static Vector2 GetHexPointyTopGridCoordHalf(Vector2 mousePoint)
    {
        float q = ((2f / 3f) * mousePoint.x / ((2.56f) / Mathf.Sqrt(3)));
        float r = ((-1f / 3f * mousePoint.x + Mathf.Sqrt(3) / 3 * mousePoint.y) / ((2.56f) / Mathf.Sqrt(3)));

        return cube_to_evenq(cube_round(axial_to_cube(new Vector2(q, r))));
    }

    /// <summary>
    /// Same formula as HexGridCoordToCenter.
    /// </summary>
    public static Vector2 HexPointyTopGridCoordToCenter(int x, int y)
    {
        float z;
        if (x % 2 == 0)
        {
            z = 2.56f * y;
        }
        else
        {
            z = 2.56f * y - 1.28f;
        }
        return new Vector2(Mathf.Sqrt(3) / 2 * x * 2.56f, z);
    }

    /// <summary>
    /// Same seven-point choice as HexGridCoordToHalfCenter.
    /// </summary>
    static Vector2 HexPointyTopGridCoordToHalfCenter(int x, int y, Vector2 mousePos)
    {
        float z;
        if (x % 2 == 0)//even row
        {
            z = 2.56f * y;
        }
        else//off row
        {
            z = 2.56f * y - 1.28f;
        }

        float A = Mathf.Sqrt(3) / 2 * x * 2.56f + 2.56f / Mathf.Sqrt(3);
        float B = Mathf.Sqrt(3) / 2 * x * 2.56f - 2.56f / Mathf.Sqrt(3);
        float C = Mathf.Sqrt(3) / 2 * x * 2.56f;
        float D = Mathf.Sqrt(3) / 2 * x * 2.56f + 1.28f / Mathf.Sqrt(3);
        float E = Mathf.Sqrt(3) / 2 * x * 2.56f - 1.28f / Mathf.Sqrt(3);

        var points = new Vector2[] { new Vector2(A, z), new Vector2(B, z), new Vector2(C, z), new Vector2(D, z + 1.28f), new Vector2(D, z - 1.28f), new Vector2(E, z + 1.28f), new Vector2(E, z - 1.28f) };

        return MathUtilities.GetClosestPoint(mousePos, points);
    }

    /// <summary>
    /// Maps a world point into isometric grid units with t = Mathf.Tan(0.5235988f) × 2.56: gridX =
    /// (y/t + x/2.56)/2 and gridY = (y/t − x/2.56)/2. IsoGridToMap inverts this except for the
    /// extra t it adds to y.
    /// </summary>
    public static Vector2 MouseToIsoGrid(Vector2 mousePoint)
    {
        float gridX = ((mousePoint.y / ((Mathf.Tan(0.5235988f) * 2.56f)) + (mousePoint.x / 2.56f)) / 2);
        float gridY = ((mousePoint.y / ((Mathf.Tan(0.5235988f) * 2.56f)) - (mousePoint.x / 2.56f)) / 2);

        return new Vector2(gridX, gridY);
    }

    /// <summary>
    /// Computes mapX = (gridX − gridY) × 2.56 and mapY = (gridX + gridY) × t + t. The cell spanning
    /// gridX to gridX+1 and gridY to gridY+1 has its lowest point at (gridX + gridY) × t, so the
    /// extra t places the result at the cell's middle.
    /// </summary>
    static Vector2 IsoGridToMap(int gridX, int gridY)
    {
        var mapX = (gridX - gridY) * 2.56f;
        var mapY = ((gridX + gridY) * (Mathf.Tan(0.5235988f) * 2.56f)) + (Mathf.Tan(0.5235988f) * 2.56f);

        return new Vector2(mapX, mapY);
    }

    /// <summary>
    /// Floors the continuous iso coordinates to the containing cell and returns that cell's middle.
    /// Example: mouse (0, 0.5t) gives grid (0.25, 0.25), which floors to (0, 0) and maps back to
    /// (0, t).
    /// </summary>
    static Vector2 IsoMousePointToGridCenter(Vector2 mousePoint)
    {
        Vector2 gridPos = MouseToIsoGrid(mousePoint);
        return IsoGridToMap(Mathf.FloorToInt(gridPos.x), Mathf.FloorToInt(gridPos.y));
    }

    /// <summary>
    /// Snaps in scaled units like the square helpers. x goes to the nearest multiple of 256 with a
    /// threshold of 128. y is rounded to a multiple of 128·tan: up when its remainder modulo
    /// 256·tan exceeds 128·tan, and down otherwise.
    /// </summary>
    static Vector2 IsoMousePointToGridHalfCorner(Vector2 mousePoint)
    {
        mousePoint *= 100;
        Vector2 direction = Vector2.zero;
        if (MathUtilities.mod(mousePoint.x, 256) > 128)
        {
            if (MathUtilities.mod(mousePoint.y, (Mathf.Tan(0.5235988f)) * 256) > (Mathf.Tan(0.5235988f)) * 128)
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, 256), MathUtilities.RoundToNextHighest(mousePoint.y, (Mathf.Tan(0.5235988f)) * 128));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextHighest(mousePoint.x, 256), MathUtilities.RoundToNextLowest(mousePoint.y, (Mathf.Tan(0.5235988f)) * 128));
            }
        }
        else
        {
            if (MathUtilities.mod(mousePoint.y, (Mathf.Tan(0.5235988f)) * 256) > (Mathf.Tan(0.5235988f)) * 128)
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 256), MathUtilities.RoundToNextHighest(mousePoint.y, (Mathf.Tan(0.5235988f)) * 128));
            }
            else
            {
                direction = new Vector2(MathUtilities.RoundToNextLowest(mousePoint.x, 256), MathUtilities.RoundToNextLowest(mousePoint.y, (Mathf.Tan(0.5235988f)) * 128));
            }
        }
        return direction / 100;
    }

    /// <summary>
    /// Returns half the larger side of the object's drawn extent. For a sprite, that side is the
    /// larger pixel dimension over 100 times the larger local scale axis. Example: a 256×128 sprite
    /// at scale (2, 1) gives 2.56 × 2 / 2 = 2.56. A line renderer uses its positions' bounding box,
    /// and any other object uses the bounding box of a tileable preset's points. A null sprite, an
    /// empty line or a non-tileable object gives 0, while a tileable preset with no points gives
    /// infinity.
    /// </summary>
    public static float ObjectTrueRadius(GameObject g)
    {
        SpriteRenderer renderer = g.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            if (renderer.sprite == null)
            {
                return 0f;
            }
            return (Mathf.Max(renderer.sprite.rect.width, renderer.sprite.rect.height) / 100 * Mathf.Max(g.transform.localScale.x, g.transform.localScale.y)) / 2;
        }

        LineRenderer lineRenderer = g.GetComponent<LineRenderer>();
        if (lineRenderer != null)
        {
            if (lineRenderer.positionCount == 0)
            {
                return 0f;
            }

            float minX = float.MaxValue;
            float minY = float.MaxValue;

            float maxX = float.MinValue;
            float maxY = float.MinValue;
            for (int i = 0; i < lineRenderer.positionCount; i++)
            {
                Vector3 pos = lineRenderer.GetPosition(i);
                if (pos.x > maxX)
                {
                    maxX = pos.x;
                }
                if (pos.x < minX)
                {
                    minX = pos.x;
                }

                if (pos.y < minY)
                {
                    minY = pos.y;
                }
                if (pos.y > maxY)
                {
                    maxY = pos.y;
                }
            }

            return (Mathf.Max(Mathf.Abs(maxX - minX), Mathf.Abs(maxY - minY))) / 2;
        }
        else
        {
            MapObjectUpgrade obj = g.GetComponent<MapObjectUpgrade>();
            if(obj != null && obj.MyTile.TileInfo is DrasavoTilePresetTileable)
            {
                DrasavoTilePresetTileable preset = obj.MyTile.TileInfo as DrasavoTilePresetTileable;

                float minX = float.MaxValue;
                float minY = float.MaxValue;

                float maxX = float.MinValue;
                float maxY = float.MinValue;

                for (int i = 0; i < preset.Points.Count; i++)
                {
                    Vector3 pos = preset.Points[i].ToVector3;
                    if (pos.x > maxX)
                    {
                        maxX = pos.x;
                    }
                    if (pos.x < minX)
                    {
                        minX = pos.x;
                    }

                    if (pos.y < minY)
                    {
                        minY = pos.y;
                    }
                    if (pos.y > maxY)
                    {
                        maxY = pos.y;
                    }
                }

                return (Mathf.Max(Mathf.Abs(maxX - minX), Mathf.Abs(maxY - minY))) / 2;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the largest distance from the bounding-box centre (TrueMiddlePoint, not the mean) to
    /// any point. Example: (0,0), (4,0) and (0,2) give centre (2,1) and radius √5 ≈ 2.24. An empty
    /// list returns float.MinValue.
    /// </summary>
    public static float MaxRadius(List<Vector2> points)
    {
        Vector2 trueMiddlePoint = TrueMiddlePoint(points);

        float maxDistance = float.MinValue;

        for (int i = 0; i < points.Count; i++)
        {
            float dist = Vector2.Distance(trueMiddlePoint, points[i]);
            if (dist > maxDistance)
                maxDistance = dist;
        }

        return maxDistance;
    }

    /// <summary>
    /// Returns the full larger side in world units times scale, not halved as in ObjectTrueRadius.
    /// Example: a 256-pixel side at scale 1 gives 2.56. A null sprite gives 0.
    /// </summary>
    public static float SpriteTrueRadius(Sprite s, float scale = 1f)
    {
        if(s == null)
        {
            return 0;
        }
        return (Mathf.Max(s.rect.width, s.rect.height) / 100) * scale;
    }

    public static Vector2 TilableGridCenterPoint(Vector2 startPos, Vector2 endpos)
    {
        return startPos + ((endpos - startPos) / 2);
    }

    /// <summary>
    /// Works per axis on the difference d in scaled units of 256 per cell. d ≥ 256 gives d/256 + 1,
    /// so 512 gives 3. d ≤ 0 gives |d|/256 + 1, so 0 gives 1 and −256 gives 2. A d between 0 and
    /// 256 gives (256 − d)/256.
    /// </summary>
    public static Vector2 TilableGridScale(Vector2 startPos, Vector2 endPos)
    {
        var dimensions = new Vector2(endPos.x - startPos.x - 256, endPos.y - startPos.y - 256);
        if (dimensions.x >= 0)
        {
            dimensions.x += 512;
        }
        if (dimensions.y >= 0)
        {
            dimensions.y += 512;
        }
        dimensions = new Vector2(Mathf.Abs(dimensions.x), Mathf.Abs(dimensions.y));
        return dimensions / (256);
    }

    /// <summary>
    /// A plain arithmetic mean with no wrap-around, so 350 and 10 average to 180. An empty list
    /// gives 0/0, which is NaN.
    /// </summary>
    public static float TrueMiddleRotation(List<float> rotations)
    {
        float middle = 0;
        foreach(var r in rotations)
        {
            middle += r;
        }
        middle /= rotations.Count;

        return middle;
    }

    /// <summary>
    /// Returns the centre of the points' bounding box, not their mean. Example: points at x = 0, 0
    /// and 10 give x = 5. An empty list leaves the infinities in place and yields NaN components.
    /// </summary>
    public static Vector2 TrueMiddlePoint(List<Vector2> positions)
    {
        float minX = Mathf.Infinity;
        float maxX = Mathf.NegativeInfinity;
        float minY = Mathf.Infinity;
        float maxY = Mathf.NegativeInfinity;

        foreach (Vector2 p in positions)
        {
            if (p.x < minX)
            {
                minX = p.x;
            }

            if (p.x > maxX)
            {
                maxX = p.x;
            }

            if (p.y < minY)
            {
                minY = p.y;
            }

            if (p.y > maxY)
            {
                maxY = p.y;
            }
        }

        return new Vector2((minX + maxX) / 2, (minY + maxY) / 2);
    }

    /// <summary>
    /// Same as the Vector2 overload; z is dropped when each point converts to Vector2.
    /// </summary>
    public static Vector2 TrueMiddlePoint(List<Vector3> positions)
    {
        float minX = Mathf.Infinity;
        float maxX = Mathf.NegativeInfinity;
        float minY = Mathf.Infinity;
        float maxY = Mathf.NegativeInfinity;

        foreach (Vector3 pos in positions)
        {
            Vector2 p = pos;
            if (p.x < minX)
            {
                minX = p.x;
            }

            if (p.x > maxX)
            {
                maxX = p.x;
            }

            if (p.y < minY)
            {
                minY = p.y;
            }

            if (p.y > maxY)
            {
                maxY = p.y;
            }
        }

        return new Vector2((minX + maxX) / 2, (minY + maxY) / 2);
    }

    /// <summary>
    /// Same bounding-box centre for SVector2 points; an empty list gives NaN components.
    /// </summary>
    public static SVector2 TrueMiddlePoint(List<SVector2> positions)
    {
        float minX = Mathf.Infinity;
        float maxX = Mathf.NegativeInfinity;
        float minY = Mathf.Infinity;
        float maxY = Mathf.NegativeInfinity;

        foreach (SVector2 p in positions)
        {
            if (p.x < minX)
            {
                minX = p.x;
            }

            if (p.x > maxX)
            {
                maxX = p.x;
            }

            if (p.y < minY)
            {
                minY = p.y;
            }

            if (p.y > maxY)
            {
                maxY = p.y;
            }
        }

        return new SVector2((minX + maxX) / 2, (minY + maxY) / 2);
    }

    /// <summary>
    /// Returns the centre of the box around all the rects' edges. An empty list is caught by the
    /// Infinity test and returns (0, 0).
    /// </summary>
    public static SVector2 TrueMiddlePoint(List<Rect> positions)
    {
        float minX = Mathf.Infinity;
        float maxX = Mathf.NegativeInfinity;
        float minY = Mathf.Infinity;
        float maxY = Mathf.NegativeInfinity;

        foreach (Rect p in positions)
        {
            if (p.xMin < minX)
            {
                minX = p.xMin;
            }

            if (p.xMax > maxX)
            {
                maxX = p.xMax;
            }

            if (p.yMin < minY)
            {
                minY = p.yMin;
            }

            if (p.yMax > maxY)
            {
                maxY = p.yMax;
            }
        }
        if(minX == Mathf.Infinity)
        {
            return new SVector2(0, 0);
        }

        return new SVector2((minX + maxX) / 2, (minY + maxY) / 2);
    }

    /// <summary>
    /// Returns the left edge and the top edge (the largest yMax, with y growing upward) of all the
    /// rects, or (0, 0) for an empty list.
    /// </summary>
    public static SVector2 TopLeftExtents(List<Rect> positions)
    {
        float minX = Mathf.Infinity;
        float maxY = Mathf.NegativeInfinity;

        foreach (Rect p in positions)
        {
            if (p.xMin < minX)
            {
                minX = p.xMin;
            }

            if (p.yMax > maxY)
            {
                maxY = p.yMax;
            }
        }

        if (minX == Mathf.Infinity)
        {
            return new SVector2(0, 0);
        }
        return new SVector2(minX, maxY);
    }

    /// <summary>
    /// Returns the right edge and the bottom edge (the smallest yMin) of all the rects, or (0, 0)
    /// for an empty list.
    /// </summary>
    public static SVector2 BottomRightExtents(List<Rect> positions)
    {
        float maxX = Mathf.NegativeInfinity;
        float minY = Mathf.Infinity;

        foreach (Rect p in positions)
        {
            if (p.xMax > maxX)
            {
                maxX = p.xMax;
            }

            if (p.yMin < minY)
            {
                minY = p.yMin;
            }
        }

        if (minY == Mathf.Infinity)
        {
            return new SVector2(0, 0);
        }
        return new SVector2(maxX, minY);
    }

    /// <summary>
    /// Returns a square with sides of twice ObjectTrueRadius, centred on the tile's stored position
    /// and ignoring rotation.
    /// </summary>
    public static Rect ObjectRoughExtents(MapObjectUpgrade u)
    {
        var pos = u.MyTile.TileInfo.Position;
        float rad = ObjectTrueRadius(u.gameObject);
        return new Rect(pos.x - rad, pos.y - rad, rad * 2, rad * 2);
    }

    /// <summary>
    /// Returns a world-space bounding rect for a map object, chosen by renderer: sprites (tileable
    /// or plain), then line renderers, then meshes for video, text, video content links and other
    /// tileables. A sprite renderer whose sprite is still null gives a 1×1 rect with its corner at
    /// the tile position. An object with none of these renderers gets an empty Rect. Any exception
    /// is logged with the object's details and rethrown.
    /// </summary>
    public static Rect ObjectTrueExtents(MapObjectUpgrade mapObj)
    {
        try
        {
            // Absolute scale keeps the width and height positive for an object mirrored by a
            // negative scale.
            var scale = mapObj.transform.localScale;
            var absScale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));

            if (mapObj.GetComponent<SpriteRenderer>())
            {
                if (mapObj.GetComponent<SpriteRenderer>().sprite == null)
                {
                    ///It hasn't loaded yet. Let's just make it its position for now
                    return new Rect(mapObj.MyTile.TileInfo.Position.ToVector2(), new Vector2(1, 1));
                }


                // Tileable sprites take their size from the transform scale. The corners ±scale
                // are rotated by the tile rotation, and their bounding size, halved, is scaled by
                // 2.56 / (8 × QualityMultiplier) and centred on the transform. Example: scale (8,
                // 8) with no rotation and multiplier 1 gives a 2.56-wide rect starting 1.28 left
                // of and below the position.
                if (mapObj.MyTile.TileInfo is DrasavoTilePresetTileable)
                {
                    Vector3 topLeft = (Vector3)MathUtilities.RotateVector((Vector2)absScale, mapObj.MyTile.TileInfo.Rotation);
                    Vector3 topRight = (Vector3)MathUtilities.RotateVector(new Vector2(absScale.x, -absScale.y), mapObj.MyTile.TileInfo.Rotation);
                    Vector3 bottomLeft = (Vector3)MathUtilities.RotateVector(new Vector2(-absScale.x, absScale.y), mapObj.MyTile.TileInfo.Rotation);
                    Vector3 bottomRight = (Vector3)MathUtilities.RotateVector(new Vector2(-absScale.x, -absScale.y), mapObj.MyTile.TileInfo.Rotation);

                    float width = Mathf.Max(new float[]{ topLeft.x, topRight.x, bottomLeft.x, bottomRight.x}) - Mathf.Min(new float[] { topLeft.x, topRight.x, bottomLeft.x, bottomRight.x });
                    float height = Mathf.Max(new float[]{ topLeft.y, topRight.y, bottomLeft.y, bottomRight.y}) - Mathf.Min(new float[] { topLeft.y, topRight.y, bottomLeft.y, bottomRight.y });

                    Vector3 rotations = new Vector3(width / 2, height / 2, 1);
                    return new Rect(mapObj.transform.position - rotations/16*2.56f/QualityMultiplier, rotations/8*2.56f / QualityMultiplier);
                }
                else
                {
                    // Plain sprites rotate the scaled sprite rect's corners by the tile rotation
                    // minus the main camera's z angle. The bounding width and height are
                    // multiplied by QualityMultiplier, divided by 100 and centred on the stored
                    // tile position. Example: a 256×128 sprite at scale 1, with no net rotation
                    // and multiplier 2, gives a 5.12×2.56 rect.
                    Rect orig = mapObj.GetComponent<SpriteRenderer>().sprite.rect;
                    orig.width *= mapObj.MyTile.TileInfo.Scale.x;
                    orig.height *= mapObj.MyTile.TileInfo.Scale.y;
                    Vector2 topLeftOrig = MathUtilities.RotateVector(new Vector2(orig.xMin, orig.yMin), mapObj.MyTile.TileInfo.Rotation - CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
                    Vector2 topRightOrig = MathUtilities.RotateVector(new Vector2(orig.xMax, orig.yMin), mapObj.MyTile.TileInfo.Rotation - CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
                    Vector2 bottomLeftOrig = MathUtilities.RotateVector(new Vector2(orig.xMin, orig.yMax), mapObj.MyTile.TileInfo.Rotation - CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
                    Vector2 bottomRightOrig = MathUtilities.RotateVector(new Vector2(orig.xMax, orig.yMax), mapObj.MyTile.TileInfo.Rotation - CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
                    float rotatedWidth = (Mathf.Max(new float[] { topLeftOrig.x, topRightOrig.x, bottomLeftOrig.x, bottomRightOrig.x }) - Mathf.Min(new float[] { topLeftOrig.x, topRightOrig.x, bottomLeftOrig.x, bottomRightOrig.x })) * QualityMultiplier;
                    float rotatedHeight = (Mathf.Max(new float[] { topLeftOrig.y, topRightOrig.y, bottomLeftOrig.y, bottomRightOrig.y }) - Mathf.Min(new float[] { topLeftOrig.y, topRightOrig.y, bottomLeftOrig.y, bottomRightOrig.y })) * QualityMultiplier;

                    return new Rect(mapObj.MyTile.TileInfo.Position.ToVector2() - new Vector2(rotatedWidth / 2, rotatedHeight / 2) / 100, new Vector2(rotatedWidth, rotatedHeight) / 100);
                }

            }

            if (mapObj.GetComponent<LineRenderer>())
            {
                // An object with a LineRenderer is cast to DrasavoTilePresetRepeatable; any other
                // preset type throws an invalid cast here. The returned extents are relative to
                // the points, so the tile position is added.
                Rect extents = Extents(((DrasavoTilePresetRepeatable)mapObj.MyTile.TileInfo).Points, mapObj.MyTile.TileInfo.Rotation);
                return new Rect(extents.position + mapObj.MyTile.TileInfo.Position.ToVector2(), extents.size);
            }

            if (mapObj.GetComponent<MeshRenderer>()) //Used by video, text, blur and shadow
            {
                // Videos get a rect the size of the absolute scale, centred on the transform.
                if (mapObj.MyTile.TileInfo is DrasavoTilePresetVideo)
                {
                    return new Rect(mapObj.transform.position - new Vector3(absScale.x / 2, absScale.y / 2, 0), absScale);
                }
                // Text uses the world size of its BoxCollider2D bounds, centred on the transform
                // position rather than on the bounds' own centre, and logs the collider on each
                // call.
                if (mapObj.MyTile.TileInfo is DrasavoTilePresetText)
                {
                    var text = mapObj.GetComponent<BoxCollider2D>();
                    Debug.Log("Collider: " + text);
                    return new Rect(mapObj.transform.position.x - text.bounds.extents.x, mapObj.transform.position.y - text.bounds.extents.y, text.bounds.size.x, text.bounds.size.y);
                }
                // For a link to a video file, the rect's corner, not its centre, sits at the
                // transform position.
                if (mapObj.MyTile.TileInfo is DrasavoTilePresetContentLink)
                {
                    if ((mapObj.MyTile.TileInfo as DrasavoTilePresetContentLink)._videoFile == true)
                    {
                        return new Rect(mapObj.transform.position, absScale);
                    }
                }

                // Any other mesh object is cast to DrasavoTilePresetTileable and measured from its
                // rotated points plus the tile position.
                var pnts = Extents(((DrasavoTilePresetTileable)mapObj.MyTile.TileInfo).Points, mapObj.MyTile.TileInfo.Rotation);
                return new Rect(pnts.position + mapObj.MyTile.TileInfo.Position.ToVector2(), pnts.size);
            }
        }
        catch(Exception e)
        {
            Debug.Log("Could not get true extents!");
            Debug.Log("Map obj: " + mapObj);
            Debug.Log("Map tile: " + mapObj.MyTile);
            Debug.Log("Content type: " + mapObj.MyTile.TileInfo);
            Debug.Log("Renderer type: " + mapObj.GetComponent<Renderer>());
            if(mapObj.GetComponent<Renderer>() is SpriteRenderer)
            {
                Debug.Log("Sprite: " + mapObj.GetComponent<SpriteRenderer>().sprite);
            }
            Debug.Log("Content position: " + mapObj.MyTile.TileInfo.Position);
            Debug.Log("As Vector2: " + mapObj.MyTile.TileInfo.Position.ToVector2());
            Debug.Log("Content scale: " + mapObj.MyTile.TileInfo.Scale);
            Debug.Log("Camera: " + CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            throw (e);
        }

        return new Rect();
    }

    /// <summary>
    /// Maps MapOptions.imageQuality 0, 1, 2 and 3 to 8, 4, 2 and 1; any other value gives 1.
    /// ObjectTrueExtents divides the tileable sprite size by this value and multiplies the plain
    /// sprite size by it.
    /// </summary>
    public static int QualityMultiplier
    {
        get
        {
            switch (MapOptions.imageQuality)
            {
                case 0:
                    return 8;
                case 1:
                    return 4;
                case 2:
                    return 2;
                case 3:
                    return 1;
            }
            return 1;
        }
    }

    /// <summary>
    /// Returns the axis-aligned bounds of the points, rotating each through
    /// MathUtilities.RotateVector first when rotation is non-zero. Callers add the tile position,
    /// because no offset is applied here. Example: (0, 0) and (2, 1) with no rotation give Rect(0,
    /// 0, 2, 1). An empty list gives infinite minimums and a width and height of negative infinity.
    /// </summary>
    public static Rect Extents(List<SVector2> positions, float rotation = 0f)
    {
        float minX = Mathf.Infinity;
        float maxX = -Mathf.Infinity;
        float minY = Mathf.Infinity;
        float maxY = -Mathf.Infinity;

        List<SVector2> toUse = new List<SVector2>();
        if (rotation != 0)
        {
            for (int i = 0; i < positions.Count; i++)
            {
                toUse.Add(new SVector2(MathUtilities.RotateVector(positions[i].ToVector2(), rotation)));
            }
        }
        else
        {
            // With no rotation, the input list is used as it is, since the loop below only reads
            // it.
            toUse = positions;
        }

        foreach (SVector2 p in toUse)
        {
            if (p.x < minX)
            {
                minX = p.x;
            }

            if (p.x > maxX)
            {
                maxX = p.x;
            }

            if (p.y < minY)
            {
                minY = p.y;
            }

            if (p.y > maxY)
            {
                maxY = p.y;
            }
        }

        return new Rect(minX, minY, (maxX - minX), (maxY - minY));
    }

    /// <summary>
    /// Returns the index of the first option whose text equals val exactly, with case counted. No
    /// match returns 0, the same result as a match on the first option.
    /// </summary>
    public static int DropdownValueForString(DrasavoDropdown dropdown, string val)
    {
        for(int i = 0; i < dropdown.options.Count; i++)
        {
            if(dropdown.options[i].text == val)
            {
                return i;
            }
        }
        return 0;
    }
}
