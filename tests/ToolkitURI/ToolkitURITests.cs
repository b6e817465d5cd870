/*
 * Tests ToolkitURI.exe by running a copy of it under Mono in a temporary folder, with Mono's
 * registry redirected into a subfolder. Run passes the arguments and requires exit code 0 within
 * 30 s; ReadKey reads a registry value back from Mono's files. The tests check the keys written,
 * the "Registered" marker and URI.txt in the exe's folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.ToolkitURI
{
    /// <summary>Runs the built ToolkitURI.exe under Mono in a folder of its own, with a registry folder of its own.</summary>
    public class ToolkitURITests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so runs never share files or registry.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "toolkituri-" + Guid.NewGuid().ToString("N"));
        string Registry => Path.Combine(folder, "registry");
        string Exe => Path.Combine(folder, "ToolkitURI.exe");

        public ToolkitURITests()
        {
            Directory.CreateDirectory(Registry);
            // The exe is copied so that the files it writes next to itself land in this folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolkitURI.exe"), Exe);
        }

        public void Dispose() { Directory.Delete(folder, true); }

        void Run(params string[] args)
        {
            // Each argument is wrapped in quotes so that spaces do not split it.
            string line = "\"" + Exe + "\"";
            foreach (string a in args) line += " \"" + a + "\"";
            var info = new ProcessStartInfo("mono", line) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = folder };
            // Sends Mono's registry writes into the test's own folder.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            using (Process p = Process.Start(info))
            {
                // Standard output is read to the end first; a full pipe would otherwise stall the
                // child before WaitForExit.
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        string ReadKey(string path, string name)
        {
            // Mono keeps each key as a lower-cased folder holding values.xml.
            string xml = File.ReadAllText(Path.Combine(Registry, "ClassesRoot", path.ToLowerInvariant(), "values.xml"));
            var doc = System.Xml.Linq.XDocument.Parse(xml);
            foreach (var v in doc.Root.Elements("value"))
                if ((string)v.Attribute("name") == name) return v.Value;
            return null;
        }

        [Fact]
        public void RegistersTheLinkSchemeAndAgainOnASecondRun()
        {
            Run();
            Assert.Equal("", ReadKey("QuavobexMT", "URL Protocol"));
            // The open command is the exe's full path followed by a quoted "%1".
            Assert.Equal(folder + Path.DirectorySeparatorChar + "ToolkitURI.exe \"%1\"", ReadKey(Path.Combine("QuavobexMT", "shell", "open", "command"), ""));
            Assert.True(File.Exists(Path.Combine(folder, "Registered")));
            File.Delete(Path.Combine(folder, "Registered"));
            Run();
            Assert.True(File.Exists(Path.Combine(folder, "Registered")));
        }

        [Fact]
        public void SavesALaunchedLinkOverwritingTheLastAndKeepsOneWithNoColonWhole()
        {
            Run("QuavobexMT:a%20b%7Cc");
            // The part after the scheme is percent-decoded: "a%20b%7Cc" is saved as "a b|c".
            Assert.Equal("a b|c", File.ReadAllText(Path.Combine(folder, "URI.txt")));
            Run("QuavobexMT:Window%7CNotes");
            Assert.Equal("Window|Notes", File.ReadAllText(Path.Combine(folder, "URI.txt")));
            Run("plain%20text");
            Assert.Equal("plain text", File.ReadAllText(Path.Combine(folder, "URI.txt")));
            // A run with a link argument writes no "Registered" marker.
            Assert.False(File.Exists(Path.Combine(folder, "Registered")));
        }
    }
}
