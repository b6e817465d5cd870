/*
 * Tab button that hides every other tab in allTabs and shows its own myTab. It attaches itself to
 * the sibling Button only when no HighlightSelectedButton is present.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwapTabs : MonoBehaviour
{
	public GameObject myTab;
	public GameObject[] allTabs;
	public bool startActive;
	private bool selected;
	public bool toggleTab = true;

	void Start()
	{
		if (GetComponent<HighlightSelectedButton>() == null)
		{
			Button butt = GetComponent<Button>();
			if (butt != null)
				butt.onClick.AddListener(SwapTab);
		}

		selected = false;

		if (startActive)
			SwapTab();
	}

	private void CloseTabOnModuleChange()
	{
		if (myTab != null)
		{
			myTab.SetActive(false);
			if (GetComponent<MultiMenuHighlight>() != null)
				GetComponent<MultiMenuHighlight>().ClearSelection();
		}
	}

	public void SwapTab()
	{
		foreach (GameObject g in allTabs)
			if (g != myTab && g != null)
				g.SetActive(false);

		if (myTab != null)
		{
			// The tab toggles only when selected is true, and otherwise it is always shown.
			if (toggleTab && selected)
				myTab.SetActive(!myTab.activeSelf);
			else myTab.SetActive(true);
		}
	}

	public void CloseMyTab()
	{
		myTab.SetActive(false);
	}
}
