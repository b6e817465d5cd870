/*
 * Colors its raw image green while a song is playing and red otherwise, by polling MusicPlayer
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighlightWhenMusicPlaying : MonoBehaviour
{
    bool currentState = false;
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<DrasavoUIRawImage>().color = UISettings.DrasavoRed;
    }

    private void Update()
    {
        // The color is only set when the playing state changes, not on every frame.
        if (currentState != MusicPlayer.SongIsPlaying)
        {
            currentState = MusicPlayer.SongIsPlaying;
            GetComponent<DrasavoUIRawImage>().color = currentState ? UISettings.DrasavoGreen : UISettings.DrasavoRed;
        }   
    }
}
