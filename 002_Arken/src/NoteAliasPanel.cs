/*
 * Lists a note's aliases and adds or removes them, keeping the alias list in the note and the one
 * in its .rwmeta content in step. Every change updates both lists, saves both files and adds or
 * removes the matching button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NoteAliasPanel : MonoBehaviour
{
    public Transform presetHolder;
    public DrasavoInputField nameField;
    private ContentItem selectedNote;
    private ContentItem selectedMeta;

    public event VoidEvent OnPanelClosed;
    
    public void Initialize(ContentItem note)
    {
        selectedNote = note;
        // The meta content is found from the note's own path with the extension swapped to
        // .rwmeta.
        selectedMeta = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(note.FullFilePath, ".rwmeta"));
        Debug.Log("Meta: " + selectedMeta);
        foreach (string alias in selectedNote.As<DrasavoNoteUpgrade>().Aliases)
        {
            CreateAliasButton(alias);
        }
    }

    private void CreateAliasButton(string alias)
    {
        NoteAliasButton newButton = Instantiate(GameObjectReference.instance.noteAliasButton, presetHolder).GetComponent<NoteAliasButton>();
        newButton.Initialize(alias, this);
    }

    public void AddAlias()
    {
        string newAlias = nameField.text;
        if (string.IsNullOrEmpty(newAlias))
        {
            PromptManager.TempPrompt("You must enter an alias name", 1.5f);
            return;
        }
        // The duplicate check is made against the note's list only.
        if (selectedNote.As<DrasavoNoteUpgrade>().Aliases.Contains(newAlias))
        {
            PromptManager.TempPrompt("This alias already exists!", 1.5f);
            return;
        }
        selectedNote.As<DrasavoNoteUpgrade>().Aliases.Add(newAlias);
        // The meta alias list is created on demand before the first alias is added.
        if (selectedMeta.As<DrasavoNoteUpgradeMeta>()._aliases == null)
        {
            selectedMeta.As<DrasavoNoteUpgradeMeta>()._aliases = new List<string>();
        }
        selectedMeta.As<DrasavoNoteUpgradeMeta>()._aliases.Add(newAlias);
        // Both files are saved so that the note and its meta agree.
        FilesManager.SaveFile(selectedNote);
        FilesManager.SaveFile(selectedMeta);
        CreateAliasButton(newAlias);
        nameField.text = "";
    }

    public void RemoveAlias(string alias)
    {
        selectedNote.As<DrasavoNoteUpgrade>().Aliases.Remove(alias);
        // List.Remove takes out the first match and does nothing if the alias is missing. The meta
        // list must already exist here.
        selectedMeta.As<DrasavoNoteUpgradeMeta>()._aliases.Remove(alias);
        FilesManager.SaveFile(selectedNote);
        FilesManager.SaveFile(selectedMeta);
    }

    /// <summary>
    /// Listeners are told before the panel destroys itself.
    /// </summary>
    public void Close()
    {
        selectedNote = null;
        OnPanelClosed?.Invoke();
        Destroy(gameObject);
    }
}
