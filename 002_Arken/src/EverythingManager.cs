/*
 * Boots the program's static managers in one fixed order during Awake. It forwards Unity's Update
 * and FixedUpdate to any subscribers through static events. After the first switch to the
 * MainMenu2 scene, it initializes input and starts saving the config every five minutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using extOSC;

public class EverythingManager : MonoBehaviour
{
    public static event VoidEvent OnUpdate, OnFixedUpdate;
    public static event StringEvent OnLoadError;
    public static event VoidEvent OnInitializeSuccessful;

    public ArkenLogger logger;
    public OSCReceiver receiver;
    
    void Awake()
    {
        try
        {
            // Without a config file nothing is initialized and neither success nor error is
            // raised.
            if (!(ConfigFileManager.ConfigFileExists()))
                return;
            Debug.Log("Culture: " + Thread.CurrentThread.CurrentCulture);
            // Forces en-US formatting so numbers are written and parsed the same way on every
            // machine.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            Debug.Log("Culture: " + Thread.CurrentThread.CurrentCulture);
            QualitySettings.vSyncCount = 1;
            logger.Initialize();
            OSCReceiver.instance = receiver;
            AccountManager.Initialize();
            CanvasManager.Initialize();
            DisplayManager.Initialize();
            LoadedTiles.Initialize();
            UISettings.LoadSettings();
            MusicPlayer.Initialize();
            AmbiencePlayer.Initialize();
            NoteManager.Initialize();
            TagManager.Initialize();
            ArtistManager.Initialize();
            NoteDefaultValues.Initialize();
            TouchClientConnectionManager.Initialize();
            MapAmbienceManager.Initialize();
            TileManager.Initialize();
            PageSize.Initialize();
            ContentLinkManager.Initialize();
            WindowManager.Initialize();
            CampaignManager.Initialize();
            WorldManager.Initialize();
            ShownContentManager.Initialize();
            CopyPasteManager.Initialize();
            MapLayerManagerUpgrade.Initialize();
            SelectedContentManager.Initialize();
            ContentEditingManager.Initialize();
            MapPlacementOptions.Initialize();
            ContentExport.Initialize();
            AutoLink.Ininialize();
            SelectViaEyedropper.Initialize();
            // Defaults to 60 when MaxFramerate is not configured.
            Application.targetFrameRate = ConfigFileManager.GetVariable("MaxFramerate", 60);

            // Unity ignores targetFrameRate while vSync is on, so vSync is turned off for the cap
            // to take effect.
            QualitySettings.vSyncCount = 0;
            
            Debug.Log("EverythingManager Initialized!");
            if (OnInitializeSuccessful != null)
                OnInitializeSuccessful.Invoke();

            SceneManager.activeSceneChanged += SceneLoaded;
        }
        catch (Exception ex)
        {
            Debug.Log("Initialize error!");
            Debug.Log(ex.Message + "\n" + ex.StackTrace);
            if (OnLoadError != null)
                OnLoadError.Invoke("A critical error has occurred! Repair or reinstall the Quavobex Toolkit via the Launcher");
        }
    }

    private void SceneLoaded(Scene previousScene, Scene newScene)
    {
        if (newScene.name == "MainMenu2")
        {
            InputManager.Initialize();
            // Unsubscribing makes input setup and the save loop start only once, even if MainMenu2
            // loads again.
            SceneManager.activeSceneChanged -= SceneLoaded;
            StartCoroutine(SaveConfigData());
        }
    }

    void Update()
    {
        // Ambience is updated before any OnUpdate subscriber runs.
        AmbiencePlayer.ManualUpdate();
        if (OnUpdate != null)
            OnUpdate.Invoke();
    }

    void FixedUpdate()
    {
        if (OnFixedUpdate != null)
            OnFixedUpdate.Invoke();
    }


    IEnumerator SaveConfigData()
    {
        Debug.Log("Config coroutine started");
        // Loops until this object is destroyed. The first write happens 300 seconds after the
        // coroutine starts, not at once.
        while (true)
        {
            yield return new WaitForSeconds(300);
            ConfigFileManager.WriteConfigVariables();
        }
    }
}
