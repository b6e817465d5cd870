/*
 * Draws a straight measurement bar from the start point to the end point at 80% opacity. Its width
 * is the on-screen distance between the points, and it is rotated to face the end point. On the
 * player screen it is offset by half the canvas size and turned with the map's rotation.
 */
using UnityEngine;
using UnityEngine.UI;

public class MeasurementToolStraight : MeasurementTool
{
    public override void SetMeasurement(Vector2 start, Vector2 end, string text, bool player, Color c)
    {
        c = new Color(c.r,c.g,c.b,0.8f);

        base.SetMeasurement(start,end,text,player,c);

        t.sizeDelta = new Vector2(Vector2.Distance(startPointScreen,endPointScreen),t.sizeDelta.y);
        if (isPlayer == false)
        {
            t.anchoredPosition = startPointScreen;
        }
        else if (CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber) != null)
        {
            // Adds half the player canvas's size to the anchored position, and is skipped if no
            // canvas exists for the player screen.
            t.anchoredPosition = startPointScreen + CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber).GetComponent<RectTransform>().sizeDelta/2f;
        }
        t.eulerAngles = new Vector3(0f,0f,90f+Vector2.SignedAngle(Vector2.up,endPointScreen-startPointScreen));
        if (isPlayer)
        {
            t.eulerAngles -= new Vector3(0f,0f,MapManagerUpgrade.CurrentMap.MapRotation);
        }
    }
}
