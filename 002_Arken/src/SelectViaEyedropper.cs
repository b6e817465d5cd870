using System.Collections.Generic;
using UnityEngine;

// Cursor-based object selection tool
public class SelectViaEyedropper : MonoBehaviour
{
    /// <summary>
    /// Subscribes to the right-click button event; calling this more than once adds the handler
    /// again, so one click would eyedrop several times.
    /// </summary>
    public static void Initialize()
    {
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    static void ProcessRightClick(RightClickProperty p)
    {
        // Only the "Eyedrop asset" command is handled; every other right-click command is ignored
        // here.
        if (p.Command == "Eyedrop asset")
        {
            Eyedrop(p.Data.As<MapObjectUpgrade>());
        }
    }

    // When we've clicked on an existing, do the conversion to asset type
    public static void Eyedrop(MapObjectUpgrade eyedroppedObj)
    {
        DrasavoTilePresetBase placementPreset;

        // Common ones we might be trying to eyedrop.
        // We want dedicated handling for some, but we don't just want to make a straight copy, since the UUID will need changing etc.
        if (eyedroppedObj.MyTile.TileInfo is DrasavoTilePresetTileableBlur)
        {
            placementPreset = new DrasavoTilePresetTileableBlur(eyedroppedObj.MyTile.TileInfo, false);
        }
        else if (eyedroppedObj.MyTile.TileInfo is DrasavoTilePresetTileable)
        {
            // A tileable brush is painted from the cursor, so pivot and position are zeroed, and
            // its opacity and brush width become the current brush settings.
            placementPreset = new DrasavoTilePresetTileable(eyedroppedObj.MyTile.TileInfo, false);
            placementPreset.SetPivot(Vector2.zero);
            placementPreset.SetPosition(Vector2.zero);
            MapPlacementOptions.tileOpacity = placementPreset.Opacity;
            MapPlacementOptions.tileBrushWidth = ((DrasavoTilePresetTileable)placementPreset).BrushWidth;
        }
        else if (eyedroppedObj.MyTile.TileInfo is DrasavoTilePresetRepeatable)
        {
            // The copied line keeps its width and texture mode as brush settings, but its points
            // are cleared so the new line starts empty.
            placementPreset = new DrasavoTilePresetRepeatable(eyedroppedObj.MyTile.TileInfo, false);

            // Now change some settings, if we're trying to eyedrop a repeatable
            MapPlacementOptions.lineWidth = ((DrasavoTilePresetRepeatable)placementPreset).Width;
            MapPlacementOptions.lineWorldspaceTex = ((DrasavoTilePresetRepeatable)placementPreset).WorldSpaceTexture;
            ((DrasavoTilePresetRepeatable)placementPreset).SetPoints(new Vector2[] { });
        }
        else if (eyedroppedObj.MyTile.TileInfo is DrasavoTilePresetVideo)
        {
            placementPreset = new DrasavoTilePresetVideo(eyedroppedObj.MyTile.TileInfo, false);
        }
        else if (eyedroppedObj.MyTile.TileInfo is DrasavoTilePresetText)
        {
            placementPreset = new DrasavoTilePresetText(eyedroppedObj.MyTile.TileInfo, false);
        }
        else
        {
            // Any preset type not matched above is copied only as the base type, so
            // subclass-specific settings are not carried over.
            placementPreset = new DrasavoTilePresetBase(eyedroppedObj.MyTile.TileInfo, false);
        }

        // Check if it's a built-in light source because we want to handle that differently
        if (placementPreset.PresetName == "Light Source" && LoadedTiles.IsBuiltInAsset(placementPreset))
        {
            LightPlacementSelected(placementPreset);
        }

        // Sort out all the preset's placement values
        placementPreset.SetSortOrder(0);
        placementPreset.SetPosition(new SVector2(0,0));
        // The brush and placement types come from the clicked tile and must be set before the
        // default placement type is read on the next call.
        MapOptions.SetPlacementType(eyedroppedObj.MyTile._brushType);
        MapOptions.SetObjectPlacementType(eyedroppedObj.MyTile._placementType, false);

        // Now get the copy ready to place
        placementPreset.SetDefaultPlacementType(MapOptions.objectPlacementType);
        // The copy replaces the whole selection as a single item, and build mode is switched on so
        // it is ready to place.
        List<DrasavoTilePresetBase> newSelection = new List<DrasavoTilePresetBase>();
        newSelection.Add(placementPreset);
        SelectedContentManager.SetContentSelected(newSelection);
        SelectedContentManager.SetBuildMode(true);
    }

    // Helper function because we are only interested in the physical existence of the light, not the specific messing with our content selected
    static void LightPlacementSelected(DrasavoTilePresetBase lightPreset)
    {
        MapPlacementOptions.lightBlinks = lightPreset.HasEffect("Light Blink");
        MapPlacementOptions.lightColor = lightPreset.LightColor;
        MapPlacementOptions.lightEmitsDarkness = lightPreset.LightProperties._darkness;
        MapPlacementOptions.lightFlickers = lightPreset.HasEffect("Light Flicker");
        MapPlacementOptions.lightFOV = lightPreset.LightProperties._fov;
        MapPlacementOptions.lightQuality = lightPreset.LightProperties._qualitySetting;
        MapPlacementOptions.lightRadius = lightPreset.LightRadiusSquares;
        MapPlacementOptions.lightThroughFog = lightPreset.LightThroughFog;
        MapPlacementOptions.lightUpdateType = lightPreset.LightProperties._lightUpdates;
        // Called after every field is written so listeners see the full set of values at once.
        MapPlacementOptions.LightSettingsUpdated();
    }
}
