/*
 * At start, reads three saved linear volumes from config, defaulting to 1, converts each to
 * decibels and writes them to the mixer's matching exposed parameters.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SetStartingSoundscapeVolumes : MonoBehaviour {

    public AudioMixer m;

	void Start ()
    {
        m.SetFloat("SongVolume", MathUtilities.LinearToDecibel(ConfigFileManager.GetVariable("SoundscapeSongVolume", 1f)));
        m.SetFloat("AmbientVolume", MathUtilities.LinearToDecibel(ConfigFileManager.GetVariable("SoundscapeAmbientVolume", 1f)));
        m.SetFloat("SFXVolume", MathUtilities.LinearToDecibel(ConfigFileManager.GetVariable("SoundscapeSFXVolume", 1f)));
    }
}
