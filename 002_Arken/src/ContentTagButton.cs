/*
 * Shows one tag of a ContentTagsPanel and removes it after a yes/no prompt. Initialize must run
 * first, because it sets both the shown text and the owning panel.
 */
using UnityEngine;

public class ContentTagButton : MonoBehaviour
{
    public DrasavoText tagName;
    private string myTag;
    private ContentTagsPanel tagsPanel;

    public void Initialize(string tag, ContentTagsPanel panel)
    {
        myTag = tag;
        tagName.Text = myTag;
        tagsPanel = panel;
    }

    public void RemoveTag()
    {
        PromptManager.YesNoPrompt("Are you sure you want to remove the tag: " + myTag + "?", ConfirmRemoveTag);
    }

    private void ConfirmRemoveTag(bool confirm)
    {
        if (confirm)
        {
            // In Unity a destroyed panel compares equal to null, so closing the panel while the
            // prompt is open lands here.
            if (tagsPanel == null)
            {
                PromptManager.AlertPrompt("Tag panel was closed before tag could be removed");
                return;
            }
            tagsPanel.RemoveTag(myTag);
            Destroy(gameObject);
        }
    }
}
