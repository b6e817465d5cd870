/*
 * A button for one track of a sound effect that asks its SFXMetaListButton to play that track's
 * index.
 */
using UnityEngine;

public class SFXMetaListTrackBtn : MonoBehaviour
{
    int trackNo;

    SFXMetaListButton btn;

    public void Initialize(SFXMetaListButton b, int track)
    {
        trackNo = track;
        btn = b;

        GetComponent<DrasavoTextImageButton>().Text = "Track " + trackNo;
    }

    public void Play()
    {
        btn.PlaySpecificTrack(trackNo);
    }
}
