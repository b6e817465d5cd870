/*
 * Binds the map's grid controls to MapOptions. OnEnable copies the current grid state into the
 * buttons, dropdown, colour selector and sliders. It also subscribes to grid enabled and type
 * changes, so the four shape buttons follow changes made elsewhere. The public handlers write user
 * input back to MapOptions.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class MapGridSettingsPanel : MonoBehaviour
{
    public ArkenButton noGridBtn;
    public ArkenButton squareGridBtn;
    public ArkenButton hexGridBtn;
    public ArkenButton isoGridBtn;
    public ArkenDropdown gridMarkingDropdown;
    public ArkenColourSelector gridColourSelector;
    public ArkenSlider gridTransparencySlider;
    public ArkenSlider gridSnapPointsSlider;
    private void OnEnable()
    {
        SetGridToggleBtnState();
        SetGridMarkingDropdownValue();
        gridColourSelector.SetColour(MapOptions.gridColour);
        gridTransparencySlider.value = MapOptions.gridTransparency;
        gridSnapPointsSlider.value = MapOptions.gridSnappingPoints;
        // These subscriptions are removed in OnDisable, so a hidden panel does not react to grid
        // changes.
        MapOptions.OnGridEnabledUpdated += SetGridToggleBtnState;
        MapOptions.OnGridTypeUpdated += SetGridToggleBtnState;
    }
    private void OnDisable()
    {
        MapOptions.OnGridEnabledUpdated -= SetGridToggleBtnState;
        MapOptions.OnGridTypeUpdated -= SetGridToggleBtnState;
    }
    private void SetGridToggleBtnState()
    {
        // All four buttons are cleared first so that at most one ends up on: the no-grid button
        // when the grid is disabled, otherwise the button for the grid type.
        noGridBtn.toggledOn = false;
        squareGridBtn.toggledOn = false;
        hexGridBtn.toggledOn = false;
        isoGridBtn.toggledOn = false;
        if (!MapOptions.gridEnabled)
        {
            noGridBtn.toggledOn = true;
        }
        else
        {
            if (MapOptions.gridType == MapOptions.GridType.Square)
            {
                squareGridBtn.toggledOn = true;
            }
            if (MapOptions.gridType == MapOptions.GridType.Hex)
            {
                hexGridBtn.toggledOn = true;
            }
            if (MapOptions.gridType == MapOptions.GridType.Iso)
            {
                isoGridBtn.toggledOn = true;
            }
        }
        noGridBtn.RefreshButton();
        squareGridBtn.RefreshButton();
        hexGridBtn.RefreshButton();
        isoGridBtn.RefreshButton();
    }
    private void SetGridMarkingDropdownValue()
    {
        // Dropdown indices are 0 for Full, 1 for Half and 2 for Dot, which is the same mapping
        // SetGridMarkings reads back. Any other display value leaves the dropdown unchanged.
        switch (MapOptions.gridDisplay)
        {
            case MapOptions.GridDisplay.Full:
                gridMarkingDropdown.value = 0;
                break;
            case MapOptions.GridDisplay.Half:
                gridMarkingDropdown.value = 1;
                break;
            case MapOptions.GridDisplay.Dot:
                gridMarkingDropdown.value = 2;
                break;
        }
    }
    public void SetGridEnabled(bool val)
    {
        MapOptions.SetGridEnabled(val);
    }
    public void SetGridShape(int val)
    {
        // Choosing a shape also switches the grid on. Any index other than 1 or 2 gives a square
        // grid.
        MapOptions.SetGridEnabled(true);
        switch (val)
        {
            case 0:
            default:
                MapOptions.SetGridType(MapOptions.GridType.Square);
                break;
            case 1:
                MapOptions.SetGridType(MapOptions.GridType.Hex);
                break;
            case 2:
                MapOptions.SetGridType(MapOptions.GridType.Iso);
                break;
        }
    }
    public void SetGridDisabled()
    {
        MapOptions.SetGridEnabled(false);
    }
    public void SetGridMarkings(int value)
    {
        switch (value)
        {
            case 0:
            default:
                MapOptions.SetGridDisplay(MapOptions.GridDisplay.Full);
                break;
            case 1:
                MapOptions.SetGridDisplay(MapOptions.GridDisplay.Half);
                break;
            case 2:
                MapOptions.SetGridDisplay(MapOptions.GridDisplay.Dot);
                break;
        }
    }
    public void SelectGridColour()
    {
        // Black is passed as the third argument, in the place where the background panel passes
        // its grey.
        gridColourSelector.SelectColour(MapOptions.SetGridColour, MapOptions.gridColour, Color.black);
    }
    public void SetGridTransparency(float value)
    {
        MapOptions.SetGridTransparency(value);
    }
    public void SetGridSnapPoints(float value)
    {
        // The slider value is truncated to an int, so 2.9 becomes 2 snapping points.
        MapOptions.SetGridSnapPoints((int)value);
    }
}
