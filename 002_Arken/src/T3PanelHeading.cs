using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gives the heading the selected colour and stops the UI colour events from overriding it.
/// </summary>
public class T3PanelHeading : MonoBehaviour
{
    // basically just set it's colour to the heading
    private void OnEnable()
    {
        DrasavoText a = GetComponent<DrasavoText>();
        a.ignoreUIColours = true;
        a.color = UISettings.UISelectedColor;
    }
}
