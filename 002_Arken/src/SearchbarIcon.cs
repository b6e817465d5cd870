/*
 * Tints the search icon light when the search string is empty and selected otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchbarIcon : MonoBehaviour
{
    public Image searchImg;
    public void SearchUpdated(string value)
    {
        searchImg.color = string.IsNullOrEmpty(value) ? UISettings.UILightColor : UISettings.UISelectedColor;
    }
}
