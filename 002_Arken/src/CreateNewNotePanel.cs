/*
 * Runs a panel for creating a note in a given folder. Initialize fills the panel with preset
 * buttons: built-in templates first, then local .rwnp presets, then each pack's presets. It also
 * focuses the name field and hooks the Enter and Cancel inputs. Preset buttons report back through
 * PresetSelected. ConfirmNewNote validates the name, builds the note from the chosen preset, and
 * asks before overwriting an existing file. ConfirmSave then writes the note and its .rwmeta file,
 * raises OnNoteCreated, and closes the panel unless Ctrl was held. OnDestroy removes the input
 * hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreateNewNotePanel : MonoBehaviour
{
    public Transform presetHolder;
    public DrasavoText folderPathText;
    public DrasavoInputField nameField;

    private ContentItem selectedPreset;
    private string proposedFolder;
    private string proposedPath;
    private DrasavoNoteUpgrade proposedNote;
    /// <summary>
    /// Captured when the user confirms, so holding Ctrl keeps the panel open for creating several
    /// notes in a row.
    /// </summary>
    private bool ctrlHeldWhenCreated = false;

    /// <summary>
    /// Static, so the value outlives any single panel instance.
    /// </summary>
    private static ContentItem lastUsedTemplate = null;

    /// <summary>
    /// Static event; its argument is the path of the new note's .rwmeta file.
    /// </summary>
    public static event StringEvent OnNoteCreated;

    public void Initialize(string filePath) 
    {
        proposedFolder = filePath;
        // filePath must start with dataPath, or Substring throws. For example, dataPath "/data/"
        // and filePath "/data/Notes/" display as "Notes/".
        folderPathText.Text = filePath.Substring(FilePathLocation.dataPath.Length);
        // Buttons are parented in creation order, so built-in templates come before file-based
        // presets.
        CreateDefaultNotePresets();
        foreach (string filename in FilesManager.FilesinDirectory(FilePathLocation.ReturnNotePresetsPath(), "*.rwnp"))
        {
            CreateNoteTemplateButton(filename);
        }
        foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacks())
        {
            foreach (string filename in FilesManager.FilesinDirectory(FilePathLocation.ReturnNotePresetsPath(pack.Creator, pack.Name), "*.rwnp"))
            {
                CreateNoteTemplateButton(filename, pack.Name, pack.Creator);
            }
        }
        // Selecting the field right away can fail before the panel is laid out, so the coroutine
        // waits one frame first.
        StartCoroutine(SelectNameField());
        // These static subscriptions are removed in OnDestroy.
        InputManager.OnEnter += ConfirmNewNote;
        InputManager.OnCancel += Cancel;
    }

    private void CreateDefaultNotePresets() 
    {
        // Built-in buttons end up in this order: Empty, Adventure, 5e Character, 5e Spell, 5e
        // Item.
        CreateNoteTemplateButton(new DrasavoNoteUpgrade("Empty note"));
        DrasavoNoteUpgrade adventure = new DrasavoNoteUpgrade("Adventure note");
        adventure.Fields.AddTextField("Note text");
        DrasavoNoteUpgrade charSheet = new DrasavoNoteUpgrade("5e Character");
        charSheet.Fields.AddIconField();
        charSheet.Fields.AddStatBlock5eField();
        DrasavoNoteUpgrade spellSheet = new DrasavoNoteUpgrade("5e Spell");
        spellSheet.Fields.Add5eSpellBlockField();
        DrasavoNoteUpgrade itemSheet = new DrasavoNoteUpgrade("5e Item");
        itemSheet.Fields.AddMediaField("Item image");
        itemSheet.Fields.Add5eItemBlockField();
        CreateNoteTemplateButton(adventure);
        CreateNoteTemplateButton(charSheet);
        CreateNoteTemplateButton(spellSheet);
        CreateNoteTemplateButton(itemSheet);
    }

    private IEnumerator SelectNameField()
    {
        yield return null;
        nameField.Select();
    }

    private void CreateNoteTemplateButton(string path, string packName = "", string packCreator = "")
    {
        Debug.Log("Creating note prest button! " + path);
        NotePresetButton newButton = Instantiate(GameObjectReference.instance.notePresetButton, presetHolder).GetComponent<NotePresetButton>();
        // The last argument is true only for local presets, where packCreator is empty. It is
        // false for pack presets and for built-in templates.
        newButton.Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(path), this, packName, packCreator, string.IsNullOrEmpty(packCreator));
    }

    private void CreateNoteTemplateButton(DrasavoNoteUpgrade preset)
    {
        NotePresetButton newButton = Instantiate(GameObjectReference.instance.notePresetButton, presetHolder).GetComponent<NotePresetButton>();
        // Built-in templates are not files, so they are wrapped in a ContentItem with an empty
        // path.
        newButton.Initialize(new ContentItem("", preset), this, "", "", false);
    }

    public void PresetSelected(ContentItem preset)
    {
        selectedPreset = preset;
    }

    /// <summary>
    /// Clears all pending state before the panel destroys itself.
    /// </summary>
    public void Cancel()
    {
        proposedPath = "";
        proposedFolder = null;
        proposedNote = null;
        Destroy(gameObject);
    }

    public void ConfirmNewNote()
    {
        if (string.IsNullOrEmpty(nameField.text))
        {
            PromptManager.TempPrompt("You must enter a name for this note", 1.5f);
            return;
        }
        // The folder is concatenated directly, so it must end with a separator. For example,
        // ".../Notes/" plus "Goblin" gives ".../Notes/Goblin.rwnote", if the name passes through
        // AllowableFilenameString unchanged.
        proposedPath = proposedFolder + Utilities.AllowableFilenameString(nameField.text) + ".rwnote";
        DrasavoNoteUpgrade newNote;
        if (selectedPreset == null)
        {
            newNote = new DrasavoNoteUpgrade(nameField.text);
        }
        else
        {
            // The note takes its name from the input field, not from the preset. A preset
            // background image takes priority; its colour is used only when there is no image.
            newNote = new DrasavoNoteUpgrade(nameField.text, selectedPreset.As<DrasavoNoteUpgrade>().Fields);
            if (string.IsNullOrEmpty(selectedPreset.As<DrasavoNoteUpgrade>().BGImage))
            {
                newNote.SetBGColor(selectedPreset.As<DrasavoNoteUpgrade>().BGColor);
            }
            else
            {
                newNote.SetBGImage(selectedPreset.As<DrasavoNoteUpgrade>().BGImage, selectedPreset.As<DrasavoNoteUpgrade>().BGImageTiled);
            }
        }
        proposedNote = newNote;
        // Ctrl is read now, not later when ConfirmSave runs after the overwrite prompt.
        ctrlHeldWhenCreated = InputManager.CtrlHeld;
        lastUsedTemplate = selectedPreset;
        if (FilesManager.FileExists(proposedPath))
        {
            // If the user declines, nothing is saved and the panel stays open with proposedNote
            // still set.
            PromptManager.YesNoPrompt("A note with this name already exists\nWould you like to overwrite it?", ConfirmOverwrite);
        }
        else
        {
            ConfirmSave();
        }
    }

    private void ConfirmOverwrite(bool confirm)
    {
        if (confirm)
        {
            ConfirmSave();
        }
    }

    private void ConfirmSave()
    {
        FilesManager.SaveFile(proposedNote, proposedPath);
        // The meta file sits next to the note with the .rwmeta extension, and that path is what
        // listeners receive.
        FilesManager.SaveFile(new DrasavoNoteUpgradeMeta(proposedNote), Utilities.ReplaceExtension(proposedPath, ".rwmeta"));
        OnNoteCreated?.Invoke(Utilities.ReplaceExtension(proposedPath, ".rwmeta"));
        if (selectedPreset != null)
        {
            ConfigFileManager.SetConfigVariable("DefaultNoteTemplate", selectedPreset.As<DrasavoNoteUpgrade>().Name);
        }
        proposedPath = "";
        proposedNote = null;
        // Destroy takes effect at the end of the frame, so the next line still runs. While Ctrl is
        // held, the folder is kept so another note can be created in it.
        if (!ctrlHeldWhenCreated)
        {
            Destroy(gameObject);
            proposedFolder = null;
        }
    }

    /// <summary>
    /// Unhooks the static input events so that a destroyed panel is never called.
    /// </summary>
    private void OnDestroy()
    {
        InputManager.OnEnter -= ConfirmNewNote;
        InputManager.OnCancel -= Cancel;
    }
}
