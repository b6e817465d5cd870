/*
 * Binds one discovered touch client to a list button, showing its name and IP on two lines, and on
 * Connect shows a short prompt before handing the client to the connection manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetectedTouchClientBtn : MonoBehaviour
{
    private TouchClient myTouchClient;
    public DrasavoText clientNameText;
    public TextButton connectBtn;
    
    public void Initialize(TouchClient c)
    {
        myTouchClient = c;
        clientNameText.Text = c.Name + "\n" + c.IPAddress;
        
    }

    /// <summary>
    /// Initialize must run first, because this reads the stored client.
    /// </summary>
    public void Connect()
    {
        PromptManager.TempPrompt("Connecting to touch client: " + myTouchClient.Name, 1.5f);
        TouchClientConnectionManager.ConnectToTouchClient(myTouchClient);
    }

    public void SetConnectedColour()
    {

    }

}
