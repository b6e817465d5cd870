/*
 * A button hook that opens the new-map menu, the same call CreateNewMap makes in MapBrowserWindow.
 */
using UnityEngine;

public class NewMapBtn : MonoBehaviour
{
    public void OpenNewMapPanel()
    {
        CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapsNewMap);
    }
}
