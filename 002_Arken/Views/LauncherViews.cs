using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using TMPro;
using Unity.RenderStreaming;
using UnityEngine;
using UnityEngine.UI;
using extOSC;
using static CoreViews;

/// <summary>
/// The Toolkit side of the launcher part: the touch client, display and screen-profile views, and
/// what the main scene holds for them (the LAN discovery and OSC transmitter, the touch and
/// streaming managers, the player canvas and the display and touch settings panels).
/// </summary>
public static class LauncherViews
{
    public static void Register()
    {
        Resources.Register("Prefabs/UI/Touch/TouchClientBtn", () =>
        {
            GameObject g = Node("TouchClientBtn", null, typeof(DetectedTouchClientBtn));
            DetectedTouchClientBtn b = g.GetComponent<DetectedTouchClientBtn>();
            b.clientNameText = Text(g);
            b.connectBtn = TextButton("Connect", g.transform);
            b.connectBtn.onClick.AddListener(b.Connect);
            return g;
        });
        Resources.Register("Prefabs/UI/Settings/ScreenProfileButton", () =>
        {
            GameObject g = Node("ScreenProfileButton", null, typeof(DrasavoText), typeof(DrasavoTextImageButton), typeof(ScreenProfileButton));
            ScreenProfileButton b = g.GetComponent<ScreenProfileButton>();
            b.myBtn = g.GetComponent<DrasavoTextImageButton>();
            b.myBtn.targetGraphic = b.myBtn.textComponent = g.GetComponent<DrasavoText>();
            b.myBtn.onClick.AddListener(b.SelectProfile);
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/HotkeyPrompt", () =>
        {
            GameObject g = Filled<HotkeyPrompt>("HotkeyPrompt");
            HotkeyPrompt prompt = g.GetComponent<HotkeyPrompt>();
            prompt.confirmButton.onClick.AddListener(prompt.ConfirmHotkey);
            prompt.resetButton.onClick.AddListener(prompt.ResetHotkey);
            return g;
        });
        // Media shown on the player screen: the frame, the image and the (hidden) video player.
        Resources.Register("Prefabs/UI/Windows/PlayerImageWindow", () =>
        {
            GameObject g = Node("PlayerImageWindow", null, typeof(Image), typeof(PlayerScreenImageWindow));
            PlayerScreenImageWindow w = g.GetComponent<PlayerScreenImageWindow>();
            w.t = g.GetComponent<RectTransform>();
            w.frame = g.GetComponent<Image>();
            w.img = Node("Image", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            w.myImgVideo = Node("Video", g.transform, typeof(RenderHeads.Media.AVProVideo.MediaPlayer)).GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
            w.myImgVideo.gameObject.SetActive(false);
            return g;
        });
        // The hotkeys panel's rows: a profile (select, delete), a function (add a key) and one bound key (remove).
        Resources.Register("Prefabs/UI/Settings/HotkeyProfileButton", () =>
        {
            TextButton button = TextButton("HotkeyProfileButton", null);
            button.gameObject.AddComponent<MultiMenuHighlight>().textBtn = button;
            HotkeyProfileButton profile = button.gameObject.AddComponent<HotkeyProfileButton>();
            button.onClick.AddListener(profile.SelectProfile);
            TextButton delete = TextButton("Delete", button.transform);
            delete.onClick.AddListener(profile.DeleteProfile);
            profile.deleteButton = delete.gameObject;
            return button.gameObject;
        });
        Resources.Register("Prefabs/UI/Settings/HotkeySettingsButton", () =>
        {
            GameObject g = Filled<HotkeySettingsButton>("HotkeySettingsButton");
            HotkeySettingsButton row = g.GetComponent<HotkeySettingsButton>();
            TextButton("AddHotkey", g.transform).onClick.AddListener(row.AddNewHotkey);
            return g;
        });
        Resources.Register("Prefabs/UI/Settings/HotkeySettingsHotkeyButton", () =>
        {
            GameObject g = Filled<HotkeySettingsHKeyButton>("HotkeySettingsHotkeyButton");
            HotkeySettingsHKeyButton key = g.GetComponent<HotkeySettingsHKeyButton>();
            TextButton("Remove", g.transform).onClick.AddListener(key.RemoveHotkey);
            return g;
        });
        Resources.Register("Prefabs/UI/T3Divider", () => Node("T3Divider", null, typeof(Image)));
        Resources.Register("Prefabs/UI/Settings/ActiveDisplayUI", () => Filled<ActiveDisplayUI>("ActiveDisplayUI"));
        Resources.Register("Prefabs/UI/Settings/ScreenSelectionButton", () =>
        {
            GameObject g = Filled<ScreenSelectionButton>("ScreenSelectionButton");
            g.GetComponent<ScreenSelectionButton>().btn.onClick.AddListener(g.GetComponent<ScreenSelectionButton>().Selected);
            return g;
        });
        // The chooser: the screens, the two modes, then the player screen or extension properties.
        Resources.Register("Prefabs/UI/Windows/Add New Screen", () =>
        {
            GameObject g = Window("Add New Screen", "add new screen");
            AddNewScreenPanel panel = Node("AddNewScreenPanel", g.transform, typeof(AddNewScreenPanel)).GetComponent<AddNewScreenPanel>();
            SecondScreenPanel second = Node("SecondScreenPanel", g.transform, typeof(SecondScreenPanel)).GetComponent<SecondScreenPanel>();
            panel.secondScreenPanel = second;
            second.newScreenPanel = panel;
            second.window = g.GetComponent<DrasavoWindowUI>();
            NotesViews.Fill(panel, 0);
            NotesViews.Fill(second, 0);
            foreach (string field in new[] { "widthField", "heightField", "squareSizeField", "streamFramerateField" })
                Set(second, field, Input(second.gameObject, field));
            Set(second, "unitTypeDropdown", Dropdown<TMP_Dropdown>(second.transform, "unitTypeDropdown", "Centimetres", "Inches"));
            Set(second, "streamSizeDropdown", Dropdown<DrasavoDropdown>(second.transform, "streamSizeDropdown", "4K", "1080p", "720p", "576p"));
            panel.playerScreenFunctionBtn.onClick.AddListener(() => panel.SetSelectedScreenMode(1));
            panel.gmScreenFunctionBtn.onClick.AddListener(() => panel.SetSelectedScreenMode(2));
            panel.activateScreenBtn.AddComponent<Image>();
            panel.activateScreenBtn.AddComponent<Button>().onClick.AddListener(second.Activate);
            return g;
        });
    }

    /// <summary>
    /// The main scene's part: the LAN and OSC ends taken from settings that point at this machine
    /// (ARKEN_DISCOVERY_PORT: the discovery listener, unset none; ARKEN_BROADCAST_PORT: where the
    /// "Toolkit" announcements go on 127.0.0.1, unset 8888; ARKEN_OSC_REMOTE_PORT: the touch
    /// client's OSC port), the touch and streaming managers, the player canvas and the settings
    /// panels (inactive until opened).
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        GameObjectReference references = GameObjectReference.instance;
        references.availableScreenBtn = Resources.Load<GameObject>("Prefabs/UI/Settings/ScreenSelectionButton");
        references.availableStreamBtn = references.availableScreenBtn;
        if (references.t3Divider == null)
            references.t3Divider = Resources.Load<GameObject>("Prefabs/UI/T3Divider");
        GameObject.Find("PromptManager").GetComponent<PromptManager>().hotkeyPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/HotkeyPrompt");

        GameObject lan = new GameObject("TouchClientNetwork");
        OSCTransmitter transmitter = lan.AddComponent<OSCTransmitter>();
        transmitter.RemotePort = Port("ARKEN_OSC_REMOTE_PORT", 0);
        SendBroadcast.broadcastEndPoint = new IPEndPoint(IPAddress.Loopback, Port("ARKEN_BROADCAST_PORT", 8888));
        lan.AddComponent<SendBroadcast>();
        ReceiveBroadcast.port = Port("ARKEN_DISCOVERY_PORT", 0);
        if (ReceiveBroadcast.port > 0)
            lan.AddComponent<ReceiveBroadcast>().transmitter = transmitter;

        GameObject touch = new GameObject("TouchScreenManager");
        touch.SetActive(false);
        TouchScreenManager touchManager = touch.AddComponent<TouchScreenManager>();
        touchManager.touchScreenWidget = Node("TouchScreenWidget", canvas, typeof(TouchScreenWidget));
        touchManager.touchScreenWidget.GetComponent<TouchScreenWidget>().touchNotification = Node("TouchNotification", touchManager.touchScreenWidget.transform);
        touchManager.touchScreenWidget.GetComponent<TouchScreenWidget>().touchNotification.SetActive(false);
        // One marker per touch index the manager takes (MaxTouchPoints, 100 by default).
        touchManager.touchObjects = new List<GameObject>();
        for (int i = 0; i < 100; i++)
        {
            GameObject point = new GameObject("TouchPoint" + i, typeof(SpriteRenderer), typeof(FoW.FogOfWarUnit));
            point.transform.SetParent(touch.transform, false);
            new GameObject("Label", typeof(MeshRenderer), typeof(TextMeshPro)).transform.SetParent(point.transform, false);
            point.SetActive(false);
            touchManager.touchObjects.Add(point);
        }
        touch.SetActive(true);

        GameObject streaming = new GameObject("PlayerScreenStreaming");
        PlayerScreenStreaming stream = streaming.AddComponent<PlayerScreenStreaming>();
        stream.signaling = streaming.AddComponent<SignalingManager>();
        stream.videoStream = streaming.AddComponent<VideoStreamSender>();

        GameObject playerCanvas = Node("PlayerCanvas", null, typeof(Canvas));
        playerCanvas.tag = "PlayerCanvas";
        PlayerScreen playerScreen = playerCanvas.AddComponent<PlayerScreen>();
        playerScreen.splashImage = Node("Splash", playerCanvas.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
        playerScreen.filterImage = Node("Filter", playerCanvas.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
        playerScreen.filterImage.material = new Material(Shader.Find("UI/PlayerFilter"));
        // What the player camera renders into, shown on the player canvas (the dice one turns for portrait screens).
        Node("PlayerMapCanvasTarget", playerCanvas.transform, typeof(RawImage)).tag = "PlayerMapCanvasTarget";
        Node("PlayerDiceCanvasTarget", playerCanvas.transform, typeof(RawImage)).tag = "PlayerDiceCanvasTarget";

        // A root of its own: the main canvas wakes before the streaming manager it reads.
        Filled<PlayerScreenWidget>("PlayerScreenWidget");

        GameObject display = Filled<GMScreenDisplay>("DisplaySettings", false);
        display.transform.SetParent(canvas, false);
        GMScreenDisplay gm = display.GetComponent<GMScreenDisplay>();
        Set(gm, "resolutions", Dropdown<TMP_Dropdown>(display.transform, "Resolutions"));
        Set(gm, "fullscreenDropdown", Dropdown<TMP_Dropdown>(display.transform, "Fullscreen", "Fullscreen", "Windowed"));
        DrasavoDropdown uiSize = Dropdown<DrasavoDropdown>(display.transform, "UISize", "Small", "Medium", "Large", "Huge");
        uiSize.onValueChanged.AddListener(gm.SetUISize);
        Set(gm, "uiSizeOption", uiSize);

        // At start: the saved main resolution, and the offer of a saved screen profile.
        new GameObject("SetSavedResolution", typeof(SetSavedResolution));
        GameObject startup = Filled<StartupScreenProfilePanel>("StartupScreenProfilePanel", false);
        startup.transform.SetParent(canvas, false);
        StartupScreenProfilePanel offer = startup.GetComponent<StartupScreenProfilePanel>();
        offer.screenProfileDropdown.onValueChanged.AddListener(offer.SelectScreenProfile);
        offer.activateButton.onClick.AddListener(offer.Activate);
        startup.SetActive(true);

        GameObject touchSettings = Filled<TouchFogSettingsPanel>("TouchSettings", false);
        touchSettings.transform.SetParent(canvas, false);
    }

    /// <summary>A node with T, its public fields filled as the notes views fill a widget's.</summary>
    static GameObject Filled<T>(string name, bool active = true) where T : Component
    {
        GameObject g = Node(name, null);
        g.SetActive(false);
        NotesViews.Fill(g.AddComponent<T>(), 0);
        // A slider's track is its own graphic.
        foreach (DrasavoSlider slider in g.GetComponentsInChildren<DrasavoSlider>(true))
            slider.targetGraphic = slider.GetComponent<Image>();
        // A text button's label is its own graphic.
        foreach (TextButton button in g.GetComponentsInChildren<TextButton>(true))
            button.targetGraphic = button.textComponent = button.GetComponent<DrasavoText>();
        g.SetActive(active);
        return g;
    }

    static T Dropdown<T>(Transform parent, string name, params string[] options) where T : TMP_Dropdown
    {
        T dropdown = typeof(T) == typeof(ArkenDropdown) ? (T)(TMP_Dropdown)LibraryViews.Dropdown(name, parent) : Node(name, parent, typeof(Image), typeof(T)).GetComponent<T>();
        foreach (string option in options)
            dropdown.options.Add(new TMP_Dropdown.OptionData(option));
        return dropdown;
    }

    static TMP_InputField Input(GameObject parent, string name)
    {
        TMP_InputField field = Node(name, parent.transform, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        field.textComponent = Node("Text", field.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        return field;
    }

    /// <summary>A serialized private field, as the scene sets it.</summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    static int Port(string setting, int unset)
    {
        int port;
        return int.TryParse(Environment.GetEnvironmentVariable(setting), out port) ? port : unset;
    }
}
