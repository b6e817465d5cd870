/*
 * Builds the Launcher scene in code and registers it along with the prefab factories that its
 * managers load. Register gives SceneManager the Build callback under the scene id. It also
 * registers factories for the prompts, the popup canvas and the update-queue rows, so it must run
 * before Build's Resources.Load calls for those keys. Build puts everything under one inactive
 * root: a Managers object holding the service components, a main canvas with the screens and the
 * side menu, and a sign-in canvas. It wires each button's onClick to its component's handler, then
 * activates the root last. Small helpers create objects that have a RectTransform, named children
 * holding one component, and panels that start active or hidden.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The Launcher's one scene, "Launcher" (its patcher id; the code loads no scene by name), as the
/// player would load it: the managers and the driving scripts of the sign-in, licence and launch
/// screens, with the fields the scene sets. The start (QuavobexLauncher) and the tests register it.
/// </summary>
public static class LauncherScenes
{
    /// <summary>
    /// The key Register passes to SceneManager; whatever loads this scene must use the same string.
    /// </summary>
    public const string Scene = "Launcher";

    /// <summary>
    /// Registers the builder and the factories under string keys. Build loads the prompt and
    /// popup-canvas keys by these exact strings, so a renamed key here must be renamed at its Load
    /// call too.
    /// </summary>
    public static void Register()
    {
        SceneManager.Register(Scene, Build);
        CoreViews.RegisterOnUILayer("Prefabs/UI/UpdateQueueButton", UpdateQueueRow);
        Resources.Register("Launcher/AlertPrompt", () =>
        {
            // The prompt text is a child named Text. The OK button is created under the prompt and
            // closes it through ClosePrompt, reaching the AlertPrompt again with GetComponent.
            GameObject g = UIObject("AlertPrompt");
            g.AddComponent<AlertPrompt>().promptText = Child<DrasavoText>(g, "Text");
            CoreViews.TextButton("OK", g.transform).onClick.AddListener(g.GetComponent<AlertPrompt>().ClosePrompt);
            return g;
        });
        Resources.Register("Launcher/YesNoPrompt", () =>
        {
            GameObject g = UIObject("YesNoPrompt");
            g.AddComponent<YesNoPrompt>().promptText = Child<DrasavoText>(g, "Text");
            // Its answer buttons (the Launcher has no InputManager for its Enter/Y/N keys).
            CoreViews.TextButton("Yes", g.transform).onClick.AddListener(() => g.GetComponent<YesNoPrompt>().AnswerPrompt(true));
            CoreViews.TextButton("No", g.transform).onClick.AddListener(() => g.GetComponent<YesNoPrompt>().AnswerPrompt(false));
            return g;
        });
        Resources.Register("Launcher/PopupCanvas", () =>
        {
            // A bare object with only a Canvas; Build assigns this one loaded object to both the
            // popup and the popunder canvas fields.
            GameObject g = UIObject("PopupCanvas");
            g.AddComponent<Canvas>();
            return g;
        });
        Resources.Register("Launcher/TempPrompt", () =>
        {
            GameObject g = UIObject("TempPrompt");
            // The prompt's CanvasGroup goes into its field g, and a slider named TimeRemaining
            // becomes its timeRemainingSlider, both on or under the same object.
            TempPromptObject prompt = g.AddComponent<TempPromptObject>();
            prompt.g = g.AddComponent<CanvasGroup>();
            prompt.promptText = Child<DrasavoText>(g, "Text");
            prompt.timeRemainingSlider = CoreViews.Slider("TimeRemaining", g.transform);
            return g;
        });
    }

    /// <summary>One queued update or install: the product's image, the version, what it does and its cancel button.</summary>
    static GameObject UpdateQueueRow()
    {
        // Factory registered with CoreViews under the update-queue row prefab path; each call
        // builds a fresh row with its own children.
        GameObject g = UIObject("UpdateQueueButton");
        UpdateQueueButton row = g.AddComponent<UpdateQueueButton>();
        row.image = Child<DrasavoUIRawImage>(g, "Image");
        row.versionText = Child<DrasavoText>(g, "Version");
        // The updating and installing labels are stored as GameObjects, not as text components, so
        // the row reaches them as whole objects.
        row.updatingText = Child<DrasavoText>(g, "Updating").gameObject;
        row.installingText = Child<DrasavoText>(g, "Installing").gameObject;
        // The cancel button calls the row's own Cancel. Its GameObject is kept as cancelText, so
        // the row holds the button object rather than its TextButton.
        TextButton cancel = CoreViews.TextButton("Cancel", g.transform);
        cancel.onClick.AddListener(row.Cancel);
        row.cancelText = cancel.gameObject;
        return g;
    }

    /// <summary>A UI object: as in Unity, it has a RectTransform before its widgets wake.</summary>
    static GameObject UIObject(string name)
    {
        // The RectTransform is added straight after creation, so the children parented to this
        // object and the widgets added to it later all find a rect layout.
        GameObject g = new GameObject(name);
        g.AddComponent<RectTransform>();
        return g;
    }

    /// <summary>
    /// Makes a named UI object under parent and returns the one component added to it; callers
    /// reach the child object through .gameObject. SetParent with false keeps the child's local
    /// position, rotation and scale instead of preserving its world placement.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject g = UIObject(name);
        g.transform.SetParent(parent.transform, false);
        return g.AddComponent<T>();
    }

    /// <summary>An input field with its background image and its text.</summary>
    static DrasavoInputField Field(GameObject parent, string name)
    {
        // The Image is the field's background and sits on the child named name. The input field is
        // added to that same object, and a further child named Text becomes its textComponent. The
        // result is parent/name/Text.
        DrasavoInputField field = Child<Image>(parent, name).gameObject.AddComponent<DrasavoInputField>();
        field.textComponent = Child<DrasavoText>(field.gameObject, "Text");
        return field;
    }

    /// <summary>Opens the popup canvas prompts go to once the scene's objects have woken.</summary>
    sealed class Canvases : MonoBehaviour
    {
        /// <summary>
        /// Runs when Build activates the root at its end; by then GameObjectReference already holds
        /// the popup canvas, so CanvasManager finds its fields set.
        /// </summary>
        void Awake()
        {
            CanvasManager.Initialize();
        }
    }

    /// <summary>
    /// A panel made with active false stays inactive even after the root is switched on, until some
    /// other code activates it.
    /// </summary>
    static GameObject Panel(GameObject parent, string name, bool active = true)
    {
        GameObject g = UIObject(name);
        g.transform.SetParent(parent.transform, false);
        g.SetActive(active);
        return g;
    }

    /// <summary>The menu command each T2 tab of the side menu opens (LeftSideMenu's hotkey names).</summary>
    static readonly Dictionary<string, string> SideMenuCommands = new Dictionary<string, string>
    {
        { "t2SoftwareToolkit", "Menu - Software - Toolkit" }, { "t2SoftwareToolkitBeta", "Menu - Software - Toolkit Beta" },
        { "t2SoftwareTouchClient", "Menu - Software - Touch Client" }, { "t2PatchLauncher", "Menu - Patch Notes - Launcher" },
        { "t2PatchToolkit", "Menu - Patch Notes - Toolkit" }, { "t2PatchToolkitBeta", "Menu - Patch Notes - Toolkit Beta" },
        { "t2PatchTouchClient", "Menu - Patch Notes - Touch Client" }, { "t2SettingsAccessibility", "Menu - Settings - Accessibility" },
        { "t2SettingsDisplay", "Menu - Settings - Display" }, { "t2SettingsHotkey", "Menu - Settings - Hotkeys" },
        { "t2SettingsInstallation", "Menu - Settings - Installation" }, { "t2SettingsAudio", "Menu - Settings - Audio" },
    };

    /// <summary>
    /// The scene's build callback. It builds the managers first because the screens below take
    /// references to them, then the main canvas, the side menu, the settings pages and the sign-in
    /// canvas.
    /// </summary>
    static void Build()
    {
        // Everything is built inactive and switched on at the end, so each Awake sees its fields.
        GameObject root = UIObject("Launcher");
        // Every object created below inherits this inactive state through the hierarchy, so no
        // Awake or OnEnable runs while fields are still being assigned.
        root.SetActive(false);

        // Holds the service components. Many later fields point back to components added here,
        // such as the Launcher, the SetInstallLocation and the QuitApplication.
        GameObject managers = Panel(root, "Managers");
        managers.AddComponent<EventSystem>();
        managers.AddComponent<ThreadDispatcher>();
        managers.AddComponent<RunCoroutine>();
        managers.AddComponent<InstallLocationManager>();
        GameObjectReference references = managers.AddComponent<GameObjectReference>();
        // Loaded by the key Register gave a factory. The popunder field shares this same object
        // rather than getting a second canvas.
        references.popupCanvas = Resources.Load<GameObject>("Launcher/PopupCanvas");
        references.popunderCanvas = references.popupCanvas;
        // The right-click menus (the banner's, the software options) use the shared UI prefabs.
        references.drasavoText = Resources.Load<GameObject>("Prefabs/UI/ArkenText");
        references.rightClickMenu = Resources.Load<GameObject>("Prefabs/UI/RightClickMenu");
        references.rightClickButton = Resources.Load<GameObject>("Prefabs/UI/RightClickButton");
        references.rightClickDivider = Resources.Load<GameObject>("Prefabs/UI/RightClickDivider");
        managers.AddComponent<Canvases>();
        // The three prompt keys match Register's factories, so the PromptManager receives objects
        // built with their text and buttons already wired.
        PromptManager prompts = managers.AddComponent<PromptManager>();
        prompts.alertPromptObj = Resources.Load<GameObject>("Launcher/AlertPrompt");
        prompts.tempPromptObj = Resources.Load<GameObject>("Launcher/TempPrompt");
        prompts.yesNoPromptObj = Resources.Load<GameObject>("Launcher/YesNoPrompt");
        // Nothing here keeps a reference to these two panels; their tags are their only link to
        // the rest of the code.
        Panel(root, "MessagePromptHolder").tag = "MessagePromptHolder";
        Panel(root, "PopupCanvas").tag = "PopupCanvas";

        // This Launcher instance is passed to the auth manager, the play buttons, the status and
        // version labels, the install settings and the import and close buttons below.
        Launcher launcher = managers.AddComponent<Launcher>();
        // The anvil animation, the update-queue panel and the restart canvas are all built hidden.
        launcher.anvilAnim = Panel(root, "AnvilAnimation", false);
        launcher.updateQueue = Panel(root, "UpdateQueue", false);
        // The queued updates and installs, one row each, listed as they are queued.
        UpdateQueue queue = Panel(root, "UpdateQueueList").AddComponent<UpdateQueue>();
        // The queue's rows go under a child named Rows, not directly under the list panel.
        queue.holder = Panel(queue.gameObject, "Rows").transform;
        launcher.restartCanvas = Panel(root, "RestartCanvas", false);
        managers.AddComponent<UpdateManager>();
        // A serialized list: never null in a scene.
        managers.AddComponent<PackInfoManager>().allPacks = new List<PackInfo>();
        // The pack auth manager is given the Launcher directly rather than finding it itself.
        PackAuthManager pam = managers.AddComponent<PackAuthManager>();
        pam.launcher = launcher;
        managers.AddComponent<InstallerNew>();
        managers.AddComponent<DownloaderNew>();
        managers.AddComponent<PatcherNew>();
        ProgressBarManager bars = managers.AddComponent<ProgressBarManager>();
        // The progress bars and their texts are children of Managers, not of the main canvas.
        bars.topBar = Child<Slider>(managers, "TopBar");
        bars.bottomBar = Child<Slider>(managers, "BottomBar");
        bars.mainTextLeft = Child<DrasavoText>(managers, "MainText");
        bars.detailTextRight = Child<DrasavoText>(managers, "DetailText");
        QuitApplication quit = managers.AddComponent<QuitApplication>();
        // Blank clips stand in for the UI sounds (its buttons' and prompts'), one per SoundType in its order.
        UISoundManager sounds = managers.AddComponent<UISoundManager>();
        // Each blank clip is 441 samples, mono, at 44100 Hz, which is 0.01 s. The clips are added
        // in the order that GetNames lists the SoundType names.
        sounds.clips = new List<AudioClip>();
        foreach (string sound in System.Enum.GetNames(typeof(UISoundManager.SoundType)))
            sounds.clips.Add(AudioClip.Create(sound, 441, 1, 44100, false));
        // Indexing clips by (int)SoundType.Stretch points at the Stretch clip only if SoundType's
        // values run 0, 1, 2 with no gaps, matching the clip list's positions.
        sounds.stretchSounds = new List<AudioClip> { sounds.clips[(int)UISoundManager.SoundType.Stretch] };
        managers.AddComponent<SendAnalytics>();
        managers.AddComponent<LogLaunch>();

        // Main window: the start screen LoadingScreen picks, the trial section and the play button.
        GameObject main = Panel(root, "MainCanvas");
        // The canvas the right-click menus place themselves on (CanvasManager finds it by its tag).
        main.AddComponent<Canvas>();
        // The GraphicRaycaster lets this canvas take pointer events through the EventSystem on
        // Managers; without it, the main window's buttons get no clicks.
        main.AddComponent<GraphicRaycaster>();
        main.tag = "MainMenuCanvas";
        // The loading panel starts hidden. The five screens it switches between are its siblings
        // under the main canvas, not its children, and all of them start hidden too.
        GameObject loadingPanel = Panel(main, "LoadingScreen", false);
        LoadingScreen loading = loadingPanel.AddComponent<LoadingScreen>();
        loading.toolkitScreen = Panel(main, "ToolkitScreen", false);
        loading.softwareTab = Panel(main, "SoftwareTab", false);
        loading.trialActivateScreen = Panel(main, "TrialActivateScreen", false);
        loading.trialCompleteScreen = Panel(main, "TrialCompleteScreen", false);
        loading.serverErrorScreen = Panel(main, "ServerErrorScreen", false);
        loading.toolkitScreen.AddComponent<MainWindowSwitch>();

        // NetworkTest is given the same loading panel that LoadingScreen sits on, so both act on
        // one object.
        NetworkTest network = managers.AddComponent<NetworkTest>();
        network.loadingScreen = loadingPanel;
        // The server error screen's way on without the servers.
        CoreViews.TextButton("OfflineMode", loading.serverErrorScreen.transform).onClick.AddListener(network.SetOfflineMode);

        // trialSection is the component's own object. The activate button calls StartTrial and is
        // kept as a GameObject, while the purchase entry is a plain panel.
        TrialSectionUI trial = Panel(loading.trialActivateScreen, "TrialSection").AddComponent<TrialSectionUI>();
        trial.software = "MastersToolkit";
        trial.trialSection = trial.gameObject;
        trial.gameObject.AddComponent<DrasavoUIRawImage>();
        trial.trialStatusText = Child<DrasavoText>(trial.gameObject, "TrialStatus");
        trial.timeRemainingText = Child<DrasavoText>(trial.gameObject, "TimeRemaining");
        TextButton activateTrial = CoreViews.TextButton("ActivateTrial", trial.transform);
        activateTrial.onClick.AddListener(trial.StartTrial);
        trial.activateTrialButton = activateTrial.gameObject;
        trial.purchaseToolkitButton = Panel(trial.gameObject, "PurchaseToolkit");

        // The widget's three graphic lists start empty, since nothing here fills them. Its target
        // graphic is the label, so the label shows the button's state colours.
        GameObject playObject = Panel(loading.toolkitScreen, "PlayMastersToolkit");
        DrasavoTextImageButton playButtonWidget = playObject.AddComponent<DrasavoTextImageButton>();
        playButtonWidget.extraImages = new List<Graphic>();
        playButtonWidget.backgroundImages = new List<Graphic>();
        playButtonWidget.otherImages = new List<Graphic>();
        PlayButton play = playObject.AddComponent<PlayButton>();
        play.launcher = launcher;
        // One SetInstallLocation, added to Managers here, is shared by the other two play buttons
        // and by the installation settings panel.
        play.installPath = managers.AddComponent<SetInstallLocation>();
        play.mySoftware = "MastersToolkit";
        play.softwareNiceName = "Masters Toolkit";
        play.buttonText = Child<DrasavoText>(playObject, "Label");
        playButtonWidget.targetGraphic = play.buttonText;
        play.logo = Child<Image>(playObject, "Logo");
        playButtonWidget.onClick.AddListener(play.OnPress);

        // The software options (uninstall, repair, folder), shown once the Toolkit is installed.
        DrasavoUIImage toolkitSettingsImage = Child<DrasavoUIImage>(loading.toolkitScreen, "ToolkitSettings");
        // The settings button uses its own image as target graphic. ShowIfSoftwareInstalled and
        // ToolkitSettings sit on that same object.
        DrasavoButton toolkitSettingsButton = toolkitSettingsImage.gameObject.AddComponent<DrasavoButton>();
        toolkitSettingsButton.targetGraphic = toolkitSettingsImage;
        toolkitSettingsImage.gameObject.AddComponent<ShowIfSoftwareInstalled>().software = "MastersToolkit";
        ToolkitSettings toolkitSettings = toolkitSettingsImage.gameObject.AddComponent<ToolkitSettings>();
        // The listener is added before software is set, which is fine: CreateMenu reads the fields
        // only when clicked.
        toolkitSettingsButton.onClick.AddListener(toolkitSettings.CreateMenu);
        toolkitSettings.software = "MastersToolkit";
        toolkitSettings.softwareNiceName = "Masters Toolkit";

        SoftwareStatusText status = Panel(loading.toolkitScreen, "SoftwareStatus").AddComponent<SoftwareStatusText>();
        status.software = "MastersToolkit";
        status.launcher = launcher;
        status.myText = Child<TextMeshProUGUI>(status.gameObject, "Status");
        status.trialSoftwareText = Child<TextMeshProUGUI>(status.gameObject, "TrialStatus");
        // The feedback form is a hidden panel with its own Canvas under the main canvas. It is
        // opened by the Support page's button and submitted through SubmitPressed.
        status.feedbackForm = Panel(main, "FeedbackForm", false);
        status.feedbackForm.AddComponent<Canvas>();
        SubmitFeedback feedback = status.feedbackForm.AddComponent<SubmitFeedback>();
        // The five toggles are separate children; no ToggleGroup is created here.
        feedback.enjoyedToggle = Child<Toggle>(status.feedbackForm, "Enjoyed");
        feedback.didntEnjoyToggle = Child<Toggle>(status.feedbackForm, "DidntEnjoy");
        feedback.purchaseToggle = Child<Toggle>(status.feedbackForm, "WouldPurchase");
        feedback.wontPurchaseToggle = Child<Toggle>(status.feedbackForm, "WontPurchase");
        feedback.alreadyPurchasedToggle = Child<Toggle>(status.feedbackForm, "AlreadyPurchased");
        feedback.feedbackField = Field(status.feedbackForm, "Feedback");
        CoreViews.TextButton("Submit", status.feedbackForm.transform).onClick.AddListener(feedback.SubmitPressed);

        // Each version label is a DrasavoText child with ShowCurrentVersion added. The Launcher's
        // label gets the prefix "Launcher ", while the other sets shortVersion instead.
        ShowCurrentVersion launcherVersion = Child<DrasavoText>(main, "LauncherVersion").gameObject.AddComponent<ShowCurrentVersion>();
        launcherVersion.launcher = launcher;
        launcherVersion.software = "QuavobexLauncher";
        launcherVersion.textStart = "Launcher ";
        ShowCurrentVersion toolkitVersion = Child<DrasavoText>(main, "ToolkitVersion").gameObject.AddComponent<ShowCurrentVersion>();
        toolkitVersion.launcher = launcher;
        toolkitVersion.software = "MastersToolkit";
        toolkitVersion.shortVersion = true;

        // The PatchNotesManager is kept for the shared patch notes page built after the side menu.
        PatchNotesManager patchNotes = managers.AddComponent<PatchNotesManager>();
        MessageManager messages = managers.AddComponent<MessageManager>();
        TextButton openMessages = CoreViews.TextButton("OpenMessages", main.transform);
        // The open-messages button starts hidden, and MessageManager keeps its object as
        // openMessagesObj.
        openMessages.gameObject.SetActive(false);
        openMessages.onClick.AddListener(messages.ShowMessages);
        messages.openMessagesObj = openMessages.gameObject;
        // The news text is created as a child of the main canvas, not of the News panel, and
        // handed to the NewsPanel as its newsText.
        Panel(main, "News").AddComponent<NewsPanel>().newsText = Child<TextMeshProUGUI>(main, "NewsText");
        BannerManager banner = Panel(main, "Banner").AddComponent<BannerManager>();
        // The image and video banners both start hidden, and each gets an OpenURL component.
        banner.bannerObjImg = Panel(banner.gameObject, "BannerImage", false);
        banner.bannerObjImg.AddComponent<OpenURL>();
        banner.bannerObjVideo = Panel(banner.gameObject, "BannerVideo", false);
        banner.bannerObjVideo.AddComponent<OpenURL>();
        // Either banner: right-clicked, its options; its close button hides it for good once confirmed.
        foreach (GameObject shown in new[] { banner.bannerObjImg, banner.bannerObjVideo })
        {
            shown.AddComponent<BannerManagerRightClick>().bannerManager = banner;
            CoreViews.TextButton("CloseBanner", shown.transform).onClick.AddListener(banner.CloseBanner);
        }
        // Staff only: the banner named in Banner.txt beside the Launcher, tried out in the banner's place.
        BannerTesting bannerTesting = banner.gameObject.AddComponent<BannerTesting>();
        // BannerTesting reuses the banner manager's two objects and adds to them the raw image and
        // the VideoPlayer it drives.
        bannerTesting.blackFridayBannerImg = banner.bannerObjImg;
        bannerTesting.bannerImg = banner.bannerObjImg.AddComponent<DrasavoUIRawImage>();
        bannerTesting.blackFridayBannerVid = banner.bannerObjVideo;
        bannerTesting.player = banner.bannerObjVideo.AddComponent<UnityEngine.Video.VideoPlayer>();

        RedeemCodePanel redeem = Panel(main, "RedeemCodePanel").AddComponent<RedeemCodePanel>();
        redeem.codeRedeemField = Field(redeem.gameObject, "Code");
        redeem.redeemCodeBtn = CoreViews.TextButton("Redeem", redeem.transform);
        redeem.redeemCodeBtn.onClick.AddListener(redeem.RedeemCode);
        // Every edit of the code field calls RedeemCodeTextFieldValueChanged; the Redeem button
        // calls RedeemCode.
        redeem.codeRedeemField.onValueChanged.AddListener(redeem.RedeemCodeTextFieldValueChanged);
        redeem.codeRedeemStatusText = Child<DrasavoText>(redeem.gameObject, "Status");

        GameObject keyPanel = Panel(main, "SoftwareKeyPanel", false);
        SoftwareKeyPanel key = keyPanel.AddComponent<SoftwareKeyPanel>();
        // This panel uses Unity's built-in InputField and Text, not the Drasavo or TextMeshPro
        // widgets used elsewhere.
        key.keyInput = Child<InputField>(keyPanel, "Key");
        key.statusText = Child<Text>(keyPanel, "Status");
        CoreViews.TextButton("Validate", keyPanel.transform).onClick.AddListener(key.ValidateKey);
        TextButton showKey = CoreViews.TextButton("ShowSoftwareKeyPanel", main.transform);
        // The show button carries its own ShowSoftwareKeyPanel, which holds the hidden key panel
        // and shows it when clicked.
        ShowSoftwareKeyPanel showKeyPanel = showKey.gameObject.AddComponent<ShowSoftwareKeyPanel>();
        showKeyPanel.softwareKeyPanel = keyPanel;
        showKey.onClick.AddListener(showKeyPanel.ShowKeyPanel);

        OnlineIndicator online = Panel(main, "OnlineIndicator").AddComponent<OnlineIndicator>();
        // The indicator's image is both the OnlineIndicator's image and its button's target
        // graphic; the Offline section and its text start hidden.
        online.gameObject.AddComponent<TooltipTextObject>();
        online.image = online.gameObject.AddComponent<DrasavoUIImage>();
        // Clicked, the indicator tests the connection again.
        DrasavoButton onlineButton = online.gameObject.AddComponent<DrasavoButton>();
        onlineButton.targetGraphic = online.image;
        onlineButton.onClick.AddListener(online.RefreshNetwork);
        online.offlineSection = Panel(online.gameObject, "Offline", false);
        online.offlineText = Child<DrasavoText>(online.offlineSection, "OfflineText");

        // WelcomeText is added next to the DrasavoText on the same UserName object.
        Panel(main, "UserName").AddComponent<DrasavoText>().gameObject.AddComponent<WelcomeText>();
        // The side menu: its sections (T1, opened by their number) and their pages (T2, opened by their menu command).
        LeftSideMenu sideMenu = Panel(main, "LeftSideMenu").AddComponent<LeftSideMenu>();
        Dictionary<string, GameObject> pages = new Dictionary<string, GameObject>();
        // GetFields without flags returns only public instance fields, so only public
        // SwapTabsWithGroup fields get tabs. Each t2 page is parented to its section's page, so
        // the loop relies on each t1 field coming before the t2 fields of its section.
        foreach (System.Reflection.FieldInfo tabField in typeof(LeftSideMenu).GetFields())
        {
            if (tabField.FieldType != typeof(SwapTabsWithGroup))
                continue;
            bool section = tabField.Name.StartsWith("t1");
            // Example: t2PatchToolkit maps to the command "Menu - Patch Notes - Toolkit".
            // Splitting on " - " gives segment 1 as "Patch Notes", which becomes "PatchNotes", so
            // the parent is pages["t1PatchNotes"]. A t1 field just drops its prefix: t1Support
            // gives "Support".
            string sectionName = section ? tabField.Name.Substring(2) : SideMenuCommands[tabField.Name].Split(new[] { " - " }, System.StringSplitOptions.None)[1].Replace(" ", "");
            Transform parent = section ? sideMenu.transform : pages["t1" + sectionName].transform;
            TextButton button = CoreViews.TextButton(tabField.Name, parent);
            SwapTabsWithGroup tab = button.gameObject.AddComponent<SwapTabsWithGroup>();
            // T1 and T2 tabs use separate group names, so a T2 tab swaps only with other T2 tabs.
            tab.buttonGroup = section ? "LeftSideMenuT1" : "LeftSideMenuT2";
            // The first t2Patch field gets a new hidden page, such as t2PatchLauncherPage, which
            // is also stored under t2PatchNotes by the next line. Every later t2Patch field reuses
            // that one page.
            pages[tabField.Name] = tabField.Name.StartsWith("t2Patch") && pages.ContainsKey("t2PatchNotes") ? pages["t2PatchNotes"] : Panel(parent.gameObject, tabField.Name + "Page", false);
            if (tabField.Name.StartsWith("t2Patch")) pages["t2PatchNotes"] = pages[tabField.Name];
            tab.objs = new List<GameObject> { pages[tabField.Name] };
            // Storing the new tab in LeftSideMenu's own field lets the menu's code reach the tab
            // this loop built.
            tabField.SetValue(sideMenu, tab);
            if (section)
            {
                // T1Menus must have a member named exactly the section suffix, or Enum.Parse
                // throws ArgumentException.
                int t1 = (int)System.Enum.Parse(typeof(LeftSideMenu.T1Menus), sectionName);
                // t1 and command are declared inside the loop, so each lambda captures its own
                // iteration's value.
                button.onClick.AddListener(() => sideMenu.OpenT1Menu(t1));
            }
            else
            {
                string command = SideMenuCommands[tabField.Name];
                button.onClick.AddListener(() => sideMenu.ExternalMenuOpen(command));
            }
        }
        // The Toolkit Beta's and the Touch Client's pages: each its software's play button, built as the Toolkit screen's.
        foreach (string[] software in new[] { new[] { "t2SoftwareToolkitBeta", "MastersToolkitTest", "Masters Toolkit Beta" }, new[] { "t2SoftwareTouchClient", "MTTouchClient", "MT Touch Client" } })
        {
            GameObject pageObject = Panel(pages[software[0]], "Play" + software[1]);
            DrasavoTextImageButton pageButtonWidget = pageObject.AddComponent<DrasavoTextImageButton>();
            pageButtonWidget.extraImages = new List<Graphic>();
            pageButtonWidget.backgroundImages = new List<Graphic>();
            pageButtonWidget.otherImages = new List<Graphic>();
            PlayButton pagePlay = pageObject.AddComponent<PlayButton>();
            pagePlay.launcher = launcher;
            // Shares the main screen's SetInstallLocation, so all play buttons use one install
            // location.
            pagePlay.installPath = play.installPath;
            pagePlay.mySoftware = software[1];
            pagePlay.softwareNiceName = software[2];
            pagePlay.buttonText = Child<DrasavoText>(pageObject, "Label");
            pageButtonWidget.targetGraphic = pagePlay.buttonText;
            pagePlay.logo = Child<Image>(pageObject, "Logo");
            pageButtonWidget.onClick.AddListener(pagePlay.OnPress);
        }
        // Support: the feedback form's opener.
        CoreViews.TextButton("OpenFeedback", pages["t1Support"].transform).onClick.AddListener(() => status.feedbackForm.SetActive(true));
        // One patch notes page for the four patch note tabs, each showing its software's versions.
        PatchNotesUI patchNotesUI = pages["t2PatchNotes"].AddComponent<PatchNotesUI>();
        // PatchNotesUI sits on the single page that the four patch tabs share; the version list
        // and the note text are its children.
        patchNotesUI.noteManager = patchNotes;
        patchNotesUI.versionsList = Panel(patchNotesUI.gameObject, "Versions").transform;
        patchNotesUI.patchNoteText = Child<DrasavoText>(patchNotesUI.gameObject, "PatchNote");
        foreach (KeyValuePair<string, string> patchTab in new Dictionary<string, string> { { "t2PatchLauncher", "Launcher" }, { "t2PatchToolkit", "MastersToolkit" }, { "t2PatchToolkitBeta", "MastersToolkitTest" }, { "t2PatchTouchClient", "MTTouchClient" } })
            ((SwapTabsWithGroup)typeof(LeftSideMenu).GetField(patchTab.Key).GetValue(sideMenu)).GetComponent<TextButton>().onClick.AddListener(() => patchNotesUI.SetSoftware(patchTab.Value));

        // Settings - Installation: the installation settings and the analytics opt-in.
        InstallationSettingsPanel installSettings = Panel(pages["t2SettingsInstallation"], "InstallationSettings").AddComponent<InstallationSettingsPanel>();
        installSettings.contentLibraryText = Child<DrasavoText>(installSettings.gameObject, "ContentLibrary");
        // The settings use the same SetInstallLocation instance as every play button.
        installSettings.install = play.installPath;
        installSettings.launcher = launcher;
        installSettings.autoInstallToolkit = Child<Toggle>(installSettings.gameObject, "AutoInstallToolkit");
        installSettings.autoInstallBelveto = Child<Toggle>(installSettings.gameObject, "AutoInstallBelveto");
        // Panel always adds a RectTransform, so this as-cast yields the panel's rect.
        installSettings.installPanelTransform = installSettings.transform as RectTransform;
        // Each auto-install toggle calls its own setter with the new bool every time it changes.
        installSettings.autoInstallToolkit.onValueChanged.AddListener(installSettings.SetAutoInstallToolkit);
        installSettings.autoInstallBelveto.onValueChanged.AddListener(installSettings.SetAutoInstallBelveto);
        CoreViews.TextButton("MoveLibrary", installSettings.transform).onClick.AddListener(installSettings.MoveLibrary);
        CoreViews.TextButton("OpenContentFolder", installSettings.transform).onClick.AddListener(installSettings.OpenContentFolder);
        CoreViews.TextButton("RefreshPatchCheck", installSettings.transform).onClick.AddListener(installSettings.RefreshPatchCheck);
        CoreViews.TextButton("DeleteBelveto", installSettings.transform).onClick.AddListener(installSettings.DeleteBelveto);
        CoreViews.TextButton("DeleteQuavobexDataFolder", installSettings.transform).onClick.AddListener(installSettings.DeleteQuavobexDataFolder);
        // The pack import button (it hands the picked files to Launcher.instance, so it lives in the Launcher).
        TextButton importPackButton = CoreViews.TextButton("ImportCustomPack", main.transform);
        ImportCustomPackButton importPack = importPackButton.gameObject.AddComponent<ImportCustomPackButton>();
        importPack.launcher = launcher;
        importPackButton.onClick.AddListener(importPack.SelectFile);
        // The Launcher's own update: shown once a newer Launcher is found, it asks, then hands over to the patcher.
        TextButton updateLauncherButton = CoreViews.TextButton("UpdateLauncher", main.transform);
        UpdateButton updateLauncher = updateLauncherButton.gameObject.AddComponent<UpdateButton>();
        updateLauncher.mySoftware = "QuavobexLauncher";
        updateLauncherButton.onClick.AddListener(updateLauncher.StartUpdate);
        // The data-logging opt-in shares the Installation page with the install settings; nothing
        // changes until Apply is pressed.
        DataLoggingPanel dataLogging = Panel(pages["t2SettingsInstallation"], "DataLoggingPanel").AddComponent<DataLoggingPanel>();
        dataLogging.optInToggle = Child<Toggle>(dataLogging.gameObject, "OptIn");
        CoreViews.TextButton("Apply", dataLogging.transform).onClick.AddListener(dataLogging.Apply);
        // AudioViews builds the audio settings into the side menu's Audio page.
        AudioViews.LauncherSettings(pages["t2SettingsAudio"].transform);
        // The update-all badge: the count of updates found, its button updating them all, and a fresh check.
        UpdateAll updateAll = Panel(main, "UpdateAll").AddComponent<UpdateAll>();
        updateAll.updateButton = Child<DrasavoUIImage>(updateAll.gameObject, "UpdateAllButton");
        DrasavoButton updateAllButton = updateAll.updateButton.gameObject.AddComponent<DrasavoButton>();
        updateAllButton.targetGraphic = updateAll.updateButton;
        updateAllButton.onClick.AddListener(updateAll.UpdateAllContent);
        // Count is a child of the hidden Counter, so it is shown only when Counter is switched on.
        updateAll.updateNoCounter = Panel(updateAll.gameObject, "Counter", false);
        updateAll.updateCount = Child<TextMeshProUGUI>(updateAll.updateNoCounter, "Count");
        CoreViews.TextButton("RefreshUpdates", updateAll.transform).onClick.AddListener(updateAll.RefreshUpdates);

        // Sign-in canvas: the login panel, which Login hides once signed in and LoginCanvas shows while
        // nobody is, and the registration form it opens.
        GameObject loginCanvas = Panel(root, "LoginCanvas");
        // The login canvas stays active while its LoginCanvas holds the login panel. The login is
        // given the same loading panel that LoadingScreen and NetworkTest use.
        Login login = Panel(loginCanvas, "LoginPanel").AddComponent<Login>();
        loginCanvas.AddComponent<LoginCanvas>().loginPanel = login.gameObject;
        login.userName = Field(login.gameObject, "UserName");
        login.userPass = Field(login.gameObject, "Password");
        login.statusText = Child<DrasavoText>(login.gameObject, "Status");
        login.loadingPanel = loadingPanel;
        CoreViews.TextButton("LoginButton", login.transform).onClick.AddListener(login.AttemptLogin);
        // The eye beside the password: shows it in plain text, or hides it again.
        login.userPass.contentType = TMPro.TMP_InputField.ContentType.Password;
        DrasavoImageButton eyeButton = Child<Image>(login.gameObject, "ShowPassword").gameObject.AddComponent<DrasavoImageButton>();
        // The eye button's target graphic is the Image from the Child call on that same object.
        eyeButton.targetGraphic = eyeButton.GetComponent<Image>();
        ShowHidePassword eye = eyeButton.gameObject.AddComponent<ShowHidePassword>();
        eye.passField = login.userPass;
        eyeButton.onClick.AddListener(eye.TogglePasswordField);

        // Once registered, the start screen is picked as after a sign-in.
        UserRegistration register = Panel(login.gameObject, "Registration", false).AddComponent<UserRegistration>();
        CoreViews.TextButton("CreateAccount", login.transform).onClick.AddListener(() => register.gameObject.SetActive(true));
        register.loginPanel = login.gameObject;
        register.mainMenuPanel = loadingPanel;
        register.toolkitPanel = loading.toolkitScreen;
        register.username = Field(register.gameObject, "UserName");
        register.password = Field(register.gameObject, "Password");
        register.email = Field(register.gameObject, "Email");
        register.statusText = Child<DrasavoText>(register.gameObject, "Status");
        CoreViews.TextButton("Register", register.transform).onClick.AddListener(register.ProcessRegistration);

        // The window's close and quit buttons.
        CoreViews.TextButton("Close", main.transform).onClick.AddListener(launcher.CloseButton_click);
        CoreViews.TextButton("Quit", main.transform).onClick.AddListener(quit.Quit);

        TextButton logoutButton = CoreViews.TextButton("Logout", main.transform);
        // On logout, the LogoutButton holds the sign-in canvas and the two screens it lists to
        // close.
        LogoutButton logout = logoutButton.gameObject.AddComponent<LogoutButton>();
        logoutButton.onClick.AddListener(logout.Logout);
        logout.loginCanvas = loginCanvas;
        logout.canvasesToClose = new List<GameObject> { loading.toolkitScreen, loading.softwareTab };

        // Called before activation, so the library's components wake together with the rest of the
        // scene.
        LibraryViews.AddToLauncherScene(managers, main.transform);
        // Activating the root wakes every object that is active in the hierarchy; panels built
        // with active false stay asleep until shown.
        root.SetActive(true);
    }
}
