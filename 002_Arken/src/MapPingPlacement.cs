/*
 * Spawns a ping marker at the clicked point, choosing its kind from the current placement type.
 * StartPlacement creates the marker on the main popunder canvas unless the mouse is over the
 * player camera. It also creates a second copy, initialized with its extra flag set, on the player
 * display's canvas when the player screen number is not -2. The other tool callbacks are empty.
 */
using UnityEngine;

public class MapPingPlacement : IPlacementTool
{
    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    public void Forget()
    {
        // Do nothing
    }

    public void Update(Vector2 mousePos)
    {
        // Do nothing
    }

    public void Placing(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    public void StartPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Tile gives a question ping and Circle an alert ping. Single, or any other value, gives a
        // standard ping, because default shares the Single section.
        switch (MapOptions.placementType) //Determine what type of ping.
        {
            case MapOptions.PlacementType.Tile:
                // Over the camera named PlayerMapCamera, no marker is added to the main canvas;
                // the player-display copy below is still made.
                if (CameraManagement.MouseOnCamera.name != "PlayerMapCamera")
                {
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scenario/MapPing/QuestionPing"), mousePos, Quaternion.identity, CanvasManager.PopunderCanvas as Transform).GetComponent<MapPingObject>().Initialize(mousePos);
                }
                if (DisplayManager.PlayerScreenNumber != -2) //If the player's screen actually exists, make a copy.
                {
                    // The player copy passes true to Initialize, which the main-canvas copy leaves
                    // out.
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scenario/MapPing/QuestionPing"), mousePos, Quaternion.identity, CanvasManager.ExtendedCanvasForDisplay(DisplayManager.PlayerScreenNumber).popunderCanvas.transform).GetComponent<MapPingObject>().Initialize(mousePos, true);
                }
                break;
            default:
            case MapOptions.PlacementType.Single: //Standard ping
                if (CameraManagement.MouseOnCamera.name != "PlayerMapCamera")
                {
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scenario/MapPing/StandardPing"), mousePos, Quaternion.identity, CanvasManager.PopunderCanvas as Transform).GetComponent<MapPingObject>().Initialize(mousePos);
                }
                if (DisplayManager.PlayerScreenNumber != -2)
                {
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scenario/MapPing/StandardPing"), mousePos, Quaternion.identity, CanvasManager.ExtendedCanvasForDisplay(DisplayManager.PlayerScreenNumber).popunderCanvas.transform).GetComponent<MapPingObject>().Initialize(mousePos, true);
                }
                break;
            case MapOptions.PlacementType.Circle: //Alert ping, red "exclaimation mark" thing.
                if (CameraManagement.MouseOnCamera.name != "PlayerMapCamera")
                {
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scenario/MapPing/AlertPing"), mousePos, Quaternion.identity, CanvasManager.PopunderCanvas as Transform).GetComponent<MapPingObject>().Initialize(mousePos);
                }
                if (DisplayManager.PlayerScreenNumber != -2)
                {
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scenario/MapPing/AlertPing"), mousePos, Quaternion.identity, CanvasManager.ExtendedCanvasForDisplay(DisplayManager.PlayerScreenNumber).popunderCanvas.transform).GetComponent<MapPingObject>().Initialize(mousePos, true);
                }
                break;
        }
    }
}
