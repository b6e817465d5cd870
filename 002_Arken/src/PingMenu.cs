/*
 * Drives the three ping buttons. SelectPing maps a button index to a placement type, switches
 * object placement to Ping and starts ping placement. Whenever MapOptions reports a placement
 * change, while the menu is enabled, PlacementChanged relights only the button that matches the
 * current state. This keeps the buttons correct even when the mode is changed from somewhere else.
 */
using UnityEngine;
using UnityEngine.UI;

public class PingMenu : MonoBehaviour
{
    public DrasavoTextImageButton standardPingBtn;
    public DrasavoTextImageButton alertPingBtn;
    public DrasavoTextImageButton questionPingBtn;

    private void OnEnable()
    {
        MapOptions.OnPlacementTypeChangedUI += PlacementChanged;
        MapOptions.OnObjectPlacementTypeChangedUI += PlacementChanged;
    }

    private void OnDisable()
    {
        MapOptions.OnPlacementTypeChangedUI -= PlacementChanged;
        MapOptions.OnObjectPlacementTypeChangedUI -= PlacementChanged;
    }

    public void SelectPing(int val) // 0 is standard, 1 is alert, 2 is question
    {
        switch (val)
        {
            // Any index other than 1 or 2 falls through to the standard ping.
            case 0:
            default:
                MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
                break;
            case 1:
                MapOptions.SetPlacementType(MapOptions.PlacementType.Circle, false);
                break;
            case 2:
                MapOptions.SetPlacementType(MapOptions.PlacementType.Tile, false);
                break;
        }

        // The placement type is set before the object type, so both are in place when ping
        // placement starts on the next line.
        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Ping, true);
        PlaceMapTile.instance.MapPingPlacement();
    }

    private void PlacementChanged()
    {
        // All three buttons are cleared first, so none stays lit when the current object placement
        // isn't Ping.
        standardPingBtn.toggledOn = false;
        alertPingBtn.toggledOn = false;
        questionPingBtn.toggledOn = false;

        if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Ping)
        {
            // Reverses SelectPing: Circle lights the alert button, Tile lights the question
            // button, and Single or any other type lights the standard button.
            switch (MapOptions.placementType)
            {
                case MapOptions.PlacementType.Single:
                default:
                    standardPingBtn.toggledOn = true;
                    break;
                case MapOptions.PlacementType.Circle:
                    alertPingBtn.toggledOn = true;
                    break;
                case MapOptions.PlacementType.Tile:
                    questionPingBtn.toggledOn = true;
                    break;
            }
        }

        standardPingBtn.RefreshButton();
        alertPingBtn.RefreshButton();
        questionPingBtn.RefreshButton();
    }
}
