/*
 * Shows the mute button's sprite and tooltip based on the MusicEnabled config value.
 */
using UnityEngine;

public class GlobalMuteButton : MonoBehaviour
{
    public Sprite mutedSprite;
    public Sprite unmutedSprite;
    bool muted;

    private void Start() {
        SetSprite();
    }

    /// <summary>
    /// muted is re-read as the inverse of MusicEnabled on every call, so the icon and tooltip
    /// always match that config value.
    /// </summary>
    private void SetSprite() {
        Debug.Log("Music: " + (!ConfigFileManager.GetVariable("MusicEnabled", true)).ToString() + " -- UI Audio: " + ConfigFileManager.GetVariable("UIMuted", false).ToString());
        muted = !ConfigFileManager.GetVariable("MusicEnabled", true);

        Debug.Log("Muted2 = " + muted);
        
        GetComponent<ArkenUIImage>().sprite = muted ? mutedSprite : unmutedSprite;
        GetComponent<TooltipTextObject>().highlightText = muted ? "Unmute audio" : "Mute audio";
    }

    public void ToggleMute() {
        muted = !muted;
        Debug.Log("Muted = " + muted);
        SetSprite();
    }
}
