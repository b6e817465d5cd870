/*
 * Shows one active ambience preset as a labelled button; it listens for the player's removal event
 * to destroy itself when its item goes, and a left-button drag turns it into a draggable and
 * removes the ambience from the active set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ActiveAmbienceButton : MonoBehaviour, IDragHandler
{
    ContentItem myContent;
    /// <summary>
    /// Call once after creation; content.Content must be an AmbiencePreset, or the cast yields null
    /// and reading Name throws.
    /// </summary>
    public void Initialize(ContentItem content)
    {
        myContent = content;
        GetComponent<TextButton>().Text = (content.Content as AmbiencePreset).Name;

        AmbiencePlayer.OnAmbienceRemoved += AmbienceRemoved;
    }

    public ContentItem MyPreset
    {
        get { return myContent; }
    }

    void AmbienceRemoved(ContentItem content)
    {
        if(content == myContent)
        {
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
            AmbiencePlayer.OnAmbienceRemoved -= AmbienceRemoved;
            DestroyImmediate(gameObject);
        }
    }

    private void OnDestroy()
    {
        AmbiencePlayer.OnAmbienceRemoved -= AmbienceRemoved;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (UIUtilities.CreateDraggable(myContent))
            {
                AmbiencePlayer.RemoveActiveAmbience(myContent, false);
            }
        }
    }
}
