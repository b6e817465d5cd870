/*
 * Keeps one placed map object's GameObject in step with its tile record. Initialize checks that
 * the content is loaded, picks a shape and then a renderer from the placement type and category,
 * and applies transforms, animation, lighting, drop shadow and layering. It then subscribes to
 * global map options and to the preset's change events, which call back into the Set and Refresh
 * methods, so the preset is the shared state this component mirrors. For content-link tiles it
 * also follows the linked note's icon, size, stat, vision and listener fields. OnEnable and
 * OnDisable re-attach and detach those handlers through FullSubscribe and FullUnSubscribe,
 * TriggerDelete fades the object out and deactivates it, and Condemn removes it from the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Collider2DOptimization;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
using Random = System.Random;
using FogMode = FogOfWarOptions.FogMode;

/// <summary>
/// One instance sits on each placed map object and holds the shape and renderer built for it.
/// Nearly every public method assumes Initialize has already linked a tile.
/// </summary>
public class MapObjectUpgrade : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize before any early return, so even a failed load keeps its tile for
    /// missing-content handling and for later retries.
    /// </summary>
    private ArkenMapTileUpgradeBase myTile = null;

    /// <summary>
    /// Chosen by SetRenderer from the preset category and placement type. Several methods return
    /// early while it is null, because a failed load leaves it unset.
    /// </summary>
    private ITileRenderer myRenderer = null;
    /// <summary>
    /// Chosen by SetShape. When no shape matches, SetShape returns false and Initialize marks the
    /// load as failed.
    /// </summary>
    private ITileShape myShape = null;

    /// <summary>
    /// Raised at the start of FullUnSubscribe, so it fires on disable, on destroy and on Condemn.
    /// </summary>
    public event VoidEvent OnObjectRemoved;
    /// <summary>
    /// Raised near the end of a FullSubscribe that completes, which happens when a previously
    /// disabled object becomes active again.
    /// </summary>
    public event VoidEvent OnObjectRemoveUndone;
    /// <summary>
    /// Starts true so that an OnEnable which runs before Initialize does nothing in FullSubscribe.
    /// FullUnSubscribe sets it to false, which lets the next OnEnable re-attach the handlers.
    /// </summary>
    private bool subscribed = true;
    /// <summary>
    /// Set on every early exit of Initialize. While true, RefreshSortOrder and FullSubscribe do
    /// nothing, TriggerDelete skips the fade, and UpdateImageFromNoteChange re-runs Initialize.
    /// </summary>
    private bool loadFailed = false;

    /// <summary>
    /// Set true by TileClicked and false by TileUnclicked.
    /// </summary>
    private bool selected = false;
    /// <summary>
    /// Holds the preset's SortingOrder as of the last RefreshSortOrder. It stays -1 until that
    /// first call.
    /// </summary>
    private int prevSortOrder = -1;

    /// <summary>
    /// True while the DeleteContent fade runs, so a second TriggerDelete does not start another
    /// fade.
    /// </summary>
    private bool deleting = false;

    /// <summary>
    /// The token identifier label, created once by CreateTokenIdentifier and reused while the
    /// reference stays set.
    /// </summary>
    private GameObject tokenIndicator = null;
    /// <summary>
    /// Non-null while FadeInAfterUnhide runs. Initialize and HiddenUpdated start a fade only when
    /// it is null, and the coroutine clears it when it finishes.
    /// </summary>
    private Coroutine UnhideCoroutine = null;

    /// <summary>
    /// Child created from the LightSource prefab while the preset has a visible light. SetLighting
    /// removes it and sets it back to null.
    /// </summary>
    private GameObject lightingObj = null;
    /// <summary>
    /// Child created from the drop-shadow prefab by SetDropShadow. It is destroyed whenever the
    /// shadow conditions stop holding.
    /// </summary>
    private GameObject dropShadowObj = null;
    
    /// <summary>
    /// Form the ambience menu calls for an object placed by hand (not from a map load).
    /// </summary>
    public void Initialize(ArkenMapTileUpgradeBase tile, bool undoRedoEntry, bool initializeFromMapLoad = false) => Initialize(tile, initializeFromMapLoad);

    /// <summary>
    /// Main setup. It returns early, leaving loadFailed true, when pack content or shape data is
    /// missing. initializeFromMapLoad skips the steps a bulk map load does not do here: adding the
    /// tile to the map, assigning a UID, level visibility, immediate sort refresh and placement
    /// sounds.
    /// </summary>
    public void Initialize(ArkenMapTileUpgradeBase tile, bool initializeFromMapLoad = false)
    {
        // The object is linked before any check can return, so a missing-content entry added below
        // still has a tile with a GameObject.
        myTile = tile;
        myTile.SetMyObject(gameObject);

        ArkenTilePresetBase preset = tile.TileInfo;

        // Tokens, content links and text are not loaded from tile packs, so the pack and
        // loaded-tile checks below are skipped for them.
        if (tile._placementType != MapOptions.ObjectPlacementType.Token && tile._placementType != MapOptions.ObjectPlacementType.ContentLink && tile._placementType != MapOptions.ObjectPlacementType.Text)
        {
            // One specific pack and creator pair is exempt from the installed-pack check. All
            // other packs must be installed.
            if (tile.TileInfo.TilePack != "MastersToolkit" || tile.TileInfo.TileCreator != "Quavobex")
            {
                // Fails only when the pack is not installed and both the pack and creator names
                // are non-empty. A tile with an empty pack or creator name goes straight on to the
                // loaded-tile lookup.
                if (!ArkenLibraryUpgrade.AllPacks(false).Contains(new ArkenPackMeta(tile.TileInfo.TilePack, tile.TileInfo.TileCreator)) && !string.IsNullOrEmpty(tile.TileInfo.TilePack) && !string.IsNullOrEmpty(tile.TileInfo.TileCreator))
                {
                    MapManagerUpgrade.instance.AddMissingContent(this);
                    loadFailed = true;
                    Debug.Log("Load failed - pack not installed: " + tile.TileInfo.TilePack + " -- " + tile.TileInfo.TileCreator);
                    return;
                }
            }

            // The image for this preset is not in the loaded-tile cache. During a map load the
            // object is only reported missing. When placed by hand, a blank preset built from the
            // same tile info is loaded from the creator/pack media path, and the lookup is tried
            // once more.
            if (LoadedTiles.GetTileForPreset(tile.TileInfo) == null)
            {
                Debug.Log("Loaded tiles null 1");
                if (initializeFromMapLoad)
                {
                    loadFailed = true;
                    MapManagerUpgrade.instance.AddMissingContent(this);
                    return;
                }
                else
                {
                    ArkenTilePresetBase blankPreset = CartographerMissingContent.BlankPreset(MyTile.TileInfo);
                    LoadedTiles.GetTileWithoutPathFromIndex(blankPreset, FilePathLocation.ReturnVisualMediaPath(blankPreset.TileCreator, blankPreset.TilePack));
                    if (LoadedTiles.GetTileForPreset(tile.TileInfo) == null)
                    {
                        Debug.Log("Loaded tiles null 3");
                        loadFailed = true;
                        return;
                    }
                }
            }

            // A cache entry that exists but holds no Content is still a failed load.
            if (LoadedTiles.GetTileForPreset(tile.TileInfo).Content == null)
            {
                loadFailed = true;
                Debug.Log("Loaded tiles null 2");
                return;
            }
        }

        if (tile._placementType == MapOptions.ObjectPlacementType.ContentLink)
        {
            // A null path is normalized to an empty string, so the string tests below cannot
            // throw.
            if (((ArkenTilePresetContentLink) tile.TileInfo).ContentPath == null)
                ((ArkenTilePresetContentLink) tile.TileInfo).SetContentPath("");
            // A link is kept when its path contains "://", starts with "window|", is one of the
            // four special content types, or names a file under dataPath. Any other link is
            // removed from the map and its GameObject destroyed. loadFailed is not set on this
            // path.
            if (!((ArkenTilePresetContentLink) tile.TileInfo).ContentPath.ToLower().Contains("://") && !((ArkenTilePresetContentLink) tile.TileInfo).ContentPath.ToLower().StartsWith("window|") && !(((ArkenTilePresetContentLink)tile.TileInfo).ContentType == "Map Bookmark") && !(((ArkenTilePresetContentLink) tile.TileInfo).ContentType == "T2 Shortcut") && !(((ArkenTilePresetContentLink) tile.TileInfo).ContentType == "Folder")
                && !(((ArkenTilePresetContentLink) tile.TileInfo).ContentType == "Hotkey") &&
                !FilesManager.FileExists(FilePathLocation.dataPath + ((ArkenTilePresetContentLink) tile.TileInfo).ContentPath))
            {
                MapManagerUpgrade.CurrentMap.RemoveTile(myTile);
                Destroy(this.gameObject);
                Debug.Log("Content path doesn't exist: " + FilePathLocation.dataPath + ((ArkenTilePresetContentLink)tile.TileInfo).ContentPath);
                return;
            }
        }

        preset = tile.TileInfo;

        // The shape must exist before the renderer, transforms and lighting, because SetLighting
        // calls myShape.SetLightBlocking. When no shape can be chosen, nothing else is set up.
        if (!SetShape(preset, tile, initializeFromMapLoad))
        {
            Debug.Log("Set shape failed!");
            loadFailed = true;
            return;
        }

        SetRenderer(preset, tile);

        // Runs after the renderer exists, because the shape and renderer build the visible object
        // that the transform positions and scales.
        SetTransforms(preset);

        SetAnimation(preset);

        SetLighting(preset, initializeFromMapLoad);

        SetDropShadow(initializeFromMapLoad);

        // A GroupID of -1 means the tile belongs to no group.
        if (myTile.TileInfo.GroupID > -1)
        {
            TileManager.AddToGroup(myTile.TileInfo, myTile.TileInfo.GroupID);
        }

        // A SortingOrder of -1 means no stored slot, so the content is appended through
        // AddNewContent. During a map load, the stored slot is registered with an extra false
        // argument and the renderer gets a provisional order of short.MinValue plus the loading
        // counter. For example, item 5 gets -32768 + 5 = -32763, so items loaded earlier sort
        // below later ones.
        if (preset.SortingOrder != -1 && myRenderer != null)
        {
            if (!initializeFromMapLoad)
            {
                MapLayerManagerUpgrade.GetLevel(preset.MapLevel).AddNewContentAtPosition(myTile.TileInfo, preset.OnTerrainLayer, preset.SortingOrder);
            }
            else
            {
                MapLayerManagerUpgrade.GetLevel(preset.MapLevel).AddNewContentAtPosition(myTile.TileInfo, preset.OnTerrainLayer, preset.SortingOrder, false);
                myRenderer.MyRenderer().sortingOrder = short.MinValue + MapManagerUpgrade.loadingMapItemNo;
            }
        }
        else if (myRenderer != null)
        {
            MapLayerManagerUpgrade.GetLevel(preset.MapLevel).AddNewContent(myTile.TileInfo, preset.OnTerrainLayer);
        }

        gameObject.name = myTile.TileInfo.TileName;

        // Only a hand placement registers the tile with the current map and sets its level
        // visibility here. BelowLevel covers the same-level case by delegating to AtLevel.
        if (!initializeFromMapLoad)
        {
            MapManagerUpgrade.CurrentMap.AddTile(myTile);
            myTile.SetSpriteWidth(false);

            if (MapOptions.mapLevel < myTile.TileInfo.MapLevel)
            {
                AboveLevel();
            }
            else
            {
                BelowLevel();
            }
        }

        SetHidden();

        // Clears a failure left by an earlier attempt, since UpdateImageFromNoteChange calls
        // Initialize again when loadFailed is true.
        loadFailed = false;

        // The effects component is added only when the preset has at least one effect.
        if (myTile.TileInfo.AllEffectsNew.Count > 0)
        {
            UpdateEffects();
        }
        
        // These global subscriptions are removed again in FullUnSubscribe. The hidden-content
        // handler is taken from myRenderer directly, so a renderer must exist at this point.
        MapOptions.OnOnlyShowTerrainChanged += this.FullRefresh;
        MapOptions.OnMapLevelChanged += this.LevelTest;
        MapOptions.OnHiddenContentTransparentChanged += this.myRenderer.UpdateImageProperties;
        MapManagerUpgrade.OnMapChanged += this.MapChangedFogTrigger;

        // Attaches the preset's own change events. PresetUnsubscribe removes them again.
        PresetSubscribe();

        // A hand placement sets its layer at once and notifies the layer manager of the new layer
        // order. A map load skips both.
        if (!initializeFromMapLoad)
        {
            RefreshSortOrder();
            MapLayerManagerUpgrade.ContentAdded(MyTile.TileInfo.LayerOrder);
        }

        // Barriers re-run SetTransforms whenever barrier visibility is toggled. FullUnSubscribe
        // removes this handler unconditionally.
        if (MyTile._placementType == MapOptions.ObjectPlacementType.Barrier)
        {
            MapOptions.OnShowBarriersChanged += this.RefreshTransforms;
        }

        // Starts the ambience triggers and registration for presets saved with active ambience.
        if (MyTile.TileInfo.Ambience.Active)
        {
            AmbienceActiveChanged(true);
        }

        // Content links re-run the fog test every frame through EverythingManager.OnUpdate. The
        // linked note is found by swapping the link path's extension for .rwnote.
        if (MyTile.TileInfo is ArkenTilePresetContentLink)
        {
            EverythingManager.OnUpdate += this.UpdateFogTest;

            ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(((ArkenTilePresetContentLink)MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));
            if (link != null && link.Content is ArkenNoteUpgrade)
            {
                // A note with a vision field gets a vision attachment that receives this object.
                if (link.As<ArkenNoteUpgrade>().Fields.VisionField != null)
                {
                    gameObject.AddComponent<MapObjectVisionAttachment>().Initialize(link.As<ArkenNoteUpgrade>().Fields.VisionField, this);
                }
                // A stat indicator is created only when the note exposes a first indicated stat at
                // index 0.
                if(link.As<ArkenNoteUpgrade>().IndicatedStat(0) != null)
                {
                    CreateStatIndicator(link);
                }
                // The token-identifier handler is attached before the label is created, so later
                // identifier changes rebuild it.
                if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)))
                {
                    link.As<ArkenNoteUpgrade>().Fields.IconField.OnTokenIdentifierChanged += TokenIdentifierStateChanged;
                    CreateTokenIdentifier(link);
                }
                // Applies the note's size once now and again on every size change.
                if (link.As<ArkenNoteUpgrade>().Fields.SizeField != null)
                {
                    SizeFieldChanged();
                    link.As<ArkenNoteUpgrade>().Fields.SizeField.OnSizeChanged += SizeFieldChanged;
                }
                // A listener field always gets the active-state handler, but the object registers
                // as a map and ambience listener only while the field is active.
                if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldListener)))
                {
                    if (link.As<ArkenNoteUpgrade>().Fields.ListenerField.ListenerActive)
                    {
                        MapManagerUpgrade.AddListenerToMap(this);
                        MapAmbienceManager.RegisterListener(this);
                    }
                    link.As<ArkenNoteUpgrade>().Fields.ListenerField.OnListenerActiveChanged += ListenerStateChanged;
                }
                
                // These note handlers are detached again in FullUnSubscribe, UpdateTokenProperties
                // and InitializeNoteContent.
                link.As<ArkenNoteUpgrade>().OnIndicatedStatsChanged += IndicatedStatChanged;
                link.As<ArkenNoteUpgrade>().OnNoteIconChanged += UpdateImageFromNoteChange;
                link.As<ArkenNoteUpgrade>().OnNoteIconChanged += SizeFieldChanged;
                link.As<ArkenNoteUpgrade>().OnTokenUpdateRequired += UpdateTokenProperties;
                link.As<ArkenNoteUpgrade>().OnFieldAdded += FieldAdded;
                link.As<ArkenNoteUpgrade>().OnFieldRemoved += FieldRemoved;
            }
        }

        // Sound Trigger effects set to fire on placement play only for hand placement, so loading
        // a map does not replay them. Each enabled Sound Trigger effect whose trigger is Placed
        // plays at the tile position and is told whether the tile is hidden.
        if (MyTile.TileInfo.HasEffect("Sound Trigger") && !initializeFromMapLoad)
        {
            foreach (ObjectEffectBase effect in MyTile.TileInfo.AllEffectsNew)
            {
                if (effect.Name == "Sound Trigger" && effect.Enabled)
                {
                    if (((ObjectEffectSoundTrigger) effect).EffectTrigger == ObjectEffectSoundTrigger.Trigger.Placed)
                    {
                        ((ObjectEffectSoundTrigger) effect).PlaySFX(myTile.TileInfo.Position.ToVector2(), myTile.TileInfo.Hidden);
                    }
                }
            }
        }
        // Hand-placed objects take the map's next UID here. Loaded objects are not given a new UID
        // in this method.
        if (!initializeFromMapLoad)
        {
            myTile.TileInfo.SetUID(MapManagerUpgrade.CurrentMap.NextUID);
            OverlayManager.instance.RefreshOverlays();
        }
        // Marks the handlers as attached, so the OnEnable guard in FullSubscribe will not attach
        // them a second time.
        subscribed = true;
        // The fade-in is started only when no other fade is running. It takes 0.25 seconds.
        if (MapOptions.fadeInOnPlacement && UnhideCoroutine == null)
        {
            UnhideCoroutine = StartCoroutine(FadeInAfterUnhide(0.25f));
        }

        // Runs the fog test once now, without waiting for the first update event.
        if (MyTile.TileInfo is ArkenTilePresetContentLink)
        {
            UpdateFogTest();
        }
    }

    /// <summary>
    /// Attaches this object's handlers to the preset's events. The image and text renderers also
    /// get collider updates, and other renderer kinds do not.
    /// </summary>
    public void PresetSubscribe()
    {
        myTile.TileInfo.OnSelected += Selected;
        myTile.TileInfo.OnDeselected += Deselected;
        myTile.TileInfo.OnRendererUpdateRequired += Renderer.UpdateImageProperties;
        myTile.TileInfo.OnShapeUpdateRequired += RefreshShape;
        myTile.TileInfo.OnLightingUpdateRequired += SetLighting;
        myTile.TileInfo.OnLockUpdateRequired += UpdateLockState;
        myTile.TileInfo.OnDropShadowUpdateRequired += SetDropShadowState;
        myTile.TileInfo.OnEffectsUpdated += UpdateEffects;
        myTile.TileInfo.OnHiddenUpdated += HiddenUpdated;
        myTile.TileInfo.OnTransformUpdated += RefreshTransforms;
        myTile.TileInfo.OnMapLevelUpdated += RefreshMapLevel;
        MyTile.TileInfo.OnShapeAlterRequired += AlterShapeParameters;
        myTile.TileInfo.OnLayerUpdateRequired += RefreshSortOrder;
        myTile.TileInfo.Ambience.OnAmbienceActiveChanged += AmbienceActiveChanged;
        myTile.TileInfo.Ambience.OnShowAmbienceRadius += ShowAmbienceRadius;
        
        // Only the image and text renderers expose UpdateCollider, so only they are wired to
        // collider changes.
        if (myRenderer != null)
        {
            if (myRenderer is TileRendererImage)
            {
                MyTile.TileInfo.OnColliderUpdated += ((TileRendererImage) myRenderer).UpdateCollider;
            }

            if (myRenderer is TileRendererText)
            {
                MyTile.TileInfo.OnColliderUpdated += ((TileRendererText) myRenderer).UpdateCollider;
            }
        }
    }

    /// <summary>
    /// Detaches the same handlers PresetSubscribe attached. The renderer-update handler is removed
    /// only when a renderer exists.
    /// </summary>
    public void PresetUnsubscribe()
    {
        myTile.TileInfo.OnSelected -= Selected;
        myTile.TileInfo.OnDeselected -= Deselected;
        myTile.TileInfo.OnShapeUpdateRequired -= RefreshShape;
        myTile.TileInfo.OnLightingUpdateRequired -= SetLighting;
        myTile.TileInfo.OnLockUpdateRequired -= UpdateLockState;
        myTile.TileInfo.OnDropShadowUpdateRequired -= SetDropShadowState;
        myTile.TileInfo.OnEffectsUpdated -= UpdateEffects;
        myTile.TileInfo.OnHiddenUpdated -= HiddenUpdated;
        myTile.TileInfo.OnTransformUpdated -= RefreshTransforms;
        MyTile.TileInfo.OnShapeAlterRequired -= AlterShapeParameters;
        myTile.TileInfo.OnMapLevelUpdated -= RefreshMapLevel;
        myTile.TileInfo.OnLayerUpdateRequired -= RefreshSortOrder;
        myTile.TileInfo.Ambience.OnAmbienceActiveChanged -= AmbienceActiveChanged;
        myTile.TileInfo.Ambience.OnShowAmbienceRadius -= ShowAmbienceRadius;

        if (myRenderer != null)
        {
            myTile.TileInfo.OnRendererUpdateRequired -= Renderer.UpdateImageProperties;
            if (myRenderer is TileRendererImage)
            {
                MyTile.TileInfo.OnColliderUpdated -= ((TileRendererImage)myRenderer).UpdateCollider;
            }

            if (myRenderer is TileRendererText)
            {
                MyTile.TileInfo.OnColliderUpdated -= ((TileRendererText)myRenderer).UpdateCollider;
            }
        }
    }

    /// <summary>
    /// Re-evaluates the ambience volume only for map changes on this object's level and within the
    /// change radius of its position. For example, a change 6 units away with radius 5 is ignored.
    /// </summary>
    private void MapChangedAmbienceTrigger(Vector2 position, float radius, int mapLevel)
    {
        if (!MyTile.TileInfo.Ambience.Active)
            return;
        if (mapLevel != MyTile.TileInfo.MapLevel)
            return;
        if (Vector2.Distance(position, transform.position) > radius)
            return;
        
        UpdateAudioPosition();
    }

    /// <summary>
    /// Any map change on the same level re-runs the fog test for content links. No distance check
    /// is made.
    /// </summary>
    private void MapChangedFogTrigger(Vector2 position, float radius, int mapLevel)
    {
        if (mapLevel != MyTile.TileInfo.MapLevel)
            return;
        if (MyTile.TileInfo is ArkenTilePresetContentLink)
        {
            UpdateFogTest();
        }
    }

    public bool LoadFailed => loadFailed;

    /// <summary>
    /// A single selection goes through TileManager.SelectTile, while a selection as part of a group
    /// adds this object to the group set.
    /// </summary>
    private void Selected(bool asGroup)
    {
        if (!asGroup)
            TileManager.SelectTile(this, false, false);
        else
            TileManager.AddGroupTile(this);
    }

    /// <summary>
    /// Removes the object from the holder, clears any line move handles for repeatable presets, and
    /// deselects its light.
    /// </summary>
    private void Deselected()
    {
        TileHolder.instance.RemoveTile(this);
        if (myTile.TileInfo is ArkenTilePresetRepeatable)
        {
            ContentMoveHandle.RemoveCurrentHandles();
        }

        MyTile.TileInfo.DeselectLight();
    }

    /// <summary>
    /// Unity calls this when the object is deactivated, for example by TriggerDelete, and before it
    /// is destroyed. It stops active ambience, drops listener registration, closes any open
    /// right-click menu and detaches all handlers.
    /// </summary>
    private void OnDisable()
    {
        // Returns early for an object that was never initialized.
        if (myTile == null)
            return;
        if (myTile.TileInfo == null)
            return;
        if (myTile.TileInfo.Ambience.Active)
        {
            AmbiencePlayer.RemoveActiveAmbience(ArkenLibraryUpgrade.GetContentForRelativeFilePath(myTile.TileInfo.Ambience.Path), true);
        }

        if (myTile.TileInfo is ArkenTilePresetContentLink)
        {
            ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(((ArkenTilePresetContentLink)MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));
            if (link != null)
            {
                if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldListener)))
                {
                    MapManagerUpgrade.RemoveListenerFromMap(this);
                    MapAmbienceManager.DeregisterListener(this);
                }
            }
        }
        RightClickMenu2.CloseMenuExternal();
        FullUnSubscribe();
    }

    /// <summary>
    /// Re-attaches handlers when the object becomes active again. FullSubscribe ignores the call
    /// while already subscribed or after a failed load.
    /// </summary>
    private void OnEnable()
    {
        FullSubscribe();
    }

    /// <summary>
    /// Runs when the linked note's icon changes. It retries Initialize after an earlier failure,
    /// rebuilds the renderer, keeps the animator in line with the category, and reapplies the
    /// image, shadow, collider and image properties. The casts below mean it applies only to
    /// content-link presets.
    /// </summary>
    public void UpdateImageFromNoteChange()
    {
        if (loadFailed)
        {
            Initialize(myTile, true);
        }
       
        if(myRenderer != null)
            SetRenderer(myTile.TileInfo, myTile);

        // Destroy takes effect only after the current frame, so the animator is marked with
        // MarkForDeath before it is destroyed.
        if (MyTile.TileInfo.Category != ArkenTileUpgrade.TileCategory.Animated && GetComponent<MapObjectAnimator>())
        {
            GetComponent<MapObjectAnimator>().MarkForDeath();
            Destroy(GetComponent<MapObjectAnimator>());
        }
        else if (MyTile.TileInfo.Category == ArkenTileUpgrade.TileCategory.Animated)
        {
            SetAnimation(MyTile.TileInfo);
        }
        
        // Paths containing "|" use the default tint, and all other paths do not.
        if(((ArkenTilePresetContentLink)myTile.TileInfo).ContentPath.Contains("|"))
            ((ArkenTilePresetContentLink)myTile.TileInfo).SetUseDefaultTint(true);
        else
            ((ArkenTilePresetContentLink)myTile.TileInfo).SetUseDefaultTint(false);
        
        myRenderer.SetImage(myTile.TileInfo, GetComponent<Renderer>());
        UpdateDropShadow();

        myRenderer.UpdateCollider();
        myRenderer.UpdateImageProperties();
    }

    /// <summary>
    /// Releases the old renderer through OnRendererRemoved, then picks a new one from the category
    /// and placement type. For example, Image with Line placement on the built-in "Barrier" preset
    /// gets TileRendererBarrier, other Image lines get TileRendererRepeatable, and Text always gets
    /// TileRendererText.
    /// </summary>
    private void SetRenderer(ArkenTilePresetBase preset, ArkenMapTileUpgradeBase tile)
    {
        if(myRenderer != null)
            myRenderer.OnRendererRemoved();
        switch (preset.Category)
        {
            case ArkenTileUpgrade.TileCategory.Image:
                // Tile placement picks a blur renderer for blur presets, a brush renderer for
                // brush placement, and a tileable renderer otherwise.
                if (tile._placementType == MapOptions.ObjectPlacementType.Tile)
                {
                    if (tile.TileInfo is ArkenTilePresetTileableBlur)
                    {
                        myRenderer = new TileRendererBlur();
                    }
                    else if (tile._brushType == MapOptions.PlacementType.Brush)
                    {
                        myRenderer = new TileRendererBrush();
                    }
                    else
                    {
                        myRenderer = new TileRendererTileable();
                    }
                }
                else if (tile._placementType == MapOptions.ObjectPlacementType.Line)
                {
                    // The built-in "Barrier" preset gets the barrier renderer whether it is placed
                    // as a line or in any other way.
                    if (LoadedTiles.IsBuiltInAsset(preset) && preset.PresetName == "Barrier")
                    {
                        myRenderer = new TileRendererBarrier();
                    }
                    else
                    {
                        myRenderer = new TileRendererRepeatable();
                    }

                }
                else if (LoadedTiles.IsBuiltInAsset(tile.TileInfo) && tile.TileInfo.PresetName == "Barrier")
                {
                    myRenderer = new TileRendererBarrier();
                }
                else if (tile._placementType == MapOptions.ObjectPlacementType.ContentLink)
                {
                    // The _videoFile flag is set by SetShape when the note's icon is a video.
                    // SetShape runs before SetRenderer, so the flag is already current here.
                    if (myTile.TileInfo is ArkenTilePresetContentLink)
                    {
                        if (((ArkenTilePresetContentLink) myTile.TileInfo)._videoFile)
                        {
                            myRenderer = new TileRendererContentLinkVideo();
                        }
                        else
                        {
                            myRenderer = new TileRendererContentLink();
                        }
                    }
                    else
                    {
                        myRenderer = new TileRendererContentLink();
                    }
                }
                else if (tile._placementType == MapOptions.ObjectPlacementType.Light)
                {
                    myRenderer = new TileRendererLight();
                }
                else
                {
                    myRenderer = new TileRendererImage();
                }

                break;
            case ArkenTileUpgrade.TileCategory.Animated:
                if (tile._placementType == MapOptions.ObjectPlacementType.Tile)
                {
                    if (tile._brushType == MapOptions.PlacementType.Brush)
                    {
                        myRenderer = new TileRendererBrush();
                    }
                    else
                    {
                        myRenderer = new TileRendererTileable();
                    }
                }
                else if (tile._placementType == MapOptions.ObjectPlacementType.Line)
                {
                    myRenderer = new TileRendererRepeatable();
                }
                else if (tile._placementType == MapOptions.ObjectPlacementType.ContentLink || tile._placementType == MapOptions.ObjectPlacementType.Token)
                {
                    myRenderer = new TileRendererContentLink();
                }
                else
                {
                    myRenderer = new TileRendererImage();
                }

                break;
            // A video shown through a content link needs the content-link video renderer. Any
            // other video placement uses the plain video renderer.
            case  ArkenTileUpgrade.TileCategory.Video:
                if (tile._placementType == MapOptions.ObjectPlacementType.ContentLink)
                {
                    myRenderer = new TileRendererContentLinkVideo();
                }
                else
                {
                    myRenderer = new TileRendererVideo();
                }
                break;
            case ArkenTileUpgrade.TileCategory.Text:
                myRenderer = new TileRendererText();
                break;
        }

        // The new renderer applies the preset's image to the GameObject's Renderer component
        // straight away.
        if (myRenderer != null)
            myRenderer.SetImage(preset, GetComponent<Renderer>());
    }

    /// <summary>
    /// Clears the shape and releases the renderer at once. RebuildReAdd then recreates both one
    /// frame later.
    /// </summary>
    public void ForceRebuild()
    {
        Debug.Log("Forcing rebuild!");
        myShape.ClearShape(gameObject);
        myRenderer.OnRendererRemoved();
        StartCoroutine(RebuildReAdd());
    }

    IEnumerator RebuildReAdd()
    {
        // Waits one frame before the shape and renderer are built again.
        yield return null;
        SetShape(myTile.TileInfo, myTile);
        SetRenderer(myTile.TileInfo, myTile);
    }
    /// <summary>
    /// Picks a shape from the placement, brush and grid types and returns whether it found one. A
    /// Tile placement with Tile brush on a grid other than Square, Hex or Iso finds none and
    /// returns false. The same happens for a line restored from a map with zero points.
    /// </summary>
    private bool SetShape(ArkenTilePresetBase preset, ArkenMapTileUpgradeBase tile, bool fromMapLoad = false)
    {
        if (tile._placementType == MapOptions.ObjectPlacementType.Tile)
        {
            if (tile._brushType == MapOptions.PlacementType.Tile)
            {
                if (tile._gridType == MapOptions.GridType.Square)
                {
                    myShape = new TileShapeSquareTileable();
                }
                else if (tile._gridType == MapOptions.GridType.Hex)
                {
                    myShape = new TileShapeHexTileable();
                }
                else if (tile._gridType == MapOptions.GridType.Iso)
                {
                    myShape = new TileShapeIsoTileable();
                }
            }
            else if (tile._brushType == MapOptions.PlacementType.Brush)
            {
                myShape = new TileShapeBrushTileable();
            }
            else if (tile._brushType == MapOptions.PlacementType.Polygon)
            {
                myShape = new TileShapePolygonTileable();
            }
        }
        else if (tile._placementType == MapOptions.ObjectPlacementType.Line)
        {
            // A repeatable line loaded from a map with no points is rejected, so Initialize marks
            // the load as failed.
            if (preset is ArkenTilePresetRepeatable && ((ArkenTilePresetRepeatable)preset).Points.Count == 0 && fromMapLoad)
            {
                return false;
            }
            myShape = new TileShapeRepeatable();
        }
        else if (tile._placementType == MapOptions.ObjectPlacementType.Video || tile.TileInfo.Category == ArkenTileUpgrade.TileCategory.Video)
        {
            myShape = new TileShapeVideo();
        }
        else if (tile._placementType == MapOptions.ObjectPlacementType.Token || tile._placementType == MapOptions.ObjectPlacementType.ContentLink)
        {
            ((ArkenTilePresetContentLink)MyTile.TileInfo).SetAsVideoFile(false);
            ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(((ArkenTilePresetContentLink)MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));
            if (link != null)
            {
                if (link.Content is ArkenNoteUpgrade)
                {
                    ContentItem linkIcon = ArkenLibraryUpgrade.GetContentForRelativeFilePath(link.As<ArkenNoteUpgrade>().NoteIcon.IconPath);
                    if (link.As<ArkenNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|"))
                    {
                        myShape = new TileShapeSingleImage();
                    }
                    else if (linkIcon != null)
                    {
                        if (ArkenLibraryUpgrade
                            .GetContentForRelativeFilePath(
                                link.As<ArkenNoteUpgrade>().NoteIcon.IconPath).As<ArkenTileMeta>().TileCategory ==
                            ArkenTileUpgrade.TileCategory.Video)
                        {
                            myShape = new TileShapeVideo();
                            ((ArkenTilePresetContentLink) MyTile.TileInfo).SetAsVideoFile(true);
                        }
                        else
                        {
                            myShape = new TileShapeSingleImage();
                        }
                    }
                    else
                    {
                        myShape = new TileShapeSingleImage();
                    }
                }
            }
            else
            {
                myShape = new TileShapeSingleImage();
            }
        }
        else if (tile._placementType == MapOptions.ObjectPlacementType.Object || tile._placementType == MapOptions.ObjectPlacementType.Light)
        {
            myShape = new TileShapeSingleImage();
        }
        else if (tile._placementType == MapOptions.ObjectPlacementType.Animated)
        {
            myShape = new TileShapeSingleImage();
        }
        else if (tile._placementType == MapOptions.ObjectPlacementType.Barrier)
        {
            myShape = new TileShapeBarrier();
        }
        else if (tile._placementType == MapOptions.ObjectPlacementType.Text)
        {
            myShape = new TileShapeText();
        }

        // The chosen shape builds its geometry on the GameObject from the preset.
        if (myShape != null)
        {
            myShape.SetShape(gameObject, preset);
            return true;
        }
        else
        {
            Debug.Log("Couldn't determine shape: " + tile._placementType + " -- " + tile._brushType + " -- " + preset);
            return false;
        }
    }
    
    /// <summary>
    /// Shows or hides the object without changing the preset. For blocking objects it also toggles
    /// the collider and reports a map change over the object's radius, so the fog and ambience
    /// handlers re-evaluate.
    /// </summary>
    public void SetVisibleState(bool val)
    {
        myRenderer.MyRenderer().enabled = val;
        TempSetDropShadow(val);
        if (MyTile.TileInfo.Blocking.BlocksAnything)
        {
            
            GetComponent<Collider2D>().enabled = val;
            MapManagerUpgrade.MapChanged(myTile.TileInfo.Position.ToVector2(), gameObject.ObjectTrueRadius(),
                myTile.TileInfo.MapLevel);
        }

        // The child light is found through ZippyLights2D, and the hidden flag is set only when
        // that component exists.
        if (myTile.TileInfo.HasLight)
        {
            if(GetComponentInChildren<ZippyLights2D>() != null)
                GetComponentInChildren<ZippyLights2D>().hidden = !val;
        }
    }

    /// <summary>
    /// Handler for the only-show-terrain option. It re-runs the whole visual pipeline in order:
    /// shape, image properties, level, transforms, layer, animation, lighting, shadow and hidden
    /// state. Lighting is refreshed only while the GameObject itself is active.
    /// </summary>
    public void FullRefresh()
    {
        RefreshShape();
        myRenderer.UpdateImageProperties();
        RefreshMapLevel();
        RefreshTransforms();
        RefreshSortOrder();
        SetAnimation(myTile.TileInfo);
        if (gameObject.activeSelf)
            SetLighting(myTile.TileInfo, false);
        SetDropShadow();
        UpdateDropShadow();
        SetHidden();
    }

    /// <summary>
    /// Re-reads the linked note. The handlers are removed before they are added again, because in
    /// C# removing a handler that is not attached does nothing, while adding one twice makes it run
    /// twice.
    /// </summary>
    public void InitializeNoteContent()
    {
        if (MyTile.TileInfo is ArkenTilePresetContentLink)
        {
            ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(
                ((ArkenTilePresetContentLink) MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));
            if (link != null && link.Content is ArkenNoteUpgrade)
            {
                link.As<ArkenNoteUpgrade>().OnIndicatedStatsChanged -= IndicatedStatChanged;
                link.As<ArkenNoteUpgrade>().OnNoteIconChanged -= UpdateImageFromNoteChange;
                link.As<ArkenNoteUpgrade>().OnNoteIconChanged -= SizeFieldChanged;
                link.As<ArkenNoteUpgrade>().OnTokenUpdateRequired -= UpdateTokenProperties;
                if (link.As<ArkenNoteUpgrade>().Fields.SizeField != null)
                {
                    link.As<ArkenNoteUpgrade>().Fields.SizeField.OnSizeChanged -= SizeFieldChanged;
                }

                if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)))
                {
                    link.As<ArkenNoteUpgrade>().Fields.IconField.OnTokenIdentifierChanged -=
                        TokenIdentifierStateChanged;
                }

                if (link.As<ArkenNoteUpgrade>().Fields.VisionField != null)
                {
                    gameObject.AddComponent<MapObjectVisionAttachment>().Initialize(link.As<ArkenNoteUpgrade>().Fields.VisionField, this);
                }
                if(link.As<ArkenNoteUpgrade>().IndicatedStat(0) != null)
                {
                    CreateStatIndicator(link);
                }
                
                if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)))
                {
                    link.As<ArkenNoteUpgrade>().Fields.IconField.OnTokenIdentifierChanged += TokenIdentifierStateChanged;
                    CreateTokenIdentifier(link);
                }

                if (link.As<ArkenNoteUpgrade>().Fields.SizeField != null)
                {
                    SizeFieldChanged();
                    link.As<ArkenNoteUpgrade>().Fields.SizeField.OnSizeChanged += SizeFieldChanged;
                }

                link.As<ArkenNoteUpgrade>().OnIndicatedStatsChanged += IndicatedStatChanged;
                link.As<ArkenNoteUpgrade>().OnNoteIconChanged += UpdateImageFromNoteChange;
                link.As<ArkenNoteUpgrade>().OnNoteIconChanged += SizeFieldChanged;
                link.As<ArkenNoteUpgrade>().OnTokenUpdateRequired += UpdateTokenProperties;
            }
        }
    }
    
    /// <summary>
    /// Reapplies the preset's image to the existing renderer without choosing a new one.
    /// </summary>
    public void ReloadImage()
    {
        myRenderer.SetImage(MyTile.TileInfo, GetComponent<Renderer>());
    }

    /// <summary>
    /// Wrapper with no parameters, so it can be used as a handler for parameterless events.
    /// </summary>
    public void RefreshTransforms()
    {
        SetTransforms(myTile.TileInfo);
    }

    /// <summary>
    /// Applies level visibility for the current map level, the same as a level-change event would.
    /// </summary>
    public void RefreshMapLevel()
    {
        LevelTest(MapOptions.mapLevel);
    }
    
    /// <summary>
    /// A TempPosition of exactly (0,0) counts as unset, so the stored Position is used.
    /// TempRotation is used only when TempRotationSet is true.
    /// </summary>
    private void SetTransforms(ArkenTilePresetBase preset)
    {
        transform.position = preset.TempPosition == Vector2.zero
            ? preset.Position.ToVector2()
            : preset.TempPosition;
        transform.eulerAngles = new Vector3(0, 0,
            preset.TempRotationSet
                ? preset.TempRotation
                : preset.Rotation);
        // Scale is divided by the parent's scale so the world scale matches the preset, and each
        // flip negates its axis. For example, preset x scale 2 under parent x scale 0.5 with FlipH
        // gives 2 / 0.5 * -1 = -4.
        transform.localScale = new Vector3(
            preset.Scale.x / transform.parent.localScale.x * (preset.FlipH ? -1 : 1),
            preset.Scale.y / transform.parent.localScale.y * (preset.FlipV ? -1 : 1),
            1f);
        // && binds tighter than ||, so the condition is Object, or (Tile with Tile brush on a
        // Square grid), or ContentLink. Only those cases are multiplied by ImageQualityMultiplier.
        if (myTile._placementType == MapOptions.ObjectPlacementType.Object ||
            (myTile._placementType == MapOptions.ObjectPlacementType.Tile &&
             (myTile._brushType == MapOptions.PlacementType.Tile &&
              (myTile._gridType == MapOptions.GridType.Square)) || MyTile._placementType == MapOptions.ObjectPlacementType.ContentLink))
        {
            transform.localScale *= MapOptions.ImageQualityMultiplier;
        }

        // The shadow follows the object, so its position is refreshed after every transform
        // change.
        if (dropShadowObj != null)
        {
            dropShadowObj.GetComponent<MapDropShadowUpgrade>().RefreshDropShadowPosition();
        }
    }

    /// <summary>
    /// Has the layer manager place this object, records the resulting sorting order, and then
    /// rebuilds the drop shadow. It does nothing while the load has failed.
    /// </summary>
    public void RefreshSortOrder()
    {
        if (loadFailed)
            return;
        MapLayerManagerUpgrade.SetCorrectLayer(this);
        prevSortOrder = myTile.TileInfo.SortingOrder;
        SetDropShadow();
    }

    /// <summary>
    /// Animated presets get an animator if they lack one. A triggered animation starts stopped, and
    /// FadeInAfterUnhide sets it playing. A non-animated preset loses any existing animator.
    /// </summary>
    private void SetAnimation(ArkenTilePresetBase preset)
    {
        if (myTile.TileInfo.Category == ArkenTileUpgrade.TileCategory.Animated)
        {
            if (gameObject.GetComponent<MapObjectAnimator>() == null)
            {
                gameObject.AddComponent<MapObjectAnimator>();
            }
            if (preset.Animation._triggered)
            {
                preset.Animation._playing = false;
            }

            gameObject.GetComponent<MapObjectAnimator>().Initialize(preset);
        }
        else if (gameObject.GetComponent<MapObjectAnimator>())
        {
            Destroy(gameObject.GetComponent<MapObjectAnimator>());
        }
    }

    public ArkenMapTileUpgradeBase MyTile => myTile;

    /// <summary>
    /// Removes the collider optimizer and then the collider with DestroyImmediate, so both are gone
    /// when this call returns rather than at the end of the frame.
    /// </summary>
    public void PrepareReplace()
    {
        PolygonColliderOptimizer optimizer = GetComponent<PolygonColliderOptimizer>();
        if (optimizer != null)
        {
            DestroyImmediate(optimizer);
        }

        Collider2D c = GetComponent<Collider2D>();
        if (c != null)
        {
            DestroyImmediate(c);
            Debug.Log("Collider destroyed!");
        }
    }

    /// <summary>
    /// Rebuilds geometry and image from the current preset, then re-runs lighting, the hidden state
    /// and the shadow image, which depend on that geometry.
    /// </summary>
    public void RefreshShape()
    {
        myShape.RefreshShape(gameObject, myTile.TileInfo);
        myRenderer.SetImage(myTile.TileInfo, GetComponent<Renderer>());
        SetLighting(MyTile.TileInfo, false);
        SetHidden();
        UpdateDropShadow();
    }

    /// <summary>
    /// Starts interactive shape editing. It does nothing without a shape or preset.
    /// </summary>
    public void AlterShapeParameters()
    {
        if (myShape == null)
            return;
        if (myTile.TileInfo == null)
            return;
        myShape.StartAlterShape(gameObject, myTile.TileInfo, myTile._brushType);
    }

    public ITileRenderer Renderer => myRenderer;

    public ITileShape Shape => myShape;

    /// <summary>
    /// Reports this object's position, radius and level as a map change, so fog and ambience
    /// handlers re-evaluate.
    /// </summary>
    public void TriggerMapChange()
    {
        MapManagerUpgrade.MapChanged(myTile.TileInfo.Position.ToVector2(), gameObject.ObjectTrueRadius(), MyTile.TileInfo.MapLevel);
    }

    public void HiddenCheck(bool value)
    {
        myRenderer.HiddenUpdate(value);
    }

    /// <summary>
    /// Hidden presets move to the "DMOnly" layer and pause their animation. A visible preset's
    /// layer is not changed here. Image properties are refreshed only when hidden content is drawn
    /// transparent.
    /// </summary>
    public void SetHidden()
    {
        if (myTile.TileInfo.Hidden)
        {
            gameObject.layer = LayerMask.NameToLayer("DMOnly");
            
            MyTile.TileInfo.Animation._paused = true;
            MyTile.TileInfo.Animation.TriggerUpdate();
        }

        if (MapOptions.hiddenContentTransparent && myRenderer != null)
        {
            myRenderer.UpdateImageProperties();
        }

        SetDropShadow();
    }

    /// <summary>
    /// Runs when the hidden flag changes. Lighting runs first because SetLighting removes the light
    /// from hidden presets. Unhiding starts a fade-in lasting 0.75 seconds when fadeOnUnhide is set
    /// and 0 otherwise. A zero duration skips the loop and restores opacity at once.
    /// </summary>
    private void HiddenUpdated()
    {
        SetLighting();
        if (MapOptions.hiddenContentTransparent && myRenderer != null)
        {
            myRenderer.UpdateImageProperties();
        }

        if (myTile.TileInfo.Hidden)
        {
            gameObject.layer = LayerMask.NameToLayer("DMOnly");

            MyTile.TileInfo.Animation._paused = true;
            MyTile.TileInfo.Animation.TriggerUpdate();
            
        }
        else if (UnhideCoroutine == null)
        {
            UnhideCoroutine = StartCoroutine(FadeInAfterUnhide((MapOptions.fadeOnUnhide) ? 0.75f : 0));
        }


        SetDropShadow();


        // Hiding or unhiding reports a map change, so other objects re-evaluate fog and ambience.
        MapManagerUpgrade.MapChanged(myTile.TileInfo.Position.ToVector2(), gameObject.ObjectTrueRadius(),
            myTile.TileInfo.MapLevel);
    }
    
    /// <summary>
    /// Raises the alpha of the material's _HueColor from 0 to the preset opacity over the duration.
    /// For example, with duration 0.25 and opacity 0.8, alpha is 0.4 at f = 0.125. The final set
    /// after the loop lands exactly on the opacity, because the last frame's f stays below the
    /// duration.
    /// </summary>
    public IEnumerator FadeInAfterUnhide(float duration)
    {
        float opacity = myTile.TileInfo.Opacity;

        // Materials without _HueColor skip the fade but still get the opacity and animation steps
        // below.
        if (myRenderer.MyRenderer().material.HasProperty("_HueColor"))
        {
            for (float f = 0; f < duration; f += Time.deltaTime)
            {
                if (myRenderer.MyRenderer().material.HasProperty("_HueColor"))
                {
                    Color col = myRenderer.MyRenderer().material.GetColor("_HueColor");
                    myRenderer.MyRenderer().material.SetColor("_HueColor",
                        new Color(col.r, col.g, col.b, Mathf.Lerp(0, opacity, f / duration)));
                }

                yield return null;
            }

            if (myRenderer.MyRenderer().material.HasProperty("_HueColor"))
            {
                Color col = myRenderer.MyRenderer().material.GetColor("_HueColor");
                myRenderer.MyRenderer().material.SetColor("_HueColor",
                    new Color(col.r, col.g, col.b, opacity));
            }
        }
        
        // Writes the opacity back to the preset and reapplies the image properties after the fade.
        myTile.TileInfo.SetOpacity(opacity);
        myRenderer.UpdateImageProperties();

        // A triggered animation resumes only when the preset is still visible. Videos marked as
        // playing are told to play again.
        if (myTile.TileInfo.Animation._triggered && !myTile.TileInfo.Hidden)
        {
            MyTile.TileInfo.Animation._playing = true;
            MyTile.TileInfo.Animation.TriggerUpdate();
        }
        else if (myTile.TileInfo is ArkenTilePresetVideo && ((ArkenTilePresetVideo) myTile.TileInfo).VideoPlaying)
        {
            ((ArkenTilePresetVideo)myTile.TileInfo).SetVideoPlaying(true);
        }

        myTile.TileInfo.Animation._paused = false;
        UnhideCoroutine = null;
    }

    /// <summary>
    /// Handler for level changes. A level below the object's level treats the object as above view,
    /// and any other level goes through BelowLevel. Active ambience is re-evaluated, because
    /// listeners on other levels may now mute it.
    /// </summary>
    private void LevelTest(int level)
    {
        if (level < myTile.TileInfo.MapLevel)
        {
            AboveLevel();
        }
        else
        {
            BelowLevel();
        }

        if (MyTile.TileInfo.Ambience.Active)
        {
            UpdateAudioPosition();
        }
    }

    /// <summary>
    /// Objects above the viewed level cannot be clicked and lose their light. The shadow and
    /// renderer are updated for the above-level state.
    /// </summary>
    public void AboveLevel()
    {
        if (myRenderer == null)
            return;

        GetComponent<MapClickableObject>().enabled = false;

        SetDropShadow();

        if (lightingObj != null)
        {
            lightingObj.SetActive(false);
        }
        myRenderer.AboveLevel();
    }

    /// <summary>
    /// At the viewed level, clicks follow the lock state, and the light returns only when the
    /// preset is not hidden.
    /// </summary>
    public void AtLevel()
    {
        if (myRenderer == null)
            return;

        UpdateLockState();
        
        if (lightingObj != null && !myTile.TileInfo.Hidden)
        {
            lightingObj.SetActive(true);
            SetLighting();
        }

        myRenderer.AtLevel();
        SetHidden();
    }

    /// <summary>
    /// Also handles the same level by handing it to AtLevel. Objects on lower levels cannot be
    /// clicked. Their light is shown unless hideLowerLevel is set or the preset is hidden.
    /// </summary>
    public void BelowLevel()
    {
        if (myRenderer == null)
            return;

        if (myTile.TileInfo.MapLevel == MapOptions.mapLevel)
        {
            AtLevel();
            return;
        }

        GetComponent<MapClickableObject>().enabled = false;

        if (MapOptions.hideLowerLevel)
        {
            if (lightingObj != null)
            {
                lightingObj.SetActive(false);
            }
        }
        else
        {
            if (lightingObj != null)
            {
                lightingObj.gameObject.SetActive(!myTile.TileInfo.Hidden);
            }
        }

        SetDropShadow();
        myRenderer.BelowLevel();
    }

    /// <summary>
    /// Clickability follows the lock state only at the current level, so unlocking cannot make an
    /// object on another level clickable.
    /// </summary>
    private void UpdateLockState()
    {
        if(MapOptions.mapLevel == MyTile.TileInfo.MapLevel)
            GetComponent<MapClickableObject>().enabled = !myTile.TileInfo.Locked && !myTile.TileInfo.SuperLocked;
    }

    /// <summary>
    /// A repeatable line that is not in a group and is the only selected content enters shape
    /// editing right away.
    /// </summary>
    public void TileClicked()
    {
        selected = true;
        MyTile.TileInfo.selected = true;
        MyTile.TileInfo.SelectLight();
        MyTile.TileInfo.SelectEvent();

        if (myTile.TileInfo.GroupID == -1 && myTile.TileInfo is ArkenTilePresetRepeatable && SelectedContentManager.NoOfSelectedContent == 1)
        {
            AlterShapeParameters();
        }
    }

    /// <summary>
    /// Several actions can fire from one double click. A content link opens when the option allows
    /// it. Built-in light or text presets open their customize menu unless they have a Double Click
    /// effect. Each Double Click effect then opens its own path, or shows a prompt when the path is
    /// empty.
    /// </summary>
    public void TileDoubleClicked()
    {
        if (MapOptions.doubleClickActivatesContentLinks && myTile.TileInfo is ArkenTilePresetContentLink)
        {
            ContentLinkManager.ProcessLink(((ArkenTilePresetContentLink) myTile.TileInfo).ContentPath);
        }


        if (LoadedTiles.IsBuiltInAsset(myTile.TileInfo) && MyTile.TileInfo.GetFirstEffectForName("Double Click") == null)
        {
            if (myTile.TileInfo.PresetName == "Light Source")
            {
                InputManager.ExternalHotkeyPress("Menu - Customize - Light");
            }

            if (myTile.TileInfo.Category == ArkenTileUpgrade.TileCategory.Text)
            {
                InputManager.ExternalHotkeyPress("Menu - Customize - Text");
            }
        }

        foreach (ObjectEffectBase effect in myTile.TileInfo.AllEffectsNew)
        {
            if (effect is ObjectEffectDoubleClick c)
            {
                if (!String.IsNullOrEmpty(c.ContentPath))
                {
                    ContentLinkManager.ProcessLink(c.ContentPath);
                }
                else
                {
                    PromptManager.TempPrompt("No content link assigned", 0.6f);
                }
            }
        }
    }

    /// <summary>
    /// A middle click opens the link only when middleMouseMode equals 1.
    /// </summary>
    public void TileMiddleClick()
    {
        if(MapOptions.middleMouseMode == 1 && myTile.TileInfo is ArkenTilePresetContentLink)
            ContentLinkManager.ProcessLink(((ArkenTilePresetContentLink) myTile.TileInfo).ContentPath);
    }

    /// <summary>
    /// Builds this object's context menu. A button with a null property acts as a parent, and
    /// labels that start with its text and "|" follow it. Commands with no local handling are left
    /// to whatever else listens to the menu. Only those handled in RightClickSubscribe act on this
    /// object.
    /// </summary>
    public void TileRightClick()
    {
        RightClickMenu2 m = UIUtilities.RightClickMenu("Map tile");
        m.SetCustomButton("Create note here", null);
        m.SetCustomButton("Create note here|Empty note", new RightClickProperty("Create note at mouse pos", new ContentItem("",
            new object[]
            {
                MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), new ArkenNoteUpgrade("")
            }, false)));

        // Each .rwnp note preset becomes a "Create note here" entry. Category presets are first
        // replaced by a new note named after the category.
        foreach (string f in FilesManager.FilesinDirectory(FilePathLocation.ReturnNotePresetsPath(), "*.rwnp"))
        {
            ContentItem b = ArkenLibraryUpgrade.GetContentForFilepath(f, false);
            if (b.Content is ArkenNoteFieldCategory)
            {
                b.OverrideContent(new ArkenNoteUpgrade(b.As<ArkenNoteFieldCategory>().Name, b.As<ArkenNoteFieldCategory>()));
            }

            m.SetCustomButton("Create note here|" + b.As<ArkenNoteUpgrade>().Name, new RightClickProperty("Create note at mouse pos", new ContentItem("",
                new object[]
                {
                    MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), b.As<ArkenNoteUpgrade>()
                }, false)));
        }

        // The same presets folder is read again for each installed pack, so every pack's submenu
        // lists the same presets labelled with that pack's name and creator.
        foreach (ArkenPackMeta a in ArkenLibraryUpgrade.AllPacks(false))
        {
            foreach (string f in FilesManager.FilesinDirectory(FilePathLocation.ReturnNotePresetsPath(), "*.rwnp"))
            {
                ContentItem b = ArkenLibraryUpgrade.GetContentForFilepath(f, false);
                if (b.Content is ArkenNoteFieldCategory)
                {
                    b.OverrideContent(new ArkenNoteUpgrade(b.As<ArkenNoteFieldCategory>().Name, b.As<ArkenNoteFieldCategory>()));
                }
                m.SetCustomButton("Create note here|" + a.Name + " - " + a.Creator + "|" + b.As<ArkenNoteUpgrade>().Name, new RightClickProperty("Create note at mouse pos", new ContentItem("",
                    new object[]
                    {
                        MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), b.As<ArkenNoteUpgrade>()
                    }, false)));
            }
        }
        
        m.AddDivider();
        m.SetCustomButton("Copy selected tiles", new RightClickProperty("Copy"));
        m.SetCustomButton("Customize", new RightClickProperty("Customise"));
        m.SetCustomButton("Delete", new RightClickProperty("DeleteObjects"));
        m.SetCustomButton("Reset pivot", new RightClickProperty("ObjectResetPivot"));

        if (myTile._placementType == MapOptions.ObjectPlacementType.Line)
        {
            m.SetCustomButton("Edit Line Points", new RightClickProperty("Manipulation: Edit Line Points"));
            // The clicked point is converted into the line's local space, which is the space the
            // line's point list uses.
            m.SetCustomButton("Split Line Here", new RightClickProperty("Split Line Here", new ContentItem("", new SVector2(transform.InverseTransformPoint(MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera))), false), "Transforms the line into a polygon line"));
            if (myTile._brushType == MapOptions.PlacementType.Polygon)
            {
                m.SetCustomButton("Add Polygon Point", new RightClickProperty("AddRepeatablePoint", new ContentItem("", new SVector2(transform.InverseTransformPoint(MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera))), false)));
            }
            else
            {
                m.SetCustomButton("Convert To Polygon Line",
                    new RightClickProperty("Convert To Polygon Line", "Transforms the line into a polygon line"));
            }
        }

        // Default-placement and note-conversion entries appear only for a single selection that is
        // neither a content link nor a built-in asset.
        if (SelectedContentManager.NoOfSelectedContent == 1)
        {
            if (!(myTile.TileInfo is ArkenTilePresetContentLink) && !LoadedTiles.IsBuiltInAsset(myTile.TileInfo))
            {
                m.AddDivider();
                m.SetCustomButton("Set as default placement", new RightClickProperty("set as default"));

                if (myTile._placementType == MapOptions.ObjectPlacementType.Object ||
                    myTile._placementType == MapOptions.ObjectPlacementType.Animated ||
                    myTile._placementType == MapOptions.ObjectPlacementType.Video ||
                    myTile._placementType == MapOptions.ObjectPlacementType.WEBM)
                {
                    m.AddDivider();
                    m.SetCustomButton("Convert to note/token",
                        new RightClickProperty("convert to note", new ContentItem("", this), null));
                }
            }
        }

        if (TileHolder.instance.AllTilesInSameGroup)
        {
            m.AddDivider();
            m.SetCustomButton("Create Group Preset", new RightClickProperty("Create Group Preset"));
        }

        if (MyTile.TileInfo is ArkenTilePresetContentLink)
        {
            m.AddDivider();
            m.SetCustomButton("Activate Content Link", new RightClickProperty("Activate Link",
                new ContentItem("", ((ArkenTilePresetContentLink) MyTile.TileInfo).ContentPath), null));
        }

        m.SetCustomButton("Select all of this item", new RightClickProperty("Select all of selected object", new ContentItem("", myTile.TileInfo), null));

        m.AddDivider();
        m.SetCustomButton("Layering", null);
        m.SetCustomButton("Layering|Set Layer ID", new RightClickProperty("Layering: Set Layer ID"));
        m.SetCustomButton("Layering|Move to top", new RightClickProperty("Layering: Move To Top"));
        m.SetCustomButton("Layering|Move up one", new RightClickProperty("Layering: Move Up One"));
        m.SetCustomButton("Layering|Move down one", new RightClickProperty("Layering: Move Down One"));
        m.SetCustomButton("Layering|Move to bottom", new RightClickProperty("Layering: Move To Bottom"));
        m.SetCustomButton("Layering|Move above object", new RightClickProperty("Layering: Move Above Object"));
        m.SetCustomButton("Layering|Move below object", new RightClickProperty("Layering: Move Below Object"));

        if (DisplayManager.PlayerScreenActivated)
        {
            m.AddDivider();
            string path = (myTile.TileInfo is ArkenTilePresetContentLink) ? ((ArkenTilePresetContentLink) MyTile.TileInfo).ContentPath : MyTile.TileInfo.TilePath;
            m.SetCustomButton("Show to Players", new RightClickProperty("showcontenttoplayers", ArkenLibraryUpgrade.GetContentForRelativeFilePath(path), null));
        }
        
        if (T3ShortcutManager.Shortcuts.Count > 0)
        {
            m.AddDivider();
            m.SetCustomButton("Quick Access", null);
            foreach(KVPOrderedList<string>.KVPEntry<string> entry in T3ShortcutManager.Shortcuts.Ordered)
            {
                m.SetCustomButton("Quick Access|" + entry.Value, new RightClickProperty(entry.Value));
            }
        }
        
        m.AddDivider();
        m.SetCustomButton("Ping this object", new RightClickProperty("Ping here - standard", new ContentItem(null, myTile.TileInfo.Position.ToVector2())));
        m.SetCustomButton("Ping this object|Alert Ping", new RightClickProperty("Ping here - alert", new ContentItem(null, myTile.TileInfo.Position.ToVector2())));
        m.SetCustomButton("Ping this object|Question Ping", new RightClickProperty("Ping here - question", new ContentItem(null, myTile.TileInfo.Position.ToVector2())));
        m.SetCustomButton("Ping this object|Standard Ping", new RightClickProperty("Ping here - standard", new ContentItem(null, myTile.TileInfo.Position.ToVector2())));
        

        m.AddDivider();
        // The hotkey data has the form "UID:<uid>|<map name>". For example, UID 42 on map "Cave"
        // gives "UID:42|Cave".
        m.SetCustomButton("Hotkey this asset", new RightClickProperty("Assign Hotkey", new ContentItem("", "UID:" + myTile.TileInfo.UID.ToString() + "|" + MapManagerUpgrade.CurrentMap.Name)));

        if (SelectedContentManager.NoOfSelectedContent > 1)
        {
            // All selected UIDs are joined with commas and the trailing comma is cut off, so UIDs
            // 3, 7 and 9 give "UID:3,7,9|Cave".
            string save = "";
            foreach (ArkenTilePresetBase tile in SelectedContentManager.AllSelectedContent)
            {
                save += tile.UID.ToString() + ",";
            }

            save = save.Substring(0, save.Length - 1);
            m.SetCustomButton("Hotkey all selected assets", new RightClickProperty("Assign Hotkey", new ContentItem("", "UID:" + save + "|" + MapManagerUpgrade.CurrentMap.Name)));
        }

        // The URI entry appears only when a ToolkitURI folder beside the data folder holds a
        // Registered file.
        if (FilesManager.DirectoryExists(Directory.GetParent(Application.dataPath)+"/ToolkitURI/"))
        {
            if (FilesManager.FileExists(Directory.GetParent(Application.dataPath) + "/ToolkitURI/Registered"))
            {
                m.SetCustomButton("Get URI for this asset", new RightClickProperty("Get URI", new ContentItem("", "UID:" + myTile.TileInfo.UID.ToString() + "|" + MapManagerUpgrade.CurrentMap.Name)));
            }
        }
        
        if(!(myTile.TileInfo is ArkenTilePresetContentLink))
            m.SetCustomButton("Build with this asset", new RightClickProperty("Eyedrop asset", new ContentItem("", this)));
        
        m.AddDivider();
        m.SetCustomButton("Link player screen to this", new RightClickProperty("player cam follow this object", new ContentItem("", myTile.TileInfo.UID)));

        // Subscribes to the global button event only for this menu. RightClickSubscribe and
        // RCMenuClosed both remove the handler, so a later menu's choice does not reach this
        // object.
        RightClickButton2.OnButtonPressed += RightClickSubscribe;
        m.OnMenuClosed += RCMenuClosed;
    }
    
    /// <summary>
    /// Handles the commands that act on this object directly and always unsubscribes afterwards. A
    /// null property or a missing tile or preset only unsubscribes.
    /// </summary>
    private void RightClickSubscribe(RightClickProperty p)
    {
        if (p == null)
        {
            RightClickButton2.OnButtonPressed -= RightClickSubscribe;
            return;
        }

        if (myTile == null)
        {
            RightClickButton2.OnButtonPressed -= RightClickSubscribe;
            return;
        }

        if (MyTile.TileInfo == null)
        {
            RightClickButton2.OnButtonPressed -= RightClickSubscribe;
            return;
        }

        if (p.Command == "ObjectResetPivot")
        {
            myTile.TileInfo.SetPivot(new Vector2(0,0));
        }
        else if (p.Command == "AddRepeatablePoint")
        {
            // The preset action is recorded in MapActionManager before the point list changes.
            MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] {this}));
            // NextPointAtPosition gives the insertion index. The new point comes from
            // MathUtilities.GetPointOnLine using the click and the points at index place - 1 and
            // place, and is inserted at place.
            int place = ((ArkenTilePresetRepeatable) myTile.TileInfo).NextPointAtPosition(p.Data.As<SVector2>().ToVector2());

                Vector2 pPos = MathUtilities.GetPointOnLine(p.Data.As<SVector2>().ToVector2(),
                    ((ArkenTilePresetRepeatable)myTile.TileInfo).Points[place - 1].ToVector2(),
                    ((ArkenTilePresetRepeatable)myTile.TileInfo).Points[place].ToVector2());
                
            Debug.Log("Adding repeatable point: " + p.Data?.ToString());
            ((ArkenTilePresetRepeatable) myTile.TileInfo).AddPoint(new SVector2(pPos), place);
            ContentEditingManager.SetLinePoints();
        }
        else if (p.Command == "Split Line Here")
        {
            // Split: a point is inserted at the click, the line is opened and set to polygon
            // brush, and the tile is duplicated into a new map object. The original keeps the
            // points up to the split index and the copy keeps the points from it. Both actions are
            // recorded together as one list.
            List<MapAction> actions = new List<MapAction>();
            actions.Add(new MapActionPreset(new MapObjectUpgrade[] {this}));
            int place = ((ArkenTilePresetRepeatable)myTile.TileInfo).NextPointAtPosition(p.Data.As<SVector2>().ToVector2());
            Debug.Log("Point index: " + place);
            Vector2 pPos = MathUtilities.GetPointOnLine(p.Data.As<SVector2>().ToVector2(),
                ((ArkenTilePresetRepeatable) myTile.TileInfo).Points[place - 1].ToVector2(),
                ((ArkenTilePresetRepeatable) myTile.TileInfo).Points[place].ToVector2());

            ((ArkenTilePresetRepeatable)myTile.TileInfo).AddPoint(new SVector2(pPos), place);

            ((ArkenTilePresetRepeatable) myTile.TileInfo).SetLoop(false);
            
            myTile._brushType = MapOptions.PlacementType.Polygon;
            // The new object is created under the MapTileHolder tag's transform from the shared
            // map base prefab, then initialized as a hand placement.
            GameObject g = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
            ArkenMapTileUpgradeBase newTile = new ArkenMapTileUpgradeBase();
            newTile.Duplicate(this.MyTile);

            ((ArkenTilePresetRepeatable) myTile.TileInfo).CullToPointIndex(place);
            ((ArkenTilePresetRepeatable) newTile.TileInfo).CullFromPointIndex(place);
            g.GetComponent<MapObjectUpgrade>().Initialize(newTile);
            ContentEditingManager.SetLinePoints();
            actions.Add(new MapActionCreate(new MapObjectUpgrade[] {g.GetComponent<MapObjectUpgrade>()}));
            MapActionManager.AddAction(actions);
            
        }
        else if (p.Command == "Convert To Polygon Line")
        {
            // Conversion records the preset first, switches to polygon brush, opens the loop, and
            // re-selects the object.
            MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] {this}));
            myTile._brushType = MapOptions.PlacementType.Polygon;
            ((ArkenTilePresetRepeatable) myTile.TileInfo).SetLoop(false);
            Selected(false);
        }
        else if (p.Command == "set as default")
        {
            Debug.Log("Setting as default: " + myTile.TileInfo.TilePath);
            myTile.TileInfo.SetDefaultPlacementType(myTile._placementType);
            // The current preset replaces the first variation of the library tile meta, and that
            // meta file is saved.
            ArkenLibraryUpgrade.GetContentForRelativeFilePath(myTile.TileInfo.TilePath)
                .As<ArkenTileMeta>().Variations[0] = myTile.TileInfo;
            FilesManager.SaveFile(ArkenLibraryUpgrade.GetContentForRelativeFilePath(myTile.TileInfo.TilePath));
            PromptManager.TempPrompt("Default placement settings saved", 1.5f);
        }
        else if (p.Command == "Customise")
        {
            InputManager.ExternalHotkeyPress("Menu - Customize - Colour");
        }
        else if (p.Command == "Copy")
        {
            InputManager.ExternalHotkeyPress("Copy");
        }

        RightClickButton2.OnButtonPressed -= RightClickSubscribe;
    }

    /// <summary>
    /// Detaches the button handler when the menu closes without a choice.
    /// </summary>
    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= RightClickSubscribe;
    }
    
    /// <summary>
    /// Clears selection state on both this object and its preset, and hides the ambience radius.
    /// </summary>
    public void TileUnclicked()
    {
        selected = false;

        MyTile.TileInfo.DeselectEvent();
        MyTile.TileInfo.selected = false;
        MyTile.TileInfo.DeselectLight();
        MyTile.TileInfo.Ambience.HideAmbienceRadius();
    }


    /// <summary>
    /// Updates light blocking through the shape first. The light child is removed when the preset
    /// has no light, is hidden, or is placed as a Tile or Line. It fades out when
    /// lightsFadeWhenChanged is set and is destroyed otherwise. Any other case creates the child
    /// once and applies the light properties, passing true when this is not a map load.
    /// </summary>
    public void SetLighting(ArkenTilePresetBase preset, bool fromMapLoad)
    {
        if (myRenderer == null)
        {
            Debug.Log("no renderer");
            return;
        }
        myShape.SetLightBlocking(gameObject, preset);
        if (!preset.HasLight || preset.Hidden || MyTile._placementType == MapOptions.ObjectPlacementType.Tile || MyTile._placementType == MapOptions.ObjectPlacementType.Line)
        {
            if (lightingObj != null)
            {
                if (MapOptions.lightsFadeWhenChanged)
                {
                    lightingObj.GetComponent<ZippyLights2D>().RemoveLight();
                }
                else
                {
                    Object.Destroy(lightingObj);
                }

                lightingObj = null;
            }

            // When a removed light shone through fog and fog is on, the fog is recomputed.
            if (preset.LightThroughFog && FogOfWarOptions.fogMode != FogMode.NoFog)
            {
                FogOfWarOptions.UpdateFog();
            }

            return;
        }

        if (lightingObj == null)
        {
            lightingObj = Instantiate(Resources.Load("Prefabs/Map/LightSource"), transform) as GameObject;
        }

        lightingObj.GetComponent<ZippyLights2D>().SetProperties(preset.LightProperties, fromMapLoad==false);
    }

    public void SetLighting()
    {
        SetLighting(myTile.TileInfo, false);
    }

    /// <summary>
    /// Removes the shadow when any condition fails. It needs a renderer, HasDropShadow, a level at
    /// or below the view (lower levels only while hideLowerLevel is off), no terrain layer, no
    /// only-terrain mode, shadows enabled on the map, no video category or video renderer, and for
    /// links, a path resolving to a note or note meta. For example, a tile on level 2 viewed from
    /// level 1 has no shadow.
    /// </summary>
    public void SetDropShadow(bool fromMapLoad = false)
    {
        if (myRenderer == null)
            return;
        // A link whose path finds no library item, or an item that is neither a note nor a note
        // meta, is treated as not a note and gets no shadow.
        bool contentLinkIsntNote = false;
        if (MyTile.TileInfo is ArkenTilePresetContentLink)
        {
            ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(
                ((ArkenTilePresetContentLink) MyTile.TileInfo).ContentPath);
            if (link == null)
            {
                contentLinkIsntNote = true;
            }
            else if (!(link.Content is ArkenNoteUpgrade) && !(link.Content is ArkenNoteUpgradeMeta))
            {
                contentLinkIsntNote = true;
            }
        }
        
        if (!myTile.TileInfo.HasDropShadow || MapOptions.mapLevel < myTile.TileInfo.MapLevel ||
            (MapOptions.mapLevel > myTile.TileInfo.MapLevel && MapOptions.hideLowerLevel) ||
            (myTile.TileInfo.OnTerrainLayer || MapOptions.onlyShowTerrain ||
             !MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowsEnabled ||
             myTile.TileInfo.Category == ArkenTileUpgrade.TileCategory.Video || myRenderer is TileRendererVideo ||
             myRenderer is TileRendererWEBM) || myRenderer is TileRendererContentLinkVideo || contentLinkIsntNote)
        {
            if (dropShadowObj != null)
            {
                Destroy(dropShadowObj);
                dropShadowObj = null;
            }

            return;
        }

        // The shadow child is created once and then re-initialized on later calls.
        if (dropShadowObj == null)
        {
            dropShadowObj = Instantiate(Resources.Load("Prefabs/Map/MapBaseDropShadow"), transform) as GameObject;
        }

        dropShadowObj.GetComponent<MapDropShadowUpgrade>().Initialize(myTile, fromMapLoad);
        // The shadow follows the preset's hidden flag, using the "DMOnly" layer when hidden and
        // "Default" otherwise.
        dropShadowObj.layer = myTile.TileInfo.Hidden ? LayerMask.NameToLayer("DMOnly") : LayerMask.NameToLayer("Default");
        dropShadowObj.SetActive(true);
        RefreshDropShadow();
    }

    /// <summary>
    /// Only toggles the shadow's Renderer. The shadow object itself is kept.
    /// </summary>
    public void TempSetDropShadow(bool val)
    {
        if (myRenderer == null)
            return;
        if (dropShadowObj == null)
            return;
        if (dropShadowObj.GetComponent<Renderer>() != null)
        {
            dropShadowObj.GetComponent<Renderer>().enabled = val;
        }
    }

    public void UpdateDropShadow()
    {
        if (dropShadowObj != null)
        {
            dropShadowObj.GetComponent<MapDropShadowUpgrade>().UpdateDropShadowImage(myTile);
        }
    }

    /// <summary>
    /// Video presets lose their shadow here too, and any other preset refreshes the existing
    /// shadow.
    /// </summary>
    public void RefreshDropShadow()
    {
        if (dropShadowObj != null)
        {
            if (myTile.TileInfo.Category == ArkenTileUpgrade.TileCategory.Video)
            {
                Destroy(dropShadowObj);
                dropShadowObj = null;
                return;
            }

            dropShadowObj.GetComponent<MapDropShadowUpgrade>().RefreshDropShadow();
        }
    }

    /// <summary>
    /// Parameterless wrapper, so SetDropShadow can handle preset events and the fog test.
    /// </summary>
    private void SetDropShadowState()
    {
        SetDropShadow();
    }

    /// <summary>
    /// Adds the effects component once when effects exist, and flags it for destruction when all
    /// effects are gone.
    /// </summary>
    private void UpdateEffects()
    {
        if (myTile.TileInfo.AllEffectsNew.Count > 0)
        {
            if (GetComponent<MapObjectEffects>() == null)
            {
                gameObject.AddComponent<MapObjectEffects>().Initialize(myTile.TileInfo);
            }
        }
        else if (GetComponent<MapObjectEffects>() != null)
        {
            GetComponent<MapObjectEffects>().FlagDestroy();
        }
    }

    /// <summary>
    /// Sets the queued ambience volume from the nearest usable listener. It mutes outside
    /// ActiveTimeMin to ActiveTimeMax, when hidden unless PlayWhileHidden is set, for listeners on
    /// other levels unless PlayOnAllLevels is set, and when the sound is blocked or out of range.
    /// </summary>
    private void UpdateAudioPosition()
    {
        if (!myTile.TileInfo.Ambience.Active || !gameObject.activeSelf || !gameObject.activeInHierarchy)
            return;
        // The placeholder origin is replaced by each listener's position before any raycast uses
        // it.
        Vector2 sourcePos = new Vector2(100000, 100000);
        List<Vector3> listenerPositions = new List<Vector3>();

        // Each map listener contributes its tile position, with its map level stored in z.
        foreach (var m in MapManagerUpgrade.MapListeners)
        {
            listenerPositions.Add(new Vector3(m.MyTile.TileInfo.Position.x, m.MyTile.TileInfo.Position.y, m.MyTile.TileInfo.MapLevel));
        }

        // With no map listeners, the player camera stands in when the player screen is active, and
        // the main camera otherwise, both on the current map level.
        if (listenerPositions.Count == 0)
        {
            if (DisplayManager.PlayerScreenActivated)
            {
                listenerPositions.Add(new Vector3(CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position.x,
                    CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position.y, MapOptions.mapLevel));
            }
            else
            {
                listenerPositions.Add(new Vector3(CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position.x,
                CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position.y, MapOptions.mapLevel));
            }
        }


        // Listeners are sorted by distance to this object, so the loop below tries the nearest
        // first.
        listenerPositions = listenerPositions
            .OrderBy(x => Vector2.Distance(new Vector2(x.x, x.y), transform.position)).ToList();

        ContentItem a = ArkenLibraryUpgrade.GetContentForRelativeFilePath(myTile.TileInfo.Ambience.Path);
        
        // The ambience file is added to the player the first time it is needed.
        if(!AmbiencePlayer.ContainsAmbiencePresetFile(myTile.TileInfo.Ambience.Path))
            AmbiencePlayer.AddActiveAmbience(a, false);

        if (AmbientLight.timeOfDay < myTile.TileInfo.Ambience.ActiveTimeMin ||
            AmbientLight.timeOfDay > myTile.TileInfo.Ambience.ActiveTimeMax)
        {
            if (AmbiencePlayer.ContainsAmbiencePresetFile(myTile.TileInfo.Ambience.Path))
            {
                AmbiencePlayer.SetQueuedVolume(a, 0);
                return;
            }
        }

        bool shouldBePlaying = true;
        if (!myTile.TileInfo.Ambience.PlayWhileHidden && myTile.TileInfo.Hidden)
        {
            shouldBePlaying = false;
        }

        if (!gameObject.activeSelf)
        {
            shouldBePlaying = false;
        }
        
        if (!shouldBePlaying)
        {
            if(AmbiencePlayer.ContainsAmbiencePresetFile(myTile.TileInfo.Ambience.Path))
                AmbiencePlayer.SetQueuedVolume(a, 0);
            return;
        }
        
        // The first listener that falls within the radius or the falloff sets the volume and ends
        // the loop. A listener on another level or one that is blocked moves on to the next.
        foreach (Vector3 pos in listenerPositions)
        {
            // The stored z is compared with the object's level. A mismatch mutes unless the
            // ambience plays on all levels.
            if (pos.z != MyTile.TileInfo.MapLevel && !myTile.TileInfo.Ambience.PlayOnAllLevels)
            {
                AmbiencePlayer.SetQueuedVolume(a, 0);
                continue;
            }
            
            float distance = Vector2.Distance(new Vector2(pos.x, pos.y), myTile.TileInfo.Position.ToVector2());
            // The first listener beyond the falloff radius ends the search, and the sound is muted
            // after the loop.
            if (distance > myTile.TileInfo.Ambience.FalloffRadius)
            {
                shouldBePlaying = false;
                break;
            }

            bool blocked = false;
            sourcePos = new Vector2(pos.x, pos.y);
            // Casts from the listener toward this object over the listener distance, using layer
            // mask 1.
            RaycastHit2D[] hits = Physics2D.RaycastAll(sourcePos, (Vector2)transform.position - sourcePos, distance, 1);
            foreach (RaycastHit2D hit in hits)
            {
                // Hits on the collider of this object's parent are ignored.
                if (hit.collider.gameObject == transform.parent.gameObject)
                {
                    continue;
                }

                // The hit collider may sit on a child of a map object, so the parent is checked
                // when the collider's own GameObject has no MapObjectUpgrade.
                MapObjectUpgrade mapObj = hit.collider.gameObject.GetComponent<MapObjectUpgrade>();
                if (mapObj == null)
                {
                    mapObj = hit.collider.transform.parent.gameObject.GetComponent<MapObjectUpgrade>();
                }

                // This object's own collider does not block its own sound.
                if (mapObj == this)
                {
                    continue;
                }
                
                bool mapLevelBlocks = mapObj.MyTile.TileInfo.MapLevel == MyTile.TileInfo.MapLevel;
                bool oneWayBlocks = true;
                    
                // One-way repeatable edges block from one side only. The sign of the angle between
                // the ray and the line direction at the hit decides the side. With OneWayDirection
                // true, negative angles pass, and with it false, positive angles pass.
                if (hit.collider is EdgeCollider2D && mapObj.MyTile.TileInfo is ArkenTilePresetRepeatable &&
                    mapObj.MyTile.TileInfo.Blocking.OneWay)
                {
                    float angle = Vector2.SignedAngle((Vector2) transform.position - sourcePos,
                        ((ArkenTilePresetRepeatable) mapObj.MyTile.TileInfo).DirectionAtPosition(
                            mapObj.transform.InverseTransformPoint(hit.point)));
                    
                    if ( mapObj.MyTile.TileInfo.Blocking.OneWayDirection && angle < 0)
                    {
                        oneWayBlocks = false;
                    }
                    if (!mapObj.MyTile.TileInfo.Blocking.OneWayDirection && angle > 0)
                    {
                        oneWayBlocks = false;
                    }
                    
                }
                
                // Only sound-blocking objects on this object's level block, and only in their
                // blocking direction.
                if (mapLevelBlocks && mapObj.MyTile.TileInfo.Blocking.Sound)
                {
                    if (oneWayBlocks)
                    {
                        blocked = true;
                        break;
                    }
                }
            }

            if (blocked)
            {
                shouldBePlaying = false;
                continue;
            }


            // Inside the inner radius the full volume applies: the preset volume times the map
            // ambience volume.
            if (distance < myTile.TileInfo.Ambience.Radius)
            {
                AmbiencePlayer.SetQueuedVolume(a, myTile.TileInfo.Ambience.Volume * MapOptions.mapAmbienceVolume);
                shouldBePlaying = true;
                break;
            }

            if (distance < myTile.TileInfo.Ambience.FalloffRadius)
            {
                // Between the radius and the falloff the volume drops linearly. For example, with
                // radius 5, falloff 15 and distance 9, the factor is 1 - (9 - 5) / 10 = 0.6, so
                // volume 0.5 at map volume 1 gives 0.3.
                float totalRadiusToFalloff = myTile.TileInfo.Ambience.FalloffRadius - myTile.TileInfo.Ambience.Radius;
                float falloffValue = 1 - ((distance - myTile.TileInfo.Ambience.Radius) / totalRadiusToFalloff);
                AmbiencePlayer.SetQueuedVolume(a, falloffValue * myTile.TileInfo.Ambience.Volume * MapOptions.mapAmbienceVolume);
                shouldBePlaying = true;
                break;
            }
        }

        // When no listener set a volume, a registered ambience is muted.
        if (!shouldBePlaying)
        {
            if(AmbiencePlayer.ContainsAmbiencePresetFile(myTile.TileInfo.Ambience.Path))
                AmbiencePlayer.SetQueuedVolume(a, 0);
        }
    }

    /// <summary>
    /// Runs every frame for content links. In partial fog on the player camera, with fog enabled
    /// and the player screen active, the object moves to "DMOnly" and its shadow is deactivated.
    /// Otherwise light blocking and the shadow are re-applied.
    /// </summary>
    private void UpdateFogTest()
    {
        if (CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FoW.FogOfWar>()
                .IsInPartialFog(transform.position) &&
            FogOfWarOptions.fogEnabled && DisplayManager.PlayerScreenActivated)
        {
            gameObject.layer = LayerMask.NameToLayer("DMOnly");
            if (dropShadowObj != null)
            {
                dropShadowObj.SetActive(false);
            }
        }
        else
        {
            myShape.SetLightBlocking(gameObject, myTile.TileInfo);
            SetDropShadowState();
        }
    }

    /// <summary>
    /// Scales a linked token to the note's SquareSize. Sprites use dpi = max(width, height) / 100 /
    /// (2.56 / ImageQualityMultiplier), so a 512-pixel sprite at multiplier 1 gives 2 and scale 0.5
    /// × SquareSize. Meshes keep their aspect: SquareSize 2 gives x 5.12, and with aspect 0.5, y
    /// 2.56. The result is written back to the preset.
    /// </summary>
    void SizeFieldChanged()
    {
        ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(((ArkenTilePresetContentLink)MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));
        if (link != null)
        {
            if (link.As<ArkenNoteUpgrade>().Fields.SizeField == null)
                return;
            if (GetComponent<SpriteRenderer>() != null)
            {
                if (GetComponent<SpriteRenderer>().sprite != null)
                {
                    float dpi = Mathf.Max(GetComponent<SpriteRenderer>().sprite.rect.width, GetComponent<SpriteRenderer>().sprite.rect.height) / 100f / (2.56f / MapOptions.ImageQualityMultiplier);
                    transform.localScale = Vector3.one / dpi *
                                                link.As<ArkenNoteUpgrade>().Fields.SizeField.SquareSize;
                    myTile.TileInfo.SetScale(transform.localScale.x, true);
                }
            }
            else if (GetComponent<MeshRenderer>() != null)
            {
                float aspectRatio = transform.localScale.y / transform.localScale.x;
                float newX = 2.56f * link.As<ArkenNoteUpgrade>().Fields.SizeField.SquareSize;
                float newY = newX * aspectRatio;
                transform.localScale = new Vector3(newX, newY, 1);
                MyTile.TileInfo.SetScale(new SVector2(newX, newY), true);
            }
        }
    }

    /// <summary>
    /// Rebuilds the stat indicator from the note's current first stat.
    /// </summary>
    void IndicatedStatChanged()
    {
        CreateStatIndicator(ArkenLibraryUpgrade.GetContentForRelativeFilePath(((ArkenTilePresetContentLink)MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote")));
    }

    /// <summary>
    /// Rebuilds the token identifier from the note's current icon field.
    /// </summary>
    void TokenIdentifierStateChanged()
    {
        CreateTokenIdentifier(ArkenLibraryUpgrade.GetContentForRelativeFilePath(((ArkenTilePresetContentLink)MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote")));
    }
    
    /// <summary>
    /// Re-reads the note after a token update. It detaches and re-attaches the handlers, adds a
    /// vision attachment only when none exists, and removes an existing one when the note has no
    /// vision, then recomputes the fog.
    /// </summary>
    void UpdateTokenProperties()
    {
        ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(
            ((ArkenTilePresetContentLink) MyTile.TileInfo).ContentPath.ReplaceExtension(
                ".rwnote"));
        
        if (link.Content is ArkenNoteUpgrade)
        {
            link.As<ArkenNoteUpgrade>().OnIndicatedStatsChanged -= IndicatedStatChanged;
            link.As<ArkenNoteUpgrade>().OnNoteIconChanged -= UpdateImageFromNoteChange;
            link.As<ArkenNoteUpgrade>().OnNoteIconChanged -= SizeFieldChanged;
            link.As<ArkenNoteUpgrade>().OnTokenUpdateRequired -= UpdateTokenProperties;
            if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)))
            {
                link.As<ArkenNoteUpgrade>().Fields.IconField.OnTokenIdentifierChanged -=
                    TokenIdentifierStateChanged;
            }

            if (link.As<ArkenNoteUpgrade>().Fields.SizeField != null)
            {
                link.As<ArkenNoteUpgrade>().Fields.SizeField.OnSizeChanged -= SizeFieldChanged;
            }
            
            // Reads the note's Vision property here, while the attachment is created from
            // Fields.VisionField.
            if (link.As<ArkenNoteUpgrade>().Vision != null)
            {
                if (GetComponent<MapObjectVisionAttachment>() == null)
                {
                    gameObject.AddComponent<MapObjectVisionAttachment>().Initialize(link.As<ArkenNoteUpgrade>().Fields.VisionField, this);
                }
            }
            else
            {
                if (GetComponent<MapObjectVisionAttachment>() != null)
                {
                    Destroy(GetComponent<MapObjectVisionAttachment>());
                    FogOfWarOptions.UpdateFog();
                }
            }

            if (link.As<ArkenNoteUpgrade>().Fields.SizeField != null)
            {
                SizeFieldChanged();
                link.As<ArkenNoteUpgrade>().Fields.SizeField.OnSizeChanged += SizeFieldChanged;
            }

            if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)))
            {
                link.As<ArkenNoteUpgrade>().Fields.IconField.OnTokenIdentifierChanged += TokenIdentifierStateChanged;
            }

            link.As<ArkenNoteUpgrade>().OnIndicatedStatsChanged += IndicatedStatChanged;
            link.As<ArkenNoteUpgrade>().OnNoteIconChanged += UpdateImageFromNoteChange;
            link.As<ArkenNoteUpgrade>().OnNoteIconChanged += SizeFieldChanged;
            link.As<ArkenNoteUpgrade>().OnTokenUpdateRequired += UpdateTokenProperties;
        }
    }

    /// <summary>
    /// Creates a radial stat indicator on the popunder canvas. While the player screen is active, a
    /// second one is created on that display's popunder canvas with the extra flag set to true.
    /// </summary>
    void CreateStatIndicator(ContentItem linkedContent)
    {
        if (linkedContent.As<ArkenNoteUpgrade>().IndicatedStat(0) == null)
            return;
        
        GameObject indicator = Instantiate(Resources.Load("Prefabs/Map/StatRadialIndicator"),
            CanvasManager.PopunderCanvasForDisplay()) as GameObject;

        indicator.GetComponent<MapObjectIndicatorAttachment>().Initialize(linkedContent.As<ArkenNoteUpgrade>(), linkedContent.As<ArkenNoteUpgrade>().IndicatedStat(0), this);

        if (DisplayManager.PlayerScreenActivated)
        {
            GameObject indicatorDos = Instantiate(Resources.Load("Prefabs/Map/StatRadialIndicator"),
                CanvasManager.ExtendedCanvasForDisplay(DisplayManager.PlayerScreenNumber).popunderCanvas.transform) as GameObject;

            indicatorDos.GetComponent<MapObjectIndicatorAttachment>().Initialize(linkedContent.As<ArkenNoteUpgrade>(),
                linkedContent.As<ArkenNoteUpgrade>().IndicatedStat(0), this, true);
        }
    }

    /// <summary>
    /// Records the token identifier in the map's token name list even when it is not shown. The
    /// label is created only when ShowTokenIdentifier is set and no label exists yet.
    /// </summary>
    void CreateTokenIdentifier(ContentItem linkedContent)
    {
        if (linkedContent == null)
            return;
        
        if (linkedContent.Content == null)
            return;
        
        ArkenNoteFieldIcon icon = linkedContent.As<ArkenNoteUpgrade>().Fields.IconField;
        if (icon == null)
            return;
        
        MapManagerUpgrade.currentTokenNames.Add(icon.TokenIdentifier);
        
        if (!icon.ShowTokenIdentifier)
        {
            tokenIndicator = null;
            return;
        }

        if (tokenIndicator == null)
        {
            tokenIndicator = Instantiate(Resources.Load("Prefabs/Map/TokenIdentifierText"),
                GameObject.FindGameObjectWithTag("MapTileHolder").transform) as GameObject;
            tokenIndicator.GetComponent<MapObjectTokenIdentiferAttachment>().Initialize(linkedContent.As<ArkenNoteUpgrade>(), icon, this);
        }
        
    }

    /// <summary>
    /// Turning ambience on connects six triggers to UpdateAudioPosition, registers with
    /// MapAmbienceManager and evaluates once. Turning it off removes the same six, removes the
    /// ambience from the player when a path is set, and deregisters. Both lists must stay in step.
    /// </summary>
    private void AmbienceActiveChanged(bool val)
    {
        if (val)
        {
            MapManagerUpgrade.OnMapChanged += MapChangedAmbienceTrigger;
            MapManagerUpgrade.OnListenerPositionChanged += UpdateAudioPosition;
            MapOptions.OnMapAmbienceVolumeChanged += UpdateAudioPosition;
            MapMovement.OnMapMoved += UpdateAudioPosition;
            AmbientLight.OnTimeOfDayChangedEmpty += UpdateAudioPosition;
            myTile.TileInfo.Ambience.OnAmbienceValuesChanged += UpdateAudioPosition;
            MapAmbienceManager.RegisterAmbience(this);
            UpdateAudioPosition();
        }
        else
        {
            MapManagerUpgrade.OnMapChanged -= MapChangedAmbienceTrigger;
            MapManagerUpgrade.OnListenerPositionChanged -= UpdateAudioPosition;
            MapOptions.OnMapAmbienceVolumeChanged -= UpdateAudioPosition;
            MapMovement.OnMapMoved -= UpdateAudioPosition;
            AmbientLight.OnTimeOfDayChangedEmpty -= UpdateAudioPosition;
            myTile.TileInfo.Ambience.OnAmbienceValuesChanged -= UpdateAudioPosition;

            if (!String.IsNullOrEmpty(MyTile.TileInfo.Ambience.Path))
            {
                AmbiencePlayer.RemoveActiveAmbience(ArkenLibraryUpgrade.GetContentForRelativeFilePath(MyTile.TileInfo.Ambience.Path), true);
            }
            MapAmbienceManager.DeregisterAmbience(this);
        }
    }

    /// <summary>
    /// Each true value creates a new radius marker for the preset. A false value does nothing here.
    /// </summary>
    private void ShowAmbienceRadius(bool val)
    {
        if (val)
        {
            (Instantiate(Resources.Load("Prefabs/Map/AmbiencePresetMarkers")) as GameObject).GetComponent<AmbiencePresetRadiusIndicator>().Initialize(myTile.TileInfo);
        }
    }

    /// <summary>
    /// The normal path removes the tile from the current map and from its level's layer list. When
    /// the whole map is cleared, only the renderer is cleared. Both paths mark the preset
    /// condemned, stop its ambience and detach all handlers.
    /// </summary>
    public void Condemn(bool mapCleared = false)
    {
        if (!mapCleared)
        {
            if(MapManagerUpgrade.CurrentMap != null)
                MapManagerUpgrade.CurrentMap.RemoveTile(myTile);
            MapLayerManagerUpgrade.GetLevel(myTile.TileInfo.MapLevel).RemoveContent(myTile.TileInfo, true);
        }
        else
        {
            if(myRenderer != null)
                myRenderer.ClearRenderer();
        }

        if (myTile != null)
        {
            if (MyTile.TileInfo != null)
            {
                myTile.TileInfo.Condemned();

                if (myTile.TileInfo.Ambience.Active)
                {
                    AmbiencePlayer.RemoveActiveAmbience(ArkenLibraryUpgrade.GetContentForRelativeFilePath(myTile.TileInfo.Ambience.Path), true);
                }
            }
        }

        FullUnSubscribe();
    }

    /// <summary>
    /// Detaches everything Initialize and FullSubscribe attach. Removing a handler that is not
    /// attached does nothing, so the removals run without checks. OnObjectRemoved is raised first,
    /// the renderer is released, and subscribed is set to false so a later OnEnable can re-attach.
    /// </summary>
    private void FullUnSubscribe()
    {
        if (OnObjectRemoved != null)
        {
            OnObjectRemoved();
        }
        MapOptions.OnOnlyShowTerrainChanged -= FullRefresh;
        MapOptions.OnMapLevelChanged -= LevelTest;
        MapOptions.OnShowBarriersChanged -= RefreshTransforms;
        MapManagerUpgrade.OnMapChanged -= MapChangedFogTrigger;
        if (myRenderer != null)
        {
            MapOptions.OnHiddenContentTransparentChanged -= myRenderer.UpdateImageProperties;
        }
        
        if (myTile != null)
        {
            if (myTile.TileInfo != null)
            {
                // Hidden, locked, linked, lit or animated presets refresh the overlays when they
                // are removed.
                if (myTile.TileInfo.Hidden || myTile.TileInfo.Locked || myTile.TileInfo is ArkenTilePresetContentLink ||
                    myTile.TileInfo.HasLight || myTile.TileInfo.Category == ArkenTileUpgrade.TileCategory.Animated)
                {
                    OverlayManager.instance.RefreshOverlays();
                }
                PresetUnsubscribe();
               
                if (MyTile.TileInfo is ArkenTilePresetContentLink)
                {
                    EverythingManager.OnUpdate -= UpdateFogTest;
                    ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(
                        ((ArkenTilePresetContentLink) MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));
                    if (link != null && link.Content is ArkenNoteUpgrade)
                    {
                        link.As<ArkenNoteUpgrade>().OnIndicatedStatsChanged -= IndicatedStatChanged;
                        link.As<ArkenNoteUpgrade>().OnNoteIconChanged -= UpdateImageFromNoteChange;
                        link.As<ArkenNoteUpgrade>().OnNoteIconChanged -= SizeFieldChanged;
                        link.As<ArkenNoteUpgrade>().OnTokenUpdateRequired -= UpdateTokenProperties;
                        link.As<ArkenNoteUpgrade>().OnFieldAdded -= FieldAdded;
                        link.As<ArkenNoteUpgrade>().OnFieldRemoved -= FieldRemoved;
                        if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)))
                        {
                            link.As<ArkenNoteUpgrade>().Fields.IconField.OnTokenIdentifierChanged -=
                                TokenIdentifierStateChanged;
                            // The token identifier recorded by CreateTokenIdentifier is removed
                            // from the map's token name list.
                            MapManagerUpgrade.currentTokenNames.Remove(link.As<ArkenNoteUpgrade>().Fields.IconField
                                .TokenIdentifier);
                        }

                        if (link.As<ArkenNoteUpgrade>().Fields.SizeField != null)
                        {
                            link.As<ArkenNoteUpgrade>().Fields.SizeField.OnSizeChanged -= SizeFieldChanged;
                        }

                        if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldListener)))
                        {
                            MapManagerUpgrade.RemoveListenerFromMap(this);
                            MapAmbienceManager.DeregisterListener(this);
                            link.As<ArkenNoteUpgrade>().Fields.ListenerField.OnListenerActiveChanged -=
                                ListenerStateChanged;
                        }
                    }
                }

                if (myTile.TileInfo.Ambience.Active)
                {
                    AmbiencePlayer.RemoveActiveAmbience(ArkenLibraryUpgrade.GetContentForRelativeFilePath(myTile.TileInfo.Ambience.Path), true);
                    MapManagerUpgrade.OnMapChanged -= MapChangedAmbienceTrigger;
                    MapManagerUpgrade.OnListenerPositionChanged -= UpdateAudioPosition;
                    MapOptions.OnMapAmbienceVolumeChanged -= UpdateAudioPosition;
                    MapMovement.OnMapMoved -= UpdateAudioPosition;
                    AmbientLight.OnTimeOfDayChangedEmpty -= UpdateAudioPosition;
                    myTile.TileInfo.Ambience.OnAmbienceValuesChanged -= UpdateAudioPosition;
                }
            }
        }
        if (myRenderer != null)
        {
            myTile.TileInfo.OnRendererUpdateRequired -= Renderer.UpdateImageProperties;
            myRenderer.OnRendererRemoved();
        }
        subscribed = false;
    }

    /// <summary>
    /// Re-attaches handlers after the object is re-enabled, following the same steps as Initialize,
    /// then reapplies the image and raises OnObjectRemoveUndone. It is skipped while already
    /// subscribed or after a failed load. Any exception is logged with the object's state and
    /// rethrown.
    /// </summary>
    private void FullSubscribe()
    {
        if (subscribed || loadFailed)
            return;

        try
        {
            Debug.Log("Full subscribe!");

            MapOptions.OnOnlyShowTerrainChanged += FullRefresh;
            MapOptions.OnMapLevelChanged += LevelTest;
            MapOptions.OnShowBarriersChanged += RefreshTransforms;
            MapManagerUpgrade.OnMapChanged += MapChangedFogTrigger;
            if (myRenderer != null)
            {
                MapOptions.OnHiddenContentTransparentChanged += myRenderer.UpdateImageProperties;
            }

            if (myTile != null)
            {
                if (myTile.TileInfo != null)
                {
                    if (myTile.TileInfo.Hidden || myTile.TileInfo.Locked ||
                        myTile.TileInfo is ArkenTilePresetContentLink ||
                        myTile.TileInfo.HasLight || myTile.TileInfo.Category == ArkenTileUpgrade.TileCategory.Animated)
                    {
                        OverlayManager.instance.RefreshOverlays();
                    }

                    PresetSubscribe();

                    if (myTile.TileInfo.Ambience.Active)
                    {
                        AmbienceActiveChanged(true);
                    }

                    
                    if (MyTile.TileInfo is ArkenTilePresetContentLink)
                    {
                        EverythingManager.OnUpdate += UpdateFogTest;

                        ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(
                            ((ArkenTilePresetContentLink) MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));
                        if (link != null && link.Content is ArkenNoteUpgrade)
                        {
                            link.As<ArkenNoteUpgrade>().OnIndicatedStatsChanged += IndicatedStatChanged;
                            link.As<ArkenNoteUpgrade>().OnNoteIconChanged += UpdateImageFromNoteChange;
                            link.As<ArkenNoteUpgrade>().OnNoteIconChanged += SizeFieldChanged;
                            link.As<ArkenNoteUpgrade>().OnTokenUpdateRequired += UpdateTokenProperties;
                            link.As<ArkenNoteUpgrade>().OnFieldAdded += FieldAdded;
                            link.As<ArkenNoteUpgrade>().OnFieldRemoved += FieldRemoved;
                            if (link.As<ArkenNoteUpgrade>().Fields.SizeField != null)
                            {
                                SizeFieldChanged();
                                link.As<ArkenNoteUpgrade>().Fields.SizeField.OnSizeChanged += SizeFieldChanged;
                            }

                            if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)))
                            {
                                link.As<ArkenNoteUpgrade>().Fields.IconField.OnTokenIdentifierChanged +=
                                    TokenIdentifierStateChanged;
                                CreateTokenIdentifier(link);
                            }

                            if (link.As<ArkenNoteUpgrade>().Fields.VisionField != null)
                            {
                                gameObject.AddComponent<MapObjectVisionAttachment>().Initialize(link.As<ArkenNoteUpgrade>()
                                    .Fields.VisionField, this);
                            }

                            if (link.As<ArkenNoteUpgrade>().IndicatedStat(0) != null)
                            {
                                CreateStatIndicator(link);
                            }

                            if (link.As<ArkenNoteUpgrade>().Fields.NoteFieldTypeExists(typeof(ArkenNoteFieldListener)))
                            {
                                Debug.Log("Listener exists!");
                                if (link.As<ArkenNoteUpgrade>().Fields.ListenerField.ListenerActive)
                                {
                                    MapManagerUpgrade.AddListenerToMap(this);
                                    MapAmbienceManager.RegisterListener(this);
                                }

                                link.As<ArkenNoteUpgrade>().Fields.ListenerField.OnListenerActiveChanged +=
                                    ListenerStateChanged;
                                Debug.Log("Listener field subscribed");
                            }
                        }
                    }

                    if (myTile.TileInfo.Ambience.Active)
                    {
                        AmbiencePlayer.RemoveActiveAmbience(
                            ArkenLibraryUpgrade.GetContentForRelativeFilePath(myTile.TileInfo.Ambience.Path), true);
                    }
                }
            }

            if (myRenderer != null)
            {
                // The renderer-update handler is attached again and the image reapplied, because
                // FullUnSubscribe released the renderer.
                myTile.TileInfo.OnRendererUpdateRequired += Renderer.UpdateImageProperties;
                myRenderer.SetImage(myTile.TileInfo, GetComponent<Renderer>());
            }

            if (OnObjectRemoveUndone != null)
            {
                OnObjectRemoveUndone();
            }

            subscribed = true;
        }
        catch (Exception e)
        {
            Debug.Log("Object Condemn error!: " + e.Message);
            Debug.Log("This: " + gameObject);
            Debug.Log("My Tile: " + myTile);
            Debug.Log("TileInfo: " + myTile.TileInfo);
            Debug.Log("LayerManager: " + MapLayerManagerUpgrade.GetLevel(myTile.TileInfo.MapLevel));
            Debug.Log("My renderer: " + myRenderer);
            Debug.Log("Stack trace:\n" + e.StackTrace);
            throw e;
        }


    }

    /// <summary>
    /// A listener field added while active registers this object and attaches the active-state
    /// handler. An inactive one added later gets no handler here.
    /// </summary>
    void FieldAdded(ArkenNoteField field)
    {
        if (field is ArkenNoteFieldListener && ((ArkenNoteFieldListener) field).ListenerActive)
        {
            MapManagerUpgrade.AddListenerToMap(this);
            MapAmbienceManager.RegisterListener(this);
            ((ArkenNoteFieldListener) field).OnListenerActiveChanged += ListenerStateChanged;
            Debug.Log("Listener added");
        }
    }

    /// <summary>
    /// Removing a listener field always deregisters the object and detaches the handler.
    /// </summary>
    void FieldRemoved(ArkenNoteField field)
    {
        if (field is ArkenNoteFieldListener)
        {
            MapManagerUpgrade.RemoveListenerFromMap(this);
            MapAmbienceManager.DeregisterListener(this);
            ((ArkenNoteFieldListener) field).OnListenerActiveChanged -= ListenerStateChanged;
        }
    }
    
    /// <summary>
    /// Registers or deregisters this object as a listener to match the note's current listener
    /// field. It does nothing when the note has no listener field.
    /// </summary>
    void ListenerStateChanged()
    {
        Debug.Log("Listener state changed triggered!");
        if (MyTile.TileInfo is ArkenTilePresetContentLink)
        {
            ContentItem link = ArkenLibraryUpgrade.GetContentForRelativeFilePath(
                ((ArkenTilePresetContentLink) MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));
            if (link != null)
            {
                if (link.Content is ArkenNoteUpgrade)
                {
                    ArkenNoteUpgrade note = link.As<ArkenNoteUpgrade>();
                    if (note.Fields.ListenerField != null)
                    {
                        Debug.Log("Listener active? " + note.Fields.ListenerField.ListenerActive);
                        if (note.Fields.ListenerField.ListenerActive)
                        {
                            MapManagerUpgrade.AddListenerToMap(this);
                            MapAmbienceManager.RegisterListener(this);
                            
                        }
                        else
                        {
                            MapManagerUpgrade.RemoveListenerFromMap(this);
                            MapAmbienceManager.DeregisterListener(this);
                        }
                    }
                }
            }

        }
    }
    

    /// <summary>
    /// With Unity's overloaded bool, !this is true once the component has been destroyed. A failed
    /// load or the fade-out option being off deactivates the object at once. Otherwise the shape is
    /// told it was deleted, and objects above the viewed level deactivate at once while others fade
    /// for 0.15 seconds.
    /// </summary>
    public void TriggerDelete()
    {
        if (!this)
            return;
        try
        {
            if (loadFailed || !MapOptions.fadeOutOnDelete)
            {
                Debug.Log("Don't fade on delete");
                gameObject.SetActive(false);
                return;
            }
            
            if (!deleting)
            {
                if (myShape != null)
                {
                    myShape.Deleted(gameObject);
                }
                
                if (MapOptions.mapLevel < myTile.TileInfo.MapLevel)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    deleting = true;
                    StartCoroutine(DeleteContent(0.15f));
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Trigger delete crash! -- " + e.Message);
            Debug.Log("Deleting? " + deleting);
            Debug.Log("My shape: " + myShape);
            Debug.Log("My tile: " + myTile);
            Debug.Log("My tile info: " + myTile.TileInfo);
            Debug.Log("My gameObject: " + gameObject);
            Debug.Log("Stack trace: " + e.StackTrace);
            throw e;
        }
    }
    
    /// <summary>
    /// Removes the shadow first, then lowers the _HueColor alpha from the opacity to 0. For
    /// example, at opacity 1 the alpha is 0.5 at f = 0.075. When the material lacks _HueColor, the
    /// loop ends within the same frame. Deactivating at the end triggers OnDisable.
    /// </summary>
    private IEnumerator DeleteContent(float duration)
    {
        float opacity = myTile.TileInfo.Opacity;

        if (dropShadowObj != null)
        {
            Destroy(dropShadowObj);
            dropShadowObj = null;
        }
        
        for (float f = 0; f < duration; f += Time.deltaTime)
        {
            if (myRenderer.MyRenderer().material.HasProperty("_HueColor"))
            {
                Color col = myRenderer.MyRenderer().material.GetColor("_HueColor");
                myRenderer.MyRenderer().material.SetColor("_HueColor",
                    new Color(col.r, col.g, col.b, Mathf.Lerp(opacity, 0, f / duration)));
                yield return null;
            }
        }

        gameObject.SetActive(false);
        deleting = false;
    }

    /// <summary>
    /// Detaches handlers again on destruction. FullUnSubscribe only removes handlers and raises
    /// OnObjectRemoved, so calling it after OnDisable has already run does not remove anything
    /// twice.
    /// </summary>
    private void OnDestroy()
    {
        FullUnSubscribe();
    }
}
