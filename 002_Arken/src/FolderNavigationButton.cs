/*
 * Labels a folder navigation button and reports its path, creator and pack through
 * OnFolderSelected when clicked. It also encodes the folder as a '|'-separated string for
 * dragging, and PackStringMatch tests such a string against this folder. Editable tells whether
 * the folder is a standard, non-root folder outside a fixed list of reserved paths.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.IO;

public class FolderNavigationButton : MonoBehaviour, IDragHandler
{
    string myFullPath;
    string myCreator;
    string myPack;

    public event StringStringStringEvent OnFolderSelected;

    /// <summary>
    /// Without folderName, the label is the last path segment plus "/", so "Audio/Songs" shows
    /// "Songs/". Each call adds another click listener, so initializing twice raises
    /// OnFolderSelected twice per click.
    /// </summary>
    public void Initialize(string fullPath, string creator, string packName, string folderName)
    {
        myFullPath = fullPath;
        myCreator = creator;
        myPack = packName;
        
        if (string.IsNullOrEmpty(folderName))
        {
            GetComponent<TextButton>().Text = Path.GetFileName(myFullPath) + "/";
        }
        else
        {
            GetComponent<TextButton>().Text = folderName;
        }

        GetComponent<DrasavoButton>().onClick.AddListener(Pressed);
    }

    public void Pressed()
    {
        if (OnFolderSelected != null)
        {
            OnFolderSelected(myFullPath, myCreator, myPack);
        }
    }

    public string FolderPath
    {
        get { return myFullPath + "/"; }
    }
    public string PathWithPack
    {
        get { return FilePathLocation.ReturnPackPath(myCreator, myPack) + myFullPath; }
    }

    /// <summary>
    /// Format is FOLDER|path|creator|pack, with "?" for a null creator or pack, as in
    /// "FOLDER|Maps/Dungeons|?|?".
    /// </summary>
    public string ResolvableFilePath
    {
        get { return "FOLDER|" + myFullPath + "|" +  (myCreator == null ? "?" : myCreator) + "|" + (myPack == null ? "?" : myPack); }
    }

    /// <summary>
    /// Creator and pack must both be empty strings; null fails. The path must contain '/', so
    /// "Maps" is not editable while "Maps/Dungeons" is, and the listed fixed folders are excluded.
    /// </summary>
    public bool Editable
    {
        get
        {
            return myCreator == "" && myPack == "" // are standard
                && myFullPath.IndexOf('/') != -1 // make sure not looking at root (creator space)
                && myFullPath != "Maps/Autosave"
                && myFullPath != "Encyclopedia/Notes"
                && myFullPath != "Encyclopedia/NotePresets"
                && myFullPath != "Audio/Songs"
                && myFullPath != "Audio/SFX"
                && myFullPath != "Media/Cartographer"
                && myFullPath != "Media/Encyclopedia";
        }
    }

    /// <summary>
    /// Inverse of ResolvableFilePath. Exactly four sections are required, so a path containing '|'
    /// never matches.
    /// </summary>
    public bool PackStringMatch(string packString)
    {

        string[] sections = packString.Split('|');
        if (sections.Length != 4)
        {
            return false;
        }

        if (sections[0] != "FOLDER")
        {
            return false;
        }

        if (sections[1] != myFullPath)
        {
            return false;
        }

        if (sections[2] != (myCreator == null ? "?" : myCreator))
        {
            return false;
        }

        if (sections[3] != (myPack == null ? "?" : myPack))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Called for every drag movement, so CreateDraggable receives the encoded folder each time.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        UIUtilities.CreateDraggable(ResolvableFilePath);
    }
}
