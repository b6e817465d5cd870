/*
 * Requests library content of the configured type each time the object is enabled.
 */
using UnityEngine;

public class LoadContentWhenOpened : MonoBehaviour
{
    public string contentType;
    private void OnEnable()
    {
        DrasavoLibraryUpgrade.GetContentForType(contentType);
    }
}
