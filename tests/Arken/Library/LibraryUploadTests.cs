using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>The community map upload, in the running main scene with ARKEN_FTP_BASE pointing at the servers' FTP stand-in.</summary>
    public class LibraryUploadTests : Tests.Arken.Core.ToolkitFolder, IDisposable
    {
        readonly TcpListener ftp;

        public LibraryUploadTests()
        {
            try
            {
                Directory.CreateDirectory(Path.Combine(folder, "server"));
                File.WriteAllText(Path.Combine(folder, "server", "accounts.txt"), "mapper|pw1|m@example.org\n");
                ftp = Servers.Ftp.Serve(0, Path.Combine(folder, "server"));
                Environment.SetEnvironmentVariable("ARKEN_FTP_BASE", "ftp://127.0.0.1:" + ((IPEndPoint)ftp.LocalEndpoint).Port);
                StartMainScene();
            }
            catch { ((IDisposable)this).Dispose(); throw; }
        }

        void IDisposable.Dispose()
        {
            ftp?.Stop();
            Environment.SetEnvironmentVariable("ARKEN_FTP_BASE", null);
            base.Dispose();
        }

        [Fact]
        public void TheUploadButtonSendsTheOpenMapToTheFtpServer()
        {
            ConfigFileManager.SetConfigVariable("UploadUsername", "mapper");
            ConfigFileManager.SetConfigVariable("UploadPassword", "pw1");
            bool loaded = false;
            DrasavoMapUpgradeEvent onLoaded = m => loaded = true;
            MapManagerUpgrade.OnMapLoaded += onLoaded;
            MapManagerUpgrade.instance.NewMapPublic();
            Until(() => loaded);
            MapManagerUpgrade.OnMapLoaded -= onLoaded;
            MapManagerUpgrade.SaveMap();
            Until(() => UnityEngine.Object.FindObjectOfType<TextEntryPrompt>() != null);
            UnityEngine.Object.FindObjectOfType<TextEntryPrompt>().textInput.text = "Crypt";
            Input.SetKey(KeyCode.Return, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Return, false);
            string map = FilePathLocation.ReturnMapBasePath() + "Crypt.rwmap";
            Until(() => File.Exists(map) && File.Exists(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath));

            // The panel of the map export menu, opened by its menu link: the accept box enables the upload button.
            ContentLinkManager.ProcessLink("Menu - Export - Export");
            EngineHost.RunFrame();
            CommunityUpload upload = CartographerTierMenuActivation.instance.t2MapExport.objs[0].GetComponentInChildren<CommunityUpload>();
            ExecuteEvents.Execute(upload.acceptCheckbox.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            ExecuteEvents.Execute(upload.uploadButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

            string uploaded = Path.Combine(folder, "server", "uploads", "ftp", "maps.example", "Maps", "Crypt.rwmap");
            // One 1024-byte chunk a frame; the server keeps the file once the data connection closes.
            for (long i = 0; i < new FileInfo(map).Length / 1024 + 600 && !File.Exists(uploaded); i++)
                EngineHost.RunFrame();
            Until(() => File.Exists(uploaded));
            Assert.Equal(File.ReadAllBytes(map), File.ReadAllBytes(uploaded));
        }

        /// <summary>Runs frames until the condition holds (saves and the FTP server work on other threads), 20 s at most.</summary>
        static void Until(Func<bool> condition)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(20); !condition() && DateTime.UtcNow < end; System.Threading.Thread.Sleep(1))
                EngineHost.RunFrame();
        }
    }
}
