/*
 * Sets the map level to the integer in myText; int.Parse throws on text that is not a number.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapLevelBox : MonoBehaviour
{
	public TextMeshProUGUI myText;

    public void SetLevel()
	{
		MapOptions.SetMapLevel(int.Parse(myText.text));
	}

}
