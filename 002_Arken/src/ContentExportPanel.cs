/*
 * The export panel's UI: it mirrors the ContentExport list as rows, adds dragged content, and
 * starts export as a folder or .arkenpack.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContentExportPanel : MonoBehaviour
{
    /// <summary>
    /// The list is rebuilt from FilesToExport every time the panel opens, because rows are not kept
    /// while it is closed.
    /// </summary>
    private void OnEnable()
    {
        ContentExport.OnFileAdded += new StringEvent(AddFile);
        ContentExport.OnAllFilesAdded += new VoidEvent(ReEnableDropBox);
        contentDropBox.OnContentItemSet += new ContentItemEvent(AddDraggedContent);
        CreateFiles();
    }

    private void OnDisable()
    {
        // Removing new delegate instances works because C# delegates compare equal by target and
        // method.
        ContentExport.OnFileAdded -= new StringEvent(AddFile);
        ContentExport.OnAllFilesAdded -= new VoidEvent(ReEnableDropBox);
        contentDropBox.OnContentItemSet -= new ContentItemEvent(AddDraggedContent);
    }

    private void ReEnableDropBox()
    {
        contentDropBox.SetInteractive(true);
    }

    private void CreateFiles()
    {
        UIUtilities.ClearButtons(contentHolder);

        foreach (string file in ContentExport.FilesToExport)
        {
            AddFile(file);
        }

        UIUtilities.RefreshLayoutOneFrameDelay(contentHolder as RectTransform);
    }

    /// <summary>
    /// The drop box stays non-interactive until OnAllFilesAdded calls ReEnableDropBox.
    /// </summary>
    private void AddDraggedContent(ContentItem content)
    {
        contentDropBox.SetInteractive(false);
        ContentExport.AddFilesToMove(content.FilePath);

        // When linking is on, only the dragged item is scanned, not the whole export list.
        if (linkContentAutomatically.isOn)
        {
            List<string> filesToScan = new List<string>();

            filesToScan.Add(content.FilePath);

            ContentExport.FindContentLinksForContent(filesToScan);
        }
    }

    private void AddFile(string file)
    {
        GameObject exportItem = Instantiate(Resources.Load("Prefabs/UI/ContentLibrary/ContentExportItem"), contentHolder) as GameObject;
        exportItem.GetComponent<ContentExportItem>().Initialize(file);
    }

    public void RemoveAllFiles()
    {
        ContentExport.RemoveAllFiles();
        UIUtilities.ClearButtons(contentHolder);
    }

    public void FindLinkedContent()
    {
        ContentExport.FindContentLinks();
        UIUtilities.RefreshLayoutOneFrameDelay(contentHolder as RectTransform);
    }

    public void ExportAsArkenpack()
    {
        // An empty name field falls back to "MyAssets" for both kinds of export.
        ContentExport.Export(string.IsNullOrEmpty(exportNameField.text) ? "MyAssets" : exportNameField.text, exportToArkenpack: true);
    }

    public void ExportAsFolder()
    {
        ContentExport.Export(string.IsNullOrEmpty(exportNameField.text) ? "MyAssets" : exportNameField.text, exportToArkenpack: false);
    }

    public Transform contentHolder;

    public DrasavoInputField exportNameField;

    public DrasavoCheckbox linkContentAutomatically;

    public DrasavoDropContentBox contentDropBox;
}
