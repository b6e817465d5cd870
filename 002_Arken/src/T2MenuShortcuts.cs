/*
 * Rebuilds the shortcut buttons under holder each time it is enabled, creating one button per
 * entry in T3ShortcutManager's ordered list. Null links are skipped, and each button is placed at
 * the sibling index given by its order.
 */
using UnityEngine;

public class T2MenuShortcuts : MonoBehaviour
{
    public Transform holder;

    private void OnEnable()
    {
        PopulateButtons();
    }

    void PopulateButtons()
    {
        UIUtilities.ClearButtons(holder, "CartographerShortcutHolderBlankSpace");

        var kvps = T3ShortcutManager.Shortcuts.Ordered;
        foreach (var kvp in kvps)
        {
            CreateButton(kvp.Value, kvp.Order);
        }
    }

    void CreateButton(string contentLink, int order)
    {
        if(contentLink == null) return;

        var button = Instantiate(Resources.Load("Prefabs/UI/Cartographer/T2MenuShortcutButton"), holder) as GameObject;
        button.GetComponent<T2MenuShortcutButton>().Initialize(contentLink, order, this);
        button.transform.SetSiblingIndex(order);
    }
}
