/*
 * Drives the player-facing camera. Hotkey strings move it, zoom it or copy the DM camera, and the
 * freeze and hide options arrive through MapOptions events. Each frame it tracks the current map's
 * follow object when that is enabled, and it makes uiCam copy its position, size and rotation.
 * OnRenderImage keeps the last live frame in a cached texture and shows that copy instead when the
 * screen is frozen while not streaming or hidden while streaming. The other two cases disable a
 * camera instead: myCam for freeze while streaming, and uiCam for hide while not streaming.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerCamera : MonoBehaviour
{
    /// <summary>
    /// Holds the last frame rendered while neither the frozen nor the hidden replay applied;
    /// OnRenderImage replays it in place of the live frame.
    /// </summary>
    private RenderTexture _cachedRenderTexture;
    public Camera uiCam;

    private Camera myCam;
    private Vector3 prevPos = new Vector3();
    private int culling;
    
    // Start is called before the first frame update
    void Start()
    {
        myCam = GetComponent<Camera>();
        culling = myCam.cullingMask;
        InputManager.OnHotkeyPressed += ProcessHotkey;
        MapOptions.OnPlayerCameraFrozen += CameraFrozenChanged;
        MapOptions.OnPlayerCameraHidden += CameraHiddenChanged;
    }

    private void ProcessHotkey(string hotkey)
    {
        switch (hotkey)
        {
            case "Freeze Player Screen":
                MapOptions.SetPlayerMapFrozen(true);
                break;
            case "Unfreeze Player Screen":
                MapOptions.SetPlayerMapFrozen(false);
                break;
            case "Toggle Freeze Player Screen":
                MapOptions.SetPlayerMapFrozen(!MapOptions.playerMapFrozen);
                break;
            case "Hide Player Screen":
                MapOptions.SetPlayerMapHidden(true);
                break;
            case "Unhide Player Screen":
                MapOptions.SetPlayerMapHidden(false);
                break;
            case "Toggle Hide Player Screen":
                MapOptions.SetPlayerMapHidden(!MapOptions.playerMapHidden);
                break;
            case "Move player view up one square":
                // Each step is 2.56 world units, which the hotkey names call one square; the zoom
                // hotkeys use the same step.
                transform.position += new Vector3(0, 2.56f, 0);
                break;
            case "Move player view down one square":
                transform.position += new Vector3(0, -2.56f, 0);
                break;
            case "Move player view left one square":
                transform.position += new Vector3(-2.56f, 0, 0);
                break;
            case "Move player view right one square":
                transform.position += new Vector3(2.56f, 0, 0);
                break;
            // The position-only variant leaves orthographicSize as it was; the next case also
            // copies the DM zoom.
            case "Set player view to DM view (position only)":
                transform.position = CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position;
                break;
            case "Set player view to DM view":
                transform.position = CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position;
                myCam.orthographicSize = CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize;
                break;
            case "Zoom in player view":
                // Zoom changes orthographicSize by one square and never goes below 5. For example,
                // 6 − 2.56 = 3.44 is clamped to 5; there is no upper bound.
                myCam.orthographicSize = Mathf.Clamp(GetComponent<Camera>().orthographicSize - 1f * 2.56f, 5, Mathf.Infinity);
                break;
            case "Zoom out player view":
                myCam.orthographicSize = Mathf.Clamp(GetComponent<Camera>().orthographicSize + 1f * 2.56f, 5, Mathf.Infinity);
                break;
            default:
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (MapManagerUpgrade.CurrentMap != null)
        {
            // Following needs all three conditions: the flag is enabled, a follow object exists,
            // and its scene object exists. The camera then takes the object's position with z
            // lowered by 100.
            if (MapManagerUpgrade.CurrentMap.PlayerCameraFollowObjectEnabled && MapManagerUpgrade.CurrentMap.PlayerMapFollowObject != null && MapManagerUpgrade.CurrentMap.PlayerMapFollowObject.MyObject != null)
            {
                //movement
                transform.position = MapManagerUpgrade.CurrentMap.PlayerMapFollowObject.MyObject.transform.position - new Vector3(0, 0, 100);
                // Comparing with prevPos makes PlayerMapMoved fire only when following actually
                // moved the camera, not on every frame.
                if (prevPos != transform.position)
                {
                    MapMovement.instance.PlayerMapMoved();
                    prevPos = transform.position;
                }
            }
        }
        //ui cam follows the player cam
        uiCam.transform.position = transform.position;
        // uiCam copies zoom and rotation as well as position, so it renders the same view region
        // as the player camera.
        uiCam.orthographicSize = myCam.orthographicSize;
        uiCam.transform.eulerAngles = myCam.transform.eulerAngles;
    }

    private void CameraFrozenChanged(bool val)
    {
        // While streaming, freezing disables the camera itself. When not streaming, freezing is
        // done in OnRenderImage by replaying the cached frame.
        if (PlayerScreenStreaming.instance.isStreaming)
        {
            myCam.enabled = !val;
        }
    }

    private void CameraHiddenChanged(bool val)
    {
        // When not streaming, hiding disables uiCam. While streaming, hiding is done in
        // OnRenderImage by replaying the cached frame.
        if (!PlayerScreenStreaming.instance.isStreaming)
        {
            uiCam.enabled = !val;
        }
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (_cachedRenderTexture == null)
        {
            // Created at the first frame's size; recreated below when a live frame's size
            // changes.
            _cachedRenderTexture = new RenderTexture(src.width, src.height, src.depth);
        }

        // Replay cases: frozen while not streaming, or hidden while streaming. The early return
        // skips the copy below, so the cache keeps the last live frame.
        if ((MapOptions.playerMapFrozen && !PlayerScreenStreaming.instance.isStreaming) || (MapOptions.playerMapHidden && PlayerScreenStreaming.instance.isStreaming))
        {
            Graphics.Blit(_cachedRenderTexture, dest);
            return;
        }

        // The size check runs only on live frames. While replaying, the cache keeps its old size
        // and Blit stretches it onto dest.
        if (_cachedRenderTexture.width != src.width || _cachedRenderTexture.height != src.height)
        {
            Destroy(_cachedRenderTexture);
            _cachedRenderTexture = new RenderTexture(src.width, src.height, src.depth);
        }

        // CopyTexture needs equal dimensions, which the recreate step above ensures. Copying
        // before the Blit keeps the cache current for the next replay.
        Graphics.CopyTexture(src, _cachedRenderTexture);
        Graphics.Blit(src, dest);
    }
}
