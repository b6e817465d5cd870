/*
 * Shows a label that follows the mouse and is driven from the shared per-frame update event. While
 * Alt is held, it raycasts under the cursor and shows the hovered tile preset's name, pack,
 * creator, path and UID. Otherwise it shows whatever infoTextText holds. Awake sets the static
 * instance, and Start moves the label under the popup canvas and subscribes it.
 */
using UnityEngine;
using TMPro;

public class AltHighlighter : MonoBehaviour
{
    public static AltHighlighter instance;
    public DrasavoText infoText;

    public string infoTextText;
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        transform.SetParent(CanvasManager.PopupCanvas);
        EverythingManager.OnUpdate += ManualUpdate;
    }

    private void ManualUpdate()
    {
        // While Alt is held, tile details replace infoTextText, and no tile under the cursor
        // blanks the label.
        if (InputManager.AltHeld)
        {
            // The label sits 30 units to the right of the cursor so it does not cover the hovered
            // tile.
            transform.position = InputManager.mousePosition + new Vector3(30, 0, 0);
            if (!TestPointer())
            {
                infoText.text = "";
            }
        }
        else
        {
            infoText.text = infoTextText;
        }

        // Any non-empty infoTextText also keeps the label tracking the cursor when Alt is not
        // held.
        if(!string.IsNullOrEmpty(infoTextText))
        {
            transform.position = InputManager.mousePosition + new Vector3(30, 0, 0);
            infoText.color = MapOptions.altTextColour;
        }
    }

    private bool TestPointer()
    {
        // A cursor over UI counts as no hit, so hovering UI never shows tile details.
        if (!MapRaycast.CursorOnUI)
        {
            // Only map objects carrying MapObjectUpgrade yield details; any other hit returns
            // false and blanks the label.
            MapClickableObject hit = MapRaycast.FireRaycast(-1, 1, CameraManagement.GetCamera(CameraManagement.Cameras.Main));

            if (hit == null)
            {
                return false;
            }

            MapObjectUpgrade hitObject = hit.GetComponent<MapObjectUpgrade>();
            if (hitObject == null)
            {
                return false;
            }

            DrasavoTilePresetBase preset = hitObject.MyTile.TileInfo;
            HighlightTilePreset(preset);
            return true;
        }

        return false;
    }

    private void HighlightTilePreset(DrasavoTilePresetBase preset)
    {
        infoText.text = preset.PresetName + "\n" + preset.TilePack + "\n" + preset.TileCreator + "\n" + preset.TilePath + "\nUID: " + preset.UID;
        infoText.color = MapOptions.altTextColour;
    }
}
