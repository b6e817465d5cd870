/*
 * Builds the hotkey settings panel. It shows a row of profile buttons, one per .rwhk file in the
 * misc folder, and a list of hotkey buttons chosen by the category dropdown or by search text.
 * Awake fills the dropdown once, and selectedCategory then decides which hotkeys CreateHotkeys
 * shows unless searchText is non-empty. While enabled, the panel rebuilds the hotkeys when
 * HotkeyManager reports a profile change and rebuilds the profiles when one is added. Hotkey
 * buttons are spawned by a coroutine a few per frame, and each rebuild stops the previous
 * coroutine before clearing the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

public class HotkeysPanel : MonoBehaviour
{
    public Transform profileHolder;
    public Transform hotkeyHolder;

    public DrasavoDropdown hotkeyCategoryDropdown;
    /// <summary>
    /// Holds the dropdown option text, which is either a GlobalHotkeys key or "Custom".
    /// CreateHotkeys uses it as the lookup key.
    /// </summary>
    string selectedCategory;
    /// <summary>
    /// Stored lowercased. While it is non-empty, it overrides the category filter.
    /// </summary>
    string searchText;

    private void Awake()
    {
        SetHotkeyDropdownValues();
    }

    private void OnEnable()
    {
        CreateProfiles();
        CreateHotkeys();

        // Handlers are added here and removed in OnDisable, so a disabled panel does not rebuild
        // in the background and re-enabling does not subscribe twice.
        HotkeyManager.OnProfileChanged += CreateHotkeys;
        HotkeyManager.OnProfileAdded += CreateProfiles;
    }
    private void OnDisable()
    {
        HotkeyManager.OnProfileChanged -= CreateHotkeys;
        HotkeyManager.OnProfileAdded -= CreateProfiles;
    }

    void CreateProfiles()
    {
        UIUtilities.ClearButtons(profileHolder, "AddProfileButton", "ContentOpenIndicator");

        // Each profile button receives a full file path, not a bare name.
        string[] profileNames = Directory.GetFiles(FilePathLocation.miscPath, "*.rwhk");
        foreach (var p in profileNames)
        {
            CreateProfileButton(p);
        }

        UIUtilities.RefreshLayoutOneFrameDelay(profileHolder as RectTransform);
        UIUtilities.RefreshLayoutOneFrameDelay(hotkeyHolder as RectTransform);
    }

    void CreateProfileButton(string path)
    {
        var go = Instantiate(Resources.Load("Prefabs/UI/Settings/HotkeyProfileButton"), profileHolder) as GameObject;
        var button = go.GetComponent<HotkeyProfileButton>();
        button.Initialize(path);
    }

    #region Hotkeys
    void SetHotkeyDropdownValues()
    {
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        // Categories are sorted alphabetically and "Custom" is appended last. Index 0 is therefore
        // the first category, or "Custom" when GlobalHotkeys has no keys.
        foreach (var c in HotkeyManager.GlobalHotkeys.Keys.OrderBy(x => x))
        {
            options.Add(new TMP_Dropdown.OptionData(c));
        }
        options.Add(new TMP_Dropdown.OptionData("Custom"));
        hotkeyCategoryDropdown.options = options;
        hotkeyCategoryDropdown.value = 0;
        selectedCategory = hotkeyCategoryDropdown.options[0].text;
        hotkeyCategoryDropdown.RefreshShownValue();
    }

    public void CategoryChanged(int val)
    {
        selectedCategory = hotkeyCategoryDropdown.options[val].text;
        CreateHotkeys();
    }
    void CreateHotkeys()
    {
        // Stops any batch still being spawned, so its buttons don't land in the list after it is
        // cleared.
        StopAllCoroutines();
        UIUtilities.ClearButtons(hotkeyHolder);
        if (!string.IsNullOrEmpty(searchText))
        {
            List<string> h = new List<string>();
            foreach (string hotkey in HotkeyManager.AllHotkeys)
            {
                // A match is a substring check of the lowercased hotkey name against the
                // lowercased search text, across all hotkeys regardless of category.
                if (hotkey.ToLower().Contains(searchText))
                {
                    h.Add(hotkey);
                }
            }

            StartCoroutine(CreateHotkeysOverTime(h));
            return;
        }

        if (selectedCategory != "Custom")
        {
            StartCoroutine(CreateHotkeysOverTime(HotkeyManager.GlobalHotkeys[selectedCategory]));
        } 
        else
        {       
            // Custom hotkeys are stored under the key "Custom" and copied into a list for the
            // coroutine.
            StartCoroutine(CreateHotkeysOverTime(HotkeyManager.CustomHotkeys["Custom"].ToList()));
        }

    }

    public void SearchTextUpdated(string text)
    {
        searchText = text.ToLower();
        CreateHotkeys();
    }

    /// <summary>
    /// Spawns one leading divider, then each button with a divider after it, yielding a frame after
    /// every second button. For example, 7 hotkeys yield after 2, 4 and 6, which spreads the work
    /// over four frames.
    /// </summary>
    IEnumerator CreateHotkeysOverTime(List<string> hotkeys)
    {
        int noToCreateAtOnce = 2;
        int noCreated = 0;
        Instantiate(GameObjectReference.instance.t3Divider, hotkeyHolder);
        foreach (var f in hotkeys)
        {
            CreateHotkeyButton(f);
            noCreated++;
            if (noCreated % noToCreateAtOnce == 0)
                yield return null;
        }
        // The layout is refreshed only after all buttons exist.
        UIUtilities.RefreshLayoutOneFrameDelay(hotkeyHolder as RectTransform);
    }

    void CreateHotkeyButton(string function)
    {
        var go = Instantiate(Resources.Load("Prefabs/UI/Settings/HotkeySettingsButton"), hotkeyHolder) as GameObject;
        var button = go.GetComponent<HotkeySettingsButton>();
        button.Initialize(function);
        Instantiate(GameObjectReference.instance.t3Divider, hotkeyHolder);
    }
    #endregion

    #region Hotkey Profiles
    public void AddNewProfile()
    {
        PromptManager.InputPrompt("Creating new Hotkey Profile\nEnter a name:", ConfirmProfile);
    }

    void ConfirmProfile(string name)
    {
        // A null or empty name, such as from a cancelled prompt, creates no profile.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        HotkeyManager.CreateProfile(name);
    }
    #endregion
}
