/*
 * Draws a short pointer beside this UI element and a line from it to the map object the player
 * camera follows, and removes both when hover ends or the component is disabled. RemoveLines runs
 * first in Hover, so at most one pair exists at a time.
 */
using UnityEngine;

public class PlayerMapFollowPointer : MonoBehaviour
{
    [SerializeField]
    private GameObject hoverLine;

    [SerializeField]
    private GameObject pointerLine;

    public void Hover()
    {
        RemoveLines();

        if (MapManagerUpgrade.CurrentMap.PlayerMapFollowObject == null)
        {
            return;
        }

        DrasavoTilePresetBase objectLocation = MapManagerUpgrade.CurrentMap.PlayerMapFollowObject.TileInfo;

        // The pointer is placed at the element's right edge, half its height down. The offset is
        // scaled by the popunder canvas scale so that it matches the on-screen size.
        hoverLine = Instantiate(Resources.Load("Prefabs/UI/UIPointer"), CanvasManager.PopupCanvas) as GameObject;
        hoverLine.transform.position = transform.position + new Vector3(GetComponent<RectTransform>().sizeDelta.x, -GetComponent<RectTransform>().sizeDelta.y/2) * CanvasManager.PopunderCanvas.localScale.x;

        Vector2 sPoint = hoverLine.transform.position + new Vector3(100, 0, 0) * CanvasManager.PopunderCanvas.localScale.x;
        Vector2 position = MapRaycast.MapToScreen(objectLocation.Position.ToVector2(), CameraManagement.GetCamera(CameraManagement.Cameras.Main));

        pointerLine = Instantiate(Resources.Load("Prefabs/UI/UIPointer"), CanvasManager.PopunderCanvas) as GameObject;
        pointerLine.transform.position = sPoint;
        // The line is made the first sibling so it draws behind everything else on the popunder
        // canvas.
        pointerLine.transform.SetAsFirstSibling();
        // Screen distance is divided by the canvas scale because sizeDelta is in canvas units. For
        // example, start (100,100), target (200,200) and scale 1 give a width of about 141.4 and
        // an angle of 45 degrees.
        pointerLine.GetComponent<RectTransform>().sizeDelta = new Vector2(Vector2.Distance(sPoint, position) / CanvasManager.PopunderCanvas.localScale.x, 5);
        pointerLine.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(position.y - sPoint.y, position.x - sPoint.x) * Mathf.Rad2Deg);
    }

    public void EndHover()
    {
        RemoveLines();
    }

    public void OnDisable()
    {
        RemoveLines();
    }

    private void RemoveLines()
    {
        if (hoverLine != null)
        {
            Destroy(hoverLine);
        }
        if (pointerLine != null)
        {
            Destroy(pointerLine);
        }
    }
}
