/*
 * Builds the audio feature's objects in code: Register and AddToMainScene give Resources a factory
 * lambda for each sound object, list row and window. Each lambda assembles a GameObject tree with
 * the small helpers at the end (Child, ImageButton, TextImageButton, Trigger and others), fills
 * the row script's fields and hooks its handlers to button, slider and field events.
 * AddToMainScene then loads the factories it registered into the shared GameObjectReference. It
 * also adds one AudioManagers object whose AudioMixer the mixer sliders and mute button share, and
 * builds the Audio, Settings-Audio and Customize-Ambience tabs under the
 * CartographerTierMenuActivation menus. Each Load follows its path's Register in the same method,
 * and menus whose scripts read their fields when enabled are filled while inactive and only then
 * switched on.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The audio part's prefabs: the music track player the MusicPlayer spawns per stem, the rows the playlist, queue,
/// library, SFX and Syrinscape lists instantiate, and the reverb, timing and standalone palette windows.
/// </summary>
public static class AudioViews
{
    /// <summary>
    /// Registers the factories that touch no scene object; AddToMainScene registers the scene-bound
    /// ones and then resolves them into GameObjectReference.
    /// </summary>
    public static void Register()
    {
        Resources.Register("Prefabs/Music/Sounds/MusicTrackSound", () =>
        {
            GameObject go = new GameObject("MusicTrackSound");
            AudioSource src = go.AddComponent<AudioSource>();
            // Off, so a spawned copy stays silent until playback is started from code; the same
            // source becomes MusicTrackSound's src.
            src.playOnAwake = false;
            go.AddComponent<MusicTrackSound>().src = src;
            return go;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/Music/MusicTrackInfoButton", () =>
        {
            // Built like TextImageButton's result (three empty image lists, one label as target
            // graphic and text), but the label is named Name and PlaylistSongButton sits beside
            // the button on the same root.
            GameObject go = new GameObject("MusicTrackInfoButton", typeof(RectTransform));
            DrasavoTextImageButton button = go.AddComponent<DrasavoTextImageButton>();
            button.extraImages = new System.Collections.Generic.List<Graphic>();
            button.backgroundImages = new System.Collections.Generic.List<Graphic>();
            button.otherImages = new System.Collections.Generic.List<Graphic>();
            PlaylistSongButton row = go.AddComponent<PlaylistSongButton>();
            // One DrasavoText, Name, becomes the button's target graphic, its text component and
            // the row's song name, all in one chained assignment.
            button.targetGraphic = button.textComponent = row.songNameText = Child<DrasavoText>(go, "Name");
            row.songArtistText = Child<TextButton>(go, "Artist");
            // The artist is its own TextButton with a Label child, so it is a click target
            // separate from the row's button.
            row.songArtistText.targetGraphic = row.songArtistText.textComponent = Child<DrasavoText>(row.songArtistText.gameObject, "Label");
            row.songDurationText = Child<DrasavoText>(go, "Duration");
            row.orderText = Child<DrasavoText>(go, "Number");
            // numberIndicator is the order number's own object, so showing or hiding the indicator
            // shows or hides that text with it.
            row.numberIndicator = row.orderText.gameObject;
            // Only the buttons' GameObject and transform are stored; clicks go straight to
            // PlaySong and, for the arrow, ToggleTracks.
            row.playButton = ImageButton("Playing", go.transform, row.PlaySong).gameObject;
            row.arrow = ImageButton("Arrow", go.transform, row.ToggleTracks).transform;
            // Starts empty; nothing in this factory puts a PassClickToOther into it.
            row.clickReaders = new System.Collections.Generic.List<PassClickToOther>();
            go.AddComponent<MultiSelectable>();
            return go;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/Music/MusicTrackVolume", () =>
        {
            GameObject go = new GameObject("MusicTrackVolume", typeof(RectTransform));
            // A per-stem volume row: every value change reaches SetVolume, and a PointerUp trigger
            // on the slider calls DragEnded once the drag is released.
            MusicTrackSliderButton row = go.AddComponent<MusicTrackSliderButton>();
            row.nameText = Child<DrasavoText>(go, "Name");
            row.volumeSlider = CoreViews.Slider("Volume", go.transform);
            row.volumeSlider.onValueChanged.AddListener(row.SetVolume);
            Trigger(row.volumeSlider.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerUp, row, t => t.DragEnded());
            // Mute is a DrasavoUIImage child that gets a DrasavoButton on the same object, with
            // that image as the button's target graphic; clicks go to ToggleMute.
            row.muteBtn = Child<DrasavoUIImage>(go, "Mute").gameObject.AddComponent<DrasavoButton>();
            row.muteBtn.targetGraphic = row.muteBtn.GetComponent<DrasavoUIImage>();
            row.muteBtn.onClick.AddListener(row.ToggleMute);
            return go;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/SFXMetaTrackButton", () =>
        {
            // The SFXMetaListTrackBtn is added and its Play hooked in one expression, so the click
            // plays the component on the button's own object.
            DrasavoTextImageButton button = TextImageButton<DrasavoTextImageButton>("SFXMetaTrackButton");
            button.onClick.AddListener(button.gameObject.AddComponent<SFXMetaListTrackBtn>().Play);
            return button.gameObject;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/SFX/UnassignedSFXButton", () =>
        {
            DrasavoTextImageButton button = TextImageButton<DrasavoTextImageButton>("UnassignedSFXButton");
            button.gameObject.AddComponent<MultiSelectable>();
            // The children come in this order: Label from TextImageButton, Arrow with its Toggle
            // image button, then the Play, Stop and Remove text buttons.
            UnassignedSFXButton row = button.gameObject.AddComponent<UnassignedSFXButton>();
            // Child<RectTransform> returns the new object's own RectTransform, so arrowButton is
            // just the Arrow node's transform, and the Toggle button is built inside it.
            row.arrowButton = Child<RectTransform>(button.gameObject, "Arrow");
            ImageButton("Toggle", row.arrowButton, row.ToggleTracks);
            CoreViews.TextButton("Play", button.transform).onClick.AddListener(row.Play);
            CoreViews.TextButton("Stop", button.transform).onClick.AddListener(row.Stop);
            CoreViews.TextButton("Remove", button.transform).onClick.AddListener(row.RemoveFromPalette);
            return button.gameObject;
        });
        // The rows of a song or sound effect listed from the library (FilesViewerPanel, FilteredFilePanel).
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/SongMetaListButton", () =>
        {
            DrasavoTextImageButton button = TextImageButton<DrasavoTextImageButton>("SongMetaListButton");
            button.gameObject.AddComponent<MultiSelectable>();
            SongMetaListButton row = button.gameObject.AddComponent<SongMetaListButton>();
            // The label TextImageButton made is reused as the song name; the as cast gives null if
            // that label is not a TextMeshProUGUI.
            row.songNameText = button.textComponent as TMPro.TextMeshProUGUI;
            row.songArtistText = Child<DrasavoText>(button.gameObject, "Artist");
            row.songDurationText = Child<DrasavoText>(button.gameObject, "Duration");
            row.orderText = Child<DrasavoText>(button.gameObject, "Number");
            row.numberIndicator = row.orderText.gameObject;
            // Only Play's GameObject is stored, so its TextButton is fetched back to hook
            // PlaySong; Stop is not stored and is only wired to StopSong.
            row.playButton = CoreViews.TextButton("Play", button.transform).gameObject;
            row.playButton.GetComponent<TextButton>().onClick.AddListener(row.PlaySong);
            CoreViews.TextButton("Stop", button.transform).onClick.AddListener(row.StopSong);
            return button.gameObject;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/SFXMetaListButton", () =>
        {
            DrasavoTextImageButton button = TextImageButton<DrasavoTextImageButton>("SFXMetaListButton");
            button.gameObject.AddComponent<MultiSelectable>();
            SFXMetaListButton row = button.gameObject.AddComponent<SFXMetaListButton>();
            row.sfxNameText = button.textComponent as TMPro.TextMeshProUGUI;
            row.sfxCategoryText = Child<DrasavoText>(button.gameObject, "Category");
            row.orderText = Child<DrasavoText>(button.gameObject, "Number");
            row.numberIndicator = row.orderText.gameObject;
            // Unlike the song row, Play here is an Image child turned into a DrasavoButton, with
            // its image as target graphic, calling PlaySFX.
            row.playButton = Child<Image>(button.gameObject, "Play").gameObject;
            DrasavoButton play = row.playButton.AddComponent<DrasavoButton>();
            play.targetGraphic = row.playButton.GetComponent<Image>();
            play.onClick.AddListener(row.PlaySFX);
            CoreViews.TextButton("Stop", button.transform).onClick.AddListener(row.Stop);
            // The Arrow node is kept on the row, and its Toggle child calls ToggleTracks.
            row.arrow = Child<RectTransform>(button.gameObject, "Arrow");
            ImageButton("Toggle", row.arrow, row.ToggleTracks);
            return button.gameObject;
        });
        // ReverbWindow itself is passed as the factory.
        Resources.Register("Prefabs/UI/Windows/Reverb Settings", ReverbWindow);
        // A palette in its own window: the palette panel within it.
        Resources.Register("Prefabs/UI/Windows/StandaloneSFXPalette", () =>
        {
            // The window is switched off before it is returned, so the object handed back starts
            // hidden; the other windows here do the same.
            GameObject g = CoreViews.Window("StandaloneSFXPalette", "sfx palette");
            g.SetActive(false);
            // This palette panel is a child of the window, and unlike the Audio tab's palette it
            // gets no addContentButton.
            SFXPalettePanel palette = Child<SFXPalettePanel>(g, "SFXPalettePanel");
            palette.unassignedHolder = Child<RectTransform>(palette.gameObject, "Unassigned");
            palette.playlistNameText = Child<DrasavoText>(palette.gameObject, "Name");
            palette.playlistAboutText = Child<DrasavoText>(palette.gameObject, "About");
            // StandaloneSFXPanel on the window root holds the palette through its panel field.
            g.AddComponent<StandaloneSFXPanel>().panel = palette;
            return g;
        });
        // The Ambience window (its hotkey's WINDOW|Ambience; its mix rows clean up when it closes): the live mix.
        Resources.Register("Prefabs/UI/Windows/Ambience", () =>
        {
            GameObject g = CoreViews.Window("Ambience", "ambience");
            g.SetActive(false);
            // light is false, so this copy of the live mix has no Playing light, unlike the one
            // built in the Audio tab.
            Mix(g.transform, false);
            return g;
        });
        // A track's timing: its interval, how many times it plays, and the interval's unit.
        Resources.Register("Prefabs/UI/Windows/Ambience Timing", () =>
        {
            GameObject g = CoreViews.Window("Ambience Timing", "ambience timing");
            g.SetActive(false);
            AmbienceTimingWindow w = g.AddComponent<AmbienceTimingWindow>();
            // Both fields report only through onEndEdit, so SetTiming and SetNoOfTimePlay get the
            // typed text as a string once editing ends.
            w.timingInput = Field("Timing", g.transform, w.SetTiming);
            w.noOfTimesInput = Field("NoOfTimes", g.transform, w.SetNoOfTimePlay);
            w.timeUnitDropdown = LibraryViews.Dropdown("TimeUnit", g.transform);
            // The option order fixes the index the dropdown reports: Seconds is 0, Minutes 1 and
            // Hours 2, so choosing Minutes calls SetTimeInterval(1).
            w.timeUnitDropdown.options = new System.Collections.Generic.List<TMPro.TMP_Dropdown.OptionData>
                { new TMPro.TMP_Dropdown.OptionData("Seconds"), new TMPro.TMP_Dropdown.OptionData("Minutes"), new TMPro.TMP_Dropdown.OptionData("Hours") };
            // The listener is added after the options are filled, so filling them calls nothing on
            // the window.
            w.timeUnitDropdown.onValueChanged.AddListener(w.SetTimeInterval);
            return g;
        });
        // The Syrinscape rows: a button with its label; the ambience element's row has its volume slider too.
        Resources.Register("Prefabs/Music/Syrinscape/SoundsetButton", () =>
        {
            // SyrinscapeRow builds the Image-and-Button root named after the type plus its Label,
            // and returns the added row script; the out values hand back the label and the button
            // for wiring.
            SyrinscapeSoundsetButton b = SyrinscapeRow<SyrinscapeSoundsetButton>(out TMPro.TextMeshProUGUI text, out Button button);
            b.myText = text;
            button.onClick.AddListener(b.Pressed);
            return b.gameObject;
        });
        Resources.Register("Prefabs/Music/Syrinscape/MoodButton", () =>
        {
            SyrinscapeMoodButton b = SyrinscapeRow<SyrinscapeMoodButton>(out TMPro.TextMeshProUGUI text, out Button button);
            b.myText = text;
            button.onClick.AddListener(b.Pressed);
            return b.gameObject;
        });
        Resources.Register("Prefabs/Music/Syrinscape/ElementButton", () =>
        {
            SyrinscapeElementButton b = SyrinscapeRow<SyrinscapeElementButton>(out TMPro.TextMeshProUGUI text, out Button button);
            b.myText = text;
            button.onClick.AddListener(b.Pressed);
            return b.gameObject;
        });
        Resources.Register("Prefabs/Music/Syrinscape/SyrinscapeSFXElementButton", () =>
        {
            SyrinscapeAmbienceButton b = SyrinscapeRow<SyrinscapeAmbienceButton>(out TMPro.TextMeshProUGUI text, out Button button);
            b.myText = text;
            button.onClick.AddListener(b.Pressed);
            // Only the ambience element row gets a Volume slider, and its value changes go to
            // SetVolume.
            b.volumeSlider = Child<Slider>(b.gameObject, "Volume");
            b.volumeSlider.onValueChanged.AddListener(b.SetVolume);
            return b.gameObject;
        });
    }

    /// <summary>
    /// The reverb window: one slider per filter parameter (in the filter's ranges) wired to its setter, the list of saved
    /// presets after the built-in presets' folder, and the new-preset button.
    /// </summary>
    static GameObject ReverbWindow()
    {
        // Built hidden like the other windows; ReverbWindowUI on the root receives every slider
        // and the preset list.
        GameObject g = CoreViews.Window("Reverb Settings", "reverb settings");
        g.SetActive(false);
        ReverbWindowUI w = g.AddComponent<ReverbWindowUI>();
        // Local helper: makes a slider under the window, sets its range and only then hooks the
        // setter, so anything fired while the range is set reaches no listener.
        DrasavoSlider Slider(string name, float min, float max, UnityEngine.Events.UnityAction<float> set)
        {
            DrasavoSlider slider = CoreViews.Slider(name, g.transform);
            slider.minValue = min;
            slider.maxValue = max;
            slider.onValueChanged.AddListener(set);
            return slider;
        }
        // The ranges follow Unity's AudioReverbFilter properties: levels in millibels (DryLevel
        // -10000 to 0), times in seconds (DecayTime 0.1 to 20), reference frequencies in hertz
        // (HFReference 1000 to 20000), and Diffusion and Density from 0 to 100.
        w.dryLevelSlider = Slider("DryLevel", -10000, 0, w.SetDryLevelValue);
        w.roomSlider = Slider("Room", -10000, 0, w.SetRoomValue);
        w.roomHFSlider = Slider("RoomHF", -10000, 0, w.SetRoomHFValue);
        w.roomLFSlider = Slider("RoomLF", -10000, 0, w.SetRoomLFValue);
        w.decayTimeSlider = Slider("DecayTime", 0.1f, 20, w.SetDecayTimeValue);
        w.decayHFRatioSlider = Slider("DecayHFRatio", 0.1f, 2, w.SetDecayHFRatioValue);
        w.reflectionsLevelSlider = Slider("ReflectionsLevel", -10000, 1000, w.SetReflectionsLevelValue);
        w.reflectionsDelaySlider = Slider("ReflectionsDelay", 0, 0.3f, w.SetReflectionsDelayValue);
        w.reverbLevelSlider = Slider("ReverbLevel", -10000, 2000, w.SetReverbLevelValue);
        w.reverbDelaySlider = Slider("ReverbDelay", 0, 0.1f, w.SetReverbDelayValue);
        w.hfReferenceSlider = Slider("HFReference", 1000, 20000, w.SetHFReferencesValue);
        w.lfReferenceSlider = Slider("LFReference", 20, 1000, w.SetLFReferenceValue);
        w.diffusionSlider = Slider("Diffusion", 0, 100, w.SetDiffusionValue);
        w.densitySlider = Slider("Density", 0, 100, w.SetDensityValue);
        // fileHolder is the Presets layout group's transform; the built-in folder's button and
        // then its nest are created inside it.
        w.fileHolder = Child<VerticalLayoutGroup>(g, "Presets").transform;
        TextButton folder = CoreViews.TextButton("PreDefinedPresets", w.fileHolder);
        folder.onClick.AddListener(w.TogglePredefined);
        w.predefinedPresetFolderIndicator = Child<DrasavoText>(folder.gameObject, "Indicator");
        // The nest is a sibling of the folder button inside fileHolder and starts hidden; the
        // folder button's click goes to TogglePredefined.
        w.predefinedPresetNest = Child<VerticalLayoutGroup>(w.fileHolder.gameObject, "FolderNest").gameObject;
        w.predefinedPresetNest.SetActive(false);
        // Casts 1 through 26 to AudioReverbPreset, which in Unity's enum skips Off (0) and stops
        // before User (27); i = 1 gives Generic and i = 9 gives Cave.
        for (int i = 1; i < 27; i++)
        {
            // The shown text is copied from the button object's name, here the enum name passed
            // in, for example Cave when i is 9.
            TextButton button = CoreViews.TextButton(((AudioReverbPreset)i).ToString(), w.predefinedPresetNest.transform);
            button.Text = button.name;
            // Each ReverbPresetButton keeps its own enum value and the window, and its button's
            // click calls its Select.
            ReverbPresetButton preset = button.gameObject.AddComponent<ReverbPresetButton>();
            preset.preset = (AudioReverbPreset)i;
            preset.reverbWindow = w;
            button.onClick.AddListener(preset.Select);
        }
        // NewPreset is a child of the window root, outside the Presets holder, and calls
        // CreatePreset.
        CoreViews.TextButton("NewPreset", g.transform).onClick.AddListener(w.CreatePreset);
        return g;
    }

    /// <summary>
    /// The main scene's audio: the objects the ambience and sound players spawn (held by GameObjectReference), the mixer,
    /// the start-up managers (mixer levels, old mix conversion, the developer's empty-preset check), and under the map
    /// menu's tabs: the Audio tab (now playing and clear, mixer, live mix, playlist, ambience and SFX palette menus and
    /// panels, queue, Syrinscape), the Settings menu's Audio tab and the Customize menu's Ambience tab.
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        // The map's tile holder sits under the map object: MapAmbienceManager's rays skip the emitter's grandparent.
        GameObject.FindGameObjectWithTag("MapTileHolder").transform.SetParent(new GameObject("Map").transform);
        // An empty object carrying AmbientSound; it is loaded into refs.ambientSoundObject further
        // down.
        Resources.Register("Prefabs/Music/Sounds/AmbientSound", () => new GameObject("AmbientSound").AddComponent<AmbientSound>().gameObject);
        // A map object's ambience radius circles (MapObjectUpgrade shows them while its radius is shown): inner and falloff.
        Resources.Register("Prefabs/Map/AmbiencePresetMarkers", () =>
        {
            // Both circles are children at their default local position (SetParent with false
            // keeps local values), each with a SpriteRenderer that gets no sprite here.
            AmbiencePresetRadiusIndicator markers = new GameObject("AmbiencePresetMarkers").AddComponent<AmbiencePresetRadiusIndicator>();
            markers.innerRadius = new GameObject("InnerRadius", typeof(SpriteRenderer));
            markers.innerRadius.transform.SetParent(markers.transform, false);
            markers.falloffRadius = new GameObject("FalloffRadius", typeof(SpriteRenderer));
            markers.falloffRadius.transform.SetParent(markers.transform, false);
            return markers.gameObject;
        });
        Resources.Register("Prefabs/Music/Sounds/OneOffSFX", () =>
        {
            GameObject go = new GameObject("OneOffSFX");
            // The AudioSource added in the same expression becomes OnceOffSFXPlay's src.
            go.AddComponent<OnceOffSFXPlay>().src = go.AddComponent<AudioSource>();
            return go;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/Music/AmbienceTrackButton", () =>
        {
            GameObject go = new GameObject("AmbienceTrackButton", typeof(RectTransform));
            AmbienceTrackButton row = go.AddComponent<AmbienceTrackButton>();
            // Here the name is a child DrasavoTextImageButton with its own Label, set up the way
            // TextImageButton sets a button up, while the root carries the row's background
            // button.
            row.songNameText = Child<DrasavoTextImageButton>(go, "Name");
            row.songNameText.extraImages = new System.Collections.Generic.List<Graphic>();
            row.songNameText.backgroundImages = new System.Collections.Generic.List<Graphic>();
            row.songNameText.otherImages = new System.Collections.Generic.List<Graphic>();
            row.songNameText.targetGraphic = row.songNameText.textComponent = Child<DrasavoText>(row.songNameText.gameObject, "Label");
            // nameButtonClick holds the PassClickToOther put on the name button.
            row.nameButtonClick = row.songNameText.gameObject.AddComponent<PassClickToOther>();
            row.numberIndicator = Child<DrasavoText>(go, "Number").gameObject;
            // Play calls SetSongPlaying, Arrow calls ToggleTracks and the Remove text button calls
            // RemoveAmbience.
            row.playButton = ImageButton("Play", go.transform, row.SetSongPlaying).gameObject;
            row.arrow = ImageButton("Arrow", go.transform, row.ToggleTracks).transform;
            CoreViews.TextButton("Remove", go.transform).onClick.AddListener(row.RemoveAmbience);
            // The row is selectable: its background is a toggle button.
            go.AddComponent<Image>();
            // GetComponent<Image> fetches the Image added just above, so that line has to come
            // first.
            go.AddComponent<DrasavoButton>().targetGraphic = go.GetComponent<Image>();
            go.AddComponent<MultiSelectable>();
            // Two VolumeVisualiser meters, left and right, each built by Meter with its own Level
            // slider and Fill image.
            row.visualiserL = Meter(go, "MeterL");
            row.visualiserR = Meter(go, "MeterR");
            return go;
        });
        // A track row's dropdown: the nest (its first child holds the rows), an option row and the add-option button.
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/Music/MusicTrackNest", () =>
        {
            GameObject go = new GameObject("MusicTrackNest", typeof(RectTransform));
            Child<ArkenGridLayout>(go, "Content");
            return go;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/Music/AmbienceOptionButton", () =>
        {
            GameObject go = new GameObject("AmbienceOptionButton", typeof(RectTransform));
            AmbienceOptionButton row = go.AddComponent<AmbienceOptionButton>();
            row.optionText = Child<DrasavoText>(go, "Name");
            row.valueSlider = CoreViews.Slider("Value", go.transform);
            row.valueSlider.onValueChanged.AddListener(row.SetValue);
            Trigger(row.valueSlider.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerUp, row, t => t.DragEnded());
            row.editButton = CoreViews.TextButton("Edit", go.transform).gameObject;
            row.editButton.GetComponent<TextButton>().onClick.AddListener(row.Edit);
            row.percentageText = Child<DrasavoText>(go, "Percentage").gameObject;
            row.removeEffectButton = CoreViews.TextButton("Remove", go.transform).gameObject;
            row.removeEffectButton.GetComponent<TextButton>().onClick.AddListener(row.RemoveOption);
            return go;
        });
        // Row registers a factory whose object holds only an AmbienceAddOptionButton, with no
        // children.
        Row<AmbienceAddOptionButton>("Prefabs/UI/Files/Music/AmbienceAddOptionButton");
        // The references object comes from the start scene (kept across loads); a main scene loaded alone gets its own.
        GameObjectReference refs = Object.FindObjectOfType<GameObjectReference>() ?? new GameObject("References").AddComponent<GameObjectReference>();
        // These loads use the factories registered earlier in this method, so those registrations
        // must come before them.
        refs.ambientSoundObject = Resources.Load<GameObject>("Prefabs/Music/Sounds/AmbientSound");
        // Both fields point at the same OneOffSFX prefab.
        refs.oneOffSFXObject = refs.oneOffAmbienceObject = Resources.Load<GameObject>("Prefabs/Music/Sounds/OneOffSFX");
        refs.ambienceTrackButton = Resources.Load<GameObject>("Prefabs/UI/Files/Music/AmbienceTrackButton");
        refs.musicTrackNest = Resources.Load<GameObject>("Prefabs/UI/Files/Music/MusicTrackNest");
        refs.ambienceOptionButton = Resources.Load<GameObject>("Prefabs/UI/Files/Music/AmbienceOptionButton");
        refs.ambienceAddOptionButton = Resources.Load<GameObject>("Prefabs/UI/Files/Music/AmbienceAddOptionButton");
        // The file lists of the audio menus: the purchased-content folder, the nest a folder opens into, and a file row.
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/PackFolderHierarchyBase", () =>
        {
            // A TextImageButton subclass, so the folder row gets the three empty image lists and
            // the Label as target graphic before its OpenIndicator image is added.
            ArkenPackFolderHierarchyBase folder = TextImageButton<ArkenPackFolderHierarchyBase>("PackFolderHierarchyBase");
            folder.folderOpenIndicator = Child<ArkenUIImage>(folder.gameObject, "OpenIndicator");
            return folder.gameObject;
        });
        // Only a RectTransform and a VerticalLayoutGroup, with no children.
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/FolderNest", () => new GameObject("FolderNest", typeof(RectTransform), typeof(VerticalLayoutGroup)));
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/FileButton", () =>
        {
            GameObject go = new GameObject("FileButton", typeof(RectTransform));
            TextButton text = go.AddComponent<TextButton>();
            // Label is both the button's target graphic and its text.
            text.targetGraphic = text.textComponent = Child<DrasavoText>(go, "Label");
            go.AddComponent<MultiMenuHighlight>();
            go.AddComponent<MultiSelectable>();
            // The Icon raw image becomes DrasavoFileButton's myImg.
            go.AddComponent<DrasavoFileButton>().myImg = Child<DrasavoUIRawImage>(go, "Icon");
            return go;
        });
        // Filled only where empty, so references already set on a GameObjectReference kept from
        // the start scene stay; the three loads after the mix rows overwrite theirs without such a
        // check.
        if (refs.packFolderHierarchyBase == null) refs.packFolderHierarchyBase = Resources.Load<GameObject>("Prefabs/UI/Files/PackFolderHierarchyBase");
        if (refs.folderNest == null) refs.folderNest = Resources.Load<GameObject>("Prefabs/UI/Files/FolderNest");
        if (refs.fileButton == null) refs.fileButton = Resources.Load<GameObject>("Prefabs/UI/Files/FileButton");

        // One object holds every audio manager; the Syrinscape section reads SyrinscapeSender back
        // from it, so the sender must be added before that section is built.
        GameObject managers = new GameObject("AudioManagers");
        // This single AudioMixer is shared: MixerReference, SetStartingSoundscapeVolumes, each
        // channel slider and the ambience mute button all get the same object.
        UnityEngine.Audio.AudioMixer mixer = new UnityEngine.Audio.AudioMixer();
        managers.AddComponent<MixerReference>().mixer = mixer;
        managers.AddComponent<SetStartingSoundscapeVolumes>().m = mixer;
        managers.AddComponent<SyrinscapeSender>();
        managers.AddComponent<LoadAudioStuff>();
        managers.AddComponent<ConvertMixToAmbiencePreset>();
        managers.AddComponent<ReturnEmptyAmbiences>();

        // The rows the mix lists (one per active preset, its track nest and the nest's add button).
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/Music/AmbienceMixerButton", () =>
        {
            // The row is selectable: its background is a toggle button.
            GameObject go = new GameObject("AmbienceMixerButton", typeof(RectTransform), typeof(Image));
            go.AddComponent<DrasavoButton>().targetGraphic = go.GetComponent<Image>();
            go.AddComponent<MultiSelectable>();
            AmbienceMixerButton row = go.AddComponent<AmbienceMixerButton>();
            // TextImageButton makes an unparented object, so it is moved under the row with
            // worldPositionStays false to keep its local layout values.
            row.nameText = TextImageButton<DrasavoTextImageButton>("Name");
            row.nameText.transform.SetParent(go.transform, false);
            row.nameButtonClick = row.nameText.gameObject.AddComponent<PassClickToOther>();
            row.playButton = ImageButton("Play", go.transform, row.PlayAmbience).gameObject;
            row.stopButton = ImageButton("Stop", go.transform, row.StopAmbience).gameObject;
            // The volume slider gets no listener here; AmbienceMixerButton just holds it in
            // volumeSlider.
            row.volumeSlider = CoreViews.Slider("Volume", go.transform);
            row.arrow = ImageButton("Arrow", go.transform, row.ToggleTracks).transform;
            return go;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/Music/AmbienceMixNest", () =>
        {
            GameObject go = new GameObject("AmbienceMixNest", typeof(RectTransform));
            // The mix nest's Content child has a VerticalLayoutGroup, where the track nest's
            // Content has an ArkenGridLayout.
            Child<VerticalLayoutGroup>(go, "Content");
            return go;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Files/AddContentButton", () =>
        {
            GameObject go = new GameObject("AddContentButton", typeof(RectTransform));
            // The clickable button is a child named Button under the AddContentButton root, not
            // the root itself.
            TextImageButton<DrasavoTextImageButton>("Button").transform.SetParent(go.transform, false);
            return go;
        });
        refs.activeAmbiencesButton = Resources.Load<GameObject>("Prefabs/UI/Files/Music/AmbienceMixerButton");
        refs.ambienceMixNest = Resources.Load<GameObject>("Prefabs/UI/Files/Music/AmbienceMixNest");
        refs.addContentButton = Resources.Load<GameObject>("Prefabs/UI/Files/AddContentButton");
        // Loaded only if the references object has none yet.
        if (refs.t3Divider == null) refs.t3Divider = Resources.Load<GameObject>("Prefabs/UI/T3Divider");

        // The map menu's audio tab holds the audio menus and panels; its button opens it. The tabs' panels are closed,
        // so what is built under them wakes when its tab first opens.
        CartographerTierMenuActivation cartographer = Object.FindObjectOfType<CartographerTierMenuActivation>();
        // The Audio tab button opens the first-tier Audio menu, passing the enum value cast to int
        // as OpenT1Menu takes it.
        cartographer.t1Audio.GetComponent<DrasavoButton>().onClick.AddListener(() => cartographer.OpenT1Menu((int)CartographerTierMenuActivation.T1Menus.Audio));
        // The first of the Audio tab's objects is the parent for everything built below.
        Transform audio = cartographer.t1Audio.objs[0].transform;

        // What plays: lit while music, ambience or an effect plays; its clear buttons stop each kind.
        DrasavoButton playing = ImageButton("CurrentlyPlaying", audio, null);
        // ImageButton gets no click handler; CurrentlyPlayingBtn receives the button through
        // myBtn, and ClearContent sits on the same object.
        playing.gameObject.AddComponent<CurrentlyPlayingBtn>().myBtn = playing;
        ClearContent clear = playing.gameObject.AddComponent<ClearContent>();
        // The clear buttons are children of the playing indicator; each calls one ClearContent
        // method, and ClearAll covers every kind.
        CoreViews.TextButton("ClearAll", playing.transform).onClick.AddListener(clear.ClearAll);
        CoreViews.TextButton("ClearAmbience", playing.transform).onClick.AddListener(clear.ClearAmbience);
        CoreViews.TextButton("ClearPlaylist", playing.transform).onClick.AddListener(clear.ClearPlaylist);
        CoreViews.TextButton("ClearSFX", playing.transform).onClick.AddListener(clear.ClearSFX);
        CoreViews.TextButton("ClearPreviews", playing.transform).onClick.AddListener(clear.ClearPreviewSounds);

        // The mixer: one slider per exposed channel, each with its mute icon; the ambience channel's mute button; the
        // speaker icon that mutes the master.
        GameObject mixerPanel = CoreViews.Node("Mixer", audio);
        // master ends up as the first channel's component, because it is set only while still
        // null; the first name is MasterVolume, and ToggleGlobalMute receives it later.
        MusicMasterSlider master = null;
        foreach (string channel in new[] { "MasterVolume", "SongVolume", "AmbientVolume", "SFXVolume" })
        {
            // For each name, for example SongVolume, the slider's MusicMasterSlider gets the
            // shared mixer and the name as its mixer string, and slider changes call
            // SetMixerValue.
            DrasavoSlider slider = CoreViews.Slider(channel, mixerPanel.transform);
            MusicMasterSlider channelSlider = slider.gameObject.AddComponent<MusicMasterSlider>();
            channelSlider.m = mixer;
            channelSlider.mixer = channel;
            slider.onValueChanged.AddListener(channelSlider.SetMixerValue);
            // Each slider gets a VolumeButton icon child, an image button with its image as target
            // graphic and no click listener here.
            GameObject icon = CoreViews.Node("VolumeButton", slider.transform, typeof(DrasavoUIImage), typeof(DrasavoImageButton));
            icon.GetComponent<DrasavoImageButton>().targetGraphic = icon.GetComponent<DrasavoUIImage>();
            if (master == null) master = channelSlider;
        }
        // The button is made without a handler; MuteMixer is added to its object and its toggle
        // hooked afterwards, with mixerVar AmbientVolume, the same name the loop gave the ambience
        // slider.
        MuteMixer mute = ImageButton("MuteAmbience", mixerPanel.transform, null).gameObject.AddComponent<MuteMixer>();
        mute.mixer = mixer;
        mute.mixerVar = "AmbientVolume";
        mute.GetComponent<DrasavoButton>().onClick.AddListener(mute.MuteAmbientMixerToggle);
        // The speaker opens the mixer (the volume panel) while hovered or on its hotkey.
        GameObject speaker = CoreViews.Node("GlobalMute", audio);
        // The speaker's image, ToggleGlobalMute holding the master slider, and the HoverActivation
        // that shows the mixer panel all sit on one object.
        speaker.AddComponent<DrasavoUIImage>();
        speaker.AddComponent<ToggleGlobalMute>().volumeSlider = master;
        HoverActivation hover = speaker.AddComponent<HoverActivation>();
        // hover.g is the mixer panel built above, Open volume panel is the hotkey's name, and both
        // lists start empty.
        hover.g = mixerPanel;
        hover.hoverOpenHotkey = "Open volume panel";
        hover.otherHovers = new System.Collections.Generic.List<HoverActivation>();
        hover.dropdownsInHover = new System.Collections.Generic.List<DrasavoDropdown>();

        // The Audio tab's live mix, with its Playing light.
        Mix(audio, true);

        // Panel parents a new object named after the type under the tab; Holder, the
        // AddContentButton inside it, Name and About are then added as children.
        PlaylistPanel playlist = Panel<PlaylistPanel>(audio);
        playlist.holder = Child<RectTransform>(playlist.gameObject, "Holder");
        playlist.addContentButton = Child<RectTransform>(playlist.holder.gameObject, "AddContentButton");
        playlist.playlistNameText = Child<DrasavoText>(playlist.gameObject, "Name");
        playlist.playlistAboutText = Child<DrasavoText>(playlist.gameObject, "About");
        CoreViews.TextButton("Play", playlist.transform).onClick.AddListener(playlist.PlayPlaylist);
        CoreViews.TextButton("Shuffle", playlist.transform).onClick.AddListener(playlist.PlayPlaylistShuffled);
        // The playbar object is kept on the panel and handed to PlaylistMenu as playbarObj below.
        playlist.playbar = Playbar(playlist.transform);

        // The menu lists its files when enabled, so its list area is set before it wakes.
        GameObject menu = new GameObject("AmbienceMenu", typeof(RectTransform));
        menu.SetActive(false);
        menu.transform.SetParent(audio, false);
        AmbienceMenu ambiences = menu.AddComponent<AmbienceMenu>();
        ambiences.folderArea = Child<RectTransform>(menu, "Files");
        CoreViews.TextButton("NewPreset", menu.transform).onClick.AddListener(ambiences.CreateAmbiencePreset);
        CoreViews.TextButton("NewPresetFromPlaying", menu.transform).onClick.AddListener(ambiences.CreateFullAmbiencePreset);
        menu.SetActive(true);

        MusicQueuePanel queue = Panel<MusicQueuePanel>(audio);
        queue.holder = Child<RectTransform>(queue.gameObject, "Holder");

        // The tab's palette panel gets an AddContentButton inside its Unassigned holder, and the
        // AddSFX button is moved into it below.
        SFXPalettePanel palette = Panel<SFXPalettePanel>(audio);
        palette.unassignedHolder = Child<RectTransform>(palette.gameObject, "Unassigned");
        palette.addContentButton = Child<RectTransform>(palette.unassignedHolder.gameObject, "AddContentButton");
        palette.playlistNameText = Child<DrasavoText>(palette.gameObject, "Name");
        palette.playlistAboutText = Child<DrasavoText>(palette.gameObject, "About");

        // Built like the ambience menu, inactive while its fields are set and switched on at the
        // end; it gets the palette panel both as the component and as its GameObject.
        GameObject paletteMenu = new GameObject("SFXPaletteMenu", typeof(RectTransform));
        paletteMenu.SetActive(false);
        paletteMenu.transform.SetParent(audio, false);
        SFXPaletteMenu palettes = paletteMenu.AddComponent<SFXPaletteMenu>();
        palettes.folderArea = Child<RectTransform>(paletteMenu, "Files");
        palettes.introPanel = Child<RectTransform>(paletteMenu, "Intro").gameObject;
        palettes.playlistPanel = palette;
        palettes.playlistPanelObj = palette.gameObject;
        CoreViews.TextButton("NewPalette", paletteMenu.transform).onClick.AddListener(palettes.CreateSFXPalette);
        // TextImageButton makes AddSFX unparented; it is moved into the palette's
        // AddContentButton, and its click goes to the palette menu, not to the panel.
        DrasavoTextImageButton addSFX = TextImageButton<DrasavoTextImageButton>("AddSFX");
        addSFX.transform.SetParent(palette.addContentButton, false);
        addSFX.onClick.AddListener(palettes.AddNewSFXButtonPressed);
        paletteMenu.SetActive(true);

        // The same pattern for playlists: the menu receives the playlist panel, its playbar and a
        // BottomAnchor child, all set before activation.
        GameObject playlistMenu = new GameObject("PlaylistMenu", typeof(RectTransform));
        playlistMenu.SetActive(false);
        playlistMenu.transform.SetParent(audio, false);
        PlaylistMenu playlists = playlistMenu.AddComponent<PlaylistMenu>();
        playlists.folderArea = Child<RectTransform>(playlistMenu, "Files");
        playlists.introPanel = Child<RectTransform>(playlistMenu, "Intro").gameObject;
        playlists.playlistPanel = playlist;
        playlists.playlistPanelObj = playlist.gameObject;
        playlists.playbarObj = playlist.playbar;
        // BottomAnchor is a new child of the playlist panel, made here.
        playlists.playlistBottomAnchor = Child<RectTransform>(playlist.gameObject, "BottomAnchor");
        CoreViews.TextButton("NewPlaylist", playlistMenu.transform).onClick.AddListener(playlists.CreatePlaylist);
        // AddSongs goes into the playlist's AddContentButton and calls the playlist menu's
        // AddNewSongButtonPressed.
        DrasavoTextImageButton addSongs = TextImageButton<DrasavoTextImageButton>("AddSongs");
        addSongs.transform.SetParent(playlist.addContentButton, false);
        addSongs.onClick.AddListener(playlists.AddNewSongButtonPressed);
        playlistMenu.SetActive(true);

        // The Syrinscape section: its button opens the soundsets listed after it (a plain section follows them).
        Transform syrinscape = CoreViews.Node("Syrinscape", audio).transform;
        // SyrinscapeUIManager sits on the opener; the section node is its packContentPanel, and
        // the four nodes below are siblings of the opener within that section.
        GameObject opener = CoreViews.Node("SyrinscapeButton", syrinscape);
        SyrinscapeUIManager soundsets = opener.AddComponent<SyrinscapeUIManager>();
        soundsets.packContentPanel = syrinscape;
        soundsets.elementButtonCanvas = CoreViews.Node("Elements", syrinscape).transform;
        soundsets.musicPanel = CoreViews.Node("Music", syrinscape).transform;
        soundsets.ambientPanel = CoreViews.Node("Ambient", syrinscape).transform;
        soundsets.tracksPanel = CoreViews.Node("Tracks", syrinscape).transform;
        // This reads the SyrinscapeSender added to the managers object earlier in this method.
        soundsets.sender = managers.GetComponent<SyrinscapeSender>();
        TextButton openButton = opener.AddComponent<TextButton>();
        openButton.targetGraphic = openButton.textComponent = Child<DrasavoText>(opener, "Label");
        // The opener's Label is its TextButton's target graphic and text, and a click calls
        // SyrinscapeOpened.
        openButton.onClick.AddListener(soundsets.SyrinscapeOpened);

        // The Settings menu's and Customize menu's second-tier pages each pass their first object
        // as the parent.
        SettingsPanel(cartographer.t2SettingsAudio.objs[0].transform);
        CustomiseAmbience(cartographer.t2CustomizeAmbience.objs[0].transform);
    }

    /// <summary>The live mix: a row per active preset, the play/stop/clear-all buttons, the play-all toggle and, in the Audio
    /// tab's mix only, its light.</summary>
    static void Mix(Transform parent, bool light)
    {
        // Each call makes a new ActiveAmbiences node with its own ActiveAmbiencesPanel, so the
        // Ambience window and the Audio tab each have one.
        GameObject mix = CoreViews.Node("ActiveAmbiences", parent);
        ActiveAmbiencesPanel mixPanel = mix.AddComponent<ActiveAmbiencesPanel>();
        // Holder is made through Node with a VerticalLayoutGroup, so the preset rows stack
        // vertically.
        mixPanel.holder = CoreViews.Node("Holder", mix.transform, typeof(VerticalLayoutGroup)).transform;
        CoreViews.TextButton("PlayAll", mix.transform).onClick.AddListener(mixPanel.PlayAllAmbiences);
        CoreViews.TextButton("StopAll", mix.transform).onClick.AddListener(mixPanel.StopAllAmbiences);
        CoreViews.TextButton("ClearAll", mix.transform).onClick.AddListener(mixPanel.ClearAllAmbiences);
        // AmbienceControls is added to the mix node inside the call, and the checkbox's value goes
        // to its SetPlayAll.
        Checkbox("PlayAllToggle", mix.transform, mix.AddComponent<AmbienceControls>().SetPlayAll);
        // The Playing light is a node with a raw image and HighlightWhenAmbiencePlaying; with
        // light false there is no such node.
        if (light) CoreViews.Node("Playing", mix.transform, typeof(DrasavoUIRawImage), typeof(HighlightWhenAmbiencePlaying));
    }

    /// <summary>
    /// The playlist's playbar: the transport (MusicCommand), the seek bar (pressed, dragged and released) with its
    /// times, the song name and the light that shows music playing.
    /// </summary>
    static GameObject Playbar(Transform parent)
    {
        GameObject go = CoreViews.Node("Playbar", parent);
        // MusicCommand handles the transport: the Play, Stop, Next and Prev text buttons and the
        // Shuffle and Repeat image buttons all call into it, while Playbar2 only keeps references
        // to the latter two.
        MusicCommand transport = go.AddComponent<MusicCommand>();
        CoreViews.TextButton("Play", go.transform).onClick.AddListener(transport.Play);
        CoreViews.TextButton("Stop", go.transform).onClick.AddListener(transport.Stop);
        CoreViews.TextButton("Next", go.transform).onClick.AddListener(transport.NextSong);
        CoreViews.TextButton("Prev", go.transform).onClick.AddListener(transport.PrevSong);
        Playbar2 bar = go.AddComponent<Playbar2>();
        bar.shuffleButton = ImageButton("Shuffle", go.transform, transport.Shuffle);
        bar.repeatButton = ImageButton("Repeat", go.transform, transport.Repeat);
        // The seek bar reports three things: each value to SetSongTime, the press to
        // SongProgressClicked and the release to SongProgressReleased, the last two as separate
        // Trigger entries.
        bar.seekBar = CoreViews.Slider("Seek", go.transform);
        bar.seekBar.onValueChanged.AddListener(bar.SetSongTime);
        Trigger(bar.seekBar.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerDown, bar, t => t.SongProgressClicked());
        Trigger(bar.seekBar.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerUp, bar, t => t.SongProgressReleased());
        bar.durationText = Child<DrasavoText>(go, "Duration");
        bar.currentProgressText = Child<DrasavoText>(go, "Progress");
        bar.currentlyPlayingText = Child<DrasavoText>(go, "CurrentlyPlaying");
        // The light uses HighlightWhenMusicPlaying, the music counterpart of the mix's ambience
        // light.
        CoreViews.Node("Playing", go.transform, typeof(DrasavoUIRawImage), typeof(HighlightWhenMusicPlaying));
        return go;
    }

    /// <summary>
    /// The audio settings (the Settings menu's Audio tab): fades and stop buttons, the default ambience volume, UI
    /// sounds (volume, one switch per sound, spatial panning), ping, dice and map ambience volumes, and the Syrinscape
    /// token.
    /// </summary>
    static void SettingsPanel(Transform panel)
    {
        GameObject go = CoreViews.Node("SoundscapesSettings", panel);
        // SoundscapesSettingsPanel keeps the two fade fields and the two stop checkboxes; the
        // fields report when editing ends and the checkboxes on each change.
        SoundscapesSettingsPanel fades = go.AddComponent<SoundscapesSettingsPanel>();
        fades.musicFadeTime = Field("MusicFade", go.transform, fades.SetMusicFade);
        fades.ambienceFadeTime = Field("AmbienceFade", go.transform, fades.SetAmbienceFade);
        fades.musicStopButtonFadesOut = Checkbox("MusicStopFadesOut", go.transform, fades.SetMusicStopButtonFadesOut);
        fades.ambienceStopButtonFadesOut = Checkbox("AmbienceStopFadesOut", go.transform, fades.SetAmbienceStopButtonFadesOut);
        // UpgradeAllAudio is hooked to the same panel script.
        CoreViews.TextButton("UpgradeAllAudio", go.transform).onClick.AddListener(fades.UpgradeAllAudio);

        // Each VolumeSlider call adds its script to its own slider and hooks that script's
        // SetVolume, so the DefaultAmbienceVolume slider calls SetDefaultAmbienceVolume.SetVolume.
        VolumeSlider<SetDefaultAmbienceVolume>("DefaultAmbienceVolume", panel, v => v.SetVolume);
        VolumeSlider<SetUIVolume>("UIVolume", panel, v => v.SetVolume);
        // One node per name in UISoundManager.SoundType, named UISound- plus the name, so every
        // enum member gets a row without changes here.
        foreach (string sound in System.Enum.GetNames(typeof(UISoundManager.SoundType)))
        {
            GameObject toggle = CoreViews.Node("UISound-" + sound, panel);
            AudioSettingsUIToggle uiSound = toggle.AddComponent<AudioSettingsUIToggle>();
            uiSound.uiSoundName = sound;
            // The checkbox is made with Node, not Checkbox, so no listener is hooked here;
            // AudioSettingsUIToggle only keeps it in audioState.
            uiSound.audioState = CoreViews.Node("Checkbox", toggle.transform, typeof(Image), typeof(ArkenCheckbox)).GetComponent<ArkenCheckbox>();
        }
        GameObject spatial = CoreViews.Node("SpacializeUIAudio", panel);
        SpacializeUIAudioToggle spatialToggle = spatial.AddComponent<SpacializeUIAudioToggle>();
        // Here the Checkbox helper is used, so changes go to SetSpacializeUIaudio.
        spatialToggle.audioState = Checkbox("Checkbox", spatial.transform, spatialToggle.SetSpacializeUIaudio);
        VolumeSlider<SetPingVolume>("PingVolume", panel, v => v.SetVolume);
        VolumeSlider<SetDiceVolume>("DiceVolume", panel, v => v.SetVolume);
        VolumeSlider<SetMapAmbienceVolume>("MapAmbienceVolume", panel, v => v.SetVolume);

        GameObject syrinscape = CoreViews.Node("Syrinscape", panel);
        SyrinscapePanel token = syrinscape.AddComponent<SyrinscapePanel>();
        // The token field calls SetSyrinscapeToken when editing ends; the two status texts and a
        // Ready node with a DrasavoText are kept on the same panel.
        token.syrinscapeTokenField = Field("Token", syrinscape.transform, token.SetSyrinscapeToken);
        token.syrinscapeTokenStatus = Child<DrasavoText>(syrinscape, "TokenStatus");
        token.syrinscapePlayerStatus = Child<DrasavoText>(syrinscape, "PlayerStatus");
        token.readyTextObj = CoreViews.Node("Ready", syrinscape.transform, typeof(DrasavoText));
    }

    /// <summary>
    /// The Launcher's Settings - Audio page: the UI and music volume sliders (AudioSettingsPanel reads their stored values
    /// as it starts, then listens to them).
    /// </summary>
    public static void LauncherSettings(Transform page)
    {
        // Both sliders are children of the AudioSettings node and get no listeners here.
        AudioSettingsPanel panel = CoreViews.Node("AudioSettings", page).AddComponent<AudioSettingsPanel>();
        panel.UIVolumeSlider = CoreViews.Slider("UIVolume", panel.transform);
        panel.musicVolumeSlider = CoreViews.Slider("MusicVolume", panel.transform);
    }

    /// <summary>
    /// The Customize menu's Ambience tab: the selected objects' ambience (drop box, select and clear buttons), its
    /// radii, volume, switches and active hours; each slider press sets an undo point first.
    /// </summary>
    static void CustomiseAmbience(Transform parent)
    {
        GameObject go = CoreViews.Node("CustomiseAmbience", parent);
        // The three switches are made with Node, not Checkbox, so no listener is hooked to them
        // here.
        CustomiseAmbiencePanel panel = go.AddComponent<CustomiseAmbiencePanel>();
        panel.mapAmbienceVolumeWarning = CoreViews.Node("MapAmbienceVolumeWarning", go.transform, typeof(DrasavoText));
        panel.ambienceActiveToggle = CoreViews.Node("Active", go.transform, typeof(Image), typeof(ArkenCheckbox)).GetComponent<ArkenCheckbox>();
        panel.playWhileHidden = CoreViews.Node("PlayWhileHidden", go.transform, typeof(Image), typeof(ArkenCheckbox)).GetComponent<ArkenCheckbox>();
        panel.playOnAllLevels = CoreViews.Node("PlayOnAllLevels", go.transform, typeof(Image), typeof(ArkenCheckbox)).GetComponent<ArkenCheckbox>();
        // Local helper: only the maximum is set, so each slider keeps whatever minimum
        // CoreViews.Slider gives it.
        DrasavoSlider Slider(string name, float max)
        {
            DrasavoSlider slider = CoreViews.Slider(name, go.transform);
            slider.maxValue = max;
            Trigger(slider.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerDown, panel, t => t.SetUndoPoint());
            return slider;
        }
        // The radii get a maximum of 50 and the volume 1; ActiveFrom and ActiveTo get 24 for the
        // active hours.
        panel.innerRadius = Slider("InnerRadius", 50);
        panel.falloffRadius = Slider("FalloffRadius", 50);
        panel.volume = Slider("Volume", 1);
        panel.activeTimeMin = Slider("ActiveFrom", 24);
        panel.activeTimeMax = Slider("ActiveTo", 24);
        // The box's image is on the box, so a drop hits the object holding ArkenDropContentBox.
        GameObject box = CoreViews.Node("DropAmbience", go.transform, typeof(DrasavoUIImage), typeof(ArkenDropContentBox));
        // The drop box's text is a Text child, and its image is the DrasavoUIImage on the box
        // object itself.
        panel.dropAmbienceBox = box.GetComponent<ArkenDropContentBox>();
        panel.dropAmbienceBox.myText = Child<DrasavoText>(box, "Text");
        panel.dropAmbienceBox.dropBoxImg = box.GetComponent<DrasavoUIImage>();
        // The box is given two content names, ambience preset and sound effect, as its
        // allowedContent.
        panel.dropAmbienceBox.allowedContent = new System.Collections.Generic.List<string> { "ambience preset", "sound effect" };
        CoreViews.TextButton("Select", go.transform).onClick.AddListener(panel.SelectAmbience);
        TextButton clearButton = CoreViews.TextButton("Clear", go.transform);
        clearButton.onClick.AddListener(panel.ClearAmbience);
        // Only the Clear button is listed in ambienceSetButtons; Select is not.
        panel.ambienceSetButtons = new System.Collections.Generic.List<GameObject> { clearButton.gameObject };
    }

    static DrasavoInputField Field(string name, Transform parent, UnityEngine.Events.UnityAction<string> onEndEdit)
    {
        // An Image plus DrasavoInputField node, with a text child from CoreViews.Text as its text
        // component; the handler is hooked only to onEndEdit.
        DrasavoInputField field = CoreViews.Node(name, parent, typeof(Image), typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
        field.textComponent = CoreViews.Text(field.gameObject);
        field.onEndEdit.AddListener(onEndEdit);
        return field;
    }

    static ArkenCheckbox Checkbox(string name, Transform parent, UnityEngine.Events.UnityAction<bool> onValueChanged)
    {
        // An Image plus ArkenCheckbox node whose onValueChanged goes to the given handler.
        ArkenCheckbox box = CoreViews.Node(name, parent, typeof(Image), typeof(ArkenCheckbox)).GetComponent<ArkenCheckbox>();
        box.onValueChanged.AddListener(onValueChanged);
        return box;
    }

    /// <summary>A settings slider (in the closed tab) whose script reads its value as it enables and whose changes go to its setter.</summary>
    static void VolumeSlider<T>(string name, Transform parent, System.Func<T, UnityEngine.Events.UnityAction<float>> setter) where T : Component
    {
        // The setter maps the newly added component to its handler: with T = SetDiceVolume and v
        // => v.SetVolume, the slider calls SetVolume on the SetDiceVolume on its own object.
        DrasavoSlider slider = CoreViews.Slider(name, parent);
        slider.onValueChanged.AddListener(setter(slider.gameObject.AddComponent<T>()));
    }

    static DrasavoButton ImageButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        // onClick may be null; then no listener is added and the caller hooks one later, as the
        // mute button does.
        GameObject go = CoreViews.Node(name, parent, typeof(Image), typeof(DrasavoButton));
        DrasavoButton button = go.GetComponent<DrasavoButton>();
        button.targetGraphic = go.GetComponent<Image>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>An event trigger entry calling the component's handler (the component, not a delegate, is held, so a copy of
    /// the prefab calls its own).</summary>
    static void Trigger<T>(GameObject go, UnityEngine.EventSystems.EventTriggerType type, T target, System.Action<T> action) where T : Component
    {
        UnityEngine.EventSystems.EventTrigger trigger = go.GetComponent<UnityEngine.EventSystems.EventTrigger>() ?? go.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = type };
        // The callback ignores the event data and calls the action on the given target, for
        // example t => t.DragEnded() on the row.
        entry.callback.AddListener(_ => action(target));
        trigger.triggers.Add(entry);
    }

    static T SyrinscapeRow<T>(out TMPro.TextMeshProUGUI text, out Button button) where T : Component
    {
        // null is passed as the parent, and the root takes the type's name, for example
        // SyrinscapeMoodButton.
        GameObject go = CoreViews.Node(typeof(T).Name, null, typeof(Image), typeof(Button));
        button = go.GetComponent<Button>();
        button.targetGraphic = go.GetComponent<Image>();
        text = Child<TMPro.TextMeshProUGUI>(go, "Label");
        return go.AddComponent<T>();
    }

    static T Panel<T>(Transform canvas) where T : Component
    {
        // The object takes the type's name, for example PlaylistPanel, and SetParent with false
        // keeps its local values.
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(canvas, false);
        return go.AddComponent<T>();
    }

    static T TextImageButton<T>(string name) where T : DrasavoTextImageButton
    {
        // The root has no parent; callers parent it themselves or return it as a factory's root.
        GameObject go = new GameObject(name, typeof(RectTransform));
        T button = go.AddComponent<T>();
        button.extraImages = new System.Collections.Generic.List<Graphic>();
        button.backgroundImages = new System.Collections.Generic.List<Graphic>();
        button.otherImages = new System.Collections.Generic.List<Graphic>();
        // The Label child is both the button's target graphic and its text component.
        button.targetGraphic = button.textComponent = Child<DrasavoText>(go, "Label");
        return button;
    }

    static VolumeVisualiser Meter(GameObject parent, string name)
    {
        // The meter is a new child, its Level slider and Fill image are children of the meter, and
        // its colours start as a fresh Gradient.
        VolumeVisualiser meter = Child<VolumeVisualiser>(parent, name);
        meter.visualiser = Child<Slider>(meter.gameObject, "Level");
        meter.color = Child<Image>(meter.gameObject, "Fill");
        meter.colours = new Gradient();
        return meter;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        // Always a new object, even if a child with that name already exists; when T is
        // RectTransform the new object's own transform is what comes back.
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void Row<T>(string path) where T : Component
    {
        Resources.Register(path, () =>
        {
            // The object is named after T, for example AmbienceAddOptionButton, and carries only a
            // RectTransform and T.
            GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.AddComponent<T>();
            return go;
        });
    }
}
