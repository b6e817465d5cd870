/*
 * Controls the docked asset panel. It shows or hides the folder side panel and keeps its toggle
 * button in step. Undocking stores the choice in the config and hides the panel. Whenever the UI
 * size changes, the background height is recomputed after a short delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DockedContentPanel : MonoBehaviour {

    /// <summary>
    /// Starts visible; OnEnable copies it onto the toggle button each time the panel is enabled.
    /// </summary>
    private bool folderPanelVisible = true;
    public GameObject folderPanel;
    public ArkenButton showFolderPanelBtn;
    public RectTransform dockedPanelBG;
    public RectTransform contentHolder;

    private void OnEnable() {
        showFolderPanelBtn.toggledOn = folderPanelVisible;
        showFolderPanelBtn.RefreshButton();
        UISizeUpdated();
    }

    private void Start() {
        folderPanel.GetComponent<ArkenWindowUI>().Initialize("");
    }

    public void ToggleFolderPanelVisible() {
        folderPanelVisible = !folderPanelVisible;
        folderPanel.SetActive(folderPanelVisible);
        // The window is initialized again each time it is shown or hidden.
        folderPanel.GetComponent<ArkenWindowUI>().Initialize("");
        showFolderPanelBtn.toggledOn = folderPanelVisible;
        showFolderPanelBtn.RefreshButton();
    }

    public void Undock() {
        ConfigFileManager.SetConfigVariable("CartographerContentSelectorDocked", false);
        gameObject.SetActive(false);
    }

    public void UISizeUpdated() {
        StartCoroutine(UpdateBGSize());
    }

    IEnumerator UpdateBGSize() {
        yield return new WaitForSeconds(0.05f);
        // Height is max((130 with filenames, else 45) × UIPercentage + holder height, 300 ×
        // UIPercentage); with UIPercentage 1, filenames hidden and a 200 holder: max(245, 300) =
        // 300.
        dockedPanelBG.sizeDelta = new Vector2(dockedPanelBG.sizeDelta.x, Mathf.Max((MapOptions.contentFilenamesVisible ? 130 : 45) * UISettings.UIPercentage + contentHolder.sizeDelta.y, 300f*UISettings.UIPercentage));
    }
}
