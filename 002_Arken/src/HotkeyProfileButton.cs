/*
 * One entry in the hotkey profile list, bound to a single profile file on disk. Initialize loads
 * the file and shows its name; SelectProfile saves the path as the chosen profile and loads it
 * into HotkeyManager; delete asks for confirmation, removes the file and the button, and returns
 * to the default profile if this one was selected. Right-click opens a context menu and a
 * left-button drag creates a draggable of the loaded profile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HotkeyProfileButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    string myProfilePath;
    string profileName;
    public GameObject deleteButton;
    HotkeyManager.HotkeyProfile myProfile;
    public void Initialize(string path)
    {
        // When the file cannot be read as a HotkeyProfile, the button text shows "Could not load
        // profile" and the method returns before the path and name are stored.
        object loadedObject = FilesManager.LoadFile(path);
        if(loadedObject != null)
        {
            myProfile = loadedObject as HotkeyManager.HotkeyProfile;
        }

        if(myProfile == null)
        {
            GetComponent<TextButton>().Text = "Could not load profile";
            return;
        }
        myProfilePath = path;
        profileName = myProfile.Name;
        GetComponent<TextButton>().Text = profileName;

        // The profile named exactly "Default" has its delete button hidden.
        if(profileName == "Default")
        {
            deleteButton.SetActive(false);
        }

        // The button for the currently selected profile is highlighted, but only one frame later,
        // through the coroutine below, rather than during Initialize.
        if(HotkeyManager.SelectedProfile == profileName)
        {
            StartCoroutine(SelectAfterOneFrame());
        }
    }

    IEnumerator SelectAfterOneFrame()
    {
        yield return null;

        GetComponent<MultiMenuHighlight>().ButtonPressed();
    }

    public void SelectProfile()
    {
        // The path is saved to config before the change, and the profile is then loaded again from
        // that file.
        ConfigFileManager.SetConfigVariable("HotkeyProfile",
            myProfilePath);
        HotkeyManager.ChangeProfile(FilesManager.LoadFile(myProfilePath) as HotkeyManager.HotkeyProfile);
    }

    public void DeleteProfile()
    {
        PromptManager.YesNoPrompt("Are you sure you want to delete the hotkey profile:\n" + profileName,
            ConfirmDelete);
    }

    /// <summary>
    /// On confirmation the file is deleted, the layout refresh is queued for the next frame, the
    /// default profile is restored if this was the active one, and the button is destroyed right
    /// away, so the delayed refresh no longer includes it.
    /// </summary>
    void ConfirmDelete(bool confirm)
    {
        if (confirm)
        {
            FilesManager.DeleteFile(myProfilePath);
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
            if (profileName == HotkeyManager.SelectedProfile)
            {
                HotkeyManager.SetDefaultProfile();
            }
            DestroyImmediate(gameObject);
        }
    }

    public void ExportHotkeyProfile()
    {
        // The user's yes or no answer is passed straight to the profile's ExportAllHotkeys.
        PromptManager.YesNoPrompt("Would you like to include unassigned hotkeys?", myProfile.ExportAllHotkeys);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Hotkey profile");

            // Both menu entries refer to the profile by its file path, with no loaded object
            // attached.
            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey",
                new ContentItem(myProfilePath, null), 
                "Assign a hotkey to this profile"
                ));
            
            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI",
                new ContentItem(myProfilePath, null)));
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Only a left-button drag reacts, and it reloads the file to attach the profile to the
            // dragged item.
            UIUtilities.CreateDraggable(new ContentItem(myProfilePath, FilesManager.LoadFile(myProfilePath)));
        }
    }
}
