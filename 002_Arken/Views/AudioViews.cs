using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The audio part's prefabs: the music track player the MusicPlayer spawns per stem, and the rows the playlist, queue,
/// SFX and Syrinscape lists instantiate.
/// </summary>
public static class AudioViews
{
    public static void Register()
    {
        Resources.Register("Prefabs/Music/Sounds/MusicTrackSound", () =>
        {
            GameObject go = new GameObject("MusicTrackSound");
            AudioSource src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            go.AddComponent<MusicTrackSound>().src = src;
            return go;
        });
        Resources.Register("Prefabs/UI/Files/Music/MusicTrackInfoButton", () =>
        {
            GameObject go = new GameObject("MusicTrackInfoButton", typeof(RectTransform));
            DrasavoTextImageButton button = go.AddComponent<DrasavoTextImageButton>();
            button.extraImages = new System.Collections.Generic.List<Graphic>();
            button.backgroundImages = new System.Collections.Generic.List<Graphic>();
            button.otherImages = new System.Collections.Generic.List<Graphic>();
            PlaylistSongButton row = go.AddComponent<PlaylistSongButton>();
            button.targetGraphic = button.textComponent = row.songNameText = Child<DrasavoText>(go, "Name");
            row.songArtistText = Child<TextButton>(go, "Artist");
            row.songArtistText.targetGraphic = row.songArtistText.textComponent = Child<DrasavoText>(row.songArtistText.gameObject, "Label");
            row.songDurationText = Child<DrasavoText>(go, "Duration");
            row.orderText = Child<DrasavoText>(go, "Number");
            row.numberIndicator = row.orderText.gameObject;
            row.playButton = Child<RectTransform>(go, "Playing").gameObject;
            row.arrow = Child<RectTransform>(go, "Arrow");
            row.clickReaders = new System.Collections.Generic.List<PassClickToOther>();
            return go;
        });
        Resources.Register("Prefabs/UI/Files/Music/MusicTrackVolume", () =>
        {
            GameObject go = new GameObject("MusicTrackVolume", typeof(RectTransform));
            MusicTrackSliderButton row = go.AddComponent<MusicTrackSliderButton>();
            row.nameText = Child<DrasavoText>(go, "Name");
            row.volumeSlider = CoreViews.Slider("Volume", go.transform);
            row.muteBtn = Child<DrasavoButton>(go, "Mute");
            return go;
        });
        Row<SFXMetaListTrackBtn>("Prefabs/UI/Files/SFXMetaTrackButton");
        Resources.Register("Prefabs/UI/Files/SFX/UnassignedSFXButton", () =>
        {
            DrasavoTextImageButton button = TextImageButton<DrasavoTextImageButton>("UnassignedSFXButton");
            button.gameObject.AddComponent<UnassignedSFXButton>().arrowButton = Child<RectTransform>(button.gameObject, "Arrow");
            return button.gameObject;
        });
        Resources.Register("Prefabs/UI/Windows/Reverb Settings", ReverbWindow);
        // The Syrinscape rows: a button with its label; the ambience element's row has its volume slider too.
        Resources.Register("Prefabs/Music/Syrinscape/SoundsetButton", () =>
        {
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
        GameObject g = CoreViews.Window("Reverb Settings", "reverb settings");
        g.SetActive(false);
        ReverbWindowUI w = g.AddComponent<ReverbWindowUI>();
        DrasavoSlider Slider(string name, float min, float max, UnityEngine.Events.UnityAction<float> set)
        {
            DrasavoSlider slider = Child<DrasavoSlider>(g, name);
            slider.minValue = min;
            slider.maxValue = max;
            slider.onValueChanged.AddListener(set);
            return slider;
        }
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
        w.fileHolder = Child<VerticalLayoutGroup>(g, "Presets").transform;
        TextButton folder = CoreViews.TextButton("PreDefinedPresets", w.fileHolder);
        folder.onClick.AddListener(w.TogglePredefined);
        w.predefinedPresetFolderIndicator = Child<DrasavoText>(folder.gameObject, "Indicator");
        w.predefinedPresetNest = Child<VerticalLayoutGroup>(w.fileHolder.gameObject, "FolderNest").gameObject;
        w.predefinedPresetNest.SetActive(false);
        for (int i = 1; i < 27; i++)
        {
            TextButton button = CoreViews.TextButton(((AudioReverbPreset)i).ToString(), w.predefinedPresetNest.transform);
            button.Text = button.name;
            ReverbPresetButton preset = button.gameObject.AddComponent<ReverbPresetButton>();
            preset.preset = (AudioReverbPreset)i;
            preset.reverbWindow = w;
            button.onClick.AddListener(preset.Select);
        }
        CoreViews.TextButton("NewPreset", g.transform).onClick.AddListener(w.CreatePreset);
        return g;
    }

    /// <summary>
    /// The main scene's audio: the objects the ambience and sound players spawn (held by GameObjectReference), the mixer,
    /// the ambience, playlist, queue and SFX palette panels, and the Syrinscape sender.
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        // The map's tile holder sits under the map object: MapAmbienceManager's rays skip the emitter's grandparent.
        GameObject.FindGameObjectWithTag("MapTileHolder").transform.SetParent(new GameObject("Map").transform);
        Resources.Register("Prefabs/Music/Sounds/AmbientSound", () => new GameObject("AmbientSound").AddComponent<AmbientSound>().gameObject);
        Resources.Register("Prefabs/Music/Sounds/OneOffSFX", () =>
        {
            GameObject go = new GameObject("OneOffSFX");
            go.AddComponent<OnceOffSFXPlay>().src = go.AddComponent<AudioSource>();
            return go;
        });
        Resources.Register("Prefabs/UI/Files/Music/AmbienceTrackButton", () =>
        {
            GameObject go = new GameObject("AmbienceTrackButton", typeof(RectTransform));
            AmbienceTrackButton row = go.AddComponent<AmbienceTrackButton>();
            row.songNameText = Child<DrasavoTextImageButton>(go, "Name");
            row.songNameText.extraImages = new System.Collections.Generic.List<Graphic>();
            row.songNameText.backgroundImages = new System.Collections.Generic.List<Graphic>();
            row.songNameText.otherImages = new System.Collections.Generic.List<Graphic>();
            row.songNameText.targetGraphic = row.songNameText.textComponent = Child<DrasavoText>(row.songNameText.gameObject, "Label");
            row.nameButtonClick = row.songNameText.gameObject.AddComponent<PassClickToOther>();
            row.numberIndicator = Child<DrasavoText>(go, "Number").gameObject;
            row.playButton = Child<Image>(go, "Play").gameObject;
            row.playButton.AddComponent<DrasavoButton>().targetGraphic = row.playButton.GetComponent<Image>();
            row.arrow = Child<RectTransform>(go, "Arrow");
            // The row is selectable: its background is a toggle button.
            go.AddComponent<Image>();
            go.AddComponent<DrasavoButton>().targetGraphic = go.GetComponent<Image>();
            go.AddComponent<MultiSelectable>();
            row.visualiserL = Meter(go, "MeterL");
            row.visualiserR = Meter(go, "MeterR");
            return go;
        });
        // A track row's dropdown: the nest (its first child holds the rows), an option row and the add-option button.
        Resources.Register("Prefabs/UI/Files/Music/MusicTrackNest", () =>
        {
            GameObject go = new GameObject("MusicTrackNest", typeof(RectTransform));
            Child<VerticalLayoutGroup>(go, "Content");
            return go;
        });
        Resources.Register("Prefabs/UI/Files/Music/AmbienceOptionButton", () =>
        {
            GameObject go = new GameObject("AmbienceOptionButton", typeof(RectTransform));
            AmbienceOptionButton row = go.AddComponent<AmbienceOptionButton>();
            row.optionText = Child<DrasavoText>(go, "Name");
            row.valueSlider = CoreViews.Slider("Value", go.transform);
            row.editButton = Child<RectTransform>(go, "Edit").gameObject;
            row.percentageText = Child<DrasavoText>(go, "Percentage").gameObject;
            row.removeEffectButton = Child<RectTransform>(go, "Remove").gameObject;
            return go;
        });
        Row<AmbienceAddOptionButton>("Prefabs/UI/Files/Music/AmbienceAddOptionButton");
        // The references object comes from the start scene (kept across loads); a main scene loaded alone gets its own.
        GameObjectReference refs = Object.FindObjectOfType<GameObjectReference>() ?? new GameObject("References").AddComponent<GameObjectReference>();
        refs.ambientSoundObject = Resources.Load<GameObject>("Prefabs/Music/Sounds/AmbientSound");
        refs.oneOffSFXObject = refs.oneOffAmbienceObject = Resources.Load<GameObject>("Prefabs/Music/Sounds/OneOffSFX");
        refs.ambienceTrackButton = Resources.Load<GameObject>("Prefabs/UI/Files/Music/AmbienceTrackButton");
        refs.musicTrackNest = Resources.Load<GameObject>("Prefabs/UI/Files/Music/MusicTrackNest");
        refs.ambienceOptionButton = Resources.Load<GameObject>("Prefabs/UI/Files/Music/AmbienceOptionButton");
        refs.ambienceAddOptionButton = Resources.Load<GameObject>("Prefabs/UI/Files/Music/AmbienceAddOptionButton");
        // The file lists of the audio menus: the purchased-content folder, the nest a folder opens into, and a file row.
        Resources.Register("Prefabs/UI/Files/PackFolderHierarchyBase", () =>
        {
            ArkenPackFolderHierarchyBase folder = TextImageButton<ArkenPackFolderHierarchyBase>("PackFolderHierarchyBase");
            folder.folderOpenIndicator = Child<ArkenUIImage>(folder.gameObject, "OpenIndicator");
            return folder.gameObject;
        });
        Resources.Register("Prefabs/UI/Files/FolderNest", () => new GameObject("FolderNest", typeof(RectTransform), typeof(VerticalLayoutGroup)));
        Resources.Register("Prefabs/UI/Files/FileButton", () =>
        {
            GameObject go = new GameObject("FileButton", typeof(RectTransform));
            TextButton text = go.AddComponent<TextButton>();
            text.targetGraphic = text.textComponent = Child<DrasavoText>(go, "Label");
            go.AddComponent<MultiMenuHighlight>();
            go.AddComponent<MultiSelectable>();
            go.AddComponent<DrasavoFileButton>().myImg = Child<DrasavoUIRawImage>(go, "Icon");
            return go;
        });
        if (refs.packFolderHierarchyBase == null) refs.packFolderHierarchyBase = Resources.Load<GameObject>("Prefabs/UI/Files/PackFolderHierarchyBase");
        if (refs.folderNest == null) refs.folderNest = Resources.Load<GameObject>("Prefabs/UI/Files/FolderNest");
        if (refs.fileButton == null) refs.fileButton = Resources.Load<GameObject>("Prefabs/UI/Files/FileButton");

        GameObject managers = new GameObject("AudioManagers");
        managers.AddComponent<MixerReference>().mixer = new UnityEngine.Audio.AudioMixer();
        managers.AddComponent<SyrinscapeSender>();
        managers.AddComponent<LoadAudioStuff>();

        AmbiencePanel ambience = Panel<AmbiencePanel>(canvas);
        ambience.holder = Child<RectTransform>(ambience.gameObject, "Holder");
        ambience.addContentButton = Child<RectTransform>(ambience.holder.gameObject, "AddContentButton");
        ambience.defaultVolumeSlider = CoreViews.Slider("DefaultVolume", ambience.transform);
        ambience.playlistNameText = Child<DrasavoText>(ambience.gameObject, "Name");
        ambience.playlistAboutText = Child<DrasavoText>(ambience.gameObject, "About");

        PlaylistPanel playlist = Panel<PlaylistPanel>(canvas);
        playlist.holder = Child<RectTransform>(playlist.gameObject, "Holder");
        playlist.addContentButton = Child<RectTransform>(playlist.holder.gameObject, "AddContentButton");
        playlist.playlistNameText = Child<DrasavoText>(playlist.gameObject, "Name");
        playlist.playlistAboutText = Child<DrasavoText>(playlist.gameObject, "About");
        playlist.playbar = Child<RectTransform>(playlist.gameObject, "Playbar").gameObject;

        // The menu lists its files when enabled, so its list area is set before it wakes.
        GameObject menu = new GameObject("AmbienceMenu", typeof(RectTransform));
        menu.SetActive(false);
        menu.transform.SetParent(canvas, false);
        menu.AddComponent<AmbienceMenu>().folderArea = Child<RectTransform>(menu, "Files");
        menu.SetActive(true);

        MusicQueuePanel queue = Panel<MusicQueuePanel>(canvas);
        queue.holder = Child<RectTransform>(queue.gameObject, "Holder");

        SFXPalettePanel palette = Panel<SFXPalettePanel>(canvas);
        palette.unassignedHolder = Child<RectTransform>(palette.gameObject, "Unassigned");
        palette.addContentButton = Child<RectTransform>(palette.unassignedHolder.gameObject, "AddContentButton");
        palette.playlistNameText = Child<DrasavoText>(palette.gameObject, "Name");
        palette.playlistAboutText = Child<DrasavoText>(palette.gameObject, "About");

        GameObject paletteMenu = new GameObject("SFXPaletteMenu", typeof(RectTransform));
        paletteMenu.SetActive(false);
        paletteMenu.transform.SetParent(canvas, false);
        SFXPaletteMenu palettes = paletteMenu.AddComponent<SFXPaletteMenu>();
        palettes.folderArea = Child<RectTransform>(paletteMenu, "Files");
        palettes.introPanel = Child<RectTransform>(paletteMenu, "Intro").gameObject;
        palettes.playlistPanel = palette;
        palettes.playlistPanelObj = palette.gameObject;
        paletteMenu.SetActive(true);

        GameObject playlistMenu = new GameObject("PlaylistMenu", typeof(RectTransform));
        playlistMenu.SetActive(false);
        playlistMenu.transform.SetParent(canvas, false);
        PlaylistMenu playlists = playlistMenu.AddComponent<PlaylistMenu>();
        playlists.folderArea = Child<RectTransform>(playlistMenu, "Files");
        playlists.introPanel = Child<RectTransform>(playlistMenu, "Intro").gameObject;
        playlists.playlistPanel = playlist;
        playlists.playlistPanelObj = playlist.gameObject;
        playlists.playbarObj = playlist.playbar;
        playlists.playlistBottomAnchor = Child<RectTransform>(playlist.gameObject, "BottomAnchor");
        playlistMenu.SetActive(true);
    }

    static T SyrinscapeRow<T>(out TMPro.TextMeshProUGUI text, out Button button) where T : Component
    {
        GameObject go = CoreViews.Node(typeof(T).Name, null, typeof(Image), typeof(Button));
        button = go.GetComponent<Button>();
        button.targetGraphic = go.GetComponent<Image>();
        text = Child<TMPro.TextMeshProUGUI>(go, "Label");
        return go.AddComponent<T>();
    }

    static T Panel<T>(Transform canvas) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(canvas, false);
        return go.AddComponent<T>();
    }

    static T TextImageButton<T>(string name) where T : DrasavoTextImageButton
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        T button = go.AddComponent<T>();
        button.extraImages = new System.Collections.Generic.List<Graphic>();
        button.backgroundImages = new System.Collections.Generic.List<Graphic>();
        button.otherImages = new System.Collections.Generic.List<Graphic>();
        button.targetGraphic = button.textComponent = Child<DrasavoText>(go, "Label");
        return button;
    }

    static VolumeVisualiser Meter(GameObject parent, string name)
    {
        VolumeVisualiser meter = Child<VolumeVisualiser>(parent, name);
        meter.visualiser = Child<Slider>(meter.gameObject, "Level");
        meter.color = Child<Image>(meter.gameObject, "Fill");
        meter.colours = new Gradient();
        return meter;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void Row<T>(string path) where T : Component
    {
        Resources.Register(path, () =>
        {
            GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.AddComponent<T>();
            return go;
        });
    }
}
