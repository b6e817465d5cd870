/*
 * Toggles one exposed mixer parameter between 0 dB and -80 dB and tints this object's Image with
 * onColor when muted, offColor otherwise.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class MuteMixer : MonoBehaviour
{
    public string mixerVar;
    public AudioMixer mixer;
    private bool muted;

    public Color onColor;
    public Color offColor;

    public void MuteAmbientMixerToggle()
    {
        muted = !muted;
        GetComponent<Image>().color = muted ? onColor : offColor;
        mixer.SetFloat(mixerVar, muted ? -80 : 0);
    }
}
