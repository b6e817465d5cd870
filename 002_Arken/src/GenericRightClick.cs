/*
 * Keeps an ordered list of right-click entries on a UI element and builds a fresh menu from them
 * through UIUtilities.RightClickMenu on each right click. Entries are added with
 * AddRightClickProperty, AddDivider and AddHeading. Dividers and headings are stored as marker
 * strings that RightClickMenu2.SetCustomButton turns back into dividers and headings. From
 * OnEnable until destruction it also listens for file renames, so file paths held in entry data
 * follow the renamed file.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GenericRightClick : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Null until the first Add call; a list rather than a dictionary, so insertion order and
    /// repeated dividers reach the menu as added.
    /// </summary>
    private List<KeyValuePair<string, RightClickProperty>> properties;

    private void OnEnable()
    {
        FilesManager.OnFileRenamed += ContentRenamed;
    }

    private void OnDestroy()
    {
        FilesManager.OnFileRenamed -= ContentRenamed;
    }

    public void AddRightClickProperty(string buttonName, RightClickProperty property = null)
    {
        if (properties == null)
        {
            properties = new List<KeyValuePair<string, RightClickProperty>>();
        }

        properties.Add(new KeyValuePair<string, RightClickProperty>(buttonName, property));
    }

    public void AddDivider()
    {
        if (properties == null)
        {
            properties = new List<KeyValuePair<string, RightClickProperty>>();
        }

        properties.Add(new KeyValuePair<string, RightClickProperty>("DIVIDER", null));
    }

    public void AddHeading(string heading)
    {
        if (properties == null)
        {
            properties = new List<KeyValuePair<string, RightClickProperty>>();
        }

        // RightClickMenu2.SetCustomButton strips this prefix again to get the heading text.
        properties.Add(new KeyValuePair<string, RightClickProperty>("--HEADING--" + heading, null));
    }

    private void ContentRenamed(string oldPath, string newPath)
    {
        if (properties == null)
        {
            return;
        }

        foreach (var prop in properties)
        {
            if (prop.Value == null || prop.Value.Data == null)
            {
                continue;
            }

            if (prop.Value.Data.FullFilePath == oldPath)
            {
                prop.Value.Data.SetFullFilePath(newPath);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (properties == null)
            {
                return;
            }

            var menu = UIUtilities.RightClickMenu("Options");

            foreach (var prop in properties)
            {
                menu.SetCustomButton(prop.Key, prop.Value);
            }
        }
    }
}
