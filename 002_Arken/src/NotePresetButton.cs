/*
 * Button in the new-note panel that stands for one note template, or for an empty note when its
 * content is null. Initialize turns category-only content into a full ArkenNoteUpgrade, builds the
 * label with optional pack details, and one frame later selects itself if its name matches the
 * DefaultNoteTemplate config value. Delete asks for confirmation, then removes the template file
 * and this button.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class NotePresetButton : MonoBehaviour {
    private ContentItem myContent;
    private CreateNewNotePanel notePanel;
    public TextButton myButton;
    public GameObject closeButton;
    public MultiMenuHighlight highlight;

    public void Initialize(ContentItem c, CreateNewNotePanel np, string packName, string packCreator, bool removable) {
        myContent = c;
        notePanel = np;

        // Wraps a bare category in an ArkenNoteUpgrade with the category's name and replaces the
        // item's content, so the later As<ArkenNoteUpgrade> calls here and elsewhere work.
        if (c != null && c.Content != null && c.Content is ArkenNoteFieldCategory) {
            ArkenNoteUpgrade n = new ArkenNoteUpgrade(c.As<ArkenNoteFieldCategory>().Name, c.As<ArkenNoteFieldCategory>());
            c.OverrideContent(n);
        }

        // The pack suffix is added only when both pack name and creator are set; "Map" in pack
        // "PackA" by "Creator" reads "Map (PackA - Creator)".
        string buttonText = c == null ? "None" : c.As<ArkenNoteUpgrade>().Name;

        if (!string.IsNullOrEmpty(packName) && !string.IsNullOrEmpty(packCreator)) {
            buttonText += string.Format(" ({0} - {1})", packName, packCreator);
        }

        myButton.Text = buttonText;
        closeButton.SetActive(removable);

        // Null content is labelled "None" but matched against the default template as "Empty
        // note".
        StartCoroutine(SetButtonVisualState(c == null ? "Empty note" : c.As<ArkenNoteUpgrade>().Name));
    }

    private IEnumerator SetButtonVisualState(string t) {
        // Waits one frame before checking the default template.
        yield return null;

        string tmpName = ConfigFileManager.GetVariable("DefaultNoteTemplate", "Empty note");

        Debug.Log("Default preset name: " + tmpName + " -- " + t);
        // On a match, invokes the button's click handlers and also reports the selection to the
        // panel directly.
        if (tmpName == t) {
            myButton.onClick.Invoke();
            Selected();
        }
    }

    public void Selected() {
        notePanel.PresetSelected(myContent);
    }

    public void Delete() {
        PromptManager.YesNoPrompt("Are you sure you want to delete this note template?", ConfirmDelete);
    }

    private void ConfirmDelete(bool confirm) {
        if (confirm) {
            FilesManager.DeleteFile(myContent.FullFilePath, false);
            Destroy(this.gameObject);
        }
    }
}
