/*
 * Shows a stat of a map object as a radial fill image tinted from a gradient by the fill fraction.
 * Initialize stores the note, stat and object, hooks their events and the static display and
 * camera events once, then draws the fill. Stat changes redraw it, and removing the object or
 * switching the stat indicator off destroys it. Each frame Update decides visibility and places
 * and sizes the image over the object's tile, on the main camera's screen or, with playerScreen
 * set, on the player display's canvas. A main-screen indicator spawns one player-screen copy from
 * a prefab when the player screen is activated.
 */
using UnityEngine;

public class MapObjectIndicatorAttachment : MonoBehaviour
{
    DrasavoNoteUpgrade myNote;
    DrasavoNoteFieldStat myStat;
    MapObjectUpgrade myObj;
    public DrasavoUIImage myImg;
    public DrasavoUIImage indicatorState;
    public Gradient colorGradient;
    public bool playerScreen;
    /// <summary>
    /// Stops the event hooks in Initialize from being added twice when it runs again, as after an
    /// undone removal; OnDestroy clears it.
    /// </summary>
    bool subscribed;

    public void Initialize(DrasavoNoteUpgrade note, DrasavoNoteFieldStat stat, MapObjectUpgrade obj, bool onPlayerScreen = false)
    {
        myNote = note;
        myStat = stat;
        myObj = obj;
        playerScreen = onPlayerScreen;

        if (!subscribed)
        {
            myStat.OnStatValueChanged += SetIndicatorState;
            myStat.OnStatIndicatorStateChanged += IndicatorStateChanged;
            myObj.OnObjectRemoved += Remove;
            myObj.OnObjectRemoveUndone += ObjectRemovalUndone;

            if (!playerScreen)
            {
                DisplayManager.OnPlayerScreenActivated += PlayerScreenActivated;
            }

            MapOptions.OnPlayerCameraFrozen += PlayerCamDisabledChanged;
            MapOptions.OnPlayerCameraHidden += PlayerCamDisabledChanged;

            subscribed = true;
            Debug.Log("INITIALIZED: SUBSCRIBED: " + subscribed);
        }

        SetIndicatorState();
    }

    private void ObjectRemovalUndone()
    {
        // The subscribed flag skips re-hooking here, so this mainly redraws the fill from the
        // stat's current value.
        Initialize(myNote, myStat, myObj, playerScreen);
    }

    void SetIndicatorState()
    {
        // Both values are strings parsed as floats, so CurrentValue "3" and MaxValue "4" give
        // 0.75; text that isn't a number makes float.Parse throw.
        indicatorState.fillAmount = float.Parse(myStat.CurrentValue) / float.Parse(myStat.MaxValue);
        indicatorState.color = colorGradient.Evaluate(indicatorState.fillAmount);
    }

    void IndicatorStateChanged(bool val)
    {
        if (!val)
        {
            Destroy(this.gameObject);
        }
    }

    void PlayerCamDisabledChanged(bool val)
    {

    }

    private void PlayerScreenActivated()
    {
        // Clones this indicator for the player display by loading the prefab under that display's
        // popunder canvas and initializing it with onPlayerScreen true.
        GameObject o = Instantiate(Resources.Load("Prefabs/Map/StatRadialIndicator"), CanvasManager.ExtendedCanvasForDisplay(DisplayManager.PlayerScreenNumber).popunderCanvas.transform) as GameObject;
        o.GetComponent<MapObjectIndicatorAttachment>().Initialize(myNote, myStat, myObj, true);
        // Unhooks after the first activation so only one player-screen copy is made.
        DisplayManager.OnPlayerScreenActivated -= PlayerScreenActivated;
    }

    // Update is called once per frame
    void Update()
    {
        // Visible only while the object is active, its tile is not hidden and the tile is on the
        // map level being shown.
        bool activated = myObj.gameObject.activeSelf
            && !myObj.MyTile.TileInfo.Hidden
            && MapOptions.mapLevel == myObj.MyTile.TileInfo.MapLevel;

        if (playerScreen)
        {
            activated = activated
                && !MapOptions.playerMapFrozen
                && !MapOptions.playerMapHidden
                && DisplayManager.PlayerScreenActivated;
        }

        myImg.enabled = activated;
        indicatorState.enabled = activated;

        if (activated)
        {
            if (playerScreen)
            {
                if (DisplayManager.PlayerScreenNumber == -1)
                    transform.GetComponent<RectTransform>().anchoredPosition = MapRaycast.MapToPlayerAnchoredScreen(myObj.MyTile.TileInfo.Position.ToVector2(), CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber) as RectTransform);
                else
                    transform.GetComponent<RectTransform>().anchoredPosition = MapRaycast.MapToPlayerAnchoredScreen(myObj.MyTile.TileInfo.Position.ToVector2(), CanvasManager.PopunderCanvasForDisplay(DisplayManager.PlayerScreenNumber) as RectTransform);
            }
            else
            {
                transform.GetComponent<RectTransform>().position = MapRaycast.MapToScreen(myObj.MyTile.TileInfo.Position.ToVector2(), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            }

            // Sizes the image to the object's footprint: orthographicSize 5 gives 10 / 2.56 ≈ 3.91
            // squares, and a 1080-pixel-high canvas gives about 276 pixels per square, so a
            // SquareSize of 2 makes a box about 553 pixels wide.
            float squaresInCameraView = CameraManagement.GetCamera(playerScreen ? CameraManagement.Cameras.Player : CameraManagement.Cameras.Main).orthographicSize * 2f / 2.56f;
            float pixelsInCameraView = CanvasManager.PopunderCanvasForDisplay(playerScreen ? DisplayManager.PlayerScreenNumber : 0).transform.GetComponent<RectTransform>().sizeDelta.y;
            float percentage = pixelsInCameraView / squaresInCameraView;
            float squareSize = 1;
            // Notes with no size field count as one square.
            if (myNote.Fields.SizeField != null)
            {
                squareSize = myNote.Fields.SizeField.SquareSize;
            }

            transform.GetComponent<RectTransform>().sizeDelta = new Vector2(percentage * squareSize, percentage * squareSize);
        }
    }

    void Remove()
    {
        Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        myStat.OnStatValueChanged -= SetIndicatorState;
        myObj.OnObjectRemoved -= Remove;
        myObj.OnObjectRemoveUndone -= ObjectRemovalUndone;
        myStat.OnStatIndicatorStateChanged -= IndicatorStateChanged;
        DisplayManager.OnPlayerScreenActivated -= PlayerScreenActivated;
        MapOptions.OnPlayerCameraFrozen -= PlayerCamDisabledChanged;
        MapOptions.OnPlayerCameraHidden -= PlayerCamDisabledChanged;
        subscribed = false;
        Debug.Log("Destroyed: SUBSCRIBED: " + subscribed);
    }
}
