/*
 * Stops all ambience, queued music, SFX and preview sounds from UI calls; ClearAll is blocked for
 * 0.1 seconds after each use by a coroutine that resets the clearing flag.
 */
using System.Collections;
using UnityEngine;

public class ClearContent : MonoBehaviour
{
    private bool clearing = false;
    
    private void Start()
    {
        clearing = false;
    }

    public void ClearAmbience()
    {
        AmbiencePlayer.RemoveAllActiveAmbience();
    }
    
    public void ClearPlaylist()
    {
        MusicPlayer.ClearQueue();
    }

    public void ClearSFX()
    {
        OnceOffSFXPlay.StopAllSFX();
    }

    public void ClearPreviewSounds()
    {
        OnceOffSFXPlay.StopPreviewSFX();
        MusicPlayer.StopPreviewSong();
    }

    /// <summary>
    /// A second call within the cooldown does nothing, so rapid presses clear only once.
    /// </summary>
    public void ClearAll()
    {
        if (!clearing)
        {
            clearing = true;
            ClearAmbience();
            ClearPlaylist();
            ClearSFX();
            ClearPreviewSounds();
            StartCoroutine(ClearCooldown());
        }
    }

    private IEnumerator ClearCooldown()
    {
        yield return new WaitForSeconds(0.1f);
        clearing = false;
    }
}
