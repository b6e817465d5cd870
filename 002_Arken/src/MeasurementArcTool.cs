/*
 * Draws an arc-shaped measurement: a radially filled image centred on the start point, whose
 * radius is the on-screen distance to the end point. Two edge lines border it. The arc's width in
 * degrees comes from MeasurementPanel the first time it is drawn, and the shape is centred on the
 * direction from start to end.
 */
using UnityEngine;
using UnityEngine.UI;

public class MeasurementArcTool : MeasurementTool
{
    /// <summary>
    /// −1 means "not yet read". The panel's arc size is copied once and then kept, so later panel
    /// changes do not alter an arc that already exists.
    /// </summary>
    private float arcSize = -1f;

    public RectTransform line1;
    public RectTransform line2;

    public override void SetMeasurement(Vector2 start, Vector2 end, string text, bool player, Color c)
    {
        base.SetMeasurement(start, end, text, player, c);

        if (arcSize == -1f)
        {
            arcSize = MeasurementPanel.arcSize;
        }

        float actualRadius = Vector2.Distance(startPointScreen,endPointScreen);
        // Sized to the diameter, so the image spans the full circle around the start point.
        t.sizeDelta = new Vector2(actualRadius*2,actualRadius*2);
        t.anchoredPosition = startPointScreen;
        if (isPlayer)
        {
            t.anchoredPosition += CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber).GetComponent<RectTransform>().sizeDelta/2f;
        }
        t.eulerAngles = new Vector3(0f,0f,(Vector2.SignedAngle(Vector2.up,endPointScreen-startPointScreen) + 90f) + arcSize/2f);
        
        
        if (isPlayer)
        {
            // On the player screen the map's rotation is subtracted, so the arc turns with the
            // displayed map.
            t.eulerAngles -= new Vector3(0f,0f,MapManagerUpgrade.CurrentMap.MapRotation);
        }

        t.GetComponent<DrasavoUIImage>().fillAmount = (arcSize/360f);

        line1.sizeDelta = new Vector2(actualRadius,5f);
        line1.GetComponent<DrasavoUIImage>().color = c;
        line2.sizeDelta = new Vector2(actualRadius,5f);
        line2.GetComponent<DrasavoUIImage>().color = c;
        line2.eulerAngles = new Vector3(0f,0f,(Vector2.SignedAngle(Vector2.up,endPointScreen-startPointScreen) + 90f) - arcSize/2f);

        if (isPlayer)
        {
            line2.eulerAngles -= new Vector3(0f,0f,MapManagerUpgrade.CurrentMap.MapRotation);
        }

        if (arcSize > 359f)
        {
            line2.eulerAngles += new Vector3(0f,0f,180f);
        }
    }

}
