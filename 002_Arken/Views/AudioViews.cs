using UnityEngine;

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
        Row<PlaylistSongButton>("Prefabs/UI/Files/Music/MusicTrackInfoButton");
        Row<MusicTrackSliderButton>("Prefabs/UI/Files/Music/MusicTrackVolume");
        Row<SFXMetaListTrackBtn>("Prefabs/UI/Files/SFXMetaTrackButton");
        Row<UnassignedSFXButton>("Prefabs/UI/Files/SFX/UnassignedSFXButton");
        Row<SyrinscapeSoundsetButton>("Prefabs/Music/Syrinscape/SoundsetButton");
        Row<SyrinscapeMoodButton>("Prefabs/Music/Syrinscape/MoodButton");
        Row<SyrinscapeElementButton>("Prefabs/Music/Syrinscape/ElementButton");
        Row<SyrinscapeAmbienceButton>("Prefabs/Music/Syrinscape/SyrinscapeSFXElementButton");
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
