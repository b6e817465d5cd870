/*
 * Button that shows or hides a collapsible section, with an optional scroll view kept in the same
 * state, and rotates an arrow to match. When dropdownSectionName is set, the open state is saved
 * in ConfigFileManager under a key built from that name, restored on enable and written on every
 * toggle, open or close. Each change rotates the arrow and asks for a delayed rebuild of the
 * parent layout.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;

public class T3CollapsibleBtn : MonoBehaviour
{
    public GameObject collapsibleSection;
    public GameObject collapsibleScrollView;
    public Transform dropdownArrow;

    /// <summary>
    /// Suffix of the saved-state key; when empty the state is neither saved nor restored.
    /// </summary>
    public string dropdownSectionName;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(ToggleObject);
    }

    private void OnDisable()
    {
        // Closing on disable is not saved, so the next OnEnable restores the stored state.
        collapsibleSection.SetActive(false);
        if (collapsibleScrollView != null)
        {
            collapsibleScrollView.SetActive(false);
        }
    }

    private void OnEnable()
    {
        try
        {
            if (!string.IsNullOrEmpty(dropdownSectionName))
            {
                    // A stored value wins over the scene state; without one, the current scene
                    // state is saved as the first value.
                    if (ConfigFileManager.VariableExists("T3CollapsibleState-" + dropdownSectionName))
                    {
                        // changed from store of active self to set of stored value

                        if (collapsibleSection.activeSelf != ConfigFileManager.GetVariable("T3CollapsibleState-" + dropdownSectionName, true))
                        {
                            // Only calls SetActive when the stored value differs from the current
                            // state.
                            collapsibleSection.SetActive(ConfigFileManager.GetVariable("T3CollapsibleState-" + dropdownSectionName, true));
                        }

                        // The scroll view is synced to the section only when the two differ.
                        if (collapsibleScrollView != null && collapsibleScrollView.activeSelf != collapsibleSection.activeSelf)
                        {
                            collapsibleScrollView.SetActive(collapsibleSection.activeSelf);
                        }
                    }
                    else
                    {
                        ConfigFileManager.SetConfigVariable("T3CollapsibleState-" + dropdownSectionName, collapsibleSection.activeSelf);
                    }

            }

            SetObjectStates();
        }
        catch (Exception e)
        {
            // Logs with the object as context so it can be found in the editor, then rethrows.
            Debug.Log("Problematic object: ", gameObject);
            throw e;
        }
    }
    public void ToggleObject()
    {
        // The scroll view copies the section's new state rather than flipping on its own, so the
        // two line up even if they differed before.
        collapsibleSection.SetActive(!collapsibleSection.activeSelf);
        if (collapsibleScrollView != null)
        {
            collapsibleScrollView.SetActive(collapsibleSection.activeSelf);
        }

        if (!string.IsNullOrEmpty(dropdownSectionName))
        {
                ConfigFileManager.SetConfigVariable("T3CollapsibleState-" + dropdownSectionName, collapsibleSection.activeSelf);
        }

        SetObjectStates();
    }

    public void SetObjectStates()
    {
        // The arrow sits at 0 degrees when open and 90 when closed.
        dropdownArrow.eulerAngles = new Vector3(0, 0, (collapsibleSection.activeSelf ? 0 : 90));

        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    /// <summary>
    /// Opens and saves without checking the current state, unlike ToggleObject.
    /// </summary>
    public void OpenPanel()
    {
        collapsibleSection.SetActive(true);
        if (collapsibleScrollView != null)
        {
            collapsibleScrollView.SetActive(true);
        }

        if (!string.IsNullOrEmpty(dropdownSectionName))
        {
                ConfigFileManager.SetConfigVariable("T3CollapsibleState-" + dropdownSectionName, collapsibleSection.activeSelf);
        }

        SetObjectStates();
    }

    public void ClosePanel()
    {
        collapsibleSection.SetActive(false);
        if (collapsibleScrollView != null)
        {
            collapsibleScrollView.SetActive(false);
        }

        if (!string.IsNullOrEmpty(dropdownSectionName))
        {
                ConfigFileManager.SetConfigVariable("T3CollapsibleState-" + dropdownSectionName, collapsibleSection.activeSelf);
        }

        SetObjectStates();
    }
}
