using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>
    /// A window opened from its Arkenbar link in the running main scene, worked through its frame,
    /// its taskbar button and the Arkenbar button's menu.
    /// </summary>
    public class WindowFrameTests : ToolkitFolder
    {
        const string Name = "Enabled Packs";
        readonly ArkenBarButton barButton;

        public WindowFrameTests()
        {
            try
            {
                int port;
                using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
                System.Environment.SetEnvironmentVariable("ARKEN_OSC_PORT", port.ToString());
                try { StartMainScene(); }
                finally { System.Environment.SetEnvironmentVariable("ARKEN_OSC_PORT", null); }
                // Pinned as a user does: the window opened by an outside link (OSC "/CLINK"), its
                // header's link button dragged onto the bar and let go there, then the window closed.
                byte[] packet = new extOSC.OSCMessage("/CLINK", extOSC.OSCValue.String("WINDOW|" + Name)).ToPacket();
                using (var sender = new UdpClient()) sender.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
                GameObject window = null;
                for (int i = 0; i < 200 && window == null; i++) { Thread.Sleep(5); EngineHost.RunFrame(); window = WindowManager.WindowObjectForName(Name, Name.ToLower()); }
                DropAt(Child(window, "Link"), DrasavoBar.instance.transform.position + Vector3.down * 300);
                Click(Child(window, "Close"));
                EngineHost.RunFrame();
                barButton = DrasavoBar.instance.holder.GetComponentInChildren<ArkenBarButton>();
            }
            catch { Dispose(); throw; }
        }

        internal static PointerEventData Pointer(Vector2 position, PointerEventData.InputButton button = PointerEventData.InputButton.Left, int clicks = 1)
        {
            return new PointerEventData(EventSystem.current) { button = button, position = position, clickCount = clicks };
        }

        internal static void Click(GameObject g, PointerEventData.InputButton button = PointerEventData.InputButton.Left, int clicks = 1)
        {
            ExecuteEvents.Execute(g, Pointer(g.transform.position, button, clicks), ExecuteEvents.pointerClickHandler);
        }

        internal static GameObject Child(GameObject root, string name)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t.gameObject;
            return null;
        }

        /// <summary>Presses on the object, moves the mouse by the offset over a few frames dragging it, and lets go.</summary>
        internal static void Drag(GameObject g, Vector2 from, Vector2 by)
        {
            Input.SetMousePosition(from);
            EngineHost.RunFrame();
            ExecuteEvents.Execute(g, Pointer(from), ExecuteEvents.pointerDownHandler);
            for (int i = 1; i <= 4; i++)
            {
                Input.SetMousePosition(from + by * (i / 4f));
                EngineHost.RunFrame();
                ExecuteEvents.Execute(g, Pointer(from + by * (i / 4f)), ExecuteEvents.dragHandler);
            }
            ExecuteEvents.Execute(g, Pointer(from + by), ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(g, Pointer(from + by), ExecuteEvents.endDragHandler);
            EngineHost.RunFrame();
        }

        /// <summary>Drags the object and lets go with the pointer over the point.</summary>
        static void DropAt(GameObject g, Vector2 at)
        {
            Input.SetMousePosition(at);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            ExecuteEvents.Execute(g, Pointer(at), ExecuteEvents.dragHandler);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
        }

        GameObject OpenFromBar()
        {
            Click(barButton.gameObject);
            EngineHost.RunFrames(3);
            return WindowManager.WindowObjectForName(Name, Name.ToLower());
        }

        /// <summary>A left click on the Arkenbar's window link opens the window and plays the button's fade.</summary>
        [Fact]
        public void ArkenbarLinkOpensItsWindowWithTheFade()
        {
            Assert.False(WindowManager.WindowOpened(Name, Name.ToLower()));
            UISettings.selectionFadeEffect = true;
            Assert.NotNull(OpenFromBar());
            SidePanelButtonFade fade = barButton.fadebutton;
            Assert.True(fade.gameObject.activeSelf);
            Assert.InRange(fade.transform.localPosition.x, 1f, 149f);
            Assert.Same(barButton.GetComponent<DrasavoUIRawImage>().texture, fade.GetComponent<DrasavoUIRawImage>().texture);
        }

        /// <summary>The Arkenbar button of a window opened from the bar is lit while it is open, unlit once it closes.</summary>
        [Fact]
        public void ArkenbarButtonIsLitWhileItsWindowIsOpen()
        {
            GameObject window = OpenFromBar();
            Assert.True(barButton.GetComponent<ArkenButton>().toggledOn);
            Click(Child(window, "Close"));
            EngineHost.RunFrames(2);
            Assert.False(barButton.GetComponent<ArkenButton>().toggledOn);
        }

        /// <summary>A window link dragged over the map and let go there throws nothing and leaves no dragged image.</summary>
        [Fact]
        public void LinkLetGoOverTheMapLeavesNoDraggedImage()
        {
            GameObject window = OpenFromBar();
            EngineHost.RunFrames(5);
            int thrown = 0;
            Application.LogCallback onLog = (m, s, t) => { if (t == LogType.Exception) thrown++; };
            Application.logMessageReceived += onLog;
            try { DropAt(Child(window, "Link"), new Vector2(Screen.width * 0.6f, Screen.height * 0.2f)); }
            finally { Application.logMessageReceived -= onLog; }
            Assert.Equal(0, thrown);
            Assert.Null(Object.FindObjectOfType<DraggedContent>());
        }

        /// <summary>The header drags the window and the position is kept in config; the corner handle resizes it and the size is kept.</summary>
        [Fact]
        public void HeaderMovesAndCornerResizesTheWindow()
        {
            GameObject window = OpenFromBar();
            var ui = window.GetComponent<ArkenWindowUI>();
            Vector3 before = window.transform.localPosition;
            GameObject header = Child(window, "Header");
            Drag(header, header.transform.position, new Vector2(60, -40));
            Assert.Equal(before + new Vector3(60, -40, 0), window.transform.localPosition);
            Assert.Equal(before.x + 60, ConfigFileManager.GetVariable(Name + "WindowPosX", 0f), 3);
            Assert.Equal(before.y - 40, ConfigFileManager.GetVariable(Name + "WindowPosY", 0f), 3);

            ExecuteEvents.Execute(ui.resizer.gameObject, Pointer(ui.resizer.position), ExecuteEvents.pointerEnterHandler);
            Assert.Equal(CursorManager.CursorHovering.ResizeableTopLeft, CursorManager.CurrentCursor);
            Vector2 corner = window.transform.position + new Vector3(100, -100);
            ui.resizer.position = corner;
            Drag(ui.resizer.gameObject, corner, new Vector2(400, -350));
            var size = window.GetComponent<RectTransform>().sizeDelta;
            Assert.Equal(new Vector2(500, 450), size);
            Assert.Equal(500f, ConfigFileManager.GetVariable(Name + "WindowSizeX", 0f));
            Assert.Equal(450f, ConfigFileManager.GetVariable(Name + "WindowSizeY", 0f));
            Assert.Equal(Vector2.zero, ui.resizer.anchoredPosition);
        }

        /// <summary>A double click on the header and the fullscreen button toggle fullscreen; minimise hides it, its taskbar button brings it back, then minimises the front window; the taskbar's close button closes it.</summary>
        [Fact]
        public void FullscreenMinimiseAndTaskbar()
        {
            GameObject window = OpenFromBar();
            ArkenWindow state = WindowManager.WindowForName(Name, Name.ToLower());
            Click(Child(window, "Header"), clicks: 2);
            Assert.True(state.IsFullScreen);
            Assert.Equal("Set windowed", Child(window, "Fullscreen").GetComponent<TooltipTextObject>().highlightText);
            Click(Child(window, "Fullscreen"));
            Assert.False(state.IsFullScreen);

            Click(Child(window, "Minimise"));
            Assert.False(window.activeSelf);
            Assert.True(state.IsMinimised);
            var taskbarButton = Object.FindObjectOfType<TaskbarWindowButton>();
            Assert.Equal(Name, taskbarButton.GetComponent<DrasavoTextImageButton>().Text);
            Assert.False(taskbarButton.GetComponent<DrasavoTextImageButton>().toggledOn);
            Click(taskbarButton.gameObject);
            Assert.True(window.activeSelf);
            Assert.False(state.IsMinimised);
            Click(taskbarButton.gameObject);
            Assert.False(window.activeSelf);

            string closed = null;
            StringStringEvent onClosed = (n, t) => closed = n;
            WindowManager.OnWindowClosed += onClosed;
            try
            {
                Click(taskbarButton.closeBtn);
                EngineHost.RunFrame();
            }
            finally { WindowManager.OnWindowClosed -= onClosed; }
            Assert.Equal(Name, closed);
            Assert.False(WindowManager.WindowOpened(Name, Name.ToLower()));
            Assert.True(taskbarButton == null);
        }

        /// <summary>Dragging the link button drags a "WINDOW|" link (Escape drops it); the taskbar's minimise-all button hides every window; the close button closes it and it reopens where it was.</summary>
        [Fact]
        public void LinkMinimiseAllAndCloseButtons()
        {
            GameObject window = OpenFromBar();
            GameObject link = Child(window, "Link");
            ContentItem started = null;
            ContentItemEvent onStarted = c => started = c;
            DraggedContent.OnContentDragStarted += onStarted;
            try { ExecuteEvents.Execute(link, Pointer(link.transform.position), ExecuteEvents.dragHandler); }
            finally { DraggedContent.OnContentDragStarted -= onStarted; }
            var dragged = Object.FindObjectOfType<DraggedContent>();
            Assert.NotNull(dragged);
            Assert.Equal("WINDOW|" + Name, started.FilePath);
            // Escape drops it; the drag ends with the next release of the left button.
            Input.SetKey(KeyCode.Escape, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Escape, false);
            EngineHost.RunFrame();
            Assert.True(dragged == null);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
            Assert.False(DraggedContent.dragging);

            Click(GameObject.Find("MinimiseAllWindows"));
            Assert.False(window.activeSelf);
            Assert.True(WindowManager.WindowForName(Name, Name.ToLower()).IsMinimised);
            Click(Object.FindObjectOfType<TaskbarWindowButton>().gameObject);
            Assert.True(window.activeSelf);

            Drag(Child(window, "Header"), Child(window, "Header").transform.position, new Vector2(30, -20));
            Vector3 kept = window.transform.localPosition;
            Click(Child(window, "Close"));
            EngineHost.RunFrame();
            Assert.False(WindowManager.WindowOpened(Name, Name.ToLower()));
            Assert.Equal(kept, OpenFromBar().transform.localPosition);
        }

        /// <summary>A window moved to a place with a fraction, kept at exit, opens there at the next start on the same data.</summary>
        [Fact]
        public void WindowMovedToAFractionalPlaceOpensThereAfterARestart()
        {
            GameObject window = OpenFromBar();
            Drag(Child(window, "Header"), Child(window, "Header").transform.position, new Vector2(60.67f, -40.5f));
            Vector3 kept = window.transform.localPosition;
            Application.Quit();
            Click(Child(Object.FindObjectOfType<YesNoPrompt>().gameObject, "Yes"));
            for (int i = 0; i < 300 && !EngineHost.QuitRequested; i++) EngineHost.RunFrame();

            StartAgain();
            Click(DrasavoBar.instance.holder.GetComponentInChildren<ArkenBarButton>().gameObject);
            EngineHost.RunFrames(3);
            Vector3 opened = WindowManager.WindowObjectForName(Name, Name.ToLower()).transform.localPosition;
            Assert.Equal(kept.x, opened.x, 3);
            Assert.Equal(kept.y, opened.y, 3);
        }

        /// <summary>A window's header buttons take their own colours; hovering one lights it with the hand cursor.</summary>
        [Fact]
        public void HeaderButtonsTakeTheirColoursAndLightOnHover()
        {
            GameObject window = OpenFromBar();
            var close = Child(window, "Close").GetComponent<DrasavoImageButton>();
            var minimise = Child(window, "Minimise").GetComponent<DrasavoImageButton>();
            Assert.Equal((Color)UISettings.DrasavoWindowCloseBtn, close.targetGraphic.color);
            Assert.Equal((Color)UISettings.DrasavoWindowMinimiseBtn, minimise.targetGraphic.color);

            ExecuteEvents.Execute(close.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            Assert.Equal(CursorManager.CursorHovering.Clickable, CursorManager.CurrentCursor);
            Assert.NotEqual((Color)UISettings.DrasavoWindowCloseBtn, close.targetGraphic.color);
        }

        /// <summary>The bar's add button offers a divider, a heading (typed into its prompt) and a website link, which must hold "://"; each goes to the bar's end and into DrasavoBar.rwbar.</summary>
        [Fact]
        public void AddButtonPutsDividerHeadingAndWebLinkOnTheBar()
        {
            AddToBar("Divider");
            AddToBar("Heading", "Monsters");
            AddToBar("Website link", "example.org");
            AddToBar("Website link", "https://example.org");
            var saved = (KVPOrderedList<string>)FilesManager.LoadFile(FilePathLocation.miscPath + "DrasavoBar.rwbar");
            Assert.Equal(new[] { "WINDOW|" + Name, "ARKENBAR|DIVIDER", "ARKENBAR|Monsters", "https://example.org" }, saved.Ordered.Select(e => e.Value));
            var buttons = DrasavoBar.instance.holder.GetComponentsInChildren<ArkenBarButton>();
            Assert.Equal(new[] { 0, 1, 2, 3 }, buttons.Select(b => b.Order));
            Assert.Equal("Monsters", buttons[2].GetComponent<TooltipTextObject>().highlightText);
        }

        /// <summary>A link let go over a bar button goes in at that button's place, before it.</summary>
        [Fact]
        public void LinkDroppedOnABarButtonGoesInAtItsPlace()
        {
            GameObject window = OpenFromBar();
            AddToBar("Divider");
            var divider = DrasavoBar.instance.holder.GetComponentsInChildren<ArkenBarButton>()[1];
            DropAt(Child(window, "Link"), divider.transform.position);
            var saved = (KVPOrderedList<string>)FilesManager.LoadFile(FilePathLocation.miscPath + "DrasavoBar.rwbar");
            Assert.Equal(new[] { "WINDOW|" + Name, "WINDOW|" + Name, "ARKENBAR|DIVIDER" }, saved.Ordered.Select(e => e.Value));
            Assert.Equal(3, DrasavoBar.instance.holder.GetComponentsInChildren<ArkenBarButton>().Length);
        }

        static void AddToBar(string row, string typed = null)
        {
            Click(GameObject.Find("AddArkenbarContent"));
            EngineHost.RunFrame();
            var rows = Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>();
            Click(rows.First(r => r.GetComponent<TextButton>().Text == row).gameObject);
            EngineHost.RunFrames(2);
            if (typed == null) return;
            var prompt = Object.FindObjectOfType<TextEntryPrompt>();
            SettingsPanelTests.Type(prompt.textInput, typed);
            Click(prompt.confirmButton.gameObject);
            EngineHost.RunFrames(2);
        }

        /// <summary>A right click on the Arkenbar button opens its menu (rows and a divider); "Remove from Arkenbar" removes the button and saves the bar.</summary>
        [Fact]
        public void ArkenbarMenuRemovesTheButton()
        {
            Click(barButton.gameObject, PointerEventData.InputButton.Right);
            EngineHost.RunFrame();
            var menu = Object.FindObjectOfType<RightClickMenu2>();
            Assert.Equal("Arkenbar button", menu.myHeadingText.text);
            var rows = menu.buttonList.GetComponentsInChildren<RightClickButton2>();
            Assert.Equal(3, rows.Length);
            Assert.Equal(4, menu.buttonList.childCount);
            Click(rows[2].gameObject);
            EngineHost.RunFrames(2);
            Assert.True(menu == null);
            Assert.Empty(DrasavoBar.instance.holder.GetComponentsInChildren<ArkenBarButton>());
            Assert.DoesNotContain("Enabled Packs", System.IO.File.ReadAllText(FilePathLocation.miscPath + "DrasavoBar.rwbar"));
        }

        /// <summary>Hovering the Arkenbar button shows its tooltip on the popup canvas; leaving removes it.</summary>
        [Fact]
        public void TooltipShowsOnHoverAndGoesOnExit()
        {
            GameObject button = barButton.gameObject;
            Input.SetMousePosition(button.transform.position);
            EngineHost.RunFrame();
            ExecuteEvents.Execute(button, Pointer(button.transform.position), ExecuteEvents.pointerEnterHandler);
            // (A box the start left under the resting pointer may be open too.)
            var box = System.Array.Find(Object.FindObjectsOfType<TooltipText>(), t => t.myText.text == "UI Window: " + Name);
            Assert.NotNull(box);
            Assert.Same(CanvasManager.PopupCanvas, box.transform.parent);

            Input.SetMousePosition(new Vector2(-500, -500));
            ExecuteEvents.Execute(button, Pointer(new Vector2(-500, -500)), ExecuteEvents.pointerExitHandler);
            EngineHost.RunFrame();
            Assert.True(box == null);
        }
    }
}
