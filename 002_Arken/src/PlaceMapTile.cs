using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;
using LevelDB;

/// <summary>
/// Singleton-style component that owns the current tool and ghost. The static flags isPlacingTile
/// and isDraggingTile mirror its state for any code that can see the class.
/// </summary>
public class PlaceMapTile : MonoBehaviour
{ 
    /// <summary>
    /// Assigned in Awake, so if more than one instance awakes, the last one wins.
    /// </summary>
    public static PlaceMapTile instance;

    /// <summary>
    /// Parent transform passed to every ghost Initialize call and to every StartPlacement, Placing
    /// and EndPlacement call.
    /// </summary>
    public Transform mapTileHolder;
    /// <summary>
    /// Its CursorOnUI flag makes left press, right click and cursor updates ignore the map while
    /// the pointer is over UI.
    /// </summary>
    public MapRaycast MapRaycast;

    /// <summary>
    /// Preset handed to the tool on each press, drag and release. TileChanged and ChangeCurrentTile
    /// set it, and ForgetBrush does not clear it.
    /// </summary>
    private DrasavoTilePresetBase currentTile;
    private bool placed = false;
    
    private GameObject placingTile;
    /// <summary>
    /// Found by the MainCamera tag in Awake. Update, and releases outside placement object types,
    /// use it to turn the mouse position into world space, while press, drag and placement releases
    /// use CameraManagement.MouseOnCamera instead.
    /// </summary>
    private Camera mapCam;

    /// <summary>
    /// Set true by a press or drag while a tool exists. LeftReleased clears it only when the tool
    /// can be forgotten, so tools that span several clicks keep it set between clicks.
    /// </summary>
    public static bool isPlacingTile;
    /// <summary>
    /// True only from a drag or hold event until the next left release, which always clears it.
    /// </summary>
    public static bool isDraggingTile;

    // For placing tiles
    IPlacementTool placementMode;
    /// <summary>
    /// Preview paired with placementMode. The two are created, replaced and forgotten together,
    /// though some modes (barrier, light, eraser) create a ghost without calling SetTile.
    /// </summary>
    IGhostTile ghostTile;
    DrasavoTile.TileType tileType;

    // For debugging purposes
    public TextMeshProUGUI debugText;

    /// <summary>
    /// All input wiring happens here, so handlers stay subscribed as long as the events hold them.
    /// Left hold and left drag both go to LeftDrag, so a stationary press keeps calling Placing.
    /// </summary>
    private void Awake()
    {
        instance = this;
        placed = false;
        isDraggingTile = false;
        // Needs an active object tagged MainCamera that carries a Camera; otherwise the
        // GetComponent call has no object to run on.
        mapCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

        // Single and double right clicks both end the brush, unless the pointer is over UI.
        InputManager.OnRightClick += this.ForgetBrushRightClick;
        InputManager.OnRightDoubleClick += this.ForgetBrushRightClick;

        InputManager.OnCancel += this.HardCancel;
        InputManager.OnLeftClickDown += this.LeftClickDown;
        InputManager.OnLeftClickHold += this.LeftDrag;
        InputManager.OnLeftClickDrag += this.LeftDrag;
        InputManager.OnLeftClickRelease += this.LeftReleased;
        // A left double click ends the brush only when MapOptions allows double clicks to end
        // placement.
        InputManager.OnLeftDoubleClick += this.ForgetBrushDoubleClick;
        InputManager.OnHotkeyPressed += this.ProcessCommand;

        // When the user changes a mode in MapOptions, build mode is turned back on for valid
        // content.
        MapOptions.OnPlacementTypeChanged += this.PlacementModeChanged;
        MapOptions.OnObjectPlacementTypeChanged += this.ObjectPlacementModeChanged;

        // A grid type change or a map clear ends the brush, since the square, hex and iso tile
        // tools and ghosts are chosen by grid type.
        MapOptions.OnGridTypeUpdated += this.ForgetBrush;
        MapManagerUpgrade.OnMapCleared += this.ForgetBrush;

        // Context-menu buttons feed their command strings into the same ProcessCommand used by
        // hotkeys.
        RightClickButton2.OnButtonPressed += this.ProcessPlacement;
    }

    // Message from the RightClickUI instance
    private void ProcessPlacement(RightClickProperty p)
    {
        // Passes the button's command string through unchanged.
        this.ProcessCommand(p.Command);
    }

    /// <summary>
    /// Setup for what the LeftControl group of radio buttons activate
    /// </summary>
    /// <param name="command"></param>
    public void ProcessCommand(string command)
    {
        // Set only by the object, barrier, light and eyedropper commands, and only when the
        // current preset is tileable or repeatable. After the switch it resets the preset to scale
        // 1 and reruns TileChanged so the rebuilt ghost matches. Commands that return early skip
        // that refresh.
        bool updateSize = false;

        // Commands are matched on exact strings; an unknown command falls to default and changes
        // nothing.
        switch (command)
        {
            // When LeftControl radio group buttons are clicked
            case "Placement: Object Single":
                // Read before the early returns, but those returns leave the method, so a rejected
                // preset never reaches the size refresh.
                updateSize = SizeRefreshRequired;
                // Flat-tintable presets are not switched into object placement; the method returns
                // with the mode unchanged.
                if(LoadedTiles.IsFlatTintable(SelectedContentManager.CurrentlySelectedPreset))
                {
                    return;
                }
                // Presets that ValidPlacementCheck rejects (barriers, content links, ambience,
                // empty) leave the current mode untouched.
                if(!ValidPlacementCheck()) { return; }
                // The object type is set before the placement type, and only the first call passes
                // true, so both values are in place before build mode is re-entered.
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Object, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
                // Build mode is turned on last, after both mode values are final.
                SelectedContentManager.SetBuildMode(true);
                break;
            case "Placement: Object Fill":
                updateSize = SizeRefreshRequired;
                if (LoadedTiles.IsFlatTintable(SelectedContentManager.CurrentlySelectedPreset))
                {
                    return;
                }
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Object, true); 
                MapOptions.SetPlacementType(MapOptions.PlacementType.Tile, false);
                SelectedContentManager.SetBuildMode(true);
                break;
            case "Placement: Object Brush":
                updateSize = SizeRefreshRequired;
                if (LoadedTiles.IsFlatTintable(SelectedContentManager.CurrentlySelectedPreset))
                {
                    return;
                }
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Object, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, false);
                SelectedContentManager.SetBuildMode(true);
                break;

            // Tile commands neither check for flat-tintable presets nor refresh the size.
            case "Placement: Tile Tiled":
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Tile, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Tile, false);
                SelectedContentManager.SetBuildMode(true);
                break;
            case "Placement: Tile Brush":
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Tile, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, false);
                SelectedContentManager.SetBuildMode(true);
                break;
            case "Placement: Tile Polygon":
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Tile, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Polygon, false);
                SelectedContentManager.SetBuildMode(true);
                break;

            // Line commands choose the repeatable tool by placement type: Line gives straight
            // walls, Polygon closed shapes, Circle rings, and Brush freeform.
            case "Placement: Line Straight":
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Line, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Line, false);
                SelectedContentManager.SetBuildMode(true);
                break;
            case "Placement: Line Polygon":
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Line, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Polygon, false);
                SelectedContentManager.SetBuildMode(true);
                break;
            case "Placement: Line Circle":
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Line, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Circle, false);
                SelectedContentManager.SetBuildMode(true);
                break;
            // Freeform lines reuse the Brush placement type; RepeatablePlacementType turns Line
            // plus Brush into the freeform tool.
            case "Placement: Line Freeform":
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Line, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, false);
                SelectedContentManager.SetBuildMode(true);
                break;

            // Replace always runs as a single-click placement.
            case "Placement: Replace":
                if (!ValidPlacementCheck()) { return; }
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Replace, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
                SelectedContentManager.SetBuildMode(true);
                break;

            // Barrier and light skip ValidPlacementCheck because they pick their own built-in
            // preset when needed.
            case "Placement: Barrier":
                updateSize = SizeRefreshRequired;
                BarrierPlacement();
                SelectedContentManager.SetBuildMode(true);
                break;
            case "Placement: Light":
                updateSize = SizeRefreshRequired;
                LightPlacement();
                SelectedContentManager.SetBuildMode(true);
                break;
            // No SetBuildMode here because EyedropperPlacement turns build mode on itself.
            case "Placement: Eyedropper":
                updateSize = SizeRefreshRequired;
                EyedropperPlacement();
                break;
            // Barrier variants store the preset kind first, then rebuild the barrier tool. They do
            // not touch build mode or size.
            case "Placement: Barrier - Wall":
                MapPlacementOptions.SetBarrierPresetPlacement("wall");
                BarrierPlacement();
                break;
            case "Placement: Barrier - Window":
                MapPlacementOptions.SetBarrierPresetPlacement("window");
                BarrierPlacement();
                break;
            case "Placement: Barrier - Door":
                MapPlacementOptions.SetBarrierPresetPlacement("door");
                BarrierPlacement();
                break;
            case "Placement: Barrier - Illusion":
                MapPlacementOptions.SetBarrierPresetPlacement("illusion");
                BarrierPlacement();
                break;
            // The ping kind is stored in the placement type (Single plain, Circle alert, Tile
            // question). It must be set before MapPingPlacement, which reads it back to pick the
            // cursor, as SetPlacementCursor does each frame.
            case "Ping":
                MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
                MapPingPlacement();
                break;
            case "Alert Ping":
                MapOptions.SetPlacementType(MapOptions.PlacementType.Circle, false);
                MapPingPlacement();
                break;
            case "Question Ping":
                MapOptions.SetPlacementType(MapOptions.PlacementType.Tile, false);
                MapPingPlacement();
                break;
            // arcSize goes on the shared panel before the tool is built. 0 means straight, and the
            // integer argument picks the tool: 0 straight, 1 arc.
            case "Straight Line Measurement":
                MeasurementPanel.arcSize = 0;
                MeasurementPlacement(0);
                break;
            case "Arc 45 Measurement":
                MeasurementPanel.arcSize = 45;
                MeasurementPlacement(1);
                break;
            case "Arc 60 Measurement":
                MeasurementPanel.arcSize = 60;
                MeasurementPlacement(1);
                break;
            case "Arc 90 Measurement":
                MeasurementPanel.arcSize = 90;
                MeasurementPlacement(1);
                break;
            case "Arc 180 Measurement":
                MeasurementPanel.arcSize = 180;
                MeasurementPlacement(1);
                break;
            // A full circle is the arc tool with a 360 arc.
            case "Circle Measurement":
                MeasurementPanel.arcSize = 360;
                MeasurementPlacement(1);
                break;
            // Only clears measurements; the active tool and mode are left as they are.
            case "Clear Persistent Measurements":
                MeasurementPanel.ClearPersistentMeasurements();
                break;

            default:
                // Redundant with the initial false, so unknown commands never trigger a refresh.
                updateSize = false;
                break;
        }
        // Example: a tileable preset plus "Placement: Object Brush" gives scale 1, then SelectTile
        // builds a brush object ghost at that scale.
        if (updateSize)
        {
            if (SelectedContentManager.CurrentlySelectedPreset == null) { return; }
            SelectedContentManager.CurrentlySelectedPreset.SetScale(1f, true);
            SelectTile(SelectedContentManager.CurrentlySelectedPreset);
        }
    }

    /// <summary>
    /// True when nothing is selected, so a mode can be picked before content. False for
    /// barrier-only selections, Barrier tile types, content links, ambience presets and empty
    /// presets, none of which use these placement modes.
    /// </summary>
    private bool ValidPlacementCheck()
    {
        if (SelectedContentManager.CurrentlySelectedPreset == null) { return true; }
        if (SelectedContentManager.OnlyBarrierSelected || SelectedContentManager.CurrentlySelectedPreset.TileType == DrasavoTile.TileType.Barrier ||
            SelectedContentManager.CurrentlySelectedPreset is DrasavoTilePresetContentLink || SelectedContentManager.CurrentlySelectedPreset is DrasavoTilePresetAmbiencePreset ||
            SelectedContentManager.CurrentlySelectedPreset.IsEmpty)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Reacts to MapOptions' placement type event by re-entering build mode when the selected
    /// content allows it.
    /// </summary>
    private void PlacementModeChanged()
    {
        if(!ValidPlacementCheck()) { return; }
        SelectedContentManager.SetBuildMode(true);
    }

    /// <summary>
    /// Re-enters build mode only for object types that MapOptions counts as placements, and only
    /// for valid content.
    /// </summary>
    private void ObjectPlacementModeChanged()
    {
        if (!ValidPlacementCheck()) { return; }
        if (MapOptions.ObjectPlacementTypeIsPlacement)
        {
            SelectedContentManager.SetBuildMode(true);
        }
    }

    /// <summary>
    /// True only when a preset is selected and it is a DrasavoTilePresetTileable or
    /// DrasavoTilePresetRepeatable; a null preset gives false.
    /// </summary>
    private bool SizeRefreshRequired
    {
        get
        {
            if(SelectedContentManager.CurrentlySelectedPreset != null)
            {
                if(SelectedContentManager.CurrentlySelectedPreset is DrasavoTilePresetTileable ||
                    SelectedContentManager.CurrentlySelectedPreset is DrasavoTilePresetRepeatable)
                {
                    return true;
                }
            }
            return false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The ghost gets the same world point twice each frame: first as its position, then for
        // its own per-frame update.
        if(ghostTile != null)
        {
            ghostTile.SetPosition(mapCam.ScreenToWorldPoint(InputManager.mousePosition));
            ghostTile.Update(mapCam.ScreenToWorldPoint(InputManager.mousePosition));
        }
        // Tools that draw live feedback (lines, measurements, polygons) update with the cursor
        // even when no button is held.
        if (placementMode != null)
        {
            placementMode.Update(mapCam.ScreenToWorldPoint(InputManager.mousePosition));
        }
        // The cursor is left alone over UI and while a text box has focus, so those cursors are
        // not overwritten every frame.
        if(!MapRaycast.CursorOnUI && !TextBoxActive.isInTextbox)
        {
            SetPlacementCursor();
        }
    }

    /// <summary>
    /// Maps the current object type to a cursor. Ping reads the kind from the placement type and
    /// Measurement reads the kind from arcSize. Types whose case only breaks leave whatever cursor
    /// was already set.
    /// </summary>
    private void SetPlacementCursor()
    {
        switch (MapOptions.objectPlacementType)
        {
            case MapOptions.ObjectPlacementType.Ping:
                if(MapOptions.placementType == MapOptions.PlacementType.Single)
                {
                    CursorManager.SetCursor(CursorManager.CursorHovering.Ping);
                }
                else if(MapOptions.placementType == MapOptions.PlacementType.Circle)
                {
                    CursorManager.SetCursor(CursorManager.CursorHovering.PingAlert);
                }
                else if (MapOptions.placementType == MapOptions.PlacementType.Tile)
                {
                    CursorManager.SetCursor(CursorManager.CursorHovering.PingQuestion);
                }
                break;
            case MapOptions.ObjectPlacementType.Barrier:
                CursorManager.SetCursor(CursorManager.CursorHovering.Barrier);
                break;
            case MapOptions.ObjectPlacementType.Light:
                CursorManager.SetCursor(CursorManager.CursorHovering.Lighting);
                break;
            case MapOptions.ObjectPlacementType.Replace:
                CursorManager.SetCursor(CursorManager.CursorHovering.Replace);
                break;
            case MapOptions.ObjectPlacementType.Export:
                CursorManager.SetCursor(CursorManager.CursorHovering.ExportMap);
                break;
            case MapOptions.ObjectPlacementType.Line:
                CursorManager.SetCursor(CursorManager.CursorHovering.PlacementLine);
                break;
            case MapOptions.ObjectPlacementType.Object:
            case MapOptions.ObjectPlacementType.Video:
            case MapOptions.ObjectPlacementType.WEBM:
                CursorManager.SetCursor(CursorManager.CursorHovering.PlacementObject);
                break;
            case MapOptions.ObjectPlacementType.Tile:
                CursorManager.SetCursor(CursorManager.CursorHovering.PlacementTile);
                break;
            case MapOptions.ObjectPlacementType.ContentSelector:
                CursorManager.SetCursor(CursorManager.CursorHovering.Eyedropper);
                break;
            case MapOptions.ObjectPlacementType.Measurement:
                // Straight when arcSize is 0; any arc, including 360 for circles, gets the arc
                // cursor.
                if(MeasurementPanel.arcSize == 0)
                {
                    CursorManager.SetCursor(CursorManager.CursorHovering.MeasurementStraight);
                }
                else
                {
                    CursorManager.SetCursor(CursorManager.CursorHovering.MeasurementArc);
                }
                break;
            case MapOptions.ObjectPlacementType.GridScale:
                CursorManager.SetCursor(CursorManager.CursorHovering.Crosshair);
                break;
            // These types leave the cursor unchanged.
            case MapOptions.ObjectPlacementType.Animated:
                break;
            case MapOptions.ObjectPlacementType.Bookmark:
                break;
            case MapOptions.ObjectPlacementType.Eraser:
                break;
            case MapOptions.ObjectPlacementType.Eyedropper:
                break;
            case MapOptions.ObjectPlacementType.Group:
                break;
            case MapOptions.ObjectPlacementType.Token:
                break;
            case MapOptions.ObjectPlacementType.FoW:
                break;
            case MapOptions.ObjectPlacementType.MultiLevel:
                break;
            case MapOptions.ObjectPlacementType.ContentLink:
                break;
            case MapOptions.ObjectPlacementType.Other:
                break;
            case MapOptions.ObjectPlacementType.LayerSelection:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Something was placed on the map...
    /// </summary>
    private void LeftClickDown()
    {
        // Clicks over UI never start a placement; without a tool the press does nothing.
        if(MapRaycast.CursorOnUI) { return; }
        if(placementMode != null)
        {
            isPlacingTile = true;
            // Start uses the camera under the mouse from CameraManagement, not mapCam.
            placementMode.StartPlacement(currentTile, CameraManagement.MouseOnCamera.ScreenToWorldPoint(InputManager.mousePosition), mapTileHolder);
            
            // Placing flat-tintable content closes the colour picker, so the chosen tint is what
            // gets placed.
            if(LoadedTiles.IsFlatTintable(SelectedContentManager.CurrentlySelectedPreset))
            {
                AColorPicker.ClosePicker();
            }

            // Deselect any files or showcase we've opened in the file browser
            FileSelection.DeselectAll();
        }
    }

    /// <summary>
    /// Something was placed on the map...
    /// </summary>
    private void LeftDrag()
    {
        // Unlike LeftClickDown there is no UI check here, so a drag that started on the map keeps
        // placing when it passes over UI.
        if (placementMode != null)
        {
            isPlacingTile = true;
            isDraggingTile = true;
            placementMode.Placing(currentTile, CameraManagement.MouseOnCamera.ScreenToWorldPoint(InputManager.mousePosition), mapTileHolder);
        }
            
    }

    /// <summary>
    /// Placement object types end only when a placement is in progress, and a missing tool simply
    /// clears the flag. Other types, such as ping or measurement, call EndPlacement with mapCam
    /// whenever a tool exists and isPlacingTile is set.
    /// </summary>
    private void LeftReleased()
    {
        if (MapOptions.ObjectPlacementTypeIsPlacement)
        {
            if (isPlacingTile)
            {
                if (placementMode != null)
                {
                    // CanForget is checked before EndPlacement. A tool that cannot be forgotten
                    // yet keeps isPlacingTile set, so the next press continues the same placement.
                    if (placementMode.CanForget())
                    {
                        isPlacingTile = false;
                    }
                    placementMode.EndPlacement(currentTile, CameraManagement.MouseOnCamera.ScreenToWorldPoint(InputManager.mousePosition), mapTileHolder);
                }
                else
                {
                    isPlacingTile = false;
                }

                // With several pieces of content selected, each release outside Polygon mode picks
                // one at random and rebuilds the ghost and tool. Example: three rocks selected in
                // Brush mode give a randomly chosen rock for each stroke. Polygon is excluded so a
                // shape under construction keeps its tool.
                if(MapOptions.placementType != MapOptions.PlacementType.Polygon && SelectedContentManager.NoOfSelectedContent > 1)
                {
                    SelectedContentManager.RandomSelectedContent();
                    TileChanged(SelectedContentManager.CurrentlySelectedPreset);
                }
            }
        }
        else
        {
            if (placementMode != null)
            {
                if (isPlacingTile)
                {
                    placementMode.EndPlacement(currentTile, mapCam.ScreenToWorldPoint(InputManager.mousePosition), mapTileHolder);
                }
            }
        }
        // Done placing...
        isDraggingTile = false;
    }

    /// <summary>
    /// Ends the brush only in placement object types, and only when double-click ending is enabled
    /// in MapOptions.
    /// </summary>
    private void ForgetBrushDoubleClick()
    {
        if (MapOptions.ObjectPlacementTypeIsPlacement && MapOptions.doubleClickEndsPlacement)
        {
            ForgetBrush();
        }
    }

    /// <summary>
    /// Right clicks over UI are ignored so context menus can use them.
    /// </summary>
    private void ForgetBrushRightClick()
    {
        if (MapRaycast.CursorOnUI) { return; }
        ForgetBrush();
    }

    /// <summary>
    /// Moves the object type to None before ForgetBrush runs and resets the cursor even when no
    /// tool exists.
    /// </summary>
    public void HardCancel()
    {
        if (MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.None)
        {
            MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, false);
        }
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
        ForgetBrush();
    }

    /// <summary>
    /// Clears file selections every time. With a tool, CanForget is read before Forget is called.
    /// If forgettable, the tool and ghost are dropped, the type goes to None and selections are
    /// cleared. If not, Forget is still called but the ghost is rebuilt for the current preset and
    /// selections are kept. With neither tool nor ghost, only file selections change.
    /// </summary>
    public void ForgetBrush()
    {
        Debug.Log("Forgetting brush");
        bool forget = false;
        bool forgetSelections = true;
        FileSelection.DeselectAll();
        if (placementMode != null)
        {
            // Must be read before Forget runs, since Forget can change the tool's own state.
            forget = placementMode.CanForget();
            placementMode.Forget();
            if (forget)
            {
                placementMode = null;
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, false);
                CursorManager.SetCursor(CursorManager.CursorHovering.None);
            }
            else
            {
                forgetSelections = false;
            }
            if (ghostTile != null)
            {
                ghostTile.ForgetTile();
                if (forget)
                {
                    ghostTile = null;
                    MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, false);

                    isPlacingTile = false;
                }
                else
                {
                    // The ghost is reinitialized and given the current preset so the preview stays
                    // visible while the mode continues.
                    ghostTile.Initialize(mapTileHolder);
                    ghostTile.SetTile(SelectedContentManager.CurrentlySelectedPreset);
                }
            }
            // Map tiles are deselected only when the pointer is off UI, so cancelling from a panel
            // keeps the tile selection.
            if (!MapRaycast.CursorOnUI && forgetSelections)
            {
                TileManager.DeselectAll();
            }
            // Selected content is cleared only in build mode. Line move handles are removed first,
            // while LineSelected can still report the line.
            if (forgetSelections && SelectedContentManager.BuildMode)
            {
                if(SelectedContentManager.LineSelected)
                {
                    ContentMoveHandle.RemoveCurrentHandles();
                }
                SelectedContentManager.RemoveAllSelectedContent();
            }
        }
        else if (ghostTile != null)
        {
            ghostTile.ForgetTile();
            ghostTile = null;
            MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, false);
            CursorManager.SetCursor(CursorManager.CursorHovering.None);
            isPlacingTile = false;
            MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, false);
        }
    }

    /// <summary>
    /// Only forgets the brush, doesn't deselect tiles
    /// </summary>
    public void ForgetOnlyBrush()
    {
        // Unlike ForgetBrush, this always drops both tool and ghost without asking CanForget,
        // keeps all selections and leaves the MapOptions types unchanged.
        if (placementMode != null)
        {
            placementMode.Forget();
        }
        placementMode = null;
        if (ghostTile != null)
        {
            ghostTile.ForgetTile();
        }
        ghostTile = null;

        isPlacingTile = false;
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
    }


    // Gets called when a tile is clicked on in the bottom bar...
    public void SelectTile(DrasavoTilePresetBase tile)
    {
        // Public entry for a new preset; it simply rebuilds the tool and ghost through
        // TileChanged.
        TileChanged(tile);
    }

    /// <summary>
    /// Changes only the preset passed to the tool; the ghost and tool are not rebuilt, so the
    /// preview can differ from what gets placed.
    /// </summary>
    public void ChangeCurrentTile(DrasavoTilePresetBase preset)
    {
        currentTile = preset;
    }

    /// <summary>
    /// Deals with the tile needing a different placement method...
    /// </summary>
    /// <param name="tilePreset"></param>
    private void TileChanged(DrasavoTilePresetBase tilePreset)
    {
        // A null preset or export mode leaves everything unchanged. Otherwise the fog brush stops,
        // the old pair is torn down, and the first match wins: video (unless Replace), group,
        // text, built-in light, built-in barrier, then the object placement type.
        Debug.Log("Tile canged: " + tilePreset);
        // Tile changed isn't legit...
        if(tilePreset == null)
        {
            return;
        }

        // Want to do hot place/replace...
        if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Export)
        {
            return;
        }

        // Stop fog brush...
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);

        // Set before any builder runs, so the very next press uses the new preset.
        currentTile = tilePreset;
        if (ghostTile != null)
        {
            ghostTile.ForgetTile();
            ghostTile = null;
        }
        
        if (placementMode != null)
        {
            placementMode.Forget();
            placementMode = null;
        }

        // Video in Replace mode falls through to the type switch, where Replace gives
        // ReplaceImageType.
        if (tilePreset.Category == DrasavoTileUpgrade.TileCategory.Video &&
            MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.Replace)
        {
            VideoPlacementType(tilePreset);
        }
        else if(tilePreset.Category == DrasavoTileUpgrade.TileCategory.Group)
        {
            GroupPlacementType(tilePreset);
        }
        else if(tilePreset.Category == DrasavoTileUpgrade.TileCategory.Text)
        {
            TextPlacementType(tilePreset);
        }
        else if(LoadedTiles.IsBuiltInAsset(tilePreset) && tilePreset.PresetName == "Light Source")
        {
            LightPlacement();
        }
        else if (LoadedTiles.IsBuiltInAsset(tilePreset) && tilePreset.PresetName == "Barrier")
        {
            BarrierPlacement();
        }
        else
        {
            // Object types with no case here (for example None or Ping) leave both tool and ghost
            // null, so presses do nothing until the mode changes.
            switch (MapOptions.objectPlacementType)
            {
                case MapOptions.ObjectPlacementType.Object:
                    ObjectPlacementType(tilePreset);
                    break;
                case MapOptions.ObjectPlacementType.Tile:
                    TilePlacementType(tilePreset);
                    break;
                case MapOptions.ObjectPlacementType.Line:
                    RepeatablePlacementType(tilePreset);
                    break;
                case MapOptions.ObjectPlacementType.Replace:
                    ReplaceImageType(tilePreset);
                    break;
                case MapOptions.ObjectPlacementType.ContentLink:
                    ContentLinkPlacementType(tilePreset);
                    break;
            }
        }
    }

    /// <summary>
    /// Default placement type for all objects
    /// </summary>
    /// <param name="tilePreset"></param>
    private void ObjectPlacementType(DrasavoTilePresetBase tilePreset)
    {
        // Built-in assets other than Light Source are refused with a prompt. Because TileChanged
        // already nulled the tool and ghost, ForgetBrush then only clears file selections.
        Debug.Log("Starting object placement!");
        if (!CanBePlacedAsObject(tilePreset))
        {
            PromptManager.TempPrompt("Selected content can not be placed as object", 0f);
            ForgetBrush();
            return;
        }

        // Single, Tile and Brush each pair an object ghost with the matching tool; Brush uses a
        // brush-specific ghost.
        switch (MapOptions.placementType)
        {
            case MapOptions.PlacementType.Single:
                ghostTile = new ObjectGhostTile();
                placementMode = new SingleTilePlacement();
                break;
            case MapOptions.PlacementType.Tile:
                ghostTile = new ObjectGhostTile();
                placementMode = new TiledObjectPlacement();
                break;
            case MapOptions.PlacementType.Brush:
                ghostTile = new BrushObjectGhostTile();
                placementMode = new BrushObjectPlacement();
                break;
        }

        // Only Single, Tile and Brush create a ghost. Any other placement type leaves ghostTile
        // null from the teardown in TileChanged, and nothing is set up.
        if (ghostTile != null)
        {
            ghostTile.Initialize(mapTileHolder);
            ghostTile.SetTile(tilePreset);
        }
    }

    /// <summary>
    /// Content that is not built in always passes. Built-in content passes only when named "Light
    /// Source", matched by name alone.
    /// </summary>
    private bool CanBePlacedAsObject(DrasavoTilePresetBase preset)
    {
        if (LoadedTiles.IsBuiltInAsset(preset))
        {
            if (preset.PresetName != "Light Source")
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Setting up the tile to be placed upon terrain layer...
    /// </summary>
    private void TilePlacementType(DrasavoTilePresetBase tilePreset)
    {
        // Tiled mode picks the tool by grid: square, hex or iso. A grid type not listed leaves
        // both null, as does a placement type without a case.
        switch (MapOptions.placementType)
        {
            case MapOptions.PlacementType.Tile:
                switch (MapOptions.gridType)
                {
                    case MapOptions.GridType.Square:
                        this.ghostTile = new TileGhostTile();
                        this.placementMode = new TiledTilePlacement();
                        break;
                    case MapOptions.GridType.Hex:
                        this.ghostTile = new TileHexGhostTile();
                        this.placementMode = new TiledHexTilePlacement();
                        break; 
                    case MapOptions.GridType.Iso:
                        this.ghostTile = new TileIsoGhostTile();
                        this.placementMode = new TiledIsoTilePlacement();
                        break;
                }

                break;
            case MapOptions.PlacementType.Brush:
                ghostTile = new BrushGhostTile();
                placementMode = new BrushTilePlacement();
                break;
            case MapOptions.PlacementType.Polygon:
                ghostTile = new EraserGhost();  // not necessary to draw anything...
                placementMode = new PolygonTilePlacement();
                break;
        }

        if (ghostTile != null)
        {
            ghostTile.Initialize(mapTileHolder);
            ghostTile.SetTile(tilePreset);
        }
    }

    /// <summary>
    /// All four line modes share the wall ghost and differ only in the tool: Line straight, Polygon
    /// closed outline, Circle ring, Brush freeform.
    /// </summary>
    private void RepeatablePlacementType(DrasavoTilePresetBase tilePreset)
    {
        switch (MapOptions.placementType)
        {
            case MapOptions.PlacementType.Line:
                this.ghostTile = new WallGhostTile();
                this.placementMode = new WallTilePlacement();
                break;
            case MapOptions.PlacementType.Polygon:
                this.ghostTile = new WallGhostTile();
                this.placementMode = new RepeatablePolygonTilePlacement();
                break;
            case MapOptions.PlacementType.Circle:
                this.ghostTile = new WallGhostTile();
                this.placementMode = new RepeatableCircleTilePlacement();
                break;
            case MapOptions.PlacementType.Brush:
                this.ghostTile = new WallGhostTile();
                this.placementMode = new RepeatableFreeformTilePlacement();
                break;
        }

        if (ghostTile != null)
        {
            ghostTile.Initialize(mapTileHolder);
            ghostTile.SetTile(tilePreset);
        }
    }

    /// <summary>
    /// Videos use one tool whatever the placement type, and the ghost is initialized immediately.
    /// </summary>
    private void VideoPlacementType(DrasavoTilePresetBase tilePreset)
    {
        ghostTile = new VideoGhostTile();
        placementMode = new VideoTilePlacement();

        ghostTile.Initialize(mapTileHolder);
        ghostTile.SetTile(tilePreset);
    }

    /// <summary>
    /// Groups likewise ignore the placement type.
    /// </summary>
    private void GroupPlacementType(DrasavoTilePresetBase tilePreset)
    {
        ghostTile = new GroupObjectGhostTile();
        placementMode = new GroupObjectTilePlacement();

        ghostTile.Initialize(mapTileHolder);
        ghostTile.SetTile(tilePreset);
    }

    /// <summary>
    /// Replace shows no regular ghost; the eraser ghost gets the preset, and the tool does the
    /// replacing.
    /// </summary>
    private void ReplaceImageType(DrasavoTilePresetBase tilePreset)
    {
        ghostTile = new EraserGhost();
        placementMode = new ReplaceTilePlacement();

        ghostTile.Initialize(mapTileHolder);
        ghostTile.SetTile(tilePreset);
    }

    /// <summary>
    /// Content links preview like a normal object but place through their own tool.
    /// </summary>
    private void ContentLinkPlacementType(DrasavoTilePresetBase tilePreset)
    {
        ghostTile = new ObjectGhostTile();
        placementMode = new ContentLinkPlacement();

        ghostTile.Initialize(mapTileHolder);
        ghostTile.SetTile(tilePreset);
    }

    /// <summary>
    /// Text presets use their own ghost and tool regardless of the placement type.
    /// </summary>
    private void TextPlacementType(DrasavoTilePresetBase tilePreset)
    {
        ghostTile = new TextGhostTile();
        placementMode = new TextTilePlacement();

        ghostTile.Initialize(mapTileHolder);
        ghostTile.SetTile(tilePreset);
    }

    /// <summary>
    /// Calls ForgetTile on the ghost but keeps the reference, and drops the tool without calling
    /// its Forget. Callers such as BarrierPlacement then assign a fresh pair.
    /// </summary>
    private void ResetPlacements()
    {
        if(ghostTile != null)
        {
            ghostTile.ForgetTile();
        }
        if(placementMode != null)
        {
            placementMode = null;
        }
    }

    /// <summary>
    /// The object type is written straight to the field instead of through SetObjectPlacementType,
    /// and the fog brush is stopped before the old pair is reset.
    /// </summary>
    public void BarrierPlacement()
    {
        MapOptions.objectPlacementType = MapOptions.ObjectPlacementType.None;
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();

        // With the type just set to None, this check depends only on whether the selected preset
        // is the built-in barrier and build mode is on, so an existing barrier selection (for
        // example a preset kind set by ProcessCommand) is kept.
        if (!IsBarrierPlacement())
        {
            // Default to a single wall
            DrasavoTilePresetBase wallTile = new DrasavoTilePresetBase("Barrier", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image);
            // Built-in barriers block light by default.
            wallTile.Blocking.SetLightBlocking(true);
            List<DrasavoTilePresetBase> selectedContent = new List<DrasavoTilePresetBase>();
            selectedContent.Add(wallTile);
            SelectedContentManager.SetContentSelected(selectedContent);
            // Build mode is set false after the new selection.
            SelectedContentManager.SetBuildMode(false);
        }

        // The barrier ghost is initialized without SetTile, so it does not show the selected
        // preset.
        ghostTile = new BarrierGhostTile();
        placementMode = new BarrierTilePlacement();

        // Barriers are made visible so the user can see existing walls while adding more.
        MapOptions.SetBarriersVisible(true);
        ghostTile.Initialize(mapTileHolder);
    }

    /// <summary>
    /// Matches any built-in barrier: a name starting with "Barrier" together with the built-in pack
    /// and creator strings, so preset-kind variants also count.
    /// </summary>
    private bool IsBarrierPreset(DrasavoTilePresetBase preset)
    {
        if(preset == null)
        {
            return false;
        }
        if (preset.PresetName.StartsWith("Barrier") && preset.TilePack == "MastersToolkit" && preset.TileCreator == "Quavobex")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True in the Barrier object type, or when the built-in barrier preset is selected while build
    /// mode is on.
    /// </summary>
    public bool IsBarrierPlacement()
    {
        if(MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Barrier)
        {
            return true;
        }
        return (this.IsBarrierPreset(SelectedContentManager.CurrentlySelectedPreset) && SelectedContentManager.BuildMode);
    }

    /// <summary>
    /// Same pattern as BarrierPlacement. With the type set to None, the check depends only on the
    /// selected preset being the built-in light, so an existing light selection is kept and only
    /// otherwise is a new one selected.
    /// </summary>
    public void LightPlacement()
    {
        MapOptions.objectPlacementType = MapOptions.ObjectPlacementType.None;
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();

        if (!IsStandaloneLightPlacement())
        {
            List<DrasavoTilePresetBase> selectedContent = new List<DrasavoTilePresetBase>();
            DrasavoTilePresetBase light = new DrasavoTilePresetBase("Light Source", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image);
            selectedContent.Add(light);
            SelectedContentManager.SetContentSelected(selectedContent);
            SelectedContentManager.SetBuildMode(false);
        }
        ghostTile = new LightGhostTile();
        placementMode = new LightSourcePlacement();
        ghostTile.Initialize(mapTileHolder);
    }

    /// <summary>
    /// Exact name match plus the built-in pack and creator strings; a null preset gives false.
    /// </summary>
    private bool IsStandaloneLightPlacement(DrasavoTilePresetBase preset)
    {
        if (preset == null)
        {
            return false;
        }

        if (preset.PresetName == "Light Source" && preset.TilePack == "MastersToolkit" && preset.TileCreator == "Quavobex")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True in the Light object type, or when the built-in light preset is selected; build mode is
    /// not consulted here.
    /// </summary>
    public bool IsStandaloneLightPlacement()
    {
        if(MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Light)
        {
            return true;
        }
        return IsStandaloneLightPlacement(SelectedContentManager.CurrentlySelectedPreset);
    }


    /// <summary>
    /// If a built-in colour preset is already selected in a placement type, the existing preset is
    /// retinted and reselected. Build mode is then turned on, or, if already on, the ghost is
    /// rebuilt through SelectTile so it shows the new tint. Otherwise a new colour preset is
    /// created.
    /// </summary>
    public void FlatColourPlacement(Color c)
    {
        if(IsFlatColourPreset(SelectedContentManager.CurrentlySelectedPreset) && MapOptions.ObjectPlacementTypeIsPlacement)
        {
            Debug.Log("Is flat colour already");
            DrasavoTilePresetBase preset = SelectedContentManager.CurrentlySelectedPreset;
            preset.SetTint(c);
            List<DrasavoTilePresetBase> newSelection = new List<DrasavoTilePresetBase>();
            newSelection.Add(preset);
            SelectedContentManager.SetContentSelected(newSelection);
            if (!SelectedContentManager.BuildMode)
            {
                SelectedContentManager.SetBuildMode(true);
            }
            else
            {
                SelectTile(SelectedContentManager.CurrentlySelectedPreset);
            }
        } else
		{
			DrasavoTilePresetBase preset = new DrasavoTilePresetBase("Colour", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image);
            // The new preset keeps Line or Replace when one is active; every other type falls back
            // to Tile, so colour is painted as terrain by default.
            if(MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Line)
            {
                preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Line);
            }
            else if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Replace)
            {
                preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Replace);
            }
            else
            {
                preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Tile);
            }
			preset.SetTint(c);
			List<DrasavoTilePresetBase> selectedContent = new List<DrasavoTilePresetBase>();
			selectedContent.Add(preset);
			SelectedContentManager.SetContentSelected(selectedContent);
			// As with the other built-in presets, the selection is made with build mode false.
			SelectedContentManager.SetBuildMode(false);
		}
    }

    /// <summary>
    /// Identifies the built-in flat colour preset by exact name plus pack and creator; a null
    /// preset gives false.
    /// </summary>
    private bool IsFlatColourPreset(DrasavoTilePresetBase preset)
    {
        if (preset == null)
        {
            return false;
        }

        if (preset.PresetName == "Colour" && preset.TilePack == "MastersToolkit" && preset.TileCreator == "Quavobex")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks only the selected preset, not the object type.
    /// </summary>
    public bool IsFlatColourPlacement()
    {
		return this.IsFlatColourPreset(SelectedContentManager.CurrentlySelectedPreset);
    }

	/// <summary>
	/// The preset name records one- or two-sided shadow, and the line is placed on the terrain
	/// layer with the given opacity.
	/// </summary>
	public void LineShadowPlacement(bool oneSided, float opacity)
    {
		DrasavoTilePresetBase preset = new DrasavoTilePresetBase(oneSided ? "LineShadow-OneSided" : "LineShadow-TwoSided", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image);
		preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Line);
		preset.SetOnTerrainLayer(true);
        preset.SetOpacity(opacity);
		List<DrasavoTilePresetBase> selectedContent = new List<DrasavoTilePresetBase>();
		selectedContent.Add(preset);
		SelectedContentManager.SetContentSelected(selectedContent);
		SelectedContentManager.SetBuildMode(false);
	}

	/// <summary>
	/// Placed as a soft black terrain brush. The opacity is divided by 3 into the shared tile
	/// opacity, so an opacity of 0.6 gives 0.2.
	/// </summary>
	public void BrushShadowPlacement(float opacity)
	{
		DrasavoTilePresetBase preset = new DrasavoTilePresetBase("BrushShadow", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image);
		preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Tile);
		preset.SetTint(Color.black);
		preset.SetOnTerrainLayer(true);
        MapOptions.SetSoftBrush(true);
        MapPlacementOptions.tileOpacity = opacity / 3f;  
		List<DrasavoTilePresetBase> selectedContent = new List<DrasavoTilePresetBase>();
		selectedContent.Add(preset);
		SelectedContentManager.SetContentSelected(selectedContent);
		SelectedContentManager.SetBuildMode(false);
        // The Brush placement type is set last, after the new selection is made.
        MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, true);

	}

	/// <summary>
	/// True for the three built-in shadow presets (one-sided line, two-sided line, brush) with the
	/// built-in pack and creator; a null preset gives false.
	/// </summary>
	private bool IsShadowPreset(DrasavoTilePresetBase preset)
    {
        if(preset == null) { return false; }
        if((preset.PresetName == "LineShadow-OneSided" || preset.PresetName == "LineShadow-TwoSided" || preset.PresetName == "BrushShadow") &&
            preset.TilePack == "MastersToolkit" && preset.TileCreator == "Quavobex")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Based only on the selected preset, whatever the object type.
    /// </summary>
    public bool IsShadowPlacement()
    {
        return IsShadowPreset(SelectedContentManager.CurrentlySelectedPreset);
    }

    /// <summary>
    /// A blur preset with the current strength and 0.25 opacity is always built, but it is selected
    /// only when a blur preset is not already selected. Repeated calls therefore keep the existing
    /// blur selection and its strength.
    /// </summary>
    public void BlurPlacement()
    {
        DrasavoTilePresetTileableBlur preset = new DrasavoTilePresetTileableBlur(new DrasavoTilePresetBase("Blur", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image), false);
        
        preset.SetBlurStrength(MapPlacementOptions.blurStrength);
        preset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Tile);
        preset.SetOpacity(0.25f);
        if(!IsBlurPlacement()) {
            List<DrasavoTilePresetBase> selectedContent = new List<DrasavoTilePresetBase>();
            selectedContent.Add(preset);
            SelectedContentManager.SetContentSelected(selectedContent);
            SelectedContentManager.SetBuildMode(false);
        }
    }

    /// <summary>
    /// Recognized by type alone: any DrasavoTilePresetTileableBlur counts, with no name check.
    /// </summary>
    private bool IsBlurPlacement(DrasavoTilePresetBase preset)
    {
        if (preset == null) { return false; }
        if (preset is DrasavoTilePresetTileableBlur)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks the selected preset.
    /// </summary>
    public bool IsBlurPlacement()
    {
        return IsBlurPlacement(SelectedContentManager.CurrentlySelectedPreset);
    }

    // Eyedropper or "Content Selector"
    public void EyedropperPlacement()
    {
        // Clears every selection before switching, so the picker starts empty. The empty ghost is
        // not initialized, and build mode is turned on after the ContentSelector type and Single
        // placement are set.
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();
        TileManager.DeselectAll();
        SelectedContentManager.RemoveAllSelectedContent();
        ghostTile = new EmptyGhost();
        placementMode = new EyedropperPlacement();
        Debug.Log("Placement set: " + placementMode?.ToString());

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.ContentSelector, false);        
        MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
        SelectedContentManager.SetBuildMode(true);
    }

    public void TextPlacement()
    {
        // Builds a hidden text preset from the current placement text and colour with the Text
        // default placement type, and selects it with build mode false. No new tool or ghost is
        // created here.
        Debug.Log("Text placemenet!");
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();

        DrasavoTilePresetText textPreset = new DrasavoTilePresetText(MapPlacementOptions.placementText);
        textPreset.SetTint(MapPlacementOptions.textColour);
        textPreset.SetDefaultPlacementType(MapOptions.ObjectPlacementType.Text);
        textPreset.SetHidden(true);

        List<DrasavoTilePresetBase> selectedContent = new List<DrasavoTilePresetBase>();
        selectedContent.Add(textPreset);
        SelectedContentManager.SetContentSelected(selectedContent);
        SelectedContentManager.SetBuildMode(false);
    }

    /// <summary>
    /// True in the Text object type, or when the selected preset is a built-in text preset.
    /// </summary>
    public bool IsTextPlacement()
    {
        if(MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Text)
        {
            return true;
        }
        return this.IsTextPlacement(SelectedContentManager.CurrentlySelectedPreset);
    }

    /// <summary>
    /// Built-in text presets have names starting with "TEXT:" plus the built-in pack and creator; a
    /// null preset gives false.
    /// </summary>
    private bool IsTextPlacement(DrasavoTilePresetBase preset)
    {
        if (preset == null) { return false; }
        if(preset.PresetName.StartsWith("TEXT:") && preset.TilePack == "MastersToolkit" && preset.TileCreator == "Quavobex")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Switches to the Eraser type in Brush placement and deselects map tiles afterwards; the
    /// selected content is kept.
    /// </summary>
    public void EraserTool()
    {
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();
        ghostTile = new EraserGhost();

		placementMode = new EraserPlacement();

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Eraser, false);
        MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, false);

		ghostTile.Initialize(mapTileHolder);
        TileManager.DeselectAll();
    }

    /// <summary>
    /// Clears all selections and uses Single placement. When a name is given, the bookmark tool is
    /// given the identifier and name before the first click.
    /// </summary>
    public void BookmarkPlacement(string bIdentifier = null, string bName = null)
    {
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();
        TileManager.DeselectAll();
        SelectedContentManager.RemoveAllSelectedContent();
        ghostTile = new EraserGhost();  // To remove the place-able tile
		placementMode = new MapBookmarkPlacement();

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Bookmark, false);
        MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);

        if (bName != null)
        {
            ((MapBookmarkPlacement)placementMode).PreSetName(bIdentifier, bName);
        }

        ghostTile.Initialize(mapTileHolder);
    }

    // Pinging...
    public void MapPingPlacement()
    {
        // Relies on ProcessCommand having set the placement type to Single, Circle or Tile to
        // choose the cursor. The object type itself is not changed here.
        Debug.Log("Map ping placeent 2");
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();
        TileManager.DeselectAll();
        SelectedContentManager.RemoveAllSelectedContent();
        ghostTile = new EmptyGhost();   // To remove the place-able tile
		placementMode = new MapPingPlacement();

        ghostTile.Initialize(mapTileHolder);
        if(MapOptions.placementType == MapOptions.PlacementType.Single)
        {
            CursorManager.SetCursor(CursorManager.CursorHovering.Ping);
        }
        else if(MapOptions.placementType == MapOptions.PlacementType.Circle)
        {
            CursorManager.SetCursor(CursorManager.CursorHovering.PingAlert);
        }
        else if(MapOptions.placementType == MapOptions.PlacementType.Tile)
        {
            CursorManager.SetCursor(CursorManager.CursorHovering.PingQuestion);
        }
    }

    /// <summary>
    /// The direction is stored in the placement type: above uses Line and below uses Polygon.
    /// </summary>
    public void LayerPlacement(bool above)
    {
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();

        ghostTile = new EmptyGhost();   // So no tile is placed...
		placementMode = new LayerPlacement();

        ghostTile.Initialize(mapTileHolder);

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.LayerSelection, false);
        MapOptions.SetPlacementType(above ? MapOptions.PlacementType.Line : MapOptions.PlacementType.Polygon, false);
    }

    /// <summary>
    /// Argument 0 gives the straight tool and 1 the arc tool. Any other value leaves placementMode
    /// null after ResetPlacements, so presses do nothing. The arc size itself comes from
    /// MeasurementPanel.arcSize, set by the caller.
    /// </summary>
    public void MeasurementPlacement(int placementType)
    {
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);

        TileManager.DeselectAll();
        SelectedContentManager.RemoveAllSelectedContent();
        ResetPlacements();

        ghostTile = new EmptyGhost();   // So no tile is placed...
        if(placementType == 0)
        {
            placementMode = new StraightMeasurementPlacement();
        }
        else if(placementType == 1)
        {
            placementMode = new MeasurementArcPlacement();
        }

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Measurement, false);
        MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
    }

    /// <summary>
    /// Clears all selections and uses the single-click object selection tool, with an empty ghost.
    /// </summary>
    public void SelectPlayerCameraFollowPlacement()
    {
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
        ResetPlacements();
        TileManager.DeselectAll();
        SelectedContentManager.RemoveAllSelectedContent();
        ghostTile = new EmptyGhost();
        placementMode = new SelectObjectPlacement();
        Debug.Log("Placement set: " + placementMode?.ToString());

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.ObjectSelection, false);
        MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
    }

    /// <summary>
    /// Places a group at a given world position without user input. It sets up the group pair,
    /// calls StartPlacement once at pos and immediately forgets the brush. currentTile is not
    /// changed.
    /// </summary>
    public void ForceGroupPlacement(DrasavoTilePresetGroup tilePreset, Vector2 pos)
    {
        ResetPlacements();
        ghostTile = new GroupObjectGhostTile();
        placementMode = new GroupObjectTilePlacement();

        ghostTile.Initialize(mapTileHolder);
        ghostTile.SetTile(tilePreset);

        placementMode.StartPlacement(tilePreset, pos, mapTileHolder);
        ForgetBrush();
    }

    /// <summary>
    /// Polygon fog uses the eraser ghost so no tile preview appears. The object type is set to FoW
    /// after the pair is built.
    /// </summary>
    public void PolygonFogPlacement()
    {
        ResetPlacements();
        ghostTile = new EraserGhost();
        placementMode = new PolygonFogPlacement();
        ghostTile.Initialize(mapTileHolder);
        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.FoW, true);
    }

    /// <summary>
    /// Same setup as the polygon fog tool, but fog is shaped by dragging a box.
    /// </summary>
    public void BoxDragFogPlacement()
    {
        ResetPlacements();
        ghostTile = new EraserGhost();
        placementMode = new BoxDragFogPlacement();
        ghostTile.Initialize(mapTileHolder);
        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.FoW, true);
    }
}
