/*
 * Rejects an empty name with a short prompt; otherwise it reloads the base menu's content and
 * hides the base panel.
 */
using UnityEngine;

public class AddFolderPanel : MonoBehaviour
{
    public FolderBasePanel baseMenu;
    public GameObject basePanel;

    public void CreateFolder(string folderName, string path)
    {
        if (string.IsNullOrEmpty(folderName))
        {
            PromptManager.TempPrompt("You must enter a playlist name!");
            return;
        }
        baseMenu.LoadContent();
        basePanel.SetActive(false);
    }
}
