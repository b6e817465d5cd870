/*
 * Keeps a fog-of-war settings panel in step with the static FogOfWarOptions state and passes user
 * input to it. Start and OnEnable both call SetCorrectValues, which copies the stored options into
 * the checkboxes, slider, colour selectors and toggle buttons. While enabled, the panel listens to
 * three FogOfWarOptions events, so fog-mode, brush-type and brush-shape changes made elsewhere
 * redraw the matching controls; OnDisable removes those handlers. The public methods are UI
 * callbacks: each calls a FogOfWarOptions setter, and some then refresh their own buttons
 * directly.
 */
using UnityEngine;
using UnityEngine.UI;
using FoW;

public class FogOfWarPanel : MonoBehaviour
{
    public DrasavoTextImageButton toggleFogOfWarBtn;
    /// <summary>
    /// Only one of these two groups is shown at a time: DynamicFogSet activates dynamicOptions in
    /// Vision mode and brushOptions in any other mode.
    /// </summary>
    public GameObject brushOptions, dynamicOptions;
    public DrasavoCheckbox fogOfWarWarningCheckbox;
    public DrasavoSlider gmFogStrengthSlider;
    public DrasavoColourSelector fogColourSelector;
    public DrasavoColourSelector fogBrushColourSelector;
    public DrasavoButton manualFogReveal, dynamicFogReveal;
    public DrasavoCheckbox ignoreTokenVisionToggle;
    public DrasavoButton brushTypeNoneBtn, brushTypeBrushBtn, brushTypeEraseBtn;
    public DrasavoButton brushShapeCircleBtn, brushShapeSquareBtn, brushShapeBoxDragBtn, brushShapePolygonBtn;
    public DrasavoCheckbox hideAlreadySeenCheckbox;
    public DrasavoCheckbox simulateDarknessCheckbox;

    void Start()
    {
        SetCorrectValues();
    }

    void OnEnable()
    {
        SetCorrectValues();

        FogOfWarOptions.OnFogPersistsChanged += FogModeChanged;
        FogOfWarOptions.OnFogTypeChanged += SetBrushTypeButtons;
        FogOfWarOptions.OnFogBrushShapeChanged += SetBrushShapeButtons;
    }

    void SetCorrectValues()
    {
        // Vision shows the dynamic group; Brush and BrushVision both show the brush group.
        DynamicFogSet(FogOfWarOptions.fogMode == FogOfWarOptions.FogMode.Vision);
        fogOfWarWarningCheckbox.isOn = FogOfWarOptions.fogWarningTextEnabled;
        hideAlreadySeenCheckbox.isOn = FogOfWarOptions.hideAlreadySeen;
        fogColourSelector.ExternalSetColour(FogOfWarOptions.fogColour);
        fogBrushColourSelector.ExternalSetColour(FogOfWarOptions.fogBrushColour);
        gmFogStrengthSlider.value = FogOfWarOptions.dmFogVisibility;
        // This checkbox may be left unassigned in the scene, and the null check lets the panel run
        // without it.
        if (simulateDarknessCheckbox != null)
        {
            simulateDarknessCheckbox.isOn = FogOfWarOptions.simulateDarkness;
        }
        SetEnableFogOfWarButton();
        SetDynamicFogButtons();
        SetBrushTypeButtons(FogOfWarOptions.brushType);
        SetBrushShapeButtons(FogOfWarOptions.brushShape);
    }

    void OnDisable()
    {
        FogOfWarOptions.OnFogPersistsChanged -= FogModeChanged;
        FogOfWarOptions.OnFogTypeChanged -= SetBrushTypeButtons;
        FogOfWarOptions.OnFogBrushShapeChanged -= SetBrushShapeButtons;
    }

    public void ToggleFogOfWar()
    {
        // Flips the global fog state, then relabels the button from the resulting state rather
        // than from the click.
        if (FogOfWarOptions.fogEnabled) FogOfWarOptions.DisableFog();
        else FogOfWarOptions.EnableFog();

        SetEnableFogOfWarButton();
    }

    void SetEnableFogOfWarButton()
    {
        toggleFogOfWarBtn.Text = (FogOfWarOptions.fogEnabled) ? "Disable fog of war" : "Enable fog of war";
    }

    public void FogOfWarWarningTextChanged(bool val)
    {
        FogOfWarOptions.SetFogOfWarWarningTextEnabled(val);
    }

    void FogModeChanged()
    {
        DynamicFogSet(FogOfWarOptions.fogMode == FogOfWarOptions.FogMode.Vision);
    }

    void DynamicFogSet(bool value)
    {
        brushOptions.SetActive(!value);
        dynamicOptions.SetActive(value);
        // Activating one group and hiding the other changes the panel's children, so its layout is
        // refreshed after a one-frame delay.
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    public void SetFogColour()
    {
        // Hands FogOfWarOptions.SetFogColour to the selector as the callback, starting from the
        // current fog colour.
        fogColourSelector.SelectColour(FogOfWarOptions.SetFogColour, FogOfWarOptions.fogColour, Color.black);
    }

    public void SetFogBrushColour()
    {
        fogBrushColourSelector.SelectColour(FogOfWarOptions.SetFogBrushColour, FogOfWarOptions.fogBrushColour, Color.black);
    }

    public void SetDynamicFog(bool useDynamicFog)
    {
        // With dynamic fog off, the ignore-token-vision toggle picks the manual mode: ticked gives
        // Brush, unticked gives BrushVision.
        if (useDynamicFog) FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.Vision);
        else if (ignoreTokenVisionToggle.isOn) FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.Brush);
        else FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.BrushVision);

        // The reveal buttons are updated straight from the fogMode that was just set.
        SetDynamicFogButtons();
    }

    void SetDynamicFogButtons()
    {
        // Manual reveal is lit for both Brush and BrushVision, and dynamic reveal only for Vision,
        // so exactly one of the two is on.
        manualFogReveal.toggledOn = FogOfWarOptions.fogMode != FogOfWarOptions.FogMode.Vision;
        dynamicFogReveal.toggledOn = FogOfWarOptions.fogMode == FogOfWarOptions.FogMode.Vision;
        manualFogReveal.RefreshButton();
        dynamicFogReveal.RefreshButton();
    }

    public void SetIgnoreTokenVision(bool ignore)
    {
        // The mode is set even if Vision is active, so using this toggle while in Vision mode
        // switches to one of the manual modes.
        if (ignore) FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.Brush);
        else FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.BrushVision);
    }

    public void SetDMTransparency(float value)
    {
        FogOfWarOptions.SetDMFogVisibility(value);
    }

    public void SetBrushFunction(int value)
    {
        // UI index mapping: 0 is None, 1 is Erase and 2 is Brush. Any other value falls back to
        // None.
        switch (value)
        {
            case 0: FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None); break;
            case 1: FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.Erase); break;
            case 2: FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.Brush); break;
            default: FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None); break;
        }
    }

    void SetBrushTypeButtons(FogOfWarOptions.FogType fogType)
    {
        // All three are cleared first so that at most one stays lit. A FogType outside the three
        // cases leaves every button off.
        brushTypeBrushBtn.toggledOn = false;
        brushTypeEraseBtn.toggledOn = false;
        brushTypeNoneBtn.toggledOn = false;

        switch (fogType)
        {
            case FogOfWarOptions.FogType.None: brushTypeNoneBtn.toggledOn = true; break;
            case FogOfWarOptions.FogType.Erase: brushTypeEraseBtn.toggledOn = true; break;
            case FogOfWarOptions.FogType.Brush: brushTypeBrushBtn.toggledOn = true; break;
        }

        brushTypeBrushBtn.RefreshButton();
        brushTypeEraseBtn.RefreshButton();
        brushTypeNoneBtn.RefreshButton();
    }

    public void SetBrushShape(int value)
    {
        // UI index mapping: 0 Circle, 1 Square, 2 BoxDrag, 3 Polygon. Other values change nothing.
        switch (value)
        {
            case 0: FogOfWarOptions.SetBrushShape(FoW.FogOfWarShapeType.Circle); break;
            case 1: FogOfWarOptions.SetBrushShape(FoW.FogOfWarShapeType.Square); break;
            case 2: FogOfWarOptions.SetBrushShape(FoW.FogOfWarShapeType.BoxDrag); break;
            case 3: FogOfWarOptions.SetBrushShape(FoW.FogOfWarShapeType.Polygon); break;
            default: break;
        }
    }

    void SetBrushShapeButtons(FoW.FogOfWarShapeType shape)
    {
        brushShapeCircleBtn.toggledOn = false;
        brushShapeSquareBtn.toggledOn = false;
        brushShapeBoxDragBtn.toggledOn = false;
        brushShapePolygonBtn.toggledOn = false;
        // While fog is disabled, every shape button stays off, whatever shape is stored.
        if (FogOfWarOptions.fogEnabled)
        {
            if (shape == FoW.FogOfWarShapeType.Circle) brushShapeCircleBtn.toggledOn = true;
            else if (shape == FoW.FogOfWarShapeType.Square) brushShapeSquareBtn.toggledOn = true;
            else if (shape == FoW.FogOfWarShapeType.Polygon) brushShapePolygonBtn.toggledOn = true;
            else if (shape == FoW.FogOfWarShapeType.BoxDrag) brushShapeBoxDragBtn.toggledOn = true;
        }

        brushShapeCircleBtn.RefreshButton();
        brushShapeSquareBtn.RefreshButton();
        brushShapeBoxDragBtn.RefreshButton();
        brushShapePolygonBtn.RefreshButton();
    }

    public void SetHideAlreadySeen(bool value)
    {
        FogOfWarOptions.HideAlreadySeen(value);
    }

    public void SetSimulateDarkness(bool value)
    {
        FogOfWarOptions.SetSimulateDarkness(value);
    }
}
