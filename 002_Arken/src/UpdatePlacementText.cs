/*
 * Shows the current placement mode as a label. It is kept up to date through the MapOptions change
 * events and recoloured with the UI selection colour on enable.
 */
using UnityEngine;

public class UpdatePlacementText : MonoBehaviour
{
    private DrasavoText myText;
    public bool majorPlacementType;

    private void Awake()
    {
        myText = GetComponent<DrasavoText>();

        // Subscribed in Awake and unsubscribed in OnDestroy, so the label also updates while
        // disabled.
        MapOptions.OnObjectPlacementTypeChanged += SetText;
        MapOptions.OnPlacementTypeChanged       += SetText;
    }

    private void OnDestroy()
    {
        MapOptions.OnObjectPlacementTypeChanged -= SetText;
        MapOptions.OnPlacementTypeChanged       -= SetText;
    }

    private void OnEnable()
    {
        // Fetches the component again if the cached reference is missing.
        if (myText == null)
            myText = GetComponent<DrasavoText>();

        myText.ignoreUIColours = true;
        myText.color = UISettings.UISelectedColor;
        SetText();
    }

    private void SetText()
    {
        // None clears the label, and ContentLink shows "Note". Any other type shows an enum name:
        // the object placement type when majorPlacementType is set, otherwise the placement type.
        if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.None)
        {
            myText.Text = "";
            return;
        }
        else if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.ContentLink)
        {
            myText.Text = "Note";
            return;
        }

		if (majorPlacementType)
			myText.Text = MapOptions.objectPlacementType.ToString();
		else
			myText.Text = MapOptions.placementType.ToString();
	}
}
