/*
 * Listens on a UDP port for plain-text announcements from the local network. A coroutine starts
 * one asynchronous receive at a time, and each message is decoded as ASCII. TouchClient- messages
 * register a touch client by the text after the first dash and the sender's address. HotkeyApp and
 * HotkeyAppClose connect or close the OSC transmitter toward the sender.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using System.Collections;
using System.Net.NetworkInformation;
using extOSC;
using System.Threading.Tasks;

public class ReceiveBroadcast : MonoBehaviour
{
    /// <summary>The discovery port touch clients and the hotkey app announce themselves to.</summary>
    public static int port = 11811;
    private UdpClient _udpClient;
    public OSCTransmitter transmitter;
    /// <summary>
    /// True while a receive is pending, so the coroutine never starts a second one.
    /// </summary>
    bool inRoutine;
    /// <summary>
    /// Tracks the hotkey app link, so repeated HotkeyApp announcements do not reconnect and a close
    /// is handled only while connected.
    /// </summary>
    bool connected;

    void Start()
    {

        _udpClient = new UdpClient(port, AddressFamily.InterNetwork);
        connected = false;
        inRoutine = false;
        StartCoroutine(ReceiveBroadcastMsg());
    }

    void OnDestroy()
    {
        if (_udpClient != null)
        {
            _udpClient.Close();
            _udpClient = null;
        }
    }

    void JoinMulticast()
    {
        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        IPAddress multicastAddr = IPAddress.Parse("239.192.1.12");

        foreach (NetworkInterface NIC in networkInterfaces)
        {
            if (NIC.Supports(NetworkInterfaceComponent.IPv4) && NIC.OperationalStatus == OperationalStatus.Up)
            {
                UnicastIPAddressInformationCollection ips = NIC.GetIPProperties().UnicastAddresses;
                IPAddress ip = null;
                foreach (UnicastIPAddressInformation ipInfo in ips)
                {
                    if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ip = ipInfo.Address;
                        break;
                    }
                }

                if (ip != null)
                {
                    _udpClient.JoinMulticastGroup(multicastAddr, ip);
                }
            }
        }
    }

    IEnumerator ReceiveBroadcastMsg()
    { 
        while (true)
        {
            if (!inRoutine)
            {
                // The coroutine does not wait on the returned Task; the inRoutine flag is what
                // keeps another receive from starting before this one finishes.
                yield return AsyncResultConnect();
            }
            yield return null;
        }
    }

    private async Task AsyncResultConnect()
    {
        inRoutine = true;
        Debug.Log("Waiting for connection: " + connected);
        UdpReceiveResult receiveResult;
        try
        {
            receiveResult = await _udpClient.ReceiveAsync();
        }
        catch
        {
            Debug.Log("Socket closed");
            return;
        }

        Debug.Log("Received: " + receiveResult.RemoteEndPoint.Address + " -- " + System.Text.Encoding.ASCII.GetString(receiveResult.Buffer));


        string ipSent = System.Text.Encoding.ASCII.GetString(receiveResult.Buffer);
        if (ipSent.StartsWith("TouchClient-"))
        {
            // For the message "TouchClient-abc" the name passed is "abc".
            TouchClientConnectionManager.AddTouchClient(ipSent.Substring(ipSent.IndexOf('-') + 1), receiveResult.RemoteEndPoint.Address.ToString());
        }

        // Matching is on the exact whole message, so any trailing bytes keep these branches from
        // running.
        if (System.Text.Encoding.ASCII.GetString(receiveResult.Buffer) == "HotkeyApp" && connected == false)
        {
            transmitter.RemoteHost = receiveResult.RemoteEndPoint.Address.ToString();
            transmitter.Connect();
            PromptManager.TempPrompt("Connected to Quavobex Toolkit", 1.5f);
            connected = true;

        }
        else if (System.Text.Encoding.ASCII.GetString(receiveResult.Buffer) == "HotkeyAppClose" && connected == true)
        {
            transmitter.Close();
            PromptManager.TempPrompt("Quavobex Toolkit disconnected", 1.5f);
            connected = false;
          
        }

        inRoutine = false;
    }
}
