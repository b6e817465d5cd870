using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AmbiencePlaybar : MonoBehaviour
{
    public Transform ambiencePanelHolder;

    private void OnEnable()
    {
        //Small frame delay needed here to ensure layout doesn't fail
        StartCoroutine(FixAmbienceUI());
    }

    IEnumerator FixAmbienceUI()
    {
        yield return null;
        // Two frames are waited before the rebuild; with fewer the layout is rebuilt before it is
        // ready.
        yield return null;//Need two here, though why I'm not 100% sure
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    /// <summary>
    /// Sets all the play buttons to the desired play state
    /// </summary>
    /// <param name="playing">If they should set to the playing state or not</param>
    public void SetPlay(bool playing)
    {
        // Children without an AmbienceTrackButton, such as the add button, are skipped.
        for (int i = 0; i < ambiencePanelHolder.childCount; i++)
        {
            AmbienceTrackButton trackButton = ambiencePanelHolder.GetChild(i).GetComponent<AmbienceTrackButton>();
            if(trackButton != null)
            {
                trackButton.SetAmbPlayingDirectly(playing);
            }
        }
    }
}
