// Stand-in for extOSC's OSCTransmitter: sends OSC messages over UDP to RemoteHost:RemotePort.
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace extOSC
{
    /// <summary>
    /// Sends only while connected. A multicast or broadcast remote host is refused: Connect leaves
    /// the transmitter closed and throws.
    /// </summary>
    public class OSCTransmitter : MonoBehaviour
    {
        /// <summary>
        /// Shared transmitter. The project reads it but never assigns it, so the first transmitter
        /// to wake takes the place.
        /// </summary>
        public static OSCTransmitter instance;

        public string RemoteHost = "";
        public int RemotePort;

        UdpClient client;
        IPEndPoint remote;

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        void OnDestroy()
        {
            Close();
            if (instance == this)
            {
                instance = null;
            }
        }

        public void Connect()
        {
            Close();
            IPAddress address;
            if (!IPAddress.TryParse(RemoteHost, out address))
            {
                address = Array.Find(Dns.GetHostAddresses(RemoteHost), a => a.AddressFamily == AddressFamily.InterNetwork);
                if (address == null) throw new SocketException((int)SocketError.HostNotFound);
            }
            if (IsGroupOrBroadcast(address))
            {
                throw new InvalidOperationException("OSC transmitter refuses multicast/broadcast host " + address);
            }
            remote = new IPEndPoint(address, RemotePort);
            client = new UdpClient(address.AddressFamily);
        }

        public void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        public void Send(OSCMessage message)
        {
            if (client == null || message == null)
            {
                return;
            }
            byte[] packet = message.ToPacket();
            client.Send(packet, packet.Length, remote);
        }

        public void Send(string address, string value)
        {
            Send(new OSCMessage(address, OSCValue.String(value)));
        }

        static bool IsGroupOrBroadcast(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return address.IsIPv6Multicast;
            }
            byte[] b = address.GetAddressBytes();
            return (b[0] >= 224 && b[0] <= 239) || b[3] == 255 || address.Equals(IPAddress.Broadcast);
        }
    }
}
