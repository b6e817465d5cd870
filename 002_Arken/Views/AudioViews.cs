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
            row.volumeSlider = Child<DrasavoSlider>(go, "Volume");
            row.muteBtn = Child<DrasavoButton>(go, "Mute");
            return go;
        });
        Row<SFXMetaListTrackBtn>("Prefabs/UI/Files/SFXMetaTrackButton");
        Row<UnassignedSFXButton>("Prefabs/UI/Files/SFX/UnassignedSFXButton");
        Row<SyrinscapeSoundsetButton>("Prefabs/Music/Syrinscape/SoundsetButton");
        Row<SyrinscapeMoodButton>("Prefabs/Music/Syrinscape/MoodButton");
        Row<SyrinscapeElementButton>("Prefabs/Music/Syrinscape/ElementButton");
        Row<SyrinscapeAmbienceButton>("Prefabs/Music/Syrinscape/SyrinscapeSFXElementButton");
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
