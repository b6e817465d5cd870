/*
 * UI button for one Syrinscape element. Initialize stores the element, shows its name, and sets
 * its icon at once, or subscribes to OnIconSet to set it once the texture arrives. A press reports
 * the element to SyrinscapeManager. Initialize must run first, since OnDestroy unsubscribes
 * through the stored element.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SyrinscapeElementButton : MonoBehaviour 
{
	// The text of the button
	public TextMeshProUGUI myText;

	// The element that this button represents
	protected SyrinscapeElement myElement;

	public GameObject icon;

	public void Initialize(SyrinscapeElement element)
	{
		myElement = element;
		myText.text = myElement.Name;
		// With no icon object assigned, the sprite is placed on the button's own GameObject.
		if(icon == null)
		{
			icon = gameObject;
		}
		if(myElement.Icon != null)
		{
			SetTexture();
		}
		else
		{
			myElement.OnIconSet += SetTexture;
		}
	}

	public void Pressed()
	{
		SyrinscapeManager.ElementSelected(myElement);
	}

	public void SetTexture()
	{
		UIUtilities.SetSprite(myElement.Icon, icon, true);
	}

	void OnDestroy()
	{
		myElement.OnIconSet -= SetTexture;
	}
}
