/*
 * Keeps three optional toggle buttons in step with the Hidden, Locked and Grouped state of the
 * selected content, and flips that state when a button is used. RefreshButtonState runs on enable,
 * on each selection change while the panel is enabled, and after every toggle. Any button left
 * unassigned is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class GeneralButtons : MonoBehaviour
{
    public DrasavoButton hideButton;
    public DrasavoButton lockButton;
    public DrasavoButton groupButton;

    private void OnEnable()
    {
        RefreshButtonState();
        SelectedContentManager.OnContentSelectionListUpdated += RefreshButtonState;
    }

    private void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= RefreshButtonState;
    }

    private void RefreshButtonState()
    {
        if (hideButton != null)
        {
            SetHiddenButtonState();
        }

        if (lockButton != null)
        {
            SetLockButtonState();
        }

        if (groupButton != null)
        {
            SetGroupButtonState();
        }
    }

    private void SetHiddenButtonState()
    {
        hideButton.toggledOn = ContentEditingManager.Hidden;
        hideButton.RefreshButton();
    }

    private void SetLockButtonState()
    {
        lockButton.toggledOn = ContentEditingManager.Locked;
        lockButton.RefreshButton();
    }

    private void SetGroupButtonState()
    {
        groupButton.toggledOn = ContentEditingManager.Grouped;
        groupButton.RefreshButton();
    }

    public void ToggleHidden()
    {
        ContentEditingManager.SetHidden(!ContentEditingManager.Hidden);
        RefreshButtonState();
    }

    public void ToggleLocked()
    {
        // The flip happens in a coroutine, which StartCoroutine can only start while this object
        // is active.
        StartCoroutine(SetLockedOneFrameDelay());
    }

    private IEnumerator SetLockedOneFrameDelay()
    {
        // The lock flip and the refresh run on the next frame, not during the click. If the object
        // is disabled before then, the coroutine stops and no flip happens.
        yield return null;

        ContentEditingManager.SetLocked(!ContentEditingManager.Locked);
        RefreshButtonState();
    }

    public void ToggleGrouped()
    {
        ContentEditingManager.SetGrouped(!ContentEditingManager.Grouped);
        RefreshButtonState();
    }
}
