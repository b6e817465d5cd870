/*
 * Hooks the sibling Button so that a click hides every object in deacivateObjects, then shows
 * those in activateObjects and can move them to the screen centre.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SetActiveObjects : MonoBehaviour
{
	public List<GameObject> activateObjects;
	public List<GameObject> deacivateObjects;
	public bool openAtOrigin;
	void Start()
	{
		GetComponent<Button>().onClick.AddListener(SetObjectState);
	}

	void SetObjectState()
	{
		foreach (GameObject obj in deacivateObjects)
			obj.SetActive(false);

		foreach (GameObject obj in activateObjects)
		{
			obj.SetActive(true);

			if (openAtOrigin)
				obj.transform.position = new Vector2(Screen.width / 2, Screen.height / 2);
		}
	}
}
