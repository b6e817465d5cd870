/*
 * Keeps an element at the same fractional position inside its parent. Start stores localPosition
 * as fractions of the parent rect, and RefreshUI maps them back onto the parent's current size.
 */
using UnityEngine;

public class KeepRelativePosition : MonoBehaviour {

    private float x;
    private float y;
    private RectTransform parentTransform;

	private void Start ()
    {
        parentTransform = transform.parent.GetComponent<RectTransform>();
        
        // E.g. x 100 in a 400-wide parent stores 0.25; if the parent grows to 800 wide, RefreshUI
        // places it at 200.
        x = transform.localPosition.x / parentTransform.rect.width;
        y = transform.localPosition.y / parentTransform.rect.height;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            RefreshUI();
        }
    }

    private void RefreshUI()
    {
        transform.localPosition = new Vector3(x * parentTransform.rect.width, y * parentTransform.rect.height);
    }

    private void OnDestroy()
    {
        UIUtilities.OnTriggerUIRefresh -= RefreshUI;
    }
}
