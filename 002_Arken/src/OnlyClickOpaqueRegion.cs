using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ensures that only the parts of panels that have the UI sprite are clickable. If you click an area on a panel that doesn't have the UI pixel behind it, it will click on what is behind that.
/// </summary>
public class OnlyClickOpaqueRegion : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        // Pixels with alpha below 0.5 fail the hit test, so clicks pass through them; the sprite
        // texture must be readable for this to work.
        GetComponent<Image>().alphaHitTestMinimumThreshold = .5f;
    }
}
