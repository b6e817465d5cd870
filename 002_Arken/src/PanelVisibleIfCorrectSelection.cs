/*
 * Shows or hides its GameObject according to what kind of content is selected, and checks again on
 * every selection change that SelectedContentManager reports. The contentType string picks the
 * rule, and the result becomes the object's active state. When that state changes, the listed
 * extra objects follow it, and a DrasavoButton on the object is switched off if the object is
 * hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelVisibleIfCorrectSelection : MonoBehaviour
{
    /// <summary>
    /// Must match one of the case labels in CheckContentType exactly. Any other value makes the
    /// rule false, so the panel is hidden.
    /// </summary>
    public string contentType;
    /// <summary>
    /// When true, this script never shows the panel again once it is inactive, although it can
    /// still hide an active panel.
    /// </summary>
    public bool dontShowIfAlreadyClosed;
    public List<GameObject> additionalObjects;

    /// <summary>
    /// It subscribes in Start and unsubscribes only in OnDestroy, so the check keeps running while the object
    /// is hidden and can show it again.
    /// </summary>
    void Start()
    {
        SelectedContentManager.OnContentSelectionListUpdated += CheckContentType;
        CheckContentType();
    }

    void OnDestroy()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= CheckContentType;
    }

    void CheckContentType()
    {
        if (!gameObject.activeSelf && dontShowIfAlreadyClosed)
        {
            return;
        }

        bool val = false;

        switch (contentType)
        {
            case "Tile":
                val = SelectedContentManager.TileSelected && !SelectedContentManager.OnlyBlurSelected;
                break;
            case "Animation":
                val = SelectedContentManager.AnimationSelected;
                break;
            case "Line":
                val = SelectedContentManager.LineSelected;
                break;
            case "Video":
                val = SelectedContentManager.VideoSelected;
                break;
            case "Object":
                val = SelectedContentManager.ObjectSelected;
                break;
            case "Content Link":
                val = SelectedContentManager.ContentLinkSelected;
                break;
            case "SingleSelection":
                // This is also true when nothing is selected, because the test allows at most one
                // item.
                val = (SelectedContentManager.NoOfSelectedContent <= 1);
                break;
            case "Group":
                val = SelectedContentManager.NoOfSelectedContent > 0 && ContentEditingManager.Grouped && ContentEditingManager.AllInSameGroup;
                break;
            case "SingleObject":
                val = SelectedContentManager.NoOfSelectedContent <= 1 && SelectedContentManager.OnlyObjectSelected;
                break;
            case "Shadowable":
                // True whenever no tile and no video is selected, including when the selection is
                // empty.
                val = !SelectedContentManager.TileSelected && !SelectedContentManager.VideoSelected;
                break;
            case "Blur":
                val = SelectedContentManager.OnlyBlurSelected && SelectedContentManager.NoOfSelectedContent > 0;
                break;
            case "Text":
                val = SelectedContentManager.TextSelected;
                break;
        }

        bool changed = false;

        if (gameObject.activeSelf != val)
        {
            gameObject.SetActive(val);
            changed = true;
        }

        // The button reset and the extra objects are touched only on a real change, so they are
        // not reapplied on every selection update.
        if (changed)
        {
            // A hidden button is also set to not toggled on and then refreshed, so it is not
            // toggled on when it is shown again.
            if (!gameObject.activeSelf && GetComponent<DrasavoButton>() != null)
            {
                GetComponent<DrasavoButton>().toggledOn = false;
                GetComponent<DrasavoButton>().RefreshButton();
            }

            foreach (GameObject obj in additionalObjects)
            {
                obj.SetActive(gameObject.activeSelf);
            }
        }
    }
}
