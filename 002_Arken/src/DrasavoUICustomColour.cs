/*
 * Tints a UI image with a shared UISettings colour chosen by its section name, applying it
 * whenever the component is enabled and again on every colour-refresh event until it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrasavoUICustomColour : MonoBehaviour {

	public string myColourSection;
	public DrasavoUIImage myImg;

	/// <summary>
	/// Setting the colour before subscribing makes the image correct at once instead of waiting for
	/// the next refresh.
	/// </summary>
	void OnEnable(){
		SetColour();
		UISettings.OnRefreshUIColour += SetColour;
	}

	void OnDisable() {
		UISettings.OnRefreshUIColour -= SetColour;
	}

	/// <summary>
	/// Most sections take the RGB of their setting with that section's own opacity; ContentSelector
	/// and Divider use a fixed alpha of 240, ContentLibraryBG copies the whole colour, and an
	/// unknown section leaves the image unchanged.
	/// </summary>
	void SetColour(){
		switch(myColourSection){
			case "T1Menu": myImg.color = new Color32(UISettings.UIT1BGColor.r,UISettings.UIT1BGColor.g,UISettings.UIT1BGColor.b, UISettings.UIT1BGOpacity); 
			break;
			case "T2Menu": myImg.color = new Color32(UISettings.UIT2BGColor.r,UISettings.UIT2BGColor.g,UISettings.UIT2BGColor.b, UISettings.UIT2BGOpacity); 
			break;
			case "T3Menu": myImg.color = new Color32(UISettings.UIT3BGColor.r,UISettings.UIT3BGColor.g,UISettings.UIT3BGColor.b, UISettings.UIT3BGOpacity); 
			break;
			case "Arkenbar": myImg.color = new Color32(UISettings.UIArkenbarBGColor.r,UISettings.UIArkenbarBGColor.g,UISettings.UIArkenbarBGColor.b, UISettings.UIArkenbarBGOpacity); 
			break;
			case "SelectionBox": myImg.color = new Color32(UISettings.UISelectionBoxBGColor.r,UISettings.UISelectionBoxBGColor.g,UISettings.UISelectionBoxBGColor.b, UISettings.UISelectionBoxBGOpacity); 
			break;
			case "Taskbar": myImg.color = new Color32(UISettings.UITaskbarBGColor.r,UISettings.UITaskbarBGColor.g,UISettings.UITaskbarBGColor.b, UISettings.UITaskbarBGOpacity); 
			break;
			case "ContentSelector": myImg.color = new Color32(UISettings.UIContentSelectorBGColor.r,UISettings.UIContentSelectorBGColor.g,UISettings.UIContentSelectorBGColor.b, 240);
			break;
			case "Divider": myImg.color = new Color32(UISettings.UIDividerColor.r,UISettings.UIDividerColor.g,UISettings.UIDividerColor.b, 240);
			break;
			case "ContentLibraryBG": myImg.color = UISettings.UIContentLibraryBGColor;
			break;
		}
	}


}
