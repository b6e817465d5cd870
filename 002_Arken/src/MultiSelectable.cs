/*
 * Gives a file or folder button click selection backed by the static FileSelection. A left press
 * adds the item, Ctrl on an already selected item removes it, a plain left click narrows the
 * selection to it, and a right press on an unselected item selects only that item. The two getters
 * find whichever known button or viewer component sits on the same object and return its file path
 * or content item.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MultiSelectable : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
{
    bool selected;

    string group;

    public string presetGroup;

    public bool deselectsOnRightClick = true;

    private void Start()
    {
        // presetGroup is used only when Initialize has not already set a group, so groups assigned
        // at runtime take precedence.
        if (!string.IsNullOrEmpty(presetGroup) && string.IsNullOrEmpty(group))
        {
            Initialize(presetGroup);
        }
    }

    public void Initialize(string buttonGroup)
    {
        this.group = buttonGroup;
    }

    public void Clicked()
    {

    }

    /// <summary>
    /// Adds to the selection without clearing others.
    /// </summary>
    public void Selected()
    {
        FileSelection.IconSelected(this);
        Debug.Log("File selected: " + this);
        Debug.Log("No of content: " + FileSelection.SelectedContent.Count);
    }

    /// <summary>
    /// Only the visual state; membership in FileSelection is not changed here.
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        selected = isSelected;
        GetComponent<DrasavoButton>().toggledOn = selected;
        GetComponent<DrasavoButton>().RefreshButton();
    }

    public void ToggleSelected()
    {
        SetSelected(!selected);
    }

    /// <summary>
    /// The press adds the item and the click that follows narrows the selection. Right-pressing an
    /// item that is already selected keeps the multi-selection.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (!FileSelection.SelectedContent.Contains(GetComponent<MultiSelectable>()))
            {
                FileSelection.IconSelected(this);
            }
            else if (InputManager.CtrlHeld)
            {
                FileSelection.DeselectIcon(this);
            }
  
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (!FileSelection.SelectedContent.Contains(GetComponent<MultiSelectable>()))
            {
                FileSelection.DeselectAll();
                FileSelection.IconSelected(this);
            }
        }
    }

    /// <summary>
    /// Both checks run, so a plain left double-click first selects only this item and then
    /// deselects it.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && (!InputManager.CtrlHeld && !InputManager.ShiftHeld))
        {
            FileSelection.DeselectAll();         
            FileSelection.IconSelected(this);
        }

        if (eventData.button == PointerEventData.InputButton.Left && InputManager.doubleLeftClicked)
        {
            FileSelection.DeselectIcon(this);
        }
    }

    public bool IsSelected
    {
        get { return selected; }
    }

    public string Group
    {
        get { return group; }
    }


    void OnDestroy()
    {
        // Drops this item from FileSelection both as an icon and as a selection.
        FileSelection.IconRemoved(this);
        FileSelection.DeselectIcon(this);
    }

    /// <summary>
    /// The first matching component wins, in the order listed; a folder icon gives its
    /// pack-relative path instead of a content path. !this is Unity's destroyed-object test, so a
    /// destroyed component returns null.
    /// </summary>
    public string GetFullFilePathOfSelectedContent
    {
        get
        {         
            if (!this)
            {
                return null;
            }
            if (gameObject == null)
            {
                return null;
            }

            if (GetComponent<SongMetaListButton>())
            {
                return GetComponent<SongMetaListButton>().Content.FullFilePath;
            }
            else if (GetComponent<SFXMetaListButton>())
            {
                return GetComponent<SFXMetaListButton>().Content.FullFilePath;
            }
            else if (GetComponent<DrasavoFolderIconButton>())
            {
                return GetComponent<DrasavoFolderIconButton>().PathWithPack;
            }
            else if (GetComponent<DrasavoFileIconButton>())
            {
                return GetComponent<DrasavoFileIconButton>().Content.FullFilePath;
            }
            else if (GetComponent<DrasavoFileListButton>())
            {
                return GetComponent<DrasavoFileListButton>().Content.FullFilePath;
            }
            else if (GetComponent<DrasavoBaseMetaViewer>())
            {
                return GetComponent<DrasavoBaseMetaViewer>().Content.FullFilePath;
            }
            else if (GetComponent<DrasavoFileButton>())
            {
                return GetComponent<DrasavoFileButton>().GetFilePath;
            }
            else if (GetComponent<CartographerContentSelectionButton>())
            {
                return GetComponent<CartographerContentSelectionButton>().Content.FullFilePath;
            }
            else if (GetComponent<AmbiencePresetListUI>())
            {
                return GetComponent<AmbiencePresetListUI>().Content.FullFilePath;
            }
            else if (GetComponent<DrasavoTokenViewer>())
            {
                return GetComponent<DrasavoTokenViewer>().Content.FullFilePath;
            }

            return null;
        }
    }

    /// <summary>
    /// Checks components in a different order from the path getter, with the base meta viewer
    /// before the file icon. Folder and file buttons are resolved through a library lookup by path.
    /// There is no destroyed-object check.
    /// </summary>
    public ContentItem GetContentItemOfSelectedContent
    {
        get
        {  
            if (GetComponent<SongMetaListButton>())
            {
                return GetComponent<SongMetaListButton>().Content;
            }
            else if (GetComponent<SFXMetaListButton>())
            {
                return GetComponent<SFXMetaListButton>().Content;
            }
            else if (GetComponent<DrasavoFolderIconButton>())
            {
                return DrasavoLibraryUpgrade.GetContentForFilepath(GetComponent<DrasavoFolderIconButton>().FullPath);
            }
            else if (GetComponent<DrasavoBaseMetaViewer>())
            {
                return GetComponent<DrasavoBaseMetaViewer>().Content;
            }
            else if (GetComponent<DrasavoFileIconButton>())
            {
                return GetComponent<DrasavoFileIconButton>().Content;
            }
            else if(GetComponent<DrasavoFileListButton>())
            {
                return GetComponent<DrasavoFileListButton>().Content;
            }
            else if (GetComponent<DrasavoFileButton>())
            {
                return DrasavoLibraryUpgrade.GetContentForFilepath(GetComponent<DrasavoFileButton>().GetFilePath);
            }
            else if(GetComponent<CartographerContentSelectionButton>())
            {
                return GetComponent<CartographerContentSelectionButton>().Content;
            }
            else if (GetComponent<AmbiencePresetListUI>())
            {
                return GetComponent<AmbiencePresetListUI>().Content;
            }
            else if (GetComponent<DrasavoTokenViewer>())
            {
                return GetComponent<DrasavoTokenViewer>().Content;
            }


            return null;
        }
    }
}
