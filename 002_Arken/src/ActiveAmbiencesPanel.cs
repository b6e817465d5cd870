/*
 * Shows one mixer button per active ambience, adds buttons as AmbiencePlayer reports new ones, and
 * passes right-click removal and the play, stop and clear actions on to AmbiencePlayer.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActiveAmbiencesPanel : MonoBehaviour
{
    /// <summary>
    /// Parent of every created mixer button and divider; each new child is appended last, so the
    /// order on screen follows creation order.
    /// </summary>
    [SerializeField] public Transform holder;

    /// <summary>
    /// Existing ambiences are built after the subscription, so any added during startup still get
    /// buttons. OnDestroy unsubscribes the handlers.
    /// </summary>
    private void Start()
    {
        AmbiencePlayer.OnAmbienceAdded += AmbienceAdded;

        RightClickButton2.OnButtonPressed += ProcessRightClick;

        foreach (ContentItem item in AmbiencePlayer.ActiveAmbiences)
        {
            CreateAmbiencePresetButton(item);
        }
    }

    private void OnDestroy()
    {
        AmbiencePlayer.OnAmbienceAdded -= AmbienceAdded;
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    private void ProcessRightClick(RightClickProperty rc)
    {
        // The command string must match exactly, including case and spaces.
        if(rc.Command == "remove from mix")
        {
            // Presets are gathered in one pass and removed in a second, so RemoveActiveAmbience
            // never runs inside the loop over SelectedContent.
            List<ContentItem> toRemove = new List<ContentItem>();

            foreach (MultiSelectable file in FileSelection.SelectedContent)
            {
                // Selected items that lack an AmbienceMixerButton are skipped.
                if (file.GetComponent<AmbienceMixerButton>() != null)
                {
                    toRemove.Add(file.GetComponent<AmbienceMixerButton>().MyPreset);
                }
            }


            foreach (ContentItem item in toRemove)
            {
                AmbiencePlayer.RemoveActiveAmbience(item);
            }
        }
    }

    private void AmbienceAdded(ContentItem item)
    {
        CreateAmbiencePresetButton(item);
    }

    private void AmbienceRemoved(ContentItem item)
    {
        AmbiencePlayer.RemoveActiveAmbience(item);
    }

    private void CreateAmbiencePresetButton(ContentItem item)
    {
        // Each item gets a mixer button followed by a divider in holder, and the button keeps a
        // reference to its divider.
        GameObject mixerButton = Instantiate(GameObjectReference.instance.activeAmbiencesButton, holder);
        mixerButton.GetComponent<AmbienceMixerButton>().Initialize(item);

        GameObject divider = Instantiate(GameObjectReference.instance.t3Divider, holder);
        mixerButton.GetComponent<AmbienceMixerButton>().SetDivider(divider);
    }

    /// <summary>
    /// These three actions go straight to AmbiencePlayer and change no panel state themselves.
    /// </summary>
    public void StopAllAmbiences()
    {
        AmbiencePlayer.StopAllAmbience();
    }

    public void PlayAllAmbiences()
    {
        AmbiencePlayer.PlayAllAmbience();
    }

    public void ClearAllAmbiences()
    {
        AmbiencePlayer.RemoveAllActiveAmbience();
    }
}
