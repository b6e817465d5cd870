/*
 * Settings panel for the content index. Each time it is enabled it shows the number of indexed
 * items and the last-modified date of the saved index file, or a notice that none exists, along
 * with the stored startup-indexing choice. Rebuilding hands the include-disabled-packs checkbox to
 * IndexFunctionsManager, and the startup toggle writes straight to the config file.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ContentIndexPanel : MonoBehaviour
{
    public DrasavoText indexCountText;
    public DrasavoText lastIndexDateText;
    public DrasavoCheckbox includeDiabledPacksToggle;
    public DrasavoCheckbox indexContentLibraryOnStartup;

    private Coroutine indexRoutine;
    private void OnEnable()
    {
        indexCountText.Text = DrasavoIndex.Index.Count.ToString();
        if (FilesManager.FileExists(FilePathLocation.ReturnMiscPath() + "FileIndex.rwindex"))
        {
            FileInfo fileInfo = new FileInfo(FilePathLocation.ReturnMiscPath() + "FileIndex.rwindex");
            lastIndexDateText.Text = fileInfo.LastWriteTime.ToShortDateString();
        }
        else
        {
            lastIndexDateText.Text = "No index file found";
        }

        indexContentLibraryOnStartup.isOn = ConfigFileManager.GetVariable("IndexContentLibraryOnStartup", false);
    }
    
    public void RebuildIndex()
    {
        IndexFunctionsManager.instance.FullIndexRebuild(includeDiabledPacksToggle.isOn);
    }

    public void SetIndexOnStartup(bool val)
    {
        ConfigFileManager.SetConfigVariable("IndexContentLibraryOnStartup", val);
    }

}
