/*
 * Lets the user drag out a rectangular export region on the map and tiles it into page-sized
 * pieces. CreateSelectionArea sets the page size in scene units and arms Update. Update then snaps
 * the press point to the grid, rebuilds the selection rect and its tiling on every frame of the
 * drag, and on release disarms itself and raises OnSelectionAreaCreated. A blue sprite shows the
 * whole selection and red sprites show each tile. Both are built from the same Rect fields that
 * GetRect and GetSplitImageRect return.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectExportArea : MonoBehaviour
{
    /// <summary>
    /// True while a drag can start or is in progress; cleared by release, right click, Escape or
    /// CancelSelectionArea.
    /// </summary>
    bool setArea;

    /// <summary>
    /// Nullable so that a held or released button with no press recorded in this mode is ignored,
    /// since Update checks HasValue.
    /// </summary>
    private Vector2? startPos;
    private Vector2? endPos;
    /// <summary>
    /// Printable page size after margins, in scene units, set by CreateSelectionArea and
    /// UpdatePageSize and used as the tile step in CreateSplitRects.
    /// </summary>
    private Vector2 paperSizeSceneUnits;
    /// <summary>
    /// Set back to true on each press, then overwritten by CreateSplitRects with the tiling it
    /// picks.
    /// </summary>
    public bool landscape = true;
    private Rect selectionRect;
    /// <summary>
    /// Tiles chosen by CreateSplitRects; RemoveRectObject replaces it with an empty list.
    /// </summary>
    private List<Rect> splitRect;

    GameObject selectionArea;
    private List<GameObject> splitRectAreas;

    /// <summary>
    /// Size readout that follows the cursor during a drag; created on the first press and destroyed
    /// on release.
    /// </summary>
    private GameObject xByX;

    /// <summary>
    /// OnSelectionAreaUpdated fires on every rect rebuild and from SetExternalRectSize, while
    /// OnSelectionAreaCreated fires once when the button is released.
    /// </summary>
    public event RectEvent OnSelectionAreaCreated;
    public event RectEvent OnSelectionAreaResized;
    public event RectEvent OnSelectionAreaUpdated;

    [SerializeField]
    private float margin = 0.1f;

    private void Update()
    {
        if (setArea)
        {
            // Right click or Escape leaves drag mode and resets placement and cursor, but keeps
            // any selection already drawn.
            if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Escape))
            {
                setArea = false;
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None);
                CursorManager.SetCursor(CursorManager.CursorHovering.None);
            }

            //Start the drag selection
            if (Input.GetMouseButtonDown(0))
            {
                landscape = true;
                // A new press discards the previous selection and its tile sprites before starting
                // again.
                RemoveRectObject();
                // The screen mouse position goes to world space and is snapped to a full grid
                // corner; with Shift held, that result is passed again through the half-corner
                // snap.
                startPos = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().ScreenToWorldPoint(InputManager.mousePosition);
                startPos = startPos.Value.MousePointToGridFullCorner();
                if (InputManager.ShiftHeld)
                {
                    startPos = startPos.Value.MousePointToGridHalfCorner();
                }

                // The blue sprite starts at the press point; its size is set while the button is
                // held.
                selectionArea = Instantiate(Resources.Load("Prefabs/Map/SelectionArea"), new Vector3(startPos.Value.x, startPos.Value.y, 0), Quaternion.identity) as GameObject;
                selectionArea.GetComponent<SpriteRenderer>().sortingOrder = 1;
                selectionArea.GetComponent<SpriteRenderer>().material.color = Color.blue;

                if(xByX == null)
                {
                    xByX = Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform) as GameObject;
                }
            }

            // Runs on every frame the button is down, including the press frame itself.
            if (Input.GetMouseButton(0) && startPos.HasValue)
            {
                endPos = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().ScreenToWorldPoint(InputManager.mousePosition);
                endPos = endPos.Value.MousePointToGridFullCorner();
                if (InputManager.ShiftHeld)
                {
                    endPos = endPos.Value.MousePointToGridHalfCorner();
                }

                // When the snapped end equals the start, the rect and tiles are not rebuilt, so
                // the sprite below is sized from whatever selectionRect already holds.
                if (startPos != endPos)
                {
                    CreateRect();
                    CreateSplitRects();
                }

                selectionArea.transform.position = selectionRect.center;
                selectionArea.GetComponent<SpriteRenderer>().size = new Vector2(selectionRect.width, selectionRect.height);

                // The readout sits 100 screen pixels to the right of the cursor and shows each
                // side divided by 2.56, so a 25.6-unit wide rect shows 10.
                xByX.transform.position = InputManager.mousePosition + new Vector3(100, 0, 0);
                xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(selectionRect.width / 2.56f), Mathf.Abs(selectionRect.height / 2.56f), -1);
            }

            //The location has been created - disable the ability to change it
            if (Input.GetMouseButtonUp(0) && startPos.HasValue)
            {
                // Release ends the mode and clears both corners, but selectionRect and the sprites
                // stay for GetRect and the export.
                setArea = false;
                startPos = null;
                endPos = null;

                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, overridePosition: false);
                MapOptions.SetPlacementType(MapOptions.PlacementType.None, overridePosition: false);

                if(xByX != null)
                {
                    Destroy(xByX);
                    xByX = null;
                }

                if (OnSelectionAreaCreated != null)
                {
                    OnSelectionAreaCreated(selectionRect);
                }
            }
        }
    }

    /// <summary>
    /// Builds the rect the same way whatever the drag direction, using the smaller x and y as
    /// origin and the absolute differences as size; for example, start (5,2) and end (1,4) give
    /// origin (1,2) and size (4,2).
    /// </summary>
    private void CreateRect()
    {
        float xPos = Mathf.Min(startPos.Value.x, endPos.Value.x);
        float yPos = Mathf.Min(startPos.Value.y, endPos.Value.y);
        Vector2 rectPosition = new Vector2(xPos, yPos);
        Vector2 rectSize = new Vector2(Mathf.Abs(startPos.Value.x - endPos.Value.x),
                   Mathf.Abs(startPos.Value.y - endPos.Value.y));

        selectionRect = new Rect(rectPosition, rectSize);

        if (OnSelectionAreaUpdated != null)
        {
            OnSelectionAreaUpdated(selectionRect);
        }
    }

    /// <summary>
    /// Tiles selectionRect twice from its bottom-left corner: once with the page's x along scene x,
    /// and once with the page turned 90 degrees. Each column and row steps by one page dimension,
    /// and the last tile in each direction is clipped to what remains.
    /// </summary>
    private void CreateSplitRects()
    {
        splitRect = new List<Rect>();

        //Test landscape
        List<Rect> landscapeRects = new List<Rect>();

        List<Rect> portraitRects;

        float xPos = selectionRect.xMin;
        float xIndex = 0;
        while (xPos < selectionRect.xMax)
        {
            float yPos = selectionRect.yMin;
            float yIndex = 0;

            while (yPos < selectionRect.yMax)
            {
                // A remainder of 0.1 units or less is dropped instead of becoming a sliver tile;
                // for example, a width of 20.05 with a step of 20 enters a second column at x 20,
                // but 0.05 fails the test.
                if (selectionRect.width - (xIndex * paperSizeSceneUnits.x) > 0.1f && selectionRect.height - (yIndex * paperSizeSceneUnits.y) > 0.1f)
                {
                    Rect r = new Rect(xPos, yPos, Mathf.Min(paperSizeSceneUnits.x, selectionRect.width - (xIndex * paperSizeSceneUnits.x)), Mathf.Min(paperSizeSceneUnits.y, selectionRect.height - (yIndex * paperSizeSceneUnits.y)));
                    landscapeRects.Add(r);
                }
                yPos = yPos + paperSizeSceneUnits.y;
                yIndex++;
            }
            xPos = xPos + paperSizeSceneUnits.x;
            xIndex++;
        }

        //Test portrait
        portraitRects = new List<Rect>();
        xPos = selectionRect.xMin;
        xIndex = 0;
        while (xPos < selectionRect.xMax)
        {
            float yPos = selectionRect.yMin;
            float yIndex = 0;

            while (yPos < selectionRect.yMax)
            {
                if (selectionRect.width - (xIndex * paperSizeSceneUnits.y) > 0.1f && selectionRect.height - (yIndex * paperSizeSceneUnits.x) > 0.1f)
                {
                    Rect r = new Rect(xPos, yPos, Mathf.Min(paperSizeSceneUnits.y, selectionRect.width - (xIndex * paperSizeSceneUnits.y)), Mathf.Min(paperSizeSceneUnits.x, selectionRect.height - (yIndex * paperSizeSceneUnits.x)));
                    portraitRects.Add(r);
                }
                yPos = yPos + paperSizeSceneUnits.x;
                yIndex++;
            }
            xPos = xPos + paperSizeSceneUnits.y;
            xIndex++;
        }

        // If the unturned tiling needs at least as many tiles, the turned tiling is used and
        // landscape is set true; otherwise the unturned one is kept with landscape false. For
        // example, a 50x20 selection with a 20x25 page gives 3 unturned tiles against 2 turned
        // ones, so the turned tiling wins.
        if (landscapeRects.Count >= portraitRects.Count)
        {
            splitRect = portraitRects;
            landscape = true;
        } else
        {
            splitRect = landscapeRects;
            landscape = false;
        }

        // The red sprites are rebuilt on every retile, so they always match splitRect.
        CreateSplitRectAreas();
    }

    /// <summary>
    /// Destroys the previous red tile sprites and creates one for each entry in splitRect, each
    /// centred on its tile and sized to it.
    /// </summary>
    private void CreateSplitRectAreas()
    {
        if (splitRectAreas != null)
        {
            for (int i = 0; i < splitRectAreas.Count; i++)
            {
                Destroy(splitRectAreas[i]);
            }
        }

        splitRectAreas = new List<GameObject>();

        foreach (Rect r in splitRect)
        {
            GameObject g = Instantiate(Resources.Load("Prefabs/Map/SelectionArea"), Vector3.zero, Quaternion.identity) as GameObject;
            g.GetComponent<SpriteRenderer>().material.color = Color.red;
            g.transform.position = r.center;
            g.GetComponent<SpriteRenderer>().size = new Vector2(r.width, r.height);
            splitRectAreas.Add(g);
        }
    }

    /// <summary>
    /// Raises OnSelectionAreaResized with the current rect.
    /// </summary>
    private void ResizeSelectionArea()
    {
        if (OnSelectionAreaResized != null)
        {
            OnSelectionAreaResized(selectionRect);
        }
    }

    /// <summary>
    /// Arms drag mode and sets the tile size. Each paper dimension in inches loses the margin on
    /// both sides and is floored to whole inches before conversion; for example, 8.5 with the
    /// default 0.1 margin gives floor(8.3), which is 8.
    /// </summary>
    public void CreateSelectionArea(Vector2 paperSize)
    {
        //Initialize the overlays
        setArea = true;
        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Export);
        MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, overridePosition: false);

        paperSize = new Vector2(Mathf.Floor(paperSize.x - (margin * 2)), Mathf.Floor(paperSize.y - (margin * 2)));

        paperSizeSceneUnits = new Vector2(UnitConversion.ConvertDistanceUnit(paperSize.x, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity),
           UnitConversion.ConvertDistanceUnit(paperSize.y, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity));
    }

    /// <summary>
    /// Same size computation, but the new margin is stored for later calls, and the current
    /// selection is retiled at once without arming drag mode.
    /// </summary>
    public void UpdatePageSize(Vector2 paperSize, float marginWidth)
    {
        margin = marginWidth;
        paperSize = new Vector2(Mathf.Floor(paperSize.x - (marginWidth * 2)), Mathf.Floor(paperSize.y - (marginWidth * 2)));

        paperSizeSceneUnits = new Vector2(UnitConversion.ConvertDistanceUnit(paperSize.x, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity),
           UnitConversion.ConvertDistanceUnit(paperSize.y, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity));

        CreateSplitRects();
    }

    /// <summary>
    /// Leaves drag mode, resets placement, and removes the selection and all tile sprites.
    /// </summary>
    public void CancelSelectionArea()
    {
        setArea = false;

        startPos = null;
        endPos = null;

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, overridePosition: false);
        MapOptions.SetPlacementType(MapOptions.PlacementType.None, overridePosition: false);

        RemoveRectObject();
    }

    /// <summary>
    /// Builds a selection from the given bounds padded by 1.28 units on every side and snapped to
    /// full grid corners; for example, xMin 3 and xMax 10 become 1.72 and 11.28 before snapping.
    /// </summary>
    public void SetExternalRectSize(float xMin, float xMax, float yMin, float yMax)
    {
        Vector2 start = new Vector2(xMin - 1.28f, yMin - 1.28f);
        Vector2 end = new Vector2(xMax + 1.28f, yMax + 1.28f);

        start = start.MousePointToGridFullCorner();
        end = end.MousePointToGridFullCorner();

        // RemoveRectObject empties splitRect and nothing here retiles, so GetSplitImageRect
        // returns no tiles after this call.
        RemoveRectObject();
        selectionArea = Instantiate(Resources.Load("Prefabs/Map/SelectionArea"), Vector3.zero, Quaternion.identity) as GameObject;
        selectionArea.GetComponent<SpriteRenderer>().sortingOrder = 1;
        selectionArea.GetComponent<SpriteRenderer>().material.color = Color.blue;

        selectionRect = new Rect(start.x, start.y, end.x - start.x, end.y - start.y);

        selectionArea.transform.position = selectionRect.center;
        selectionArea.GetComponent<SpriteRenderer>().size = new Vector2(selectionRect.width, selectionRect.height);

        if (OnSelectionAreaUpdated != null)
        {
            OnSelectionAreaUpdated(selectionRect);
        }
    }

    public void TogglePaperOrientation()
    {
    }

    /// <summary>
    /// Destroys the blue sprite and the red sprites and empties the tile list; selectionRect is
    /// reset only when a blue sprite existed.
    /// </summary>
    public void RemoveRectObject()
    {
        if (selectionArea != null)
        {
            Destroy(selectionArea);
            selectionArea = null;
            selectionRect = new Rect();
        }

        if (splitRectAreas != null)
        {
            for (int i = 0; i < splitRectAreas.Count; i++)
            {
                Destroy(splitRectAreas[i]);
            }
            splitRectAreas = new List<GameObject>();
        }
        splitRect = new List<Rect>();
    }

    public Rect GetRect()
    {
        return selectionRect;
    }

    /// <summary>
    /// Returns the current tiles as an array, or an empty array when splitRect has never been set.
    /// </summary>
    public Rect[] GetSplitImageRect()
    {
        if(splitRect != null)
        {
            return splitRect.ToArray();
        } else
        {
            return new Rect[0];
        }
    }
}
