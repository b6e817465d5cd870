/*
 * Holds the measurement tool's settings in static fields that other code reads, and keeps them in
 * step with the saved config and this panel's controls. Start calls Initialize to load every
 * setting from config, then copies the values into the input field, checkboxes, dropdown and
 * colour selector. Each setter updates one static and saves it under the same config key that
 * Initialize reads. The arc size picks the placement mode passed to PlaceMapTile: 0 for freehand,
 * 1 for arc. A lazily created list tracks persistent measurements, and a static event, raised
 * through PersistentMeasurementCountChanged, shows or hides the clear button to match its count.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeasurementPanel : MonoBehaviour
{
    private bool initialized = false;
    /// <summary>
    /// Static, so every reader sees the same value; the methods below branch on it, with 0
    /// selecting freehand placement (mode 0) and any other value selecting arc placement (mode 1).
    /// </summary>
    public static float arcSize = 0;

    public DrasavoSlider arcSizeSlider;
    public DrasavoCheckbox persistentCheckbox;
    public DrasavoCheckbox visibleToPlayerCheckbox;
    public DrasavoInputField squareSizeInput;
    public DrasavoDropdown unitsDropdown;
    public DrasavoColourSelector colourSelector;
    public DrasavoCheckbox playerTextCheckbox, coordinateTextCheckbox, distanceSquareTextCheckbox, distanceUnitsTextCheckbox;
    public GameObject clearPersistentMeasurementsBtn;

    /// <summary>
    /// Raised by both ClearPersistentMeasurements and RemoveAllMeasurement; this class only raises
    /// it, and its subscribers do the removing.
    /// </summary>
    public static event VoidEvent OnRemoveAllMeasurement;

    /// <summary>
    /// Initialize overwrites these from config, so the initializers here only apply until it has
    /// run.
    /// </summary>
    public static bool persistent = false;
    public static bool visibleToPlayers = true;
    public static float squareSize = 5f;
    public static UnitConversion.DistanceUnit unit;
    public static Color colour = Color.white;

    // Granular measurement text options
    public static bool playerTextActive = true, coordinateTextActive = true, distanceSquareTextActive = true, distanceUnitTextActive = true;

    // Persistent measurements (shared across all measurement tool instances)
    private static List<GameObject> persistentMeasurements;
    /// <summary>
    /// Keeps OnEnable from adding SetPersistentMeasurementsState to the static event twice;
    /// OnDisable clears it so the next OnEnable subscribes again.
    /// </summary>
    private static bool persistentMeasurementSubscribed = false;

    public static event VoidEvent OnPersistentMeasurementCountChanged;

    /// <summary>
    /// Creates the list on first read, so callers never get null from this property.
    /// </summary>
    public static List<GameObject> PersistentMeasurements
    {
        get
        {
            if (persistentMeasurements == null)
                persistentMeasurements = new List<GameObject>();
            return persistentMeasurements;
        }
    }

    void Start()
    {
        // Must come first: the assignments below read the statics, and before Initialize they
        // would still hold their field defaults rather than the saved settings.
        Initialize();

        squareSizeInput.text = squareSize.ToString();
        persistentCheckbox.isOn = persistent;
        visibleToPlayerCheckbox.isOn = visibleToPlayers;
        colourSelector.ExternalSetColour(colour);

        // Dropdown indexes match SetSquareUnits, with 0 for foot, 1 for meter and 2 for inch; any
        // other unit shows index 0.
        switch (unit)
        {
            case UnitConversion.DistanceUnit.foot:
                unitsDropdown.value = 0;
                break;
            case UnitConversion.DistanceUnit.meter:
                unitsDropdown.value = 1;
                break;
            case UnitConversion.DistanceUnit.inch:
                unitsDropdown.value = 2;
                break;
            default:
                unitsDropdown.value = 0;
                break;
        }
        unitsDropdown.RefreshShownValue();

        playerTextCheckbox.isOn = playerTextActive;
        coordinateTextCheckbox.isOn = coordinateTextActive;
        distanceSquareTextCheckbox.isOn = distanceSquareTextActive;
        distanceUnitsTextCheckbox.isOn = distanceUnitTextActive;
    }

    public void Initialize()
    {
        // Each second argument is the value used when the key isn't in config; the unit is stored
        // as the enum's int and cast back here.
        persistent = ConfigFileManager.GetVariable("MeasurementPersistent", false);
        squareSize = ConfigFileManager.GetVariable("MeasurementSquareSize", 5f);
        unit = (UnitConversion.DistanceUnit)ConfigFileManager.GetVariable("MeasurementUnit", (int)UnitConversion.DistanceUnit.foot);
        colour = ConfigFileManager.GetVariable("MeasurementColour", Color.white);
        visibleToPlayers = ConfigFileManager.GetVariable("MeasurementVisibleToPlayers", true);
        playerTextActive = ConfigFileManager.GetVariable("MeasurementPlayerTextActive", true);
        coordinateTextActive = ConfigFileManager.GetVariable("MeasurementCoordinateTextActive", true);
        distanceSquareTextActive = ConfigFileManager.GetVariable("MeasurementDistanceSquareTextActive", true);
        distanceUnitTextActive = ConfigFileManager.GetVariable("MeasurementDistanceUnitTextActive", true);

        if (!initialized)
        {
            initialized = true;
        }
    }

    private void OnEnable()
    {
        if (!persistentMeasurementSubscribed)
        {
            OnPersistentMeasurementCountChanged += SetPersistentMeasurementsState;
            persistentMeasurementSubscribed = true;
        }
        // Runs on every enable, so the clear button matches the list even if its count changed
        // while the panel was disabled.
        SetPersistentMeasurementsState();
    }

    private void OnDisable()
    {
        OnPersistentMeasurementCountChanged -= SetPersistentMeasurementsState;
        persistentMeasurementSubscribed = false;
    }

    private void SetPersistentMeasurementsState()
    {
        if (persistentMeasurements == null)
            persistentMeasurements = new List<GameObject>();
        // The button is shown only while at least one persistent measurement exists; 0 hides it.
        clearPersistentMeasurementsBtn.SetActive(persistentMeasurements.Count > 0);
    }

    /// <summary>
    /// Lets code that adds or removes persistent measurements refresh the clear button without
    /// holding a reference to this panel.
    /// </summary>
    public static void PersistentMeasurementCountChanged()
    {
        OnPersistentMeasurementCountChanged?.Invoke();
    }

    public void SetMeasurement(int measurement)
    {
        PlaceMapTile.instance.MeasurementPlacement(measurement);
    }

    /// <summary>
    /// Re-applies the placement mode for the current arcSize without changing the value.
    /// </summary>
    public void SetMeasurementPlacement()
    {
        if (arcSize == 0)
        {
            // We are freehand
            SetMeasurement(0);
        }
        else
        // We are in "Arc" mode
        {
            SetMeasurement(1);
        }
    }

    /// <summary>
    /// Empty or unparsable text returns early and leaves squareSize and config unchanged; for
    /// example "7.5" stores 7.5 and "abc" stores nothing. float.TryParse here follows the current
    /// culture's number format.
    /// </summary>
    public void SetSquareSize(string value) 
    {
        Debug.Log("Value: " + value);
        if (string.IsNullOrEmpty(value))
            return;

        float f;
        if (!float.TryParse(value, out f))
            return;

        squareSize = f;
        ConfigFileManager.SetConfigVariable("MeasurementSquareSize", f);
    }

    /// <summary>
    /// A value other than 0, 1 or 2 leaves the previous unit in place but still writes it to
    /// config.
    /// </summary>
    public void SetSquareUnits(int value)
    {
        if (value == 0)
            unit = UnitConversion.DistanceUnit.foot;

        if (value == 1)
            unit = UnitConversion.DistanceUnit.meter;

        if (value == 2)
            unit = UnitConversion.DistanceUnit.inch;

        ConfigFileManager.SetConfigVariable("MeasurementUnit", (int)unit);
    }

    public void SetPersistent(bool val)
    {
        persistent = val;
        ConfigFileManager.SetConfigVariable("MeasurementPersistent", val);
    }

    public void SetVisibleToPlayers(bool val)
    {
        visibleToPlayers = val;
        ConfigFileManager.SetConfigVariable("MeasurementVisibleToPlayers", val);
    }

    /// <summary>
    /// For example, s = 0 selects freehand placement (mode 0) and s = 45 selects arc placement
    /// (mode 1).
    /// </summary>
    public void UpdateArcSize(float s)
    {
        arcSize = s;

        if (arcSize == 0)
        {
            // We are freehand
            SetMeasurement(0);
        }
        else
        // We are in "Arc" mode
        {
            SetMeasurement(1);
        }
    }

    /// <summary>
    /// Unlike UpdateArcSize, this also moves the slider so it shows the new angle.
    /// </summary>
    public void SetArcMeasurementWithAngle(float angle)
    {
        arcSize = angle;
        arcSizeSlider.value = angle;
        if (angle == 0)
        {
            // We are freehand
            SetMeasurement(0);
        }
        else
        // We are in "Arc" mode
        {
            SetMeasurement(1);
        }
    }

    public static void ClearPersistentMeasurements()
    {
        OnRemoveAllMeasurement?.Invoke();
    }

    public void RemoveAllMeasurement()
    {
        OnRemoveAllMeasurement?.Invoke();
    }

    public void StartSetColour()
    {
        // The selector reports the chosen colour back through SetColour, which stores it and saves
        // it to config.
        colourSelector.SelectColour(SetColour, colour, Color.white);
    }

    private void SetColour(Color c)
    {
        colour = c;
        ConfigFileManager.SetConfigVariable("MeasurementColour", c);
    }

    /// <summary>
    /// This setter and the three after it follow the same pattern: set one static text flag and
    /// save it under its own config key.
    /// </summary>
    public void SetPlayerTextActive(bool val)
    {
        playerTextActive = val;
        ConfigFileManager.SetConfigVariable("MeasurementPlayerTextActive", val);
    }

    public void SetCoordinateTextActive(bool val)
    {
        coordinateTextActive = val;
        ConfigFileManager.SetConfigVariable("MeasurementCoordinateTextActive", val);
    }

    public void SetDistanceSquareTextActive(bool val)
    {
        distanceSquareTextActive = val;
        ConfigFileManager.SetConfigVariable("MeasurementDistanceSquareTextActive", val);
    }

    public void SetDistanceUnitTextActive(bool val)
    {
        distanceUnitTextActive = val;
        ConfigFileManager.SetConfigVariable("MeasurementDistanceUnitTextActive", val);
    }
}
