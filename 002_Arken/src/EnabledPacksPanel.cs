/*
 * Lists every pack creator as an EnabledPackCreatorBtn under holder. The list is rebuilt one
 * button per frame each time the panel is enabled and cleared when it is disabled, and
 * ToggleAllPacks sets the packs of all creators together.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
public class EnabledPacksPanel : MonoBehaviour
{
    public Transform holder;
    private void OnEnable()
    {
        UIUtilities.ClearButtons(holder);
        StartCoroutine(CreatePackCreatorButtons());
    }
    private IEnumerator CreatePackCreatorButtons()
    {
        foreach (string allCreatorsIncludingDisabled in ArkenLibraryUpgrade.AllCreatorsIncludingDisabled)
        {
            Instantiate(GameObjectReference.instance.enabledPacksCreatorButton, holder).GetComponent<EnabledPackCreatorBtn>().Initialize(allCreatorsIncludingDisabled);
            yield return null;
        }
    }
    public void ToggleAllPacks(bool val)
    {
        EnabledPackCreatorBtn[] creatorButtons = holder.GetComponentsInChildren<EnabledPackCreatorBtn>();
        foreach (EnabledPackCreatorBtn creatorButton in creatorButtons)
        {
            // Setting false first means a true value always passes through a false-to-true change,
            // even on a checkbox that was already on.
            creatorButton.enableAllPacksToggle.isOn = false;
            creatorButton.enableAllPacksToggle.isOn = val;
        }
    }
    private void OnDisable()
    {
        UIUtilities.ClearButtons(holder);
    }
    public void OpenPacksFolderInBrowser()
    {
        OpenInFileBrowser.Open(FilePathLocation.packsBasePath);
    }
}
