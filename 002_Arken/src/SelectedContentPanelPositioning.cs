/*
 * Places the panel to the right of the open side-menu tiers each frame, keeps the vertical
 * position it had at Start, and skips updates while the menu is collapsing.
 */
using UnityEngine;

public class SelectedContentPanelPositioning : MonoBehaviour
{
	float yPos;
	void Start()
	{
		yPos = ((RectTransform)transform).anchoredPosition.y;
	}
	void Update()
	{
		if (!ExpandContractSideMenu.instance.collapsing)
			SetCorrectPosition();
	}
	void SetCorrectPosition()
	{
		float xPos = 0;

		xPos += ExpandContractSideMenu.instance.t1Collapsed ? 130 : 410;
		if (ExpandContractSideMenu.instance.T2MenuOpen)
			xPos += ExpandContractSideMenu.instance.t2Collapsed ? 130 : 410;

		// Example: with both tiers expanded xPos is 820, and at UIPercentage 0.5 the factor is
		// 0.625, giving 512.5.
		xPos *= Mathf.Lerp(1, UISettings.UIPercentage, 0.75f);

		if (ExpandContractSideMenu.instance.T3MenuOpen)
			xPos += 810 * UISettings.UIPercentage;

		((RectTransform)transform).anchoredPosition = new Vector3(xPos, yPos);
	}
}
