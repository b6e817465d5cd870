/*
 * Holds the map editor's current placement settings as static state shared across the program:
 * tile, line, object, light, animation, barrier, text and blur options, plus randomisation ranges.
 * Initialize hooks the shift-key event, so each press rolls new hue, saturation, brightness,
 * rotation and scale values within the configured ranges and raises OnRandomisationChanged. Manual
 * rotation and scale adjustments build up separately until ResetAdditions clears them. Barrier
 * presets start from the defaults and then override chosen flags, while the remaining methods only
 * raise change events for their subscribers.
 */
using UnityEngine;

public class MapPlacementOptions
{
    public static bool layerPlacement;
    public static bool flipX = false;
    public static bool flipY = false;
    public static ArkenNoteUpgrade contentLinkPreset;
    public static event VoidEvent OnPlacementChanged;   // placement options gui, updated on piece selected or changed

    public static float tileBrushWidth = 2.56f;
    public static float tileOpacity = 1f;
    public static bool tileSoftBrush = true;

    public static bool useDefaultLineWidth = true;
    public static float lineWidth = 0.48f;
    public static bool lineWorldspaceTex = false;
    public static bool lineOverhang = false;

    public static float objectDensity = 0.5f;
    public static float objectBrushSize = 2.56f;
    public static float objectRotation = 0f;
    public static float objectScale = 1f;
    public static int colliderMode = 0; // 0 otherwise it looks weird initially

    public static Color lightColor = new UnityEngine.Color(87f/255f, 81f/255f, 18f/255f);
    public static float lightRadius = 5f;
    public static float lightFOV = 360f;
    public static float lightIntensity = 1f;
    public static bool lightThroughFog = false;
    public static bool lightEmitsDarkness = false;
    public static bool lightUpdateType = true; // static true
    public static int lightQuality = 0; // normal
    public static bool lightFlickers = false;
    public static bool lightBlinks = false;
    // for randomisation in ApplyBrush
    public static bool randomise = false;   // only randomises when this is true
    public static float randomRotation = 180;
    public static float randomScaleMin = 0.75f;
    public static float randomScaleMax = 2.50f;
    public static float randomHue = 0.03f;
    public static float randomSaturation = 0.04f;
    public static float randomBrightness = 0.03f;
    // current randomising value, updated by a keybind
    public static float randomRotationValue = 0;
    public static float randomScaleValue = 1;
    public static float randomHueValue = 0;
    public static float randomSaturationValue = 0;
    public static float randomBrightnessValue = 0;
    private static float addedRotationValue = 0;
    public static float addedScaleValue = 1;

    // animation props
    public static bool playOnce = false;
    public static bool destroyAfterOnePlay = false;
    public static int animationGhostFrame = 0;

    // barrier props
    public static bool blockLight = true;
    public static bool blockVision = true;
    public static bool blockSound = true;
    public static bool blockMovement = true;
    public static bool blockToggleable = false;
    public static bool blockOneWay = false;
    public static bool blockOneWayDirection = false;

    // text fields
    public static string placementText = "Text test";
    public static Color textColour = Color.white;
    public static bool textOutline = false;
    public static float textOutlineWidth = 0.05f;
    public static Color textOutlineColour = Color.black;
    public static bool textBold = false;
    public static bool textItalic = false;
    public static bool textUnderline = false;
    public static float textFontSize = 24;

    // visual fields
    public static float blurStrength = 1f;

    public static float AddedRotationValue 
    { 
        // The stored rotation is offset by the main camera's current z angle, so placement follows
        // the view. For example, a stored 30 with the camera at 90 reads as 120. The setter stores
        // the raw value without removing the camera angle, so reading right after a set returns
        // the value plus the camera rotation.
        get => addedRotationValue + CameraManagement.GetCamera( CameraManagement.Cameras.Main).transform.eulerAngles.z;
        set => addedRotationValue = value;
    }

    public static void Initialize()
    {
        // Each call adds another subscription, so calling this more than once would roll the
        // random values several times per shift press.
        InputManager.OnShiftDown += UpdateRandomisationSettings;
    }

    public static void LightSettingsUpdated()
    {
        OnLightSettingsChanged?.Invoke();
    }

    // called once when the shift key is pressed
    public static void UpdateRandomisationSettings()
    {
        // get random values within range
        randomHueValue = UnityEngine.Random.Range(-randomHue, randomHue);
        randomSaturationValue = UnityEngine.Random.Range(-randomSaturation, randomSaturation);
        randomBrightnessValue = UnityEngine.Random.Range(-randomBrightness, randomBrightness);
        randomRotationValue = UnityEngine.Random.Range(-randomRotation, randomRotation);
        // Scale is drawn directly between the min and max rather than around zero, giving 0.75 to
        // 2.5 with the defaults.
        randomScaleValue = UnityEngine.Random.Range(randomScaleMin, randomScaleMax);

        // update any gui shtuff
        OnRandomisationChanged?.Invoke();
    }

    public static void UpdateAnimationGhostFrame()
    {
        OnAnimationGhostFrameChanged?.Invoke();
    }

    public static event VoidEvent OnLightSettingsChanged;
    public static event VoidEvent OnRandomisationChanged;
    public static event VoidEvent OnAnimationGhostFrameChanged;

    public static void AddRotation(float val)
    {
        // This changes the raw field, so the camera offset in AddedRotationValue is still added on
        // top when it is read.
        addedRotationValue += val;
    }

    public static void AddScale(float val)
    {
        addedScaleValue += val;
        // A step that would bring the scale to zero or below is undone. For example, 0.2 plus -0.5
        // gives -0.3 and reverts to 0.2, and 0.5 plus -0.5 gives 0 and reverts to 0.5.
        if (addedScaleValue <= 0)
            addedScaleValue -= val;
    }

    public static void ResetAdditions()
    {
        addedRotationValue = 0;
        addedScaleValue = 1;
    }

    public static void SetDefaultBarrierPlacementOptions()
    {
        // blockOneWayDirection is not touched here or by any preset, so it keeps whatever value it
        // already had.
        blockLight = true;
        blockVision = true;
        blockSound = true;
        blockMovement = true;
        blockToggleable = false;
        blockOneWay = false;
    }

    public static void SetBarrierPresetPlacement(string preset)
    {
        // Defaults are applied first, so any flag a preset leaves unset takes its default value,
        // and an unknown preset string ends with the defaults alone. "wall" sets the same values
        // as the defaults.
        SetDefaultBarrierPlacementOptions();

        switch (preset)
        {
            case "wall":
                blockLight = true;
                blockVision = true;
                blockSound = true;
                blockMovement = true;

                break;
            case "door":
                blockLight =    true;
                blockVision =   true;
                blockSound =    true;
                blockMovement = true;
                // A door blocks everything like a wall but can be toggled.
                blockToggleable = true;
                blockOneWay =   false;
                break;

            case "window":
                blockLight = false;
                blockVision = false;
                blockSound = true;
                blockMovement = true;
                break;
            // An illusion blocks light and vision but not sound or movement, and it is toggleable
            // and one-way.
            case "illusion":
                blockLight =    true;
                blockVision =   true;
                blockSound =    false;
                blockToggleable = true;
                blockOneWay =   true;
                blockMovement = false;
                break;
            case "custom":
                // "custom" clears all four block flags, and the defaults leave toggleable and
                // one-way false.
                blockLight =    false;
                blockMovement = false;
                blockVision =   false;
                blockSound =    false;
                break;
        }
    }
}
