/*
 * Sizes this RectTransform to the largest box with the given aspectRatio that fits inside the
 * parent rect. It recomputes at start and on every display update.
 */
using UnityEngine;

public class ForceAspectRatio : MonoBehaviour
{
    public float aspectRatio;
    public RectTransform parentTransform;

    void Start()
    {
        DisplayManager.OnDisplayUpdated += DisplayUpdated;
        DisplayUpdated();
    }

    void OnDestroy()
    {
        DisplayManager.OnDisplayUpdated -= DisplayUpdated;
    }

    public void DisplayUpdated()
    {
        
        Debug.Log((parentTransform.rect.width / parentTransform.rect.height) + " - " + parentTransform.rect.width + " - " + parentTransform.rect.height);

        // Example: with a ratio of 1.78, a 1000x400 parent (2.5) is wider, so the box becomes
        // 711x400, while a 400x400 parent gives 400x225.
        if (parentTransform.rect.width / parentTransform.rect.height > aspectRatio)
        {
            transform.GetComponent<RectTransform>().sizeDelta = new Vector2(parentTransform.rect.height * aspectRatio, parentTransform.rect.height);
        }
        else
        {
            transform.GetComponent<RectTransform>().sizeDelta = new Vector2(parentTransform.rect.width, parentTransform.rect.width / aspectRatio);
        }
    }
}
