/*
 * Lets the user click points on the map, then rescales the single selected preset so that the
 * measured spacing between the points becomes 2.56 units. SetPlacing hooks left clicks to
 * AddGridPoint and right clicks to StopPlacement. Each point is stored in map coordinates and
 * shown as a marker, which ManualUpdate moves on every update to follow the camera.
 * CalculateGridSize averages the spacing on each axis and multiplies the preset's scale by 2.56
 * divided by that spacing. Reset runs on enable, on disable and after a successful scale; it
 * clears points and markers and leaves placement mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using TMPro;

public class GridScalingPanel : MonoBehaviour
{
    /// <summary>
    /// Kept in step with the keys of pointObjects by AddGridPoint and Reset.
    /// </summary>
    private List<Vector2> points;
    /// <summary>
    /// Marker object for each point, keyed by its map position so that ManualUpdate can place it.
    /// </summary>
    private Dictionary<Vector2, GameObject> pointObjects;
    /// <summary>
    /// Set by Initialize, but overwritten from the selection in CalculateGridSize before it is
    /// read.
    /// </summary>
    private DrasavoTilePresetBase preset;

    public DrasavoButton placingBtn;
    public GameObject resetBtn;
    public GameObject confirmBtn;

    /// <summary>
    /// Keeps ManualUpdate from being added to OnUpdate twice when SetPlacing runs again.
    /// </summary>
    private bool updateSubscribed = false;

    private void OnEnable()
    {
        Reset();
    }

    public void Initialize(DrasavoTilePresetBase p)
    {
        points = new List<Vector2>();
        pointObjects = new Dictionary<Vector2, GameObject>();
        preset = p;
        Reset();
    }

    private void ManualUpdate()
    {

        foreach(Vector2 point in pointObjects.Keys)
        {
            // Markers start at a screen position, so each update moves them back onto their map
            // points as the camera moves.
            pointObjects[point].transform.position = MapRaycast.MapToScreen(point, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
        }
    }

    public void Reset()
    {
        points = new List<Vector2>();

        // All markers are destroyed before the dictionary is replaced, so none are left behind on
        // the canvas.
        if(pointObjects != null)
        {
            foreach(Vector2 key in pointObjects.Keys)
            {
                Destroy(pointObjects[key]);
            }
        }

        pointObjects = new Dictionary<Vector2, GameObject>();

        resetBtn.SetActive(false);
        confirmBtn.SetActive(false);
        StopPlacement();
        EverythingManager.OnUpdate -= ManualUpdate;
        updateSubscribed = false;
    }

    public void SetPlacing()
    {
        InputManager.OnRightClick += StopPlacement;

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.GridScale);
        PlaceMapTile.isPlacingTile = true;
        InputManager.OnLeftClick += AddGridPoint;
        // The update hook is added only once, however often SetPlacing runs.
        if(!updateSubscribed)
        {
            EverythingManager.OnUpdate += ManualUpdate;
            updateSubscribed = true;
        }
        placingBtn.toggledOn = true;
        placingBtn.RefreshButton();
    }

    private void StopPlacement()
    {
        InputManager.OnLeftClick -= AddGridPoint;
        InputManager.OnRightClick -= StopPlacement;
        placingBtn.toggledOn = false;
        placingBtn.RefreshButton();
        // Placement mode is left a frame later, so the click that ended it is not still handled as
        // a placement. An inactive panel cannot run the coroutine, so it leaves placement at once.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(StopPlacementAfterOneFrame());
        }
        else if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.GridScale)
        {
            PlaceMapTile.isPlacingTile = false;
            MapOptions.SetObjectPlacementType();
        }
    }

    private IEnumerator StopPlacementAfterOneFrame()
    {
        yield return null;
        PlaceMapTile.isPlacingTile = false;
        MapOptions.SetObjectPlacementType();
    }

    public void AddGridPoint()
    {
        // Clicks over UI are ignored, so pressing this panel's own buttons adds no point.
        if (MapRaycast.CursorOnUI)
        {
            return;
        }

        // The collections are recreated if missing, so a click still works before Initialize or
        // Reset has run.
        if (points == null) 
        {
            points = new List<Vector2>();
        }

        if(pointObjects == null)
        {
            pointObjects = new Dictionary<Vector2, GameObject>();
        }

        Vector2 clickPos = MapRaycast.ScreenToWorldPoint(InputManager.MousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            
        // A position that was already clicked is skipped. This also keeps pointObjects.Add from
        // throwing on a duplicate key.
        if(points.Contains(clickPos))
        {
            return;
        }

        points.Add(clickPos);

        Debug.Log("Point added: " + clickPos);
        PromptManager.TempPrompt("Point added: " + clickPos);

        // The marker is created at the mouse's screen position on the popunder canvas;
        // ManualUpdate then keeps it on its map point.
        GameObject point = Instantiate(Resources.Load("Prefabs/UI/Point"), InputManager.MousePosition, Quaternion.identity, CanvasManager.PopunderCanvas) as GameObject;
        pointObjects.Add(clickPos, point);

        // Confirm appears only when there are at least two points and exactly one item is
        // selected, the minimum that CalculateGridSize needs.
        confirmBtn.gameObject.SetActive(points.Count >= 2 && SelectedContentManager.NoOfSelectedContent == 1);
        resetBtn.SetActive(true);
    }

    /// <summary>
    /// Needs one selected preset and at least two points; otherwise it prompts and returns. Example
    /// with points (0,0), (1,0), (2,0): the X gaps are [1, 1, 1] and no Y gaps qualify. Y therefore
    /// takes X's average, which is 1, and both multipliers are 2.56. A preset scaled (1, 1) becomes
    /// (2.56, 2.56).
    /// </summary>
    public void CalculateGridSize()
    {
        if (SelectedContentManager.CurrentlySelectedPreset == null)
        {
            PromptManager.TempPrompt("You must have a map object selected to scale it");
            return;
        }

        if (SelectedContentManager.AllSelectedContent.Count > 1)
        {
            PromptManager.TempPrompt("You can only scale one object at a time");
            return;
        }

        if (points.Count < 2)
        {
            PromptManager.TempPrompt("At least 2 points are required to calculate grid size");
            return;
        }

        Vector2 pointOne = points[0];
        float lowestDistance = float.MaxValue;

        for (int i = 1; i < points.Count; i++)
        {
            float tempDistance = Vector2.Distance(pointOne, points[i]);
            if (tempDistance < lowestDistance)
            {
                lowestDistance = tempDistance;
            }
        }

        List<float> listX = GetXDistances;
        List<float> listY = GetYDistances;
        // Only gaps under 1.2 times the smallest are kept; for example, [3, 1, 1] has a minimum of
        // 1 and keeps [1, 1]. With two or more points, a non-null list holds at least one gap, so
        // Min() always has values.
        listX = listX?.Where(d => d < listX.Min() * 1.2f).ToList();
        listY = listY?.Where(d => d < listY.Min() * 1.2f).ToList();

        // A null list, meaning some point found no qualifying gap on that axis, counts as spacing
        // 0.
        float averageX = (listX == null) ? 0f : MathUtilities.AverageMean(listX);
        float averageY = (listY == null) ? 0f : MathUtilities.AverageMean(listY);

        // If one axis gives no spacing, the other's is used for both, so a single row of points
        // still scales evenly. If both are zero, no scale can be worked out.
        if(averageX == 0 || averageY == 0)
        {
            averageX = Mathf.Max(averageX, averageY);
            averageY = Mathf.Max(averageX, averageY);
        }

        if (averageX == 0 || averageY == 0)
        {
            PromptManager.TempPrompt("Could not calculate grid size from these points");
            return;
        }

        // Each multiplier turns the average spacing into 2.56: an average of 1.28 gives a
        // multiplier of 2.
        float xMult = 2.56f / averageX;
        float yMult = 2.56f / averageY;

        preset = SelectedContentManager.CurrentlySelectedPreset;

        Debug.Log(preset.Scale.x + " x " + xMult + ": " + (preset.Scale.x * xMult) + " --- " + preset.Scale.y + " x " + yMult + ": " + (preset.Scale.y * yMult));

        // The existing scale is multiplied, not replaced, so the result depends on the preset's
        // scale before the call.
        preset.SetScale(new SVector2(preset.Scale.x * xMult, preset.Scale.y * yMult), true);

        PromptManager.TempPrompt("Object scale updated");

        StopPlacement();
        Reset();
    }

    /// <summary>
    /// For each point from index 1 onward, scans all other points for an X gap over 0.05 and under
    /// 1.2 times the smallest gap found so far. Index 0 is only ever the other end of a gap. If any
    /// point finds no such gap, the whole result is null. For example, points all sharing one X
    /// value give null.
    /// </summary>
    private List<float> GetXDistances
    {
        get
        {
            float shortest = float.MaxValue;
            List<float> list = new List<float>();
            bool didntFindAll = false;
            for (int i = 1; i < points.Count; i++)
            {
                bool findOther = false;
                for (int j = 0; j < points.Count; j++)
                {
                    if (i != j)
                    {
                        float xDist = Mathf.Abs(points[i].x - points[j].x);
                        // Because the smallest gap keeps shrinking, larger gaps found earlier stay
                        // in this list; CalculateGridSize drops them before averaging.
                        if (xDist < shortest * 1.2f && xDist > 0.05f)
                        {
                            findOther = true;
                            list.Add(xDist);
                            Debug.Log("Adding X distance: " + xDist);
                            if (xDist < shortest)
                            {
                                shortest = xDist;
                            }
                        }
                    }
                }
                if (!findOther)
                {
                    didntFindAll = true;
                    break;
                }

            }
            return (didntFindAll ? null : list);
        }
    }

    /// <summary>
    /// Same scan as GetXDistances, on the Y axis.
    /// </summary>
    private List<float> GetYDistances
    {
        get
        {
            float shortest = float.MaxValue;
            List<float> list = new List<float>();
            bool didntFindAll = false;
            for (int i = 1; i < points.Count; i++)
            {
                bool findOther = false;
                for (int j = 0; j < points.Count; j++)
                {
                    if (i != j)
                    {
                        float yDist = Mathf.Abs(points[i].y - points[j].y);
                        if (yDist < shortest * 1.2f && yDist > 0.05f)
                        {
                            findOther = true;
                            Debug.Log("Adding Y distance: " + yDist);
                            list.Add(yDist);
                            if (yDist < shortest)
                            {
                                shortest = yDist;
                            }
                        }
                    }
                }
                if (!findOther)
                {
                    didntFindAll = true;
                    break;
                }

            }
            return (didntFindAll ? null : list);
        }
    }

    private void OnDisable()
    {
        // Besides clearing the points, Reset unhooks ManualUpdate and the click handlers, so
        // nothing moves destroyed markers while the panel is hidden.
        Reset();
    }
}
