/*
 * Holds the fog-of-war settings as static state and broadcasts changes through static events that
 * the brush, buttons, dropdown and cameras listen to. Setters update their field, persist some
 * values through ConfigFileManager, raise their event and, where the rendered fog changes, call
 * UpdateFog. UpdateFog only sets a flag; LateUpdate then refreshes the main and player FogOfWar
 * components at most once per frame. Start caches both FogOfWar components and loads saved
 * settings, so static methods that use mainFoW or playerFoW directly rely on Start having run.
 */
using FoW;
using UnityEngine;
using UnityEngine.UI;

public delegate void FogTypeEvent(FogOfWarOptions.FogType type);
public delegate void FogBrushShapeEvent(FogOfWarShapeType shape);

public class FogOfWarOptions : MonoBehaviour
{
    public enum FogType { None, Brush, Erase };
    /// <summary>
    /// NoFog is an alias for None, so the two names compare equal.
    /// </summary>
    public enum FogMode { Brush, BrushVision, Vision, TerrainVision, None, NoFog = None };

    public static FogType brushType = FogType.None;
    public static FogOfWarShapeType brushShape = FogOfWarShapeType.Circle;
    public static bool fogEnabled = false;
    public static float brushSize;
    public static float dmFogVisibility = 0.5f;
    public static FogMode fogMode = FogMode.BrushVision;
    public static bool hideAlreadySeen = true;
    public static bool simulateDarkness = false;
    /// <summary>
    /// Cached in Start; LateUpdate fetches them again if they are null.
    /// </summary>
    private static FogOfWar mainFoW, playerFoW;
    public static bool fogWarningTextEnabled = true;

    /// <summary>
    /// Overwritten in Start from the saved quality level through SetFogQuality.
    /// </summary>
    public static float fogOfWarQuality = 0.25f;
    public static Color fogColour = Color.black;
    public static Color fogBrushColour = Color.black;

    public static event BoolEvent OnFogEnabled;
    public static event FloatEvent OnFogBrushSizeChanged;
    public static event FogTypeEvent OnFogTypeChanged;
    public static event FogBrushShapeEvent OnFogBrushShapeChanged;
    public static event BoolEvent OnLightAffectFogChanged;
    public static event VoidEvent OnFogPersistsChanged;
    public static event VoidEvent OnSimulateDarknessChanged;
    public static event VoidEvent OnFogBrushColourUpdated;
    public static event BoolEvent OnFogOfWarWarningTextEnabledUpdated;

    // Start is called before the first frame update
    void Start()
    {
        mainFoW = CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWar>();
        playerFoW = CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FogOfWar>();

        SetFogOfWarWarningTextEnabled(ConfigFileManager.GetVariable("FogOfWarWarningTextEnabled", true));
        // Quality is stored as a level from 0 to 3, default 1, which SetFogQuality maps to 0.4.
        SetFogQuality(ConfigFileManager.GetVariable("FogOfWarQuality", 1));
        SetDMFogVisibility(ConfigFileManager.GetVariable("DMFogVisibility", 0.5f));
        SetFogBrushColour(ConfigFileManager.GetVariable("FogBrushColour", Color.black));
        SetBrushSize(ConfigFileManager.GetVariable("FogBrushSize", 1f));

        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    private void ProcessHotkey(string command)
    {

        // Hotkey commands are matched on exact strings, and an unknown command does nothing.
        switch (command)
        {
            case "Fog of War On":
                EnableFog();
                break;
            case "Fog of War Off":
                DisableFog();
                break;
            case "Toggle Fog of War":
                if (fogEnabled)
                {
                    DisableFog();
                } else
                {
                    EnableFog();
                }
                break;
            case "Reset fog":
                SetFullFog();
                break;
            case "Clear all fog":
                ClearFullFog();
                break;
            case "Fog mode: Brush Only":
                SetFogMode(FogMode.Brush);
                break;
            case "Fog mode: Brush + Vision":
                SetFogMode(FogMode.BrushVision);
                break;
            case "Fog mode: Vision Only":
                SetFogMode(FogMode.Vision);
                break;
            case "Fog brush type: Hide":
                SetBrushType(FogType.Brush);
                break;
            case "Fog brush type: Reveal":
                SetBrushType(FogType.Erase);
                break;
            case "Fog brush shape: Circle":
                SetBrushShape(FogOfWarShapeType.Circle);
                break;
            case "Fog brush shape: Square":
                SetBrushShape(FogOfWarShapeType.Square);
                break;
            case "Fog brush shape: Box Drag":
                SetBrushShape(FogOfWarShapeType.BoxDrag);
                break;
            case "Fog brush shape: Polygon":
                SetBrushShape(FogOfWarShapeType.Polygon);
                break;
        }
    }

    public void LateUpdate()
    {
        // Combines any number of UpdateFog calls in a frame into one refresh of both views, run
        // after all Update handlers.
        if (updateFogThisFrame)
        {
            if(mainFoW == null)
            {
                mainFoW = CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWar>();
            }
            if(playerFoW == null)
            {
                playerFoW = CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FogOfWar>();
            }
            mainFoW.ManualUpdate();
            playerFoW.ManualUpdate();
            updateFogThisFrame = false;
        }
    }

    public static void EnableFog()
    {
        fogEnabled = true;
        if (OnFogEnabled != null)
            OnFogEnabled(fogEnabled);
        UpdateFog();
    }

    public static void DisableFog()
    {
        fogEnabled = false;
        if (OnFogEnabled != null)
            OnFogEnabled(fogEnabled);
        // Turning fog off also sets the brush type to None, which ends any painting mode.
        ForgetBrush();
    }

    public static void ToggleFog()
    {
        if (fogEnabled)
        {
            DisableFog();
        } else
        {
            EnableFog();
        }
    }

    public static void SetFullFog()
    {
        // Writes 255 into both views; ClearFullFog does the same with 0.
        mainFoW.SetAll(255);
        playerFoW.SetAll(255);

        UpdateFog();
    }

    public static void ClearFullFog()
    {
        mainFoW.SetAll(0);
        playerFoW.SetAll(0);

        UpdateFog();
    }

    public static void SetFogOfWarWarningTextEnabled(bool val)
    {
        fogWarningTextEnabled = val;

        ConfigFileManager.SetConfigVariable("FogOfWarWarningTextEnabled", val);

        if (OnFogOfWarWarningTextEnabledUpdated != null)
            OnFogOfWarWarningTextEnabledUpdated(val);
    }

    public static void SetBrushType(FogType brush)
    {
        Debug.Log("Build mode: " + SelectedContentManager.BuildMode);

        // Activating a brush deselects tiles and content and switches placement to fog brushing.
        // Returning to None from an active brush clears them too, but only outside build mode, so
        // build-mode selections are kept.
        if(brush != FogType.None)
        {
            Debug.Log("Removing selected content due to fog");
            TileManager.DeselectAll();
            SelectedContentManager.RemoveAllSelectedContent();
            MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.FoW, false);
            MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, false);
        } else if(brushType != FogType.None && !SelectedContentManager.BuildMode)
        {
            Debug.Log("Removing selected content due to fog");
            SelectedContentManager.RemoveAllSelectedContent();
            TileManager.DeselectAll();
            MapOptions.SetPlacementType(MapOptions.PlacementType.None, false);
            MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, false);
        }
        FogType oldBrush = brushType;
        brushType = brush;
        // Listeners hear only real changes: setting the same type twice raises nothing, though the
        // deselection above still runs.
        if (OnFogTypeChanged != null && brushType != oldBrush)
            OnFogTypeChanged(brushType);

        Debug.Log("My brush type: " + brushType);
    }

    public static void ForgetBrush()
    {
        SetBrushType(FogType.None);
    }

    public static void SetBrushShape(FogOfWarShapeType shape)
    {
        FogOfWarShapeType oldBrush = brushShape;
        // Choosing a shape with no brush active turns on Erase first, so picking a shape always
        // leaves a brush type set.
        if(brushType == FogType.None)
        {
            SetBrushType(FogType.Erase);
        }
        brushShape = shape;
        MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, false);
        if (OnFogBrushShapeChanged != null && oldBrush != shape)
            OnFogBrushShapeChanged(brushShape);

        // Polygon and box drag hand off to PlaceMapTile's placement modes after the event;
        // FogOfWarBrush hides its cursor for these shapes.
        if(shape == FogOfWarShapeType.Polygon)
        {
            PlaceMapTile.instance.PolygonFogPlacement();
        }

        if(shape == FogOfWarShapeType.BoxDrag)
        {
            PlaceMapTile.instance.BoxDragFogPlacement();
        }
    }

    public static void SetBrushSize(float size)
    {
        brushSize = size;

        ConfigFileManager.SetConfigVariable("FogBrushSize", size);

        if (OnFogBrushSizeChanged != null)
            OnFogBrushSizeChanged(brushSize);
    }

    public static void SetFogQuality(int quality)
    {
        // Maps levels 0 to 3 to 0.1, 0.4, 0.7 and 1, and any other level to 1; the raw level, not
        // the mapped value, is what gets saved.
        switch (quality)
        {
            case 0:
                fogOfWarQuality = 0.1f;
                break;
            case 1:
                fogOfWarQuality = 0.4f;
                break;
            case 2:
                fogOfWarQuality = 0.7f;
                break;
            case 3:
                fogOfWarQuality = 1f;
                break;
            default:
                fogOfWarQuality = 1;
                break;
        }

        ConfigFileManager.SetConfigVariable("FogOfWarQuality", quality);
    }

    public static void SetFogMode(FogMode f)
    {
        fogMode = f;
        // Only Vision mode keeps fog on areas already seen: 1 when hideAlreadySeen is set,
        // otherwise 0.75. Every other mode uses 0.
        mainFoW.partialFogAmount = f == FogMode.Vision ? (hideAlreadySeen ? 1f : 0.75f) : 0f;
        playerFoW.partialFogAmount = f == FogMode.Vision ? (hideAlreadySeen ? 1f : 0.75f) : 0f;
        if(OnFogPersistsChanged != null)
        {
            OnFogPersistsChanged();
        }
        // Vision with hideAlreadySeen also refogs both views, so areas revealed earlier are hidden
        // again.
        if(f == FogMode.Vision && hideAlreadySeen)
        {
            SetFullFog();
        }
        UpdateFog();
    }

    public static void HideAlreadySeen(bool value)
    {
        hideAlreadySeen = value;
        // Reruns SetFogMode so the partial fog amount is recomputed with the new value.
        SetFogMode(fogMode);
    }

    public static void SetFogColour(Color c)
    {
        fogColour = c;
        // The main view uses the fog colour with alpha dmFogVisibility, e.g. 0.5 makes it half
        // transparent, while the player view gets the full colour.
        mainFoW.fogColor = new Color(c.r, c.g, c.b, dmFogVisibility);
        playerFoW.fogColor = c;

        UpdateFog();
    }

    public static void SetFogBrushColour(Color c)
    {
        fogBrushColour = c;

        // The brush colour is broadcast but not applied to any FogOfWar; FogOfWarBrush tints its
        // cursor sprite with it.
        if (OnFogBrushColourUpdated != null)
            OnFogBrushColourUpdated();

        ConfigFileManager.SetConfigVariable("FogBrushColour", c);
    }

    public static void SetDMFogVisibility(float value)
    {
        dmFogVisibility = value;

        ConfigFileManager.SetConfigVariable("DMFogVisibility", value);

        // Reapplies the current colour so the new alpha reaches the main view.
        SetFogColour(fogColour);
    }

    public static void SetSimulateDarkness(bool sim)
    {
        simulateDarkness = sim;

        if (OnSimulateDarknessChanged != null)
            OnSimulateDarknessChanged();
    }

    private static bool updateFogThisFrame = false;
    /// <summary>
    /// Copies fogEnabled, so requests made while fog is off are dropped rather than queued.
    /// </summary>
    public static void UpdateFog()
    {
        updateFogThisFrame = fogEnabled;
    }
}
