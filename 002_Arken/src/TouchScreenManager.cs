/*
 * Receives touch positions from a connected touch client over OSC and mirrors them as a pool of
 * marker objects on the map. The markers can reveal fog and drag tokens. GetFogPosition turns each
 * "index|x|y" message from player-camera viewport coordinates into world space, shows
 * touchObjects[index] and records the index in activeTouchPoints. ManualUpdate runs per frame only
 * while a client is connected; it counts frames a shown point has gone without messages, hides it
 * past framesBeforeRemoval, and then empties activeTouchPoints. ManualFixedUpdate attaches held
 * points to nearby controllable note tokens and moves those tokens toward the point, checking the
 * path for blocking tiles.
 */
using System;
using System.Collections.Generic;
using FoW;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using extOSC;
using System.Linq;

public class TouchScreenManager : MonoBehaviour
{
    public static TouchScreenManager instance;

    public GameObject touchScreenWidget;
    public List<GameObject> touchObjects;

    /// <summary>
    /// Indices that received a message since the last ManualUpdate; replaced with an empty list
    /// every frame.
    /// </summary>
    private List<int> activeTouchPoints;
    /// <summary>
    /// Indices currently shown and treated as held; only these can pick up tokens.
    /// </summary>
    private List<int> currentTouchPoints;
    /// <summary>
    /// Last world position used for marker rotation, per index; Vector2.zero means none recorded
    /// yet.
    /// </summary>
    private Dictionary<int, Vector2> prevTouchPosition;

    /// <summary>
    /// Maps a point index to the number of frames it has been shown without receiving a message.
    /// </summary>
    private Dictionary<int, int> removePoints;

    /// <summary>
    /// The activeTouchPoints count from the previous frame, so fog refreshes one more time on the
    /// frame the count changes.
    /// </summary>
    private int prevFogCount = 0;
    public int framesBeforeRemoval;

    public bool touchScreenActive = false;

    public bool flipX;
    public bool flipY;
    public bool flip90;

    public bool receiveTouchInput = true;

    public bool touchPointsVisible;
    public bool touchPointsRevealFog;
    public bool playersSeeTouchPoints;

    /// <summary>
    /// Measured in map squares; SetVisionRadius converts it at 2.56 world units per square.
    /// </summary>
    public float visionRadiusSquares = 6f;
    public int visionFOV = 360;
    /// <summary>
    /// Indices at or above this value are dropped in GetFogPosition.
    /// </summary>
    public float maxTouchPoints = 100f;

    public bool touchActiveWhenPlayerScreenMoving = false;
    public float touchPointSize = 1;

    /// <summary>
    /// Maps a touch index to the token it drags on its own.
    /// </summary>
    private Dictionary<int, MapObjectUpgrade> touchedControllableTokens;
    /// <summary>
    /// Maps a touch index to the token whose whole tile group moves with it.
    /// </summary>
    private Dictionary<int, MapObjectUpgrade> touchedControllableTokensGroup;

    /// <summary>
    /// Counts frames since the player view moved and stops at 5. Below 5, touch input is ignored
    /// unless touchActiveWhenPlayerScreenMoving is set.
    /// </summary>
    private int framesSincePlayerMapMoved;
    private void Awake()
    {
        instance = this;

        receiveTouchInput = ConfigFileManager.GetVariable("TouchReceiveInput", true);
        flipX = ConfigFileManager.GetVariable("TouchFlipX", false);
        flipY = ConfigFileManager.GetVariable("TouchFlipY", false);
        flip90 = ConfigFileManager.GetVariable("TouchFlip90", false);
        visionRadiusSquares = ConfigFileManager.GetVariable("TouchVisionRadius", 6f);
        visionFOV = ConfigFileManager.GetVariable("TouchScreenFOV", 360);
        maxTouchPoints = ConfigFileManager.GetVariable("MaxTouchPoints", 100);
        playersSeeTouchPoints = ConfigFileManager.GetVariable("PlayersSeeTouchPoints", true);
        framesBeforeRemoval = ConfigFileManager.GetVariable("TouchFramesBeforeRemoval", 10);
        touchActiveWhenPlayerScreenMoving = ConfigFileManager.GetVariable("TouchActiveWhenPlayerScreenMoving", false);

        // These setters apply the value to every marker and also write it back to the config.
        SetTouchPointsVisible(ConfigFileManager.GetVariable("TouchPointsVisible", true));
        SetTouchPointsRevealFog(ConfigFileManager.GetVariable("TouchPointsRevealFog", true));

        SetTouchPointSize(ConfigFileManager.GetVariable("TouchPointSize", 1f));

        prevTouchPosition = new Dictionary<int, Vector2>();

        touchedControllableTokens = new Dictionary<int, MapObjectUpgrade>();
        touchedControllableTokensGroup = new Dictionary<int, MapObjectUpgrade>();

        currentTouchPoints = new List<int>();

        // Keys 0 to 99 are preloaded so the prevTouchPosition indexer in GetFogPosition finds an
        // entry for those indices.
        for (int i = 0; i < 100; i++)
        {
            prevTouchPosition.Add(i, Vector2.zero);
        }

        // The update loops and hotkeys are hooked in only once a client connects.
        TouchClientConnectionManager.OnTouchClientConnected += TouchClientConnected;
        TouchClientConnectionManager.OnTouchClientDisconnected += TouchClientDisconnected;
    }

    private void Start()
    {
        activeTouchPoints = new List<int>();

        removePoints = new Dictionary<int, int>();

        // Every OSC message on this address goes to GetFogPosition.
        OSCReceiver.instance.Bind("/FogOfWarPosition", GetFogPosition);

        for (int i = 0; i < touchObjects.Count; i++)
        {
            // Each marker gets a random colour. Child 0 holds a TextMeshPro label showing the
            // marker's index, drawn on the InGameUI sorting layer.
            touchObjects[i].GetComponent<SpriteRenderer>().color = UnityEngine.Random.ColorHSV();
            touchObjects[i].transform.GetChild(0).GetComponent<Renderer>().sortingLayerName = "InGameUI";
            touchObjects[i].transform.GetChild(0).GetComponent<Renderer>().sortingOrder = 1;
            touchObjects[i].transform.GetChild(0).GetComponent<TextMeshPro>().text = i.ToString();
            // Markers go on the "DMOnly" layer when players should not see them, otherwise on
            // "Default".
            touchObjects[i].layer = LayerMask.NameToLayer(playersSeeTouchPoints ? "Default" : "DMOnly");
            touchObjects[i].transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer(playersSeeTouchPoints ? "Default" : "DMOnly");
        }

        MapManagerUpgrade.OnMapCleared += ClearTokenList;
    }

    private void ClearTokenList()
    {
        // New dictionaries drop every reference to tokens of the cleared map.
        touchedControllableTokens = new Dictionary<int, MapObjectUpgrade>();
        touchedControllableTokensGroup = new Dictionary<int, MapObjectUpgrade>();
    }

    public void SetTouchPointsVisible(bool val)
    {
        touchPointsVisible = val;
        ConfigFileManager.SetConfigVariable("TouchPointsVisible", val);
        for (int i = 0; i < touchObjects.Count; i++)
        {
            // Only the renderer and label are toggled; the objects stay active, so their
            // FogOfWarUnit still runs when enabled.
            touchObjects[i].GetComponent<Renderer>().enabled = touchPointsVisible;
            touchObjects[i].transform.GetChild(0).gameObject.SetActive(touchPointsVisible);
        }
    }

    public void SetTouchPointsRevealFog(bool val)
    {
        touchPointsRevealFog = val;
        ConfigFileManager.SetConfigVariable("TouchPointsRevealFog", val);
        for (int i = 0; i < touchObjects.Count; i++)
        {
            touchObjects[i].GetComponent<FogOfWarUnit>().enabled = touchPointsRevealFog;
        }
    }

    public void SetPlayersSeeTouchPoints(bool val)
    {
        playersSeeTouchPoints = val;
        ConfigFileManager.SetConfigVariable("PlayersSeeTouchPoints", val);
        for (int i = 0; i < touchObjects.Count; i++)
        {
            touchObjects[i].layer = LayerMask.NameToLayer(val ? "Default" : "DMOnly");
            touchObjects[i].transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer(val ? "Default" : "DMOnly");
        }
    }

    public void SetTouchActiveWhilePlayerScreenMoving(bool val)
    {
        touchActiveWhenPlayerScreenMoving = val;
        ConfigFileManager.SetConfigVariable("TouchActiveWhenPlayerScreenMoving", val);
    }

    public void SetFramesBeforeTouchPointRemoval(int val)
    {
        framesBeforeRemoval = val;
        ConfigFileManager.SetConfigVariable("TouchFramesBeforeRemoval", val);
    }

    public void SetTouchPointSize(float val)
    {
        touchPointSize = val;
        for (int i = 0; i < touchObjects.Count; i++)
        {
            touchObjects[i].transform.localScale = Vector3.one * touchPointSize;
        }
        ConfigFileManager.SetConfigVariable("TouchPointSize", val);
    }

    void ProcessHotkeys(string hotkey)
    {
        if (hotkey == "Toggle Touch Client Input")
        {
            receiveTouchInput = !receiveTouchInput;
        }
        else if (hotkey == "Enable Touch Client Input")
        {
            receiveTouchInput = true;
        }
        else if (hotkey == "Disable Touch Client Input")
        {
            receiveTouchInput = false;
        }
    }

    /// <summary>
    /// These subscriptions must match the removals in TouchClientDisconnected exactly, or handlers
    /// would keep running after a disconnect.
    /// </summary>
    private void TouchClientConnected()
    {
        touchScreenActive = true;
        touchScreenWidget.SetActive(true);

        EverythingManager.OnUpdate += ManualUpdate;
        EverythingManager.OnFixedUpdate += ManualFixedUpdate;

        InputManager.OnHotkeyPressed += ProcessHotkeys;

        MapMovement.OnPlayerMapMoved += PlayerMapMoved;
    }

    private void TouchClientDisconnected()
    {
        touchScreenActive = false;
        touchScreenWidget.SetActive(false);

        EverythingManager.OnUpdate -= ManualUpdate;
        EverythingManager.OnFixedUpdate -= ManualFixedUpdate;

        InputManager.OnHotkeyPressed -= ProcessHotkeys;

        MapMovement.OnPlayerMapMoved -= PlayerMapMoved;
    }

    private void ManualUpdate()
    {
        // Fog refreshes every frame while any point is active, and once more when the count drops.
        // For example, going from 2 points to 0 triggers one last refresh.
        if (activeTouchPoints.Count > 0 || activeTouchPoints.Count != prevFogCount)
        {
            FogOfWarOptions.UpdateFog();
        }

        //update points state list stuff
        for (int i = 0; i < touchObjects.Count; i++)
        {
            // The marker is shown but received no message this frame, so its miss count starts or
            // grows.
            if (!activeTouchPoints.Contains(i) && touchObjects[i].activeSelf && touchObjects[i].activeInHierarchy)
            {
                //point is active, but not found in the active points list
                if (!removePoints.ContainsKey(i))
                {
                    removePoints.Add(i, 0);
                }
                removePoints[i]++;
            }
            else if (activeTouchPoints.Contains(i))
            {
                // A message arrived, so the miss count is cleared by removing its key and the
                // point is marked as held.
                touchObjects[i].SetActive(true);
                removePoints.Remove(i);
                if (!currentTouchPoints.Contains(i))
                {
                    currentTouchPoints.Add(i);
                }
            }
        }

        //disable points that have had no activity for framesBeforeRemoval frames
        List<int> keys = new List<int>();
        foreach (int i in removePoints.Keys)
        {
            // The test is strictly greater, so with framesBeforeRemoval at 10 a point is hidden on
            // its 11th silent frame.
            if (removePoints[i] > framesBeforeRemoval)
            {
                keys.Add(i);
            }
        }
        bool disabledTouchPoint = false;
        foreach (int key in keys)
        {
            removePoints.Remove(key);
            touchObjects[key].SetActive(false);
            currentTouchPoints.Remove(key);
            disabledTouchPoint = true;

            // Releasing a point also releases any token it held.
            touchedControllableTokens.Remove(key);
            touchedControllableTokensGroup.Remove(key);
        }
        if (disabledTouchPoint && touchPointsRevealFog)
        {
            FogOfWarOptions.UpdateFog();
        }

        prevFogCount = activeTouchPoints.Count;
        // A fresh list means the next frame only sees indices from new messages.
        activeTouchPoints = new List<int>();

        // The counter stops at 5, the threshold tested in ManualFixedUpdate and GetFogPosition.
        if (framesSincePlayerMapMoved < 5)
        {
            framesSincePlayerMapMoved++;
        }
    }

    private void PlayerMapMoved()
    {
        framesSincePlayerMapMoved = 0;
    }

    private void ManualFixedUpdate()
    {
        // Tokens are not picked up or moved until 5 frames have passed since the player view
        // moved, unless the setting allows it.
        if(!touchActiveWhenPlayerScreenMoving && framesSincePlayerMapMoved < 5)
        {
            return;
        }

        //update controllables
        activeTouchPoints?.Sort();

        List<int> tokensOwnedByInput = new List<int>();
        foreach (int current in currentTouchPoints)
        {
            // Only points that are not already holding a token look for one.
            if (!touchedControllableTokens.ContainsKey(current) && !touchedControllableTokensGroup.ContainsKey(current))
            {
                bool alreadyGrouping = false;

                //don't group if already grouping
                foreach (int group in touchedControllableTokens.Keys)
                {
                    // A free point within 1 unit of a token already held by another point picks
                    // nothing up, so a second finger on the same token does not grab it again.
                    if (Vector2.Distance(touchedControllableTokens[group].transform.position, touchObjects[current].transform.position) < 1f)
                    {
                        alreadyGrouping = true;
                        break;
                    }
                }
                foreach (int group in touchedControllableTokensGroup.Keys)
                {
                    if (Vector2.Distance(touchedControllableTokensGroup[group].transform.position, touchObjects[current].transform.position) < 1f)
                    {
                        alreadyGrouping = true;
                        break;
                    }
                }

                //check for tokens
                if (!alreadyGrouping)
                {
                    // The search covers a 0.64 radius around the point. Only content-link tiles of
                    // type "note" (in any case) qualify, and only when their note has a
                    // controllable field with touch control on.
                    Collider2D[] tokens = Physics2D.OverlapCircleAll(touchObjects[current].transform.position, .64f);
                    foreach (Collider2D token in tokens)
                    {
                        MapObjectUpgrade tokenMapObject = token.gameObject.GetComponent<MapObjectUpgrade>();
                        if (tokenMapObject != null && tokenMapObject.MyTile.TileInfo is DrasavoTilePresetContentLink contentLink)
                        {
                            if (contentLink.ContentType.ToLower() != "note")
                            {
                                continue;
                            }

                            // The note is found by the link's content path with its extension
                            // replaced by ".rwnote".
                            ContentItem contentItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(contentLink.ContentPath, ".rwnote"));
                            if (contentItem == null)
                            {
                                continue;
                            }
                            DrasavoNoteUpgrade note = contentItem.As<DrasavoNoteUpgrade>();
                            if (note.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldControllable)) && note.Fields.ControllableField.TouchControl)
                            {
                                //found a token, add it to the controllable list
                                if (note.Fields.ControllableField.ControlGrouped)
                                {
                                    touchedControllableTokensGroup.Add(current, tokenMapObject);
                                }
                                else
                                {
                                    touchedControllableTokens.Add(current, tokenMapObject);
                                }
                                // The index is recorded so the token moves this tick even if it is
                                // already within 0.32 of the point. The break means one point
                                // takes only the first matching token.
                                tokensOwnedByInput.Add(current);
                                break;
                            }
                        }
                    }
                }
            }
        }

        //remove controllables outside of radius
        List<int> tokensForRemoval = new List<int>();
        foreach (int controlled in touchedControllableTokens.Keys)
        {
            // Ungrouped tokens that fall more than 7.68 units (3 squares at 2.56) behind their
            // point are released; grouped tokens are not checked here.
            if (Vector3.Distance(touchedControllableTokens[controlled].transform.position, touchObjects[controlled].transform.position) > 7.68f)
            {
                tokensForRemoval.Add(controlled);
            }
        }
        foreach (int removal in tokensForRemoval)
        {
            touchedControllableTokens.Remove(removal);
        }

        ProcessUngroupedContent(tokensOwnedByInput);
        ProcessGroupedContent(tokensOwnedByInput);
    }

    /// <summary>
    /// Each held token faces the point's z rotation. When it is more than 0.32 from the point, or
    /// was just picked up, and MoveTest finds no blocker, it moves 75% of the way to the point. For
    /// example, a token at (0,0) with the point at (4,0) moves to (3,0).
    /// </summary>
    private void ProcessUngroupedContent(List<int> newPoints)
    {
        //move controllables
        foreach (int controlled in touchedControllableTokens.Keys)
        {
            if (touchedControllableTokens[controlled].GetComponent<FogOfWarUnit>() != null)
            {
                touchedControllableTokens[controlled].GetComponent<FogOfWarUnit>().direction = touchObjects[controlled].transform.eulerAngles.z;
            }

            if (Vector3.Distance(touchedControllableTokens[controlled].transform.position, touchObjects[controlled].transform.position) > 0.32f || newPoints.Contains(controlled))
            {
                if (MoveTest(touchedControllableTokens[controlled].transform.position - touchObjects[controlled].transform.position, touchObjects[controlled]))
                {
                    touchedControllableTokens[controlled].MyTile.TileInfo.SetPosition(Vector2.Lerp(touchedControllableTokens[controlled].MyTile.TileInfo.Position.ToVector2(), touchObjects[controlled].transform.position, .75f));
                    // Map listeners are told about the new position on the token's map level.
                    MapManagerUpgrade.MapChanged(touchedControllableTokens[controlled].MyTile.TileInfo.Position.ToVector2(), 1, touchedControllableTokens[controlled].MyTile.TileInfo.MapLevel);
                    MapManagerUpgrade.ListenerUpdateRequired();
                }
            }
        }
    }

    /// <summary>
    /// Same movement as ProcessUngroupedContent, but the step the token actually took is then
    /// applied to every other tile sharing its GroupID. For example, a step of (3,0) moves each
    /// group member by (3,0). A GroupID below 0 means the token has no group.
    /// </summary>
    private void ProcessGroupedContent(List<int> newPoints)
    {
        //move controllables grouped
        foreach (int controlled in touchedControllableTokensGroup.Keys)
        {
            if (touchedControllableTokensGroup[controlled].GetComponent<FogOfWarUnit>() != null)
            {
                touchedControllableTokensGroup[controlled].GetComponent<FogOfWarUnit>().direction = touchObjects[controlled].transform.eulerAngles.z;
            }

            if (Vector3.Distance(touchedControllableTokensGroup[controlled].transform.position, touchObjects[controlled].transform.position) > 0.32f || newPoints.Contains(controlled))
            {
                if (MoveTest(touchedControllableTokensGroup[controlled].transform.position - touchObjects[controlled].transform.position, touchObjects[controlled]))
                {
                    Vector2 prevPos = touchedControllableTokensGroup[controlled].MyTile.TileInfo.Position.ToVector2();
                    touchedControllableTokensGroup[controlled].MyTile.TileInfo.SetPosition(Vector2.Lerp(touchedControllableTokensGroup[controlled].MyTile.TileInfo.Position.ToVector2(), touchObjects[controlled].transform.position, .75f));
                    Vector2 moveDistance = touchedControllableTokensGroup[controlled].MyTile.TileInfo.Position.ToVector2() - prevPos;

                    //move group
                    if (touchedControllableTokensGroup[controlled].MyTile.TileInfo.GroupID >= 0)
                    {
                        foreach (DrasavoTilePresetBase groupTile in TileManager.GetAllObjectsInGroup(touchedControllableTokensGroup[controlled].MyTile.TileInfo.GroupID))
                        {
                            // The token itself is skipped because it has already been moved.
                            if (groupTile == touchedControllableTokensGroup[controlled].MyTile.TileInfo)
                            {
                                continue;
                            }

                            groupTile.SetPosition(groupTile.Position.ToVector2() + moveDistance);
                            MapManagerUpgrade.MapChanged(groupTile.Position.ToVector2(), 1, groupTile.MapLevel);
                        }
                    }

                    MapManagerUpgrade.MapChanged(touchedControllableTokensGroup[controlled].MyTile.TileInfo.Position.ToVector2(), 1, touchedControllableTokensGroup[controlled].MyTile.TileInfo.MapLevel);
                    MapManagerUpgrade.ListenerUpdateRequired();
                }
            }
        }
    }

    /// <summary>
    /// Casts a ray from the touch marker along movement for movement's length, ignoring hits on the
    /// marker itself. It returns false at the first visible, movement-blocking tile on the current
    /// map level. Any non-edge collider blocks. An edge collider blocks only on repeatable tiles;
    /// if such a tile is one-way, it blocks only when the signed angle between movement and the
    /// wall direction at the hit has the blocked sign. Edge colliders on other tile types do not
    /// block.
    /// </summary>
    private bool MoveTest(Vector2 movement, GameObject tile)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(tile.transform.position, movement, movement.magnitude);
        foreach (RaycastHit2D hit in hits)
        {
            if (hit.collider.gameObject == tile.gameObject)
            {
                continue;
            }

            MapObjectUpgrade hitMapObject = hit.collider.GetComponent<MapObjectUpgrade>();
            if (hitMapObject != null)
            {
                if (hit.collider.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.Blocking.Movement && hitMapObject.MyTile.TileInfo.MapLevel == MapOptions.mapLevel && !hitMapObject.MyTile.TileInfo.Hidden)
                {
                    if (hit.collider is EdgeCollider2D)
                    {
                        if (hitMapObject.MyTile.TileInfo is DrasavoTilePresetRepeatable presetRepeatable)
                        {
                            if (hitMapObject.MyTile.TileInfo.Blocking.OneWay)
                            {
                                // The hit point is converted into the tile's local space to get
                                // the wall direction at that spot.
                                float angleTest = Vector2.SignedAngle(movement, presetRepeatable.DirectionAtPosition(hitMapObject.transform.InverseTransformPoint(hit.point)));
                                if ((hitMapObject.MyTile.TileInfo.Blocking.OneWayDirection && angleTest < 0) || (!hitMapObject.MyTile.TileInfo.Blocking.OneWayDirection && angleTest > 0))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else //assume CircleCollider2D
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public void SetVisionRadius(float val)
    {
        visionRadiusSquares = val;
        foreach (GameObject gameObject in touchObjects)
        {
            // At 2.56 world units per square, 6 squares gives a radius of 15.36.
            gameObject.GetComponent<FogOfWarUnit>().radius = 2.56f * visionRadiusSquares;
        }
        FogOfWarOptions.UpdateFog();
    }

    public void SetVisionFOV(int val)
    {
        visionFOV = val;
        foreach (GameObject gameObject in touchObjects)
        {
            // The unit's angle is half the FOV. The division is on integers, so 360 gives 180 and
            // 91 gives 45.
            gameObject.GetComponent<FogOfWarUnit>().angle = visionFOV / 2;
        }
        FogOfWarOptions.UpdateFog();
    }

    public void SetMaxTouchpoints(int val)
    {
        maxTouchPoints = val;
        // Markers from index val onward are hidden, and those below are left as they are; this
        // setter does not write to the config.
        for (int i = (int)val; i < touchObjects.Count; i++)
        {
            touchObjects[i].SetActive(false);
        }
    }

    private void GetFogPosition(OSCMessage message)
    {
        if (!receiveTouchInput ||  !touchScreenActive)
        {
            return;
        }

        if (!touchActiveWhenPlayerScreenMoving && framesSincePlayerMapMoved < 5)
        {
            return;
        }

        if (OSCUtilities.ToString(message, out string value))
        {
            // The message text is "index|x|y"; any other number of parts is ignored.
            string[] contents = value.Split('|');
            if (contents.Length != 3)
            {
                return;
            }

            int index = int.Parse(contents[0]);
            float posX = float.Parse(contents[1]);
            float posY = float.Parse(contents[2]);

            // Only indices from 0 up to maxTouchPoints minus 1 are accepted.
            if (index < 0 || index >= maxTouchPoints)
            {
                return;
            }

            Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Player);
            touchObjects[index].SetActive(true);

            if (!activeTouchPoints.Contains(index))
            {
                activeTouchPoints.Add(index);
            }

            // Flips mirror within the 0 to 1 viewport range before the axes are swapped. For
            // example, with flipX an x of 0.2 becomes 0.8, and flip90 then swaps that value into
            // y.
            if (flipX) posX = 1 - posX;
            if (flipY) posY = 1 - posY;
            if (flip90)
            {
                float temp = posY;
                posY = posX;
                posX = temp;
            }


            Vector3 touchWorld = cam.ViewportToWorldPoint(new Vector3(posX, posY, 0f));
            // z is set to 0 to keep the marker on the map plane.
            touchWorld = new Vector3(touchWorld.x, touchWorld.y, 0);
            touchObjects[index].transform.position = touchWorld;

            // The first position is only recorded. After that, the marker turns to face its
            // direction of travel (measured from up) once it has moved more than 2.56/3, about
            // 0.85 units, from the last recorded position.
            if (prevTouchPosition[index] == Vector2.zero)
            {
                prevTouchPosition[index] = touchWorld;
            }
            else
            {
                if (Vector2.Distance(prevTouchPosition[index], touchWorld) > 2.56f / 3)
                {
                    touchObjects[index].transform.eulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, (Vector2)touchWorld - prevTouchPosition[index]));
                    prevTouchPosition[index] = touchWorld;
                }
            }

        }
    }
}
