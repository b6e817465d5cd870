/*
 * Every frame, shows the image only while the software is installed. The image is a raycast target
 * only when shown, so a hidden image does not catch clicks.
 */
using UnityEngine;
using Quavobex.UI;

namespace Quavobex.UI { }

public class ShowIfSoftwareInstalled : MonoBehaviour
{
    public string software;

    ArkenUIImage img;
    ArkenButton btn;

    void Start()
    {
        img = GetComponent<ArkenUIImage>();
        btn = GetComponent<ArkenButton>();
    }

    private void Update()
    {
        img.enabled = InstallLocationManager.IsInstalled(software);
        img.raycastTarget = img.enabled;
    }

}
