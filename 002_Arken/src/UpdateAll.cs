/*
 * Backs an update-all button with a badge that shows how many updates UpdateManager has available.
 * Clicking starts every update and latches the badge off, while Update shows or hides the badge
 * and button image each frame.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UpdateAll : MonoBehaviour
{
    public GameObject updateNoCounter;
    public DrasavoUIImage updateButton;
    public TextMeshProUGUI updateCount;

    private bool clicked;

    public void UpdateAllContent()
    {
        UpdateManager.UpdateAll();
        clicked = true;
    }

    void ConfirmUpdateAll(bool confirm)
    {
        if (confirm)
        {
            UpdateManager.UpdateAll();
            clicked = true;
        }
    }

    private void Update()
    {
        int count = UpdateManager.NoOfAvailableUpdates();

        // The badge stays hidden while the LauncherPatcher is queued, and after a click it stays
        // hidden for good because clicked is never reset here.
        if (count > 0 && !UpdateManager.softwareQueue.Contains("LauncherPatcher") && !clicked)
        {
            updateNoCounter.SetActive(true);
            updateButton.enabled = true;
            updateCount.text = count.ToString();
        }
        else
        {
            updateNoCounter.SetActive(false);
            updateButton.enabled = false;
        }
    }

    public void RefreshUpdates()
    {
        UpdateManager.RefreshPatchCheck();
    }
}
