using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using extOSC;

/// <summary>
/// The Toolkit's scenes as the player would load them: each builder creates the objects a scene
/// holds, with the fields the scene sets. Register() names them in build order; the first is the
/// start scene. Called by MastersToolkit's Main and by tests.
/// </summary>
public static class ToolkitScenes
{
    public const string FirstScene = "SplashScreen";

    public static void Register()
    {
        SceneManager.Register(FirstScene, BuildSplashScreen);
        SceneManager.Register("PreScene", BuildPreScene);
        SceneManager.Register("MainMenu2", BuildMainMenu);
    }

    /// <summary>The intro: SplashScreenScript with its black cover and video player.</summary>
    static void BuildSplashScreen()
    {
        var canvas = CoreViews.Node("Canvas", null, typeof(Canvas));
        var splash = canvas.AddComponent<SplashScreenScript>();
        splash.blackBGImage = CoreViews.Node("BlackBG", canvas.transform, typeof(Image)).GetComponent<Image>();
        splash.blackBGImage.color = Color.black;
        splash.vid = new GameObject("Video").AddComponent<VideoPlayer>();
    }

    /// <summary>
    /// Start-up: LaunchTest (the gate, woken first: it sets the paths and listens for the
    /// initialisers), then EverythingManager with the logger, the OSC receiver and the object
    /// references, on one object kept across scene loads. The OSC port comes from
    /// ARKEN_OSC_PORT; unset, nothing listens.
    /// </summary>
    static void BuildPreScene()
    {
        var canvas = CoreViews.Node("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster));
        var launch = canvas.AddComponent<LaunchTest>();
        launch.Level = "MainMenu2";
        launch.statusText = CoreViews.Node("StatusText", canvas.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        launch.errorText = CoreViews.Node("ErrorText", canvas.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        launch.closeButton = CoreViews.Node("CloseButton", canvas.transform, typeof(Image), typeof(Button));
        launch.closeButton.GetComponent<Button>().onClick.AddListener(Application.Quit);
        launch.closeButton.SetActive(false);

        var managers = new GameObject("EverythingManager");
        managers.AddComponent<PersistantObject>();
        var references = managers.AddComponent<GameObjectReference>();
        references.popupCanvas = Resources.Load<GameObject>("Prefabs/UI/PopupCanvas");
        references.popunderCanvas = Resources.Load<GameObject>("Prefabs/UI/PopunderCanvas");
        references.extendedCanvas = Resources.Load<GameObject>("Prefabs/UI/ExtendedCanvas");
        references.drasavoText = Resources.Load<GameObject>("Prefabs/UI/ArkenText");
        references.drasavoTextButton = Resources.Load<GameObject>("Prefabs/UI/DrasavoTextButton");
        references.drasavoBarButton = Resources.Load<GameObject>("Prefabs/UI/DrasavoBarButton");
        references.rightClickMenu = Resources.Load<GameObject>("Prefabs/UI/RightClickMenu");
        references.rightClickButton = Resources.Load<GameObject>("Prefabs/UI/RightClickButton");
        references.rightClickDivider = Resources.Load<GameObject>("Prefabs/UI/RightClickDivider");
        references.mapBaseObject = Resources.Load<GameObject>("Prefabs/Map/MapBaseObject");
        NotesViews.SetSceneReferences(references);
        LibraryViews.AddToMainScene(references);
        var receiver = managers.AddComponent<OSCReceiver>();
        int port;
        int.TryParse(Environment.GetEnvironmentVariable("ARKEN_OSC_PORT"), out port);
        receiver.LocalPort = port;
        var everything = managers.AddComponent<EverythingManager>();
        everything.logger = managers.AddComponent<DrasavoLogger>();
        everything.receiver = receiver;
        // The library files what its loader threads find each frame, from the start on.
        managers.AddComponent<DrasavoLibraryUpgrade>();
    }

    /// <summary>
    /// The main scene: the event system, the main canvas (tag "MainMenuCanvas") and each manager
    /// that sets a static instance the Toolkit's code reaches. Other parts add theirs to the list.
    /// </summary>
    static void BuildMainMenu()
    {
        var events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<CustomStandaloneInputModule>();

        // Woken before the canvas: its file menus ask it for their folders' state and their files' icons as they enable,
        // and an error while they do plays the UI sound.
        Manager<FilesManager>();
        // Blank art stands in for the content-type icons (a link placed on the map shows its type's)
        // and the map background's textures.
        var textures = Manager<TextureReference>();
        foreach (var icon in typeof(TextureReference).GetFields())
            if (icon.Name.EndsWith("Sprite") || icon.Name.StartsWith("mapBG")) icon.SetValue(textures, new Texture2D(1, 1));
        // Blank clips stand in for the UI sounds, one per SoundType in its order.
        var sounds = Manager<UISoundManager>();
        sounds.clips = new List<AudioClip>();
        foreach (string sound in Enum.GetNames(typeof(UISoundManager.SoundType)))
            sounds.clips.Add(AudioClip.Create(sound, 441, 1, 44100, false));
        sounds.stretchSounds = new List<AudioClip> { sounds.clips[(int)UISoundManager.SoundType.Stretch] };
        var canvas = CoreViews.Node("MainMenuCanvas", null, typeof(Canvas), typeof(GraphicRaycaster));
        canvas.tag = "MainMenuCanvas";
        CoreViews.Node("MessagePromptHolder", canvas.transform, typeof(VerticalLayoutGroup)).tag = "MessagePromptHolder";

        var prompts = Manager<PromptManager>();
        prompts.alertPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/AlertPrompt");
        prompts.dontShowAgainPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/DontShowAgainAlertPrompt");
        prompts.inputPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/InputPrompt");
        prompts.errorPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/ErrorPrompt");
        prompts.yesNoPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/YesNoPrompt");
        prompts.colourPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/ColourPrompt");
        prompts.tempPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/TempPrompt");
        prompts.sliderPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/SliderPrompt");
        prompts.sliderBorderlessPromptObj = prompts.sliderPromptObj;
        prompts.loadbarPromptObj = Resources.Load<GameObject>("Prefabs/UI/LoadbarPrompt");
        prompts.dicePromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/DicePrompt");

        var windows = Manager<WindowManager>();
        windows.taskbarAnchor = CoreViews.Node("TaskbarAnchor", canvas.transform).GetComponent<RectTransform>();
        windows.arkenbarAnchor = CoreViews.Node("ArkenbarAnchor", canvas.transform).GetComponent<RectTransform>();

        Manager<InputManager>();
        Manager<LocalisationManager>();
        Manager<MapOptions>();
        Manager<CursorManager>();
        var fonts = Manager<FontReference>();
        fonts.standardFont = Resources.Load<TMP_FontAsset>("Fonts/Standard");
        fonts.dyslexicFont = Resources.Load<TMP_FontAsset>("Fonts/Dyslexic");
        fonts.dnd5eText = Resources.Load<TMP_FontAsset>("Fonts/DnD5e");
        Manager<SpriteReference>();
        Manager<UIUtilities>();
        var quit = Manager<Quit>();
        Manager<ThreadDispatcher>();
        Manager<GetCmds>();
        Manager<RunCoroutine>();
        Manager<TakeScreenshot>();
        Manager<SetCorrectResolution>();
        var progress = Manager<ProgressBarManager>();
        progress.topBar = CoreViews.Node("TopBar", canvas.transform, typeof(Slider)).GetComponent<Slider>();
        progress.bottomBar = CoreViews.Node("BottomBar", canvas.transform, typeof(Slider)).GetComponent<Slider>();
        progress.mainTextLeft = CoreViews.Node("MainText", canvas.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
        progress.detailTextRight = CoreViews.Node("DetailText", canvas.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
        // The Arkenbar: a strip along the screen's right edge (WindowManager's right attach
        // point), its image the target content is dropped on; its buttons go in the holder.
        var bar = CoreViews.Node("Arkenbar", canvas.transform, typeof(Image), typeof(DrasavoBar));
        ((RectTransform)bar.transform).anchoredPosition = new Vector2(Screen.width - 25, Screen.height / 2f);
        ((RectTransform)bar.transform).sizeDelta = new Vector2(50, Screen.height);
        bar.GetComponent<DrasavoBar>().holder = CoreViews.Node("DrasavoBar", bar.transform).transform;
        Manager<Taskbar>().holder = CoreViews.Node("Taskbar", canvas.transform).transform;

        // The map editor: its cameras (map, player screen, player screen UI, export, dice), the
        // holder placed content goes under, the map canvas with the selection's transform
        // overlay, and the map singletons.
        foreach (string cameraTag in new[] { "MainCamera", "PlayerMapCam", "PlayerMapUICam", "ExportMapCam", "DiceCam" })
        {
            var camera = new GameObject(cameraTag);
            camera.tag = cameraTag;
            camera.AddComponent<Camera>();
            if (cameraTag == "MainCamera" || cameraTag == "PlayerMapCam")
            {
                camera.AddComponent<FoW.FogOfWar>();
                camera.AddComponent<SetCamBackgroundColor>();
            }
        }
        new GameObject("MapTileHolder").tag = "MapTileHolder";
        var mapCanvas = CoreViews.Node("MapCanvas", null, typeof(Canvas), typeof(GraphicRaycaster));
        mapCanvas.tag = "MapCanvas";
        var transforms = CoreViews.Node("MapObjectTransforms", mapCanvas.transform, typeof(MapObjectTransforms)).GetComponent<MapObjectTransforms>();
        transforms.rotationObj = CoreViews.Node("Rotation", transforms.transform).GetComponent<RectTransform>();
        transforms.rotationGraphicObj = CoreViews.Node("RotationGraphic", transforms.transform).GetComponent<RectTransform>();
        transforms.pivotObj = CoreViews.Node("Pivot", transforms.transform).GetComponent<RectTransform>();
        transforms.rotationPivotLine = CoreViews.Node("RotationPivotLine", transforms.transform).GetComponent<RectTransform>();
        Manager<CameraManagement>();
        Manager<FogOfWarOptions>();
        Manager<MapManagerUpgrade>();
        Manager<PlaceMapTile>();
        Manager<TileManager>();
        quit.condemner = Manager<Condemner>().transform;
        Manager<MapActionManager>();
        Manager<CartographerUpgrade>();
        Manager<IndexFunctionsManager>();
        Manager<FileImporter>();
        Manager<FileSelection>();
        MapsModelViews.AddToMainScene(canvas.transform);
        MapsToolsViews.AddToMainScene(canvas.transform);
        AudioViews.AddToMainScene(canvas.transform);
        NotesViews.AddToMainScene();
        LauncherViews.AddToMainScene(canvas.transform);
        LibraryViews.AddToMainScene(canvas.transform);
        CoreViews.AddToMainScene(canvas.transform);
        // The UI over the map: the side menus with their pages, the bars.
        CoreViews.OnUILayer(canvas.transform);
    }

    static T Manager<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }
}
