/*
 * Base class for on-screen measurement graphics. It keeps the measured endpoints in map space,
 * converts them to canvas positions for either the main screen or the player screen, and places a
 * coloured text label beside them. Tools created while MeasurementPanel.persistent is set redraw
 * on every update from their stored map points. They are also removed when the map is cleared or,
 * for player-screen copies, when the player screen is deactivated. A main-screen tool can be
 * linked to a player-screen twin that it moves and removes along with itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MeasurementTool : MonoBehaviour
{
    public Transform textPoint;

    /// <summary>
    /// Created the first time SetText runs, as a sibling of this object rather than a child, so
    /// OnDestroy destroys it separately.
    /// </summary>
    protected DrasavoText measurementText;
    /// <summary>
    /// Assigned at the end of SetMeasurement, so subclasses use it only after calling the base
    /// method.
    /// </summary>
    protected RectTransform t;

    /// <summary>
    /// Map-space endpoints. The screen versions below are recomputed from these each time
    /// SetMeasurement runs.
    /// </summary>
    protected Vector2 startPoint;
    protected Vector2 endPoint;
    protected Vector2 startPointScreen;
    protected Vector2 endPointScreen;

    protected bool isPlayer;
    private MeasurementTool playerTwin;

    protected string myText;
    protected Color myColor;

    public GameObject clearMeasurementBtn;
    public GameObject moveMeasurementBtn;

    /// <summary>
    /// Captured in SetPersistent and used to scale the label offset when the graphic's width
    /// changes.
    /// </summary>
    protected float initialWidth;
    protected Vector2 measurementTextPosition;

    private DrasavoUIImage myImg;

    private bool _persistent;

    private Vector2 prevMovePos;

    /// <summary>
    /// MeasurementPanel.persistent is read here, at creation. Only tools created while it is set
    /// subscribe to updates, map clearing and player-screen deactivation. Every tool listens for
    /// remove-all.
    /// </summary>
    protected void Awake()
    {
        myImg = GetComponent<DrasavoUIImage>();
        MeasurementPanel.OnRemoveAllMeasurement += RemoveMeasurement;
        if (MeasurementPanel.persistent)
        {
            EverythingManager.OnUpdate += ManualUpdate;
            MapManagerUpgrade.OnMapCleared += RemoveMeasurement;
            DisplayManager.OnPlayerScreenDeactivated += RemoveMeasurementOnPlayerScreenDeactivated;
        }
    }

    public virtual void SetMeasurement(Vector2 start, Vector2 end, string text, bool player, Color c)
    {
        isPlayer = player;
        myText = text;
        startPoint = start;
        endPoint = end;
        myColor = c;
        myImg.color = c;
        // The label is placed before the screen points are computed. It uses the map-space start
        // and end, plus the mouse or the stored offset.
        SetText(start, end, text);

        if (isPlayer)
        {
            startPointScreen = MapRaycast.MapToPlayerAnchoredScreen(start, CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber) as RectTransform);
            endPointScreen = MapRaycast.MapToPlayerAnchoredScreen(end, CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber) as RectTransform);
        }
        else
        {
            // MapToScreen gives pixels, and dividing by the canvas scale converts them to canvas
            // units. For example, a pixel x of 400 on a canvas scaled by 2 gives 200.
            startPointScreen = MapRaycast.MapToScreen(start, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) / CanvasManager.PopunderCanvasForDisplay(0).transform.localScale.x;
            endPointScreen = MapRaycast.MapToScreen(end, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) / CanvasManager.PopunderCanvasForDisplay(0).transform.localScale.x;
        }

        t = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Positions the label's anchor point. A non-persistent main-screen tool follows the mouse, 20
    /// units below it. A persistent tool scales its saved offset by current width over initial
    /// width: an offset of (10, −20) with the width grown from 100 to 150 becomes (15, −30). A
    /// non-persistent player tool keeps its point unchanged.
    /// </summary>
    protected virtual void SetText(Vector2 start, Vector2 end, string text)
    {
        if (!_persistent && !isPlayer)
        {
            textPoint.transform.position = InputManager.MousePosition + new Vector3(0,-20,0);
        }
        else if (_persistent)
        {
            textPoint.GetComponent<RectTransform>().anchoredPosition = measurementTextPosition * (GetComponent<RectTransform>().rect.width / initialWidth);
        }

        if (measurementText == null)
        {
            GameObject marker = Instantiate(GameObjectReference.instance.drasavoText, transform.parent);
            measurementText = marker.GetComponent<DrasavoText>();
        }

        // When the measurement runs rightward, the label hangs from its top-left corner and is
        // left-aligned. Otherwise it hangs from its top-right corner and is right-aligned, which
        // keeps the text on the side away from the line.
        if (end.x - start.x > 0f)
        {
            measurementText.GetComponent<RectTransform>().pivot = new Vector2(0f,1f);
            measurementText.alignment = TextAlignmentOptions.BaselineLeft;
        }
        else
        {
            measurementText.GetComponent<RectTransform>().pivot = new Vector2(1f,1f);
            measurementText.alignment = TextAlignmentOptions.BaselineRight;
        }

        measurementText.transform.position = textPoint.transform.position;
        measurementText.Text = text;
        measurementText.ignoreUIColours = true;
        measurementText.color = myColor;
        measurementText.selectedTextSize = 2;
    }

    /// <summary>
    /// Redraws from the stored map points, so the graphic follows camera and map changes each
    /// update.
    /// </summary>
    private void ManualUpdate()
    {
        SetMeasurement(startPoint,endPoint,myText,isPlayer,myColor);
    }

    /// <summary>
    /// Destroy takes effect after the current frame, so the twin removal and list cleanup below
    /// still run.
    /// </summary>
    public void RemoveMeasurement()
    {
        Destroy(gameObject);
        if (playerTwin != null)
        {
            playerTwin.RemoveMeasurement();
        }
        if (_persistent)
        {
            MeasurementPanel.PersistentMeasurements.Remove(gameObject);
            MeasurementPanel.PersistentMeasurementCountChanged();
        }
    }

    private void RemoveMeasurementOnPlayerScreenDeactivated()
    {
        if(isPlayer)
        {
            RemoveMeasurement();
        }
    }

    public void SetPlayerTwin(MeasurementTool t)
    {
        playerTwin = t;
    }

    /// <summary>
    /// Records the current width and label offset as the baseline for later scaling, and registers
    /// the tool in the persistent list. When showX is set, the label must already exist, so this
    /// must follow SetMeasurement. The clear and move buttons are re-parented under the label, and
    /// the label under textPoint, so all of them move together.
    /// </summary>
    public void SetPersistent(bool showX)
    {
        _persistent = true;
        initialWidth = GetComponent<RectTransform>().rect.width;
        measurementTextPosition = textPoint.GetComponent<RectTransform>().anchoredPosition;

        if (showX)
        {
            clearMeasurementBtn.GetComponent<RectTransform>().parent = measurementText.transform;
            clearMeasurementBtn.GetComponent<RectTransform>().pivot = new Vector2(0,0.5f);
            clearMeasurementBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
            clearMeasurementBtn.transform.eulerAngles = new Vector3(0,0,0);
            clearMeasurementBtn.SetActive(true);

            moveMeasurementBtn.GetComponent<RectTransform>().parent = measurementText.transform;
            moveMeasurementBtn.GetComponent<RectTransform>().pivot = new Vector2(0,0.5f);
            moveMeasurementBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,-90);
            moveMeasurementBtn.transform.eulerAngles = new Vector3(0,0,0);
            moveMeasurementBtn.SetActive(true);

            measurementText.transform.SetParent(textPoint.transform);
        }

        if (_persistent)
        {
            MeasurementPanel.PersistentMeasurements.Add(gameObject);
            MeasurementPanel.PersistentMeasurementCountChanged();
        }
    }

    /// <summary>
    /// Must run before MoveTool, which moves by the distance from the world point recorded here.
    /// </summary>
    public void StartMove()
    {
        prevMovePos = MapRaycast.ScreenToWorldPoint(InputManager.MousePosition,CameraManagement.GetCamera(CameraManagement.Cameras.Main));
        Debug.Log("Starting move: " + prevMovePos.ToString());
    }

    /// <summary>
    /// Shifts both endpoints by the same world-space step, so length and direction are kept. For
    /// example, a previous point (2, 3) and a new point (5, 3) move both ends by (3, 0). With
    /// snapping on, the new point is snapped first. The graphics redraw only when SetMeasurement
    /// runs again, as ManualUpdate does for persistent tools.
    /// </summary>
    public void MoveTool()
    {
        Vector2 newPos = MapRaycast.ScreenToWorldPoint(InputManager.MousePosition,CameraManagement.GetCamera(CameraManagement.Cameras.Main));

        if (MapOptions.SnapToGrid)
        {
            newPos = UIUtilities.MousePointToGridCustomCorner(newPos, MapOptions.gridSnappingPoints);
        }
        
        startPoint +=  (newPos - prevMovePos);
        endPoint += (newPos - prevMovePos);
        prevMovePos = newPos;

        if (playerTwin != null)
        {
            playerTwin.startPoint = startPoint;
            playerTwin.endPoint = endPoint;
        }
    }

    /// <summary>
    /// Removes every handler whether or not it was added, since removing an absent delegate has no
    /// effect. The separately parented label is destroyed as well.
    /// </summary>
    private void OnDestroy()
    {
        MeasurementPanel.OnRemoveAllMeasurement -= RemoveMeasurement;
        EverythingManager.OnUpdate -= ManualUpdate;
        MapManagerUpgrade.OnMapCleared -= RemoveMeasurement;
        DisplayManager.OnPlayerScreenDeactivated -= RemoveMeasurementOnPlayerScreenDeactivated;
        Destroy(measurementText.gameObject);
    }
}
