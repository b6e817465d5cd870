/*
 * Binds one generated version button to PatchNotesUI: it labels the button and routes its clicks
 * to LoadPatchInfo for that version.
 */
using UnityEngine;
using UnityEngine.UI;

public class PatchVersionButton : MonoBehaviour
{
    private string myVersion;
    private PatchNotesUI patchUI;

    public void Initialize(string version, PatchNotesUI m)
    {
        myVersion = version;
        patchUI = m;

        GetComponent<DrasavoButton>().onClick.AddListener(Selected);
        GetComponent<TextButton>().Text = myVersion;
    }

    public void Selected()
    {
        patchUI.LoadPatchInfo(myVersion);
    }
}
