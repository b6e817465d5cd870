using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Placement tool that swaps the asset of existing map objects for the current preset, keeping them
/// in place.
/// </summary>
public class ReplaceTilePlacement : IPlacementTool
{
    public void Update(Vector2 mousePos)
    {

    }

    /// <summary>
    /// Acts on the single object under the mouse, or with Ctrl held on every object sharing its
    /// base tile; any failed lookup returns without changing the map.
    /// </summary>
    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Camera selectedCamera = CameraManagement.MouseOnCamera;
        if (!selectedCamera)
        {
            return;
        }

        MapClickableObject clicked = MapRaycast.FireRaycast(-1, 1, selectedCamera, false, true);
        if (!clicked)
        {
            return;
        }

        MapObjectUpgrade clickedObj = clicked.GetComponent<MapObjectUpgrade>();
        if (!clickedObj)
        {
            return;
        }

        //Check to make sure the replacement the user is doing is legal, if not dont allow it
        if (!IsValidReplacement(currentPreset, clickedObj))
        {
            return;
        }

        List<MapObjectUpgrade> replacementTargets = new List<MapObjectUpgrade>();

        // Ctrl widens the replacement to every placed object whose base tile matches the clicked
        // one, so the clicked object is included too.
        if (!InputManager.CtrlHeld)
        {
            replacementTargets.Add(clickedObj);
        }
        else
        {
            foreach (DrasavoMapTileUpgradeBase t in MapManagerUpgrade.CurrentMap.AllContentDirectly)
            {
                // Content entries without a spawned object are skipped; their tile info cannot be
                // refreshed here.
                if (t.MyObject)
                {
                    MapObjectUpgrade obj = t.MyObject.GetComponent<MapObjectUpgrade>();
                    if (obj.MyTile.TileInfo.SameBaseTile(clickedObj.MyTile.TileInfo))
                    {
                        replacementTargets.Add(obj);
                    }
                }
            }
        }

        // One action covering the whole batch is recorded before the loop, so the batch is undone
        // in one step.
        MapActionManager.AddAction(new MapActionReplace(replacementTargets.ToArray()));

        foreach (MapObjectUpgrade toReplace in replacementTargets)
        {
            // The tile info is changed before PrepareReplace and FullRefresh so the refresh
            // rebuilds the object from the new preset.
            toReplace.MyTile.TileInfo.SetNewTile(currentPreset);
            // Built-in Colour carries its tint on the preset, so it is copied onto the tile after
            // the swap.
            if (LoadedTiles.IsBuiltInAsset(currentPreset) && currentPreset.TileName == "Colour")
            {
                toReplace.MyTile.TileInfo.SetTint(currentPreset.Tint);
            }
            toReplace.PrepareReplace();
            toReplace.FullRefresh();
        }
    }

    /// <summary>
    /// Shows a temporary prompt and returns false for each disallowed pairing; checks run in order,
    /// so a video preset returns before the Colour and Blur checks.
    /// </summary>
    private bool IsValidReplacement(DrasavoTilePresetBase preset, MapObjectUpgrade clickedObj)
    {
        //Cant put text on anything
        if (preset.Category == DrasavoTileUpgrade.TileCategory.Text)
        {
            PromptManager.TempPrompt("Can not replace content with text");
            return false;
        }

        if (preset.Category == DrasavoTileUpgrade.TileCategory.Group)
        {
            PromptManager.TempPrompt("Can not replace content with a group preset");
            return false;
        }

        //If we are putting a video then we must replace a video
        if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
        {
            if (clickedObj.MyTile._placementType == MapOptions.ObjectPlacementType.Video)
            {
                return true;
            }

            PromptManager.TempPrompt("Videos can only replace other video objects");
            return false;
        }

        //If we are trying to replace a video, we must use a video
        if (clickedObj.MyTile._placementType == MapOptions.ObjectPlacementType.Video && preset.Category != DrasavoTileUpgrade.TileCategory.Video)
        {
            PromptManager.TempPrompt("Video objects can only be replaced with other videos");
            return false;
        }

        //If we are putting a Colour then we must replace either a tile or a line
        if (LoadedTiles.IsBuiltInAsset(preset) && preset.TileName == "Colour")
        {
            if (clickedObj.MyTile._placementType == MapOptions.ObjectPlacementType.Tile ||
                clickedObj.MyTile._placementType == MapOptions.ObjectPlacementType.Line)
            {
                return true;
            }

            PromptManager.TempPrompt("Colour can only replace tiles or lines");
            return false;
        }

        // Blur follows the same tile-or-line rule as Colour.
        if (LoadedTiles.IsBuiltInAsset(preset) && preset.TileName == "Blur")
        {
            if (clickedObj.MyTile._placementType == MapOptions.ObjectPlacementType.Tile ||
                clickedObj.MyTile._placementType == MapOptions.ObjectPlacementType.Line)
            {
                return true;
            }

            PromptManager.TempPrompt("Blur can only replace tiles or lines");
            return false;
        }

        //Can replace anything with a normal image
        return true;
    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder) { }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder) { }

    public bool CanForget() { return true; }
    public void Forget() { }
}
