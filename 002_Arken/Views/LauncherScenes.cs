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
    public const string Scene = "Launcher";

    public static void Register()
    {
        SceneManager.Register(Scene, Build);
        Resources.Register("Launcher/AlertPrompt", () =>
        {
            GameObject g = UIObject("AlertPrompt");
            g.AddComponent<AlertPrompt>().promptText = Child<DrasavoText>(g, "Text");
            return g;
        });
        Resources.Register("Launcher/YesNoPrompt", () =>
        {
            GameObject g = UIObject("YesNoPrompt");
            g.AddComponent<YesNoPrompt>().promptText = Child<DrasavoText>(g, "Text");
            return g;
        });
        Resources.Register("Launcher/PopupCanvas", () =>
        {
            GameObject g = UIObject("PopupCanvas");
            g.AddComponent<Canvas>();
            return g;
        });
        Resources.Register("Launcher/TempPrompt", () =>
        {
            GameObject g = UIObject("TempPrompt");
            TempPromptObject prompt = g.AddComponent<TempPromptObject>();
            prompt.g = g.AddComponent<CanvasGroup>();
            prompt.promptText = Child<DrasavoText>(g, "Text");
            prompt.timeRemainingSlider = CoreViews.Slider("TimeRemaining", g.transform);
            return g;
        });
    }

    /// <summary>A UI object: as in Unity, it has a RectTransform before its widgets wake.</summary>
    static GameObject UIObject(string name)
    {
        GameObject g = new GameObject(name);
        g.AddComponent<RectTransform>();
        return g;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject g = UIObject(name);
        g.transform.SetParent(parent.transform, false);
        return g.AddComponent<T>();
    }

    /// <summary>An input field with its background image and its text.</summary>
    static DrasavoInputField Field(GameObject parent, string name)
    {
        DrasavoInputField field = Child<Image>(parent, name).gameObject.AddComponent<DrasavoInputField>();
        field.textComponent = Child<DrasavoText>(field.gameObject, "Text");
        return field;
    }

    /// <summary>Opens the popup canvas prompts go to once the scene's objects have woken.</summary>
    sealed class Canvases : MonoBehaviour
    {
        void Awake()
        {
            CanvasManager.Initialize();
        }
    }

    static GameObject Panel(GameObject parent, string name, bool active = true)
    {
        GameObject g = UIObject(name);
        g.transform.SetParent(parent.transform, false);
        g.SetActive(active);
        return g;
    }

    static void Build()
    {
        // Everything is built inactive and switched on at the end, so each Awake sees its fields.
        GameObject root = UIObject("Launcher");
        root.SetActive(false);

        GameObject managers = Panel(root, "Managers");
        managers.AddComponent<EventSystem>();
        managers.AddComponent<ThreadDispatcher>();
        managers.AddComponent<RunCoroutine>();
        managers.AddComponent<InstallLocationManager>();
        GameObjectReference references = managers.AddComponent<GameObjectReference>();
        references.popupCanvas = Resources.Load<GameObject>("Launcher/PopupCanvas");
        references.popunderCanvas = references.popupCanvas;
        managers.AddComponent<Canvases>();
        PromptManager prompts = managers.AddComponent<PromptManager>();
        prompts.alertPromptObj = Resources.Load<GameObject>("Launcher/AlertPrompt");
        prompts.tempPromptObj = Resources.Load<GameObject>("Launcher/TempPrompt");
        prompts.yesNoPromptObj = Resources.Load<GameObject>("Launcher/YesNoPrompt");
        Panel(root, "MessagePromptHolder").tag = "MessagePromptHolder";
        Panel(root, "PopupCanvas").tag = "PopupCanvas";

        Launcher launcher = managers.AddComponent<Launcher>();
        launcher.anvilAnim = Panel(root, "AnvilAnimation", false);
        launcher.updateQueue = Panel(root, "UpdateQueue", false);
        launcher.restartCanvas = Panel(root, "RestartCanvas", false);
        managers.AddComponent<UpdateManager>();
        // A serialized list: never null in a scene.
        managers.AddComponent<PackInfoManager>().allPacks = new List<PackInfo>();
        PackAuthManager pam = managers.AddComponent<PackAuthManager>();
        pam.launcher = launcher;
        managers.AddComponent<InstallerNew>();
        managers.AddComponent<DownloaderNew>();
        managers.AddComponent<PatcherNew>();
        ProgressBarManager bars = managers.AddComponent<ProgressBarManager>();
        bars.topBar = Child<Slider>(managers, "TopBar");
        bars.bottomBar = Child<Slider>(managers, "BottomBar");
        bars.mainTextLeft = Child<DrasavoText>(managers, "MainText");
        bars.detailTextRight = Child<DrasavoText>(managers, "DetailText");
        managers.AddComponent<QuitApplication>();
        managers.AddComponent<SendAnalytics>();

        // Main window: the start screen LoadingScreen picks, the trial section and the play button.
        GameObject main = Panel(root, "MainCanvas");
        GameObject loadingPanel = Panel(main, "LoadingScreen", false);
        LoadingScreen loading = loadingPanel.AddComponent<LoadingScreen>();
        loading.toolkitScreen = Panel(main, "ToolkitScreen", false);
        loading.softwareTab = Panel(main, "SoftwareTab", false);
        loading.trialActivateScreen = Panel(main, "TrialActivateScreen", false);
        loading.trialCompleteScreen = Panel(main, "TrialCompleteScreen", false);
        loading.serverErrorScreen = Panel(main, "ServerErrorScreen", false);
        loading.toolkitScreen.AddComponent<MainWindowSwitch>();

        NetworkTest network = managers.AddComponent<NetworkTest>();
        network.loadingScreen = loadingPanel;

        TrialSectionUI trial = Panel(loading.trialActivateScreen, "TrialSection").AddComponent<TrialSectionUI>();
        trial.software = "MastersToolkit";
        trial.trialSection = trial.gameObject;
        trial.gameObject.AddComponent<DrasavoUIRawImage>();
        trial.trialStatusText = Child<DrasavoText>(trial.gameObject, "TrialStatus");
        trial.timeRemainingText = Child<DrasavoText>(trial.gameObject, "TimeRemaining");
        trial.activateTrialButton = Panel(trial.gameObject, "ActivateTrial");
        trial.purchaseToolkitButton = Panel(trial.gameObject, "PurchaseToolkit");

        GameObject playObject = Panel(loading.toolkitScreen, "PlayMastersToolkit");
        DrasavoTextImageButton playButtonWidget = playObject.AddComponent<DrasavoTextImageButton>();
        PlayButton play = playObject.AddComponent<PlayButton>();
        play.launcher = launcher;
        play.installPath = managers.AddComponent<SetInstallLocation>();
        play.mySoftware = "MastersToolkit";
        play.softwareNiceName = "Masters Toolkit";
        play.buttonText = Child<DrasavoText>(playObject, "Label");
        playButtonWidget.targetGraphic = play.buttonText;
        play.logo = Child<Image>(playObject, "Logo");
        playButtonWidget.onClick.AddListener(play.OnPress);

        ToolkitSettings toolkitSettings = Panel(loading.toolkitScreen, "ToolkitSettings").AddComponent<ToolkitSettings>();
        toolkitSettings.software = "MastersToolkit";
        toolkitSettings.softwareNiceName = "Masters Toolkit";

        SoftwareStatusText status = Panel(loading.toolkitScreen, "SoftwareStatus").AddComponent<SoftwareStatusText>();
        status.software = "MastersToolkit";
        status.launcher = launcher;
        status.myText = Child<TextMeshProUGUI>(status.gameObject, "Status");
        status.trialSoftwareText = Child<TextMeshProUGUI>(status.gameObject, "TrialStatus");
        status.feedbackForm = Panel(main, "FeedbackForm", false);
        status.feedbackForm.AddComponent<Canvas>();
        SubmitFeedback feedback = status.feedbackForm.AddComponent<SubmitFeedback>();
        feedback.enjoyedToggle = Child<Toggle>(status.feedbackForm, "Enjoyed");
        feedback.didntEnjoyToggle = Child<Toggle>(status.feedbackForm, "DidntEnjoy");
        feedback.purchaseToggle = Child<Toggle>(status.feedbackForm, "WouldPurchase");
        feedback.wontPurchaseToggle = Child<Toggle>(status.feedbackForm, "WontPurchase");
        feedback.alreadyPurchasedToggle = Child<Toggle>(status.feedbackForm, "AlreadyPurchased");
        feedback.feedbackField = Field(status.feedbackForm, "Feedback");

        ShowCurrentVersion launcherVersion = Child<DrasavoText>(main, "LauncherVersion").gameObject.AddComponent<ShowCurrentVersion>();
        launcherVersion.launcher = launcher;
        launcherVersion.software = "QuavobexLauncher";
        launcherVersion.textStart = "Launcher ";
        ShowCurrentVersion toolkitVersion = Child<DrasavoText>(main, "ToolkitVersion").gameObject.AddComponent<ShowCurrentVersion>();
        toolkitVersion.launcher = launcher;
        toolkitVersion.software = "MastersToolkit";
        toolkitVersion.shortVersion = true;

        managers.AddComponent<PatchNotesManager>();
        managers.AddComponent<MessageManager>().openMessagesObj = Panel(main, "OpenMessages", false);
        Panel(main, "News").AddComponent<NewsPanel>().newsText = Child<TextMeshProUGUI>(main, "NewsText");
        BannerManager banner = Panel(main, "Banner").AddComponent<BannerManager>();
        banner.bannerObjImg = Panel(banner.gameObject, "BannerImage", false);
        banner.bannerObjImg.AddComponent<OpenURL>();
        banner.bannerObjVideo = Panel(banner.gameObject, "BannerVideo", false);
        banner.bannerObjVideo.AddComponent<OpenURL>();
        // Staff only: the banner named in Banner.txt beside the Launcher, tried out in the banner's place.
        BannerTesting bannerTesting = banner.gameObject.AddComponent<BannerTesting>();
        bannerTesting.blackFridayBannerImg = banner.bannerObjImg;
        bannerTesting.bannerImg = banner.bannerObjImg.AddComponent<DrasavoUIRawImage>();
        bannerTesting.blackFridayBannerVid = banner.bannerObjVideo;
        bannerTesting.player = banner.bannerObjVideo.AddComponent<UnityEngine.Video.VideoPlayer>();

        RedeemCodePanel redeem = Panel(main, "RedeemCodePanel").AddComponent<RedeemCodePanel>();
        redeem.codeRedeemField = Field(redeem.gameObject, "Code");
        redeem.redeemCodeBtn = Child<DrasavoButton>(redeem.gameObject, "Redeem");
        redeem.codeRedeemStatusText = Child<DrasavoText>(redeem.gameObject, "Status");

        GameObject keyPanel = Panel(main, "SoftwareKeyPanel", false);
        SoftwareKeyPanel key = keyPanel.AddComponent<SoftwareKeyPanel>();
        key.keyInput = Child<InputField>(keyPanel, "Key");
        key.statusText = Child<Text>(keyPanel, "Status");
        Panel(main, "ShowSoftwareKeyPanel").AddComponent<ShowSoftwareKeyPanel>().softwareKeyPanel = keyPanel;

        OnlineIndicator online = Panel(main, "OnlineIndicator").AddComponent<OnlineIndicator>();
        online.gameObject.AddComponent<TooltipTextObject>();
        online.image = online.gameObject.AddComponent<DrasavoUIImage>();
        online.offlineSection = Panel(online.gameObject, "Offline", false);
        online.offlineText = Child<DrasavoText>(online.offlineSection, "OfflineText");

        Panel(main, "UserName").AddComponent<DrasavoText>().gameObject.AddComponent<WelcomeText>();
        InstallationSettingsPanel installSettings = Panel(main, "InstallationSettings", false).AddComponent<InstallationSettingsPanel>();
        installSettings.contentLibraryText = Child<DrasavoText>(installSettings.gameObject, "ContentLibrary");
        installSettings.install = play.installPath;
        installSettings.launcher = launcher;
        installSettings.autoInstallToolkit = Child<Toggle>(installSettings.gameObject, "AutoInstallToolkit");
        installSettings.autoInstallBelveto = Child<Toggle>(installSettings.gameObject, "AutoInstallBelveto");
        installSettings.installPanelTransform = installSettings.transform as RectTransform;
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
        DataLoggingPanel dataLogging = Panel(main, "DataLoggingPanel", false).AddComponent<DataLoggingPanel>();
        dataLogging.optInToggle = Child<Toggle>(dataLogging.gameObject, "OptIn");

        // Sign-in canvas: the login and registration panels; LoginCanvas shows it until a user is valid.
        GameObject loginCanvas = Panel(root, "LoginCanvas");
        GameObject loginPanel = Panel(loginCanvas, "LoginPanel");
        loginCanvas.AddComponent<LoginCanvas>().loginPanel = loginPanel;
        Login login = Panel(loginPanel, "Login").AddComponent<Login>();
        login.userName = Field(login.gameObject, "UserName");
        login.userPass = Field(login.gameObject, "Password");
        login.statusText = Child<DrasavoText>(login.gameObject, "Status");
        login.loadingPanel = loadingPanel;

        UserRegistration register = Panel(loginPanel, "Registration", false).AddComponent<UserRegistration>();
        register.loginPanel = login.gameObject;
        register.mainMenuPanel = main;
        register.toolkitPanel = loading.toolkitScreen;
        register.username = Field(register.gameObject, "UserName");
        register.password = Field(register.gameObject, "Password");
        register.email = Field(register.gameObject, "Email");
        register.statusText = Child<DrasavoText>(register.gameObject, "Status");

        LogoutButton logout = Panel(main, "Logout").AddComponent<LogoutButton>();
        logout.loginCanvas = loginCanvas;
        logout.canvasesToClose = new List<GameObject> { loading.toolkitScreen, loading.softwareTab };

        LibraryViews.AddToLauncherScene(managers, main.transform);
        root.SetActive(true);
    }
}
