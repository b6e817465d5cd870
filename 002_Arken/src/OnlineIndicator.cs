/*
 * Shows network status through a colored image, tooltip text and an offline section, updated by
 * NetworkTest's connectivity event.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class OnlineIndicator : MonoBehaviour{
    public DrasavoUIImage image;
    public GameObject offlineSection;
    public DrasavoText offlineText;

    void Start()
    {
        // Applies a result that arrived before Start, since subscribing only catches later tests.
        if(NetworkTest._testedConnection){
            NetworkChecked(NetworkTest.connected);
        }
        NetworkTest.OnNetworkConnectivity += NetworkChecked;
    }

    void OnDestroy()
    {
        // Unsubscribes so the static event no longer calls into a destroyed object.
        NetworkTest.OnNetworkConnectivity -= NetworkChecked;
    }


    void NetworkChecked(bool online){
        if(online){
            image.color = new Color32(38, 141, 79, 255);
            GetComponent<TooltipTextObject>().highlightText = "ONLINE";
            offlineSection.SetActive(false);
        }
        else{
            image.color = new Color32(200, 31, 16, 255);
            GetComponent<TooltipTextObject>().highlightText = "OFFLINE";
            offlineText.Text = "OFFLINE";
            offlineText.color = UISettings.DrasavoRed;
            offlineSection.SetActive(true);
        }
    }

    /// <summary>
    /// Shows a connecting state until the next connectivity event calls NetworkChecked and replaces
    /// it.
    /// </summary>
    public void RefreshNetwork(){
        NetworkTest.RefreshNetworkTest();
        offlineText.Text = "CONNECTING";
        offlineText.color = UISettings.DrasavoYellow;
    }
}
