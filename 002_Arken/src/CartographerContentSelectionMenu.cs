/*
 * Drives the folder tree of the cartographer content selection panel. On each enable it rebuilds
 * the root folder buttons and routes every folder choice to the CartographerContentSelectionPanel.
 * While enabled it also listens for right-click menu presses. It holds the shared docked flag,
 * stores it in the config, and broadcasts dock changes through a static event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CartographerContentSelectionMenu : FolderBasePanel
{
    public ContentItem selectedPlaylist;

    public CartographerContentSelectionPanel selectionPanel;

    public static event BoolEvent OnDockStatusChanged;

    /// <summary>
    /// Static, so all instances share one dock state. ToggleDockState flips it and stores it under
    /// CartographerContentSelectorDocked.
    /// </summary>
    public static bool docked;

    /// <summary>
    /// Set once OnEnable has subscribed and loaded, and cleared in OnDisable. It keeps those steps
    /// from running twice without a disable in between.
    /// </summary>
    bool active;

    private void Awake()
    {
        selectedPlaylist = null;

        // The folder tree is rooted at the cartographer media folder.
        SetBaseFolder(FilePathLocation.ReturnCartographerMediaPath(""));
    }

    protected override void OnEnable()
    {
        if (!active)
        {
            base.OnEnable();

            RightClickButton2.OnButtonPressed += RightClickMenuPressed;

            // Every enable starts again at the media root.
            selectedFolder = FilePathLocation.ReturnCartographerMediaPath("");

            LoadContent();

            active = true;
            Debug.Log("Enabled");
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        RightClickButton2.OnButtonPressed -= RightClickMenuPressed;

        active = false;
        Debug.Log("Disabled");
    }

    public void ToggleDockState()
    {
        docked = !docked;
        ConfigFileManager.SetConfigVariable("CartographerContentSelectorDocked", docked);
        OnDockStatusChanged?.Invoke(docked);
    }

    public static void RefreshDockState()
    {
        // Broadcasts the stored value, or false when nothing is stored, so listeners can apply the
        // saved dock state.
        OnDockStatusChanged?.Invoke(ConfigFileManager.GetVariable("CartographerContentSelectorDocked", false));
    }

    public override void LoadContent()
    {
        Debug.Log("Loading content");

        // Stops running coroutines before the old buttons are cleared and the root buttons
        // rebuilt.
        StopAllCoroutines();

        UIUtilities.ClearButtons(folderArea);

        GameObject newObj = Instantiate(GameObjectReference.instance.packFolderHierarchyBase, folderArea.transform);
        // All root buttons share the "CartographerSelectionMenu" highlight group and stay toggled
        // on repeated clicks.
        newObj.AddComponent<MultiMenuHighlight>().SetButtonGroup("CartographerSelectionMenu");
        newObj.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
        newObj.GetComponent<DrasavoPackFolderHierarchyBase>().targetGraphic.GetComponent<TextMeshProUGUI>().fontStyle = FontStyles.Bold;
        // The Cartographer pack tree and the community tree list only DrasavoTileMeta content.
        newObj.GetComponent<DrasavoPackFolderHierarchyBase>().Initialize("Cartographer", new List<string>(), new List<System.Type>() { typeof(DrasavoTileMeta) });
        newObj.GetComponent<DrasavoPackFolderHierarchyBase>().OnFolderSelected += FolderSelected;

        // The community root is added only when a "Community Pack" creator exists.
        if(DrasavoLibraryUpgrade.AllCreators.Contains("Community Pack"))
        {
            GameObject communityBase = Instantiate(GameObjectReference.instance.creatorFolderButton, folderArea.transform);
            communityBase.AddComponent<MultiMenuHighlight>().SetButtonGroup("CartographerSelectionMenu");
            communityBase.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
            communityBase.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += FolderSelected;
            communityBase.transform.Find("FolderIcon").GetComponent<DrasavoUIImage>().sprite = SpriteReference.instance.communityFolderIconSprite;
            communityBase.GetComponent<DrasavoCreatorFolderHierarchyButton>().targetGraphic.GetComponent<TextMeshProUGUI>().fontStyle = FontStyles.Bold;
            communityBase.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize("Community Pack", "Cartographer", "Community Packs", new List<string>(), new List<System.Type>() { typeof(DrasavoTileMeta) }, "CartographerSelectionMenu");
        }

        // new userFolderButton.cs, This contains cartographer assets, tabletop assets, and encylopedia assets
        GameObject userFolder = Instantiate(GameObjectReference.instance.userFolderButton, folderArea.transform);
        userFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("CartographerSelectionMenu");
        userFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
        userFolder.GetComponent<DrasavoUserFolderHierarchyButton>().targetGraphic.GetComponent<TextMeshProUGUI>().fontStyle = FontStyles.Bold;
        // The user root covers the cartographer media path and the encyclopedia token path, and
        // passes an empty type list.
        userFolder.GetComponent<DrasavoUserFolderHierarchyButton>().Initialize(FilePathLocation.ReturnCartographerMediaPath(""), new List<string>(), new List<System.Type>(), FilePathLocation.ReturnEncyclopediaTokenPath(""), "Your Content", "", true, true);
        userFolder.GetComponent<DrasavoUserFolderHierarchyButton>().OnFolderSelected += FolderSelected;
    }

    protected override void FolderSelected(string folder)
    {
        Debug.Log("Folder selected: " + folder);
        // Base handling runs first, then the selection panel loads the chosen folder.
        base.FolderSelected(folder);
        selectionPanel.FolderChanged(folder);
    }

    void SetRightClickOptions(GameObject button, string playlistPath)
    {
        // Adds a right-click menu for a playlist path. Each entry gets its own ContentItem with
        // that path and no loaded content.
        GenericRightClick properties = button.AddComponent<GenericRightClick>();

        properties.AddRightClickProperty("Open", new RightClickProperty("PlaylistOpen", new ContentItem(playlistPath, null, false), null));
        properties.AddRightClickProperty("DIVIDER", null);
        properties.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(playlistPath, null, false), null));
        properties.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(playlistPath, null, false), null));
        properties.AddRightClickProperty("Delete", new RightClickProperty("PlaylistDelete", new ContentItem(playlistPath, null, false), null));

        properties.AddDivider();
        properties.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(playlistPath, null, false), "Assign a hotkey to this playlist"));
        properties.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(playlistPath, null, false)));
    }

    private void RightClickMenuPressed(RightClickProperty value)
    {
        if (value == null)
            return;
    }
}
