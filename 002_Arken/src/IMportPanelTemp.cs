/*
 * Keeps a static handle to the most recently enabled import panel. Refresh and import-type changes
 * are forwarded to its file viewer, after first stopping any coroutines this component runs.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class IMportPanelTemp : MonoBehaviour
{
    public static IMportPanelTemp instance;

    public FilesViewerPanel filePanel;
    string currentImportType;

    private void Start()
    {
        instance = this;
        // This default is stored here, but the file panel only learns a type through
        // SetImportType.
        currentImportType = "cartographer";
    }

    private void OnEnable()
    {
        instance = this;
        StopAllCoroutines();
    }

    /// <summary>
    /// Refresh the current list.
    /// </summary>
    public void Refresh()
    {
        StopAllCoroutines();
        filePanel.Refresh();
    }

    public void SetImportType(string import)
    {
        StopAllCoroutines();
        currentImportType = import;
        filePanel.SetContentType(import);
    }
}
