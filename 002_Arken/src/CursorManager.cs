/*
 * Switches the hardware cursor image to match what the pointer is over. Awake loads one texture
 * per cursor kind from Resources into static fields. The static SetCursor then applies the texture
 * for the requested kind together with a hotspot offset, and remembers the kind so that repeating
 * the same request does nothing. The textures are static but loaded in an instance's Awake, so
 * until some instance has woken, SetCursor passes null textures.
 */
using UnityEngine;

public class CursorManager : MonoBehaviour
{
    /// <summary>
    /// Hotspot offsets in pixels from the texture's top-left corner, passed to Cursor.SetCursor;
    /// the hotspot is the point that counts as the pointer position.
    /// </summary>
    static Vector2 cursorOffset = new Vector2(2, 2);
    /// <summary>
    /// (15, 0) puts the hotspot 15 pixels across, on the top edge.
    /// </summary>
    static Vector2 linkCursorOffset = new Vector2(15, 0);
    /// <summary>
    /// (16, 16) is the centre of a 32 by 32 texture; the resize value is also used by the rotate
    /// cursor.
    /// </summary>
    static Vector2 textCursorOffset = new Vector2(16, 16);
    static Vector2 resizeCursorOffset = new Vector2(16, 16);
    static Vector2 crosshairOffset = new Vector2(16, 16);
    /// <summary>
    /// (2, 29) puts the hotspot 2 pixels in from the left and 29 pixels down, near the bottom-left
    /// of a 32-pixel-high texture.
    /// </summary>
    static Vector2 eyedropperOffset = new Vector2(2, 29);
    static Vector2 pingOffset = new Vector2(16, 16);

    /// <summary>
    /// None comes first, so it has value 0, which is also the starting value of currentCursor.
    /// </summary>
    public enum CursorHovering
    {
        None,
        Clickable,
        Text,
        Droppable,
        NotDroppable,
        ResizeableTopLeft,
        ResizeableTopRight,
        ResizeableHorizontal,
        ResizeableVertical,
        Link,
        Eyedropper,
        Ping,
        PingAlert,
        PingQuestion,
        Barrier,
        Lighting,
        Replace,
        ExportMap,
        PlacementLine,
        PlacementObject,
        PlacementTile,
        Rotate,
        MeasurementStraight,
        MeasurementArc,
        Crosshair,
        // Names some callers use: the plain cursor, and the left-edge resize (horizontal arrows).
        Normal = None,
        ResizeableLeft = ResizeableHorizontal
    }

    /// <summary>
    /// Shared by all instances; filled in Awake and null until then.
    /// </summary>
    static Texture2D cursorNone;
    static Texture2D cursorClickable;
    static Texture2D cursorText;
    static Texture2D cursorOK;
    static Texture2D cursorNotOK;
    static Texture2D cursorResizeTopLeft;
    static Texture2D cursorResizeTopRight;
    static Texture2D cursorResizeHorizontal;
    static Texture2D cursorResizeVertical;
    static Texture2D cursorLink;
    static Texture2D cursorEyedropper;
    static Texture2D cursorPing;
    static Texture2D cursorPingAlert;
    static Texture2D cursorPingQuestion;
    static Texture2D cursorBarrier;
    static Texture2D cursorLighting;
    static Texture2D cursorReplace;
    static Texture2D cursorPlacementLine;
    static Texture2D cursorPlacementObject;
    static Texture2D cursorPlacementTile;
    static Texture2D cursorExportMap;
    static Texture2D cursorRotate;
    static Texture2D cursorMeasurementStraight;
    static Texture2D cursorMeasurementArc;
    static Texture2D cursorCrosshair;

    void Awake()
    {
        // Load all the textures for handling the right cursor display.
        cursorNone = Resources.Load("Textures/Cursors/CursorNone") as Texture2D;
        // Resources.Load returns null for a missing path, and the as cast yields null for an asset
        // that is not a texture, so a missing image leaves its field null. Cursor.SetCursor with a
        // null texture shows the system cursor.
        cursorClickable = Resources.Load("Textures/Cursors/CursorClickable") as Texture2D;
        cursorText = Resources.Load("Textures/Cursors/CursorText") as Texture2D;
        cursorOK = Resources.Load("Textures/Cursors/CursorOK") as Texture2D;
        cursorNotOK = Resources.Load("Textures/Cursors/CursorNotOK") as Texture2D;
        cursorResizeTopLeft = Resources.Load("Textures/Cursors/CursorResizeTopLeft") as Texture2D;
        cursorResizeTopRight = Resources.Load("Textures/Cursors/CursorResizeTopRight") as Texture2D;
        cursorResizeHorizontal = Resources.Load("Textures/Cursors/CursorResizeHorizontal") as Texture2D;
        cursorResizeVertical = Resources.Load("Textures/Cursors/CursorResizeVertical") as Texture2D;
        cursorLink = Resources.Load("Textures/Cursors/CursorLink") as Texture2D;
        cursorEyedropper = Resources.Load("Textures/Cursors/CursorEyedropper") as Texture2D;
        cursorPing = Resources.Load("Textures/Cursors/CursorPing") as Texture2D;
        cursorPingAlert = Resources.Load("Textures/Cursors/CursorPingAlert") as Texture2D;
        cursorPingQuestion = Resources.Load("Textures/Cursors/CursorPingQuestion") as Texture2D;
        cursorBarrier = Resources.Load("Textures/Cursors/CursorBarrier") as Texture2D;
        cursorLighting = Resources.Load("Textures/Cursors/CursorLighting") as Texture2D;
        cursorReplace = Resources.Load("Textures/Cursors/CursorReplace") as Texture2D;
        cursorExportMap = Resources.Load("Textures/Cursors/CursorExportMap") as Texture2D;
        cursorPlacementLine = Resources.Load("Textures/Cursors/CursorLinePlacement") as Texture2D;
        cursorPlacementObject = Resources.Load("Textures/Cursors/CursorObjectPlacement") as Texture2D;
        cursorPlacementTile = Resources.Load("Textures/Cursors/CursorTilePlacement") as Texture2D;
        cursorRotate = Resources.Load("Textures/Cursors/CursorRotate") as Texture2D;
        cursorMeasurementStraight = Resources.Load("Textures/Cursors/CursorMeasurementStraight") as Texture2D;
        cursorMeasurementArc = Resources.Load("Textures/Cursors/CursorMeasurementArc") as Texture2D;
        cursorCrosshair = Resources.Load("Textures/Cursors/CursorCrosshair") as Texture2D;

        // Start off with no cursor getting hovered.
        Cursor.SetCursor(cursorNone, cursorOffset, CursorMode.Auto);
        // currentCursor starts at None, so on the first Awake this call returns at once, and the
        // direct Cursor.SetCursor above is what applies the texture. On a later Awake, when
        // another kind is current, this call also records None.
        SetCursor(CursorHovering.None);
    }

    /// <summary>
    /// The last kind applied; SetCursor compares requests against it.
    /// </summary>
    static CursorHovering currentCursor;
    public static CursorHovering CurrentCursor { get { return (currentCursor); } }

    // Handle setting the appropriate cursor texture for the thing we're hovering over.
    public static void SetCursor(CursorHovering hoverMode)
    {
        // A repeated request returns before calling Cursor.SetCursor, so callers can ask for the
        // same cursor many times at little cost.
        if (currentCursor == hoverMode)
        {
            return;
        }

        // Each kind pairs a texture with a hotspot. Barrier, lighting, replace, export, placement
        // and measurement cursors use the plain (2, 2) offset, while rotate shares the resize
        // offset.
        switch (hoverMode)
        {
            case CursorHovering.None:
                Cursor.SetCursor(cursorNone, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Text:
                Cursor.SetCursor(cursorText, textCursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Clickable:
                Cursor.SetCursor(cursorClickable, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Droppable:
                Cursor.SetCursor(cursorOK, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.NotDroppable:
                Cursor.SetCursor(cursorNotOK, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.ResizeableTopLeft:
                Cursor.SetCursor(cursorResizeTopLeft, resizeCursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.ResizeableTopRight:
                Cursor.SetCursor(cursorResizeTopRight, resizeCursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.ResizeableHorizontal:
                Cursor.SetCursor(cursorResizeHorizontal, resizeCursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.ResizeableVertical:
                Cursor.SetCursor(cursorResizeVertical, resizeCursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Link:
                Cursor.SetCursor(cursorLink, linkCursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Eyedropper:
                Cursor.SetCursor(cursorEyedropper, eyedropperOffset, CursorMode.Auto);
                break;
            case CursorHovering.Ping:
                Cursor.SetCursor(cursorPing, pingOffset, CursorMode.Auto);
                break;
            case CursorHovering.PingAlert:
                Cursor.SetCursor(cursorPingAlert, pingOffset, CursorMode.Auto);
                break;
            case CursorHovering.PingQuestion:
                Cursor.SetCursor(cursorPingQuestion, pingOffset, CursorMode.Auto);
                break;
            case CursorHovering.Barrier:
                Cursor.SetCursor(cursorBarrier, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Lighting:
                Cursor.SetCursor(cursorLighting, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Replace:
                Cursor.SetCursor(cursorReplace, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.ExportMap:
                Cursor.SetCursor(cursorExportMap, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.PlacementLine:
                Cursor.SetCursor(cursorPlacementLine, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.PlacementObject:
                Cursor.SetCursor(cursorPlacementObject, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.PlacementTile:
                Cursor.SetCursor(cursorPlacementTile, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Rotate:
                Cursor.SetCursor(cursorRotate, resizeCursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.MeasurementStraight:
                Cursor.SetCursor(cursorMeasurementStraight, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.MeasurementArc:
                Cursor.SetCursor(cursorMeasurementArc, cursorOffset, CursorMode.Auto);
                break;
            case CursorHovering.Crosshair:
                Cursor.SetCursor(cursorCrosshair, crosshairOffset, CursorMode.Auto);
                break;
            // A value with no case, such as an integer cast to the enum, shows the plain cursor
            // but is still stored as currentCursor.
            default:
                Cursor.SetCursor(cursorNone, cursorOffset, CursorMode.Auto);
                break;
        }

        // Recorded only after the texture is applied, so the early-return check compares against
        // the kind that is actually shown.
        currentCursor = hoverMode;
    }
}
