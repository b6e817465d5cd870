/*
 * Tracks touch clients and runs one OSC connection at a time. ConnectToTouchClient points the
 * transmitter at a client's IP and sends a request. The handler bound to "/TouchClient" answers
 * the replies, and on TouchVerified it records the connected client. A three-second coroutine
 * reports failure if no client was recorded. The transmitter's remote host is the shared state
 * that links replies, streaming and renaming to the current client. Initialize must run before any
 * other call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using extOSC;
using UnityEngine.UI;

/// <summary>
/// A class to manage devices connecting via OSC for the Touch Client
/// </summary>
public class TouchClientConnectionManager
{
    static List<TouchClient> _availableClients;
    static TouchClient _connectedTouchClient;
    static bool _touchClientStreaming;

    public static event VoidEvent OnTouchClientListUpdated;
    public static event VoidEvent OnTouchClientConnected;
    public static event VoidEvent OnTouchClientDisconnected;

    public static void Initialize()
    {
        _availableClients = new List<TouchClient>();
        _touchClientStreaming = false;
        OSCReceiver.instance.Bind("/TouchClient", TouchClientConnection);
        Debug.Log("Touch client port bound");
    }

    public static List<TouchClient> DiscoveredTouchClients { get { return _availableClients; } }
    public static TouchClient ConnectedTouchClient { get { return _connectedTouchClient; } }

    /// <summary>
    /// Scans the list in order and returns the first client with a matching IP, or null when none
    /// matches.
    /// </summary>
    public static TouchClient GetTouchClientForIP(string ip)
    {
        foreach (TouchClient c in _availableClients)
            if (c.IPAddress == ip)
                return c;

        return null;
    }

    public static void AddTouchClient(string name, string IP)
    {
        Debug.Log("Touch client detected! " + name + " -- " + IP);
        TouchClient connectedClient = new TouchClient(name, IP);

        // Contains uses name-and-IP equality, so a repeated announcement adds nothing and raises
        // no event, while the same IP under a new name adds a second entry.
        if (!_availableClients.Contains(connectedClient))
        {
            _availableClients.Add(connectedClient);
            if (OnTouchClientListUpdated != null) OnTouchClientListUpdated();
        }
    }

    public static void ClearTouchClientList()
    {
        // The old list is replaced rather than cleared, so a caller still holding the list from
        // DiscoveredTouchClients keeps the old entries.
        _availableClients = new List<TouchClient>();
        if (OnTouchClientListUpdated != null) OnTouchClientListUpdated();
    }

    public static void ConnectToTouchClient(TouchClient c)
    {
        OSCReceiver.instance.Connect();
        OSCTransmitter.instance.RemoteHost = c.IPAddress;
        OSCTransmitter.instance.Connect();
        OSCTransmitter.instance.Send("/TouchClient", "ToolkitConnection");
        Debug.Log("Sending touch connection message: " + OSCTransmitter.instance.RemoteHost);
        Debug.Log("My IP: " + NetworkUtilities.GetLocalIPAddress());
        // The reply is not awaited here: it arrives through TouchClientConnection, and
        // TouchTimeout checks three seconds later.
        RunCoroutine.instance.Begin(TouchTimeout());
    }

    public static void RenameActiveTouchClient(string newName)
    {
        OSCTransmitter.instance.Send("/TouchClient", "Rename:" + newName);
        // Requires a connected client, because _connectedTouchClient is null otherwise.
        _connectedTouchClient.Rename(newName);
    }

    public static void StartTouchClientStream()
    {
        // The current host must be in the list, or reading its resolution below throws.
        TouchClient c = GetTouchClientForIP(OSCTransmitter.instance.RemoteHost);

        if(!DisplayManager.PlayerScreenActivated)
        {
            PromptManager.TempPrompt("Local Streaming must be active");
            return;
        }

        // This code treats player screen number -1 as local streaming and rejects any other
        // number.
        if (DisplayManager.PlayerScreenNumber != -1)
        {
            PromptManager.TempPrompt("Must be using Local Streaming to stream to Touch Client");
            return;
        }

        // The player camera's aspect and the stream size are both set from the client's last
        // reported resolution.
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).aspect = c.Resolution.x / c.Resolution.y;
        PlayerScreenStreaming.instance.SetStreamResolution((int)c.Resolution.x, (int)c.Resolution.y);

        OSCTransmitter.instance.Send("/TouchClient", "StartStream");
        _touchClientStreaming = true;
    }

    public static void StopTouchClientStream()
    {
        OSCTransmitter.instance.Send("/TouchClient", "StopStream");
        _touchClientStreaming = false;
    }

    public static bool TouchClientStreaming { get { return _touchClientStreaming; } }

    public static void DisconnectTouchClient()
    {
        OSCTransmitter.instance.Send("/TouchClient", "ToolkitDisconnect");
        // The disconnect message goes out before the transmitter closes, since nothing can be sent
        // after Close.
        OSCTransmitter.instance.Close();
        OSCReceiver.instance.Close();
        _connectedTouchClient = null;
        if (OnTouchClientDisconnected != null) OnTouchClientDisconnected();
        Debug.Log("Disconnected!");
    }

    public static void CloseTouchClient()
    {
        // Only sends a close request: sockets and the recorded connected client are left
        // unchanged.
        OSCTransmitter.instance.Send("/TouchClient", "ToolkitClose");
    }

    private static void TouchClientConnection(OSCMessage message)
    {
        Debug.Log("Message received: " + message.ToString());
        if(OSCUtilities.ToString(message, out string s))
        {
            if(s == "TouchConnected")
            {
                // Answers TouchConnected with ToolkitVerified; the client is recorded only when
                // TouchVerified arrives below.
                OSCTransmitter.instance.Send("/TouchClient", "ToolkitVerified");
            }
            if(s == "TouchVerified")
            {
                TouchClient c = GetTouchClientForIP(OSCTransmitter.instance.RemoteHost);
                if (c == null)
                {
                    // A host reached by IP without being discovered is added as a manual
                    // connection, so it can still become the connected client.
                    _availableClients.Add(new TouchClient("Manual connection", OSCTransmitter.instance.RemoteHost));
                    c = GetTouchClientForIP(OSCTransmitter.instance.RemoteHost);
                }
                if (c != null)
                    _connectedTouchClient = c;
                if (OnTouchClientConnected != null) OnTouchClientConnected();
            }
            if(s.StartsWith("ScreenRes|"))
            {
                string[] res = s.Split('|');
                // Expects "ScreenRes|width|height" with positive integers, so
                // "ScreenRes|2732|2048" sets 2732 by 2048. Extra fields are ignored, and any other
                // form is logged and dropped.
                if (res.Length < 3 || !int.TryParse(res[1], out int width) || !int.TryParse(res[2], out int height) || width <= 0 || height <= 0)
                {
                    Debug.Log("Invalid resolution message: " + s);
                    return;
                }
                TouchClient c = GetTouchClientForIP(OSCTransmitter.instance.RemoteHost);
                if (c == null)
                {
                    _availableClients.Add(new TouchClient("Manual connection", OSCTransmitter.instance.RemoteHost));
                    c = GetTouchClientForIP(OSCTransmitter.instance.RemoteHost);
                }
                c.SetResolution(new SVector2(width, height));
                Debug.Log("Resolution set: " + c.Resolution);
            }
        }     
    }
    #region background coroutines

    private static IEnumerator TouchTimeout()
    {
        // Reports failure only when no client is recorded. A client still held from an earlier
        // connection also counts as success.
        yield return new WaitForSeconds(3f);
        if (_connectedTouchClient == null)
            PromptManager.TempPrompt("Connection failed!");
    }
    #endregion
}
