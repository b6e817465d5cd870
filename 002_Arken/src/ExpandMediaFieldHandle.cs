/*
 * Lets the user drag a handle to resize a media field: each drag passes the handle's local
 * position to the field as its frame size, and on release the field is saved and the handle moves
 * back to its default spot one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ExpandMediaFieldHandle : MonoBehaviour, IDragHandler, IPointerUpHandler
{
    public DrasavoNoteFieldUIMedia mediaField;
    public Transform defaultPos;

    private void OnEnable()
    {
        ResetPosition();
    }

    public void ResetPosition()
    {
        StartCoroutine(ResetPositionOneFrameDelay());
    }

    private IEnumerator ResetPositionOneFrameDelay()
    {
        yield return null;
        transform.position = defaultPos.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        mediaField.SetCustomFrameSize(transform.localPosition);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        ResetPosition();
        mediaField.Save();
    }
}
