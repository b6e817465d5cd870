/*
 * Edits the ambience settings of the selected map content through ContentEditingManager, and lets
 * the user drop or pick an ambience preset or a single sound effect. SetCorrectValues reloads
 * every control with its listeners detached and then reattaches them, so filling the controls
 * writes nothing back; it runs on enable, on selection change and after each ambience change.
 * Slider units differ from stored ones: radii are shown divided by 2.56 and active times
 * multiplied by 24, and the time setters divide by 24 again. A chosen sound effect is wrapped in a
 * new one-track preset saved to disk before it is linked. Picks made from the right-click menu
 * reach ProcessSelectSFX through a handler on the static RightClickButton2 event that removes
 * itself after one press.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomiseAmbiencePanel : MonoBehaviour
{
    public GameObject mapAmbienceVolumeWarning;
    public DrasavoCheckbox ambienceActiveToggle;
    public DrasavoSlider innerRadius;
    public DrasavoSlider falloffRadius;
    public DrasavoSlider volume;
    public DrasavoCheckbox playWhileHidden;
    public DrasavoCheckbox playOnAllLevels;
    public DrasavoSlider activeTimeMin;
    public DrasavoSlider activeTimeMax;
    public DrasavoDropContentBox dropAmbienceBox;

    public List<GameObject> ambienceSetButtons;


    void OnEnable()
    {
        SetCorrectValues();

        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
        dropAmbienceBox.OnContentItemSet += SetAmbience;
    }

	
    /// <summary>
    /// Besides the events hooked in OnEnable, this also detaches the control listeners added by
    /// Subscribe and hides any radius display.
    /// </summary>
    void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
         dropAmbienceBox.OnContentItemSet -= SetAmbience;
        Unsubscribe();
        HideAmbienceRadius();
    }
	
    private void SetCorrectValues()
    {
        // Detaching first keeps the value assignments below from firing the setters and keeps one
        // listener per control across repeated calls.
        Unsubscribe();

        SetMapAmbienceVolumeWarning();
        ambienceActiveToggle.isOn = ContentEditingManager.AmbienceActive;
        // Example: a stored radius of 5.12 shows as 2 on the slider.
        innerRadius.value = ContentEditingManager.AmbienceInnerRadius / 2.56f;
        falloffRadius.value = ContentEditingManager.AmbienceFalloffRadius / 2.56f;
        volume.value = ContentEditingManager.AmbienceVolume;
        playWhileHidden.isOn = ContentEditingManager.AmbiencePlayWhileHidden;
        playOnAllLevels.isOn = ContentEditingManager.AmbiencePlayOnAllLevels;
        // Times are stored as a fraction of a day; 0.5 shows as 12, and SetAmbienceActiveMin turns
        // 12 back into 0.5.
        activeTimeMin.value = ContentEditingManager.AmbienceActiveTimeMin * 24;
        activeTimeMax.value = ContentEditingManager.AmbienceActiveTimeMax * 24;


        bool hasAmbience = false;
        // Only the first selected item's ambience decides hasAmbience and what the drop box shows.
        if(SelectedContentManager.AllSelectedContent.Count > 0)
        {
            ContentItem c = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(SelectedContentManager.AllSelectedContent[0].Ambience.Path);
            hasAmbience = c != null;
            dropAmbienceBox.SetContentExternal(c);

        }
        else
        {
            dropAmbienceBox.SetContentExternal(null);
        }


        // The ambience-set buttons are shown only when that lookup found library content.
        for(int i = 0; i < ambienceSetButtons.Count; i++)
        {
            ambienceSetButtons[i].SetActive(hasAmbience);
        }

        // The layout is rebuilt after the buttons change visibility.
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);

        Subscribe();

        if(hasAmbience)
        {
            ShowAmbienceRadius();
        }
    }

    private void SetMapAmbienceVolumeWarning()
    {
	   // The warning appears only when the map-wide ambience volume is exactly zero.
	   mapAmbienceVolumeWarning.SetActive(MapOptions.mapAmbienceVolume == 0);
    }

    private void Subscribe()
    {
        ambienceActiveToggle.onValueChanged.AddListener(SetAmbienceActive);
        innerRadius.onValueChanged.AddListener(SetInnerRadius);
        falloffRadius.onValueChanged.AddListener(SetFalloffRadius);
        volume.onValueChanged.AddListener(SetVolume);
        playWhileHidden.onValueChanged.AddListener(SetPlayWhileHidden);
        playOnAllLevels.onValueChanged.AddListener(SetPlayOnAllLevels);
        activeTimeMin.onValueChanged.AddListener(SetAmbienceActiveMin);
        activeTimeMax.onValueChanged.AddListener(SetAmbienceActiveMax);
	
	 // Hooked here rather than in OnEnable, so the warning follows volume changes while the panel
	 // is subscribed.
	 MapOptions.OnMapAmbienceVolumeChanged += SetMapAmbienceVolumeWarning;
    }

    private void Unsubscribe()
    {
        ambienceActiveToggle.onValueChanged.RemoveListener(SetAmbienceActive);
        innerRadius.onValueChanged.RemoveListener(SetInnerRadius);
        falloffRadius.onValueChanged.RemoveListener(SetFalloffRadius);
        volume.onValueChanged.RemoveListener(SetVolume);
        playWhileHidden.onValueChanged.RemoveListener(SetPlayWhileHidden);
        playOnAllLevels.onValueChanged.RemoveListener(SetPlayOnAllLevels);
        activeTimeMin.onValueChanged.RemoveListener(SetAmbienceActiveMin);
        activeTimeMax.onValueChanged.RemoveListener(SetAmbienceActiveMax);
	
	 MapOptions.OnMapAmbienceVolumeChanged -= SetMapAmbienceVolumeWarning;
    }

    public void ShowAmbienceRadius()
    {
        foreach(DrasavoTilePresetBase tile in SelectedContentManager.AllSelectedContent)
        {
            // Each radius is hidden before it is shown, so repeated calls start every tile from a
            // hidden state.
            tile.Ambience.HideAmbienceRadius();
            tile.Ambience.ShowAmbienceRadius();
        }
    }

    public void HideAmbienceRadius()
    {
        foreach(DrasavoTilePresetBase tile in SelectedContentManager.AllSelectedContent)
        {
            tile.Ambience.HideAmbienceRadius();
        }
    }

    public void SetAmbienceActive(bool val)
    {
        ContentEditingManager.SetAmbienceActive(val);
    }

    public void SetInnerRadius(float val)
    {
        ContentEditingManager.SetAmbienceRadius(val);
    }

    public void SetFalloffRadius(float val)
    {
        ContentEditingManager.SetAmbienceFalloffRadius(val);
    }

    public void SetVolume(float val)
    {
        ContentEditingManager.SetAmbienceVolume(val);
    }

    public void SetPlayWhileHidden(bool val)
    {
        ContentEditingManager.SetAmbiencePlayWhileHidden(val);
    }

    public void SetPlayOnAllLevels(bool val)
    {
        ContentEditingManager.SetAmbiencePlayOnAllLevels(val);
    }

    public void SetAmbienceActiveMin(float val)
    {
        ContentEditingManager.SetAmbienceActiveTimeMin(val / 24.0f);
    }

    public void SetAmbienceActiveMax(float val)
    {
        ContentEditingManager.SetAmbienceActiveTimeMax(val / 24.0f);
    }
    
    #region Set Ambience

    /// <summary>
    /// Any previous ambience is cleared first; with nothing selected the call ends there, and
    /// content that is neither a preset nor audio is cleared and not replaced.
    /// </summary>
    public void SetAmbience(ContentItem c)
    {
        ClearAmbience();

        if(SelectedContentManager.NoOfSelectedContent == 0)
            return;

        if(c.Content is DrasavoAmbiencePresetMeta)
        {
            ContentEditingManager.SetLinkedAmbience(c);
            ContentEditingManager.SetAmbienceActive(true);
            SetCorrectValues();
        }
        else if (c.Content is DrasavoAudioMeta)
        {
            AmbiencePreset p = new(FilesManager.GetContentName(c.Content));
            p.AddTrack(c);


            DrasavoAmbiencePresetMeta m = new(p);

            // Example: map "Cave", first selected UID 42, preset name "Rain" gives base +
            // "Generated/Cave/42-Rain.rwamb"; only the first selected UID is used, so the same
            // map, UID and name give the same path.
            string savePath = FilePathLocation.ReturnAmbiencePresetBasePath("", "") + "Generated/" + Utilities.AllowableFilenameString(MapManagerUpgrade.CurrentMap.Name) + "/" + SelectedContentManager.AllSelectedContent[0].UID.ToString() + "-" + p.Name + ".rwamb" ;
            
            
            FilesManager.SaveFile(p, savePath);
            // The meta is written beside the preset under the .rwmeta extension, and the linked
            // ContentItem is built from that meta path.
            FilesManager.SaveFile(m, Utilities.ReplaceExtension(savePath, ".rwmeta"));

            ContentItem cont =  new ContentItem(Utilities.ReplaceExtension(savePath, ".rwmeta"), m, false);
            ContentEditingManager.SetLinkedAmbience(cont);
            ContentEditingManager.SetAmbienceActive(true);
            SetCorrectValues();
        }
    }

    public void ClearAmbience()
    {
        ContentEditingManager.SetLinkedAmbience(null);
        dropAmbienceBox.SetContentExternal(null);
        SetCorrectValues();
        HideAmbienceRadius();
    }

    public void SelectAmbience()
    {
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Select audio");
        menu.SetCustomButton("Ambience Preset", null);
        menu.SetCustomButton("Ambience Preset|From Content Library", new RightClickProperty("ambience content library"));
        menu.SetCustomButton("Ambience Preset|From Search (click + drag)", new RightClickProperty("ambience global search"));
        menu.SetCustomButton("Sound Effect", null);
        menu.SetCustomButton("Sound Effect|From Content Library", new RightClickProperty("sfx content library"));
        menu.SetCustomButton("Sound Effect|From Search (click + drag)", new RightClickProperty("sfx global search"));

        // The button handler is removed either after a press or when the menu closes, so one open
        // menu handles at most one press.
        menu.OnMenuClosed += RCMenuClosed;
        RightClickButton2.OnButtonPressed += ProcessSelectSFX;
    }

    void ProcessSelectSFX(RightClickProperty p)
    {
        // These command strings must match the RightClickProperty texts set in SelectAmbience.
        if (p.Command == "ambience content library")
            OpenContentLibrary("ambience");
        else if (p.Command == "sfx content library")
            OpenContentLibrary("sfx");
        else if (p.Command == "ambience global search")
            TaskbarSearch.instance.SelectSearchBar("ambience preset", null);
        else if (p.Command == "sfx global search")
            TaskbarSearch.instance.SelectSearchBar("sfx", null);


        RightClickButton2.OnButtonPressed -= ProcessSelectSFX;
    }

    public void OpenContentLibrary(string cType)
    {
        if (cType == "sfx")
        {
            string selectInfoText = "Select a one file for object Ambience";
            bool multipleContent = true;
            System.Action<List<ContentItem>> action = SetSFX;
            List<System.Type> allowedTypes = new()
            {
                typeof(DrasavoAudioMeta)
            };

            // The browser is given a callback and the allowed meta types before the Content
            // Library window is opened.
            ContentLibraryFileBrowser.PrepareFileSelectionAction(selectInfoText, multipleContent, action, allowedTypes, "sfx");
        }
        else if (cType == "ambience")
        {
            string selectInfoText = "Select a one file for object Ambience";
            bool multipleContent = true;
            System.Action<List<ContentItem>> action = SetAmbience;
            List<System.Type> allowedTypes = new()
            {
                typeof(DrasavoAmbiencePresetMeta)
            };

            ContentLibraryFileBrowser.PrepareFileSelectionAction(selectInfoText, multipleContent, action, allowedTypes, "ambience preset");
        }

        WindowManager.OpenWindow("Content Library", "content library");

    }

    void SetSFX(List<ContentItem> content)
    {
        // Although multiple selection is allowed, only a list of exactly one item is accepted.
        if(content.Count != 1)
            return;

        if(content[0].Content is not DrasavoAudioMeta)
            return;

        // Only audio whose full path contains the SFX path for its own creator and pack is
        // accepted.
        if(!content[0].FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(FilesManager.GetContentCreator(content[0].Content), FilesManager.GetContentPack(content[0].Content))))
            return;

        SetAmbience(content[0]);
    }

    /// <summary>
    /// Same checks as SetSFX for presets, each failure logged before returning.
    /// </summary>
    void SetAmbience(List<ContentItem> content)
    {
        Debug.Log("Setting ambience!");
        
        if(content.Count != 1)
        {
            Debug.Log("Content count wrong: " + content.Count);
            return;
        }
            

        if(content[0].Content is not DrasavoAmbiencePresetMeta)
        {
            Debug.Log("Content type wrong: " + content[0].GetType());
            return;
        }
            
        // The preset's path must contain the ambience preset base path for its own pack and
        // creator.
        if(!content[0].FullFilePath.Contains(FilePathLocation.ReturnAmbiencePresetBasePath(FilesManager.GetContentPack(content[0].Content), FilesManager.GetContentCreator(content[0].Content))))
        {
            Debug.Log("Content path wrong: " + content[0].FullFilePath);
            return;
        }

        SetAmbience(content[0]);

    }
    #endregion

    void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessSelectSFX;
    }

    public void SetUndoPoint()
    {
        // ToArray takes the selected tiles as they are at the moment of the call for the undo
        // action.
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
    }
}
