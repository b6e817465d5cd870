/*
 * Owns the toolbar widgets and their persisted settings. Awake stores the singleton and writes
 * default active flags for eight widgets, only where the config has no value yet. Start then reads
 * each widget's active flag and colour from the config, sets the holder height, applies name
 * visibility and sprites, and listens for UI size changes. Widgets are looked up by display name
 * through GetWidget, and config keys are built from the same names, such as "WidgetActive-Edit"
 * and "WidgetColour-Edit". WidgetSettingsBlock and WidgetSettingsPanel work through instance,
 * GetWidget and EnableNames or DisableNames.
 */
using System.Collections.Generic;
using UnityEngine;

public class WidgetManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; other classes reach the manager through it, so it is null until this component
    /// has woken.
    /// </summary>
    public static WidgetManager instance;

    public Color defaultColour;

    const float fullWidth = 870f;
    const float noNameWidth = 530f;

    public GameObject mapFunctionsWidget;
    public GameObject editWidget;
    public GameObject timeOfDayWidget;
    public GameObject fogOfWarWidget;
    public GameObject levelsWidget;
    public GameObject bookmarksWidget;
    public GameObject diceWidget;
    public GameObject playerScreenWidget;
    public GameObject pingWidget;
    public GameObject overlaysWidget;
    public GameObject playerOverlayWidget;
    public GameObject measurementWidget;
    public GameObject gridOptionsWidget;
    public GameObject zoomWidget;
    public GameObject importWidget;
    public GameObject exportWidget;
    public GameObject touchWidget;
    public GameObject lightsWidget;
    public GameObject barriersWidget;
    public GameObject widgetSettingsWidget;

    /// <summary>
    /// UpdateWidth reads the first entry's activeSelf to decide whether names are shown, so this
    /// list must not be empty.
    /// </summary>
    public List<GameObject> widgetNameObjects;

    /// <summary>
    /// Every widget whose background sprite UpdateWidth sets.
    /// </summary>
    public List<GameObject> allWidgetObjects;
    public RectTransform otherWidgetHolder;
    public RectTransform otherWidgetScrollView;

    /// <summary>
    /// One sprite per UI size index, 0 to 3, chosen in WidgetSpriteForUISize. The double sprites
    /// below go to the widgets UpdateWidth picks out.
    /// </summary>
    public Sprite widgetSprite75;
    public Sprite widgetSprite100;
    public Sprite widgetSprite125;
    public Sprite widgetSprite150;

    public Sprite widgetDoubleSprite75;
    public Sprite widgetDoubleSprite100;
    public Sprite widgetDoubleSprite125;
    public Sprite widgetDoubleSprite150;

    private void Awake()
    {
        // Doing this in Awake puts the defaults into the config before Start reads them.
        instance = this;

        // Only these eight default to active. Any other widget has no stored flag and reads as
        // false in UpdateWidgetState until it is switched on.
        SetInitialWidgetState("Map functions", true);
        SetInitialWidgetState("Edit", true);
        SetInitialWidgetState("Zoom", true);
        SetInitialWidgetState("Import", true);
        SetInitialWidgetState("Map level", true);
        SetInitialWidgetState("Player screen", true);
        SetInitialWidgetState("Fog of war", true);
        SetInitialWidgetState("Widget settings", true);
    }

    public void Start()
    {
        // These names must match GetWidget's cases. An unknown name falls to the default case and
        // would update the map functions widget instead.
        UpdateWidgetState("Map functions");
        UpdateWidgetState("Edit");
        UpdateWidgetState("Zoom");
        UpdateWidgetState("Import");
        UpdateWidgetState("Export");
        UpdateWidgetState("Time of day");
        UpdateWidgetState("Map level");
        UpdateWidgetState("Bookmarks");
        UpdateWidgetState("Player screen");
        UpdateWidgetState("Grid");
        UpdateWidgetState("Fog of war");
        UpdateWidgetState("Dice");
        UpdateWidgetState("Projection");
        UpdateWidgetState("Ping");
        UpdateWidgetState("Overlays");
        UpdateWidgetState("Measurement");
        UpdateWidgetState("Touch");
        UpdateWidgetState("Lights");
        UpdateWidgetState("Barriers");
        UpdateWidgetState("Widget settings");

        UpdateHeight();

        GetComponent<DrasavoVerticalLayoutGroup>().SetSpacing(10);

        // Names are shown unless the config says otherwise.
        if (ConfigFileManager.GetVariable("ShowWidgetNames", true))
        {
            EnableNames();
        }
        else
        {
            DisableNames();
        }

        UpdateWidth();

        UISettings.OnUISizeChanged += UISizeChanged;
    }

    /// <summary>
    /// Writes the default only when the key is missing, so a saved choice is never overwritten.
    /// </summary>
    private void SetInitialWidgetState(string widget, bool activeByDefault)
    {
        if (!ConfigFileManager.VariableExists("WidgetActive-" + widget))
        {
            ConfigFileManager.SetConfigVariable("WidgetActive-" + widget, activeByDefault);
        }
    }

    private void UpdateWidgetState(string widget)
    {
        // A missing colour falls back to defaultColour.
        GetWidget(widget).SetActive(ConfigFileManager.GetVariable("WidgetActive-" + widget, false));
        GetWidget(widget).GetComponent<DrasavoUIImage>().color = ConfigFileManager.GetVariable("WidgetColour-" + widget, defaultColour);
    }

    /// <summary>
    /// Shows the widget without writing the config, so the next load follows the saved flag again.
    /// </summary>
    public void SetWidgetActiveTemporary(string widgetName)
    {
        GetWidget(widgetName).SetActive(true);
    }

    /// <summary>
    /// Unlike SetWidgetActiveTemporary, this also saves the flag, so the change persists across
    /// loads.
    /// </summary>
    public void SetWidgetActive(string widgetName)
    {
        GetWidget(widgetName).SetActive(true);
        ConfigFileManager.SetConfigVariable("WidgetActive-" + widgetName, true);
    }

    public void SetWidgetInactive(string widgetName)
    {
        GetWidget(widgetName).SetActive(false);
        ConfigFileManager.SetConfigVariable("WidgetActive-" + widgetName, false);
    }

    public void DisableNames()
    {
        foreach (GameObject go in widgetNameObjects)
        {
            go.SetActive(false);
        }
        UpdateWidth();
    }

    public void EnableNames()
    {
        foreach (GameObject go in widgetNameObjects)
        {
            go.SetActive(true);
        }
        UpdateWidth();
    }

    public void UpdateWidgetWidth()
    {
        UpdateWidth();
    }

    private void UpdateWidth()
    {
        Debug.Log("Updating width");
        // With names hidden, the scroll view's left edge moves in by 265 times
        // UISettings.UIPercentage; for example, 1.5 gives 397.5. With names shown the offset is 0.
        otherWidgetScrollView.offsetMin = new Vector2(widgetNameObjects[0].activeSelf ? 0 : 265f * UISettings.UIPercentage, 0);
        UIUtilities.RefreshLayoutOneFrameDelay((RectTransform)transform);

        foreach (GameObject go in allWidgetObjects)
        {
            // Dice always gets the double sprite; fog of war gets it in every fog mode except
            // Vision.
            if (go == diceWidget || (go == fogOfWarWidget && FogOfWarOptions.fogMode != FogOfWarOptions.FogMode.Vision))
            {
                go.GetComponent<DrasavoUIImage>().sprite = WidgetDoubleSpriteForUISize;
            }
            else
            {
                go.GetComponent<DrasavoUIImage>().sprite = WidgetSpriteForUISize;
            }
            // The image type is set back to Simple after each sprite change.
            go.GetComponent<DrasavoUIImage>().type = UnityEngine.UI.Image.Type.Simple;
        }
    }

    Sprite WidgetSpriteForUISize
    {
        get
        {
            // UI sizes 0 to 3 map to the 75, 100, 125 and 150 sprites. Any other value uses the
            // 100 sprite through the default label.
            switch (UISettings.UISize)
            {
                case 0:
                    return widgetSprite75;
                default:
                case 1:
                    return widgetSprite100;
                case 2:
                    return widgetSprite125;
                case 3:
                    return widgetSprite150;
            }
        }
    }

    Sprite WidgetDoubleSpriteForUISize
    {
        get
        {
            switch (UISettings.UISize)
            {
                case 0:
                    return widgetDoubleSprite75;
                default:
                case 1:
                    return widgetDoubleSprite100;
                case 2:
                    return widgetDoubleSprite125;
                case 3:
                    return widgetDoubleSprite150;
            }
        }
    }


    #region Height Adjustment
    /// <summary>
    /// val is a 0 to 1 fraction saved under WidgetHolderHeight; UpdateHeight turns it into a
    /// height.
    /// </summary>
    public void SetHeight(float val)
    {
        ConfigFileManager.SetConfigVariable("WidgetHolderHeight", val);
        UpdateHeight();
    }

    private void UpdateHeight()
    {
        // Mathf.Lerp clamps the fraction, so the height stays between 150 and 1800. The 0.75
        // default gives 150 + 0.75 × 1650 = 1387.5.
        otherWidgetHolder.sizeDelta = new Vector2(otherWidgetHolder.sizeDelta.x, Mathf.Lerp(150, 1800f, ConfigFileManager.GetVariable("WidgetHolderHeight", 0.75f)));
    }


    public void StartHeightDrag()
    {
        // Tints the scroll view background while the height is being dragged; StopHeightDrag makes
        // it fully transparent again.
        otherWidgetScrollView.GetComponent<UnityEngine.UI.Image>().color = new Color32(34, 47, 69, 50);
    }

    public void StopHeightDrag()
    {
        otherWidgetScrollView.GetComponent<UnityEngine.UI.Image>().color = new Color32(0, 0, 0, 0);
    }
    #endregion

    /// <summary>
    /// The new size value is ignored because UpdateWidth reads UISettings itself.
    /// </summary>
    private void UISizeChanged(float val)
    {
        UpdateWidth();
    }

    public GameObject GetWidget(string widgetName)
    {
        switch (widgetName)
        {
            // Unknown names fall through to the map functions widget rather than null, so a
            // mistyped name acts on that widget. "Projection" returns playerOverlayWidget.
            default:
            case "Map functions":
                return mapFunctionsWidget;
            case "Edit":
                return editWidget;
            case "Zoom":
                return zoomWidget;
            case "Import":
                return importWidget;
            case "Export":
                return exportWidget;
            case "Time of day":
                return timeOfDayWidget;
            case "Map level":
                return levelsWidget;
            case "Bookmarks":
                return bookmarksWidget;
            case "Player screen":
                return playerScreenWidget;
            case "Grid":
                return gridOptionsWidget;
            case "Fog of war":
                return fogOfWarWidget;
            case "Dice":
                return diceWidget;
            case "Projection":
                return playerOverlayWidget;
            case "Ping":
                return pingWidget;
            case "Overlays":
                return overlaysWidget;
            case "Measurement":
                return measurementWidget;
            case "Touch":
                return touchWidget;
            case "Lights":
                return lightsWidget;
            case "Barriers":
                return barriersWidget;
            case "Widget settings":
                return widgetSettingsWidget;
        }
    }
}
