/*
 * Shows the group ID of the first selected item when enabled, which needs at least one item to be
 * selected, and hands group-preset creation to TileHolder.
 */
using UnityEngine;
using TMPro;

public class GroupPanel : MonoBehaviour
{
    public DrasavoText groupIDText;

    private void OnEnable()
    {
        groupIDText.Text = SelectedContentManager.AllSelectedContent[0].GroupID.ToString();
    }

    public void CreateGroupPreset()
    {
        TileHolder.instance.CreateGroupPreset();
    }
}
