using UnityEngine;


/// <summary>
/// Scales only the panel width with the UI size and leaves the height to other code.
/// </summary>
public class ResizeablePanel : MonoBehaviour
{
    // for panels which are normally fixed width, but we want to dynamically set the height and possibly
    float startWidth = -1;

    void Start()
    {        
        // -1 marks the width as unrecorded; Start and OnEnable both check it, whichever runs
        // first.
        if(startWidth == -1)
        {
            startWidth = GetComponent<RectTransform>().sizeDelta.x;
        }

        UISettings.OnUISizeChanged += SizeChanged;
    }

    private void OnEnable()
    {
        if (startWidth == -1)
        {
            startWidth = GetComponent<RectTransform>().sizeDelta.x;
        }

        SizeChanged(UISettings.UIPercentage);
    }

    void SizeChanged(float percentage)
    {
        GetComponent<RectTransform>().sizeDelta = new Vector2(startWidth * percentage, GetComponent<RectTransform>().sizeDelta.y);
    }

    private void OnDestroy()
    {
        UISettings.OnUISizeChanged -= SizeChanged;
    }
}
