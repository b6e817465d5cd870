/*
 * Groups tab buttons by the buttonGroup string through one static event shared by every instance.
 * When the event is raised with a group name, each member of that group hides its objects and
 * untoggles its buttons. SwapToMyTab closes the rest of the group, then shows this button's
 * objects, or inverts them when toggleSelection is on and they all share one state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwapTabsWithGroup : MonoBehaviour
{
	public string buttonGroup;
	public List<GameObject> objs;
	public bool toggleSelection;
	public bool startActive;

	private static event StringEvent OnSwapTabPressed;

	void Start()
	{
		if (startActive)
			SwapToMyTab();

		OnSwapTabPressed += TabSwapped;
	}

	private void TabSwapped(string group)
	{
		if (group == buttonGroup)
		{
			foreach (GameObject g in objs)
				g.SetActive(false);

			GetComponent<DrasavoButton>().SetToggled(false);
			if (transform.childCount > 0)
			{
				TextButton b = transform.GetChild(0).GetComponent<TextButton>();
				if (b != null)
					b.SetToggled(false);
			}

			if (GetComponent<MultiMenuHighlight>())
				GetComponent<MultiMenuHighlight>().RemoveHighlight();
		}
	}

	public void SwapToMyTab()
	{
		bool allSameState = true;

		// Object states are recorded before the group event runs, because that event can
		// deactivate objects that another member also lists.
		Dictionary<GameObject, bool> statusDictionary = new Dictionary<GameObject, bool>();

		foreach (GameObject g in objs)
			statusDictionary.Add(g, g.activeSelf);

		// allSameState stays true when toggleSelection is off, but it is only used together with
		// toggleSelection.
		if (toggleSelection && objs.Count > 0)
		{
			bool value = objs[0].activeSelf;

			foreach(GameObject g in objs)
			{
				if (g.activeSelf != value)
				{
					allSameState = false;
					break;
				}
			}
		}

		// This button is unsubscribed during the broadcast so it does not close its own tab, then
		// it subscribes again.
		OnSwapTabPressed -= TabSwapped;
		if (OnSwapTabPressed != null)
			OnSwapTabPressed(buttonGroup);
		OnSwapTabPressed += TabSwapped;

		if (objs.Count == 0)
			return;

		// Example with toggleSelection on: all inactive become active, all active become inactive,
		// and a mixed set becomes all active.
		foreach(GameObject g in objs)
			g.SetActive(allSameState && toggleSelection ? !statusDictionary[g] : true);

		GetComponent<DrasavoButton>().SetToggled(MyTabActive);
		if (transform.childCount > 0)
		{
			TextButton textButton = transform.GetChild(0).GetComponent<TextButton>();
			if (textButton != null)
				textButton.SetToggled(MyTabActive);
		}
	}

	public void CloseAllTabsInGroup()
    {
		// A coroutine cannot start on an inactive object, so in that case the close is raised at
		// once.
		if (gameObject.activeInHierarchy && gameObject.activeSelf)
			StartCoroutine(CloseAllTabsOneFrameDelay());
		else
		{
			if (OnSwapTabPressed != null)
				OnSwapTabPressed(buttonGroup);
		}
	}
	public void CloseAllTabsInGroupInstantly()
	{
		if (OnSwapTabPressed != null)
			OnSwapTabPressed(buttonGroup);
	}
	private IEnumerator CloseAllTabsOneFrameDelay()
	{
		yield return null;
		if (OnSwapTabPressed != null)
			OnSwapTabPressed(buttonGroup);
	}

	public bool MyTabActive
	{
		get
		{
			// An empty objs list counts as inactive.
			if (objs.Count == 0)
				return false;

			foreach(GameObject g in objs)
				if (!g.activeSelf)
					return false;

			return true;
		}
	}
}
