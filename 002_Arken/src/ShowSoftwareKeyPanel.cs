/*
 * Shows the key panel and destroys its own GameObject, so it can run only once.
 */
using UnityEngine;

public class ShowSoftwareKeyPanel : MonoBehaviour
{

    public GameObject softwareKeyPanel;

    public void ShowKeyPanel()
    {
        softwareKeyPanel.SetActive(true);
        Destroy(gameObject);
    }
}
