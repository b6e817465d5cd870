/*
 * Binds a colour selector to the barrier colour stored in MapOptions under myBarrierType. It shows
 * the current colour on enable and saves a colour once it is confirmed.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetBarrierColour : MonoBehaviour
{
    public string myBarrierType;

    public DrasavoColourSelector myColour;

    void OnEnable()
    {
        myColour.ExternalSetColour(MapOptions.GetBarrierColour(myBarrierType));
    }

    public void SetBarrierColor()
    {
        // Opens the selector with the current colour and white as arguments. ConfirmBarrierColor
        // is the callback that writes the chosen colour back.
        myColour.SelectColour(ConfirmBarrierColor, MapOptions.GetBarrierColour(myBarrierType), Color.white);
    }

    void ConfirmBarrierColor(Color c)
    {
        MapOptions.SetBarrierColour(myBarrierType, c);
    }
}
