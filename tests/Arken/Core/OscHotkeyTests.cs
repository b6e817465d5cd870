/*
 * Sends one OSC message over UDP loopback to the running main scene and checks that it fires the
 * hotkey bound to the message's string argument. A free port is found first and passed through an
 * environment variable before the scene starts. The frame loop is then pumped until
 * InputManager.OnHotkeyPressed reports a function name or the wait runs out. The finally block
 * removes the handler and the variable so later tests do not inherit them.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Core
{
    public class OscHotkeyTests : ToolkitFolder
    {
        /// <summary>An OSC "/HKEYAPP" message over loopback presses the hotkey bound to that app ID.</summary>
        [Fact]
        public void OscAppButtonPressesItsHotkey()
        {
            int port;
            // Binding to port 0 lets the OS pick a free loopback port; the probe client is
            // disposed at once, so the port is released for the scene to bind.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            // Set before StartMainScene, so the scene started next finds the probed port already
            // in place.
            Environment.SetEnvironmentVariable("ARKEN_OSC_PORT", port.ToString());
            string pressed = null;
            // Kept in a variable so the same delegate instance can be unsubscribed in the finally
            // block; a new lambda there would not match.
            StringEvent onPressed = f => pressed = f;
            try
            {
                StartMainScene();
                // Binds "Undo" to a hotkey keyed by the string "deck-7", the same string the OSC
                // message carries below.
                HotkeyManager.AssignHotkey("Undo", new HotkeyManager.Hotkey("deck-7", false, false), false);
                InputManager.OnHotkeyPressed += onPressed;
                byte[] packet = new extOSC.OSCMessage("/HKEYAPP", extOSC.OSCValue.String("deck-7")).ToPacket();
                using (var sender = new UdpClient()) sender.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
                // Up to 200 rounds of 5 ms sleep plus one engine frame give the UDP receive
                // roughly a second to arrive; the loop stops as soon as a press is seen.
                for (int i = 0; i < 200 && pressed == null; i++) { System.Threading.Thread.Sleep(5); EngineHost.RunFrame(); }
                Assert.Equal("Undo", pressed);
            }
            finally
            {
                // OnHotkeyPressed is static, so the handler must be removed even when an assertion
                // fails, or it would keep writing into this test's local in later tests.
                InputManager.OnHotkeyPressed -= onPressed;
                Environment.SetEnvironmentVariable("ARKEN_OSC_PORT", null);
            }
        }
    }
}
