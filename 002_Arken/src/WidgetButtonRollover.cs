/*
 * Each frame, slides this RectTransform toward a y of -70 times UIPercentage while Shift is held,
 * or back to 0 otherwise, moving at most 500 units per second.
 */
using UnityEngine;

public class WidgetButtonRollover : MonoBehaviour {
	private void Update() {
		((RectTransform)transform).anchoredPosition = Vector2.MoveTowards(((RectTransform)transform).anchoredPosition, new Vector2(transform.localPosition.x, InputManager.ShiftHeld ? -70 * UISettings.UIPercentage : 0), 500 * Time.deltaTime);
	}
}
