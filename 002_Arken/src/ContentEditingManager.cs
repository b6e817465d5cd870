/*
 * Applies editing commands to the map content that is currently selected and reports the combined
 * state of that selection. Initialize connects ProcessCommand to right-click buttons and hotkeys,
 * and connects SetAllStates to selection changes. ProcessCommand turns each command string into a
 * call to one of the static setters; each setter loops over
 * SelectedContentManager.AllSelectedContent and changes every preset in it. Many setters, or the
 * command case that opens their prompt, first add a MapActionPreset or MapActionLayering built
 * from TileHolder's selected tiles to MapActionManager. The paired getters fold the selection into
 * one value for menus, and several setters end by refreshing overlays, map blocking, image
 * listeners or menu checkmarks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Every member is static and no instance is ever used, so the class acts as one shared editor for
/// whatever SelectedContentManager holds at the moment of each call.
/// </summary>
public class ContentEditingManager 
{
    /// <summary>
    /// Working flag for ToggleHidden. SetHiddenState sets it to true when any selected preset is
    /// hidden, and ToggleHidden inverts it before applying it. The Hidden property is different: it
    /// needs every non-barrier preset to be hidden.
    /// </summary>
    public static bool hidden;
    /// <summary>
    /// Working flag for ToggleLocked. SetLockState sets it to true when any selected preset is
    /// locked, whereas the Locked property needs every selected preset to be locked.
    /// </summary>
    public static bool locked;
    /// <summary>
    /// Working flag for ToggleGrouped. SetGroupState sets it to true when any selected preset has a
    /// GroupID of 0 or more, whereas the Grouped property needs every preset to have a GroupID
    /// other than -1.
    /// </summary>
    public static bool grouped;

    /// <summary>
    /// Raised through ImageUpdateRequired after hue, saturation, brightness, opacity, tint or
    /// chroma key values change, so that listeners can redraw images that depend on those values.
    /// </summary>
    public static event VoidEvent OnImageUpdateRequired;

    /// <summary>
    /// Call this once at start-up. Each call adds the three handlers again, and a second call would
    /// make every right-click, hotkey and selection change run its handler twice.
    /// </summary>
    public static void Initialize()
    {
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        InputManager.OnHotkeyPressed += ProcessCommand;
        SelectedContentManager.OnContentSelectionListUpdated += SetAllStates;
    }

    /// <summary>
    /// Right-click menu entries carry the same command strings as hotkeys, so both input paths end
    /// in the one switch in ProcessCommand.
    /// </summary>
    public static void ProcessRightClick(RightClickProperty prop)
    {
        ProcessCommand(prop.Command);
    }

    /// <summary>
    /// Matches the command text exactly, including case and spacing; a string with no matching case
    /// does nothing. Most cases either call a setter directly or open a prompt whose callback is a
    /// setter.
    /// </summary>
    public static void ProcessCommand(string command)
    {
        switch(command)
        {
            // The three toggle commands flip the static working flags rather than the per-preset
            // values, so a mixed selection first takes the flag value that SetAllStates last
            // computed.
            case "Toggle Hidden":
                ToggleHidden();
                break;

            case "Toggle Grouped":
                ToggleGrouped();
                break;

            case "Toggle Locked":
                ToggleLocked();
                break;

            // Unlike "Toggle Locked", these two commands set the same value on every selected
            // preset, whatever the current flag holds.
            case "Lock selected":
                SetLocked(true);
                break;

            case "Unlock selected":
                SetLocked(false);
                break;

            // The action is recorded once when the slider opens. SetHue, the callback, records
            // nothing, so however many times the prompt calls back, only this one record is added.
            // The prompt starts from the hue of CurrentlySelectedPreset, not from the combined Hue
            // getter.
            case "Manipulation: Hue":
                if(SelectedContentManager.CurrentlySelectedPreset != null)
                {
                    MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                    PromptManager.SliderPromptBorderless("Adjust Hue", SetHue, 0, 1f, SelectedContentManager.CurrentlySelectedPreset.Hue, 100, false);
                }
                break;

            // Nudge commands read the combined value and write it back with an offset. If two
            // presets have hues 0.2 and 0.8, Hue gives 0.5, so "+1" sets both to 0.51.
            case "Manipulation: Hue +1":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetHue(Hue + 0.01f);
                break;

            case "Manipulation: Hue -1":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetHue(Hue - 0.01f);
                break;

            case "Manipulation: Hue +10":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetHue(Hue + 0.1f);
                break;

            case "Manipulation: Hue -10":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetHue(Hue - 0.1f);
                break;

            // Brightness, saturation and opacity follow the same pattern as hue: one record, then
            // a 0 to 1 slider seeded from the current preset. The "+1" and "+10" variants add 0.01
            // and 0.1 to the combined value.
            case "Manipulation: Brightness":
                if (SelectedContentManager.CurrentlySelectedPreset != null)
                {
                    MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                    PromptManager.SliderPromptBorderless("Adjust Brightness", SetBrightness, 0, 1f, SelectedContentManager.CurrentlySelectedPreset.Brightness, 100, false);
                }
                break;

            case "Manipulation: Brightness +1":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetBrightness(Brightness + 0.01f);
                break;

            case "Manipulation: Brightness -1":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetBrightness(Brightness - 0.01f);
                break;

            case "Manipulation: Brightness +10":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetBrightness(Brightness + 0.1f);
                break;

            case "Manipulation: Brightness -10":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetBrightness(Brightness - 0.1f);
                break;

            case "Manipulation: Saturation":
                if (SelectedContentManager.CurrentlySelectedPreset != null)
                {
                    MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                    PromptManager.SliderPromptBorderless("Adjust Saturation", SetSaturation, 0, 1f, SelectedContentManager.CurrentlySelectedPreset.Saturation, 100, false);
                }
                break;

            case "Manipulation: Saturation +1":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetSaturation(Saturation + 0.01f);
                break;

            case "Manipulation: Saturation -1":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetSaturation(Saturation - 0.01f);
                break;

            case "Manipulation: Saturation +10":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetSaturation(Saturation + 0.1f);
                break;

            case "Manipulation: Saturation -10":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetSaturation(Saturation - 0.1f);
                break;

            case "Manipulation: Opacity":
                if (SelectedContentManager.CurrentlySelectedPreset != null)
                {
                    MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                    PromptManager.SliderPromptBorderless("Adjust Opacity", SetOpacity, 0, 1f, SelectedContentManager.CurrentlySelectedPreset.Opacity, 100, false);
                }
                break;

            case "Manipulation: Opacity +1":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetOpacity(Opacity + 0.01f);
                break;

            case "Manipulation: Opacity -1":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetOpacity(Opacity - 0.01f);
                break;

            case "Manipulation: Opacity +10":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetOpacity(Opacity + 0.1f);
                break;

            case "Manipulation: Opacity -10":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetOpacity(Opacity - 0.1f);
                break;

            // The colour prompt is seeded with the current preset's tint. Color.white is passed as
            // the second colour and as the value that SetTint applies to every selected preset.
            case "Manipulation: Tint":
                if (SelectedContentManager.CurrentlySelectedPreset != null)
                {
                    MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                    PromptManager.ColourPrompt(null, SetTint, SelectedContentManager.CurrentlySelectedPreset.Tint, Color.white, true);
                }
                break;

            // SetIgnoresTOD records its own action, so these cases add no record here.
            case "Manipulation: Ignore Time of Day":
                SetIgnoresTOD(true);
                break;

            case "Manipulation: Don't Ignore Time of Day":
                SetIgnoresTOD(false);
                break;

            // ManipReset records its own action and writes the neutral image values to every
            // selected preset.
            case "Manipulation: Reset":
                ManipReset();
                break;

            case "Manipulation: FlipH":
                FlipHorizontal();
                break;

            case "Manipulation: FlipV":
                FlipVertical();
                break;

            // The texture scale slider does not read the current TileTexScale. It always opens at
            // 0.01, within its 0.001 to 1 range.
            case "Manipulation: TerrainTexScale":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Tile texture scale", SetTileTexScale, 0.001f, 1, 0.01f, 100, true);
                break;

            case "Manipulation: TerrainTexRotation":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Tile texture rotation", SetTileTexRotation, 0, 360, 0, 1, false);
                break;

            // Both this case and TileNoiseToggle add a MapActionPreset, so this command adds two
            // records for one toggle.
            case "Manipulation: TerrainNoiseToggle":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                TileNoiseToggle();
                break;

            // SetTileNoise records the action. The two checkmark calls keep the "On" and "Off"
            // menu items mutually exclusive after the change.
            case "Manipulation: Terrain Noise On":
                SetTileNoise(true);
                RightClickButton2.SetCheckmarkState("Manipulation: Terrain Noise On", true);
                RightClickButton2.SetCheckmarkState("Manipulation: Terrain Noise Off", false);
                break;

            case "Manipulation: Terrain Noise Off":
                SetTileNoise(false);
                RightClickButton2.SetCheckmarkState("Manipulation: Terrain Noise On", false);
                RightClickButton2.SetCheckmarkState("Manipulation: Terrain Noise Off", true);
                break;

            case "Manipulation: TerrainNoiseRandomise":
                TileNoiseRandomise();
                break;

            case "Manipulation: TerrainNoiseScale":
                // With nothing selected the case exits before recording anything. A tileable
                // current preset seeds the slider with its own NoiseScale; any other type starts
                // at 0.5.
                if (SelectedContentManager.CurrentlySelectedPreset == null) break;
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                if (SelectedContentManager.CurrentlySelectedPreset is DrasavoTilePresetTileable) PromptManager.SliderPromptBorderless("Tile Noise Scale", SetTileNoiseScale, 0.01f, 1, 
                    (SelectedContentManager.CurrentlySelectedPreset as DrasavoTilePresetTileable).NoiseScale, 100, false);
                else PromptManager.SliderPromptBorderless("Tile Noise Scale", SetTileNoiseScale, 0.01f, 1, 0.5f, 100, false);
                break;

            case "Manipulation: LineAltTextureOn":
                SetLineWorldspaceTexture(true);
                break;

            case "Manipulation: LineAltTextureOff":
                SetLineWorldspaceTexture(false);
                break;

            // The slider works in the same units that SetLineWidth expects, so the stored width is
            // divided by 2.56 for display. A stored width of 5.12 shows as 2, and SetLineWidth
            // turns 2 back into 5.12. Only a repeatable current preset opens the prompt, but the
            // record is added either way.
            case "Manipulation: Line Width":
                if (SelectedContentManager.CurrentlySelectedPreset == null) break;
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                if (SelectedContentManager.CurrentlySelectedPreset is DrasavoTilePresetRepeatable) PromptManager.SliderPromptBorderless("Line width", SetLineWidth, 0.01f, 10, 
                    (SelectedContentManager.CurrentlySelectedPreset as DrasavoTilePresetRepeatable).Width / 2.56f, 1, true);
                break;

            case "Manipulation: Edit Line Points":
                SetLinePoints();
                break;

            // The taper sliders start from the first repeatable preset in the selection, through
            // LineStartTaper or LineEndTaper, and not from a combined value.
            case "Manipulation: Line Start Taper":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Line start taper (%)", SetLineStartTaper, 0, 1f, LineStartTaper, 100, false);
                break;

            case "Manipulation: Line End Taper":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Line end taper (%)", SetLineEndTaper, 0, 1f, LineEndTaper, 100, false);
                break;

            case "Manipulation: Reverse Line":
                FlipLinePoints();
                break;

            // AddLinePointAtCursor checks its own preconditions and records its own action only
            // once they all pass.
            case "Add Line Point At Cursor":
                AddLinePointAtCursor();
                break;

            case "Chroma Key: Enable":
                SetChromaKeyEnabled(true);
                break;

            case "Chroma Key: Disable":
                SetChromaKeyEnabled(false);
                break;

            // The chroma key colour prompt always starts at white rather than at ChromaKeyColour.
            case "Chroma Key: Set Colour":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.ColourPrompt(null, SetChromaKeyColour, Color.white, Color.white, true);
                break;

            case "Chroma Key: Set Tolerance":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Set chroma key tolerance", SetChromaKeyTolerance, 0.01f, 1, 0.075f, 1, true);
                break;

            // LayerID is 0 unless exactly one item is selected, so a multi-item selection opens
            // the prompt at 0. The integer input type limits what can be typed, and
            // SetLayerNumberDirectly parses the result again.
            case "Layering: Set Layer ID":
                PromptManager.InputPrompt("Set layer ID for selected content", SetLayerNumberDirectly, LayerID.ToString(), TMP_InputField.ContentType.IntegerNumber);
                break;

            case "Layering: Move To Top":
                MoveToTop();
                break;

            case "Layering: Move To Bottom":
                MoveToBottom();
                break;

            case "Layering: Move Up One":
                MoveUpOneLayer();
                break;

            case "Layering: Move Down One":
                MoveDownOneLayer();
                break;

            // Above and below placement is handed to PlaceMapTile, which runs its own
            // layer-placement flow. No action is recorded here.
            case "Layering: Move Above Object":
                MoveAboveObject();
                break;

            case "Layering: Move Below Object":
                MoveBelowObject();
                break;

            case "Layering: Terrain Layer":
                MoveToTerrainLayer();
                break;

            case "Layering: Object Layer":
                MoveToObjectLayer();
                break;

            // Level moves record a MapActionLayering and also shift the active map level by the
            // same step.
            case "Layering: Move Up One Level":
                MoveUpOneLevel();
                break;

            case "Layering: Move Down One Level":
                MoveDownOneLevel();
                break;

            case "Lighting: Light On":
                SetLightEnabled(true);
                break;

            case "Lighting: Light Off":
                SetLightEnabled(false);
                break;

            // The toggle reads LightIsOn, which is true only when every selected preset has a
            // light. A mixed selection therefore turns every light on.
            case "Lighting: Light Toggle":
                SetLightEnabled(!LightIsOn);
                break;

            // The prompt shows the first selected item's radius divided by 1.125 and converted
            // from Unity units to inches. SetLightRadius reverses both steps, multiplying by 1.125
            // after converting back, so an unchanged entry keeps the same radius.
            case "Lighting: Radius":
                if (SelectedContentManager.CurrentlySelectedPreset == null) break;
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.InputPrompt("Enter light radius", SetLightRadius, 
                    UnitConversion.ConvertDistanceUnit(SelectedContentManager.AllSelectedContent[0].LightRadius / 1.125f, UnitConversion.DistanceUnit.unity, UnitConversion.DistanceUnit.inch).ToString(), 
                    TMP_InputField.ContentType.DecimalNumber);
                break;

            // The colour prompt reads AllSelectedContent[0] for both colour arguments, so it
            // assumes at least one item is selected.
            case "Lighting: Colour":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.ColourPrompt(null, SetLightColour, SelectedContentManager.AllSelectedContent[0].LightColor, SelectedContentManager.AllSelectedContent[0].LightColor, true);                
                break;

            case "Lighting: Show Through Fog":
                SetLightThroughFog(true);
                break;

            case "Lighting: Don't Show Through Fog":
                SetLightThroughFog(false);
                break;

            // Toggling reads LightThroughFogOn, which is true only when every preset shows light
            // through fog. A mixed selection is therefore set to true.
            case "Lighting: Toggle Show Through Fog":
                SetLightThroughFog(!LightThroughFogOn);
                break;

            case "Lighting: Emit Light":
                SetLightEmitsDarkness(false);
                break;

            case "Lighting: Emit Darkness":
                SetLightEmitsDarkness(true);
                break;

            // Quality levels map 0 to global, 1 to ultra, 2 to high, 3 to medium and 4 to low.
            // SetLightQualityLevel uses the same numbers to choose which single checkmark stays
            // ticked.
            case "Lighting: Global Quality":
                SetLightQualityLevel(0);
                break;

            case "Lighting: Ultra Quality":
                SetLightQualityLevel(1);
                break;

            case "Lighting: High Quality":
                SetLightQualityLevel(2);
                break;

            case "Lighting: Medium Quality":
                SetLightQualityLevel(3);
                break;

            case "Lighting: Low Quality":
                SetLightQualityLevel(4);
                break;

            case "Lighting: Light Dynamic":
                SetLightUpdates(true);
                break;

            case "Lighting: Light Static":
                SetLightUpdates(false);
                break;

            case "Blocking: Blocking Enabled":
                SetBlockingEnabled(true);
                break;

            case "Blocking: Blocking Disbaled":
                SetBlockingEnabled(false);
                break;

            // BlockingEnabled is false when any preset has blocking off or uses the Tangible
            // collider mode. A selection containing one Tangible preset therefore toggles to
            // enabled = true.
            case "Blocking: Toggle Blocking Enabled":
                SetBlockingEnabled(!BlockingEnabled);
                break;

            case "Blocking: Block Light On":
                SetBlocksLight(true);
                break;

            case "Blocking: Block Light Off":
                SetBlocksLight(false);
                break;

            // The toggle reads ShadowsOn, which checks Blocking.BlocksAnything for every preset,
            // rather than BlocksLight, which checks UILight.
            case "Blocking: Toggle Block Light":
                SetBlocksLight(!ShadowsOn);
                break;

            case "Blocking: Block Vision On":
                SetBlocksVision(true);
                break;

            case "Blocking: Block Vision Off":
                SetBlocksVision(false);
                break;

            case "Blocking: Toggle Block Vision":
                SetBlocksVision(!BlocksVision);
                break;

            case "Blocking: Block Sound On":
                SetBlocksSound(true);
                break;

            case "Blocking: Block Sound Off":
                SetBlocksSound(false);
                break;

            case "Blocking: Toggle Block Sound":
                SetBlocksSound(!BlocksSound);
                break;

            case "Blocking: Block One Way On":
                SetBlockingOneWay(true);
                break;

            case "Blocking: Block One Way Off":
                SetBlockingOneWay(false);
                break;

            case "Blocking: Toggle One Way Blocking":
                SetBlockingOneWay(!BlockingOneWay);
                break;

            // The new direction is the inverse of BlockingOneWayDirection, which is true only if
            // every preset's OneWayDirection is true. A mixed selection is therefore set to true.
            case "Blocking: Swap One Way Blocking Direction":
                SetBlockingOneWayDirection(!BlockingOneWayDirection);
                break;

            case "Animation: Play":
                SetAnimationPlay(true);
                break;

            case "Animation: Stop":
                SetAnimationPlay(false);
                break;

            case "Animation: Toggle":
                PromptManager.TempPrompt("This needs to be added back in!", 1f);
                SetAnimationPlay(!AnimationPlaying);
                break;

            // The framerate slider spans -120 to 120 and starts from the first selected item's
            // _framesPerSecond. It needs a current preset before it opens.
            case "Animation: Framerate":
                if (SelectedContentManager.CurrentlySelectedPreset == null) break;
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Animation framerate", SetAnimationFramerate, -120, 120, SelectedContentManager.AllSelectedContent[0].Animation._framesPerSecond, 1, false);
                break;

            case "Animation: Loop Off":
                SetAnimationLoop(false);
                break;

            case "Animation: Loop On":
                SetAnimationLoop(true);
                break;

            // A direct frame needs exactly one selected animation. The slider is 1-based (1 to
            // _noOfFrames) while frames are stored 0-based, so the current frame is shown plus
            // one.
            case "Animation: Set Direct Frame":
                if (SelectedContentManager.CurrentlySelectedPreset == null) break;
                if (!SelectedContentManager.AnimationSelected || SelectedContentManager.AllSelectedContent.Count != 1) break;
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Set animation frame", SetAnimationFrameDirectly, 1, 
                    SelectedContentManager.AllSelectedContent[0].Animation._noOfFrames, SelectedContentManager.AllSelectedContent[0].Animation._currentFrame + 1, 1, false);
                break;

            // The step acts only on CurrentlySelectedPreset. AnimationSelected guards the case,
            // and SetAnimationFrameRelative pauses the animation.
            case "Animation: Next Frame":
                if (!SelectedContentManager.AnimationSelected) break;
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetAnimationFrameRelative(1);
                break;

            case "Animation: Prev Frame":
                if (!SelectedContentManager.AnimationSelected) break;
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetAnimationFrameRelative(-1);
                break;

            case "Video: Play":
                SetVideoPlay(true);
                break;

            case "Video: Stop":
                SetVideoPlay(false);
                break;

            case "Video: Restart":
                ResetVideo();
                break;

            // Each video flips its own loop flag, so a mixed selection stays mixed. The checkmark
            // then shows whether all of them now loop.
            case "Video: Toggle Loop":
                ToggleVideoLoop();
                break;

            case "Video: Loop on":
                SetVideoLoop(true);
                break;

            case "Video: Loop Off":
                SetVideoLoop(false);
                break;

            case "Video: Sound On":
                SetVideoMute(false);
                break;

            case "Video: Sound Off":
                SetVideoMute(true);
                break;

            // The volume slider opens at 0, within a 0 to 1 range, regardless of the current
            // VideoVolume.
            case "Video: Set Volume":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Video volume", SetVideoVolume, 0, 1, 0, 100, true);
                break;

            case "Activate Selected Link":
                ActivateLink();
                break;

            case "Enable Token Vision":
                EnableTokenVision();
                break;

            case "Disable Token Vision":
                DisableTokenVision();
                break;

            case "Set Token Vision Range":
                PromptManager.InputPrompt("Enter the vision range for this token", SetTokenVisionRange, "5", TMP_InputField.ContentType.DecimalNumber);
                break;

            // Ambience sliders work in the units that the setters multiply by 2.56, so a radius of
            // 1 on the slider is stored as 2.56.
            case "Set Ambience Preset Radius":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Ambience preset radius", SetAmbienceRadius, 0, 100, 1, 1, true);
                break;

            case "Set Ambience Preset Falloff":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Ambience preset falloff radius", SetAmbienceFalloffRadius, 0, 100, 1, 1, true);
                break;

            case "Set Ambience Preset Volume":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                PromptManager.SliderPromptBorderless("Ambience preset volume", SetAmbienceVolume, 0, 1, 1, 100, false);
                break;

            // SetAmbiencePlayWhileHidden records its own action. The "mute" case below also
            // records one first, so that command adds two records.
            case "Set Ambience play while hidden":
                SetAmbiencePlayWhileHidden(true);
                break;

            case "Set Ambience mute while hidden":
                MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
                SetAmbiencePlayWhileHidden(false);
                break;
        }
    }


    /// <summary>
    /// Folds the rotations of the selection into one value. -1 marks that no rotation has been read
    /// yet. A mixed selection gives 0, and an empty selection leaves the marker, so it returns -1.
    /// For example, 90 and 90 give 90, while 90 and 45 give 0.
    /// </summary>
    public static float Rotation
    {
        get 
        {
            bool sameRot = true;
            float firstRot = -1;
            
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstRot == -1) firstRot = preset.Rotation;
                else if (preset.Rotation != firstRot)
                {
                    sameRot = false;
                    break;
                }
            }

            if (sameRot == false) return 0;

            return firstRot;
        }
    }

    /// <summary>
    /// Vector2.zero marks that no scale has been read yet. Mixed scales give Vector2.one, and an
    /// empty selection returns Vector2.zero.
    /// </summary>
    public static Vector2 Scale
    {
        get
        {
            bool sameScale = true;
            Vector2 firstScale = Vector2.zero;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstScale == Vector2.zero) firstScale = preset.ScaleAsVector2;
                else if (preset.ScaleAsVector2 != firstScale)
                {
                    sameScale = false;
                    break;
                }
            }

            if (sameScale == false) return Vector2.one;

            return firstScale;
        }
    }

    /// <summary>
    /// Runs on every selection change, so the three toggle flags always describe the new selection
    /// before any toggle command uses them.
    /// </summary>
    public static void SetAllStates()
    {
        SetHiddenState();
        SetLockState();
        SetGroupState();
    }

    /// <summary>
    /// Sets one explicit value, with no flag involved. Unlike ToggleHidden, it leaves the hidden
    /// field unchanged. Overlays are refreshed afterwards so the hidden marking matches.
    /// </summary>
    public static void SetHidden(bool hidden)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetHidden(hidden);
        }

        OverlayManager.instance.RefreshOverlays();
    }

    /// <summary>
    /// The flag is inverted first and then applied to all. For a selection with one hidden and one
    /// visible preset, SetHiddenState made the flag true, so this call shows both.
    /// </summary>
    public static void ToggleHidden()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        hidden = !hidden;

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetHidden(hidden);
        }

        OverlayManager.instance.RefreshOverlays();
    }

    /// <summary>
    /// Any single hidden preset makes the flag true, so the next toggle unhides the whole
    /// selection.
    /// </summary>
    public static void SetHiddenState()
    {
        hidden = false;

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Hidden) hidden = true;
        }
    }

    /// <summary>
    /// True only if every selected preset is hidden, with built-in barrier assets left out of the
    /// check. An empty selection, or one made only of such barriers, gives true.
    /// </summary>
    public static bool Hidden
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                // Built-in assets whose PresetName starts with "Barrier" are skipped, so they
                // neither make the result true nor false.
                if (LoadedTiles.IsBuiltInAsset(preset) && preset.PresetName.StartsWith("Barrier")) continue;
                if (preset.Hidden == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Locking also clears the selection and tells the user how to reach locked content again.
    /// Unlocking leaves the selection in place.
    /// </summary>
    public static void SetLocked(bool locked)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetLocked(locked);
        }

        // The deselect comes after every preset is locked, so the loop above still sees the full
        // selection.
        if (locked)
        {
            TileManager.DeselectAll();
            PromptManager.TempPrompt("Locked selected content. Unlock by holding SHIFT when clicking");
        }

        OverlayManager.instance.RefreshOverlays();
    }

    /// <summary>
    /// Same order as SetLocked: record, flip the flag, apply it, deselect if locking, then refresh
    /// overlays. When any selected preset is already locked, the flag is true and the toggle
    /// unlocks all of them.
    /// </summary>
    public static void ToggleLocked()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        locked = !locked;

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetLocked(locked);
        }

        if (locked)
        {
            TileManager.DeselectAll();
        }

        if (locked) PromptManager.TempPrompt("Locked selected content. Unlock by holding SHIFT when clicking");

        OverlayManager.instance.RefreshOverlays();
    }

    /// <summary>
    /// Any single locked preset makes the flag true.
    /// </summary>
    public static void SetLockState()
    {
        locked = false;

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Locked) locked = true;
        }
    }

    /// <summary>
    /// True only if every selected preset is locked. An empty selection gives true.
    /// </summary>
    public static bool Locked
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Locked == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// When the flag becomes true, all selected presets join one new group whose number comes from
    /// TileManager.NextGroupNo. When it becomes false, their groups are disbanded through
    /// TileManager.
    /// </summary>
    public static void ToggleGrouped()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        grouped = !grouped;

        if (grouped)
        {
            // The group number is fetched once before the loop, so every preset gets the same ID.
            int newGroupingID = TileManager.NextGroupNo;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                TileManager.AddToGroup(preset, newGroupingID);
            }

        }
        else
        {
            TileManager.DisbandGroup(SelectedContentManager.AllSelectedContent);
        }
    }

    /// <summary>
    /// Same grouping logic as ToggleGrouped, but with no action record and no flag change. It ends
    /// by refreshing SelectedContentManager so the selection reflects the new grouping.
    /// </summary>
    public static void SetGrouped(bool grouped)
    {
        if (grouped)
        {
            int newGroupingID = TileManager.NextGroupNo;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                TileManager.AddToGroup(preset, newGroupingID);
            }

        }
        else
        {
            TileManager.DisbandGroup(SelectedContentManager.AllSelectedContent);
        }

        SelectedContentManager.RefreshSelectedContent();
    }

    /// <summary>
    /// Any preset with a GroupID of 0 or more makes the flag true.
    /// </summary>
    public static void SetGroupState()
    {
        grouped = false;

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.GroupID >= 0) grouped = true;
        }
    }

    /// <summary>
    /// True only if no selected preset has GroupID -1. An empty selection gives true.
    /// </summary>
    public static bool Grouped
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.GroupID == -1) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Ungrouped presets (ID -1) are ignored, and the grouped ones must all share one ID. For
    /// example, IDs -1, 3, 3 give true and 3, 4 give false. An empty or fully ungrouped selection
    /// gives true.
    /// </summary>
    public static bool AllInSameGroup
    {
        get
        {
            int firstGroupID = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.GroupID != -1)
                {
                    if (firstGroupID != -1 && preset.GroupID != firstGroupID)
                    {
                        return false;
                    }
                    else firstGroupID = preset.GroupID;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// True only if every selected preset is blocked by movement blockers. An empty selection gives
    /// true.
    /// </summary>
    public static bool BlockedByMovementBlockers
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.BlockedByMovementBlockers == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Writes the value with no action record and no map refresh; callers handle both if needed.
    /// </summary>
    public static void SetBlockedByMovementBlockers(bool val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetBlockedByMovementBlockers(val);
        }
    }

    /// <summary>
    /// Writes one hue to every preset and then raises OnImageUpdateRequired once, not once per
    /// preset. No action is recorded here; the calling command does that.
    /// </summary>
    public static void SetHue(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetHue(val);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// -1 marks that no hue has been read yet. A shared value is returned as it is, a mixed
    /// selection gives the neutral 0.5, and an empty selection returns -1. For example, 0.3 and 0.3
    /// give 0.3, while 0.3 and 0.7 give 0.5.
    /// </summary>
    public static float Hue
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Hue;
                else if (preset.Hue != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0.5f;
            else return firstVal;
        }
    }

    /// <summary>
    /// Same flow as SetHue, for saturation.
    /// </summary>
    public static void SetSaturation(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetSaturation(val);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// Same folding as Hue: a mixed selection gives 0.5 and an empty selection gives -1.
    /// </summary>
    public static float Saturation
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Saturation;
                else if (preset.Saturation != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0.5f;
            else return firstVal;
        }
    }

    /// <summary>
    /// Same flow as SetHue, for brightness.
    /// </summary>
    public static void SetBrightness(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetBrightness(val);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// Same folding as Hue: a mixed selection gives 0.5 and an empty selection gives -1.
    /// </summary>
    public static float Brightness
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Brightness;
                else if (preset.Brightness != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0.5f;
            else return firstVal;
        }
    }

    /// <summary>
    /// Tints only CurrentlySelectedPreset. It returns early when SelectedItemNo is not below
    /// NoOfSelectedContent, which keeps the current index inside the selection.
    /// </summary>
    public static void SetPlaceColourTint(Color val)
    {
        if(SelectedContentManager.NoOfSelectedContent <= SelectedContentManager.SelectedItemNo)
        {
            return;
        }
        SelectedContentManager.CurrentlySelectedPreset.SetTint(val);

        // The tinted preset is selected again in PlaceMapTile after the change, so the placement
        // tool picks up the new tint.
        PlaceMapTile.instance.SelectTile(SelectedContentManager.CurrentlySelectedPreset);

        ImageUpdateRequired();
    }

    /// <summary>
    /// Sets one tint on all selected presets and raises a single image update.
    /// </summary>
    public static void SetTint(Color val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetTint(val);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// Color.clear marks that no tint has been read yet. Mixed tints give white and an empty
    /// selection gives clear.
    /// </summary>
    public static Color Tint
    {
        get
        {
            bool identical = true;
            Color firstVal = Color.clear;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == Color.clear) firstVal = preset.Tint;
                else if (preset.Tint != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return Color.white;
            else return firstVal;
        }
    }

    /// <summary>
    /// Same flow as SetHue, for opacity.
    /// </summary>
    public static void SetOpacity(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetOpacity(val);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// A mixed selection gives 0.5 and an empty selection gives -1. Note that the value ManipReset
    /// writes is 1, not 0.5.
    /// </summary>
    public static float Opacity
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Opacity;
                else if (preset.Opacity != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0.5f;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records once, then writes opacity 1, brightness, saturation and hue 0.5, and a white tint to
    /// every preset. These are the neutral values the getters fall back to, apart from opacity. A
    /// single image update follows.
    /// </summary>
    public static void ManipReset()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetOpacity(1);
            preset.SetBrightness(0.5f);
            preset.SetSaturation(0.5f);
            preset.SetHue(0.5f);
            preset.SetTint(Color.white);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// Records the action, then sets the same time-of-day flag on each preset.
    /// </summary>
    public static void SetIgnoresTOD(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetIgnoreTimeOfDay(val);
        }
    }

    /// <summary>
    /// True only if every preset ignores time of day. An empty selection gives true.
    /// </summary>
    public static bool IgnoresTOD
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.IgnoreTimeOfDay == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Each preset is mirrored in place, and then TileHolder mirrors the positions of the selected
    /// tiles, so a group keeps its layout mirrored as a whole.
    /// </summary>
    public static void FlipHorizontal()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            // Repeatable presets have their points mirrored through FlipPointsX, and their FlipH
            // flag stays as it is; all other presets invert FlipH.
            if (!(preset is DrasavoTilePresetRepeatable)) preset.SetFlipH(!preset.FlipH); //don't flip picture if it has a repeatable collider
            else if (preset is DrasavoTilePresetRepeatable) (preset as DrasavoTilePresetRepeatable).FlipPointsX();
        }

        // Position mirroring runs after the per-preset flips, for every selection including a
        // single item.
        TileHolder.instance.FlipHorizontalPosition();
    }

    /// <summary>
    /// Only FlipH is checked, so repeatable presets, whose points are mirrored instead, count as
    /// flipped only if their FlipH flag is set.
    /// </summary>
    public static bool FlippedHorizontal
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (!preset.FlipH) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Same steps as FlipHorizontal on the vertical axis: repeatables mirror their points in Y, the
    /// others invert FlipV, then TileHolder mirrors the positions vertically.
    /// </summary>
    public static void FlipVertical()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (!(preset is DrasavoTilePresetRepeatable)) preset.SetFlipV(!preset.FlipV); //don't flip picture if it has a repeatable collider
            else if (preset is DrasavoTilePresetRepeatable) (preset as DrasavoTilePresetRepeatable).FlipPointsY();
        }

        TileHolder.instance.FlipVerticalPosition();
    }

    public static bool FlippedVertical
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (!preset.FlipV) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, switches the chroma key on every preset, and raises a single image
    /// update.
    /// </summary>
    public static void SetChromaKeyEnabled(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetChromaKeyEnabled(val);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// True only if chroma keying is on for every preset. An empty selection gives true.
    /// </summary>
    public static bool ChromaKeyEnabled
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (!preset.ChromaKeyEnabled) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Sets the key colour on every preset, then raises a single image update. The "Chroma Key: Set
    /// Colour" command records the action before opening the prompt.
    /// </summary>
    public static void SetChromaKeyColour(Color c)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetChromaKeyColour(c);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// Color.clear marks that no colour has been read yet. A mixed selection gives black and an
    /// empty selection gives clear.
    /// </summary>
    public static Color ChromaKeyColour
    {
        get
        {
            bool identical = true;
            Color firstVal = Color.clear;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == Color.clear) firstVal = preset.ChromaKeyColour;
                else if (preset.ChromaKeyColour != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return Color.black;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the tolerance on every preset, then raises a single image update. The slider command
    /// records before opening.
    /// </summary>
    public static void SetChromaKeyTolerance(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetChromaKeyTolerance(val);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// A mixed selection gives 0.075, the same value the tolerance slider opens at; an empty
    /// selection gives -1.
    /// </summary>
    public static float ChromaKeyTolerance
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.ChromaKeyTolerance;
                else if (preset.ChromaKeyTolerance != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0.075f;
            else return firstVal;
        }
    }


    /// <summary>
    /// Sets the replacement colour on every preset, then raises a single image update.
    /// </summary>
    public static void SetChromaKeyReplacementColour(Color c)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetChromaKeyReplacementColour(c);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// A mixed selection gives black and an empty selection gives Color.clear.
    /// </summary>
    public static Color ChromaKeyReplacementColour
    {
        get
        {
            bool identical = true;
            Color firstVal = Color.clear;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == Color.clear) firstVal = preset.ChromaKeyReplacementColour;
                else if (preset.ChromaKeyReplacementColour != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return Color.black;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the replacement alpha on every preset, then raises a single image update.
    /// </summary>
    public static void SetChromaKeyReplacementAlpha(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetChromaKeyReplacementAlpha(val);
        }

        ImageUpdateRequired();
    }

    /// <summary>
    /// A mixed selection gives 0.075 and an empty selection gives -1.
    /// </summary>
    public static float ChromaKeyReplacementAlpha
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.ChromaKeyReplacementAlpha;
                else if (preset.ChromaKeyReplacementAlpha != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0.075f;
            else return firstVal;
        }
    }

    /// <summary>
    /// Only text presets are changed, and other types in the selection are skipped. There is no
    /// action record and no image update here.
    /// </summary>
    public static void SetNewText(string text)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetText)
            {
                (preset as DrasavoTilePresetText).SetText(text);
            }
        }
    }

    /// <summary>
    /// Only text presets are read. The empty string marks that no text has been read yet, and mixed
    /// text also returns the empty string, so a caller cannot tell a mixed selection from empty or
    /// missing text.
    /// </summary>
    public static string CurrentText
    {
        get
        {
            bool identical = true;
            string firstText = "";

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetText)
                {
                    if (firstText == "") firstText = (preset as DrasavoTilePresetText).Text;
                    else if ((preset as DrasavoTilePresetText).Text != firstText)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return "";
            else return firstText;
        }
    }

    /// <summary>
    /// Sets the font size on text presets only.
    /// </summary>
    public static void SetTextFontSize(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetText)
            {
                (preset as DrasavoTilePresetText).SetFontSize(val);
            }
        }
    }

    /// <summary>
    /// Only text presets count. A mixed selection gives 24, and a selection with no text presets
    /// gives -1.
    /// </summary>
    public static float TextFontSize
    {
        get
        {
            bool identical = true;
            float firstSize = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetText)
                {
                    if (firstSize == -1) firstSize = (preset as DrasavoTilePresetText).FontSize;
                    else if ((preset as DrasavoTilePresetText).FontSize != firstSize)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 24;
            else return firstSize;
        }
    }

    /// <summary>
    /// Sets the outline flag on text presets only.
    /// </summary>
    public static void SetTextOutline(bool val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetText)
            {
                (preset as DrasavoTilePresetText).SetOutline(val);
            }
        }
    }

    /// <summary>
    /// True only if every text preset has an outline. Selections with no text presets give true.
    /// </summary>
    public static bool TextOutline
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetText)
                {
                    if ((preset as DrasavoTilePresetText).Outline == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Sets the outline width on text presets only.
    /// </summary>
    public static void SetTextOutlineWidth(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetText)
            {
                (preset as DrasavoTilePresetText).SetOutlineWidth(val);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 0.05, and a selection with no text presets gives -1.
    /// </summary>
    public static float TextOutlineWidth
    {
        get
        {
            bool identical = true;
            float firstWidth = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetText)
                {
                    if (firstWidth == -1) firstWidth = (preset as DrasavoTilePresetText).OutlineWidth;
                    else if ((preset as DrasavoTilePresetText).OutlineWidth != firstWidth)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 0.05f;
            else return firstWidth;
        }
    }

    /// <summary>
    /// Sets the outline colour on text presets only.
    /// </summary>
    public static void SetTextOutlineColour(Color c)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetText)
            {
                (preset as DrasavoTilePresetText).SetOutlineColour(c);
            }
        }
    }

    /// <summary>
    /// White is both the start value and the marker for "not read yet", so a white outline is read
    /// again from the next text preset. A mixed selection gives black, and a selection with no text
    /// presets gives white.
    /// </summary>
    public static Color TextOutlineColour
    {
        get
        {
            bool identical = true;
            Color firstCol = Color.white;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetText)
                {
                    if (firstCol == Color.white) firstCol = (preset as DrasavoTilePresetText).OutlineColour;
                    else if ((preset as DrasavoTilePresetText).OutlineColour != firstCol)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return Color.black;
            else return firstCol;
        }
    }

    /// <summary>
    /// Sets bold on text presets only. The italic and underline setters below follow the same
    /// pattern.
    /// </summary>
    public static void SetTextBold(bool val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetText)
            {
                (preset as DrasavoTilePresetText).SetBold(val);
            }
        }
    }


    /// <summary>
    /// True only if every text preset is bold. Selections with no text presets give true. The
    /// italic and underline getters work the same way.
    /// </summary>
    public static bool TextBold
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetText)
                {
                    if ((preset as DrasavoTilePresetText).Bold == false) return false;
                }
            }

            return true;
        }
    }

    public static void SetTextItalic(bool val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetText)
            {
                (preset as DrasavoTilePresetText).SetItalic(val);
            }
        }
    }

    public static bool TextItalic
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetText)
                {
                    if ((preset as DrasavoTilePresetText).Italic == false) return false;
                }
            }

            return true;
        }
    }


    public static void SetTextUnderline(bool val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetText)
            {
                (preset as DrasavoTilePresetText).SetUnderline(val);
            }
        }
    }

    public static bool TextUnderline
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetText)
                {
                    if ((preset as DrasavoTilePresetText).Underline == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Only blur tileable presets take the strength.
    /// </summary>
    public static void SetBlurStrength(float strength)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileableBlur)
            {
                (preset as DrasavoTilePresetTileableBlur).SetBlurStrength(strength);
            }
        }
    }

    /// <summary>
    /// Only blur tileable presets count. A mixed selection gives 1, and a selection with none of
    /// them gives -1.
    /// </summary>
    public static float BlurStrength
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileableBlur)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetTileableBlur).BlurStrength;
                    else if ((preset as DrasavoTilePresetTileableBlur).BlurStrength != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Only tileable presets take a texture scale. There is no record here; the slider command adds
    /// one before opening.
    /// </summary>
    public static void SetTileTexScale(float scale)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetTileScale(scale);
            }
        }
    }

    /// <summary>
    /// Mixed scales among tileable presets give 1, and a selection with none of them gives -1.
    /// </summary>
    public static float TileTexScale
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetTileable).TileScale;
                    else if ((preset as DrasavoTilePresetTileable).TileScale != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Only tileable presets take the texture rotation in degrees; the slider command offers 0 to
    /// 360.
    /// </summary>
    public static void SetTileTexRotation(float rotation)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetTileRotation(rotation);
            }
        }
    }

    /// <summary>
    /// Mixed rotations give 1, and a selection with no tileable presets gives -1.
    /// </summary>
    public static float TileTexRotation
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetTileable).TileRotation;
                    else if ((preset as DrasavoTilePresetTileable).TileRotation != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets only the X part of the texture offset on tileable presets. The Y setter below sets only
    /// the Y part.
    /// </summary>
    public static void SetTileTexOffsetPositionX(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetTileOffsetPositionX(val);
            }
        }
    }

    public static void SetTileTexOffsetPositionY(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetTileOffsetPositionY(val);
            }
        }
    }

    /// <summary>
    /// Reads the X part of TileOffsetPosition across tileable presets. A mixed selection gives 1
    /// and one with none gives -1. TileTexOffsetY below works the same way for Y.
    /// </summary>
    public static float TileTexOffsetX
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetTileable).TileOffsetPosition.x;
                    else if ((preset as DrasavoTilePresetTileable).TileOffsetPosition.x != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    public static float TileTexOffsetY
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetTileable).TileOffsetPosition.y;
                    else if ((preset as DrasavoTilePresetTileable).TileOffsetPosition.y != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Each tileable preset inverts its own Noise flag, so a mixed selection stays mixed.
    /// </summary>
    public static void TileNoiseToggle()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetNoise(!(preset as DrasavoTilePresetTileable).Noise);
            }
        }
    }

    /// <summary>
    /// Records the action, then sets the same noise flag on every tileable preset. The menu
    /// checkmarks are updated by the calling command, not here.
    /// </summary>
    public static void SetTileNoise(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetNoise(val);
            }
        }
    }

    /// <summary>
    /// True only if every tileable preset has noise on. Selections with no tileable presets give
    /// true.
    /// </summary>
    public static bool TileNoiseEnabled
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if ((preset as DrasavoTilePresetTileable).Noise == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, then asks each tileable preset to pick a new random seed through
    /// SetRandomNoiseSeed, so the presets may end with different seeds.
    /// </summary>
    public static void TileNoiseRandomise()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetRandomNoiseSeed();
            }
        }
    }

    /// <summary>
    /// Writes one seed to every tileable preset, without an action record.
    /// </summary>
    public static void SetTileNoiseSeed(int value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetNoiseSeed(value);
            }
        }
    }

    /// <summary>
    /// Writes one noise scale to every tileable preset. The "TerrainNoiseScale" command records
    /// before opening its 0.01 to 1 slider.
    /// </summary>
    public static void SetTileNoiseScale(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetNoiseScale(value);
            }
        }
    }

    /// <summary>
    /// The seed is an int, but it is compared as a float. A mixed selection gives 1, and a
    /// selection with no tileable presets gives -1.
    /// </summary>
    public static float TileNoiseSeed
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetTileable).NoiseSeed;
                    else if ((preset as DrasavoTilePresetTileable).NoiseSeed != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// A mixed noise scale gives 1, and a selection with no tileable presets gives -1.
    /// </summary>
    public static float TileNoiseScale
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetTileable).NoiseScale;
                    else if ((preset as DrasavoTilePresetTileable).NoiseScale != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Writes one noise addition value to every tileable preset, without an action record.
    /// </summary>
    public static void SetTileNoiseAddition(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable)
            {
                (preset as DrasavoTilePresetTileable).SetNoiseAddition(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and a selection with no tileable presets gives -1.
    /// </summary>
    public static float TileNoiseAddition
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetTileable).NoiseAddition;
                    else if ((preset as DrasavoTilePresetTileable).NoiseAddition != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then sets the world-space texture flag on repeatable presets only.
    /// </summary>
    public static void SetLineWorldspaceTexture(bool value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).SetWorldSpaceTexture(value);
            }
        }

        // Both menu items are set from one value, so exactly one of "On" and "Off" is ticked
        // afterwards.
        RightClickButton2.SetCheckmarkState("Manipulation: LineAltTextureOn", value);
        RightClickButton2.SetCheckmarkState("Manipulation: LineAltTextureOff", !value);
    }

    /// <summary>
    /// True only if every repeatable preset uses a world-space texture. Selections with no
    /// repeatable presets give true. IsWorldSpaceTexture further down computes the same value.
    /// </summary>
    public static bool LineWorldspaceTexture
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if ((preset as DrasavoTilePresetRepeatable).WorldSpaceTexture == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Takes the width in slider units and stores it multiplied by 2.56, so an entry of 2 is stored
    /// as 5.12. Only repeatable presets are changed.
    /// </summary>
    public static void SetLineWidth(float value)
    {
        value *= 2.56f; //converted to unity units

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).SetWidth(value);
            }
        }
    }

    /// <summary>
    /// Returns the stored width, already multiplied by 2.56, without dividing back. A mixed
    /// selection gives 1, and a selection with no repeatable presets gives -1.
    /// </summary>
    public static float LineWidth
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetRepeatable).Width;
                    else if ((preset as DrasavoTilePresetRepeatable).Width != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Asks each repeatable preset to rebuild its shape through ShapeAlterRequired.
    /// AddLinePointAtCursor calls this after inserting a point.
    /// </summary>
    public static void SetLinePoints()
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                ((DrasavoTilePresetRepeatable)preset).ShapeAlterRequired();
            }
        }
    }

    /// <summary>
    /// Sets the start taper on repeatable presets; the slider command shows it as a 0 to 1
    /// fraction.
    /// </summary>
    public static void SetLineStartTaper(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).SetStartTaper(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and a selection with no repeatable presets gives -1. The slider
    /// itself is seeded from LineStartTaper, which reads only the first repeatable preset.
    /// </summary>
    public static float LineTaperStart
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetRepeatable).StartTaper;
                    else if ((preset as DrasavoTilePresetRepeatable).StartTaper != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the end taper on repeatable presets only.
    /// </summary>
    public static void SetLineEndTaper(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).SetEndTaper(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and a selection with no repeatable presets gives -1.
    /// </summary>
    public static float LineTaperEnd
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetRepeatable).EndTaper;
                    else if ((preset as DrasavoTilePresetRepeatable).EndTaper != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the texture scroll position on repeatable presets only, with no action record.
    /// </summary>
    public static void SetLineScrollPos(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).SetScrollPosition(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and a selection with no repeatable presets gives -1.
    /// </summary>
    public static float LineScrollPosition
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetRepeatable).ScrollPosition;
                    else if ((preset as DrasavoTilePresetRepeatable).ScrollPosition != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then sets the fade-out flag on repeatable presets.
    /// </summary>
    public static void SetLineFadeout(bool value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).SetFadeLine(value);
            }
        }
    }

    /// <summary>
    /// True only if every repeatable preset fades out. Selections with none give true.
    /// </summary>
    public static bool LineFadeOut
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if ((preset as DrasavoTilePresetRepeatable).FadeLineOut == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, then sets the fade direction flag on repeatable presets.
    /// </summary>
    public static void SetLineFadeDirectionFlipped(bool value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).SetFadeLineDirectionFlipped(value);
            }
        }
    }

    /// <summary>
    /// True only if every repeatable preset has its fade direction flipped. Selections with none
    /// give true.
    /// </summary>
    public static bool LineFadeFlipped
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if ((preset as DrasavoTilePresetRepeatable).FadeLineDirectionFlipped == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Sets the fade start point on repeatable presets only, with no action record.
    /// </summary>
    public static void SetLineFadeStartPosition(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).SetFadeStartPoint(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and a selection with no repeatable presets gives -1.
    /// </summary>
    public static float LineFadeStartPoint
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetRepeatable).FadeStartPoint;
                    else if ((preset as DrasavoTilePresetRepeatable).FadeStartPoint != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then reverses the point order of each repeatable preset, so each line's
    /// start and end swap.
    /// </summary>
    public static void FlipLinePoints()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetRepeatable)
            {
                (preset as DrasavoTilePresetRepeatable).ReversePoints();
            }
        }
    }

    /// <summary>
    /// Inserts one point into a single selected polygon line, at the spot on the line nearest the
    /// mouse. Each failed check shows a short prompt and returns before anything is recorded or
    /// changed.
    /// </summary>
    public static void AddLinePointAtCursor()
    {
        if (SelectedContentManager.LineSelected == false)
        {
            PromptManager.TempPrompt("Must have a line selected");
            return;
        }

        // The count must be exactly one, because the code below takes SelectedTiles[0] as the
        // line.
        if (SelectedContentManager.NoOfSelectedContent != 1)
        {
            PromptManager.TempPrompt("Must have only one asset selected");
            return;
        }

        MapObjectUpgrade selected = TileHolder.instance.SelectedTiles[0];

        // Only lines placed with the Polygon brush type accept inserted points.
        if (selected.MyTile._brushType != MapOptions.PlacementType.Polygon)
        {
            PromptManager.TempPrompt("This can only be done with a polygon line");
            return;
        }

        // The mouse must be over the same clickable object as the selected line, so the insertion
        // lands on that line.
        if (MapRaycast.ObjectUnderMouse(CameraManagement.MouseOnCamera) != selected.GetComponent<MapClickableObject>())
        {
            PromptManager.TempPrompt("Mouse must be over the selected line");
            return;
        }

        // The mouse is converted to the line's local space, the space its stored points use, so
        // rotation, scale and position of the object are taken into account.
        Vector2 localMousePos = selected.transform.InverseTransformPoint(MapRaycast.ScreenToWorldPoint(InputManager.MousePosition, CameraManagement.MouseOnCamera));

        // The record covers only this one object, and it is added only after every check has
        // passed.
        MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] { selected }));

        // NextPointAtPosition gives the index the new point takes. The segment used is between
        // that point and the one before it, so the code expects an index of at least 1.
        int nextPoint = (selected.MyTile.TileInfo as DrasavoTilePresetRepeatable).NextPointAtPosition(localMousePos);

        // The mouse position is passed with the two neighbouring points to
        // MathUtilities.GetPointOnLine, and its result is inserted rather than the raw mouse
        // position.
        Vector2 closestPointOnLine = MathUtilities.GetPointOnLine(localMousePos, (selected.MyTile.TileInfo as DrasavoTilePresetRepeatable).Points[nextPoint - 1].ToVector2(), 
            (selected.MyTile.TileInfo as DrasavoTilePresetRepeatable).Points[nextPoint].ToVector2());

        Debug.Log("Adding repeatable point: " + localMousePos);
        (selected.MyTile.TileInfo as DrasavoTilePresetRepeatable).AddPoint(new SVector2(closestPointOnLine), nextPoint);

        // The shape rebuild runs after the point is added, so the new point shows at once.
        SetLinePoints();
    }

    /// <summary>
    /// Gives the same result as LineWorldspaceTexture: true unless a repeatable preset has the
    /// world-space texture off.
    /// </summary>
    public static bool IsWorldSpaceTexture
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable)
                {
                    if ((preset as DrasavoTilePresetRepeatable).WorldSpaceTexture == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Gives the same result as TileNoiseEnabled: true unless a tileable preset has noise off.
    /// </summary>
    public static bool IsTileNoise
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetTileable)
                {
                    if ((preset as DrasavoTilePresetTileable).Noise == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Returns the start taper of the first repeatable preset in selection order, not a combined
    /// value. A selection with no repeatable presets gives 0.
    /// </summary>
    public static float LineStartTaper
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable) return (preset as DrasavoTilePresetRepeatable).StartTaper;
            }

            return 0;
        }
    }

    /// <summary>
    /// Returns the end taper of the first repeatable preset in selection order, or 0 when there is
    /// none.
    /// </summary>
    public static float LineEndTaper
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetRepeatable) return (preset as DrasavoTilePresetRepeatable).EndTaper;
            }

            return 0;
        }
    }

    /// <summary>
    /// Records a MapActionLayering, which layer moves use instead of MapActionPreset.
    /// </summary>
    public static void MoveUpOneLayer()
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        // OrderByDescending reads the whole sequence before the first item is returned, so the
        // visiting order, highest SortingOrder first, is fixed even though each move changes the
        // SortingOrder values.
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent.OrderByDescending(x => x.SortingOrder))
        {
            MapLayerManagerUpgrade.MoveUpOneLayer(preset);
        }
    }

    /// <summary>
    /// Moves down from the lowest SortingOrder first, the mirror of MoveUpOneLayer. The order is
    /// fixed before any move.
    /// </summary>
    public static void MoveDownOneLayer()
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent.OrderBy(x => x.SortingOrder))
        {
            MapLayerManagerUpgrade.MoveDownOneLayer(preset);
        }
    }

    /// <summary>
    /// Visits items from lowest to highest SortingOrder, so the last one moved to the top is the
    /// one that was highest before.
    /// </summary>
    public static void MoveToTop()
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent.OrderBy(x => x.SortingOrder))
        {
            MapLayerManagerUpgrade.MoveToTop(preset);
        }
    }

    /// <summary>
    /// Reorders SelectedContentManager's list by descending layer before the moves, then by
    /// ascending layer after them, so its order matches the new layers.
    /// </summary>
    public static void MoveToBottom()
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        SelectedContentManager.OrderSelectedByDescendingLayer();

        // Visits from highest to lowest, so the item that was lowest is moved to the bottom last.
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent.OrderByDescending(x => x.SortingOrder))
        {
            MapLayerManagerUpgrade.MoveToBottom(preset);
        }

        SelectedContentManager.OrderSelectedByAscendingLayer();
    }

    /// <summary>
    /// Records the action, moves every selected preset up one map level, then raises the active map
    /// level by one.
    /// </summary>
    public static void MoveUpOneLevel()
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        List<DrasavoTilePresetBase> selectedContent = SelectedContentManager.AllSelectedContent.OrderByDescending(x => x.SortingOrder).ToList();

        // The list is sorted high to low and walked backwards, so presets move from lowest
        // SortingOrder to highest.
        for (int i = selectedContent.Count - 1; i >= 0; i--)
        {
            MapLayerManagerUpgrade.MoveUpOneLevel(selectedContent[i]);
        }

        // The view level changes once after all moves, not once per preset.
        MapOptions.SetMapLevel(MapOptions.mapLevel + 1);
    }

    /// <summary>
    /// Same steps as MoveUpOneLevel, moving down and then lowering the active map level by one.
    /// </summary>
    public static void MoveDownOneLevel()
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        List<DrasavoTilePresetBase> selectedContent = SelectedContentManager.AllSelectedContent.OrderByDescending(x => x.SortingOrder).ToList();

        for (int i = selectedContent.Count - 1; i >= 0; i--)
        {
            MapLayerManagerUpgrade.MoveDownOneLevel(selectedContent[i]);
        }

        MapOptions.SetMapLevel(MapOptions.mapLevel - 1);
    }

    /// <summary>
    /// Only presets currently on the terrain layer are moved, so presets already on the object
    /// layer are left as they are.
    /// </summary>
    public static void MoveToObjectLayer()
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent.OrderBy(x => x.SortingOrder))
        {
            if (preset.OnTerrainLayer == true)
            {
                // The preset is removed from its level first, then the flag is changed, then it is
                // added back with the new flag, so its level stores it under the right layer.
                MapLayerManagerUpgrade.GetLevel(preset.MapLevel).RemoveContent(preset, true);
                preset.SetOnTerrainLayer(false);
                MapLayerManagerUpgrade.GetLevel(preset.MapLevel).AddNewContent(preset, preset.OnTerrainLayer);
            }
        }

        // Both checkmarks are set after the loop, even when no preset needed moving.
        RightClickButton2.SetCheckmarkState("Layering: Terrain Layer", false);
        RightClickButton2.SetCheckmarkState("Layering: Object Layer", true);
    }

    /// <summary>
    /// The reverse of MoveToObjectLayer: object-layer presets are removed, marked as terrain and
    /// added back to their level.
    /// </summary>
    public static void MoveToTerrainLayer()
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent.OrderBy(x => x.SortingOrder))
        {
            if (preset.OnTerrainLayer == false)
            {
                MapLayerManagerUpgrade.GetLevel(preset.MapLevel).RemoveContent(preset, true);
                preset.SetOnTerrainLayer(true);
                MapLayerManagerUpgrade.GetLevel(preset.MapLevel).AddNewContent(preset, preset.OnTerrainLayer);
            }
        }

        RightClickButton2.SetCheckmarkState("Layering: Terrain Layer", true);
        RightClickButton2.SetCheckmarkState("Layering: Object Layer", false);
    }

    /// <summary>
    /// Hands the choice of a reference object to PlaceMapTile; true places the selection above it.
    /// </summary>
    public static void MoveAboveObject()
    {
        PlaceMapTile.instance.LayerPlacement(true);
    }

    public static void MoveBelowObject()
    {
        PlaceMapTile.instance.LayerPlacement(false);
    }

    /// <summary>
    /// The record is added before the input is checked. An empty or non-numeric entry therefore
    /// adds a record but moves nothing, and "12" moves every selected item to layer 12.
    /// </summary>
    public static void SetLayerNumberDirectly(string value)
    {
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        if (string.IsNullOrEmpty(value)) return;

        if (int.TryParse(value, out int newLayerID) == false) return;

        // The selection list is put in descending layer order before the moves and in ascending
        // order afterwards, as in MoveToBottom.
        SelectedContentManager.OrderSelectedByDescendingLayer();

        foreach (DrasavoTilePresetBase selected in SelectedContentManager.AllSelectedContent)
        {
            MapLayerManagerUpgrade.MoveToSetLayer(selected, newLayerID);
        }

        SelectedContentManager.OrderSelectedByAscendingLayer();
    }

    /// <summary>
    /// True only if every preset is on the terrain layer. An empty selection gives true, and so
    /// does AllOnObjectLayer below, so both can be true at once.
    /// </summary>
    public static bool AllOnTerrainLayer
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (!preset.OnTerrainLayer) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// True only if no selected preset is on the terrain layer.
    /// </summary>
    public static bool AllOnObjectLayer
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.OnTerrainLayer) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Reads the first selected item, so it needs a non-empty selection.
    /// </summary>
    public static int MapLevelOfSelected
    {
        get
        {
            return SelectedContentManager.AllSelectedContent[0].MapLevel;
        }
    }

    /// <summary>
    /// int.MinValue marks that no level has been read yet, which lets level 0 and negative levels
    /// count as real values. An empty selection gives true.
    /// </summary>
    public static bool AllOnSameLevel
    {
        get
        {
            int firstLevel = int.MinValue;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstLevel == int.MinValue) firstLevel = preset.MapLevel;

                if (preset.MapLevel != firstLevel) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Gives the sorting order only when exactly one item is selected, and 0 otherwise.
    /// </summary>
    public static int LayerID
    {
        get
        {
            if (SelectedContentManager.NoOfSelectedContent != 1) return 0;

            return SelectedContentManager.AllSelectedContent[0].SortingOrder;
        }
    }

    /// <summary>
    /// Collects the distinct map levels of the selected tiles and reports one map change per level,
    /// all using TileHolder's trueMiddle and totalObjectRadius. Tiles on levels 0, 0 and 1 give two
    /// calls.
    /// </summary>
    public static void CallMapChange()
    {
        List<int> processedLevels = new List<int>();

        foreach (MapObjectUpgrade mo in TileHolder.instance.SelectedTiles)
        {
            if (processedLevels.Contains(mo.MyTile.TileInfo.MapLevel) == false)
            {
                processedLevels.Add(mo.MyTile.TileInfo.MapLevel);
            }
        }
        foreach(int level in processedLevels)
        {
            MapManagerUpgrade.MapChanged(TileHolder.instance.trueMiddle, TileHolder.instance.totalObjectRadius, level);
        }
    }

    /// <summary>
    /// Sets the collider mode, then marks collider and lighting for update on each preset, then
    /// reports the map change once for all levels involved.
    /// </summary>
    public static void SetColliderMode(int val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Blocking.SetColliderMode(val);
            preset.ColliderUpdateRequired();
            preset.LightingUpdateRequired();
        }

        CallMapChange();
    }

    /// <summary>
    /// A mixed collider mode gives 0, and an empty selection gives -1.
    /// </summary>
    public static int ColliderMode
    {
        get
        {
            bool identical = true;
            int firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Blocking.ColliderMode;
                else if (preset.Blocking.ColliderMode != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, sets blocking and marks lighting for update on each preset, then calls
    /// CallMapChange once.
    /// </summary>
    public static void SetBlockingEnabled(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetBlockingEnabled(val);
            preset.LightingUpdateRequired();
        }

        CallMapChange();
    }

    /// <summary>
    /// A preset in the Tangible collider mode counts as not enabled even when BlockingEnabled is
    /// on. An empty selection gives true.
    /// </summary>
    public static bool BlockingEnabled
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Blocking.BlockingEnabled == false || preset.Blocking.ColliderMode == MapOptions.ColliderMode.Tangible) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Presets named exactly "Barrier" also need a renderer update when the toggleable state
    /// changes.
    /// </summary>
    public static void SetBlockingToggleable(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Blocking.SetToggleable(val);
            if (preset.PresetName == "Barrier")
            {
                preset.RendererUpdateRequired();
            }
        }

        CallMapChange();
    }

    /// <summary>
    /// True only if every preset's blocking is toggleable. An empty selection gives true.
    /// </summary>
    public static bool BlockingToggleable
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Blocking.Toggleable == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, sets one-way blocking on every preset, then calls CallMapChange once.
    /// </summary>
    public static void SetBlockingOneWay(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Blocking.SetOneWayBlocking(val);
        }

        CallMapChange();
    }

    /// <summary>
    /// True only if every preset blocks one way. An empty selection gives true.
    /// </summary>
    public static bool BlockingOneWay
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Blocking.OneWay == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, sets the one-way direction flag on every preset, then calls
    /// CallMapChange once.
    /// </summary>
    public static void SetBlockingOneWayDirection(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Blocking.SetOneWayDirection(val);
        }

        CallMapChange();
    }

    /// <summary>
    /// True only if every preset's OneWayDirection is true.
    /// </summary>
    public static bool BlockingOneWayDirection
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Blocking.OneWayDirection == false) return false;
            }

            return true;
        }
    }

    
    /// <summary>
    /// Light blocking changes lighting, so each preset is marked for a lighting update, and exact
    /// "Barrier" presets also redraw. One map change follows the loop.
    /// </summary>
    public static void SetBlocksLight(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Blocking.SetLightBlocking(val);
            preset.LightingUpdateRequired();
            if (preset.PresetName == "Barrier")
            {
                preset.RendererUpdateRequired();
            }
        }

        CallMapChange();
    }

    /// <summary>
    /// Reads UILight, the blocking value shown in the interface, and is true only if it is set on
    /// every preset.
    /// </summary>
    public static bool BlocksLight
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Blocking.UILight == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Same flow as SetBlocksLight, for vision blocking.
    /// </summary>
    public static void SetBlocksVision(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Blocking.SetVisionBlocking(val);
            preset.LightingUpdateRequired();
            if (preset.PresetName == "Barrier")
            {
                preset.RendererUpdateRequired();
            }
        }

        CallMapChange();
    }

    /// <summary>
    /// True only if UIVision is set on every preset.
    /// </summary>
    public static bool BlocksVision
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Blocking.UIVision == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Sets sound blocking and marks lighting for update on each preset. Unlike the light and
    /// vision setters, this one gives barriers no renderer update.
    /// </summary>
    public static void SetBlocksSound(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Blocking.SetSoundBlocking(val);
            preset.LightingUpdateRequired();
        }

        CallMapChange();
    }

    /// <summary>
    /// True only if UISound is set on every preset.
    /// </summary>
    public static bool BlocksSound
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Blocking.UISound == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Same flow as SetBlocksLight, for movement blocking, including the "Barrier" renderer update.
    /// </summary>
    public static void SetBlocksMovement(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Blocking.SetMovementBlocking(val);
            preset.LightingUpdateRequired();
            if (preset.PresetName == "Barrier")
            {
                preset.RendererUpdateRequired();
            }
        }

        CallMapChange();
    }

    /// <summary>
    /// True only if UIMovement is set on every preset.
    /// </summary>
    public static bool BlocksMovement
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Blocking.UIMovement == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, then switches the drop shadow on or off for every preset.
    /// </summary>
    public static void SetDropShadowEnabled(bool dropShadowOn)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetDropShadow(dropShadowOn);
        }
    }

    /// <summary>
    /// True only if every preset has a drop shadow. DropShadowOn further down computes the same
    /// value.
    /// </summary>
    public static bool HasDropShadow
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.HasDropShadow == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Writes the flag straight into DropShadowProperties and then asks each preset to update its
    /// drop shadow.
    /// </summary>
    public static void SetDropShadowSizeUsesMapDefault(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._shadowSizeUsesMapDefault = val;
            preset.UpdateDropshadow();
        }
    }

    /// <summary>
    /// True only if every preset takes its shadow size from the map default.
    /// </summary>
    public static bool DropShadowSizeUsesMapDefault
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (!preset.DropShadowProperties._shadowSizeUsesMapDefault) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// The shadow vector is refreshed before the drop shadow update, so the update uses the new
    /// size. There is no action record here.
    /// </summary>
    public static void SetDropShadowSize(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._shadowSize = val;
            preset.DropShadowProperties.RefreshDropShadowVector();
            preset.UpdateDropshadow();
        }
    }

    /// <summary>
    /// Reads ShadowSizeUI, the value shown in the interface. A mixed selection gives 1, and an
    /// empty selection gives -1.
    /// </summary>
    public static float DropShadowSize
    {
        get
        {
            bool identical = true;
            float firstval = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstval == -1) firstval = preset.DropShadowProperties.ShadowSizeUI;
                else if (preset.DropShadowProperties.ShadowSizeUI != firstval)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 1f;
            else return firstval;
        }
    }

    /// <summary>
    /// Records the action, writes the flag, then updates each drop shadow.
    /// </summary>
    public static void SetDropShadowStrengthUsesMapDefault(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._shadowStrengthUsesMapDefault = val;
            preset.UpdateDropshadow();
        }
    }

    public static bool DropShadowStrengthUsesMapDefault
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (!preset.DropShadowProperties._shadowStrengthUsesMapDefault) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Strength does not feed the shadow vector, so only UpdateDropshadow follows the write.
    /// </summary>
    public static void SetDropShadowStrength(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._shadowStrength = val;
            preset.UpdateDropshadow();
        }
    }

    /// <summary>
    /// Reads ShadowStrengthUI. A mixed selection gives 1, and an empty selection gives -1.
    /// </summary>
    public static float DropShadowStrength
    {
        get
        {
            bool identical = true;
            float firstval = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstval == -1) firstval = preset.DropShadowProperties.ShadowStrengthUI;
                else if (preset.DropShadowProperties.ShadowStrengthUI != firstval)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 1f;
            else return firstval;
        }
    }

    /// <summary>
    /// Switching the distance source can change the offset, so the vector is refreshed before the
    /// update.
    /// </summary>
    public static void SetDropShadowDistanceUsesMapDefault(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._shadowDistanceUsesMapDefault = val;
            preset.DropShadowProperties.RefreshDropShadowVector();
            preset.UpdateDropshadow();
        }
    }

    public static bool DropShadowDistanceUsesMapDefault
    {
        get
        {
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(!preset.DropShadowProperties._shadowDistanceUsesMapDefault) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Writes the distance, refreshes the vector, then updates the shadow. There is no action
    /// record.
    /// </summary>
    public static void SetDropShadowDistance(float val)
    {
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._shadowDistance = val;
            preset.DropShadowProperties.RefreshDropShadowVector();
            preset.UpdateDropshadow();
        }
    }

    /// <summary>
    /// Reads ShadowDistanceUI. A mixed selection gives 1, and an empty selection gives -1.
    /// </summary>
    public static float DropShadowDistance
    {
        get
        {
            bool identical = true;
            float firstval = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstval == -1) firstval = preset.DropShadowProperties.ShadowDistanceUI;
                else if (preset.DropShadowProperties.ShadowDistanceUI != firstval)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 1f;
            else return firstval;
        }
    }

    /// <summary>
    /// Records the action, switches the direction source, refreshes the vector, then updates the
    /// shadow.
    /// </summary>
    public static void SetDropShadowDirectionUsesMapDefault(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._shadowDirectionUsesMapDefault = val;
            preset.DropShadowProperties.RefreshDropShadowVector();
            preset.UpdateDropshadow();
        }
    }

    public static bool DropShadowDirectionUsesMapDefault
    {
        get
        {
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(!preset.DropShadowProperties._shadowDirectionUsesMapDefault) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Writes an integer direction, refreshes the vector, then updates each shadow.
    /// </summary>
    public static void SetDropShadowDirection(int val)
    {
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._shadowDirection = val;
            preset.DropShadowProperties.RefreshDropShadowVector();
            preset.UpdateDropshadow();
        }
    }

    /// <summary>
    /// Reads ShadowDirectionUI. A mixed selection gives 1, and an empty selection gives -1.
    /// </summary>
    public static int DropShadowDirection
    {
        get
        {
            bool identical = true;
            int firstval = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstval == -1) firstval = preset.DropShadowProperties.ShadowDirectionUI;
                else if (preset.DropShadowProperties.ShadowDirectionUI != firstval)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 1;
            else return firstval;
        }
    }

    /// <summary>
    /// Records the action, switches the follow-sun source, refreshes the vector, then updates the
    /// shadow.
    /// </summary>
    public static void SetDropShadowFollowSunUsesMapDefault(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._followsSunUsesMapDefault = val;
            preset.DropShadowProperties.RefreshDropShadowVector();
            preset.UpdateDropshadow();
        }
    }

    public static bool DropShadowFollowSunUsesMapDefault
    {
        get
        {
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(!preset.DropShadowProperties._followsSunUsesMapDefault) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, sets _dropShadowsFollowSun, then refreshes the vector and updates the
    /// shadow.
    /// </summary>
    public static void SetDropShadowFollowsSun(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.DropShadowProperties._dropShadowsFollowSun = val;
            preset.DropShadowProperties.RefreshDropShadowVector();
            preset.UpdateDropshadow();
        }
    }

    /// <summary>
    /// Reads FollowsSunUI, so the result reflects what the interface shows for each preset.
    /// </summary>
    public static bool DropShadowFollowsSun
    {
        get
        {
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(!preset.DropShadowProperties.FollowsSunUI) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action and notifies each light of the change. CallMapChange then refreshes every
    /// affected level, and the two fog checkmarks are set as an exclusive pair.
    /// </summary>
    public static void SetLightThroughFog(bool lightThroughFog)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetLightThroughFog(lightThroughFog);
            preset.LightProperties.LightUpdated();
        }

        CallMapChange();

        RightClickButton2.SetCheckmarkState("Lighting: Show Through Fog", lightThroughFog);
        RightClickButton2.SetCheckmarkState("Lighting: Don't Show Through Fog", !lightThroughFog);
    }

    /// <summary>
    /// True only if every preset shows light through fog. LightThroughFogOn further down computes
    /// the same value.
    /// </summary>
    public static bool LightThroughFog
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.LightThroughFog == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Takes inches as typed, multiplies by 1.125, then converts inches to Unity units, the inverse
    /// of the prompt's display. The action is recorded by the "Lighting: Radius" command, not here.
    /// </summary>
    public static void SetLightRadius(string radius)
    {
        // An empty entry leaves every radius unchanged. Text that is not a number sets every
        // radius to 0.
        if (string.IsNullOrEmpty(radius)) return;

        float radiusVal = 0;

        if(!string.IsNullOrEmpty(radius))
        {
            if (float.TryParse(radius, out radiusVal) == false) radiusVal = 0;
            radiusVal *= 1.125f;
            radiusVal = UnitConversion.ConvertDistanceUnit(radiusVal, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
        }
        
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetLightRadius(radiusVal);
            preset.LightProperties.LightUpdated();
        }
    }

    /// <summary>
    /// Reads LightRadiusSquares, not the Unity-unit LightRadius that the prompt uses. A mixed
    /// selection gives 5, and an empty selection gives -1.
    /// </summary>
    public static float LightRadius
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.LightRadiusSquares;
                else if (preset.LightRadiusSquares != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 5;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the field of view on every preset, with no record or map refresh.
    /// </summary>
    public static void SetLightFOV(int fov)
    {
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetLightFOV(fov);
        }
    }

    /// <summary>
    /// A mixed selection gives a full circle, 360, and an empty selection gives -1.
    /// </summary>
    public static int LightFOV
    {
        get
        {
            bool identical = true;
            int firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.LightProperties.FOV;
                else if (preset.LightProperties.FOV != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 360;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets an integer light direction on every preset, with no record.
    /// </summary>
    public static void SetLightDirection(int dir)
    {
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.SetLightDirection(dir);
        }
    }

    /// <summary>
    /// A mixed selection gives 0, and an empty selection gives -1.
    /// </summary>
    public static int LightDirection
    {
        get
        {
            bool identical = true;
            int firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.LightProperties.LightDirection;
                else if (preset.LightProperties.LightDirection != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets intensity through LightProperties, with no record.
    /// </summary>
    public static void SetLightIntensity(float intensity)
    {
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.LightProperties.SetLightIntensity(intensity);
        }
    }

    /// <summary>
    /// Reads the raw _lightIntensity. A mixed selection gives 1, and an empty selection gives -1.
    /// </summary>
    public static float LightIntensity
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.LightProperties._lightIntensity;
                else if (preset.LightProperties._lightIntensity != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 1f;
            else return firstVal;
        }
    }
    
    /// <summary>
    /// Tileable and repeatable presets are skipped, so lines and tiled areas never gain or lose a
    /// light here. After the loop the exclusive On and Off checkmarks are set, overlays are
    /// refreshed, and TileHolder re-checks lighting.
    /// </summary>
    public static void SetLightEnabled(bool lightOn)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetTileable == false && preset is DrasavoTilePresetRepeatable == false) preset.SetHasLight(lightOn);
        }

        if(lightOn)
        {
            RightClickButton2.SetCheckmarkState("Lighting: Light On", true);
            RightClickButton2.SetCheckmarkState("Lighting: Light Off", false);
        }
        else
        {
            RightClickButton2.SetCheckmarkState("Lighting: Light On", false);
            RightClickButton2.SetCheckmarkState("Lighting: Light Off", true);
        }

        OverlayManager.instance.RefreshOverlays();
        TileHolder.instance.LightUpdateTest();
    }

    /// <summary>
    /// True only if every preset has a light. An empty selection gives true. LightIsOn further down
    /// computes the same value.
    /// </summary>
    public static bool LightEnabled
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.HasLight == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Sets the light colour through LightProperties, with no record. The "Lighting: Colour"
    /// command records before opening its prompt.
    /// </summary>
    public static void SetLightColour(Color c)
    {
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.LightProperties.SetLightColor(c);
        }
    }

    /// <summary>
    /// Color.clear marks that no colour has been read yet. A mixed selection gives white, and an
    /// empty selection gives clear.
    /// </summary>
    public static Color LightColour
    {
        get
        {
            bool identical = true;
            Color firstCol = Color.clear;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstCol == Color.clear) firstCol = preset.LightColor;
                else if (preset.LightColor != firstCol)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return Color.white;
            else return firstCol;
        }
    }

    /// <summary>
    /// Sets flicker and marks lighting for update, then sets the pair of flicker checkmarks so only
    /// one is ticked.
    /// </summary>
    public static void SetLightFlicker(bool flicker)
    {
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.LightProperties.SetFlicker(flicker);
            preset.LightingUpdateRequired();
        }

        RightClickButton2.SetCheckmarkState("Effect: LightingFlickerOn", flicker);
        RightClickButton2.SetCheckmarkState("Effect: LightingFlickerOff", !flicker);
    }

    /// <summary>
    /// Records the action, switches darkness on each light, and sets the exclusive Emit Darkness
    /// and Emit Light checkmarks.
    /// </summary>
    public static void SetLightEmitsDarkness(bool darkness)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.LightProperties.SetDarkness(darkness);
        }

        RightClickButton2.SetCheckmarkState("Lighting: Emit Darkness", darkness);
        RightClickButton2.SetCheckmarkState("Lighting: Emit Light", !darkness);
    }

    /// <summary>
    /// True only if every preset emits darkness. An empty selection gives true.
    /// </summary>
    public static bool LightEmitsDarkness
    {
        get
        {
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.LightProperties._darkness == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, sets the quality on every light, then ticks only the checkmark whose
    /// number matches, from 0 (global) to 4 (low).
    /// </summary>
    public static void SetLightQualityLevel(int value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.LightProperties.SetQuality(value);
        }

        RightClickButton2.SetCheckmarkState("Lighting: Global Quality", value == 0);
        RightClickButton2.SetCheckmarkState("Lighting: Ultra Quality", value == 1);
        RightClickButton2.SetCheckmarkState("Lighting: High Quality", value == 2);
        RightClickButton2.SetCheckmarkState("Lighting: Medium Quality", value == 3);
        RightClickButton2.SetCheckmarkState("Lighting: Low Quality", value == 4);
    }

    /// <summary>
    /// A mixed selection gives 0, and an empty selection gives -1. LightQuality further down
    /// instead reports only the first preset.
    /// </summary>
    public static int LightQualityLevel
    {
        get
        {
            bool identical = true;
            int firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.LightProperties._qualitySetting;
                else if (preset.LightProperties._qualitySetting != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, sets whether lights update, and sets the exclusive Dynamic and Static
    /// checkmarks.
    /// </summary>
    public static void SetLightUpdates(bool value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.LightProperties.SetLightUpdates(value);
        }

        RightClickButton2.SetCheckmarkState("Lighting: Light Dynamic", value);
        RightClickButton2.SetCheckmarkState("Lighting: Light Static", !value);
    }

    /// <summary>
    /// True only if every preset's light updates. An empty selection gives true.
    /// </summary>
    public static bool LightUpdates
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.LightProperties._lightUpdates == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Used by the light toggle command: true only if every preset has a light.
    /// </summary>
    public static bool LightIsOn
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.HasLight == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Unlike most flags here, this is true when any one preset flickers, and false for an empty
    /// selection.
    /// </summary>
    public static bool LightisFlickering
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.LightProperties._flicker == true) return true;
            }

            return false;
        }
    }

    /// <summary>
    /// True only if every preset's Blocking.BlocksAnything is set. The light-blocking toggle
    /// command reads this.
    /// </summary>
    public static bool ShadowsOn
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (!preset.Blocking.BlocksAnything) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Gives the same result as HasDropShadow.
    /// </summary>
    public static bool DropShadowOn
    {
        get
        {
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(!preset.HasDropShadow) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Gives the same result as LightThroughFog; the toggle command reads this one.
    /// </summary>
    public static bool LightThroughFogOn
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.LightThroughFog == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Returns the quality of the first selected preset without comparing the others, or 0 when
    /// nothing is selected.
    /// </summary>
    public static int LightQuality
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                return preset.LightProperties._qualitySetting;
            }
            return 0;
        }
    }

    /// <summary>
    /// Records the action, then sets playing and triggers an update on presets in the Animated
    /// category only.
    /// </summary>
    public static void SetAnimationPlay(bool play)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        { 
            if(preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                preset.Animation._playing = play;
                preset.Animation.TriggerUpdate();
            }
        }
    }

    /// <summary>
    /// Only animated presets count. It is true only if every one of them plays, and true when there
    /// are none.
    /// </summary>
    public static bool AnimationPlaying
    {
        get
        {
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    if (preset.Animation._playing == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Looping is stored inverted: loop on sets _triggered to false, and loop off sets it to true.
    /// </summary>
    public static void SetAnimationLoop(bool loop)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if(preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                preset.Animation._triggered = !loop;
                preset.Animation.TriggerUpdate();
            }
        }
    }

    /// <summary>
    /// True only if every animated preset has _triggered set, which means loop off.
    /// </summary>
    public static bool AnimationTriggered
    {
        get
        {
            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    if (preset.Animation._triggered == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Writes the framerate straight into each animated preset and triggers an update. The command
    /// records before opening the slider.
    /// </summary>
    public static void SetAnimationFramerate(float value)
    {
        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if(preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                preset.Animation._framesPerSecond = value;
                preset.Animation.TriggerUpdate();
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 30, and one with no animated presets gives -1.
    /// </summary>
    public static float AnimationFramerate
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    if (firstVal == -1) firstVal = preset.Animation._framesPerSecond;
                    else if (preset.Animation._framesPerSecond != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 30;
            else return firstVal;
        }
    }

    /// <summary>
    /// Acts only when exactly one item is selected. It pauses playback, then turns the 1-based
    /// slider value into a 0-based index: 5 becomes frame 4, and values below 1 become 0.
    /// </summary>
    public static void SetAnimationFrameDirectly(float val)
    {
        if(SelectedContentManager.NoOfSelectedContent == 1) //only want to switch frame if only one selected, otherwise its pointless!
        {
            SelectedContentManager.CurrentlySelectedPreset.Animation._playing = false;
            SelectedContentManager.CurrentlySelectedPreset.Animation._currentFrame = Mathf.Clamp((int)val - 1, 0, int.MaxValue);
            SelectedContentManager.CurrentlySelectedPreset.Animation.TriggerUpdate();
        }
    }

    /// <summary>
    /// Steps from the current frame by the given amount, pauses playback, and keeps the index at 0
    /// or above. Frame 0 with -1 stays at 0.
    /// </summary>
    public static void SetAnimationFrameRelative(int val)
    {
        SelectedContentManager.CurrentlySelectedPreset.Animation._playing = false;
        SelectedContentManager.CurrentlySelectedPreset.Animation._currentFrame = Mathf.Clamp(SelectedContentManager.CurrentlySelectedPreset.Animation._currentFrame + val, 0, int.MaxValue);
        SelectedContentManager.CurrentlySelectedPreset.Animation.TriggerUpdate();
    }

    /// <summary>
    /// Gives the frame count only for exactly one animated item, and 0 otherwise.
    /// </summary>
    public static float AnimationNoOfFrames
    {
        get
        {
            if (SelectedContentManager.NoOfSelectedContent != 1) return 0;

            if (SelectedContentManager.AllSelectedContent[0].Category == DrasavoTileUpgrade.TileCategory.Animated) return SelectedContentManager.AllSelectedContent[0].Animation._noOfFrames;

            return 0;
        }
    }

    /// <summary>
    /// Gives the 0-based current frame of the single selected animation, or 0.
    /// </summary>
    public static int AnimationCurrentFrame
    {
        get
        {
            if (SelectedContentManager.NoOfSelectedContent != 1) return 0;

            if (SelectedContentManager.CurrentlySelectedPreset.Category == DrasavoTileUpgrade.TileCategory.Animated) return SelectedContentManager.CurrentlySelectedPreset.Animation._currentFrame;

            return 0;
        }
    }

    /// <summary>
    /// Gives the delay flag of the single selected animation, or false when the selection is not
    /// exactly one animated item.
    /// </summary>
    public static bool AnimationDelay
    {
        get
        {
            if (SelectedContentManager.NoOfSelectedContent != 1) return false;

            if (SelectedContentManager.CurrentlySelectedPreset.Category == DrasavoTileUpgrade.TileCategory.Animated) return SelectedContentManager.CurrentlySelectedPreset.Animation._delay;

            return false;
        }
    }

    /// <summary>
    /// Applies only with exactly one item selected, then triggers an update.
    /// </summary>
    public static void SetAnimationDelay(bool val)
    {
        if (SelectedContentManager.NoOfSelectedContent == 1) //only want to switch frame if only one selected, otherwise its pointless!
        {
            SelectedContentManager.CurrentlySelectedPreset.Animation._delay = val;
            SelectedContentManager.CurrentlySelectedPreset.Animation.TriggerUpdate();
        }
    }
    /// <summary>
    /// Gives the delay time of the single selected animation, or 0.
    /// </summary>
    public static float AnimationDelayTime
    {
        get
        {
            if (SelectedContentManager.NoOfSelectedContent != 1) return 0;

            if (SelectedContentManager.CurrentlySelectedPreset.Category == DrasavoTileUpgrade.TileCategory.Animated) return SelectedContentManager.CurrentlySelectedPreset.Animation._delayTime;

            return 0;
        }
    }

    /// <summary>
    /// Writes the delay time for a single selected item, with no update trigger.
    /// </summary>
    public static void SetAnimationDelayTime(float val)
    {
        if (SelectedContentManager.NoOfSelectedContent == 1) //only want to switch frame if only one selected, otherwise its pointless!
        {
            SelectedContentManager.CurrentlySelectedPreset.Animation._delayTime = val;
        }
    }
    /// <summary>
    /// Gives the delay variance of the single selected animation, or 0.
    /// </summary>
    public static float AnimationDelayTimeVariance
    {
        get
        {
            if (SelectedContentManager.NoOfSelectedContent != 1) return 0;

            if (SelectedContentManager.CurrentlySelectedPreset.Category == DrasavoTileUpgrade.TileCategory.Animated) return SelectedContentManager.CurrentlySelectedPreset.Animation._delayVariance;

            return 0;
        }
    }

    /// <summary>
    /// Writes the variance for a single selected item, with no update trigger.
    /// </summary>
    public static void SetAnimationDelayTimeVariance(float val)
    {
        if (SelectedContentManager.NoOfSelectedContent == 1) //only want to switch frame if only one selected, otherwise its pointless!
        {
            SelectedContentManager.CurrentlySelectedPreset.Animation._delayVariance = val;
        }
    }

    /// <summary>
    /// Gives the deactivate-on-delay flag of the single selected animation, or false.
    /// </summary>
    public static bool AnimationDeactivateOnDelay
    {
        get
        {
            if (SelectedContentManager.NoOfSelectedContent != 1) return false;

            if (SelectedContentManager.CurrentlySelectedPreset.Category == DrasavoTileUpgrade.TileCategory.Animated) return SelectedContentManager.CurrentlySelectedPreset.Animation._deactivateOnDelay;

            return false;
        }
    }

    /// <summary>
    /// Writes the flag for a single selected item and triggers an update.
    /// </summary>
    public static void SetAnimationDeactivateOnDelay(bool val)
    {
        if (SelectedContentManager.NoOfSelectedContent == 1) //only want to switch frame if only one selected, otherwise its pointless!
        {
            SelectedContentManager.CurrentlySelectedPreset.Animation._deactivateOnDelay = val;
            SelectedContentManager.CurrentlySelectedPreset.Animation.TriggerUpdate();
        }
    }

    /// <summary>
    /// false is both the start value and the "not read yet" marker, so the first true value is
    /// kept. For example, false, true gives true, and true, false gives false.
    /// </summary>
    public static bool AnimationDestroyAfterOnePlay
    {
        get
        {
            bool identical = true;
            bool firstVal = false;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
                {
                    if (!firstVal) firstVal = preset.Animation._destroyAfterOnePlay;
                    else if (preset.Animation._destroyAfterOnePlay != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return false;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then sets destroy-after-one-play on animated presets, with no update
    /// trigger.
    /// </summary>
    public static void SetAnimationDestroyAfterPlaying(bool value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                preset.Animation._destroyAfterOnePlay = value;
            }
        }
    }

    /// <summary>
    /// Records the action, then sets playing on video presets only.
    /// </summary>
    public static void SetVideoPlay(bool play)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetVideo)
            {
                (preset as DrasavoTilePresetVideo).SetVideoPlaying(play);
            }
        }
    }

    /// <summary>
    /// True only if every video preset is playing, and true when there are none.
    /// </summary>
    public static bool VideoPlaying
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if ((preset as DrasavoTilePresetVideo).VideoPlaying == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, then restarts every video preset.
    /// </summary>
    public static void ResetVideo()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetVideo)
            {
                (preset as DrasavoTilePresetVideo).RestartVideo();
            }
        }
    }

    public static void ToggleVideoLoop()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetVideo)
            {
                (preset as DrasavoTilePresetVideo).SetVideoLoop(!(preset as DrasavoTilePresetVideo).Loop);
            }
        }
        // The checkmark shows whether all videos loop after each has flipped its own flag.
        RightClickButton2.SetCheckmarkState("Video: Toggle Loop", VideoLooped);
    }

    /// <summary>
    /// Records the action, sets one loop value on every video, and sets the checkmark to that
    /// value.
    /// </summary>
    public static void SetVideoLoop(bool loop)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetVideo)
            {
                (preset as DrasavoTilePresetVideo).SetVideoLoop(loop);
            }
        }

        RightClickButton2.SetCheckmarkState("Video: Toggle Loop", loop);
    }

    /// <summary>
    /// True only if every video preset loops, and true when there are none.
    /// </summary>
    public static bool VideoLooped
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if ((preset as DrasavoTilePresetVideo).Loop == false) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Video presets are found by Category here, while the getters check the type. Sound is enabled
    /// when mute is false.
    /// </summary>
    public static void SetVideoMute(bool mute)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                (preset as DrasavoTilePresetVideo).SetSoundEnabled(!mute);
            }
        }
    }

    /// <summary>
    /// True only if no video preset has sound enabled, so an empty selection counts as muted.
    /// </summary>
    public static bool VideoMuted
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if ((preset as DrasavoTilePresetVideo).SoundEnabled) return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Sets the volume on video-category presets. The "Video: Set Volume" command records before
    /// opening its 0 to 1 slider.
    /// </summary>
    public static void SetVideoVolume(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                (preset as DrasavoTilePresetVideo).SetVolume(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 100, and one with no video presets gives -1.
    /// </summary>
    public static float VideoVolume
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetVideo).Volume;
                    else if ((preset as DrasavoTilePresetVideo).Volume != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 100;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the play speed on video-category presets, with no record.
    /// </summary>
    public static void SetVideoPlaySpeed(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                (preset as DrasavoTilePresetVideo).SetPlaySpeed(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and one with no video presets gives -1.
    /// </summary>
    public static float VideoPlaySpeed
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetVideo).PlaySpeed;
                    else if ((preset as DrasavoTilePresetVideo).PlaySpeed != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1f;
            else return firstVal;
        }
    }


    /// <summary>
    /// Uses the same false-as-marker folding as AnimationDestroyAfterOnePlay, so a true is kept
    /// once seen unless a later false follows it.
    /// </summary>
    public static bool VideoDelay
    {
        get
        {
            bool identical = true;
            bool firstVal = false;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if (!firstVal) firstVal = (preset as DrasavoTilePresetVideo).Delay;
                    else if ((preset as DrasavoTilePresetVideo).Delay != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return false;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then sets the delay flag on video-category presets.
    /// </summary>
    public static void SetVideoDelay(bool value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                (preset as DrasavoTilePresetVideo).SetDelay(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and one with no video presets gives -1.
    /// </summary>
    public static float VideoDelayTime
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetVideo).DelayTime;
                    else if ((preset as DrasavoTilePresetVideo).DelayTime != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the delay time on video-category presets, with no record.
    /// </summary>
    public static void SetVideoDelayTime(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                (preset as DrasavoTilePresetVideo).SetDelayTime(value);
            }
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and one with no video presets gives -1.
    /// </summary>
    public static float VideoDelayTimeVariance
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if (firstVal == -1) firstVal = (preset as DrasavoTilePresetVideo).DelayVariance;
                    else if ((preset as DrasavoTilePresetVideo).DelayVariance != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the delay variance on video-category presets, with no record.
    /// </summary>
    public static void SetVideoDelayTimeVariance(float value)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                (preset as DrasavoTilePresetVideo).SetDelayVariance(value);
            }
        }
    }

    /// <summary>
    /// Folds DeactivateOnDelay with false as the marker, as in VideoDelay.
    /// </summary>
    public static bool VideoDeactivateOnDelay
    {
        get
        {
            bool identical = true;
            bool firstVal = false;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if (!firstVal) firstVal = (preset as DrasavoTilePresetVideo).DeactivateOnDelay;
                    else if ((preset as DrasavoTilePresetVideo).DeactivateOnDelay != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return false;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then sets deactivate-on-delay on video-category presets.
    /// </summary>
    public static void SetVideoDeactivateOnDelay(bool value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                (preset as DrasavoTilePresetVideo).SetDeactivateOnDelay(value);
            }
        }
    }

    /// <summary>
    /// Folds DestroyAfterOnePlay with false as the marker, as in VideoDelay.
    /// </summary>
    public static bool VideoDestroyAfterOnePlay
    {
        get
        {
            bool identical = true;
            bool firstVal = false;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetVideo)
                {
                    if (!firstVal) firstVal = (preset as DrasavoTilePresetVideo).DestroyAfterOnePlay;
                    else if ((preset as DrasavoTilePresetVideo).DestroyAfterOnePlay != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return false;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then sets destroy-after-one-play on video-category presets.
    /// </summary>
    public static void SetVideoDestroyAfterPlaying(bool value)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                (preset as DrasavoTilePresetVideo).SetDestroyAfterOnePlay(value);
            }
        }
    }

    /// <summary>
    /// Builds a new list on each read by joining every preset's AllEffectsNew in selection order.
    /// Effects are not merged, so the same kind of effect on two presets appears twice.
    /// </summary>
    public static List<ObjectEffectBase> GetEffectsOnSelected
    {
        get
        {
            List<ObjectEffectBase> translatedList = new List<ObjectEffectBase>();
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                foreach (ObjectEffectBase effect in preset.AllEffectsNew)
                {
                    translatedList.Add(effect);
                }
            }

            return translatedList;
        }
    }

    /// <summary>
    /// Records once, then adds the effect only to presets for which it is valid. Presets that fail
    /// ValidEffectForContentType are left unchanged.
    /// </summary>
    public static void AddEffect(ObjectEffectBase e)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (e.ValidEffectForContentType(preset))
            {
                preset.AddEffect(e);
            }
        }
    }

    /// <summary>
    /// Records the action, then asks every selected preset to remove the effect. Each preset
    /// handles the removal itself, including presets that do not hold it.
    /// </summary>
    public static void RemoveEffect(ObjectEffectBase e)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.RemoveEffect(e);
        }
    }

    /// <summary>
    /// Records the action, then clears every effect from each selected preset.
    /// </summary>
    public static void RemoveAllEffects()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.RemoveAllEffects();
        }
    }


    /// <summary>
    /// Each selected content-link preset opens its own path through ContentLinkManager, in
    /// selection order, and other types are skipped.
    /// </summary>
    public static void ActivateLink()
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetContentLink) ContentLinkManager.ProcessLink((preset as DrasavoTilePresetContentLink).ContentPath);
        }
    }

    /// <summary>
    /// Returns an empty string for an empty selection and the path when exactly one link is
    /// selected. Any other count, including zero links among other selected items, gives "Multiple
    /// links selected".
    /// </summary>
    public static string ContentLinkPath
    {
        get
        {
            if (SelectedContentManager.NoOfSelectedContent == 0) return "";

            int selectedLinkCount = 0;
            string path = "";

            foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if(preset is DrasavoTilePresetContentLink)
                {
                    selectedLinkCount++;
                    path = (preset as DrasavoTilePresetContentLink).ContentPath;
                }
            }

            if (selectedLinkCount == 1) return path;
            else return "Multiple links selected";
        }
    }

    /// <summary>
    /// Folds UseDefaultTint with false as the marker, so a true is kept once seen unless a later
    /// false follows it.
    /// </summary>
    public static bool ContentLinkUseDefaultTint
    {
        get
        {
            bool identical = true;
            bool firstVal = false;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetContentLink)
                {
                    if (!firstVal) firstVal = (preset as DrasavoTilePresetContentLink).UseDefaultTint;
                    else if ((preset as DrasavoTilePresetContentLink).UseDefaultTint != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return false;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then sets use-default-tint on content-link presets.
    /// </summary>
    public static void SetContentLinkUseDefaultTint(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetContentLink)
            {
                (preset as DrasavoTilePresetContentLink).SetUseDefaultTint(val);
            }
        }
    }

    /// <summary>
    /// Folds VisibleOnLowerLevels across content links in the same way as
    /// ContentLinkUseDefaultTint.
    /// </summary>
    public static bool ContentLinkVisibleOnLowerLevel
    {
        get
        {
            bool identical = true;
            bool firstVal = false;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset is DrasavoTilePresetContentLink)
                {
                    if (!firstVal) firstVal = (preset as DrasavoTilePresetContentLink).VisibleOnLowerLevels;
                    else if ((preset as DrasavoTilePresetContentLink).VisibleOnLowerLevels != firstVal)
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical == false) return false;
            else return firstVal;
        }
    }

    /// <summary>
    /// Records the action, then sets lower-level visibility on content-link presets.
    /// </summary>
    public static void SetContentLinkVisibleOnLowerLevel(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            if (preset is DrasavoTilePresetContentLink)
            {
                (preset as DrasavoTilePresetContentLink).SetVisibleOnLowerLevels(val);
            }
        }
    }

    public static void EnableTokenVision()
    {
        SetTokenVision(true);
    }

    public static void DisableTokenVision()
    {
        SetTokenVision(false);
    }

    public static void SetTokenVision(bool value)
    {
    }

    public static void SetTokenVisionRange(string v)
    {
        if (string.IsNullOrEmpty(v)) return;

        float value = float.Parse(v);
    }

    /// <summary>
    /// Records the action, then sets the ambience active flag on every selected preset, whatever
    /// its type.
    /// </summary>
    public static void SetAmbienceActive(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach(DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetActive(val);
        }
    }

    /// <summary>
    /// Reads ActiveUI and is true only if it is set on every preset. An empty selection gives true.
    /// </summary>
    public static bool AmbienceActive
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Ambience.ActiveUI == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, then points every preset's ambience at the same content item.
    /// </summary>
    public static void SetLinkedAmbience(ContentItem content)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetPath(content);
        }
    }

    /// <summary>
    /// Stores radius times 2.56, so a slider value of 5 becomes 12.8. The command records before
    /// the slider opens.
    /// </summary>
    public static void SetAmbienceRadius(float radius)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetRadius(radius * 2.56f);
        }
    }

    /// <summary>
    /// Returns the stored radius without dividing back. A mixed selection gives 12.8, and an empty
    /// selection gives -1.
    /// </summary>
    public static float AmbienceInnerRadius
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Ambience.Radius;
                else if (preset.Ambience.Radius != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 12.8f; //converted to unity units x 5
            else return firstVal;
        }
    }

    /// <summary>
    /// Stores falloff radius times 2.56, so 10 on the slider becomes 25.6.
    /// </summary>
    public static void SetAmbienceFalloffRadius(float radius)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetFalloffRadius(radius * 2.56f);
        }
    }

    /// <summary>
    /// A mixed falloff gives 25.6, which is 10 times 2.56, and an empty selection gives -1.
    /// </summary>
    public static float AmbienceFalloffRadius
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Ambience.FalloffRadius;
                else if (preset.Ambience.FalloffRadius != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 25.6f;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets one volume on every preset's ambience, with no record.
    /// </summary>
    public static void SetAmbienceVolume(float volume)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetVolume(volume);
        }
    }

    /// <summary>
    /// A mixed selection gives 1, and an empty selection gives -1.
    /// </summary>
    public static float AmbienceVolume
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Ambience.Volume;
                else if (preset.Ambience.Volume != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 1;
            else return firstVal;
        }
    }


    /// <summary>
    /// Records the action, then sets play-while-hidden on every preset's ambience.
    /// </summary>
    public static void SetAmbiencePlayWhileHidden(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetPlayWhileHidden(val);
        }
    }

    /// <summary>
    /// True only if every preset's ambience plays while hidden. An empty selection gives true.
    /// </summary>
    public static bool AmbiencePlayWhileHidden
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Ambience.PlayWhileHidden == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Records the action, then sets play-on-all-levels on every preset's ambience.
    /// </summary>
    public static void SetAmbiencePlayOnAllLevels(bool val)
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));

        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetPlayOnAllLevels(val);
        }
    }

    /// <summary>
    /// True only if every preset's ambience plays on all levels.
    /// </summary>
    public static bool AmbiencePlayOnAllLevels
    {
        get
        {
            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (preset.Ambience.PlayOnAllLevels == false) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Sets the minimum active time on every ambience, with no record.
    /// </summary>
    public static void SetAmbienceActiveTimeMin(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetActiveTimeMin(val);
        }
    }

    /// <summary>
    /// A mixed selection gives 0, and an empty selection gives -1.
    /// </summary>
    public static float AmbienceActiveTimeMin
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Ambience.ActiveTimeMin;
                else if (preset.Ambience.ActiveTimeMin != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 0;
            else return firstVal;
        }
    }

    /// <summary>
    /// Sets the maximum active time on every ambience, with no record.
    /// </summary>
    public static void SetAmbienceActiveTimeMax(float val)
    {
        foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
        {
            preset.Ambience.SetActiveTimeMax(val);
        }
    }

    /// <summary>
    /// A mixed selection gives 24, and an empty selection gives -1.
    /// </summary>
    public static float AmbienceActiveTimeMax
    {
        get
        {
            bool identical = true;
            float firstVal = -1;

            foreach (DrasavoTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {
                if (firstVal == -1) firstVal = preset.Ambience.ActiveTimeMax;
                else if (preset.Ambience.ActiveTimeMax != firstVal)
                {
                    identical = false;
                    break;
                }
            }

            if (identical == false) return 24;
            else return firstVal;
        }
    }

    /// <summary>
    /// Raises OnImageUpdateRequired only when something has subscribed; with no subscribers the
    /// null-conditional call does nothing.
    /// </summary>
    public static void ImageUpdateRequired()
    {
        OnImageUpdateRequired?.Invoke();
    }
}
