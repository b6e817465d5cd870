/*
 * Rotates the map view by turning the main and player cameras together about z and passing the
 * matching angle to the current map. Awake makes this the static instance, and Start subscribes to
 * hotkeys. SetMapRotation and ResetToNorth also raise OnMapRotated; the hotkey turns do not.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotateMap : MonoBehaviour
{
    public static RotateMap instance;

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    void ProcessHotkey(string command)
    {
        if(command == "Rotate Map CounterClockwise")
        {
            // Each hotkey event turns both cameras by 30 × Time.deltaTime degrees, e.g. 0.5 at 60
            // frames per second.
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles += new Vector3(0, 0, 30 * Time.deltaTime);
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.eulerAngles += new Vector3(0, 0, 30 * Time.deltaTime);
            // The map stores the negated camera angle, as SetMapRotation does.
            MapManagerUpgrade.CurrentMap.SetMapRotation(-CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
        }
        else if(command == "Rotate Map Clockwise")
        {
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles += new Vector3(0, 0, -30 * Time.deltaTime);
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.eulerAngles += new Vector3(0, 0, -30 * Time.deltaTime);
            // The angle is read back in the range 0–360, so a clockwise turn from 0 reads 359.5
            // and the map stores -359.5.
            MapManagerUpgrade.CurrentMap.SetMapRotation(-CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
        }
    }

    public static event VoidEvent OnMapRotated;
    public void SetMapRotation(float value)
    {
        // The cameras take the negated value while the map stores the value itself; e.g. 90 turns
        // the cameras to -90, which reads back as 270.
        CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles = new Vector3(0, 0, -value);
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.eulerAngles = new Vector3(0, 0, -value);
        MapManagerUpgrade.CurrentMap.SetMapRotation(value);
        OnMapRotated?.Invoke();
    }

    public void ResetToNorth()
    {
        CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles = Vector3.zero;
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.eulerAngles = Vector3.zero;
        MapManagerUpgrade.CurrentMap.SetMapRotation(0);
        OnMapRotated?.Invoke();
    }
}
