/*
 * Drives the on-map fog painting cursor: a sprite that follows the mouse, and a FogOfWarUnit that
 * is enabled only while the left button paints. FogOfWarOptions events set the unit's radius,
 * shape and sprite, and input events start, continue and end a stroke. While a circle or square
 * brush is active, ManualUpdate is added to EverythingManager.OnUpdate; each frame it moves the
 * sprite and, during a stroke, refreshes the main and player FogOfWar components. The subscribed
 * flag keeps that handler from being added or removed twice.
 */
using FoW;
using UnityEngine;

public class FogOfWarBrush : MonoBehaviour
{
    public FogOfWarUnit brush;
    public Sprite circleSprite, squareSprite;

    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Set by a left click that starts a stroke off the UI. StartPaint enables the unit only while
    /// this is true, so holding a button that was pressed over the UI paints nothing.
    /// </summary>
    private bool brushInitialized;
    private bool subscribed;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();

        FogOfWarOptions.OnFogTypeChanged += SetBrushType;
        FogOfWarOptions.OnFogBrushSizeChanged += SetBrushSize;
        FogOfWarOptions.OnFogBrushShapeChanged += SetBrushShape;
        FogOfWarOptions.OnFogBrushColourUpdated += SetBrushColour;
        InputManager.OnLeftClickDown += InitializePaint;
        InputManager.OnLeftClickHold += StartPaint;
        InputManager.OnLeftClickRelease += StopPaint;
        InputManager.OnCancel += ForgetBrush;
        InputManager.OnRightClick += ForgetBrush;

        UpdateSize();
        SetBrushType(FogOfWarOptions.brushType);

        spriteRenderer.color = ConfigFileManager.GetVariable("FogBrushColour", Color.black);

        brushInitialized = false;
        subscribed = false;
    }

    private void ManualUpdate()
    {
        if (spriteRenderer.enabled)
        {
            transform.position = MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            if (MapOptions.SnapToGrid)
            {
                transform.position = UIUtilities.MousePointToGridHalfCorner(transform.position);
            }
        }
        if (brush.enabled)
        {
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWar>().ManualUpdate();
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FogOfWar>().ManualUpdate();
        }
    }

    public void SetBrushSize(float size)
    {
        // Size is in inches; it is converted to Unity units and halved to give a radius, e.g. a
        // size converting to 3 units gives radius 1.5. The sprite scale is updated before the
        // square factor below, so for a square brush the sprite shows the full size while the unit
        // radius is 0.8 of it.
        brush.radius = (UnitConversion.ConvertDistanceUnit(size, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity)) / 2;
        UpdateSize();
        if(FogOfWarOptions.brushShape == FogOfWarShapeType.Square)
        {
            brush.radius = brush.radius * 0.8f;
        }
    }

    private void UpdateSize()
    {
        // Reverses the conversion in SetBrushSize and doubles it, so the sprite scale equals the
        // brush diameter in inches.
        transform.localScale = Vector3.one * 2 * UnitConversion.ConvertDistanceUnit(brush.radius, UnitConversion.DistanceUnit.unity, UnitConversion.DistanceUnit.inch);
    }

    private void SetBrushType(FogOfWarOptions.FogType brush)
    {
        if(brush == FogOfWarOptions.FogType.None)
        {
            spriteRenderer.enabled = false;
            if (subscribed)
            {
                EverythingManager.OnUpdate -= ManualUpdate;
                subscribed = false;
            }
        } else if(FogOfWarOptions.brushShape != FogOfWarShapeType.Polygon && FogOfWarOptions.brushShape != FogOfWarShapeType.BoxDrag)
        {
            spriteRenderer.enabled = true;
            if (!subscribed)
            {
                EverythingManager.OnUpdate += ManualUpdate;
                subscribed = true;
            }
        }
    }

    private void SetBrushShape(FogOfWarShapeType shape)
    {
        Debug.Log("Fog shape changed: " + shape.ToString());
        if(shape == FogOfWarShapeType.Polygon || shape == FogOfWarShapeType.BoxDrag)
        {
            spriteRenderer.enabled = false;
            return;
        }

        brush.shapeType = shape;

        if (FogOfWarOptions.brushType != FogOfWarOptions.FogType.None)
        {
            spriteRenderer.enabled = true;
            if (!subscribed)
            {
                EverythingManager.OnUpdate += ManualUpdate;
                subscribed = true;
            }
        }

        // Switching between circle and square scales the radius by 1.25 or 0.8, and these cancel
        // out (0.8 × 1.25 = 1), so toggling back restores the radius. The sprite comparison stops
        // a factor from being applied twice for the same shape.
        if (shape == FogOfWarShapeType.Circle)
        {
            if(spriteRenderer.sprite != circleSprite)
            {
                brush.radius = brush.radius * 1.25f;
            }
            spriteRenderer.sprite = circleSprite;
            return;
        }

        if (spriteRenderer.sprite != squareSprite)
        {
            brush.radius = brush.radius * 0.8f;
        }
        spriteRenderer.sprite = squareSprite;
    }

    private void SetBrushColour()
    {
        spriteRenderer.color = FogOfWarOptions.fogBrushColour;
    }

    private void InitializePaint()
    {
        if (MapRaycast.CursorOnUI)
        {
            return;
        }
        
        // Strokes start only for circle and square, with fog on and the cursor visible. One
        // MapActionFogOfWar is recorded per stroke, before painting begins.
        if(FogOfWarOptions.brushShape == FogOfWarShapeType.Circle || FogOfWarOptions.brushShape == FogOfWarShapeType.Square)
        {
            if(FogOfWarOptions.fogEnabled && spriteRenderer.enabled)
            {
                brushInitialized = true;

                MapActionManager.AddAction(new MapActionFogOfWar());

                StartPaint();
            }
        }
    }

    private void StartPaint()
    {
        if(spriteRenderer.enabled && brushInitialized)
        {
            brush.enabled = true;
        } else
        {
            brush.enabled = false;
        }
    }

    private void StopPaint()
    {
        brush.enabled = false;
        brushInitialized = false;
    }

    public void ForgetBrush()
    {
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
    }
}
