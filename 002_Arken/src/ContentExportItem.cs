/*
 * One row in the export list: it shows a file's name, type icon and path tooltip, and removes that
 * file from ContentExport when deleted.
 */
using UnityEngine;

public class ContentExportItem : MonoBehaviour
{
    public void Initialize(string path)
    {
        Debug.Log("Initializing content export item: " + path);

        // For a missing file this shows a prompt and leaves myPath and the visuals unset.
        if (!FilesManager.FileExistsRelative(path))
        {
            PromptManager.TempPrompt("The following file no longer exists:\n" + path, 0);
            return;
        }

        myPath = path;
        myText.Text = FilesManager.GetContentName(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(path));
        fileIconImg.texture = TextureReference.instance.GetContentIcon(FilesManager.TypeNiceName(
            DrasavoLibraryUpgrade.GetContentForRelativeFilePath(path).Content));
        fileHoverImg.gameObject.AddComponent<TooltipTextObject>().SetHighlightText(path);
        fileHoverImg.color = UISettings.UILightColor;
    }

    public void RemoveContentItem()
    {
        ContentExport.RemoveFile(myPath);
        UnityEngine.Object.Destroy(gameObject);
    }

    private string myPath;

    public DrasavoText myText;

    public DrasavoUIRawImage fileIconImg;

    public DrasavoUIImage fileHoverImg;
}
