/*
 * Builds the launcher's prefabs in code and adds the launcher's objects to the main scene.
 * Register hands factories to RegisterOnUILayer or Resources.Register under prefab paths. Each
 * factory creates a node, adds its component, fills the component's references and wires button
 * clicks to its methods. AddToMainScene loads several of those paths back through Resources.Load
 * into GameObjectReference and PromptManager. It then builds the network, touch, streaming and
 * player canvas objects and parents the settings panels into the pages of the last
 * CartographerTierMenuActivation found. The private helpers hold the shared construction: Filled
 * keeps a node inactive while NotesViews.Fill populates it, Set writes private fields by
 * reflection, and Port reads port numbers from environment variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// <summary>
    /// Each entry pairs a prefab path with a factory that builds the prefab in code. What each
    /// component does with the references and listeners it gets here lives in that component.
    /// </summary>
    public static void Register()
    {
        RegisterOnUILayer("Prefabs/UI/Touch/TouchClientBtn", () =>
        {
            // The name label and the Connect button are children of the row, and Connect calls the
            // row component's own Connect, so every detected client's row acts for itself.
            GameObject g = Node("TouchClientBtn", null, typeof(DetectedTouchClientBtn));
            DetectedTouchClientBtn b = g.GetComponent<DetectedTouchClientBtn>();
            b.clientNameText = Text(g);
            b.connectBtn = TextButton("Connect", g.transform);
            b.connectBtn.onClick.AddListener(b.Connect);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Settings/ScreenProfileButton", () =>
        {
            // DrasavoText is added with the button so the button can use this one text as both its
            // label and its target graphic.
            GameObject g = Node("ScreenProfileButton", null, typeof(DrasavoText), typeof(DrasavoTextImageButton), typeof(ScreenProfileButton));
            ScreenProfileButton b = g.GetComponent<ScreenProfileButton>();
            b.myBtn = g.GetComponent<DrasavoTextImageButton>();
            // The chained assignment sets textComponent first, then targetGraphic to the same
            // DrasavoText, so the button's state tinting acts on the label itself.
            b.myBtn.targetGraphic = b.myBtn.textComponent = g.GetComponent<DrasavoText>();
            // Serialized lists: never null in a prefab.
            b.myBtn.extraImages = new List<Graphic>();
            b.myBtn.backgroundImages = new List<Graphic>();
            b.myBtn.otherImages = new List<Graphic>();
            b.myBtn.onClick.AddListener(b.SelectProfile);
            // Delete is a child TextButton with its own listener, separate from the node's own
            // click, which selects the profile.
            TextButton("Delete", g.transform).onClick.AddListener(b.DeleteProfile);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/HotkeyPrompt", () =>
        {
            // confirmButton and resetButton must already be set by NotesViews.Fill inside Filled;
            // if either were left null, the AddListener calls below would throw. Overwrite and
            // Cancel are extra TextButtons created here.
            GameObject g = Filled<HotkeyPrompt>("HotkeyPrompt");
            HotkeyPrompt prompt = g.GetComponent<HotkeyPrompt>();
            prompt.confirmButton.onClick.AddListener(prompt.ConfirmHotkey);
            prompt.resetButton.onClick.AddListener(prompt.ResetHotkey);
            TextButton("Overwrite", g.transform).onClick.AddListener(prompt.ConfirmHotkeyWithOverwrite);
            TextButton("Cancel", g.transform).onClick.AddListener(prompt.ClosePrompt);
            return g;
        });
        // Media shown on the player screen: the frame, the image and the (hidden) video player.
        Resources.Register("Prefabs/UI/Windows/PlayerImageWindow", () =>
        {
            // The root's Image is the frame and its RectTransform is the window's own, while the
            // RawImage and the media player sit in child nodes.
            GameObject g = Node("PlayerImageWindow", null, typeof(Image), typeof(PlayerScreenImageWindow));
            PlayerScreenImageWindow w = g.GetComponent<PlayerScreenImageWindow>();
            w.t = g.GetComponent<RectTransform>();
            w.frame = g.GetComponent<Image>();
            w.img = Node("Image", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            w.myImgVideo = Node("Video", g.transform, typeof(RenderHeads.Media.AVProVideo.MediaPlayer)).GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
            // The video node starts inactive, so a new window shows only the frame and the
            // RawImage.
            w.myImgVideo.gameObject.SetActive(false);
            return g;
        });
        // The hotkeys panel's rows: a profile (select, delete), a function (add a key) and one bound key (remove).
        RegisterOnUILayer("Prefabs/UI/Settings/HotkeyProfileButton", () =>
        {
            // A null parent makes the row a root node, and MultiMenuHighlight is pointed at the
            // same TextButton that selects the profile.
            TextButton button = TextButton("HotkeyProfileButton", null);
            button.gameObject.AddComponent<MultiMenuHighlight>().textBtn = button;
            HotkeyProfileButton profile = button.gameObject.AddComponent<HotkeyProfileButton>();
            button.onClick.AddListener(profile.SelectProfile);
            TextButton delete = TextButton("Delete", button.transform);
            delete.onClick.AddListener(profile.DeleteProfile);
            // The profile component receives the Delete node's GameObject, not its TextButton.
            profile.deleteButton = delete.gameObject;
            return button.gameObject;
        });
        RegisterOnUILayer("Prefabs/UI/Settings/HotkeySettingsButton", () =>
        {
            GameObject g = Filled<HotkeySettingsButton>("HotkeySettingsButton");
            HotkeySettingsButton row = g.GetComponent<HotkeySettingsButton>();
            TextButton("AddHotkey", g.transform).onClick.AddListener(row.AddNewHotkey);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Settings/HotkeySettingsHotkeyButton", () =>
        {
            GameObject g = Filled<HotkeySettingsHKeyButton>("HotkeySettingsHotkeyButton");
            HotkeySettingsHKeyButton key = g.GetComponent<HotkeySettingsHKeyButton>();
            TextButton("Remove", g.transform).onClick.AddListener(key.RemoveHotkey);
            return g;
        });
        // A bare Image node with nothing wired; AddToMainScene stores this path in
        // GameObjectReference only when its t3Divider is still empty.
        RegisterOnUILayer("Prefabs/UI/T3Divider", () => Node("T3Divider", null, typeof(Image)));
        // One active screen's row: its settings applied, and the local stream stopped.
        RegisterOnUILayer("Prefabs/UI/Settings/ActiveDisplayUI", () =>
        {
            GameObject g = Filled<ActiveDisplayUI>("ActiveDisplayUI");
            ActiveDisplayUI row = g.GetComponent<ActiveDisplayUI>();
            // The chooser's units.
            foreach (string unit in new[] { "Centimetres", "Inches" }) row.unitsDropdown.options.Add(new TMP_Dropdown.OptionData(unit));
            // The stream sizes, in the order of the chooser's and PlayerScreenStreaming.SetStreamResolution.
            foreach (string size in new[] { "4K", "1080p", "720p", "576p" }) row.streamResolutionDropdown.options.Add(new TMP_Dropdown.OptionData(size));
            // Option indices follow the order added above: for example, picking 720p gives the
            // stream dropdown value 2, and Inches gives the units dropdown value 1.
            TextButton("Apply", g.transform).onClick.AddListener(row.Applysettings);
            // StopStream is parented under streamHolderGameobject, so it is hidden and shown
            // together with that holder.
            TextButton("StopStream", row.streamHolderGameobject.transform).onClick.AddListener(row.DisableStream);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Settings/ScreenSelectionButton", () =>
        {
            GameObject g = Filled<ScreenSelectionButton>("ScreenSelectionButton");
            g.GetComponent<ScreenSelectionButton>().btn.onClick.AddListener(g.GetComponent<ScreenSelectionButton>().Selected);
            return g;
        });
        // The chooser's stream entry: a screen button whose label names the stream (DisplayManager's "Local Streaming").
        RegisterOnUILayer("Prefabs/UI/Settings/StreamSelectionButton", () =>
        {
            // The same component as the plain screen entry. Its label is overwritten after Filled,
            // so whatever Fill put into screenNumber is replaced.
            GameObject g = Filled<ScreenSelectionButton>("StreamSelectionButton");
            ScreenSelectionButton entry = g.GetComponent<ScreenSelectionButton>();
            entry.btn.onClick.AddListener(entry.Selected);
            entry.screenNumber.Text = "Local Streaming";
            return g;
        });
        // The chooser: the screens, the two modes, then the player screen or extension properties.
        Resources.Register("Prefabs/UI/Windows/Add New Screen", () =>
        {
            // The chooser and the second panel are linked both ways before Fill runs, and the
            // second panel also keeps the window's DrasavoWindowUI.
            GameObject g = Window("Add New Screen", "add new screen");
            AddNewScreenPanel panel = Node("AddNewScreenPanel", g.transform, typeof(AddNewScreenPanel)).GetComponent<AddNewScreenPanel>();
            SecondScreenPanel second = Node("SecondScreenPanel", g.transform, typeof(SecondScreenPanel)).GetComponent<SecondScreenPanel>();
            panel.secondScreenPanel = second;
            second.newScreenPanel = panel;
            second.window = g.GetComponent<DrasavoWindowUI>();
            NotesViews.Fill(panel, 0);
            NotesViews.Fill(second, 0);
            // Each name serves both as the child's name and as the private field it fills. The
            // stream loop below then finds streamFramerateField and streamSizeDropdown by those
            // same child names.
            foreach (string field in new[] { "widthField", "heightField", "squareSizeField", "streamFramerateField" })
                Set(second, field, Input(second.gameObject, field));
            Set(second, "unitTypeDropdown", Dropdown<TMP_Dropdown>(second.transform, "unitTypeDropdown", "Centimetres", "Inches"));
            Set(second, "streamSizeDropdown", Dropdown<DrasavoDropdown>(second.transform, "streamSizeDropdown", "4K", "1080p", "720p", "576p"));
            // The lambdas pass 1 for the player-screen button and 2 for the GM-screen button into
            // SetSelectedScreenMode.
            panel.playerScreenFunctionBtn.onClick.AddListener(() => panel.SetSelectedScreenMode(1));
            panel.gmScreenFunctionBtn.onClick.AddListener(() => panel.SetSelectedScreenMode(2));
            // The two modes, shown once a screen is picked.
            foreach (DrasavoButton mode in new[] { panel.playerScreenFunctionBtn, panel.gmScreenFunctionBtn })
            {
                // Each mode button is added to screenFunctionSelection before it is hidden, so the
                // panel holds a list of what to reveal.
                panel.screenFunctionSelection.Add(mode.gameObject);
                mode.gameObject.SetActive(false);
            }
            // Shown by SetSelectedScreenMode once a mode is picked; the stream's own fields for the stream entry alone.
            foreach (GameObject shown in new[] { panel.activateScreenBtn, panel.screenPropertiesPlayer, panel.screenPropertiesGMExtenson })
                shown.SetActive(false);
            // Transform.Find searches only the second panel's direct children. If a name has no
            // such child, the .gameObject access throws, so all three names must be child nodes
            // there.
            foreach (string field in new[] { "streamSizeDropdown", "streamFramerateField", "localIPAddress" })
            {
                GameObject stream = second.transform.Find(field).gameObject;
                stream.SetActive(false);
                panel.streamingProperties.Add(stream);
            }
            // The Image gives the Button a graphic that receives raycasts. The click runs
            // SecondScreenPanel.Activate, not a method of the chooser panel.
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
        // GameObjectReference.instance and a scene object named PromptManager must already exist;
        // otherwise the assignments below throw.
        GameObjectReference references = GameObjectReference.instance;
        references.availableScreenBtn = Resources.Load<GameObject>("Prefabs/UI/Settings/ScreenSelectionButton");
        references.availableStreamBtn = Resources.Load<GameObject>("Prefabs/UI/Settings/StreamSelectionButton");
        // Only an empty reference is filled, so a divider already assigned in the scene is kept.
        if (references.t3Divider == null)
            references.t3Divider = Resources.Load<GameObject>("Prefabs/UI/T3Divider");
        GameObject.Find("PromptManager").GetComponent<PromptManager>().hotkeyPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/HotkeyPrompt");

        GameObject lan = new GameObject("TouchClientNetwork");
        OSCTransmitter transmitter = lan.AddComponent<OSCTransmitter>();
        // Port returns the fallback 0 when ARKEN_OSC_REMOTE_PORT is unset or not a number.
        transmitter.RemotePort = Port("ARKEN_OSC_REMOTE_PORT", 0);
        // The static end point is set before SendBroadcast is added. Adding a component to an
        // active object runs its Awake at once, so anything it reads there is already in place.
        SendBroadcast.broadcastEndPoint = new IPEndPoint(IPAddress.Loopback, Port("ARKEN_BROADCAST_PORT", 8888));
        lan.AddComponent<SendBroadcast>();
        // When ARKEN_DISCOVERY_PORT is unset, non-numeric, zero or negative, no ReceiveBroadcast
        // is added at all. With 9000, one is added with ReceiveBroadcast.port at 9000 and the
        // transmitter above.
        ReceiveBroadcast.port = Port("ARKEN_DISCOVERY_PORT", 0);
        if (ReceiveBroadcast.port > 0)
            lan.AddComponent<ReceiveBroadcast>().transmitter = transmitter;

        GameObject touch = new GameObject("TouchScreenManager");
        // The object is made inactive before the manager is added, so the manager's Awake and
        // OnEnable wait until the widget and touchObjects are filled and the object is activated
        // below.
        touch.SetActive(false);
        TouchScreenManager touchManager = touch.AddComponent<TouchScreenManager>();
        // The widget and its notification node go under the main canvas, not under the manager,
        // and the notification starts hidden.
        touchManager.touchScreenWidget = Node("TouchScreenWidget", canvas, typeof(TouchScreenWidget));
        touchManager.touchScreenWidget.GetComponent<TouchScreenWidget>().touchNotification = Node("TouchNotification", touchManager.touchScreenWidget.transform);
        touchManager.touchScreenWidget.GetComponent<TouchScreenWidget>().touchNotification.SetActive(false);
        // One marker per touch index the manager takes (MaxTouchPoints, 100 by default).
        touchManager.touchObjects = new List<GameObject>();
        for (int i = 0; i < 100; i++)
        {
            // Each marker carries a SpriteRenderer, a FoW.FogOfWarUnit and a TextMeshPro label
            // child. SetParent with false keeps its local position under the manager, and every
            // marker starts inactive.
            GameObject point = new GameObject("TouchPoint" + i, typeof(SpriteRenderer), typeof(FoW.FogOfWarUnit));
            point.transform.SetParent(touch.transform, false);
            new GameObject("Label", typeof(MeshRenderer), typeof(TextMeshPro)).transform.SetParent(point.transform, false);
            point.SetActive(false);
            touchManager.touchObjects.Add(point);
        }
        touch.SetActive(true);

        GameObject streaming = new GameObject("PlayerScreenStreaming");
        PlayerScreenStreaming stream = streaming.AddComponent<PlayerScreenStreaming>();
        // The signaling manager and the video sender sit on the same object and are handed to
        // PlayerScreenStreaming directly.
        stream.signaling = streaming.AddComponent<SignalingManager>();
        stream.videoStream = streaming.AddComponent<VideoStreamSender>();

        GameObject playerCanvas = Node("PlayerCanvas", null, typeof(Canvas));
        // Assigning a tag that is not defined in the project's tag list throws, so this tag and
        // the two target tags below must exist.
        playerCanvas.tag = "PlayerCanvas";
        PlayerScreen playerScreen = playerCanvas.AddComponent<PlayerScreen>();
        playerScreen.splashImage = Node("Splash", playerCanvas.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
        playerScreen.filterImage = Node("Filter", playerCanvas.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
        // The filter gets a new Material of its own, so changing it does not affect other
        // materials made from that shader.
        playerScreen.filterImage.material = new Material(Shader.Find("UI/PlayerFilter"));
        // What the player camera renders into, shown on the player canvas (the dice one turns for portrait screens).
        Node("PlayerMapCanvasTarget", playerCanvas.transform, typeof(RawImage)).tag = "PlayerMapCanvasTarget";
        Node("PlayerDiceCanvasTarget", playerCanvas.transform, typeof(RawImage)).tag = "PlayerDiceCanvasTarget";

        // A root of its own: the main canvas wakes before the streaming manager it reads.
        PlayerScreenWidget widget = Filled<PlayerScreenWidget>("PlayerScreenWidget").GetComponent<PlayerScreenWidget>();
        // activateDisplayBtn and playerScreenBtn come from Fill. The four buttons after them are
        // extra TextButtons created under the widget.
        widget.activateDisplayBtn.onClick.AddListener(widget.ActivatePlayerDisplay);
        widget.playerScreenBtn.onClick.AddListener(widget.TogglePlayerViewBox);
        TextButton("HideView", widget.transform).onClick.AddListener(widget.ToggleHideView);
        TextButton("MatchCurrentView", widget.transform).onClick.AddListener(widget.MatchCurrentView);
        TextButton("ResetToOneInch", widget.transform).onClick.AddListener(widget.ResetToOneInch);
        TextButton("MoreOptions", widget.transform).onClick.AddListener(widget.MoreOptions);

        // The settings panels, each on its tab's page of the side menu.
        // (While the maps views still build a second menu, the later one: its tabs are the last to answer a menu hotkey.)
        CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectsOfType<CartographerTierMenuActivation>().Last();
        GameObject display = Filled<GMScreenDisplay>("DisplaySettings");
        // Each panel goes under the first object of its tab's objs list, and SetParent with false
        // keeps the panel's local layout.
        display.transform.SetParent(menu.t2SettingsDisplay.objs[0].transform, false);
        GMScreenDisplay gm = display.GetComponent<GMScreenDisplay>();
        TextButton("SaveScreenProfile", display.transform).onClick.AddListener(gm.SaveScreenProfile);
        // Set names must match GMScreenDisplay's private fields exactly. The resolutions dropdown
        // is created with no options.
        Set(gm, "resolutions", Dropdown<TMP_Dropdown>(display.transform, "Resolutions"));
        Set(gm, "fullscreenDropdown", Dropdown<TMP_Dropdown>(display.transform, "Fullscreen", "Fullscreen", "Windowed"));
        // The options run from index 0, Small, to 3, Huge, and SetUISize receives that index:
        // Large gives 2.
        DrasavoDropdown uiSize = Dropdown<DrasavoDropdown>(display.transform, "UISize", "Small", "Medium", "Large", "Huge");
        uiSize.onValueChanged.AddListener(gm.SetUISize);
        Set(gm, "uiSizeOption", uiSize);

        // At start: the saved main resolution, and the offer of a saved screen profile.
        new GameObject("SetSavedResolution", typeof(SetSavedResolution));
        // Filled with false keeps the panel asleep until it is parented under the canvas and
        // wired. SetActive(true) below then wakes it with its listeners already in place. The
        // hotkeys, URI and admin panels follow the same pattern.
        GameObject startup = Filled<StartupScreenProfilePanel>("StartupScreenProfilePanel", false);
        startup.transform.SetParent(canvas, false);
        StartupScreenProfilePanel offer = startup.GetComponent<StartupScreenProfilePanel>();
        offer.screenProfileDropdown.onValueChanged.AddListener(offer.SelectScreenProfile);
        offer.activateButton.onClick.AddListener(offer.Activate);
        TextButton("Cancel", startup.transform).onClick.AddListener(offer.Cancel);
        startup.SetActive(true);

        // The Toolkit's own version, read from the installed version file.
        Node("ToolkitVersion", canvas, typeof(TextMeshProUGUI), typeof(UpdateVersionText));

        // This panel uses Filled's default of active, so unlike the others it wakes before it is
        // parented and wired.
        GameObject touchSettings = Filled<TouchFogSettingsPanel>("TouchSettings");
        touchSettings.transform.SetParent(menu.t2LivePlayTouchSettings.objs[0].transform, false);
        TouchFogSettingsPanel touchPanel = touchSettings.GetComponent<TouchFogSettingsPanel>();
        TextButton("Connect", touchPanel.manualConnectionHolder.transform).onClick.AddListener(touchPanel.DirectTouchClientConnection);
        TextButton("Rename", touchPanel.touchClientPropertiesHolder.transform).onClick.AddListener(touchPanel.RenameTouchClient);
        TextButton("Disconnect", touchPanel.touchClientPropertiesHolder.transform).onClick.AddListener(touchPanel.DisconnectTouchClient);
        TextButton("CloseClient", touchPanel.touchClientPropertiesHolder.transform).onClick.AddListener(touchPanel.CloseMTTouchClient);
        touchPanel.streamPlayerScreenBtn.onClick.AddListener(touchPanel.ToggleTouchClientStream);
        touchPanel.receiveInput.onValueChanged.AddListener(touchPanel.SetTouchScreenReceiveInput);
        touchPanel.flip90.onValueChanged.AddListener(touchPanel.SetRotate90);
        touchPanel.flipX.onValueChanged.AddListener(touchPanel.SetFlipX);
        touchPanel.flipY.onValueChanged.AddListener(touchPanel.SetFlipY);
        touchPanel.touchPointsVisible.onValueChanged.AddListener(touchPanel.SetTouchPointsVisible);
        touchPanel.playersSeeTouchPoints.onValueChanged.AddListener(touchPanel.SetPlayersSeeTouchPoints);
        touchPanel.touchWhilePlayerScreenMoving.onValueChanged.AddListener(touchPanel.SetTouchActiveWhilePlayerScreenMoving);
        touchPanel.touchPointSize.onValueChanged.AddListener(touchPanel.SetTouchPointSize);
        touchPanel.fovSlider.onValueChanged.AddListener(touchPanel.SetFOV);
        // The two fog buttons share one setter and differ only in the flag the lambdas pass.
        touchPanel.touchRevealsFog.onClick.AddListener(() => touchPanel.SetTouchPointsRevealFog(true));
        touchPanel.touchDoesntRevealFog.onClick.AddListener(() => touchPanel.SetTouchPointsRevealFog(false));
        touchPanel.touchPointsRevealFogPresetBtn.onClick.AddListener(touchPanel.SetTouchReveals);
        touchPanel.tokensRevealFogPresetBtn.onClick.AddListener(touchPanel.SetTokensReveal);
        // The vision radius skips what is half typed, so it follows each change; the others apply once typed.
        touchPanel.visionRadius.onValueChanged.AddListener(touchPanel.SetVisionRadius);
        // onEndEdit fires when editing ends, for example on Enter or when the field loses focus.
        touchPanel.maxTouchPoints.onEndEdit.AddListener(touchPanel.SetMaxTouchPoints);
        touchPanel.framesBeforeRemovalInput.onEndEdit.AddListener(touchPanel.SetFramesBeforeTouchRemoval);

        GameObject hotkeys = Filled<HotkeysPanel>("HotkeysPanel", false);
        hotkeys.transform.SetParent(menu.t2SettingsHotkey.objs[0].transform, false);
        HotkeysPanel hotkeysPanel = hotkeys.GetComponent<HotkeysPanel>();
        TextButton("AddProfile", hotkeys.transform).onClick.AddListener(hotkeysPanel.AddNewProfile);
        hotkeysPanel.hotkeyCategoryDropdown.onValueChanged.AddListener(hotkeysPanel.CategoryChanged);
        // The search field is created here and not stored; only its listener connects it to the
        // panel.
        Input(hotkeys, "Search").onValueChanged.AddListener(hotkeysPanel.SearchTextUpdated);
        hotkeys.SetActive(true);

        GameObject uri = Filled<URISettingsPanel>("URISettingsPanel", false);
        uri.transform.SetParent(menu.t2SettingsURI.objs[0].transform, false);
        URISettingsPanel uriPanel = uri.GetComponent<URISettingsPanel>();
        // Filled's TextButton pass ran before these buttons existed, so each Fill-made GameObject
        // gets its TextButton and DrasavoText label by hand here, with the same chained
        // assignment.
        foreach (GameObject button in new[] { uriPanel.registerURI, uriPanel.generateAllURIStringsBtn })
        {
            TextButton b = button.AddComponent<TextButton>();
            b.targetGraphic = b.textComponent = button.AddComponent<DrasavoText>();
        }
        // GetComponent finds the TextButton added in the loop above, so the loop must run first.
        uriPanel.registerURI.GetComponent<TextButton>().onClick.AddListener(uriPanel.RegisterURIService);
        uriPanel.generateAllURIStringsBtn.GetComponent<TextButton>().onClick.AddListener(uriPanel.GenerateAllURIs);
        uri.SetActive(true);

        // Staff only: the admin switches, on the map settings' page.
        GameObject admin = Filled<AdminSettingsPanel>("AdminSettings", false);
        admin.transform.SetParent(menu.t2SettingsMap.objs[0].transform, false);
        // HideIfNotAdmin is added to the inactive node and its flag is set before SetActive(true),
        // so the flag is already set when the component first runs.
        admin.AddComponent<HideIfNotAdmin>().showIfSimulatingPlayer = true;
        AdminSettingsPanel adminPanel = admin.GetComponent<AdminSettingsPanel>();
        adminPanel.playerSimulateToggle.onValueChanged.AddListener(adminPanel.SetPlayerSimulation);
        adminPanel.defaultPlacementToggle.onValueChanged.AddListener(adminPanel.SetDefaultPropertiesMode);
        adminPanel.superLockToggle.onValueChanged.AddListener(adminPanel.SetSuperLocks);
        adminPanel.canRenameOfficialContentToggle.onValueChanged.AddListener(adminPanel.SetCanRenameOfficialContent);
        admin.SetActive(true);
    }

    /// <summary>A node with T, its public fields filled as the notes views fill a widget's.</summary>
    static GameObject Filled<T>(string name, bool active = true) where T : Component
    {
        // The node is inactive while Fill runs, so no Awake or OnEnable of T, or of children Fill
        // creates, runs before the references are set. SetActive(active) at the end either wakes
        // everything at once or leaves the node asleep for the caller.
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
        // For ArkenDropdown, LibraryViews.Dropdown builds the node, and the result is cast through
        // TMP_Dropdown to T. Any other T gets a plain node with an Image and T.
        T dropdown = typeof(T) == typeof(ArkenDropdown) ? (T)(TMP_Dropdown)LibraryViews.Dropdown(name, parent) : Node(name, parent, typeof(Image), typeof(T)).GetComponent<T>();
        // The chosen option shown in words (the Arken dropdown has its own label).
        if (dropdown.captionText == null) dropdown.captionText = Node("Label", dropdown.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // Options are appended in argument order, so the first is index 0. With no options passed,
        // the list is left as it was built.
        foreach (string option in options)
            dropdown.options.Add(new TMP_Dropdown.OptionData(option));
        return dropdown;
    }

    static TMP_InputField Input(GameObject parent, string name)
    {
        TMP_InputField field = Node(name, parent.transform, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        // The field's text component is a TextMeshProUGUI child named Text.
        field.textComponent = Node("Text", field.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        return field;
    }

    /// <summary>A serialized private field, as the scene sets it.</summary>
    static void Set(object target, string field, object value)
    {
        // NonPublic with Instance finds only non-public instance fields declared on the target's
        // runtime type, so a private field of a base class is not found. An unknown name makes
        // GetField return null and the call throw, and a value of the wrong type makes SetValue
        // throw ArgumentException.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    static int Port(string setting, int unset)
    {
        int port;
        // TryParse fails on null or non-numeric text, so "9000" gives 9000, while an unset
        // variable or "abc" gives the fallback.
        return int.TryParse(Environment.GetEnvironmentVariable(setting), out port) ? port : unset;
    }
}
