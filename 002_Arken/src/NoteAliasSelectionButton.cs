/*
 * One clickable alias that passes its name to the owning NoteAliasSelectionPanel.
 */
using UnityEngine;

public class NoteAliasSelectionButton : MonoBehaviour
{
    public TextButton aliasName;

    private string myAlias;

    private NoteAliasSelectionPanel aliasPanel;

    public void Initialize(string alias, NoteAliasSelectionPanel panel)
    {
        myAlias = alias;
        aliasName.Text = myAlias;
        aliasPanel = panel;
    }

    public void AliasSelected()
    {
        aliasPanel.SelectName(myAlias);
    }
}
