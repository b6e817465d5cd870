/*
 * Every frame, fetches the number of available updates, shows it, and sets the tooltip text. Zero
 * gives "No updates available", and 3 gives "3 updates available!".
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Quavobex.UI;

public class NotificationsButton : MonoBehaviour
{
    public TooltipTextObject myTextObject;
    public TextMeshProUGUI myNumberText;

    void Update()
    {
        var avail = UpdateManager.NoOfAvailableUpdates();
        myNumberText.text = avail.ToString();

        if(avail == 0)
        {
            myTextObject.highlightText = "No updates available";
        }
        else
        {
            myTextObject.highlightText = avail.ToString() + " updates available!";
        }
    }
}
