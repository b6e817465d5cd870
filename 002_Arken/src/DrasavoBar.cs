/*
 * Keeps an ordered list of string entries and rebuilds the row of buttons under holder from it.
 * Entries are data-relative file paths, web links, "ARKENBAR|" headings and dividers. Every change
 * (add, remove, rename, move, delete) saves the whole list to the same misc file and then
 * repopulates. Buttons are also rebuilt when a map is about to load and when enabled packs change.
 * File events pass full paths, so the code strips FilePathLocation.dataPath.Length characters
 * before comparing them with stored entries.
 */
using UnityEngine;

/// <summary>
/// Quick-access bar. Its ordered entries are persisted to DrasavoBar.rwbar and are kept in sync
/// with file renames, moves and deletes.
/// </summary>
public class DrasavoBar : MonoBehaviour
{
    public static DrasavoBar instance;

    public Transform holder;

    private KVPOrderedList<string> content;

    private void Start()
    {
        instance = this;

        if (FilesManager.FileExists(FilePathLocation.miscPath + "DrasavoBar.rwbar"))
        {
            // "as" yields null if the loaded object is not a KVPOrderedList<string>.
            content = FilesManager.LoadFile(FilePathLocation.miscPath + "DrasavoBar.rwbar") as KVPOrderedList<string>;
        }
        else
        {
            content = new KVPOrderedList<string>();
        }

        FilesManager.OnFileDeleted += FileDeleted;
        FilesManager.OnFileRenamed += FilePathChanged;
        FilesManager.OnFileMoved += FilePathChanged;

        MapManagerUpgrade.OnMapPreLoad += MapLoaded;
        DrasavoLibraryUpgrade.OnEnabledPacksChanged += PopulateButtons;

        // Subscriptions are made before the first build so that changes after Start also refresh
        // the bar.
        PopulateButtons();
    }

    private void OnDestroy()
    {
        FilesManager.OnFileDeleted -= FileDeleted;
        FilesManager.OnFileRenamed -= FilePathChanged;
        FilesManager.OnFileMoved -= FilePathChanged;

        MapManagerUpgrade.OnMapPreLoad -= MapLoaded;
        DrasavoLibraryUpgrade.OnEnabledPacksChanged -= PopulateButtons;
    }

    private void MapLoaded(DrasavoMapUpgrade map)
    {
        PopulateButtons();
    }

    private void PopulateButtons()
    {
        UIUtilities.ClearButtons(holder, "SearchButton");

        foreach (var entry in content.Ordered)
        {
            if (entry == null)
                continue;
            CreateButton(entry.Value, entry.Order);
        }
    }

    private void CreateButton(string c, int order)
    {
        // A null value removes its slot, which saves the list and repopulates again.
        if (c == null)
        {
            RemoveButton(order);
            return;
        }

        // A value gets a button if it names an existing file under the data path, has no dot,
        // contains "://" in any case, or contains ".rwmeta|B|". Any other value that is not an
        // "ARKENBAR|" entry stays in the list but shows no button, for example a path whose file
        // no longer exists.
        if (FilesManager.FileExists(FilePathLocation.dataPath + c) || !c.Contains(".") || c.ToLower().Contains("://") || c.Contains(".rwmeta|B|")) //is file or website link
        {            
            GameObject button = Instantiate(GameObjectReference.instance.drasavoBarButton, holder);
            button.GetComponent<DrasavoBarButton>().Initialize(c, order);
            // The sibling index is set to the stored order so buttons appear in list order.
            button.transform.SetSiblingIndex(order);
        }
        else if(c.StartsWith("ARKENBAR|"))
        {
            GameObject button = Instantiate(GameObjectReference.instance.drasavoBarButton, holder);
            button.GetComponent<DrasavoBarButton>().Initialize(c, order);
            button.transform.SetSiblingIndex(order);
        }
    }

    public int LastOrder
    {
        // The count is also the next position at the end of the list.
        get { return content.Count; }
    }

    public void AddButton(string c, int order)
    {
        Debug.Log("Adding entry: " + c + " -- " + order);
        content.AddEntryAtPosition(c, order);
        FilesManager.SaveFile(content, FilePathLocation.miscPath + "DrasavoBar.rwbar");
        PopulateButtons();
    }

    public void RemoveButton(int order)
    {
        content.RemoveEntryFromPosition(order);
        FilesManager.SaveFile(content, FilePathLocation.miscPath + "DrasavoBar.rwbar");
        PopulateButtons();
    }

    private void FilePathChanged(string oldPath, string newPath)
    {
        bool edited = false;
        foreach (var entry in content.Ordered)
        {
            // Both paths are expected to start with the data path, since Substring drops that many
            // leading characters. Every matching entry is updated, so duplicates all follow the
            // file.
            if (entry.Value == oldPath.Substring(FilePathLocation.dataPath.Length))
            {
                entry.SetValue(newPath.Substring(FilePathLocation.dataPath.Length));
                edited = true;
            }
        }

        // The list is saved and rebuilt only when an entry actually changed.
        if (edited)
        {
            FilesManager.SaveFile(content, FilePathLocation.miscPath + "DrasavoBar.rwbar");
            PopulateButtons();
        }
    }

    private void FileDeleted(string filePath)
    {
        string value = filePath.Substring(FilePathLocation.dataPath.Length);

        // Return early so a file that was never on the bar causes no save.
        if (!content.Contains(value))
        {
            return;
        }

        // Loop until the value is gone so every duplicate entry is removed.
        while (content.Contains(value))
        {
            content.RemoveEntry(value);
        }

        FilesManager.SaveFile(content, FilePathLocation.miscPath + "DrasavoBar.rwbar");
        PopulateButtons();
    }
}
