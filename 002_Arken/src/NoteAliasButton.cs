/*
 * Shows one alias and, once the user confirms, removes it through the owning NoteAliasPanel.
 */
using UnityEngine;

public class NoteAliasButton : MonoBehaviour
{
    public DrasavoText aliasName;

    private string myAlias;

    private NoteAliasPanel aliasPanel;

    public void Initialize(string alias, NoteAliasPanel panel)
    {
        myAlias = alias;
        aliasName.Text = myAlias;
        aliasPanel = panel;
    }

    public void RemoveAlias()
    {
        PromptManager.YesNoPrompt("Are you sure you want to remove the alias: " + myAlias + "?", ConfirmRemoveAlias);
    }

    /// <summary>
    /// Only a yes answer removes the alias from the panel and destroys this button.
    /// </summary>
    private void ConfirmRemoveAlias(bool confirm)
    {
        if (confirm)
        {
            aliasPanel.RemoveAlias(myAlias);
            Destroy(gameObject);
        }
    }
}
