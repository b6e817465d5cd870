/*
 * Mirrors map options on a settings control. At Start the string myOption picks which stored value
 * is shown on the DrasavoCheckbox or DrasavoColourSelector on the same object, and the public
 * methods pass a changed value on to the matching MapOptions setter. Loading and saving are
 * separate paths, so a new option needs both a case in Start and its own setter method. Most
 * setters forward the value unchanged; the level shadow pair inverts it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SetMapOption : MonoBehaviour 
{
    /// <summary>
    /// Compared case-sensitively against the case labels in Start; an unknown or empty value
    /// matches none and leaves the control in its scene state.
    /// </summary>
    public string myOption;

    void Start()
    {
        // Only the checkbox cases use this. Colour cases look up DrasavoColourSelector themselves,
        // and on such objects GetComponent returns null, which is why the refresh below is
        // guarded.
        DrasavoCheckbox checkBox = GetComponent<DrasavoCheckbox>();
        switch (myOption)
        {
            // The stored flag hides shadows while the box reads as enabled, so it is negated:
            // hideLevelShadows true shows the box unticked.
            case "EnableLevelShadow":
                checkBox.SetIsOnWithoutNotify(!MapOptions.hideLevelShadows);
                break;
            case "DarkenLowerLevels":
                checkBox.SetIsOnWithoutNotify(MapOptions.darkenLowerLevel);
                break;
            case "HideLowerLevels":
                checkBox.SetIsOnWithoutNotify(MapOptions.hideLowerLevel);
                break;
            case "ShowUpperLevel":
                checkBox.SetIsOnWithoutNotify(MapOptions.upperLevelTransparency);
                break;
            case "AutosaveToggle":
                checkBox.SetIsOnWithoutNotify(MapOptions.autosaveEnabled);
                break;
            case "DynamicLightsEnabled":
                checkBox.SetIsOnWithoutNotify(MapOptions.dynamicLightEnabled);
                break;
            case "DynamicLightsAutoUpdate":
                checkBox.SetIsOnWithoutNotify(MapOptions.dynamicLightAutoUpate);
                break;
            case "GridBehindObjects":
                checkBox.SetIsOnWithoutNotify(MapOptions.gridBehindObjects);
                break;
            case "SnapToGrid":
                checkBox.SetIsOnWithoutNotify(MapOptions.snapByDefault);
                break;
            case "AutoScrollEncounter":
                checkBox.SetIsOnWithoutNotify(MapOptions.autoScroll);
                break;
            // Colour options set the selector's shown colour from the stored value and leave the
            // checkbox untouched.
            case "MapBGColour":
                GetComponent<DrasavoColourSelector>().SetColour(MapOptions.backgroundColor);
                break;
            case "SelectionBracketColor":
                GetComponent<DrasavoColourSelector>().SetColour(MapOptions.selectionBracketColor);
                break;
            case "SubSelectionBracketColor":
                GetComponent<DrasavoColourSelector>().SetColour(MapOptions.subSelectionBracketColor);
                break;
            case "SelectionBoxColor":
                GetComponent<DrasavoColourSelector>().SetColour(MapOptions.selectionBoxColor);
                break;
            case "BarriersVisible":
                checkBox.SetIsOnWithoutNotify(MapOptions.invisibleWallsVisible);
                break;
            // This state is read from MapPlacementOptions, while SetUseDefaultLineWidth writes it
            // through MapOptions.
            case "UseDefaultLineWidth":
                checkBox.SetIsOnWithoutNotify(MapPlacementOptions.useDefaultLineWidth);
                break;
            case "DoubleClickActivatesContentLinks":
                checkBox.SetIsOnWithoutNotify(MapOptions.doubleClickActivatesContentLinks);
                break;
            case "DoubleClickEndsPlacement":
                checkBox.SetIsOnWithoutNotify(MapOptions.doubleClickEndsPlacement);
                break;
            case "DuplicateOffset":
                checkBox.SetIsOnWithoutNotify(MapOptions.duplicateOffset);
                break;
            case "AltTextColour":
                GetComponent<DrasavoColourSelector>().SetColour(MapOptions.altTextColour);
                break;
            case "ShowContentWindowWhenSelecting":
                checkBox.SetIsOnWithoutNotify(MapOptions.showContentWindowWhenSelecting);
                break;
            case "HiddenContentTransparent":
                checkBox.SetIsOnWithoutNotify(MapOptions.hiddenContentTransparent);
                break;
            case "ContentFadeIn":
                checkBox.SetIsOnWithoutNotify(MapOptions.fadeInOnPlacement);
                break;
            case "ContentFadeOnHide":
                checkBox.SetIsOnWithoutNotify(MapOptions.fadeOnUnhide);
                break;
            case "ContentFadeOut":
                checkBox.SetIsOnWithoutNotify(MapOptions.fadeOutOnDelete);
                break;
            case "LightFade":
                checkBox.SetIsOnWithoutNotify(MapOptions.lightsFadeWhenChanged);
                break;
            case "ReverseLayerStackOrder":
                checkBox.SetIsOnWithoutNotify(MapOptions.reverseLayerStack);
                break;
        }
        // Runs after the switch, so a ToggleReplacement on this object or its children redraws
        // from the state just set; objects without a DrasavoCheckbox skip it.
        if (checkBox != null)
        {
            if (GetComponentInChildren<ToggleReplacement>() != null)
            {
                GetComponentInChildren<ToggleReplacement>().Refresh();
            }
        }
    }

    public void SetLevelShadowEnabled(bool value)
    {
        // Negated to match the inverted load in Start: ticking the box (true) calls
        // SetDisableLevelShadows(false).
        MapOptions.SetDisableLevelShadows(!value);
    }

    public void SetDarkenLowerLevels(bool value)
    {
        MapOptions.SetDarkenLowerLevels(value);
    }

    public void SetLowerLevelsHidden(bool value)
    {
        MapOptions.SetHideLowerLevel(value);
    }

    public void SetShowLevelAbove(bool value)
    {
        MapOptions.SetUpperLevelVisible(value);
    }

    public void SetAutosaveEnabled(bool value)
    {
        MapOptions.SetAutosaveEnabled(value);
    }

    public void SetDynamicLightsEnabled(bool value)
    {
        MapOptions.SetDynamicLightsEnabled(value);
    }

    public void SetDynamicLightsAutoUpdate(bool value)
    {
        MapOptions.SetDynamicLightsAutoUpdate(value);
    }

    /// <summary>
    /// Takes no value and only asks MapOptions to update dynamic lights once.
    /// </summary>
    public void DynamicLightingManualUpdate()
    {
        MapOptions.UpdateDynamicLights();
    }

    public void SetCartographerBGColour()
    {
        // Opens the selector with the setter to call, the current colour and a fixed grey of
        // 71/255 per channel as the third argument; the other colour methods follow the same
        // pattern with white or RGBA 0, 224, 255, 255.
        GetComponent<DrasavoColourSelector>().SelectColour(MapOptions.SetBGColor, MapOptions.backgroundColor, new Color(71f/255f, 71f/255f, 71f/255f));
    }

    public void SetSelectionBracketColor()
    {
        GetComponent<DrasavoColourSelector>().SelectColour(MapOptions.SetSelectionBracketColour, MapOptions.selectionBracketColor, Color.white);
    }

    public void SetSubSelectionBracketColor()
    {
        GetComponent<DrasavoColourSelector>().SelectColour(MapOptions.SetSubSelectionBracketColour, MapOptions.subSelectionBracketColor, Color.white);
    }

    public void SetSelectionBoxColor()
    {
        GetComponent<DrasavoColourSelector>().SelectColour(MapOptions.SetSelectionBoxColour, MapOptions.selectionBoxColor, new Color32(0, 224, 255, 255));
    }

    public void SetGridBehindObjects(bool value)
    {
        MapOptions.SetGridBehindObjects(value);
    }

    public void SetSnapToGrid(bool value)
    {
        MapOptions.SetSnapToGridByDefault(value);
    }

    public void SetAutoScroll(bool value)
    {
        MapOptions.SetAutoScroll(value);
    }

    /// <summary>
    /// No case in Start loads this option or the one set by SetOnlyShowObject, so their controls
    /// are not initialised from MapOptions here.
    /// </summary>
    public void SetOnlyShowTerrain(bool value)
    {
        MapOptions.SetViewTerrainOnly(value);
    }

    public void SetOnlyShowObject(bool value)
    {
        MapOptions.SetViewObjectLayerOnly(value);
    }

    public void SetShowBarriers(bool value)
    {
        MapOptions.SetBarriersVisible(value);
    }

    public void SetUseDefaultLineWidth(bool value)
    {
        MapOptions.SetUseDefaultLineWidth(value);
    }

    public void SetDoubleClickActivatesContentLinks(bool value)
    {
        MapOptions.SetDoubleClickActivatesContentLinks(value);
    }
    
    public void SetDoubleClickEndsPlacement(bool value)
    {
        MapOptions.SetDoubleClickEndsPlacement(value);
    }

    public void SetDuplicateOffset(bool value)
    {
        MapOptions.SetDuplicateOffset(value);
    }

    public void SetAltTextColour()
    {
        GetComponent<DrasavoColourSelector>().SelectColour(MapOptions.SetAltTextColour, MapOptions.altTextColour, Color.white);
    }

    public void ResetWindowPositions()
    {
        MapOptions.ResetCartographerWindowPositions();
    }
    
    public void SetShowContentWindowWhenContentSelected (bool value)
    {
        MapOptions.SetShowContentWindowWhenSelecting(value);
    }

    public void SetHiddenContentTransparent (bool value)
    {
        MapOptions.SetHiddenContentTransparent(value);
    }

    public void SetContentFadeInOnPlacement (bool value)
    {
        MapOptions.SetContentFadeInOnPlacement(value);
    }

    public void SetContentFadeOnUnhide (bool value)
    {
        MapOptions.SetContentFadeOnUnhide(value);
    }

    public void SetContentFadeOutOnDelete (bool value)
    {
        MapOptions.SetContentFadeOutOnDelete(value);
    }

    public void SetLightFadesOnChange (bool value)
    {
        MapOptions.SetLightFadesOnChange(value);
    }

    /// <summary>
    /// Like the other bool setters, the value is passed through unchanged, so the box state and
    /// stored option match one-to-one.
    /// </summary>
    public void SetReverseLayerStack (bool value)
    {
        MapOptions.SetReverseLayerStack(value);
    }
}
