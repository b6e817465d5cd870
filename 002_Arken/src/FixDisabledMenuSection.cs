using UnityEngine;

//Fixes an issue with canvases not instantiating in the right order because our main canvas is disabled on Awake
public class FixDisabledMenuSection : MonoBehaviour
{
    public GameObject menuCanvas;
    public GameObject playerCanvas;

    private void Awake()
    {
        // Only activates the canvases; it never deactivates them.
        if (!menuCanvas.activeSelf)
        {
            menuCanvas.SetActive(true);
        }

        if(!playerCanvas.activeSelf)
        {
            playerCanvas.SetActive(true);
        }
    }
}
