/*
 * Announces the application on the local network by sending the ASCII text Toolkit over UDP to
 * broadcastEndPoint every three seconds from a coroutine. The static instance lets other code send
 * the ToolkitClose and TouchClientClose messages to the same endpoint. SendToAll instead walks the
 * up, multicast-capable Ethernet and Wi-Fi interfaces and sends the same announcement from each
 * IPv4 anycast address listed for them.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using System.Collections;
using System.Net.NetworkInformation;

public class SendBroadcast : MonoBehaviour
{

    public static SendBroadcast instance;
    /// <summary>Where the announcements go: the LAN broadcast address unless the start points it elsewhere.</summary>
    public static IPEndPoint broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, 8888);

    private void Awake()
    {
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(SendBroadcastMsg());
    }

    IEnumerator SendBroadcastMsg()
    {
        while (true)
        {
            // The wait comes first, so the first announcement goes out three seconds after Start.
            yield return new WaitForSeconds(3);
            Send();
        }
    }

    void Send()
    {
        // Any send failure is swallowed so the coroutine loop keeps running.
        try
        {
            UdpClient client = new UdpClient();
            client.EnableBroadcast = true;

            byte[] bytes = System.Text.Encoding.ASCII.GetBytes("Toolkit");
            client.Send(bytes, bytes.Length, broadcastEndPoint);
        }
        catch
        {

        }
    }

    void SendToAll()
    {
        foreach (NetworkInterface netINT in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (netINT != null)
            {
                Debug.Log("Testing interface: " + netINT.Name);
                // Interfaces whose IP properties cannot be read are logged and skipped.
                try {
                    Debug.Log("Index: " + netINT.GetIPProperties().UnicastAddresses.Count);
                }
                catch
                {
                    Debug.Log("Ethernet crash");
                    continue;
                }
                if (netINT.OperationalStatus == OperationalStatus.Up && netINT.SupportsMulticast)
                {
                    if ((netINT.NetworkInterfaceType == NetworkInterfaceType.Ethernet || netINT.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))     // Ignore loopback devices
                    {
                        Debug.Log("Step 1");
                        Debug.Log("Step 2");
                        netINT.GetIPProperties();

                        foreach (IPAddressInformation address in netINT.GetIPProperties().AnycastAddresses)
                        {
                            Debug.Log("Step 3: " + address);
                            if (address.Address.AddressFamily == AddressFamily.InterNetwork)      // that address is IPv4
                            {
                                Debug.Log("Step 4");
                                // Binding to port 0 on the interface address lets the system
                                // choose a free port and makes the packet leave from that address.
                                UdpClient client = new UdpClient(new IPEndPoint(address.Address, 0));
                                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                                // DontRoute keeps the broadcast on the directly attached network
                                // instead of passing it to a gateway.
                                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);

                                client.EnableBroadcast = true;
                                byte[] bytes = System.Text.Encoding.ASCII.GetBytes("Toolkit");
                                client.Send(bytes, bytes.Length, broadcastEndPoint);

                                Debug.Log("Sending data: " + address.Address);
                            }
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// The same one-shot send as Send, with ToolkitClose as the message; errors are ignored.
    /// </summary>
    public void SendClose()
    {
        try
        {
            UdpClient client = new UdpClient();
            client.EnableBroadcast = true;

            byte[] bytes = System.Text.Encoding.ASCII.GetBytes("ToolkitClose");
            client.Send(bytes, bytes.Length, broadcastEndPoint);
        }
        catch
        {

        }
    }

    /// <summary>
    /// Unlike SendClose this has no try block, so a socket error reaches the caller.
    /// </summary>
    public void SendCloseMTTouchClient()
    {
        UdpClient client = new UdpClient();
            client.EnableBroadcast = true;

            byte[] bytes = System.Text.Encoding.ASCII.GetBytes("TouchClientClose");
            client.Send(bytes, bytes.Length, broadcastEndPoint);
    }
}
