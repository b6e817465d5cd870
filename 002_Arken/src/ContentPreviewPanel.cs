/*
 * Shows a preview object on hover; most pointer and hover handlers are empty.
 * StartHoverOneFrameDelay stops early when a SwapTabsWithGroup on the same object reports its tab
 * active, otherwise it waits one frame, activates the preview and clears the hoverStarted flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


public class ContentPreviewPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
  public Transform copy;
  public GameObject preview;
  public GameObject original;
  private float originalWidth;

  /// <summary>
  /// Static, so the flag is shared by every instance of the panel.
  /// </summary>
  private static bool hoverStarted = false;

    public void StartHover()
    {
    }

  IEnumerator StartHoverOneFrameDelay()
  {
    if (gameObject.GetComponent<SwapTabsWithGroup>() != null && gameObject.GetComponent<SwapTabsWithGroup>().MyTabActive)
      yield break;      
    // Yielding null delays activation until the next frame.
    yield return null;
    preview.SetActive(true);
    StartHover();    
    hoverStarted = false;
  }

    public void EndHover()
    {
    }

    void OnDisable()
    {
        EndHover();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }
}
