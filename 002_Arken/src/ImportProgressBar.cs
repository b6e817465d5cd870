/*
 * Each frame copies FileImporter's static counters onto the slider and label. An empty queue shows
 * a message, reveals the content library button and hides the progress panel. Otherwise it shows
 * "done/ total" and the panel. Both object references are optional.
 */
using UnityEngine;

public class ImportProgressBar : MonoBehaviour
{
    [SerializeField]
    public DrasavoSlider progressBar;
    [SerializeField]
    public DrasavoText progressText;
    [SerializeField]
    public GameObject contentLibraryBtn;
    [SerializeField]
    public GameObject importProgressPanel;

    void Update()
    {
        if (FileImporter.ImportQueueCount == 0)
        {
            progressText.Text = "Import queue is empty!";
            if (contentLibraryBtn != null)
            {
                if (!contentLibraryBtn.activeSelf)
                    contentLibraryBtn.SetActive(true);
            }
            if (importProgressPanel != null)
                importProgressPanel.SetActive(false);
        }
        else
        {
            progressText.Text = FileImporter.ImportQueueComplete + "/ " + FileImporter.ImportQueueCount;
            if (importProgressPanel != null)
                importProgressPanel.SetActive(true);
        }



        progressBar.maxValue = FileImporter.ImportQueueCount;
        progressBar.value = FileImporter.ImportQueueComplete;
    }
}
