// Stand-in for extOSC's OSCReceiver: receives OSC over UDP on LocalPort and calls bound callbacks on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace extOSC
{
    /// <summary>
    /// Packets are read on a background thread and queued; Update, called by the frame loop, hands
    /// each queued message to the callbacks bound to its exact address. It listens from Start when
    /// LocalPort is set, and again after Connect.
    /// </summary>
    public class OSCReceiver : MonoBehaviour
    {
        /// <summary>
        /// Shared receiver; the project assigns it (EverythingManager).
        /// </summary>
        public static OSCReceiver instance;

        public int LocalPort;

        readonly List<KeyValuePair<string, Action<OSCMessage>>> binds = new List<KeyValuePair<string, Action<OSCMessage>>>();
        readonly ConcurrentQueue<OSCMessage> received = new ConcurrentQueue<OSCMessage>();
        UdpClient client;
        Thread thread;

        void Start()
        {
            if (LocalPort > 0 && client == null)
            {
                Connect();
            }
        }

        void Update()
        {
            OSCMessage message;
            while (received.TryDequeue(out message))
            {
                foreach (KeyValuePair<string, Action<OSCMessage>> bind in binds.ToArray())
                {
                    if (bind.Key == message.Address)
                    {
                        bind.Value(message);
                    }
                }
            }
        }

        void OnDestroy()
        {
            Close();
        }

        public void Bind(string address, Action<OSCMessage> callback)
        {
            binds.Add(new KeyValuePair<string, Action<OSCMessage>>(address, callback));
        }

        /// <summary>
        /// (Re)opens the socket on LocalPort and starts the receiving thread.
        /// </summary>
        public void Connect()
        {
            Close();
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, LocalPort));
            client = udp;
            thread = new Thread(() => Receive(udp));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
            thread = null;
        }

        void Receive(UdpClient udp)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    foreach (OSCMessage m in OSCMessage.FromPacket(data, 0, data.Length))
                    {
                        received.Enqueue(m);
                    }
                }
                catch (FormatException)
                {
                    // Not an OSC packet: dropped.
                }
            }
        }
    }
}
