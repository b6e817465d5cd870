/*
 * Lets the user pick a note's name or one of its aliases, then hands the note and that choice to a
 * TextStringInputField through ConfirmLink. The buttons only record a choice, and ConfirmSelection
 * commits it and closes the panel.
 */
using UnityEngine;

public class NoteAliasSelectionPanel : MonoBehaviour
{
    public Transform presetHolder;

    private ContentItem selectedNote;
    private TextStringInputField inputField;
    private string selectedName;

    public void Initialize(ContentItem note, TextStringInputField input)
    {
        selectedNote = note;
        inputField = input;

        // Lists the note's own name first, then its aliases, reading both from the meta content.
        // The meta's alias list must exist, because a null list throws when it is iterated.
        CreateAliasButton(note.As<DrasavoNoteUpgradeMeta>().Name);
        foreach (string alias in selectedNote.As<DrasavoNoteUpgradeMeta>()._aliases)
        {
            CreateAliasButton(alias);
        }
        // The layout is refreshed a frame later, after the new buttons exist.
        UIUtilities.RefreshLayoutOneFrameDelay(presetHolder as RectTransform);
    }

    private void CreateAliasButton(string alias)
    {
        NoteAliasSelectionButton newButton = Instantiate(GameObjectReference.instance.noteAliasSelectionButton, presetHolder).GetComponent<NoteAliasSelectionButton>();
        newButton.Initialize(alias, this);
    }

    /// <summary>
    /// Each click overwrites the previous choice, so the last alias clicked is the one used.
    /// </summary>
    public void SelectName(string n)
    { 
        selectedName = n;
    }

    public void ConfirmSelection()
    {
        // Blocks confirming until a name has been picked, and shows a short prompt.
        if (string.IsNullOrEmpty(selectedName))
        {
            PromptManager.TempPrompt("You must select an alias", 1.5f);
            return;
        }
        inputField.ConfirmLink(selectedNote, selectedName);
        Destroy(gameObject);
    }
}
