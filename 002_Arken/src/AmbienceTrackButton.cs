/*
 * Shows one ambience track inside a preset's track list as a row with a play toggle, left and
 * right volume meters and an expandable nest of option buttons. Initialize resolves the track's
 * audio asset, falling back to a metadata search and rewriting the stored path when the file is
 * found elsewhere, then subscribes to the track's and preset's events so the row follows playback
 * and option changes. The nest is a separate sibling object placed directly below the row and
 * rebuilt whenever options change. Right-click builds a context menu whose entries carry command
 * strings handled elsewhere, and a drag can remove the track. OnDestroy removes the handlers and
 * stops volume data generation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class AmbienceTrackButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    public DrasavoTextImageButton songNameText;

    public GameObject playButton;

    public GameObject numberIndicator;

    /// <summary>
    /// The track entry this row shows; Initialize may rewrite its path when the asset is found at
    /// another location.
    /// </summary>
    ContentItem myTrack;

    /// <summary>
    /// Preset that owns the track; removals and saves act on it.
    /// </summary>
    ContentItem basePreset;

    int myOrder;

    /// <summary>
    /// Level meters for channels 0 and 1, fed by VisualiseVolume.
    /// </summary>
    public VolumeVisualiser visualiserL;
    public VolumeVisualiser visualiserR;

    public Transform arrow;

    /// <summary>
    /// Option-button container created in the same parent as this row, not as its child, so it has
    /// to be destroyed separately; null means the row is collapsed.
    /// </summary>
    GameObject nest;

    /// <summary>
    /// Forwards mouse-down on the name label to OnPointerClick so right-clicks there open the same
    /// menu.
    /// </summary>
    public PassClickToOther nameButtonClick;

    /// <summary>
    /// Must run before the other members, since most of them cast myTrack.Content to AmbienceTrack.
    /// On either failure path the row shows a "!" marker, hides the play button and returns before
    /// any event subscription, so it stays inert. startOpen expands the option nest at once.
    /// </summary>
    public void Initialize(ContentItem c, ContentItem preset, bool startOpen = false)
    {
        loading = true;
        myTrack = c;
        basePreset = preset;
        AmbienceTrack myself = null;
        myself = c.Content as AmbienceTrack;
        if (myself == null)
        {
            gameObject.AddComponent<TooltipTextObject>().highlightText = "Track is missing:\n" + c.FullFilePath;
            numberIndicator.GetComponent<DrasavoText>().Text = "!";
            numberIndicator.SetActive(true);
            playButton.SetActive(false);
            songNameText.Text = "Missing track: " + myTrack.FilePath;
            return;
        }
        DrasavoAudioMeta actualAsset = null;
        // First try the stored path; As may throw for content of another type, which is treated
        // the same as not found.
        var actualContent = DrasavoLibraryUpgrade.GetContentForFilepath(myTrack.FullFilePath, false);
        if (actualContent != null)
        {
            try
            {
                actualAsset = actualContent.As<DrasavoAudioMeta>();
            }
            catch { }
        }
        if (actualAsset == null)
        {
            // Tracks by this one creator are reassigned to another pack before the metadata
            // search, so the search runs with that pack.
            if (myself.Creator == "Quavobex")
            {
                myself.SetPack("Belveto");
            }
            // Search by creator, pack, name and the "SFX" category for the same asset at another
            // path.
            var missingAsset = DrasavoLibraryUpgrade.FindMissingMeta(myself.Creator, myself.Pack, myself.Name, "SFX");
            if (missingAsset == null)
            {
                gameObject.AddComponent<TooltipTextObject>().highlightText = "File is missing:\n" + myTrack.FullFilePath;
                numberIndicator.GetComponent<DrasavoText>().Text = "!";
                numberIndicator.SetActive(true);
                playButton.SetActive(false);
                songNameText.Text = "Missing asset: " + myTrack.FilePath;
                return;
            }
            else
            {
                actualAsset = missingAsset.As<DrasavoAudioMeta>();
                // Store the found path so later lookups, such as the one in the right-click menu,
                // resolve the asset directly.
                myTrack.SetFullFilePath(missingAsset.FullFilePath);
            }
        }

        songNameText.Text = myself.Name;
        SetPlayButton();
        myself.OnOptionAdded += OptionAdded;
        myself.OnOptionRemoved += OptionRemoved;
        myself.OnPlaying += EffectPlaying;
        myself.OnCurrentVolumeSet += VisualiseVolume;
        basePreset.As<AmbiencePreset>().OnPlayChanged += SetPlayButton;
        myself.OnIsSetToPlayChanged += SetPlayButton;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        nameButtonClick.MouseDownSubscribe(OnPointerClick);
        // Turns on the per-channel volume reports that drive VisualiseVolume; OnDestroy turns them
        // off again.
        myself.SetGenerateVolumeData(true);
        loading = false;
        if (startOpen)
        {
            OpenTracks();
        }
        else
        {
            SetArrowDirection(false);
        }
    }

    /// <summary>
    /// Every initialized row subscribes to this, so one press of "Open all dropdowns" expands every
    /// row.
    /// </summary>
    void ProcessRightClick(RightClickProperty p)
    {
        if (p.Command == "OpenDropdownAmbience")
        {
            OpenTracks();
        }
    }

    public ContentItem MyContent
    {
        get {
            return myTrack;
        }
    }

    public ContentItem MyPreset
    {
        get {
            return basePreset;
        }
    }

    /// <summary>
    /// A new option forces the nest open (ToggleTracks opens it because it is null here) or
    /// rebuilds an open one, then saves the preset so the option persists.
    /// </summary>
    void OptionAdded(string option)
    {
        if (nest == null)
        {
            ToggleTracks();
        }
        else
        {
            RefreshTracks();
        }
        FilesManager.SaveFile(basePreset);
    }

    /// <summary>
    /// Only an open nest is rebuilt; a collapsed one is rebuilt from scratch when it is next
    /// opened.
    /// </summary>
    void OptionRemoved(string option)
    {
        if (nest != null)
        {
            RefreshTracks();
        }
    }

    /// <summary>
    /// The parameters are not used: it removes this row's own track from its own preset, and the
    /// row is destroyed only if the preset reports the track was removed.
    /// </summary>
    public void TrackRemoved(AmbiencePreset preset, ContentItem track)
    {
        if (((AmbiencePreset)basePreset.Content).RemoveTrack(myTrack))
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Channel 0 feeds the left meter and 1 the right; any other channel value is ignored.
    /// </summary>
    void VisualiseVolume(float value, int channel)
    {
        if (channel == 0)
        {
            visualiserL.SetSliderValue(value);
        }
        else if (channel == 1)
        {
            visualiserR.SetSliderValue(value);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Clears the file selection, toggles this track's play flag and sets the preset playing in
    /// every case, even when the toggle stopped the track.
    /// </summary>
    public void SetSongPlaying()
    {
        FileSelection.DeselectAll();
        AmbienceTrack a = (AmbienceTrack)myTrack.Content;
        a.SetToPlayDirectly(!a.IsSetToPlay);
        basePreset.As<AmbiencePreset>().SetPlaying(true);
        SetPlayButton();
    }

    /// <summary>
    /// Unlike SetSongPlaying, sets the flag to an explicit value through SetToPlay and leaves the
    /// preset's own playing state alone.
    /// </summary>
    public void SetAmbPlayingDirectly(bool value)
    {
        ((AmbienceTrack)myTrack.Content).SetToPlay(value);
        SetPlayButton();
    }

    /// <summary>
    /// Overload with a bool parameter so it can subscribe to events that pass a value; the value is
    /// ignored and state is reread from the track.
    /// </summary>
    void SetPlayButton(bool val)
    {
        SetPlayButton();
    }

    /// <summary>
    /// Rereads IsSetToPlay each time, so the button matches the track: toggled on with the stop
    /// sprite while set to play, otherwise the play sprite.
    /// </summary>
    void SetPlayButton()
    {
        AmbienceTrack a = (AmbienceTrack)myTrack.Content;
        playButton.GetComponent<DrasavoButton>().toggledOn = a.IsSetToPlay;
        playButton.GetComponent<Image>().sprite = a.IsSetToPlay ? SpriteReference.instance.stopBtnSprite : SpriteReference.instance.playBtnSprite;
        playButton.GetComponent<DrasavoButton>().RefreshButton();
    }

    void EffectPlaying(bool playing)
    {
        SetPlayButton();
    }

    /// <summary>
    /// Blocks a second confirmation prompt while one is open; ConfirmRemove clears it whichever
    /// answer is given.
    /// </summary>
    bool promptOpen = false;

    public void RemoveAmbience()
    {
        if (!promptOpen)
        {
            promptOpen = true;
            PromptManager.YesNoPrompt("Are you sure you want to remove this ambience from this preset?", ConfirmRemove);
        }
    }

    /// <summary>
    /// On yes, removes the track, saves the preset and destroys the row only if the removal
    /// succeeded; a no or a failed removal leaves everything unchanged.
    /// </summary>
    void ConfirmRemove(bool confirm)
    {
        if (confirm)
        {
            if (basePreset != null && myTrack != null)
            {
                if (((AmbiencePreset)basePreset.Content).RemoveTrack(myTrack))
                {
                    FilesManager.SaveFile(basePreset);
                    Destroy(gameObject);
                }
            }
        }
        promptOpen = false;
    }

    /// <summary>
    /// Opening puts the nest at the sibling index right after this row so the layout shows it
    /// directly beneath. Closing uses DestroyImmediate so the nest is gone before the parent's
    /// layout is rebuilt, and that rebuild waits one frame.
    /// </summary>
    public void ToggleTracks()
    {
        if (nest == null)
        {
            nest = Instantiate(GameObjectReference.instance.musicTrackNest, transform.parent);
            nest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            RefreshTracks();
            SetArrowDirection(true);
        }
        else
        {
            DestroyImmediate(nest);
            nest = null;
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
            SetArrowDirection(false);
        }
    }

    /// <summary>
    /// The arrow sits at 0 degrees when the nest is open and 90 degrees when closed.
    /// </summary>
    void SetArrowDirection(bool trackOpen)
    {
        arrow.eulerAngles = new Vector3(0, 0, trackOpen ? 0 : 90);
    }

    /// <summary>
    /// Same as the opening half of ToggleTracks but never closes, so calling it on an open row does
    /// nothing.
    /// </summary>
    void OpenTracks()
    {
        if (nest == null)
        {
            nest = Instantiate(GameObjectReference.instance.musicTrackNest, transform.parent);
            nest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            RefreshTracks();
            SetArrowDirection(true);
        }
    }

    /// <summary>
    /// Requires nest to exist. Rebuilds its first child in a fixed order: the Timing button first
    /// even when Timing is not among the options, then the other options sorted by name, then the
    /// add-option button. Example: options Volume, Pitch, Timing give Timing, Pitch, Volume, add.
    /// </summary>
    void RefreshTracks()
    {
        UIUtilities.ClearButtons(nest.transform.GetChild(0));
        var timingButton = Instantiate(GameObjectReference.instance.ambienceOptionButton, nest.transform.GetChild(0));
        timingButton.GetComponent<AmbienceOptionButton>().Initialize(MyContent.Content as AmbienceTrack, "Timing", basePreset);
        IEnumerable<string> query = ((AmbienceTrack)MyContent.Content).AllOptions.OrderBy(x => x);
        foreach (var s in query)
        {
            if (s != "Timing")
            {
                var effect = Instantiate(GameObjectReference.instance.ambienceOptionButton, nest.transform.GetChild(0));
                effect.GetComponent<AmbienceOptionButton>().Initialize(MyContent.Content as AmbienceTrack, s, basePreset);
            }
        }
        var plusButton = Instantiate(GameObjectReference.instance.ambienceAddOptionButton, nest.transform.GetChild(0));
        plusButton.GetComponent<AmbienceAddOptionButton>().Initialize(myTrack, GetComponent<MultiSelectable>());

        StartCoroutine(RefreshUIAfterOneFrame());
    }

    /// <summary>
    /// Waits until the end of the frame so the newly created buttons exist before the layout is
    /// recalculated.
    /// </summary>
    IEnumerator RefreshUIAfterOneFrame()
    {
        yield return new WaitForEndOfFrame();
        UIUtilities.RefreshLayout(nest.transform.GetChild(0) as RectTransform);
    }

    /// <summary>
    /// Only right clicks do anything here. If the track's path resolves to no content, no menu
    /// opens; if the content is not audio metadata, only the remove entry is offered.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
#region Right Clicking
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            
            var musicAsset = DrasavoLibraryUpgrade.GetContentForFilepath(myTrack.FullFilePath, false);
            if (musicAsset == null)
            {
                return;
            }
            DrasavoAudioMeta fxAsset = musicAsset.As<DrasavoAudioMeta>();
            if (fxAsset != null)
            {
                // Menu paths use "|" to nest entries, so "Add effect|Volume|25%" appears under
                // Volume under Add effect. Entries created with an empty command carry no action.
                var c = UIUtilities.RightClickMenu("Ambience options");
                c.SetCustomButton("Open all dropdowns", new RightClickProperty("OpenDropdownAmbience"));
                c.AddDivider();
                // Go to Pack is offered only when exactly one item is selected and the asset has a
                // pack name.
                if (FileSelection.SelectedContent.Count == 1 && !string.IsNullOrEmpty(fxAsset.Pack))
                {
                    c.SetCustomButton("Go to Pack", new RightClickProperty("go to pack", new ContentItem("", DrasavoLibraryUpgrade.GetPackMeta(fxAsset.Pack, fxAsset.Creator), false), $"Pack: {fxAsset.Pack} by {fxAsset.Creator}"));
                }
                if (fxAsset.Starred)
                {
                    c.SetCustomButton("Un-star SFX", new RightClickProperty("unstar"));
                }
                else
                {
                    c.SetCustomButton("Star SFX", new RightClickProperty("star"));
                }
                c.AddDivider();
                c.SetCustomButton("Add effect", new RightClickProperty(""));
                // Each effect's own entry adds it at its value from
                // AmbiencePlayer.DefaultVarianceSettings; the child entries add fixed values where
                // the label's percentage over 100 is the stored value, e.g. 25% stores 0.25f.
                c.SetCustomButton("Add effect|Timing Variance", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", AmbiencePlayer.DefaultVarianceSettings["Timing Variance"]), false), "Alter how much the time delay changes each time the effect plays", true));
                c.SetCustomButton("Add effect|Timing Variance|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 0), false), true));
                c.SetCustomButton("Add effect|Timing Variance|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 0.25f), false), true));
                c.SetCustomButton("Add effect|Timing Variance|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 0.5f), false), true));
                c.SetCustomButton("Add effect|Timing Variance|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 0.75f), false), true));
                c.SetCustomButton("Add effect|Timing Variance|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Timing Variance", 1), false), true));

                c.SetCustomButton("Add effect|Volume", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", AmbiencePlayer.DefaultVarianceSettings["Volume"]), false), "Alter the volume of the effect", true));
                c.SetCustomButton("Add effect|Volume|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 0), false), true));
                c.SetCustomButton("Add effect|Volume|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 0.25f), false), true));
                c.SetCustomButton("Add effect|Volume|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 0.5f), false), true));
                c.SetCustomButton("Add effect|Volume|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 0.75f), false), true));
                c.SetCustomButton("Add effect|Volume|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume", 1), false), true));

                c.SetCustomButton("Add effect|Volume Variance", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", AmbiencePlayer.DefaultVarianceSettings["Volume Variance"]), false), "Alter how much the volume changes each time the effect plays (default: 0%)", true));
                c.SetCustomButton("Add effect|Volume Variance|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 0), false), true));
                c.SetCustomButton("Add effect|Volume Variance|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 0.25f), false), true));
                c.SetCustomButton("Add effect|Volume Variance|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 0.5f), false), true));
                c.SetCustomButton("Add effect|Volume Variance|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 0.75f), false), true));
                c.SetCustomButton("Add effect|Volume Variance|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Volume Variance", 1), false), true));

                c.SetCustomButton("Add effect|Panning", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", AmbiencePlayer.DefaultVarianceSettings["Panning"]), false), "Alter the panning of the effect (-100: left, 100: right)", true));
                // Panning spans -1 to 1, so -100% stores -1 and 100% stores 1.
                c.SetCustomButton("Add effect|Panning|-100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", -1), false), true));
                c.SetCustomButton("Add effect|Panning|-50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", -0.5f), false), true));
                c.SetCustomButton("Add effect|Panning|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", 0), false), true));
                c.SetCustomButton("Add effect|Panning|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", 0.5f), false), true));
                c.SetCustomButton("Add effect|Panning|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning", 1), false), true));

                c.SetCustomButton("Add effect|Panning Variance", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", AmbiencePlayer.DefaultVarianceSettings["Panning Variance"]), false), "Alter how much the panning changes each time the effect plays", true));
                c.SetCustomButton("Add effect|Panning Variance|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 0), false), true));
                c.SetCustomButton("Add effect|Panning Variance|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 0.25f), false), true));
                c.SetCustomButton("Add effect|Panning Variance|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 0.5f), false), true));
                c.SetCustomButton("Add effect|Panning Variance|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 0.75f), false), true));
                c.SetCustomButton("Add effect|Panning Variance|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Panning Variance", 1), false), true));


                c.SetCustomButton("Add effect|Pitch", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", AmbiencePlayer.DefaultVarianceSettings["Pitch"]), false), "Alter the pitch of the effect", true));
                // Pitch is stored as a multiplier: 10% stores 0.1f and 200% stores 2.
                c.SetCustomButton("Add effect|Pitch|10%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 0.1f), false), true));
                c.SetCustomButton("Add effect|Pitch|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 0.5f), false), true));
                c.SetCustomButton("Add effect|Pitch|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 1), false), true));
                c.SetCustomButton("Add effect|Pitch|150%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 1.5f), false), true));
                c.SetCustomButton("Add effect|Pitch|200%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch", 2), false), true));

                c.SetCustomButton("Add effect|Pitch Variance", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", AmbiencePlayer.DefaultVarianceSettings["Pitch Variance"]), false), "Alter how much the pitch changes each time the effect plays", true));
                c.SetCustomButton("Add effect|Pitch Variance|0%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 0), false), true));
                c.SetCustomButton("Add effect|Pitch Variance|25%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 0.25f), false), true));
                c.SetCustomButton("Add effect|Pitch Variance|50%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 0.5f), false), true));
                c.SetCustomButton("Add effect|Pitch Variance|75%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 0.75f), false), true));
                c.SetCustomButton("Add effect|Pitch Variance|100%", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, float>("Pitch Variance", 1), false), true));

                // Reverb entries carry a DrasavoReverbPreset instead of a float; the empty-named
                // one holds that class's fixed default values.
                c.SetCustomButton("Add effect|Reverb", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, DrasavoReverbPreset>("Reverb", new DrasavoReverbPreset("")), false), "Add reverb effects", true));
                c.SetCustomButton("Add effect|Reverb|Default", new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, DrasavoReverbPreset>("Reverb", new DrasavoReverbPreset("")), false), true));
                c.SetCustomButton("Add effect|Reverb|Pre-defined", null);
                // Temporary components used to read preset values, removed again after the loop.
                AudioSource source = gameObject.AddComponent<AudioSource>();
                AudioReverbFilter filter = gameObject.AddComponent<AudioReverbFilter>();
                // For enum indices 1 to 26, assigning reverbPreset sets the filter's parameters,
                // and the DrasavoReverbPreset constructor copies them into a new object labelled
                // with the enum name.
                for (int i = 1; i < 27; i ++)
                {
                    filter.reverbPreset = (AudioReverbPreset)i;
                    c.SetCustomButton("Add effect|Reverb|Pre-defined|" + ((AudioReverbPreset)i).ToString(), new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, DrasavoReverbPreset>("Reverb", new DrasavoReverbPreset(((AudioReverbPreset)i).ToString(), filter)), false), true));
                }
                // The filter and source are used only to capture the preset values. Each
                // DrasavoReverbPreset has already copied the numbers, so removing them is fine.
                Destroy(filter);
                Destroy(source);
                // Custom reverb presets, saved together as a list in one file, are added directly
                // under Reverb by name when that file exists.
                if (FilesManager.FileExists(FilePathLocation.ReturnPackPath(packName: "") + "Audio/ReverbPresets.rwreverb"))
                {
                    foreach (DrasavoReverbPreset reverb in FilesManager.LoadFile(FilePathLocation.ReturnPackPath(packName: "") + "Audio/ReverbPresets.rwreverb") as List<DrasavoReverbPreset>)
                    {
                        c.SetCustomButton("Add effect|Reverb|" + reverb.Name, new RightClickProperty("add effect", new ContentItem("", new KeyValuePair<string, DrasavoReverbPreset>("Reverb", reverb), false), true));
                    }
                }

                DetermineRemoveEffects(c);
                c.AddDivider();
                c.SetCustomButton("Add to Ambience", new RightClickProperty(""));
                // Collects each distinct folder prefix of the preset paths so each folder entry is
                // added once, after the preset entries.
                List<string> folderNames = new List<string>();
                foreach (var amb in DrasavoLibraryUpgrade.GetContentForType("arkenambiencepresetmeta"))
                {
                    // Only presets whose full path is longer than the ambience base path are
                    // listed; the text after the base path is treated as the relative path.
                    if (FilePathLocation.ReturnAmbiencePresetBasePath().Length < amb.FullFilePath.Length)
                    {
                        // Example: relative path "Forest/Night/Rain" keeps "Forest/Night/",
                        // records "|Forest" and "|Forest|Night", and adds "Add to
                        // Ambience|Forest|Night|" plus the preset's Name. A preset directly in the
                        // base folder gets an empty s and appears straight under Add to Ambience.
                        string s = amb.FullFilePath.Substring(FilePathLocation.ReturnAmbiencePresetBasePath().Length);
                        if (s.LastIndexOf('/') >= 0)
                        {
                            s = s.Substring(0, s.LastIndexOf('/')) + "/";
                        }
                        else
                        {
                            s = "";
                        }
                        string[] folders = s.Split('/');
                        string path = "";
                        for (int i = 0; i < folders.Length; i++)
                        {
                            if (folders[i].Length > 0)
                            {
                                path = path + "|" + folders[i];
                                if (!folderNames.Contains(path))
                                {
                                    folderNames.Add(path);
                                }
                            }
                        }
                        c.SetCustomButton("Add to Ambience|" + s.Replace('/', '|') + ((DrasavoAmbiencePresetMeta)amb.Content).Name, new RightClickProperty("add to ambience", amb));
                    }
                }
                // Folder entries carry an empty command.
                foreach (var p in folderNames)
                {
                    c.SetCustomButton("Add to Ambience" + p, new RightClickProperty(""));
                }
                // Passes the preset that owns this row.
                c.SetCustomButton("Remove from Ambience", new RightClickProperty("remove from ambience", basePreset));
            }
            else
            {
                var c = UIUtilities.RightClickMenu("Ambience options");
                c.SetCustomButton("Remove from Ambience", new RightClickProperty("remove from ambience", basePreset));
            }

        }
        #endregion
    }

    /// <summary>
    /// Offers one Remove entry per distinct option found across every selected row that is an
    /// ambience track, in first-seen order. Rows outside the selection, this one included when it
    /// is not selected, add nothing; with no such selection only the empty-command Remove effect
    /// entry is added.
    /// </summary>
    void DetermineRemoveEffects(RightClickMenu2 menu)
    {
        List<string> effects = new List<string>();
        foreach (var f in FileSelection.SelectedContent)
        {
            var ambComponent = f.GetComponent<AmbienceTrackButton>();
            if (ambComponent != null)
            {
                var track = ambComponent.MyContent.Content as AmbienceTrack;
                foreach (var effect in track.AllOptions)
                {
                    if (!effects.Contains(effect))
                    {
                        effects.Add(effect);
                    }
                }
            }
        }
        menu.SetCustomButton("Remove effect", new RightClickProperty(""));
        foreach (var s in effects)
        {
            menu.SetCustomButton("Remove effect|" + s, new RightClickProperty("remove effect", new ContentItem("", s, false), "Remove the " + s + " effect", true));
        }
    }
#region Drag and drop to remove

    /// <summary>
    /// Only left-button drags count. DragEnd is subscribed only when CreateDraggable returns true,
    /// not on every OnDrag call during the drag.
    /// </summary>
    public void OnDrag(PointerEventData pointer)
    {
        if (pointer.button != PointerEventData.InputButton.Left) { return; }
        if (UIUtilities.CreateDraggable())
        {
            Debug.Log("Creating draggable");
            DraggedContent.OnContentDropped += DragEnd;
        }
    }

    /// <summary>
    /// Unsubscribes first so it handles a single drop. The track is removed and the row destroyed
    /// only when the drop landed in the draggables area and the dropped item is this row's track.
    /// </summary>
    void DragEnd(ContentItem item, int val) // val: 0 = not dropped in draggables, 1 = dropped in draggables
    {
        Debug.Log("Drag end!");
        DraggedContent.OnContentDropped -= DragEnd;
        if (val == 1)
        {
            if (item == myTrack)
            {
                ((AmbiencePreset)basePreset.Content).RemoveTrack(myTrack);
                Destroy(gameObject);
            }
        }
    }

#endregion


    bool loading = false;

    /// <summary>
    /// The track and preset outlive this row, so their handlers are removed to stop them calling
    /// into a destroyed object. Volume data generation is switched off, and the nest is destroyed
    /// here because, as a sibling, it is not destroyed with this object.
    /// </summary>
    private void OnDestroy()
    {
        AmbienceTrack track = myTrack?.Content as AmbienceTrack;
        if (track != null)
        {
            track.OnOptionAdded -= OptionAdded;
            track.OnPlaying -= EffectPlaying;
            track.OnCurrentVolumeSet -= VisualiseVolume;
            track.OnOptionRemoved -= OptionRemoved;
            track.OnIsSetToPlayChanged -= SetPlayButton;
        }
        if (basePreset != null)
        {
            basePreset.As<AmbiencePreset>().OnPlayChanged -= SetPlayButton;
        }
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        if (track != null)
        {
            myTrack.As<AmbienceTrack>().SetGenerateVolumeData(false);
        }
        DestroyImmediate(nest);
        nest = null;
    }
}
