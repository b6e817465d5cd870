/*
 * Shows tileSelectionBracket while this component is enabled and hides it when disabled.
 */
using UnityEngine;

public class ObjectPalette : MonoBehaviour
{
	public GameObject tileSelectionBracket;

	private void OnEnable()
	{
		tileSelectionBracket.SetActive(value: true);
	}

	private void OnDisable()
	{
		tileSelectionBracket.SetActive(value: false);
	}
}
