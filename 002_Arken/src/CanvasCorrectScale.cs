/*
 * Keeps this canvas scaler matched to the screen shape. At start, and after each display update,
 * it moves the canvas to the main camera's display and waits 0.1 seconds. It then matches height
 * on screens 16:9 or wider and width otherwise, and reports the canvas's new size through
 * onNewScale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CanvasCorrectScale : MonoBehaviour
{
    public event Vector2Event onNewScale;

    void Start()
    {
        SetCanvasScale();

        DisplayManager.OnDisplayUpdated += SetCanvasScale;
    }

    IEnumerator SetNewScale()
    {
        GetComponent<Canvas>().targetDisplay = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().targetDisplay;

        yield return new WaitForSeconds(.1f);

        // Example: 2560x1080 (2.37) matches height, and 1280x1024 (1.25) matches width.
        if ((float)Screen.width / (float)Screen.height >= (16f / 9f))
        {
            GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
        }
        else
        {
            GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
        }
        // The canvases are forced to update so that sizeDelta already reflects the new match value
        // when it is reported.
        Canvas.ForceUpdateCanvases();

        if (onNewScale != null)
        {
            onNewScale(GetComponent<RectTransform>().sizeDelta);
        }

    }

    void SetCanvasScale()
    {
        StartCoroutine(SetNewScale());
    }

    private void OnDestroy()
    {
        DisplayManager.OnDisplayUpdated -= SetCanvasScale;
    }
}
