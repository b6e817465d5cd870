/*
 * Draws a clickable on-screen marker for one map bookmark. Initialize binds the bookmark, sets the
 * text and colours, hides an empty name or description, and subscribes to the visibility and
 * removal events. Each frame, ManualUpdate, driven by EverythingManager.OnUpdate, places the
 * marker over the bookmark's map point and shows it only on the bookmark's level. A right click
 * opens a menu whose commands open prompts; the prompt callbacks edit the bookmark, flag the map
 * as unsaved and refresh the marker. A left click moves the camera to the bookmark and switches to
 * its level. The marker destroys itself when bookmarks are hidden or its bookmark is removed, and
 * OnDestroy drops every subscription.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapBookmarkIndicatorIcon : MonoBehaviour, IPointerClickHandler
{
    private MapBookmark myBookmark;
    public RectTransform bookmarkNameBackground;
    public DrasavoUIImage bookmarkIcon;
    public DrasavoUIImage rimImage;
    public DrasavoUIImage descriptionRimImage;
    public DrasavoText bookmarkNameText;
    public DrasavoText bookmarkDescriptionText;
    public RectTransform bookmarkDescriptionBackground;

    public void Initialize(MapBookmark b)
    {
        myBookmark = b;
        bookmarkNameText.Text = myBookmark.Name;
        // The background is sized a frame later, once the text rect has taken on the new string's
        // size.
        StartCoroutine(SetBookmarkNameTextBackgroundSize());

        UpdateColours();

        //Hide things if blank
        bookmarkNameText.gameObject.SetActive(!string.IsNullOrEmpty(b.Name));
        bookmarkNameBackground.gameObject.SetActive(!string.IsNullOrEmpty(b.Name));
        bookmarkDescriptionText.gameObject.SetActive(!string.IsNullOrEmpty(b.Description));
        bookmarkDescriptionBackground.gameObject.SetActive(!string.IsNullOrEmpty(b.Description));

        if (bookmarkDescriptionText.gameObject.activeSelf)
        {
            bookmarkDescriptionText.Text = myBookmark.Description;
            StartCoroutine(SetBookmarkDescriptionTextBackgroundSize());
        }

        // Removing each handler before adding it keeps repeated Initialize calls, such as those
        // from the name and description setters, from adding duplicate handlers.
        MapOptions.OnBookmarksVisibleChanged -= BookmarksVisibleChanged;
        MapManagerUpgrade.CurrentMap.OnMapBookmarkRemoved -= BookmarkRemoved;
        MapOptions.OnBookmarksVisibleChanged += BookmarksVisibleChanged;
        MapManagerUpgrade.CurrentMap.OnMapBookmarkRemoved += BookmarkRemoved;
    }

    private void UpdateColours()
    {
        bookmarkNameBackground.GetComponent<Image>().color = myBookmark.BackgroundColour;
        bookmarkIcon.color = myBookmark.IconColour;
        rimImage.color = myBookmark.RimColour;
        descriptionRimImage.color = myBookmark.RimColour;
        bookmarkNameText.color = myBookmark.IdentifierTextColour;
        bookmarkDescriptionText.color = myBookmark.IdentifierTextColour;

        bookmarkDescriptionBackground.GetComponent<Image>().color = myBookmark.BackgroundColour;
    }

    private IEnumerator SetBookmarkNameTextBackgroundSize()
    {
        // Waits one frame before reading sizeDelta. The background gets 20 units of padding on
        // each axis, so a 60x30 text gives an 80x50 background.
        yield return null;
        bookmarkNameBackground.sizeDelta = bookmarkNameText.rectTransform.sizeDelta + new Vector2(20f, 20f);
    }

    private IEnumerator SetBookmarkDescriptionTextBackgroundSize()
    {
        yield return null;
        bookmarkDescriptionBackground.sizeDelta = bookmarkDescriptionText.rectTransform.sizeDelta + new Vector2(20f, 20f);
    }

    public void SetBookmarkName(string newName)
    {
        // Null input changes nothing. An empty string is stored, and Initialize then hides the
        // name.
        if (newName == null) { return; }
        myBookmark.SetName(newName);
        Initialize(myBookmark);
        MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
    }

    public void SetBookmarkDescription(string description)
    {
        if(description == null) { return; }
        myBookmark.SetDescription(description);
        Initialize(myBookmark);
        MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
    }

    public void SetBackgroundColour(Color c)
    {
        // Colour setters only repaint through UpdateColours, because a colour change needs no text
        // or size refresh.
        myBookmark.SetBackgroundColour(c);
        MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
        UpdateColours();
    }

    public void SetIconColour(Color c)
    {
        myBookmark.SetIconColour(c);
        MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
        UpdateColours();
    }

    public void SetRimColour(Color c)
    {
        myBookmark.SetRimColour(c);
        MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
        UpdateColours();
    }

    public void SetTextColour(Color c)
    {
        myBookmark.SetIdentifierTextColour(c);
        MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
        UpdateColours();
    }


    private void BookmarkRemoved(MapBookmark bookmark)
    {
        // The removal event fires for every bookmark on the map, so only the marker holding the
        // same reference destroys itself.
        if(bookmark == myBookmark) { Destroy(gameObject); }
    }

    private void Awake()
    {
        // Subscribes before Initialize has run, which is why ManualUpdate checks for a null
        // bookmark and keeps the marker hidden until then.
        EverythingManager.OnUpdate += ManualUpdate;
    }

    public void ManualUpdate()
    {
        bool show = false;
        if (myBookmark != null)
        {
            if(myBookmark.Level == MapOptions.mapLevel)
            {
                // The map point is projected through the main camera every frame, so the marker
                // follows panning and zooming.
                this.transform.position = MapRaycast.MapToScreen(myBookmark.Position, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
                show = true;
            }
        }

        // The marker stays subscribed from Awake to OnDestroy, so one hidden on another level shows
        // again when its level comes back.
        this.gameObject.SetActive(show);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Bookmark");

            // A bookmark whose description is "StartPoint" cannot be renamed or given a new
            // description; it can only be recoloured or removed.
            if (myBookmark.Description != "StartPoint")
            {
                menu.SetCustomButton("Set Name", new RightClickProperty("change name"));
                menu.SetCustomButton("Set Description", new RightClickProperty("change description"));
                menu.AddDivider();
            }


            menu.SetCustomButton("Background colour", new RightClickProperty("change bg colour"));
            menu.SetCustomButton("Icon colour", new RightClickProperty("change icon colour"));
            menu.SetCustomButton("Rim colour", new RightClickProperty("change rim colour"));
            menu.SetCustomButton("Text colour", new RightClickProperty("change text colour"));
            menu.AddDivider();
            menu.SetCustomButton("Remove bookmark", new RightClickProperty("remove bookmark"));

            menu.OnMenuClosed += RCMenuClosed;
            // The button event is static and shared. This handler stays attached only while this
            // menu is open and is removed in RCMenuClosed or OnDestroy.
            RightClickButton2.OnButtonPressed += ProcessRightClick;
        }
        else if(eventData.button == PointerEventData.InputButton.Left)
        {
            // With Shift held, the map and player views are panned to the point. Otherwise both
            // jump straight there. In either case the map level is switched afterwards.
            if (InputManager.ShiftHeld)
            {
                MapMovement.instance.PanToPoint(myBookmark.Position);
                MapMovement.instance.PanPlayerToPoint(myBookmark.Position);
            }
            else
            {
                MapMovement.instance.MoveToDirectPoint(myBookmark.Position);
                MapMovement.instance.SetPlayerCamPositionFromMapLoad(myBookmark.Position);
            }
            

            MapOptions.SetMapLevel(myBookmark.Level);
        }
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    private void ProcessRightClick(RightClickProperty property)
    {
        switch (property.Command)
        {
            case "change name":
                // Each prompt starts from the bookmark's current value and passes its result to
                // the matching setter, which saves it and refreshes the marker.
                PromptManager.InputPrompt("Set a new identifier (3 character maximum)", SetBookmarkName, myBookmark.Name);
                break;
            case "change description":
                PromptManager.InputPrompt("Set a new bookmark name", SetBookmarkDescription, myBookmark.Description);
                break;

            case "change bg colour":
                // Each colour prompt starts from the bookmark's current colour and reports the
                // chosen colour through the matching Set…Colour method.
                PromptManager.ColourPrompt(this.gameObject, SetBackgroundColour, myBookmark.BackgroundColour, Color.black, true);
                break;
            case "change icon colour":
                PromptManager.ColourPrompt(this.gameObject, SetIconColour, myBookmark.IconColour, Color.white, true);
                break;
            case "change rim colour":
                PromptManager.ColourPrompt(this.gameObject, SetRimColour, myBookmark.RimColour, Color.black, true);
                break;
            case "change text colour":
                PromptManager.ColourPrompt(this.gameObject, SetTextColour, myBookmark.IdentifierTextColour, Color.black, true);
                break;


            case "remove bookmark":
                // Removes the bookmark from the map and then destroys this marker. The removal
                // event also reaches BookmarkRemoved on this marker.
                MapManagerUpgrade.CurrentMap.RemoveBookmark(myBookmark);
                Destroy(this.gameObject);
                break;
        }
    }

    private void BookmarksVisibleChanged(bool val)
    {
        // Unity's bool check is false once the object is destroyed, so a late event does not touch
        // a dead marker. A true value does nothing here.
        if (!this) { return; }
        if(val == false)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Detaches the menu button handler in case the marker is destroyed while its menu is still
        // open.
        RCMenuClosed();

        EverythingManager.OnUpdate -= ManualUpdate;
        MapOptions.OnBookmarksVisibleChanged -= BookmarksVisibleChanged;
        MapManagerUpgrade.CurrentMap.OnMapBookmarkRemoved -= BookmarkRemoved;
    }
}
