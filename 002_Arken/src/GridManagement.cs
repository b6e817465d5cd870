/*
 * Creates tiled grid sprites on demand around the visible part of the map, and switches between
 * small, medium and big tile sets as the map scale changes. Start prepares three position-keyed
 * dictionaries, draws the first grid, and subscribes to map-movement and grid-option events.
 * DynamicGrid fills in missing tiles for the current view through TestGridSquares, and calls
 * SetActiveGrids to choose which holders show when the scale changes. RedrawGrid destroys every
 * tile and rebuilds, and SetGridColour recolours all existing tiles. Medium and big tiles exist
 * only for square grids; the other grid types use the small set at every scale.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the behaviour and sizing of the Battle Map grid
/// at the different zoom levels.
/// </summary>
public class GridManagement : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so if several instances exist, the last one to wake is the one reached
	/// through instance.
	/// </summary>
	public static GridManagement instance;

	Vector3 mapPos;
    float zoomLevel;

    public GameObject gridHolder;
    public Transform smallGridHolder;
    public Transform mediumGridHolder;
    public Transform bigGridHolder;
    MapMovement mapMovement;

    /// <summary>
    /// Tiles for each scale, keyed by whole-number position, so each location is instantiated once
    /// until RedrawGrid replaces the dictionary.
    /// </summary>
    Dictionary<Vector2, GameObject> smallGrids;
    Dictionary<Vector2, GameObject> mediumGrids;
    Dictionary<Vector2, GameObject> bigGrids;
    Camera mapCam;
    /// <summary>
    /// Starts as Small, so SetActiveGrids runs only after the scale first differs from Small.
    /// </summary>
    MapMovement.MapScale prevMapScale;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        prevMapScale = MapMovement.MapScale.Small;
        smallGrids = new Dictionary<Vector2, GameObject>();
        mediumGrids = new Dictionary<Vector2, GameObject>();
        bigGrids = new Dictionary<Vector2, GameObject>();
        mapMovement = GetComponent<MapMovement>();
        // Requires a camera tagged MainCamera to be present when Start runs.
        mapCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

        // Draws the initial grid before subscribing, so tiles appear without waiting for the first
        // map move.
        DynamicGrid();

        //Set up event subscriptions for grid changes
        MapMovement.OnMapMoved += DynamicGrid;
        MapOptions.OnGridEnabledUpdated += RedrawGrid;
        MapOptions.OnGridTypeUpdated += RedrawGrid;
        MapOptions.OnGridDisplayUpdated += RedrawGrid;
        MapOptions.OnGridTransparencyChanged += SetGridColour;
        MapOptions.OnGridColourUpdated += SetGridColour;
    }
	
    /// <summary>
    /// Destroy existing grid and generate a new one
    /// </summary>
    void RedrawGrid()
    {
		// Each tile set is destroyed and swapped for an empty dictionary, so DynamicGrid recreates
		// every tile from the current grid settings.
		foreach(Vector2 key in smallGrids.Keys)
		{
            Destroy(smallGrids[key]);
        }
        smallGrids = new Dictionary<Vector2, GameObject>();

        foreach (Vector2 key in mediumGrids.Keys)
        {
            Destroy(mediumGrids[key]);
        }
        mediumGrids = new Dictionary<Vector2, GameObject>();

        foreach (Vector2 key in bigGrids.Keys)
        {
            Destroy(bigGrids[key]);
        }
        bigGrids = new Dictionary<Vector2, GameObject>();

        // If the grid is now disabled, or its display is None, DynamicGrid returns at once and the
        // map is left with no tiles.
        DynamicGrid();
        SetGridColour();
    }
	
	public void ActivateFullGridForExport(Rect selectionArea)
	{
        // selectionArea.position is treated as the centre. For example, position (0,0) with size
        // (1000,600) gives lowerLeft (-500,-300) and upperRight (500,300).
        Vector2 lowerLeft = selectionArea.position - (selectionArea.size / 2f), upperRight = selectionArea.position + (selectionArea.size / 2f);

        if (MapOptions.gridType == MapOptions.GridType.Square)
		{
			TestGridSquares(lowerLeft, upperRight, 256f, 256f, smallGrids, smallGridHolder, "BattleMapGrid");
		}
		else if (MapOptions.gridType == MapOptions.GridType.Hex)
		{
            TestGridSquares(lowerLeft, upperRight, 886.81f, 512f, smallGrids, smallGridHolder, "BattleMapHexGrid");
        }
		else if (MapOptions.gridType == MapOptions.GridType.HexPointyTop)
		{
            TestGridSquares(lowerLeft, upperRight, 886.81f, 512f, smallGrids, smallGridHolder, "BattleMapHexGridPointyTop");
        }
        else if (MapOptions.gridType == MapOptions.GridType.Iso)
        {
            TestGridSquares(lowerLeft, upperRight, 1024f, 591.2f, smallGrids, smallGridHolder, "BattleMapIsoGrid");
        }

        // Only the small set is shown for export; the medium and big holders are hidden whatever
        // the current zoom.
        smallGridHolder.gameObject.SetActive(true);
        mediumGridHolder.gameObject.SetActive(false);
        bigGridHolder.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called through the Event system when the user zooms in or out
    /// </summary>
    void DynamicGrid()
    {
        // While the grid is off, nothing is created or toggled, and prevMapScale is not updated.
        if (MapOptions.gridDisplay == MapOptions.GridDisplay.None || !MapOptions.gridEnabled) return;

        // The screen corners mapped into world space give the visible rectangle that must be
        // covered.
        Vector2 lowerLeft = (Vector2)mapCam.ScreenToWorldPoint(Vector2.zero);
        Vector2 upperRight = (Vector2)mapCam.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
        MapMovement.MapScale newMapScale = mapMovement.Scale;

        // The scale bands overlap: SmallMed and Med build both small and medium tiles, and MedBig
        // builds both medium and big, so both neighbouring sets exist during those steps.
        if (newMapScale == MapMovement.MapScale.Small || newMapScale == MapMovement.MapScale.SmallMed || newMapScale == MapMovement.MapScale.Med)
        {
            if (MapOptions.gridType == MapOptions.GridType.Square)
            {
                TestGridSquares(lowerLeft, upperRight, 256f, 256f, smallGrids, smallGridHolder, "BattleMapGrid");
            }
            else if (MapOptions.gridType == MapOptions.GridType.Hex)
            {
                TestGridSquares(lowerLeft, upperRight, 886.81f, 512f, smallGrids, smallGridHolder, "BattleMapHexGrid");
            }
            else if (MapOptions.gridType == MapOptions.GridType.HexPointyTop)
            {
                TestGridSquares(lowerLeft, upperRight, 886.81f, 512f, smallGrids, smallGridHolder, "BattleMapHexGridPointyTop");
            }
            else if (MapOptions.gridType == MapOptions.GridType.Iso)
            {
                TestGridSquares(lowerLeft, upperRight, 1024f, 591.2f, smallGrids, smallGridHolder, "BattleMapIsoGrid");
            }
        }

        if ((newMapScale == MapMovement.MapScale.SmallMed || newMapScale == MapMovement.MapScale.Med || newMapScale == MapMovement.MapScale.MedBig))
        {
            if (MapOptions.gridType == MapOptions.GridType.Square)
            {
                TestGridSquares(lowerLeft, upperRight, 1280f, 1280f, mediumGrids, mediumGridHolder, "BattleMapGridMed");
            }
        }

        if (newMapScale == MapMovement.MapScale.MedBig || newMapScale == MapMovement.MapScale.Big)
        {
            if (MapOptions.gridType == MapOptions.GridType.Square)
            {
                TestGridSquares(lowerLeft, upperRight, 6400f, 6400f, bigGrids, bigGridHolder, "BattleMapGridBig");
            }
        }

        // Holder visibility changes only when the scale changes; panning at the same scale only
        // adds tiles.
        if (newMapScale != prevMapScale)
        {
            SetActiveGrids(newMapScale);
        }

        prevMapScale = newMapScale;
    }

    void TestGridSquares(Vector2 lowerLeft, Vector2 upperRight, float gridSizeX, float gridSizeY, Dictionary<Vector2, GameObject> grids, Transform gridHolder, string gridObjName)
    {
        // x and y advance in tile-size steps from the rounded lower-left bound to the rounded
        // upper-right bound, visiting each tile position that overlaps the view.
        for (float x = MathUtilities.RoundToNextLowest(lowerLeft.x, gridSizeX); x <= MathUtilities.RoundToNextHighest(upperRight.x, gridSizeX); x += gridSizeX)
        {
            for (float y = MathUtilities.RoundToNextLowest(lowerLeft.y, gridSizeY); y <= MathUtilities.RoundToNextHighest(upperRight.y, gridSizeY); y += gridSizeY)
            {
                // The division is between integers, so the key is truncated to a whole number. For
                // example, x = 886.81 gives 88681 / 100 = 886; negative values truncate toward
                // zero.
                float xKey = ((int)Mathf.Floor(x * 100f)) / 100, yKey = ((int)Mathf.Floor(y * 100f)) / 100;
                if (!grids.ContainsKey(new Vector2(xKey, yKey)))
                {
                    grids.Add(new Vector2(Mathf.Floor(xKey), Mathf.Floor(yKey)),
                        Instantiate(Resources.Load("Prefabs/Map/" + gridObjName), gridHolder) as GameObject);
                    // The tile is placed at the unrounded x and y in the holder's local space;
                    // only the dictionary key is rounded.
                    grids[new Vector2(Mathf.Floor(xKey), Mathf.Floor(yKey))].transform.localPosition = new Vector3(x, y);
                }
            }
        }
    }

    /// <summary>
    /// Small tiles are never deactivated here. At MedBig, Big and any other scale they move to the
    /// HideFromDm layer, and at Small, SmallMed and Med they go back to the Grid layer.
    /// </summary>
    void SetActiveGrids(MapMovement.MapScale scale)
    {
        switch (scale)
        {
            case MapMovement.MapScale.Small:
                for (int i = 0; i < smallGridHolder.childCount; i++)
                {
                    smallGridHolder.GetChild(i).gameObject.layer = LayerMask.NameToLayer("Grid");
                }
                mediumGridHolder.gameObject.SetActive(false);
                bigGridHolder.gameObject.SetActive(false);
                break;
            case MapMovement.MapScale.SmallMed:
                for (int i = 0; i < smallGridHolder.childCount; i++)
                {
                    smallGridHolder.GetChild(i).gameObject.layer = LayerMask.NameToLayer("Grid");
                }
                mediumGridHolder.gameObject.SetActive(true);
                bigGridHolder.gameObject.SetActive(false);
                break;
            case MapMovement.MapScale.Med:
                for (int i = 0; i < smallGridHolder.childCount; i++)
                {
                    smallGridHolder.GetChild(i).gameObject.layer = LayerMask.NameToLayer("Grid");
                }
                mediumGridHolder.gameObject.SetActive(true);
                bigGridHolder.gameObject.SetActive(false);
                break;
            case MapMovement.MapScale.MedBig:
                for (int i = 0; i < smallGridHolder.childCount; i++)
                {
                    smallGridHolder.GetChild(i).gameObject.layer = LayerMask.NameToLayer("HideFromDm");
                }
                mediumGridHolder.gameObject.SetActive(true);
                bigGridHolder.gameObject.SetActive(true);
                break;
            case MapMovement.MapScale.Big:
                for (int i = 0; i < smallGridHolder.childCount; i++)
                {
                    smallGridHolder.GetChild(i).gameObject.layer = LayerMask.NameToLayer("HideFromDm");
                }
                mediumGridHolder.gameObject.SetActive(false);
                bigGridHolder.gameObject.SetActive(true);
                break;
            default:
                for (int i = 0; i < smallGridHolder.childCount; i++)
                {
                    smallGridHolder.GetChild(i).gameObject.layer = LayerMask.NameToLayer("HideFromDm");
                }
                mediumGridHolder.gameObject.SetActive(false);
                bigGridHolder.gameObject.SetActive(false);
                break;
        }
    }

	void SetGridColour()
	{
        Color c = MapOptions.gridColour;
        // Each tile keeps the grid colour's RGB, with alpha taken from gridTransparency. Tiles
        // that were destroyed or have no SpriteRenderer are skipped.
        if (smallGrids != null)
        {
            foreach (GameObject g in smallGrids.Values)
            {
                if (g != null && g.GetComponent<SpriteRenderer>() != null)
                    g.GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, MapOptions.gridTransparency);
            }
        }
        if (mediumGrids != null)
        {
            foreach (GameObject g in mediumGrids.Values)
            {
                if (g != null && g.GetComponent<SpriteRenderer>() != null)
                    g.GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, MapOptions.gridTransparency);
            }
        }
        if (bigGrids != null)
        {
            foreach (GameObject g in bigGrids.Values)
            {
                if (g != null && g.GetComponent<SpriteRenderer>() != null)
                    g.GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, MapOptions.gridTransparency);
            }
        }
	}

    private void OnDestroy() {
        // Removes every handler added in Start; the events are static and would otherwise keep
        // calling into this destroyed component.
        MapMovement.OnMapMoved -= DynamicGrid;
        MapOptions.OnGridTypeUpdated -= RedrawGrid;
        MapOptions.OnGridEnabledUpdated -= RedrawGrid;
        MapOptions.OnGridDisplayUpdated -= RedrawGrid;
        MapOptions.OnGridTransparencyChanged -= SetGridColour;
        MapOptions.OnGridColourUpdated -= SetGridColour;
    }
}
