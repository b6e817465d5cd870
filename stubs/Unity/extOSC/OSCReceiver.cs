// Stand-in for extOSC's OSCReceiver: receives OSC over UDP on LocalPort and calls bound callbacks on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using extOSC.Core;
using UnityEngine;

namespace extOSC.Core
{
    /// <summary>
    /// A callback bound to an address; Bind returns it and Unbind takes it back.
    /// </summary>
    public interface IOSCBind
    {
    }
}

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

        readonly List<Binding> binds = new List<Binding>();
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
                foreach (Binding bind in binds.ToArray())
                {
                    if (bind.Address == message.Address)
                    {
                        bind.Callback(message);
                    }
                }
            }
        }

        void OnDestroy()
        {
            Close();
        }

        public IOSCBind Bind(string address, Action<OSCMessage> callback)
        {
            Binding bind = new Binding { Address = address, Callback = callback };
            binds.Add(bind);
            return bind;
        }

        public void Unbind(IOSCBind bind)
        {
            binds.Remove((Binding)bind);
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

        class Binding : IOSCBind
        {
            public string Address;
            public Action<OSCMessage> Callback;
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
