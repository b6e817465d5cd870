/*
 * Keeps references to a docked panel's background and content holder; the two handlers have empty
 * bodies and UpdateBGSize only waits 0.05 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DockedContentPanelUI : MonoBehaviour
{
    public RectTransform dockedPanelBG;
    public RectTransform contentHolder;

    void OnEnable()
    {
    }

    public void UISizeUpdated()
    {
    }

    IEnumerator UpdateBGSize()
    {
        yield return new WaitForSeconds(0.05f);
    }
}
