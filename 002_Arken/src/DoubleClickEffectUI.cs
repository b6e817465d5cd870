/*
 * Panel for a double-click effect that shows the linked content path and lets the user pick new
 * content. SelectContent opens a right-click menu and hooks a static button event for one press.
 * Choosing the library opens a file browser whose callback, SetSFX, filters the pick and passes
 * its path to SetNewContent. SetNewContent stores the path on the effect and refreshes the label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DoubleClickEffectUI : EffectUIBase
{
    public DrasavoText selectedFile;

    public void Initialize(ObjectEffectDoubleClick e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        if (!String.IsNullOrEmpty(e.ContentPath))
        {
            selectedFile.Text = e.ContentPath;
        }
        else
        {
            // A null or empty path shows this hint instead of a blank label.
            selectedFile.Text = "No content linked. Drag one here to assign.";
        }
    }

    public void SetNewContent(string content)
    {
        ((ObjectEffectDoubleClick)myEffect).SetContentPath(content);
        // Reads the path back from the effect rather than reusing the argument, so the label shows
        // whatever the effect kept.
        selectedFile.Text = ((ObjectEffectDoubleClick)myEffect).ContentPath;

        // Rebuilds the parent's layout so its size fits the new path text.
        UIUtilities.RefreshLayoutOneFrameDelay(selectedFile.transform.parent as RectTransform);
    }


    public void SelectContent()
    {
        RightClickMenu2 rcMenu = UIUtilities.RightClickMenu("Select content");
        rcMenu.SetCustomButton("From Content Library", new RightClickProperty("content library"));
        rcMenu.SetCustomButton("From Search (click + drag)", new RightClickProperty("global search"));
        rcMenu.OnMenuClosed += RCMenuClosed;
        // This is a static event. The handler removes itself after one press, and RCMenuClosed
        // removes it if the menu closes without one, so it does not stay attached after this menu.
        RightClickButton2.OnButtonPressed += ProcessSelectContent;
    }

    private void ProcessSelectContent(RightClickProperty p)
    {
        if (p.Command == "content library")
        {
            OpenContentLibrary();
        }
        else if (p.Command == "global search")
        {
            TaskbarSearch.instance.SelectSearchBar("");
        }

        RightClickButton2.OnButtonPressed -= ProcessSelectContent;
    }

    public void OpenContentLibrary()
    {
        ContentLibraryFileBrowser.PrepareFileSelectionAction("Select a one file for Double Click effect", true, SetSFX, new List<Type>());
        WindowManager.OpenWindow("Content Library", "content library");
    }

    private void SetSFX(List<ContentItem> content)
    {
        // Only a single selected item is accepted; an empty or multi-item pick does nothing.
        if (content.Count != 1)
            return;

        if (!(content[0].Content is DrasavoAudioMeta))
            return;

        // The item's full path must contain the SFX folder path built from the item's creator and
        // pack; the value stored is the item's FilePath.
        if (!(content[0].FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(FilesManager.GetContentCreator(content[0].Content), FilesManager.GetContentPack(content[0].Content)))))
        {
            return;
        }

        SetNewContent(content[0].FilePath);
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessSelectContent;
    }
}
