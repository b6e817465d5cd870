/*
 * Runs the Toolkit's main scene against an HTTP listener on a free loopback port whose base
 * address is passed in through ARKEN_WEB_BASE. Two exceptions are logged in a row. The test then
 * checks that only the first one shows an error prompt, keeps a time-stamped copy of the log and
 * posts one upload to the listener. Cleanup resets the logger's error flag, stops the listener and
 * restores the web base, both after the test and when the constructor fails.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Launcher
{
    /// <summary>The Toolkit's main scene with the servers' stand-in on loopback.</summary>
    public class ErrorLogTests : Tests.Arken.Core.ToolkitFolder
    {
        /// <summary>
        /// Started in the constructor and stopped in Cleanup; it stays null when the constructor
        /// fails before it is created, which Cleanup allows for.
        /// </summary>
        readonly HttpListener server;
        /// <summary>
        /// Folder that the listener serves from and writes posted requests into, under a posted
        /// subfolder.
        /// </summary>
        readonly string serverData;

        public ErrorLogTests()
        {
            try
            {
                serverData = Path.Combine(folder, "ServerData");
                Directory.CreateDirectory(serverData);
                // Binding a TCP listener to port 0 finds a free port; it is stopped again so that
                // the server can bind that port.
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                server = Servers.Program.Serve(port, serverData);
                // The address must be in place before StartMainScene, so the scene's web calls go
                // to this listener.
                Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", "http://127.0.0.1:" + port);
                StartMainScene();
            }
            catch { Cleanup(); Dispose(); throw; }
        }

        void Cleanup()
        {
            // The flag is static and marks that an error has already been handled; leaving it set
            // would make the next test's first exception look like a second one.
            DrasavoLogger.errorOccurred = false;
            if (server != null) server.Stop();
            Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", WebBase.None);
        }

        [Fact] // The first exception prompts, keeps a time-stamped copy of the log and uploads it; a second one does not
        public void FirstExceptionIsPromptedAndItsLogUploaded()
        {
            try
            {
                // Cleared again at the start of the test, because starting the scene may already
                // have set it.
                DrasavoLogger.errorOccurred = false;
                Debug.LogException(new InvalidOperationException("map failed"));
                // The second exception must not add a prompt, a log copy or an upload.
                Debug.LogException(new InvalidOperationException("second"));
                string posted = Path.Combine(serverData, "posted", "logs.log");
                // Waits up to about four seconds (200 rounds of 20 ms plus one frame each) for the
                // upload to show up on disk.
                for (int i = 0; i < 200 && !File.Exists(posted); i++)
                {
                    System.Threading.Thread.Sleep(20);
                    EngineHost.RunFrame();
                }
                string line = File.ReadAllText(posted);
                Assert.Contains("softwareSrc=Toolkit", line);
                // The message is URL-encoded in the posted form, so its space appears as %20.
                Assert.Contains("map%20failed", line);
                // Exactly one line in the post log shows that only the first exception was
                // uploaded.
                Assert.Single(File.ReadAllLines(posted));
                Assert.Single(Directory.GetFiles(FilePathLocation.LocalPath, "DrasavoLog-*.txt"));
                Assert.Single(UnityEngine.Object.FindObjectsOfType<ErrorPrompt>());
            }
            finally { Cleanup(); }
        }
    }
}
