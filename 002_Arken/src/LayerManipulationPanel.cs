/*
 * Turns the layer panel's buttons, input field and toggle into calls on the static
 * ContentEditingManager, and shows that manager's layer state for the current selection in three
 * UI fields. The panel refreshes itself when enabled and whenever SelectedContentManager reports a
 * selection change, and it listens for those changes only while enabled. Each move command is
 * followed by a refresh so that the shown layer ID and level match the result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LayerManipulationPanel : MonoBehaviour
{
    public DrasavoText onTerrainLayerText;
    public DrasavoInputField layerIDInput;
    public DrasavoText currentLevelText;

    void OnEnable()
    {
        SetCorrectValues();

        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    /// <summary>
    /// Each move method first applies the change to the selection through ContentEditingManager and
    /// then refreshes, so the fields read the new state.
    /// </summary>
    public void MoveUpOne()
    {
        ContentEditingManager.MoveUpOneLayer();
        SetCorrectValues();
    }

    public void MoveDownOne()
    {
        ContentEditingManager.MoveDownOneLayer();
        SetCorrectValues();
    }

    public void MoveToTop()
    {
        ContentEditingManager.MoveToTop();
        SetCorrectValues();
    }

    public void MoveToBottom()
    {
        ContentEditingManager.MoveToBottom();
        SetCorrectValues();
    }

    public void MoveUpOneLevel()
    {
        ContentEditingManager.MoveUpOneLevel();
        SetCorrectValues();
    }

    public void MoveDownOneLevel()
    {
        ContentEditingManager.MoveDownOneLevel();
        SetCorrectValues();
    }

    public void MoveAboveObject()
    {
        ContentEditingManager.MoveAboveObject();
        SetCorrectValues();
    }

    public void MoveBelowObject()
    {
        ContentEditingManager.MoveBelowObject();
        SetCorrectValues();
    }

    public void SetLayerID(string value)
    {
        ContentEditingManager.SetLayerNumberDirectly(value);
        SetCorrectValues();
    }

    /// <summary>
    /// Called by the terrain toggle: true moves the selection onto the terrain stack and false
    /// moves it onto the object stack. Afterwards only the stack label is rewritten, not the layer
    /// ID or the level.
    /// </summary>
    public void SetTerrainLayer(bool value)
    {
        if(value)
        {
            ContentEditingManager.MoveToTerrainLayer();
        }
        else
        {
            ContentEditingManager.MoveToObjectLayer();
        }
        onTerrainLayerText.Text = "Current Layer Stack: " + (ContentEditingManager.AllOnTerrainLayer ? "Terrain" : "Object");
    }

    void SetCorrectValues()
    {
        // The onEndEdit listener is detached while the fields below are written and restored at
        // the end, which keeps SetLayerID out of this refresh.
        Unsubscribe();

        onTerrainLayerText.Text = "Current Layer Stack: " + (ContentEditingManager.AllOnTerrainLayer ? "Terrain" : "Object");
        layerIDInput.text = ContentEditingManager.LayerID.ToString();

        // With nothing selected, the level line keeps its previous text. Otherwise it shows the
        // shared level, or "Multiple levels" when the selection spans more than one level.
        if (SelectedContentManager.NoOfSelectedContent > 0)
        {
            currentLevelText.Text = "Current level: " + (ContentEditingManager.AllOnSameLevel ? ContentEditingManager.MapLevelOfSelected.ToString() : "Multiple levels");
        }

        Subscribe();
    }

    void Subscribe()
    {
        layerIDInput.onEndEdit.AddListener(SetLayerID);
    }

    void Unsubscribe()
    {
        layerIDInput.onEndEdit.RemoveListener(SetLayerID);
    }
}
