/*
 * Toggle flips each object separately. ToggleMatchState flips one shared flag that starts true and
 * gives every object that state, so its first call hides them all.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleObjectState : MonoBehaviour
{
	public GameObject[] objs;

	bool isActive = true;

	public void Toggle()
	{
		foreach(GameObject obj in objs)
		{
			obj.SetActive(!obj.activeSelf);
		}
	}
	public void ToggleMatchState()
	{
		isActive = !isActive;

		foreach (GameObject obj in objs)
		{
			obj.SetActive(isActive);
		}
	}
}
