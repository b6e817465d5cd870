/*
 * Edits the reverb of one ambience track through fourteen sliders and manages named reverb presets
 * kept in a single file in the pack's Audio folder. Initialize must run first: it loads or creates
 * that file, copies the track's reverb into the sliders, builds the preset buttons and subscribes
 * to right-click commands. Slider events write straight into the track's Reverb object, while
 * choosing a built-in Unity preset or a saved preset replaces that object and refreshes the
 * sliders. The preset list is written back after each create and delete and on destroy, and the
 * ambience file is saved on selection and on destroy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SimpleFileBrowser;
using UnityEngine.Audio;

public class ReverbWindowUI : MonoBehaviour
{
    /// <summary>
    /// The ambience content item that FilesManager.SaveFile writes, so that reverb changes on the
    /// track persist.
    /// </summary>
    private ContentItem ambiencePreset;
    private AmbienceTrack myTrack;

    public DrasavoSlider dryLevelSlider;
    public DrasavoSlider roomSlider;
    public DrasavoSlider roomHFSlider;
    public DrasavoSlider roomLFSlider;
    public DrasavoSlider decayTimeSlider;
    public DrasavoSlider decayHFRatioSlider;
    public DrasavoSlider reflectionsLevelSlider;
    public DrasavoSlider reflectionsDelaySlider;
    public DrasavoSlider reverbLevelSlider;
    public DrasavoSlider reverbDelaySlider;
    public DrasavoSlider hfReferenceSlider;
    public DrasavoSlider lfReferenceSlider;
    public DrasavoSlider diffusionSlider;
    public DrasavoSlider densitySlider;


    public Transform fileHolder;

    /// <summary>
    /// Set in Initialize; with the as cast, a file whose content is not a
    /// List&lt;DrasavoReverbPreset&gt; leaves this null.
    /// </summary>
    private List<DrasavoReverbPreset> savedPresets;
    public DrasavoText predefinedPresetFolderIndicator;
    public GameObject predefinedPresetNest;

    /// <summary>
    /// While non-null, the preset list is written again before another choice replaces it.
    /// </summary>
    private DrasavoReverbPreset selectedPreset;

    private string savedPresetsPath;

    public void Initialize(ContentItem ambPreset, AmbienceTrack ambTrack)
    {
        savedPresetsPath = FilePathLocation.ReturnPackPath("", "") + "Audio/ReverbPresets.rwreverb";

        if (FilesManager.FileExists(FilePathLocation.ReturnPackPath("", "") + "Audio/ReverbPresets.rwreverb"))
        {
            savedPresets = FilesManager.LoadFile(savedPresetsPath, false) as List<DrasavoReverbPreset>;
        }
        else
        {
            // On first use an empty list is saved, so the file exists on later opens.
            savedPresets = new List<DrasavoReverbPreset>();

            FilesManager.SaveFile(savedPresets, savedPresetsPath);
        }

        predefinedPresetFolderIndicator.Text = "+";

        ambiencePreset = ambPreset;
        myTrack = ambTrack;

        // Starts as the track's current reverb, so the first selection afterwards also writes the
        // preset list.
        selectedPreset = myTrack.Reverb;

        SetCustomPreset(ambTrack);
        SetSliderValues();

        ResetList();

        // Removing before adding keeps one handler even if Initialize runs more than once.
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    private void ProcessRightClick(RightClickProperty property)
    {
        if(property.Command == "select reverb preset")
        {
            SelectPreset(property.Data.As<DrasavoReverbPreset>());
        }
        else if(property.Command == "delete reverb preset")
        {
            // Kept in a field because the yes/no prompt answers later through ConfirmDeletePreset.
            presetToDelete = property.Data.As<DrasavoReverbPreset>();

            PromptManager.YesNoPrompt($"Are you sure you want to delete the preset\n{presetToDelete.Name} ?", ConfirmDeletePreset);
        }
    }

    #region -- set sliders

    /// <summary>
    /// Copies all fourteen values of the track's current reverb into the sliders; it is called
    /// after every step that replaces that reverb.
    /// </summary>
    private void SetSliderValues()
    {
        dryLevelSlider.value = myTrack.Reverb._dryLevel;
        roomSlider.value = myTrack.Reverb._room;
        roomHFSlider.value = myTrack.Reverb._roomHF;
        roomLFSlider.value = myTrack.Reverb._roomLF;
        decayTimeSlider.value = myTrack.Reverb._decayTime;
        decayHFRatioSlider.value = myTrack.Reverb._decayHFRatio;
        reflectionsLevelSlider.value = myTrack.Reverb._reflectionLevel;
        reflectionsDelaySlider.value = myTrack.Reverb._reflectionDelay;
        reverbLevelSlider.value = myTrack.Reverb._reverbLevel;
        reverbDelaySlider.value = myTrack.Reverb._reverbDelay;
        hfReferenceSlider.value = myTrack.Reverb._hfReference;
        lfReferenceSlider.value = myTrack.Reverb._lfReference;
        diffusionSlider.value = myTrack.Reverb._diffusion;
        densitySlider.value = myTrack.Reverb._density;
    }


    private void SetPreDefinedPreset(AudioReverbPreset preset)
    {
        SetSliderValues();
    }

    private void SetCustomPreset(AmbienceTrack track)
    {
        DrasavoReverbPreset preset = track.Reverb;

        dryLevelSlider.value = preset._dryLevel;
        roomSlider.value = preset._room;
        roomHFSlider.value = preset._roomHF;
        roomLFSlider.value = preset._roomLF;
        decayTimeSlider.value = preset._decayTime;
        decayHFRatioSlider.value = preset._decayHFRatio;
        reflectionsLevelSlider.value = preset._reflectionLevel;
        reflectionsDelaySlider.value = preset._reflectionDelay;
        reverbLevelSlider.value = preset._reverbLevel;
        reverbDelaySlider.value = preset._reverbDelay;
        hfReferenceSlider.value = preset._hfReference;
        lfReferenceSlider.value = preset._lfReference;
        diffusionSlider.value = preset._diffusion;
        densitySlider.value = preset._density;
    }
    #endregion

    #region -- custom presets

    public void TogglePredefined()
    {
        predefinedPresetNest.SetActive(!predefinedPresetNest.activeSelf);

        // The indicator shows "-" while the nest is open and "+" while it is closed, and the
        // layout is refreshed a frame later.
        predefinedPresetFolderIndicator.Text = predefinedPresetNest.activeSelf ? "-" : "+";

        (fileHolder as RectTransform).RefreshLayoutOneFrameDelay();
    }

    private void ResetList()
    {
        UIUtilities.ClearButtons(fileHolder, "PreDefinedPresets", "FolderNest");

        // Buttons are created in name order; each joins the "ReverbSetting" highlight group, and a
        // click calls SelectPreset on its own ReverbCustomPresetButton.
        var presets = savedPresets.OrderBy(x => x.Name);

        foreach(DrasavoReverbPreset preset in presets)
        {
            GameObject button = Instantiate(GameObjectReference.instance.drasavoTextButton, fileHolder);
            button.AddComponent<MultiMenuHighlight>().SetButtonGroup("ReverbSetting");

            button.AddComponent<ReverbCustomPresetButton>().Initialize(preset, this);

            button.GetComponent<TextButton>().onClick.AddListener(button.GetComponent<ReverbCustomPresetButton>().SelectPreset);
        }
    }

    #endregion
    #region -- events from sliders

    /// <summary>
    /// Slider handlers change the track's reverb in memory only; the files are written by
    /// selection, create, delete and OnDestroy.
    /// </summary>
    public void SetDryLevelValue(float value)
    {
        myTrack.Reverb._dryLevel = value;
    }

    public void SetRoomValue(float value)
    {
        myTrack.Reverb._room = value;
    }

    public void SetRoomHFValue(float value)
    {
        myTrack.Reverb._roomHF = value;
    }

    public void SetRoomLFValue(float value)
    {
        myTrack.Reverb._roomLF = value;
    }

    public void SetDecayTimeValue(float value)
    {
        myTrack.Reverb._decayTime = value;
    }

    public void SetDecayHFRatioValue(float value) 
    {
        myTrack.Reverb._decayHFRatio = value;
    }

    public void SetReflectionsLevelValue(float value)
    {
        myTrack.Reverb._reflectionLevel = value;
    }

    public void SetReflectionsDelayValue(float value)
    {
        myTrack.Reverb._reflectionDelay = value;
    }
    public void SetReverbLevelValue(float value)
    {
        myTrack.Reverb._reverbLevel = value;
    }

    public void SetReverbDelayValue(float value)
    {
        myTrack.Reverb._reverbDelay = value;
    }

    public void SetHFReferencesValue(float value)
    {
        myTrack.Reverb._hfReference = value;
    }

    public void SetLFReferenceValue(float value)
    {
        myTrack.Reverb._lfReference = value;
    }

    public void SetDiffusionValue(float value)
    {
        myTrack.Reverb._diffusion = value;
    }

    public void SetDensityValue(float value)
    {
        myTrack.Reverb._density = value;
    }


    #endregion

    #region -- buttons

    public void SelectPredefinedPreset(AudioReverbPreset preset)
    {
        // Moving from a saved preset to a built-in one writes the list and clears the selection,
        // because the track no longer uses a saved preset.
        if (selectedPreset != null)
        {
            FilesManager.SaveFile(savedPresets, savedPresetsPath);
            selectedPreset = null;
        }

        // User maps to a blank preset with an empty name rather than to Unity filter values.
        if (preset == AudioReverbPreset.User)
        {
            myTrack.SetReverb(new DrasavoReverbPreset(""));

            SetSliderValues();

            return;
        }

        // A temporary AudioSource and AudioReverbFilter are added to this GameObject; setting
        // reverbPreset fills the filter's parameters with Unity's values for that preset, and the
        // filter is passed to the DrasavoReverbPreset constructor before both components are
        // destroyed.
        AudioSource temp = gameObject.AddComponent<AudioSource>();
        AudioReverbFilter filter = gameObject.AddComponent<AudioReverbFilter>();
        Debug.Log("Filter: " + filter);
        Debug.Log("Preset: " + preset.ToString());

        filter.reverbPreset = preset;
        DrasavoReverbPreset preDef = new DrasavoReverbPreset("", filter);

        myTrack.SetReverb(preDef);

        SetSliderValues();

        Destroy(filter);
        Destroy(temp);
    }

    public void SelectPreset(DrasavoReverbPreset preset)
    {
        // The preset list is written before the track switches to the new preset.
        if(selectedPreset != null)
        {
            FilesManager.SaveFile(savedPresets, savedPresetsPath);
        }

        myTrack.SetReverb(preset);
        selectedPreset = preset;

        SetSliderValues();

        // The ambience content item is saved at once, so the chosen reverb persists with it.
        FilesManager.SaveFile(ambiencePreset);
    }

    public void CreatePreset()
    {
        PromptManager.InputPrompt("Enter a name for your new reverb preset", ConfirmNewPreset);
    }

    private void ConfirmNewPreset(string name)
    {
        // A null name returns silently, while an empty one shows an alert.
        if (name == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(name))
        {
            PromptManager.AlertPrompt("You must enter a name for your new reverb preset");

            return;
        }


        // Names are compared after ToLower, so "Hall" and "hall" count as the same name.
        foreach(var preset in savedPresets)
        {
            if(preset.Name.ToLower() == name.ToLower())
            {
                PromptManager.AlertPrompt("A preset with this name already exists");

                return;
            }
        }

        // The new preset is built from the name alone and added to the list; it is not applied to
        // the track.
        DrasavoReverbPreset newPre = new DrasavoReverbPreset(name);

        savedPresets.Add(newPre);
        FilesManager.SaveFile(savedPresets, savedPresetsPath);

        ResetList();
    }

    private DrasavoReverbPreset presetToDelete;
    private void ConfirmDeletePreset(bool confirm)
    {
        // A cancelled prompt or a missing target clears the pending preset and changes nothing.
        if(!confirm || presetToDelete == null)
        {
            presetToDelete = null;
            return;
        }


        savedPresets.Remove(presetToDelete);
        FilesManager.SaveFile(savedPresets, savedPresetsPath);

        // Compared by reference, so the selection is cleared only when that exact object was
        // deleted.
        if(presetToDelete == selectedPreset)
        {
            selectedPreset = null;
        }

        ResetList();

        presetToDelete = null;
    }

    #endregion

    /// <summary>
    /// Unsubscribes, then writes both the ambience file and the preset list, so in-memory slider
    /// edits are saved when the window closes.
    /// </summary>
    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;

        FilesManager.SaveFile(ambiencePreset);
        FilesManager.SaveFile(savedPresets, savedPresetsPath);
    }
}
