using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Requires a RectTransform (UI element) on this object
public class UIMouseTest : MonoBehaviour
{
    private RectTransform myRect;
    private bool insideArea = false;

    // These are public and can be expanded and called on editor
    public UnityEvent OnPointerEnter;
    public UnityEvent OnPointerExit;

    // Start is called before the first frame update
    void Start() {
        // The cast gives null if there is no RectTransform, and Update would then fail.
        myRect = transform as RectTransform;
        insideArea = false;
    }

    // Update is called once per frame
    void Update() {
        // Fires enter and exit events by comparing the mouse position with the rect each frame.
        // Each event fires once per crossing.
        Vector2 localMousePosition = transform.InverseTransformPoint(Input.mousePosition);
        if (myRect.rect.Contains(localMousePosition)) {
            if (!insideArea) {
                insideArea = true;
                OnPointerEnter.Invoke();
            }
        }
        else if (insideArea) {
            insideArea = false;
            OnPointerExit.Invoke();
        }
    }

    IEnumerator MouseEnter() {
        yield return new WaitForSeconds(.25f);
        OnPointerEnter.Invoke();
    }

    IEnumerator MouseExit() {
        yield return null;
        OnPointerExit.Invoke();
    }
}
