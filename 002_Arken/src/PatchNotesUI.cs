/*
 * Shows patch notes for one piece of software. SetSoftware records the name and rebuilds the
 * versions list from PatchNotesManager, adding one button per frame, and the first button is
 * clicked automatically so its notes fill the text panel. Each button calls back into
 * LoadPatchInfo with its own version. While the view is enabled, the list is rebuilt for the
 * current software whenever the manager reports that notes have loaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class PatchNotesUI : MonoBehaviour
{
    /// <summary>
    /// Stays null until the first SetSoftware call.
    /// </summary>
    private string software;

    public Transform versionsList;
    public DrasavoText patchNoteText;

    public PatchNotesManager noteManager;

    /// <summary>
    /// Shows the launcher's own notes by default. An earlier SetSoftware choice is kept when the
    /// view is enabled again. The list is built again when the manager's notes arrive.
    /// </summary>
    private void OnEnable()
    {
        noteManager.OnPatchNotesLoaded += PatchNotesLoaded;

        if (string.IsNullOrEmpty(software))
        {
            SetSoftware("Launcher");
        }
    }

    private void OnDisable()
    {
        noteManager.OnPatchNotesLoaded -= PatchNotesLoaded;
    }

    private void PatchNotesLoaded()
    {
        SetSoftware(software);
    }

    public void SetSoftware(string s)
    {
        // This cancels a half-built list and any pending auto-selection from an earlier call, so
        // two lists never interleave in versionsList.
        StopAllCoroutines();

        Debug.Log("Setting software");

        software = s;

        StartCoroutine(PopulatePatchVersionsList());
    }

    System.Collections.IEnumerator PopulatePatchVersionsList()
    {
        UIUtilities.ClearButtons(versionsList);

        bool firstSelected = false;

        // Only the first note's button is created with select set to true; later buttons start
        // unselected.
        foreach (var note in noteManager.VersionsForSoftware(software))
        {
            CreatePatchVersionButton(note.Version, !firstSelected);
            firstSelected = true;
            yield return null;
        }
    }

    private void CreatePatchVersionButton(string version, bool select)
    {
        GameObject newButton = Instantiate(Resources.Load("Prefabs/UI/DrasavoTextButton"), versionsList) as GameObject;
        // isTranslated is turned off so version strings are shown literally rather than run
        // through localisation.
        newButton.GetComponent<TextButton>().isTranslated = false;
        newButton.AddComponent<PatchVersionButton>().Initialize(version, this);
        // All version buttons share the "PatchVersionList" highlight group.
        newButton.AddComponent<MultiMenuHighlight>().SetButtonGroup("PatchVersionList");
        newButton.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;

        if (select)
        {
            StartCoroutine(SelectButton(newButton));
        }
    }

    private System.Collections.IEnumerator SelectButton(GameObject patchButton)
    {
        // One frame after creation, the button's onClick is invoked, which reaches LoadPatchInfo
        // through PatchVersionButton.Selected.
        yield return null;
        patchButton.GetComponent<DrasavoButton>().onClick.Invoke();
    }

    public void LoadPatchInfo(string version)
    {
        PatchNotesManager.PatchNote note = noteManager.GetPatchForVersion(software, version);
        // For version "1.2" the panel reads "Version 1.2", then a newline, then the note's text.
        patchNoteText.Text = string.Format("Version {0}\n{1}", note.Version, note.Text);
    }
}
