/*
 * Requests the playlist, ambience preset and sound palette content types from the library on
 * Awake.
 */
using UnityEngine;

public class LoadAudioStuff : MonoBehaviour
{
    void Awake()
    {
        DrasavoLibraryUpgrade.GetContentForType("arkenplaylist");
        DrasavoLibraryUpgrade.GetContentForType("ambiencepreset");
        DrasavoLibraryUpgrade.GetContentForType("sfxpalette");
    }
}
