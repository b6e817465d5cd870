/*
 * Edits position, scale, rotation, flip and movement-lock options for the selection. Position is
 * read from and written to TileHolder.instance's transform, with field values multiplied by 2.56
 * to get world units. Scale and rotation are applied to each item in
 * SelectedContentManager.AllSelectedContent. While MapObjectTransforms reports an interaction,
 * ManualUpdate refreshes the fields on every EverythingManager.OnUpdate tick. A selected-item
 * update refreshes after a one-frame delay. The offset sliders move the object relative to a base
 * position captured by ResetOffsetSliderPosition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TransformPanel : MonoBehaviour
{
    public DrasavoInputField posXInput;
    public DrasavoInputField posYInput;

    public DrasavoInputField scaleXInput;
    public DrasavoInputField scaleYInput;

    public DrasavoSlider rotationSlider;

    public DrasavoSlider positionXOffsetSlider;
    public DrasavoSlider positionYOffsetSlider;

    public DrasavoButton flipXBtn;
    public DrasavoButton flipYBtn;

    public DrasavoCheckbox moveXOnly;
    public DrasavoCheckbox moveYOnly;

    public DrasavoCheckbox affectedByMovementBlocking;

    /// <summary>
    /// When true, changing one scale axis multiplies the other axis by the same ratio. It is set
    /// only through SetLockScaleRatio.
    /// </summary>
    bool lockScale = false;

    /// <summary>
    /// True between InteractingChanged(true) and InteractingChanged(false). ManualUpdate refreshes
    /// only while it is set.
    /// </summary>
    bool updateValuesLive = false;

    /// <summary>
    /// Base world position for the offset sliders. An offset is added to this base, not to the
    /// current position, so returning a slider to 0 puts the object back on the base.
    /// </summary>
    float currentXPos, currentYPos;

    /// <summary>
    /// Captures the slider base after the refresh, using the holder's position at the moment the
    /// panel opens.
    /// </summary>
    private void OnEnable()
    {
        SetCorrectValues();
        ResetOffsetSliderPosition();

        SelectedContentManager.OnSelectedItemUpdated += SetCorrectValueAfterOneFrame;

        MapObjectTransforms.instance.OnInteracting += InteractingChanged;
        EverythingManager.OnUpdate += ManualUpdate;
    }

    private void OnDisable()
    {
        SelectedContentManager.OnSelectedItemUpdated -= SetCorrectValueAfterOneFrame;

        MapObjectTransforms.instance.OnInteracting -= InteractingChanged;
        EverythingManager.OnUpdate -= ManualUpdate;
    }

    /// <summary>
    /// When an interaction starts, removes the listeners and turns on per-tick refresh. When it
    /// ends, adds the listeners back and stops the refresh.
    /// </summary>
    void InteractingChanged(bool val)
    {
        if (val)
        {
            Unsubscribe();
            updateValuesLive = true;
        }
        else
        {
            Subscribe();
            updateValuesLive = false;
        }

    }

    /// <summary>
    /// Field value times 2.56 becomes world x, so "1.5" gives 3.84. Empty or unparseable text is
    /// ignored. The move is wrapped in DragPositionStart and DragPositionEnd, and z is set to 0.
    /// </summary>
    public void SetXPosition(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        float pal;

        if(!float.TryParse(value, out pal))
        {
            return;
        }

        MapObjectTransforms.instance.DragPositionStart();

        TileHolder.instance.transform.position = new Vector3(pal  * 2.56f, TileHolder.instance.transform.position.y, 0);

        MapObjectTransforms.instance.DragPositionEnd();
    }

    /// <summary>
    /// Same as SetXPosition for y, keeping the current x. For example, "-2" gives y = -5.12.
    /// </summary>
    public void SetYPosition(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        float pal;

        if (!float.TryParse(value, out pal))
        {
            return;
        }

        MapObjectTransforms.instance.DragPositionStart();

        TileHolder.instance.transform.position = new Vector3(TileHolder.instance.transform.position.x, pal * 2.56f, 0);

        MapObjectTransforms.instance.DragPositionEnd();
    }

    /// <summary>
    /// A value of zero is rejected. For each item, the old x is saved, the new x is set, and the
    /// ratio is taken from the x read back. If lockScale is set, y is multiplied by that ratio. For
    /// example, scale (2, 3) with "4" typed gives a ratio of 2, so the result is (4, 6).
    /// </summary>
    public void SetXScale(string value)
    {
        Debug.Log("Lock scale: " + lockScale);

        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        float pal;

        if(!float.TryParse(value, out pal))
        {
            return;
        }

        if (float.Parse(value) == 0)
        {
            return;
        }

        foreach(DrasavoTilePresetBase content in SelectedContentManager.AllSelectedContent)
        {
            float difference = content.Scale.x;

            content.SetScale(new SVector2(float.Parse(value), content.Scale.y), true);

            difference = content.Scale.x / difference;

            if(lockScale)
            {
                content.SetScale(new SVector2(content.Scale.x, content.Scale.y * difference), true);
            }
        }

        SetCorrectValues();
    }

    /// <summary>
    /// Mirror of SetXScale with the axes swapped. For example, scale (2, 4) with "2" typed gives a
    /// ratio of 0.5, so x becomes 1.
    /// </summary>
    public void SetYScale(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        float pal;

        if(!float.TryParse(value, out pal))
        {
            return;
        }

        if(float.Parse(value) == 0)
        {
            return;
        }

        foreach (DrasavoTilePresetBase content in SelectedContentManager.AllSelectedContent)
        {
            float difference = content.Scale.y;

            content.SetScale(new SVector2(content.Scale.x, float.Parse(value)), true);

            difference = content.Scale.y / difference;

            if (lockScale)
            {
                content.SetScale(new SVector2(content.Scale.x * difference, content.Scale.y), true);
            }
        }

        SetCorrectValues();
    }

    /// <summary>
    /// Sets every selected item to the same absolute angle, then calls UpdateMap once after the
    /// loop.
    /// </summary>
    public void SetRotation(float value)
    {
        foreach (DrasavoTilePresetBase content in SelectedContentManager.AllSelectedContent)
        {
            content.SetRotation(value, true);
        }

        MapObjectTransforms.instance.UpdateMap();
    }

    public void FinishedRotating()
    {
        MapObjectTransforms.instance.DragRotationEnd();
    }

    public void SetLockScaleRatio(bool val)
    {
        Debug.Log("Setting lock scale: " + val);

        lockScale = val;
    }    

    public void ResetOffsetSliderPosition()
    {
        Debug.Log("TIle holder position: " + TileHolder.instance.transform.position);

        currentXPos = TileHolder.instance.transform.position.x;
        currentYPos = TileHolder.instance.transform.position.y;
    }

    /// <summary>
    /// The slider value is scaled by 2.56 and added to the base x. The base y is kept, and the
    /// two-argument Vector3 leaves z at 0. For example, a base of (5.12, 1) with the slider at 0.5
    /// gives x = 6.4.
    /// </summary>
    public void SetXPosOffset(float val)
    {
        val *= 2.56f;

        TileHolder.instance.transform.position = new Vector3(currentXPos + val, currentYPos);

        MapObjectTransforms.instance.UpdateMap();

        SetCorrectValues();
    }

    public void SetYPosOffset(float val)
    {
        val *= 2.56f;

        TileHolder.instance.transform.position = new Vector3(currentXPos, currentYPos + val);

        MapObjectTransforms.instance.UpdateMap();

        SetCorrectValues();
    }

    /// <summary>
    /// Capturing the new base before zeroing the sliders matters. If zeroing fires the offset
    /// handlers, they apply 0 to the new base and the object stays where it is.
    /// </summary>
    public void OffsetSliderStopped()
    {
        ResetOffsetSliderPosition();

        positionXOffsetSlider.value = 0f;
        positionYOffsetSlider.value = 0f;
    }

    public void FlipX()
    {
        ContentEditingManager.FlipHorizontal();
    }

    public void FlipY()
    {
        ContentEditingManager.FlipVertical();
    }

    /// <summary>
    /// A lock state of 1 means X only, 2 means Y only, and 0 means no lock. The two checkboxes
    /// exclude each other. The other box is cleared with its listener removed, because
    /// SetMoveYOnly(false) would set the state back to 0 and undo the lock just set.
    /// </summary>
    public void SetMoveXOnly(bool val)
    {
        if(val)
        {
            MapOptions.SetLockPositionState(1);

            moveYOnly.onValueChanged.RemoveListener(SetMoveYOnly);
            moveYOnly.isOn = false;
            moveYOnly.onValueChanged.AddListener(SetMoveYOnly);
        }
        else
        {
            MapOptions.SetLockPositionState(0);
        }
    }

    public void SetMoveYOnly(bool val)
    {
        if (val)
        {
            MapOptions.SetLockPositionState(2);

            moveXOnly.onValueChanged.RemoveListener(SetMoveXOnly);
            moveXOnly.isOn = false;
            moveXOnly.onValueChanged.AddListener(SetMoveXOnly);
        }
        else
        {
            MapOptions.SetLockPositionState(0);
        }
    }

    public void SetAffectedByMovementBlocking(bool val)
    {
        ContentEditingManager.SetBlockedByMovementBlockers(val);
    }

    /// <summary>
    /// Starts a coroutine, so the refresh runs on the next frame rather than inside the selection
    /// event.
    /// </summary>
    void SetCorrectValueAfterOneFrame()
    {
        StartCoroutine(SetValues());
    }

    IEnumerator SetValues()
    {
        yield return null;

        SetCorrectValues();
    }

    /// <summary>
    /// Fields that have focus are skipped, so a refresh never overwrites what the user is typing.
    /// "F3" formats world x 3.84 as "1.500".
    /// </summary>
    public void SetCorrectValues()
    {
        Unsubscribe();

        if(!posXInput.isFocused)
        {
            posXInput.text = (TileHolder.instance.transform.position.x / 2.56f).ToString("F3");
        }

        if(!posYInput.isFocused)
        {
            posYInput.text = (TileHolder.instance.transform.position.y / 2.56f).ToString("F3");
        }


        rotationSlider.value = ContentEditingManager.Rotation;

        Vector2 scale = ContentEditingManager.Scale;

        if(!scaleXInput.isFocused)
        {
            scaleXInput.text = scale.x.ToString("F3");
        }
        
        if(!scaleYInput.isFocused)
        {
            scaleYInput.text = scale.y.ToString("F3");
        }

        // Both flip buttons are disabled when only tiles are selected.
        flipXBtn.interactable = !SelectedContentManager.OnlyTilesSelected;
        flipYBtn.interactable = !SelectedContentManager.OnlyTilesSelected;

        moveXOnly.isOn = (MapOptions.lockPositionState == 1);
        moveYOnly.isOn = (MapOptions.lockPositionState == 2);
        affectedByMovementBlocking.isOn = ContentEditingManager.BlockedByMovementBlockers;

        Subscribe();
    }

    void Subscribe()
    {
        posXInput.onValueChanged.AddListener(SetXPosition);
        posYInput.onValueChanged.AddListener(SetYPosition);
        rotationSlider.onValueChanged.AddListener(SetRotation);
        scaleXInput.onValueChanged.AddListener(SetXScale);
        scaleYInput.onValueChanged.AddListener(SetYScale);

        moveXOnly.onValueChanged.AddListener(SetMoveXOnly);
        moveYOnly.onValueChanged.AddListener(SetMoveYOnly);

        affectedByMovementBlocking.onValueChanged.AddListener(SetAffectedByMovementBlocking);
    }

    void Unsubscribe()
    {
        posXInput.onValueChanged.RemoveListener(SetXPosition);
        posYInput.onValueChanged.RemoveListener(SetYPosition);
        rotationSlider.onValueChanged.RemoveListener(SetRotation);
        scaleXInput.onValueChanged.RemoveListener(SetXScale);
        scaleYInput.onValueChanged.RemoveListener(SetYScale);

        moveXOnly.onValueChanged.RemoveListener(SetMoveXOnly);
        moveYOnly.onValueChanged.RemoveListener(SetMoveYOnly);

        affectedByMovementBlocking.onValueChanged.RemoveListener(SetAffectedByMovementBlocking);
    }

    /// <summary>
    /// Hooked to EverythingManager.OnUpdate for as long as the panel is enabled.
    /// </summary>
    private void ManualUpdate()
    {
        if(updateValuesLive)
        {
            SetCorrectValues();
        }
    }

    public void SetUndoPoint()
    {
        MapAction action = new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray());

        MapActionManager.AddAction(action);
    }
}
