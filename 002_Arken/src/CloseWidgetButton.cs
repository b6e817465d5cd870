/*
 * Closes the widget named by myWidget through WidgetManager, but only after the user answers yes
 * to a confirmation prompt.
 */
using UnityEngine;
using TMPro;

public class CloseWidgetButton : MonoBehaviour {
	public string myWidget;

	public void CloseWidget() {
		PromptManager.YesNoPrompt("Are you sure you'd like to close this widget?", ConfirmCloseWidget);
	}

	private void ConfirmCloseWidget(bool val) {
		if (val) WidgetManager.instance.SetWidgetInactive(myWidget);
	}
}
