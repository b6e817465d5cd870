/*
 * Panel for a sound-trigger effect. It shows the SFX path, trigger kind, play-while-hidden and
 * variable-sound flags and volume, previews the sound, and picks a new SFX. Picking follows the
 * same route as the double-click panel. A right-click menu hooks a static button event for one
 * press, and a content-library callback filters the pick before SetNewSFX stores it and refreshes
 * the label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundTriggerEffectUI : EffectUIBase
{
    public DrasavoText selectedFile;
    public DrasavoDropdown triggerType;
    public DrasavoCheckbox playWhileHiddenTrigger;
    public DrasavoCheckbox variableSoundTrigger;
    public DrasavoSlider volumeSlider;

    public void Initialize(ObjectEffectSoundTrigger e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        if (!String.IsNullOrEmpty(e.SFXPath))
        {
            selectedFile.Text = e.SFXPath;
        }
        else
        {
            // A null or empty path shows this hint instead of a blank label.
            selectedFile.Text = "No SFX. Drag one here to assign.";
        }

        // The dropdown index and the enum value are the same number, so the option order must
        // match the Trigger enum; SetTriggerType casts back the same way.
        triggerType.value=(int)e.EffectTrigger;
        // Updates the shown caption after the index is set directly.
        triggerType.RefreshShownValue();
        triggerType.onValueChanged.AddListener(SetTriggerType);

        playWhileHiddenTrigger.isOn = e.TriggerableWhenHidden;
        playWhileHiddenTrigger.onValueChanged.AddListener(SetTriggerWhenHidden);

        variableSoundTrigger.isOn = e.VariableSound;
        variableSoundTrigger.onValueChanged.AddListener(SetVariableSound);

        volumeSlider.value = e.Volume;

        Debug.Log("Volume value: " + e.Volume);
    }

    public void SetNewSFX(string sfx)
    {
        ((ObjectEffectSoundTrigger)myEffect).SetSFXPath(sfx);
        // Reads the stored path back so the label shows what the effect kept.
        selectedFile.Text = ((ObjectEffectSoundTrigger)myEffect).SFXPath;

        UIUtilities.RefreshLayoutOneFrameDelay(selectedFile.transform.parent as RectTransform);
    }

    public void SetTriggerType(int val)
    {
        ((ObjectEffectSoundTrigger)myEffect).SetTrigger((ObjectEffectSoundTrigger.Trigger)val);
    }

    public void SetTriggerWhenHidden(bool val)
    {
        ((ObjectEffectSoundTrigger)myEffect).SetTriggerableWhenHidden(val);
    }

    public void SetVariableSound(bool val)
    {
        ((ObjectEffectSoundTrigger)myEffect).SetVariableSound(val);
    }

    public void SetVolume(float val)
    {
        ((ObjectEffectSoundTrigger)myEffect).SetVolume(val);
    }

    public void PlaySFX()
    {
        // With no path, a 0.75-second prompt is shown and nothing plays.
        if (String.IsNullOrEmpty(((ObjectEffectSoundTrigger)myEffect).SFXPath))
        {
            PromptManager.TempPrompt("No SFX assigned", 0.75f);
            return;
        }

        // Each press spawns a new one-off player from the shared prefab and feeds it the content
        // resolved from the relative SFX path.
        GameObject sfx = Instantiate(GameObjectReference.instance.oneOffSFXObject);
        sfx.GetComponent<OnceOffSFXPlay>().Initialize(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(((ObjectEffectSoundTrigger)myEffect).SFXPath), -1, true);
    }

    public void StopSFX()
    {
        OnceOffSFXPlay.StopPreviewSFX();
    }

    public void SelectSFX()
    {
        RightClickMenu2 rcMenu = UIUtilities.RightClickMenu("Select SFX");
        rcMenu.SetCustomButton("From Content Library", new RightClickProperty("content library"));
        rcMenu.SetCustomButton("From Search (click + drag)", new RightClickProperty("global search"));
        rcMenu.OnMenuClosed += RCMenuClosed;
        RightClickButton2.OnButtonPressed += ProcessSelectSFX;
    }

    private void ProcessSelectSFX(RightClickProperty p)
    {
        if (p.Command == "content library")
        {
            OpenContentLibrary();
        }
        else if (p.Command == "global search")
        {
            TaskbarSearch.instance.SelectSearchBar("sfx");
        }

        // Unhooks after one press; RCMenuClosed covers the case where the menu closes without a
        // press.
        RightClickButton2.OnButtonPressed -= ProcessSelectSFX;
    }

    public void OpenContentLibrary()
    {
        // Unlike the double-click panel, the browser is limited to DrasavoAudioMeta and given
        // "sfx".
        ContentLibraryFileBrowser.PrepareFileSelectionAction("Select a one file for SFX Trigger effect", true, SetSFX, new List<Type> { typeof(DrasavoAudioMeta) }, "sfx");
        WindowManager.OpenWindow("Content Library", "content library");
    }

    private void SetSFX(List<ContentItem> content)
    {
        // Unity's overloaded equality is true for a destroyed component, so a browser callback
        // that arrives after this panel is destroyed is dropped here.
        if (this == null)
            return;

        // Only a single selected item is accepted; an empty or multi-item pick does nothing.
        if (content.Count != 1)
            return;

        if (!(content[0].Content is DrasavoAudioMeta))
            return;

        // Accepts the pick only when its full path contains the SFX folder for its creator and
        // pack; the value stored is the item's FilePath, not FullFilePath.
        if(!(content[0].FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(FilesManager.GetContentCreator(content[0].Content), FilesManager.GetContentPack(content[0].Content)))))
        {
            return;
        }

        SetNewSFX(content[0].FilePath);
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessSelectSFX;
    }
}
