/*
 * Lists every missing preset as a button row, creating one row per frame, and runs an auto-find
 * that looks for each missing preset's tile first through LoadedTiles' index and then in the file
 * system. Results go out through OnPresetFound and OnPresetNotFound, which the rows filter for
 * their own preset; found presets are also kept in foundPresets until the map is cleared. Rows are
 * rebuilt whenever the panel is enabled, and when a map is loaded or cleared while it is open.
 * Clearing all missing assets deletes only presets that have no recorded replacement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CartographerMissingContentPanel : MonoBehaviour
{
    public Transform holder;

    public DrasavoSlider missingContentAutoFindSlider;
    public DrasavoText missingContentAutoFinderUpdateText;

    /// <summary>
    /// Handle of the running auto-find, or null when none runs; CancelAutoFind acts only when it is
    /// set.
    /// </summary>
    Coroutine autoFindCoroutine;

    /// <summary>
    /// Snapshot of the missing presets taken when rows are built. Auto-find walks this list, not
    /// the live MissingPresets.
    /// </summary>
    List<DrasavoTilePresetBase> missingPresets;
    List<DrasavoTilePresetBase> foundPresets;

    List<CartographerMissingContentButton> missingContentButtons;

    public event DrasavoTilePresetBaseEvent OnPresetFound;
    public event DrasavoTilePresetBaseEvent OnPresetNotFound;
    public event DrasavoTilePresetBaseEvent OnPresetDeleted;

    void Start()
    {
        // Subscribed once for the panel's lifetime, unlike the handlers in OnEnable, so found
        // presets reset on a map clear even while the panel is closed.
        MapManagerUpgrade.OnMapCleared += ResetFoundPresets;
    }
    private void OnEnable()
    {
        // foundPresets survives disabling; only a map clear replaces it.
        if(foundPresets == null)
        {
            foundPresets = new List<DrasavoTilePresetBase>();
        }
        autoFindCoroutine = null;
        missingContentAutoFindSlider.gameObject.SetActive(false);
        missingContentAutoFinderUpdateText.Text = "-";
        missingContentAutoFinderUpdateText.gameObject.SetActive(false);

        MapManagerUpgrade.OnMapCleared += Refresh;
        MapManagerUpgrade.OnMapLoaded += Refresh;
        InputManager.OnCancel += CancelAutoFind;

        // Stops any earlier row build before starting a new one, so two builds never fill the
        // holder at once.
        StopAllCoroutines();
        StartCoroutine(CreateAllButtons());
    }
    private void OnDisable()
    {
        MapManagerUpgrade.OnMapCleared -= Refresh;
        MapManagerUpgrade.OnMapLoaded -= Refresh;
        InputManager.OnCancel -= CancelAutoFind;

        // An auto-find still running when the panel closes is stopped, which also shows the cancel
        // prompt.
        CancelAutoFind();

        UIUtilities.ClearButtons(holder);
    }
	private void OnDestroy()
	{
        // Removing handlers that OnDisable already removed does nothing, so repeating the removal
        // here has no effect when both run.
        MapManagerUpgrade.OnMapCleared -= Refresh;
        MapManagerUpgrade.OnMapLoaded -= Refresh;
        InputManager.OnCancel -= CancelAutoFind;
    }
	public void SaveChanges()
	{
        MapManagerUpgrade.SaveMap();
    }
    void Refresh(DrasavoMapUpgrade map)
    {
        Refresh();
    }
    void Refresh()
    {
        StopAllCoroutines();
        StartCoroutine(CreateAllButtons());
    }
    void ResetFoundPresets()
    {
        foundPresets = new List<DrasavoTilePresetBase>();
    }
	IEnumerator CreateAllButtons()
	{
        UIUtilities.ClearButtons(holder);
        missingContentButtons = new List<CartographerMissingContentButton>();
        missingPresets = new List<DrasavoTilePresetBase>();
        
        if (MapManagerUpgrade.instance.missingContent.MissingPresets.Count == 0)
		{
            GameObject noMissingContent = Instantiate(GameObjectReference.instance.drasavoText, holder);
            noMissingContent.GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
            noMissingContent.GetComponent<DrasavoText>().selectedTextSize = 2;
            noMissingContent.GetComponent<DrasavoText>().Text = "No missing content :)";
        }
        else
        {
            // The snapshot is filled completely before the first yield, so an auto-find started
            // while rows are still appearing already sees every preset.
            foreach (DrasavoTilePresetBase preset in MapManagerUpgrade.instance.missingContent.MissingPresets)
            {
                missingPresets.Add(preset);
            }
            foreach (DrasavoTilePresetBase preset in MapManagerUpgrade.instance.missingContent.MissingPresets)
            {
                CreateMissingContentButton(preset);
                yield return null;
            }
        }
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    void CreateMissingContentButton(DrasavoTilePresetBase preset)
    {
        GameObject button = Instantiate(Resources.Load("Prefabs/Map/UI/MissingContentButton"), holder) as GameObject;
        button.GetComponent<CartographerMissingContentButton>().Initialize(preset, this);
        missingContentButtons.Add(button.GetComponent<CartographerMissingContentButton>());
        // The slider's maximum grows by one per row, and auto-find moves its value up by one per
        // preset.
        missingContentAutoFindSlider.maxValue++;
    }

    public void AutoFindContent()
    {
        // Any previous run is cancelled first, so only one auto-find coroutine exists. Its handle
        // is kept for cancelling.
        CancelAutoFind();
        missingContentAutoFindSlider.gameObject.SetActive(true);
        missingContentAutoFinderUpdateText.gameObject.SetActive(true);
        autoFindCoroutine = StartCoroutine(AutoFindContentOverTime());
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }
    IEnumerator AutoFindContentOverTime()
    {
        int successCount = 0, failCount = 0;
        missingContentAutoFindSlider.value = 0;
        missingContentAutoFinderUpdateText.Text = "Finding content";
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
        foreach (DrasavoTilePresetBase missingPreset in missingPresets)
        {
            missingContentAutoFinderUpdateText.Text = missingPreset.TileName;

            // Waits a frame after showing the name, so the label updates before the lookup runs.
            yield return null;

            DrasavoTilePresetBase blankPreset = CartographerMissingContent.BlankPreset(missingPreset);
            LoadedTiles.GetTileWithoutPathFromIndex(blankPreset, FilePathLocation.ReturnVisualMediaPath(missingPreset.TileCreator, missingPreset.TilePack));

            yield return null;

            // The file-system lookup runs only when the index lookup left no loaded tile, and
            // success is judged by whether a tile is loaded afterwards. Example: of 5 missing
            // presets, 3 with a loaded tile give "Successfully found 3" and "Could not find 2".
            if (LoadedTiles.GetTileForPreset(blankPreset) == null)
            {
                LoadedTiles.GetTileWithoutPathFromFileSystem(blankPreset, FilePathLocation.ReturnVisualMediaPath(missingPreset.TileCreator, missingPreset.TilePack));
            }

            if (LoadedTiles.GetTileForPreset(blankPreset) != null)
            {
                successCount++;
                PresetFound(blankPreset, true);
            }
            else
            {
                failCount++;
                PresetFound(blankPreset, false);
            }

            missingContentAutoFindSlider.value++;
        }

        missingContentAutoFinderUpdateText.Text = "Auto-find complete!";
        missingContentAutoFindSlider.value = missingContentAutoFindSlider.maxValue;

        PromptManager.AlertPrompt("Successfully found " + successCount + " missing assets!\nCould not find " + failCount + " missing assets\nAny further missing assets must be assigned manually\nSave your map to ensure these assets don't go missing again!");
        autoFindCoroutine = null;
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }
    void PresetFound(DrasavoTilePresetBase preset, bool val)
    {
        // Only found presets are recorded in foundPresets. Both outcomes are broadcast with the
        // blank preset.
        if (val)
        {
            Debug.Log("Preset found: " + preset);
            foundPresets.Add(preset);
            OnPresetFound?.Invoke(preset);
        }
        else
        {
            OnPresetNotFound?.Invoke(preset);
        }
    }
    public bool IsPresetFound(DrasavoTilePresetBase preset)
    {
        return foundPresets.Contains(preset);
    }

    void CancelAutoFind()
    {
        // Resets the slider and label only when a run was actually active. Otherwise nothing
        // happens and no prompt is shown.
        if (autoFindCoroutine != null)
        {
            StopCoroutine(autoFindCoroutine);
            missingContentAutoFinderUpdateText.Text = "Auto-find cancelled!";
            missingContentAutoFindSlider.value = 0;
            PromptManager.TempPrompt("Auto-find cancelled", 1f);
            autoFindCoroutine = null;
        }
    }

    public void ClearAllMissingAssets()
    {
        PromptManager.YesNoPrompt("Are you sure you would like to remove all remaining missing assets from the map?", ConfirmClearAllMissingAssets);
    }
    void ConfirmClearAllMissingAssets(bool val)
    {
        if (val)
        {
            // Presets are collected first and deleted afterwards. Each deletion removes a key from
            // the dictionary that MissingPresets is rebuilt from on every read, which would shift
            // the indexes of the first loop.
            List<DrasavoTilePresetBase> presetsToRemove = new List<DrasavoTilePresetBase>();
            for (int i = 0; i < MapManagerUpgrade.instance.missingContent.MissingPresets.Count; i++)
            {
                DrasavoTilePresetBase preset = MapManagerUpgrade.instance.missingContent.MissingPresets[i];

                if (!MapManagerUpgrade.instance.missingContent.PresetReplaced(preset))
                {
                    presetsToRemove.Add(preset);
                }
            }
            for (int i = 0; i < presetsToRemove.Count; i++)
            {
                MapManagerUpgrade.instance.missingContent.DeleteMissingContent(presetsToRemove[i]);
                // Rows compare this preset with their own and destroy themselves on a match.
                OnPresetDeleted?.Invoke(presetsToRemove[i]);
            }
            PromptManager.TempPrompt("All remaining missing assets cleared!", 0f);
        }
    }
}
