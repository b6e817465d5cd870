/*
 * Fills a bar in proportion to progress. Its width is scaled from the width it had when Initialize
 * ran, and an optional status text can be shown. Initialize must be called before any progress
 * call, because it captures startWidth and the object total.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadBar : MonoBehaviour
{
    private float startWidth;
    public RectTransform bar;
    private int noOfObjectsTotal;
    private int processedObjects;
    private bool destroyAt100 = true;
    private bool destroyed;

    public TextMeshProUGUI statusText;

    public void Initialize(int objCount, bool destroySelf = true)
    {
        // The current width is taken as 100%, so the bar must be at full width when Initialize is
        // called.
        startWidth = bar.rect.width;
        noOfObjectsTotal = objCount;
        processedObjects = 0;

        destroyAt100 = destroySelf;
    }

    public void SetStatusText(string text)
    {
        statusText.text = text;
    }

    /// <summary>
    /// Only a value of exactly 1 triggers self-destruction when destroyAt100 is set. Any other
    /// value scales the bar; for example, with startWidth 200 a value of 0.25 gives a width of 50.
    /// </summary>
    public void SetPercentage(float percentage)
    {
        if(percentage == 1)
        {
            if (destroyAt100)
            {
                destroyed = true;
                DestroySelf();
            }
        }

        if (!destroyed)
        {
            bar.sizeDelta = new Vector2(startWidth * percentage, bar.sizeDelta.y);
        }
    }

    public void AddProcessedObject(int count = 1)
    {
        processedObjects += count;
        SetPercentage((float)processedObjects / (float)noOfObjectsTotal);
    }

    public void AddToObjTotal(int count)
    {
        noOfObjectsTotal += count;
        // Raising the total lowers the fraction, so the bar can shrink. For example, 5 of 10
        // processed is 0.5, and adding 10 more gives 5 of 20, which is 0.25.
        SetPercentage((float)processedObjects / (float)noOfObjectsTotal);
    }

    void DestroySelf()
    {
        try
        {
            Destroy(gameObject);
        }
        catch
        {

        }
    }

    private void OnDestroy()
    {
        // The flag is also set when the object is destroyed by other means, so later progress
        // calls stop resizing a bar that no longer exists.
        destroyed = true;
    }
}
