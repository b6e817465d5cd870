/*
 * One entry in the saved screen profile list, tied to a .rwsp file path and a display name.
 * Selecting applies the profile by name through DisplayManager, delete asks for confirmation and
 * then removes the file and the button, right-click opens a context menu, and a left-button drag
 * creates a draggable holding the loaded profile.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScreenProfileButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    public DrasavoTextImageButton myBtn;
    string myProfilePath;
    string profileName;

    public void Initialize(string path, string pName)
    {
        // The loaded result is not kept; the button text comes from the name passed in.
        FilesManager.LoadFile(path);
        myProfilePath = path;
        profileName = pName;
        myBtn.Text = profileName;
    }

    public void SelectProfile()
    {
        // The profile is looked up by its name, not by its file path.
        DisplayManager.SetScreenProfile(profileName);
    }

    public void DeleteProfile()
    {
        PromptManager.YesNoPrompt("Are you sure you want to delete the screen profile:\n" + profileName,
            ConfirmDelete);
    }

    /// <summary>
    /// On confirmation the file is deleted, the layout refresh is queued for the next frame, and
    /// the button is destroyed at once so that refresh no longer includes it.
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

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Screen profile");

            // Both menu entries refer to the profile by its file path only.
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
            // Only a left-button drag reacts; the file is loaded again so the dragged item carries
            // the profile object.
            UIUtilities.CreateDraggable(new ContentItem(myProfilePath, FilesManager.LoadFile(myProfilePath)));
        }
    }
}
