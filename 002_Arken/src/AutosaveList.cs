/*
 * Lists autosaved maps as viewer buttons under holder, rebuilding the list from the Autosave
 * folder's .rwmeta files each time the panel is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutosaveList : MonoBehaviour
{
    public Transform holder;
    
    void OnEnable()
    {
        UIUtilities.ClearButtons(holder, "ContentOpenIndicator");
        StartCoroutine(CreateAutosaveButtons());
    }

    void OnDisable()
    {
        UIUtilities.ClearButtons(holder, "ContentOpenIndicator");
        // Stopping the coroutine keeps a half-built list from continuing after the panel closes.
        StopAllCoroutines();
    }   
    
    IEnumerator CreateAutosaveButtons()
    {
        var baseAutosavePath = FilePathLocation.ReturnMapBasePath() + "Autosave/";

        foreach (var filepath in FilesManager.FilesinDirectory(baseAutosavePath, "*.rwmeta"))
        {
            CreateFileListButton(DrasavoLibraryUpgrade.GetContentForFilepath(filepath));
            // Creating one button per frame spreads the instantiation cost across frames.
            yield return null;
        }

        UIUtilities.RefreshLayoutOneFrameDelay(holder as RectTransform);
    }

    private bool CreateFileListButton(ContentItem content)
    {
        if (content == null) return false;
        if (content.Content == null) return false;
        // Null entries, entries without content and metas flagged HideFromView get no button.
        if (content.Content is DrasavoBaseMeta { HideFromView: true }) return false;

        var item = Instantiate(GameObjectReference.instance.drasavoBaseMetaViewerList, holder);
        
        item.GetComponent<DrasavoBaseMetaViewer>().Initialize(content,1f, false);

        return true;
    }
}
