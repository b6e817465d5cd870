/*
 * Serializes content objects to disk with BinaryFormatter and loads them back. It also moves,
 * renames, duplicates, copies, exports and deletes them together with their sibling files, which
 * share a base name and carry one of the .rwmeta, .rwfile, .rwmap, .rwnote, .rwpl, .rwamb or
 * .rwsfx extensions. Saves of pack content are redirected into the pack's "Saved/" subfolder, and
 * LoadFile returns that saved copy when ArkenLibraryUpgrade accepts its location. Each change is
 * passed on to ArkenLibraryUpgrade, ArkenIndex and the static events. User-driven actions run
 * through PromptManager callbacks, so the target is parked in a static "proposed" field until its
 * Confirm method runs, and a second request replaces it. The class also answers folder queries
 * across a creator's packs and wraps the native file browser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;
using TMPro;
using UnityEngine.Networking;
using System.Runtime.Serialization.Formatters.Binary;
using Crosstales.FB;
/// <summary>
/// A MonoBehaviour only so that Awake can reset the static state and subscribe to input events.
/// Every other member is static, so the static lists stay null until an instance has run Awake.
/// </summary>
public class FilesManager : MonoBehaviour 
{
    /// <summary>
    /// Folder keys that are currently expanded, compared as exact strings: the same folder written
    /// with other slashes or a trailing '/' counts as a different entry.
    /// </summary>
    private static List<string> openFolders;
    private static List<string> officialContentPrompts;
    /// <summary>
    /// Raised with the removed folder's path. DeleteDirectory turns backslashes into '/' first,
    /// while ConfirmDeleteFolders passes the path as it was stored.
    /// </summary>
    public static event StringEvent OnFolderDeleted;
    /// <summary>
    /// Raised by ConfirmFolderFromRightClick with the new folder path in forward slashes.
    /// </summary>
    public static event StringEvent OnFolderAdded;
    /// <summary>
    /// Raised as (old, new) by ConfirmRenameFolder before any file has been moved.
    /// </summary>
    public static event StringStringEvent OnFolderRenamed;
    /// <summary>
    /// Parameterless refresh signal raised after most bulk operations. MoveFile raises it only when
    /// callFilesChanged is true.
    /// </summary>
    public static event VoidEvent OnFilesChanged;
    /// <summary>
    /// Raised as (old path, new path) after the renamed copy has been saved but before the old file
    /// is removed.
    /// </summary>
    public static event StringStringEvent OnFileRenamed;
    /// <summary>
    /// Raised by CopyFile with the destination directory, including its trailing '/'.
    /// </summary>
    public static event StringEvent OnFolderContentUpdated;
    /// <summary>
    /// Raised with the original path once a file has been moved to the deleted folder or removed
    /// outright.
    /// </summary>
    public static event StringEvent OnFileDeleted;
    /// <summary>
    /// Raised as (old, new) by MoveFile right after OnFilesChanged, and only when callFilesChanged
    /// is set.
    /// </summary>
    public static event StringStringEvent OnFileMoved;
    /// <summary>
    /// Raised by SaveFile with the normalised path of each file it writes, including the redirected
    /// Saved/ copy.
    /// </summary>
    public static event StringEvent OnFileUpdated;
    /// <summary>
    /// Raised with the identifier passed to DeleteContentThreaded once its folder has been removed
    /// without error.
    /// </summary>
    public static event StringEvent OnContentDeleted;
    /// <summary>
    /// Recreates the static lists, so any later instance's Awake clears the open-folder state. The
    /// += subscriptions are added again for each instance, and a delegate added twice is called
    /// twice.
    /// </summary>
    void Awake()
    {
        openFolders = new List<string>();
        officialContentPrompts = new List<string>();
        RightClickButton2.OnButtonPressed += RightClickPropertyPressed;
        InputManager.OnHotkeyPressed += ProcessHotkey;
        // The file browser starts in the data folder until a picked file moves it elsewhere.
        lastLocationOpened = FilePathLocation.dataPath;
    }
    /// <summary>
    /// Subscribed to InputManager.OnHotkeyPressed in Awake. The body takes no action for any
    /// hotkey.
    /// </summary>
    static void ProcessHotkey(string hotkey)
    {
    }
    #region ContextOptions
    /// <summary>
    /// Dispatches a context-menu command by its exact, case-sensitive Command string. Folder
    /// commands carry a path string in property.Data and item commands carry a ContentItem. The
    /// selection-wide commands read FileSelection instead, and unknown commands do nothing.
    /// </summary>
    public static void RightClickPropertyPressed(RightClickProperty property)
    {
        switch(property.Command)
        {
            case "Create folder":
                // Normalises to forward slashes and ensures a trailing '/', so the confirm step
                // can append the entered name directly; e.g. 'C:\Data\Maps' becomes
                // 'C:/Data/Maps/'.
                proposedBaseFolder = property.Data.As<string>().Replace('\\', '/');
                if(!proposedBaseFolder.EndsWith("/"))
                {
                    proposedBaseFolder += '/';
                }
                // The prompt shows the path as it was passed. Its answer arrives in
                // ConfirmFolderFromRightClick, which reads proposedBaseFolder.
                PromptManager.InputPrompt("Creating new folder in directory\n" + property.Data.As<string>() + "\n\nEnter a name for your new folder", ConfirmFolderFromRightClick, "");
                break;
            case "rename":
                Rename((ContentItem)property.Data);
                break;
            case "rename folder":
                RenameFolder(property.Data.As<string>());
                break;
            case "duplicate":
                Duplicate((ContentItem)property.Data);
                break;
            case "duplicate folder":
                DuplicateFolder(property.Data.As<string>());
                break;
            case "changetagsselected":
                ChangeTags();
                break;
            case "changegenreselected":
                ChangeGenre();
                break;
            case "changesubgenreselected":
                ChangeSubGenre();
                break;
            case "hideselectedfromviewing":
                SetHideSelectedFromViewing(true);
                break;
            case "unhideselectedfromviewing":
                SetHideSelectedFromViewing(false);
                break;
            case "DeleteHierarchyFolder":
                // The full path is parked for the yes/no callback, while the prompt text shows the
                // shorter FilePath.
                proposedHierarchyFolder = ((ContentItem)property.Data).FullFilePath;
                PromptManager.YesNoPrompt("Are you sure you want to delete this folder and all its contents?\n" + ((ContentItem)property.Data).FilePath, ConfirmDeleteFolders);
                break;
            case "Revert to original":
                // No item is parked here, because ConfirmResetToOriginal reads the current
                // selection when the answer comes back.
                PromptManager.YesNoPrompt("Reverting these files to their original state will remove all changes.\nWould you like to revert these files?", ConfirmResetToOriginal);
                break;
        }
    }
    /// <summary>
    /// Looks each selected entry up in the library by full path, sets its hidden flag and saves it.
    /// OnFilesChanged is raised once per item, and the closing prompt counts the whole selection.
    /// </summary>
    static void SetHideSelectedFromViewing(bool val)
    {
        foreach(MultiSelectable content in FileSelection.SelectedContent)
        {
            // The lookup result is used without a null check, so every selected entry must resolve
            // to loaded content that holds an ArkenBaseMeta.
            ContentItem item = ArkenLibraryUpgrade.GetContentForFilepath(content.GetFullFilePathOfSelectedContent);
            item.As<ArkenBaseMeta>().SetHiddenFromView(val);
            SaveFile(item);
            OnFilesChanged?.Invoke();
        }
        PromptManager.TempPrompt(FileSelection.SelectedContent.Count + " items set to " + (val ? "Hidden" : "Not Hidden"), 1.5f);
    }
    /// <summary>
    /// A null name means the prompt was cancelled and ends silently, while an empty string is
    /// treated as a missing name and gets an alert.
    /// </summary>
    static void ConfirmFolderFromRightClick(string name)
    {
        if (name == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(name))
        {
            PromptManager.AlertPrompt("You must enter a name for your folder");
            return;
        }
        // Names are checked against the OS rules before the existence test, so an illegal name
        // never reaches the file system.
        if (!Utilities.LegalStringForOS(name))
        {
            PromptManager.AlertPrompt("Folder name contains invalid characters");
            return;
        }
        // proposedBaseFolder already ends in '/', so 'C:/Data/Maps/' + 'Caves' tests
        // 'C:/Data/Maps/Caves'.
        if (DirectoryExists(proposedBaseFolder + name))
        {
            PromptManager.AlertPrompt("This folder already exists");
            return;
        }
        // OnFolderAdded below is raised after this call whatever CreateDirectory returns.
        CreateDirectory(proposedBaseFolder + name);
        OnFolderAdded?.Invoke((proposedBaseFolder + name).Replace('\\', '/'));
        // Cleared only on success; the early returns above leave the base folder parked until the
        // next Create folder command overwrites it.
        proposedBaseFolder = null;
    }
    #endregion
    /// <summary>
    /// Full path of the folder awaiting delete confirmation. Set by the DeleteHierarchyFolder
    /// command and cleared after either answer.
    /// </summary>
    private static string proposedHierarchyFolder;
    /// <summary>
    /// Parent folder, with a trailing '/', that is waiting for a new subfolder name from the Create
    /// folder prompt.
    /// </summary>
    private static string proposedBaseFolder;
    /// <summary>
    /// On yes, FilePathLocation.RecursiveDelete removes the whole tree and the path is announced.
    /// The field is cleared for both answers, so a later confirm cannot reuse a stale path.
    /// </summary>
    private static void ConfirmDeleteFolders(bool confirm)
    {
        if(confirm)
        {
            FilePathLocation.RecursiveDelete(proposedHierarchyFolder);
            OnFolderDeleted?.Invoke(proposedHierarchyFolder);
        }
        proposedHierarchyFolder = null;
    }

    /// <summary>
    /// Reverting means removing the edited copy. For each selected item the path is rewritten from
    /// the pack root into the pack's Saved/ folder, and that copy and its siblings go through
    /// DeleteOfficialFile, so later loads fall back to the official file.
    /// </summary>
    private static void ConfirmResetToOriginal(bool confirm)
    {
        if(confirm)
        {
            foreach(MultiSelectable selection in FileSelection.SelectedContent)
            {
                string pack = GetContentPack(selection.GetContentItemOfSelectedContent.Content), creator = GetContentCreator(selection.GetContentItemOfSelectedContent.Content);
                // With pack root R, 'R' + 'Maps/x.rwmeta' becomes 'R' + 'Saved/Maps/x.rwmeta'.
                // String.Replace rewrites every occurrence of R in the path.
                DeleteOfficialFile(selection.GetFullFilePathOfSelectedContent.Replace(FilePathLocation.ReturnPackPath(creator, pack), FilePathLocation.ReturnPackPath(creator, pack) + "Saved/"));
            }
            OnFilesChanged?.Invoke();
        }
    }

    #region DirectoryChanges
    /// <summary>
    /// Flips the open state and returns the new one: true when the folder was just added, false
    /// when it was removed.
    /// </summary>
    public static bool ToggleFolder(string folder)
    {
        if(FolderOpen(folder))
        {
            openFolders.Remove(folder);
            return false;
        } 
        else
        {
            openFolders.Add(folder);
            return true;
        }
    }
    /// <summary>
    /// Set the status of a folder as open or closed. This is intended mainly as a one-time
    /// change when the browser is first opened so as to automatically open directories that have previously
    /// been opened according to the saved settings
    /// </summary>
    /// <param name="folder">folder name</param>
    /// <param name="open">new status</param>
    public static void SetFolderState(string folder, bool open)
    {
        if(open)
        {
            // The Contains guard keeps the list free of duplicates, so the single Remove in
            // ToggleFolder is enough to close a folder.
            if(!openFolders.Contains(folder))
            {
                openFolders.Add(folder);
            }
        } 
        else
        {
            // Removing a folder that is not open is a no-op.
            openFolders.Remove(folder);
        }
    }
    /// <summary>
    /// Takes a file from the Hierarchy transform or a search result and determines if it is open or not
    /// </summary>
    /// <param name="folder">folder name from transform</param>
    /// <returns>Boolean indicating whether it is open or not</returns>
    public static bool FolderOpen(string folder)
    {
        return openFolders.Contains(folder);
    }
    #endregion

    #region File I/O
    /// <summary>
    /// A method to check for the existence of a file, relative to Unity's Application.dataPath
    /// </summary>
    /// <param name="filePath"> the relative path within the Unity Assets folder. For example /Resources/music.mp3 instead of the full path</param>
    /// <returns>If the file exists</returns>
    public static bool FileExistsRelative(string filePath)
    {
        // Prefixes FilePathLocation.dataPath by plain concatenation, then applies the same
        // pack-registration check as FileExists.
        return FileExists(FilePathLocation.dataPath + filePath);
    }
    /// <summary>
    /// Checks if a file exists at a specified path
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static bool FileExists(string filePath)
    {
        // Paths under the data folder's Packs/ tree count only when they lie inside a pack known
        // to ArkenLibraryUpgrade.AllPacks. Any other path goes straight to File.Exists.
        if(filePath.Contains(FilePathLocation.dataPath + "Packs/"))
        {
            bool foundCorrectPack = false;
            // Each pack's root from ReturnPackPath is tested as a substring of the path, and the
            // first match ends the search.
            foreach(ArkenPackMeta pack in ArkenLibraryUpgrade.AllPacks())
            {
                if (filePath.Contains(FilePathLocation.ReturnPackPath(pack.Creator, pack.Name)))
                {
                    foundCorrectPack = true;
                    break;
                }
            }
            if(!foundCorrectPack)
            {
                Debug.Log("Invalid pack!");
                // A file that is on disk but inside an unregistered pack folder is reported as
                // missing.
                return false;
            }
        }

        return File.Exists(filePath);
    }
    /// <summary>
    /// Checks if a file exists at a specified path, including in the Deleted folder
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static bool FileExistsIncludingDisabled(string filePath)
    {
        // Skips the pack-registration check that FileExists applies, so any file on disk counts.
        return File.Exists(filePath);
    }
    /// <summary>
    /// Save a file to its previous path (probably because it has been modified)
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    public static bool SaveFile(ContentItem content)
    {
        // Writes the item's Content back to its FullFilePath through the two-argument overload, so
        // the pack redirect and change logging both apply.
        return SaveFile(content.Content, content.FullFilePath);
    }

    /// <summary>
    /// Saves an object as a serialized file
    /// </summary>
    /// <param name="file">The object/file</param>
    /// <param name="filePath">The path to save it, with extension included</param>
    public static bool SaveFile(object file, string filePath, bool logContentChange, bool isOfficialCopy = false)
    {
        /*
        We always keep official builds separate from edits made in the program. This means that if a file
        is saved as an official build it will instead be saved in our Saved files directory, and the
        Library will know to load it from there instead of from the main file path
        */
        Debug.Log("Saving file: " + filePath);
        //This needs to be first
        if(!filePath.Replace('\\', '/').StartsWith(FilePathLocation.dataPath) && !filePath.Contains(':'))
        {
            // A relative path such as 'Maps/x.rwmeta' gets the data folder prefixed. A path
            // containing ':' is left as it is.
            filePath = FilePathLocation.dataPath + filePath;
        }
        // Strips a doubled data-folder prefix, one copy per pass, until a single dataPath remains
        // at the start.
        while(filePath.Replace('\\', '/').StartsWith(FilePathLocation.dataPath + FilePathLocation.dataPath))
        {
            filePath = filePath.Substring(FilePathLocation.dataPath.Length);
        }
        // Content that names a pack is redirected unless this call is already the redirected
        // write. isOfficialCopy stops the recursion after one level.
        if (!string.IsNullOrEmpty(GetContentPack(file)) && !isOfficialCopy)
        {
            string pack = GetContentPack(file), creator = GetContentCreator(file);
            string oldFilePath = filePath;
            // With pack root R, 'R' + 'Maps/x.rwmeta' is saved as 'R' + 'Saved/Maps/x.rwmeta'. A
            // path that does not contain R is left unchanged by Replace and is saved in place.
            filePath = filePath.Replace(FilePathLocation.ReturnPackPath(creator, pack), FilePathLocation.ReturnPackPath(creator, pack) + "Saved/");
            // logContentChange is false for the inner call because the official path is logged
            // just below. The inner call still reports its own Saved/ path to ContentChanged when
            // it finishes writing.
            SaveFile(file, filePath, false, true);

            if(logContentChange)
            {
                //We need to log the existence of this file with the official path so that
                //when content is imported the official content replaces it. Otherwise we end up with duplicate content
                //when the export of the saved copy is imported
                ArkenLibraryUpgrade.ContentChanged(oldFilePath, file);
            }
            return true;
        }
        // The whole path is normalised to forward slashes only from here on; the pack replacement
        // above works on the path as given.
        filePath = filePath.Replace('\\', '/');
        Debug.Log("Current filepath for saving: " + filePath);
        // BinaryFormatter writes the whole object graph, so every type reachable from the saved
        // object must be marked [Serializable].
        BinaryFormatter bf = new BinaryFormatter();
        // The old file is deleted before writing, so a lock is detected here and reported before
        // any new bytes are written.
        if (File.Exists(filePath))
        {
            try
            {
                File.Delete(filePath);
            }
            catch (IOException e)
            {
                // Lock causes are recognised by substring in the message. Any IOException here
                // ends the save with false, even when its text matches neither case.
                if(e.Message.Contains("Sharing violation"))
                {
                    if(e.Message.ToLower().Contains("dropbox"))
                    {
                        ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Your Dropbox drive is locking this file, causing a sharing violation error:\n" + filePath));
                    } else
                    {
                        ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("A sharing violation error has occurred for this file:\n" + filePath + "\nThis may be due to your data folder being in a shared drive"));
                    }
                }
                if(e.Message.Contains("used by another process"))
                {
                    ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Unable to save this file. It is being used by another process on your computer.\nThis could be the result of a shared drive or an antivirus scan."));
                }
                return false;
            }
            catch(System.Exception e)
            {
                // Exceptions other than IOException propagate to the caller.
                throw e;
            }
        }
        
        //To avoid a DirectoryNotFoundException, we check to see if this is the first
        //time a Media folder was accessed after a fresh import
        if(!Directory.Exists(Path.GetDirectoryName(filePath)))
        {
            Debug.Log("Attempting to create directory: " + Path.GetDirectoryName(filePath));
            // Creates every missing level of the directory, e.g. a whole new Saved/Maps/ tree on
            // the first redirected save.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        try
        {
            // FileMode.Create makes a new file, or truncates one that exists, before serialising.
            FileStream fs = new FileStream(filePath, FileMode.Create);
            bf.Serialize(fs, file);
            fs.Close();
            fs.Dispose();
            // Only .rwmeta files are added to ArkenIndex, and copies inside a pack's Saved/ folder
            // are kept out of it.
            if(filePath.EndsWith(".rwmeta"))
            {
                string pack = GetContentPack(file), creator = GetContentCreator(file);
                if(!filePath.StartsWith(FilePathLocation.ReturnPackPath(creator, pack) + "Saved/"))
                {
                    ArkenIndex.AddFileToIndex(filePath);
                }
            }
            
        } catch(DirectoryNotFoundException e)
        {
            // A path over 255 characters gets a length hint. Otherwise the message mentions shared
            // drives when the lower-cased path contains one of the listed folder names.
            if(filePath.Length > 255)
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("The following filepath exceeds Windows' max filename length of 255!\nTry a shorter name.\n" + filePath));
            }
            else if(filePath.ToLower().Contains("onedrive") || filePath.ToLower().Contains("dropbox") || filePath.ToLower().Contains("gdrive"))
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt($"An error occurred accessing the following path:\n{filePath}\n\nThis may be because it is in a shared drive, such as OneDrive or Dropbox"));
            }
            else
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt($"An error occurred accessing the following path:\n{filePath}"));
            }
            return false;
        } catch(IOException e)
        {
            // A full disk is recognised by message text; any other IOException is rethrown.
            if(e.Message.ToLower().Contains("disk full") || e.Message.ToLower().Contains("win32 io"))
            {
                //Happens when the hard drive is full
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("You've run out of hard drive space!"));
                return false;
            }
            throw e;
        } catch(UnauthorizedAccessException)
        {
            // This branch has no return, unlike the other handled errors, so after the alert the
            // method goes on to raise OnFileUpdated and returns true.
            ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Your OS has forbidden this file from being saved:\n" + filePath + "\nTry adjusting your permissions, or ensuring\nthe Launcher is running as Adminsitrator"));
        } catch (System.Exception e)
        {
            Debug.Log("File move error: " + e.Message + "\n" + e.StackTrace);
            throw e;
        }
        // Reached after a successful write or an access-denied alert. Raises OnFileUpdated and
        // logs the path with ArkenLibraryUpgrade.ContentChanged.
        if (OnFileUpdated != null)
        {
            OnFileUpdated(filePath);
        }
        ArkenLibraryUpgrade.ContentChanged(filePath, file);
        return true;
    }

    

    /// <summary>
    /// Saves an object as a serialized file
    /// </summary>
    /// <param name="file">The object/file</param>
    /// <param name="filePath">The path to save it, with extension included</param>
    public static bool SaveFile(object file, string filePath)
    {
        // Sets logContentChange to true, so pack content also reports its official path to
        // ContentChanged.
        Debug.Log("Save file called!");
        return SaveFile(file, filePath, true);
    }

    /// <summary>
    /// Loads raw bytes for a file, useful for loading music tracks
    /// </summary>
    /// <param name="filePath">The path to the file</param>
    /// <returns>Byte[]</returns>
    public static byte[] LoadFileBytes(string filePath)
    {
        // Reads the whole file into memory. Handled failures (out of memory, sharing violation,
        // over-long video, 404) show a prompt and return null; anything else is rethrown.
        try
        {
            return File.ReadAllBytes(filePath);
        } catch(OutOfMemoryException)
        {
            ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("You have run out of memory!"));
        } catch(IOException e)
        {
            if(e.Message.ToLower().Contains("sharing violation"))
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Sharing violation! This file is being used by another process:\n" + filePath));
                return null;
            }
            // File.ReadAllBytes refuses files larger than about 2 GB, and this message reports
            // that limit for .mp4 and .webm paths.
            if(e.Message.Contains("file is too long") && (filePath.ToLower().EndsWith("mp4") || filePath.ToLower().EndsWith("webm")))
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Video files must be a maximum of 2gb in size."));
                return null;
            }
            else if(e.Message.ToLower().Contains("returned 404"))
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Could not access this file:\n" + filePath));
                return null;
            }
            throw e;
        } catch (Exception e)
        {
            throw e;
        }
        return null;    
    }

    /// <summary>
    /// Loads a file directly and returns its object form.
    /// </summary>
    /// <param name="filePath">The path to the file</param>
    /// <returns>Object</returns>
    public static object LoadFileDirect(string filePath)
    {
        // Deserialises a file without the existence check, Saved/-copy lookup or song migration
        // that LoadFile performs. The only conversion is from ArkenTile to ArkenTileUpgrade.
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            // ContentFileBinder resolves the stored type names while reading. LoadFile sets the
            // same binder.
            bf.Binder = new ContentFileBinder();
            FileStream fs = new FileStream(filePath, FileMode.Open);
            try
            {
                // Any deserialisation failure other than access denied, including a corrupt or
                // foreign file, closes the stream and returns null without a prompt.
                object loadedFile = bf.Deserialize(fs);
                fs.Close();
                if(loadedFile is ArkenTile)
                {
                    // Tiles stored in the older ArkenTile form are wrapped, so callers receive
                    // ArkenTileUpgrade.
                    loadedFile = new ArkenTileUpgrade((ArkenTile)loadedFile);
                }
                return loadedFile;
            }
            catch (UnauthorizedAccessException e)
            {
                fs.Close();
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt($"Your OS has denied access to this file:\n{filePath}"));
                return null;
            } catch (Exception e)
            {
                fs.Close();
                return null;
            }
        } catch (IOException e)
        {
            // Failures while opening the stream, such as a lock, end here with a temporary prompt
            // and a null result.
            Debug.Log("Exception! " + e.Message);
            ThreadDispatcher.AddTask(() => PromptManager.TempPrompt("An error occurred trying to open this file. Try opening it again :)\n" + filePath));

        } catch (Exception e)
        {
            throw e;
        }
        return null;
    }

    /// <summary>
    /// Loads a file and returns it
    /// </summary>
    /// <param name="filePath">The path to the file</param>
    /// <returns>The file</returns>
    public static object LoadFile(string filePath, bool isSavedCopy = false)
    {
        // Goes through FileExists, so a file inside an unregistered pack returns null without
        // being read.
        if (!FileExists(filePath))
        {
            Debug.Log("File doesn't exist! " + filePath);
            return null;
        }
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ContentFileBinder();
            FileStream fs = new FileStream(filePath, FileMode.Open);
            try
            {
                object loadedFile = bf.Deserialize(fs);
                fs.Close();

                //Check if official files have been updated for saved and then return saved if needed
                if(!isSavedCopy)
                {
                    // When pack content is loaded from its official path, a Saved/ copy at the
                    // same relative path is returned instead, provided
                    // ArkenLibraryUpgrade.ContentInCorrectLocation accepts it. Otherwise the
                    // official object continues below.
                    string pack = GetContentPack(loadedFile);
                    if(!string.IsNullOrEmpty(pack))
                    {
                        string creator = GetContentCreator(loadedFile);
                        // Same rewrite as in SaveFile: 'R' + 'Maps/x.rwmeta' becomes 'R' +
                        // 'Saved/Maps/x.rwmeta'. The recursive call passes isSavedCopy = true so
                        // that it skips this block.
                        string overriddenFilePath = filePath.Replace(FilePathLocation.ReturnPackPath(creator, pack), FilePathLocation.ReturnPackPath(creator, pack) + "Saved/");
                        if(FileExists(overriddenFilePath))
                        {
                            // The saved copy has already gone through the tile and song
                            // conversions inside its own LoadFile call.
                            var overriddenFile = LoadFile(overriddenFilePath, true);
                            if(ArkenLibraryUpgrade.ContentInCorrectLocation(overriddenFilePath, overriddenFile))
                            {
                                return overriddenFile;
                            }
                        }
                    }
                }
                

                if (loadedFile is ArkenTile)
                {
                    loadedFile = new ArkenTileUpgrade((ArkenTile)loadedFile);
                }
                //If we determine that this is a meta with a matching .rwfile, we add and return the meta
                if(loadedFile is ArkenSongMeta && FileExists(Utilities.ReplaceExtension(filePath, ".rwfile")))
                {
                    // An old ArkenSongMeta whose sibling .rwfile holds a Song is migrated while
                    // loading. The Song is wrapped as ArkenAudio and saved over the .rwfile, a new
                    // ArkenAudioMeta is saved over this path, and that meta is returned. Loading
                    // such a file therefore writes two files.
                    var file = LoadFile(Utilities.ReplaceExtension(filePath, ".rwfile"));
                    if(file.GetType() == typeof(Song))
                    {
                        ArkenAudio newAudio = new ArkenAudio((file as Song));
                        // These saves go through SaveFile's pack redirect, so for pack content the
                        // migrated files land in Saved/ and the official files keep the old form.
                        SaveFile(newAudio, Utilities.ReplaceExtension(filePath, ".rwfile"));
                        ArkenAudioMeta newAudioMeta = new ArkenAudioMeta(newAudio);
                        SaveFile(newAudioMeta, filePath);
                        loadedFile = newAudioMeta;
                    }
                    
                }
                return loadedFile;
            }
            catch (UnauthorizedAccessException e)
            {
                fs.Close();
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt($"Your OS has denied access to this file:\n{filePath}"));
                return null;
            } catch (Exception e)
            {
                // Any other failure after opening, including a deserialise error or a failure in
                // the migration above, shows a failed-to-load prompt and returns null.
                Debug.Log($"Failed to load file: {filePath}");
                ThreadDispatcher.AddTask(() => PromptManager.TempPrompt($"Failed to load file: {filePath}", 0f));
                fs.Close();
                return null;
            }
        } catch (IOException e)
        {
            // The outer catches only see errors from opening the stream; failures after that are
            // handled by the inner catches.
            Debug.Log("Exception! " + e.Message);
            ThreadDispatcher.AddTask(() => PromptManager.TempPrompt("An error occurred trying to open this file. Try opening it again :)"));
        } catch (UnauthorizedAccessException)
        {
            ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt($"Your OS has denied access to this file:\n{filePath}"));
            return null;
        } catch (Exception e)
        {
            throw e;
        }
        return null;
    }

    /// <summary>
    /// Loads a file using a 'short' relative filepath from the project Data folder
    /// </summary>
    /// <param name="filePath">The path to the file</param>
    /// <returns>The file</returns>
    public static object LoadFileRelativePath(string filePath)
    {
        // Same concatenation as FileExistsRelative, after which all of LoadFile's rules apply.
        return LoadFile(FilePathLocation.dataPath + filePath);
    }

    /// <summary>
    /// Delete a file, moving it to the 'Deleted' folder
    /// </summary>
    /// <param name="filePath">The path to the file</param>
    public static void DeleteFile(string filePath, bool bypassDeleteFolder = false)
    {
        // Deletes the given file, then each sibling that has the same base name and one of the
        // seven extensions, recursing through DeleteFile. The EndsWith guard stops a file from
        // recursing onto itself. For example, DeleteFile('a.rwmeta') removes a.rwmeta, then
        // DeleteFile('a.rwfile') finds a.rwmeta already gone. Siblings are sent to the deleted
        // folder whatever bypassDeleteFolder says, because the recursive calls use its default.
        DeleteFileNotPair(filePath, bypassDeleteFolder);
        if(FileExists(Utilities.ReplaceExtension(filePath, ".rwmeta")) && !filePath.EndsWith(".rwmeta"))
        {
            DeleteFile(Utilities.ReplaceExtension(filePath, ".rwmeta"));
        }
        if(FileExists(Utilities.ReplaceExtension(filePath, ".rwfile")) && !filePath.EndsWith(".rwfile"))
        {
            DeleteFile(Utilities.ReplaceExtension(filePath, ".rwfile"));
        }
        if(FileExists(Utilities.ReplaceExtension(filePath, ".rwmap")) && !filePath.EndsWith(".rwmap"))
        {
            DeleteFile(Utilities.ReplaceExtension(filePath, ".rwmap"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwnote")) && !filePath.EndsWith(".rwnote"))
        {
            DeleteFile(Utilities.ReplaceExtension(filePath, ".rwnote"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwpl")) && !filePath.EndsWith(".rwpl"))
        {
            DeleteFile(Utilities.ReplaceExtension(filePath, ".rwpl"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwamb")) && !filePath.EndsWith(".rwamb"))
        {
            DeleteFile(Utilities.ReplaceExtension(filePath, ".rwamb"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwsfx")) && !filePath.EndsWith(".rwsfx"))
        {
            DeleteFile(Utilities.ReplaceExtension(filePath, ".rwsfx"));
        }
    }

    /// <summary>
    /// Removes a Saved/ copy and its siblings. The library is told that the matching official path
    /// was removed, then the copy is force-moved to the deleted folder without change events. The
    /// admin guard in DeleteFileNotPair is not involved here.
    /// </summary>
    public static void DeleteOfficialFile(string filePath)
    {
        if (FileExists(filePath))
        {
            var file = LoadFile(filePath);
            string pack = GetContentPack(file), creator = GetContentCreator(file);
            // The Saved/ segment is taken back out, so 'R' + 'Saved/Maps/x.rwmeta' is reported as
            // 'R' + 'Maps/x.rwmeta'.
            ArkenLibraryUpgrade.FileRemoved(filePath.Replace(FilePathLocation.ReturnPackPath(creator, pack) + "Saved/", FilePathLocation.ReturnPackPath(creator, pack)), file);
            // overwriteChanges true replaces any same-named file already in the deleted folder,
            // and callFilesChanged false leaves event raising to the caller. For an .rwmeta,
            // MoveFile also moves the siblings, so when those moves succeed the checks below have
            // nothing left to do.
            MoveFile(filePath, FilePathLocation.deletePath, true, false); //Force move
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwmeta")) && !filePath.EndsWith(".rwmeta"))
        {
            DeleteOfficialFile(Utilities.ReplaceExtension(filePath, ".rwmeta"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwfile")) && !filePath.EndsWith(".rwfile"))
        {
            DeleteOfficialFile(Utilities.ReplaceExtension(filePath, ".rwfile"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwmap")) && !filePath.EndsWith(".rwmap"))
        {
            DeleteOfficialFile(Utilities.ReplaceExtension(filePath, ".rwmap"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwnote")) && !filePath.EndsWith(".rwnote"))
        {
            DeleteOfficialFile(Utilities.ReplaceExtension(filePath, ".rwnote"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwpl")) && !filePath.EndsWith(".rwpl"))
        {
            DeleteOfficialFile(Utilities.ReplaceExtension(filePath, ".rwpl"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwamb")) && !filePath.EndsWith(".rwamb"))
        {
            DeleteOfficialFile(Utilities.ReplaceExtension(filePath, ".rwamb"));
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwsfx")) && !filePath.EndsWith(".rwsfx"))
        {
            DeleteOfficialFile(Utilities.ReplaceExtension(filePath, ".rwsfx"));
        }
    }

    /// <summary>
    /// Deletes a file without taking it's paired content into account -so, individually.
    /// I.e. if it's a meta file, delete the meta file and nothing else.
    /// </summary>
    /// <param name="filePath">the file to delete</param>
    public static void DeleteFileNotPair(string filePath, bool bypassDeletedFolder)
    {
        // Removes exactly one file. After the existence and pack checks, the library is told of
        // the removal, and then the file is either deleted outright and dropped from the index
        // (bypassDeletedFolder) or moved to the deleted folder. A moved .rwmeta is reloaded,
        // stamped with its former directory and saved again.
        Debug.Log("Deleting file: " + filePath);

        if (!FileExists(filePath))
        {
            Debug.Log("File does not exist");
            return;
        }
        // Anything under the data folder's Packs path is refused unless the account is an admin
        // and AdminSettings.canRenameOfficialContent is set.
        if (filePath.Contains(FilePathLocation.dataPath + "Packs"))
        {
            if (!(AccountManager.AdminUser && AdminSettings.canRenameOfficialContent))
            {
                Debug.Log("Attempting to delete official content!");
                ThreadDispatcher.AddTask(() => PromptManager.TempPrompt("You can't delete official content!\n>:("));
                return;
            }
        }
        //Stop content library directly deleting the meta of open content
        if (filePath.IndexOf('.') != -1)
        {
            // Only paths containing a '.' are loaded and reported. The load happens before the
            // file moves, so the library receives the object from its original location.
            ArkenLibraryUpgrade.FileRemoved(filePath, LoadFile(filePath));
        }
        if(bypassDeletedFolder)
        {
            File.Delete(filePath);
            ArkenIndex.RemoveFileFromIndex(filePath);
        } else
        {
            // Force-moves into the deleted folder, replacing an earlier deleted file of the same
            // name, without raising move events. For an .rwmeta, MoveFile also carries the sibling
            // files there.
            string movedPath = MoveFile(filePath, FilePathLocation.deletePath, true, false);
            if(filePath.EndsWith(".rwmeta"))
            {
                ArkenBaseMeta content = LoadFile(movedPath) as ArkenBaseMeta;
                // Stores the original directory with a trailing '/', e.g. 'C:/Data/Maps/' for
                // 'C:/Data/Maps/x.rwmeta'.
                content.Deleted(Path.GetDirectoryName(filePath).Replace('\\', '/') + "/");
                // This save goes through SaveFile, so the stamped meta is written at its
                // deleted-folder path and reported to the library under that path.
                SaveFile(content, movedPath);
            }
            ArkenIndex.RemoveFileFromIndex(movedPath);
        }
        // Raised with the original path, not the deleted-folder path.
        OnFileDeleted?.Invoke(filePath);
    }
    /// <summary>
    /// Deletes a file without taking it's paired content into account -so, individually.
    /// I.e. if it's a meta file, delete the meta file and nothing else.
    /// </summary>
    /// <param name="filePath">the file to delete</param>
    public static void DeleteNonQuavobexFile(string filePath)
    {
        // Deletes one file outright, with no deleted-folder move, no library or index update and
        // no event. Any exception from File.Delete is swallowed.
        Debug.Log("Deleting file: " + filePath);

        if (!FileExists(filePath))
        {
            Debug.Log("File does not exist");
            return;
        }
        try
        {
            File.Delete(filePath);
        } catch
        {
            
        }
    }

    /// <summary>
    /// Move a file from the Deleted folder back to its original location
    /// </summary>
    /// <param name="filePath"></param>
    public static void RestoreFile(string filePath)
    {
        // Only .rwmeta files are restored. The meta is loaded to read PrevPathIfDeleted, moved
        // there with overwrite and events (MoveFile brings the siblings along and re-indexes it),
        // and Restored is called on the object loaded from the new path. Other extensions pass the
        // existence check and nothing happens.
        if (!FileExists(filePath))
        {
            Debug.Log("File does not exist");
            return;
        }
        
        if (filePath.EndsWith(".rwmeta"))
        {
            string oldPath = (LoadFile(filePath) as ArkenBaseMeta).PrevPathIfDeleted;
            (LoadFile(MoveFile(filePath, oldPath, true, true)) as ArkenBaseMeta).Restored();
        }
    }

    #endregion
    #region File Management
    /// <summary>
    /// A unified function for changing the location/name of a file
    /// </summary>
    /// <param name="filePath">The original path, complete with extension</param>
    /// <param name="newPath">The new path, complete with extension</param>
    public static string MoveFile(string filePath, string newDirectory, bool overwriteChanges = false, bool callFilesChanged = true)
    {
        // Moves one file into newDirectory under the same file name and returns the new path. It
        // returns the unchanged path when source and target are equal, and null when the source is
        // missing, the target exists without overwrite, or a handled error occurs. newDirectory
        // must end with a separator because the file name is appended directly.
        Debug.Log($"Attempting to move file: {filePath} to {newDirectory} --- {callFilesChanged}");
        
        // For example 'C:/Data/Maps/' + 'x.rwmeta'. Doubled slashes are then collapsed while a
        // leading '//' is kept, so '//srv/a//b' becomes '//srv/a/b'.
        string newFilePath = (newDirectory + Path.GetFileName(filePath)).Replace('\\', '/');
        newFilePath = (newFilePath.StartsWith("//") ? "/" : "") + newFilePath.Replace("//", "/");
        if(filePath == newFilePath)
        {
            //Don't attempt to move a file without changing the path - this just massively complicates everything
            return newFilePath;
        }
        if (!File.Exists(filePath))
        {
            Debug.Log("File doesn't exist!");
            return null;
        }
        // With overwriteChanges the existing target is deleted first. Without it, the test below
        // leaves both files where they are and the method returns null.
        if (File.Exists(newFilePath) && overwriteChanges)
        {
            File.Delete(newFilePath);
        }
        
        //We really don't want to overwrite things so we safeguard this here
        if(!File.Exists(newFilePath))
        {
            // Content open in the library is saved first, so its unsaved edits travel with the
            // file. That save goes through SaveFile, including its pack redirect.
            if(ArkenLibraryUpgrade.FileOpened(filePath))
            {
                SaveFile(ArkenLibraryUpgrade.GetContentForFilepath(filePath));
            }
            
            try
            {
                // A missing target folder is created here, so moving into a new folder needs no
                // separate step.
                if (!Directory.Exists(newDirectory))
                {
                    Directory.CreateDirectory(newDirectory);
                }
                File.Move(filePath, newFilePath);
                // The old path is dropped from ArkenIndex, and the new path is indexed unless the
                // target is the deleted folder.
                ArkenIndex.RemoveFileFromIndex(filePath);
                if(newDirectory != FilePathLocation.deletePath)
                {
                    //If we've just deleted content then we don't wanna add it to the index again.
                    //Un-deleting content will add it again
                    ArkenIndex.AddFileToIndex(newFilePath);
                }
                Debug.Log($"File moved: {filePath}\n{newFilePath}");
            }
            catch (DirectoryNotFoundException e)
            {
                // Only an over-long path is turned into a prompt; other missing-directory errors
                // propagate.
                if (filePath.Length > 255)
                {
                    ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("The following filepath exceeds Windows' max filename length of 256!\nTry a shorter name.\n" + filePath));
                }
                else
                {
                    throw e;
                }
                return null;
            } catch (IOException e)
            {
                if(e.Message.ToLower().Contains("disk full"))
                {
                    //Happens when the hard drive is full
                    ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("You've run out of hard drive space!"));
                    return null;
                }
                else if(e.Message.Contains("used by another process") && filePath.Contains("/Dropbox/"))
                {
                    // This lock case shows a prompt but still rethrows the exception.
                    ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt($"Could not move file: {filePath}\nThis seems to be a syncing issue with Dropbox.\nPlease disable file syncing and try again."));
                }
                throw e;
            } catch (UnauthorizedAccessException)
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Your OS has forbidden this file from being moved:\n" + filePath + "\nTry adjusting your permissions, or ensuring\nthe Launcher is running as Adminsitrator"));
                return null;
            } catch(Exception e)
            {
                Debug.Log("File move error: " + e.Message + "\n" + e.StackTrace);
                throw e;
            }
           
            // Data siblings (.rwfile, .rwnote, .rwmap) are only moved. Every other file is
            // reloaded from its new place so its links, tile paths and library entry can be
            // updated.
            if (!(filePath.EndsWith(".rwfile") || filePath.EndsWith(".rwnote") || filePath.EndsWith(".rwmap")))
            {
                
                //We need to check that any content being moved away from its parent destination isn't registered as a Linked File
                //of that parent
                object content = LoadFile(newFilePath);
                // A move into the deleted folder passes null as the new path to the notes and maps
                // that link to this content.
                if(newDirectory == FilePathLocation.deletePath)
                {
                    UpdateLinkedContent(content, filePath, null);
                } else
                {
                    UpdateLinkedContent(content, filePath, newFilePath);
                }
                
                // A moved tile meta points every variation at the new path and rewrites matching
                // tile paths in the open map. Those paths are relative to the data folder: with
                // dataPath 'C:/Data/', 'C:/Data/Maps/a.rwmeta' is compared as 'Maps/a.rwmeta'.
                // MapManagerUpgrade.CurrentMap must be set at this point.
                if (content is ArkenTileMeta)
                {
                    foreach (ArkenTilePresetBase variations in (content as ArkenTileMeta).Variations)
                    {
                        variations.SetFilepath(newFilePath);
                    }
                    foreach(ArkenMapTileUpgradeBase tileContent in MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull)
                    {
                        Debug.Log("Old path 1: " + tileContent.TileInfo.TilePath + "\nOld path 2: " + filePath.Substring(FilePathLocation.dataPath.Length));
                        if (tileContent.TileInfo.TilePath == filePath.Substring(FilePathLocation.dataPath.Length))
                        {
                            tileContent.TileInfo.SetTilePath(newFilePath.Substring(FilePathLocation.dataPath.Length));
                        }
                        Debug.Log("New path 1: " + tileContent.TileInfo.TilePath + "\nNew path 2: " + newFilePath);
                    }
                    // Saves the tile meta again so its updated variations persist.
                    SaveFile(content, newFilePath);
                }
                // The library receives the old path, the new path and the reloaded object.
                ArkenLibraryUpgrade.ContentMoved(filePath, newFilePath, content);
                // Only an .rwmeta drives the sibling move, so moving a sibling directly moves just
                // that one file.
                if(filePath.EndsWith(".rwmeta"))
                {
                    ParseMetaFilesMove(filePath, newDirectory, overwriteChanges, callFilesChanged);
                }
            }
            // OnFilesChanged and OnFileMoved are raised once for each file moved with the flag
            // set, siblings included, because ParseMetaFilesMove passes the flag on.
            if(callFilesChanged)
            {
                OnFilesChanged?.Invoke();
                if(OnFileMoved != null)
                {
                    Debug.Log($"Filepath changes: {filePath} -- {newFilePath}");
                    OnFileMoved(filePath, newFilePath);
                }
            }
            
            return newFilePath;
        }
        return null;
    }
    /// <summary>
    /// When content is renamed or moved, all the other content in the library that may
    /// have a reference to it needs to be updated
    /// </summary>
    private static void UpdateLinkedContent(object o, string oldPath, string newPath)
    {
        // For LinkableContent, walks LinkedFrom, the data-relative paths of content that links
        // here, and rewrites each reference from oldPath to newPath, saving any note or map it
        // changes. Entries that no longer resolve are removed from the list, and the object is
        // then saved at newPath so the cleaned list persists.
        Debug.Log("Updating linked content!");
        if(newPath != null)
        {
            // Link paths are stored relative to the data folder, so the prefix is cut by length
            // ('C:/Data/Maps/a.rwmeta' becomes 'Maps/a.rwmeta'). oldPath and newPath must both
            // start with dataPath.
            newPath = newPath.Substring(FilePathLocation.dataPath.Length);
        }
        
        if (o is LinkableContent)
        {
            List<string> toRemove = new List<string>();
            LinkableContent linkableContent = o as LinkableContent;
            foreach(string filePath in linkableContent.LinkedFrom)
            {
                ContentItem content = ArkenLibraryUpgrade.GetContentForRelativeFilePath(filePath);
                Debug.Log("Linked content: " + content);
                // Entries that no longer resolve are collected and removed after the loop, not
                // while LinkedFrom is being walked.
                if (content == null)
                {
                    toRemove.Add(filePath);
                    continue;
                }
                // A note meta entry means the link lives in the sibling .rwnote, which is loaded,
                // rewritten and saved at its own path.
                if (content.Content is ArkenNoteUpgradeMeta)
                {
                    ArkenNoteUpgrade note = ArkenLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(filePath, ".rwnote")).As<ArkenNoteUpgrade>();
                    note.ChangeLink(oldPath.Substring(FilePathLocation.dataPath.Length), newPath);
                    SaveFile(note, FilePathLocation.dataPath + Utilities.ReplaceExtension(filePath, ".rwnote"));
                } else if(content.Content is ArkenNoteUpgrade)//This is for actual record keeping. Different parent object
                {
                    Debug.Log("Content is note");
                    ArkenNoteUpgrade note = content.Content as ArkenNoteUpgrade;
                    note.ChangeLink(oldPath.Substring(FilePathLocation.dataPath.Length), newPath);
                    SaveFile(note, FilePathLocation.dataPath + filePath);//Don't remove the .rwmeta extension
                } else if(content.Content is ArkenMapMeta)
                {
                    // For a map meta, the sibling .rwmap is scanned. Content-link tiles, ambience
                    // paths, double-click targets and sound-trigger paths equal to the old
                    // relative path are pointed at the new one.
                    ArkenMapUpgrade map = ArkenLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(filePath, ".rwmap")).As<ArkenMapUpgrade>();
                    bool save = false;
                    foreach(ArkenMapTileUpgradeBase tileItems in map.AllContentDirectly)
                    {
                        if (tileItems.TileInfo is ArkenTilePresetContentLink)
                        {
                            ArkenTilePresetContentLink contentLink = tileItems.TileInfo as ArkenTilePresetContentLink;
                            if (contentLink.ContentPath == oldPath.Substring(FilePathLocation.dataPath.Length))
                            {
                                contentLink.SetContentPath(newPath);
                                save = true;
                            }
                        }
                        if(!string.IsNullOrEmpty(tileItems.TileInfo.Ambience.Path) && tileItems.TileInfo.Ambience.Path == oldPath.Substring(FilePathLocation.dataPath.Length))
                        {
                            tileItems.TileInfo.Ambience.SetPath(newPath);
                            save = true;
                        }
                        foreach(ObjectEffectBase effect in tileItems.TileInfo.AllEffectsNew)
                        {
                            if(effect is ObjectEffectDoubleClick)
                            {
                                if (((ObjectEffectDoubleClick)effect).ContentPath == oldPath.Substring(FilePathLocation.dataPath.Length))
                                {
                                    ((ObjectEffectDoubleClick)effect).SetContentPath(newPath);
                                    save = true;
                                }
                            } else if(effect is ObjectEffectSoundTrigger)
                            {
                                if(((ObjectEffectSoundTrigger)effect).SFXPath == oldPath.Substring(FilePathLocation.dataPath.Length))
                                {
                                    ((ObjectEffectSoundTrigger)effect).SetSFXPath(newPath);
                                    save = true;
                                }
                            }
                        }
                    }
                    // The map is saved only when at least one reference changed.
                    if(save)
                    {
                        SaveFile(map, Utilities.ReplaceExtension(FilePathLocation.dataPath + filePath, ".rwmap"));
                    }
                }
            }
            foreach (string item in toRemove)
            {
                linkableContent.RemoveLink(item);
            }
            
            // Skipped for a move into the deleted folder. newPath is relative at this point, and
            // SaveFile puts the data-folder prefix back.
            if(newPath != null)
            {
                //Save the now-updated linked content references back to the new object path
                SaveFile(o, newPath);
            }
        }
    }

    /// <summary>
    /// Move files from a given folder to another folder
    /// </summary>
    /// <param name="files">The files to move - not directories. This method will dismiss any
    /// files that are set to move to the directory they already exist in</param>
    /// <param name="newDirectory">The new directory to move the files to</param>
    public static void MoveFiles(List<string> files, string newDirectory)
    {
        // Returns when every file already sits in newDirectory; an empty list returns here too,
        // since 0 equals 0. Otherwise the move is parked, and the user is asked first if any name
        // collides. For example, moving 3 files when 1 of the names exists at the target prompts
        // about 1 file. newDirectory must end with a separator.
        if(NoOfIdenticalFilesAtLocation(files, newDirectory) == files.Count)
        {
            //If all the files already exist in this location then there's nothing to move
            return;
        }
        int sameFilesAtLocation = NoOfSameFilesAtLocation(files, newDirectory);
        // Parked in static fields so the yes/no callback knows what to move. A second MoveFiles
        // before the answer replaces them.
        proposedMoveFiles = files;
        proposedMoveNewDirectory = newDirectory;
        if (sameFilesAtLocation > 0)
        {
            PromptManager.YesNoPrompt("This directory contains " + sameFilesAtLocation + " files with the same name.\nWould you like to overwrite?", ConfirmOverwrite);
        } else
        {
            // With no collisions the move runs at once; overwrite true has no effect when no
            // target exists.
            ConfirmOverwrite(true);
        }        
    }
    /// <summary>
    /// Collects FullFilePath from each item and hands the list to the string overload.
    /// </summary>
    public static void MoveFiles(List<ContentItem> content, string newDirectory)
    {
        List<string> filePaths = new List<string>();
        foreach(ContentItem item in content)
        {
            filePaths.Add(item.FullFilePath);
        }
        MoveFiles(filePaths, newDirectory);
    }
    /// <summary>
    /// Pending move set by MoveFiles and reset by ConfirmOverwrite.
    /// </summary>
    static List<string> proposedMoveFiles;
    static string proposedMoveNewDirectory;

    /// <summary>
    /// Runs for either answer. With true, colliding targets are replaced; with false, MoveFile
    /// leaves those files in place and moves the rest. Each file raises its own change events.
    /// </summary>
    private static void ConfirmOverwrite(bool overwrite)
    {
        foreach(string file in proposedMoveFiles)
        {
            MoveFile(file, proposedMoveNewDirectory, overwrite, true);
        }
        proposedMoveFiles = new List<string>();
        proposedMoveNewDirectory = "";
        
    }


    /// <summary>
    /// Moves every sibling that exists, in the same directory and with the same flags; the rename
    /// and duplicate helpers stop at the first match. Sibling moves never come back here, because
    /// only .rwmeta paths call this method.
    /// </summary>
    private static void ParseMetaFilesMove(string filePath, string newDirectory, bool overwrite, bool callFilesChanged)
    {
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwnote")))
        {
            MoveFile(Utilities.ReplaceExtension(filePath, ".rwnote"), newDirectory, overwrite, callFilesChanged);
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwfile")))
        {
            MoveFile(Utilities.ReplaceExtension(filePath, ".rwfile"), newDirectory, overwrite, callFilesChanged);
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwmap")))
        {
            MoveFile(Utilities.ReplaceExtension(filePath, ".rwmap"), newDirectory, overwrite, callFilesChanged);
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwpl")))
        {
            MoveFile(Utilities.ReplaceExtension(filePath, ".rwpl"), newDirectory, overwrite, callFilesChanged);
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwamb")))
        {
            MoveFile(Utilities.ReplaceExtension(filePath, ".rwamb"), newDirectory, overwrite, callFilesChanged);
        }
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwsfx")))
        {
            MoveFile(Utilities.ReplaceExtension(filePath, ".rwsfx"), newDirectory, overwrite, callFilesChanged);
        }
    }

    /// <summary>
    /// Duplicate a file
    /// </summary>
    /// <param name="filePath">The originally file</param>
    private static void Duplicate(ContentItem item)
    {
        // Parks the path and fetches the content from the library if the item arrived without it.
        // It then asks for a name, defaulting to the current content name, and the answer goes to
        // ConfirmDuplicate.
        proposedFilePath = item.FullFilePath;
        if (item.Content == null)
        {
            item = ArkenLibraryUpgrade.GetContentForFilepath(item.FullFilePath);
        }
        PromptManager.InputPrompt("Name your duplicate: ", ConfirmDuplicate, GetContentName(item.Content));
    }

    /// <summary>
    /// An empty or cancelled name ends without copying, and the parked path is cleared either way.
    /// </summary>
    private static void ConfirmDuplicate(string newName)
    {
        if (!string.IsNullOrEmpty(newName))
        {
            DuplicateFile(proposedFilePath, newName);
        }
        proposedFilePath = null;
    }

    /// <summary>
    /// Reanme a file, within its same directory (e.g. Hierarchy/filename -> Hierarchy/newFilename)
    /// </summary>
    /// <param name="filePath">The origin folder path</param>
    public static void Rename(ContentItem item)
    {
        // Same flow as Duplicate, with the answer routed to ConfirmRename. Both flows share
        // proposedFilePath, so opening one while the other is waiting replaces its target.
        proposedFilePath = item.FullFilePath;
        if (item.Content == null)
        {
            item = ArkenLibraryUpgrade.GetContentForFilepath(item.FullFilePath);
        }
        PromptManager.InputPrompt("Set a new name:", ConfirmRename, GetContentName(item.Content));

    }

    private static void ConfirmRename(string newName)
    {
        if (!string.IsNullOrEmpty(newName))
        {
            RenameFile(proposedFilePath, newName);
        }
        proposedFilePath = null;
    }

    /// <summary>
    /// Path waiting for a rename or duplicate name; shared by both prompt flows.
    /// </summary>
    static string proposedFilePath;

    /// <summary>
    /// For renaming a file
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="newName"></param>
    /// <returns>The new filepath</returns>
    public static string RenameFile(string filePath, string newName)
    {
        // Renames by writing a renamed copy and then removing the original. The object is loaded,
        // its stored name changed, and it is saved beside the original under the filename-safe
        // newName plus its type's extension. Links, tile variations and siblings are updated and
        // OnFileRenamed is raised. Returns the new path, or null if the source is gone or the name
        // is taken.
        if(!FileExists(filePath))
        {
            PromptManager.TempPrompt("File no longer exists", 0);
            return null;
        }
        var file = LoadFile(filePath);
        Debug.Log($"Attempting to rename file: {filePath} --- " + file.GetType());

        // Cannot rename to Nb.ogg from NB.ogg
        bool deletedForCaseChange = false;
        // Relative paths get the data folder prefixed before any target path is built from them.
        if (!filePath.Replace('\\', '/').StartsWith(FilePathLocation.dataPath))
        {
            filePath = FilePathLocation.dataPath + filePath;
        }
        // A change of letter case only, such as 'NB.ogg' to 'Nb.ogg', deletes the original first.
        // Otherwise the existence test below would find the same file on a case-insensitive file
        // system and refuse.
        if (filePath.ToLower() == (Path.GetDirectoryName(filePath).Replace('\\', '/') + "/" + Utilities.AllowableFilenameString(newName) + ArkenLibraryUpgrade.ExtensionForType(file.GetType())).ToLower())
        {
            File.Delete(filePath);
            deletedForCaseChange = true;
        }
        

        //Cannot rename to something with the same filename @_@
        if(File.Exists(Path.GetDirectoryName(filePath).Replace('\\', '/') + "/" + Utilities.AllowableFilenameString(newName) + ArkenLibraryUpgrade.ExtensionForType(file.GetType())))
        {
            PromptManager.TempPrompt("A file already exists with this name!");
            return null;
        }
        // Open content is saved first so its current state is carried over. The save is skipped
        // after a case-only delete, because the original file is gone.
        if(ArkenLibraryUpgrade.FileOpened(filePath) && !deletedForCaseChange)
        {
            SaveFile(ArkenLibraryUpgrade.GetContentForFilepath(filePath));
        }
        // The old stored name decides at the end whether the original file is deleted.
        string oldName = GetContentName(file);
        SetContentName(ref file, newName);
        // The directory of filePath, then '/', then the filename-safe name, then the extension
        // ArkenLibraryUpgrade.ExtensionForType gives for the object's type.
        string newPath = Path.GetDirectoryName(filePath).Replace('\\', '/') + "/" + Utilities.AllowableFilenameString(newName) + ArkenLibraryUpgrade.ExtensionForType(file.GetType());
        Debug.Log("Saving to new path: " + newPath);
        SaveFile(file, newPath);
        ArkenLibraryUpgrade.ContentMoved(filePath, newPath, file);

        if(file is LinkableContent)
        {
            Debug.Log("Updating linked content!");
            // UpdateLinkedContent also saves the object again at the new path.
            UpdateLinkedContent(file, filePath, newPath);
            Debug.Log("Linked content updated!");
        }
        if(file is ArkenTileMeta)
        {
            ArkenTileMeta tileFile = (file as ArkenTileMeta);
            // A tile meta with no variations gets a default one, so the first variation can carry
            // the new path and name.
            if(tileFile.Variations.Count == 0)
            {
                tileFile.AddVariant(new ArkenTilePresetBase(tileFile));
            }
            tileFile.Variations[0].SetTilePath(newPath.Substring(FilePathLocation.dataPath.Length));
            tileFile.Variations[0].Rename(newName);
            tileFile.Variations[0].SetTileName(newName);
            SaveFile(file, newPath);
        }
        // Siblings are renamed only for an .rwmeta, and ParseMetaFilesRename renames at most one
        // of them.
        if(filePath.EndsWith(".rwmeta"))
        {
            ParseMetaFilesRename(filePath, newName);
        }
        

        OnFileRenamed?.Invoke(filePath, newPath);
        //Remove the old copy without making a 'deleted' file type
        if(oldName.ToLower() != newName.ToLower())
        {
            // Names equal apart from letter case keep the file: after a case-only rename, filePath
            // resolves to the copy just saved on a case-insensitive file system. Otherwise the
            // original is removed outright and dropped from the index, and the pack guard in
            // DeleteFileNotPair still applies.
            DeleteFileNotPair(filePath, true);
        }
        return newPath;
    }
    /// <summary>
    /// Renames the first sibling found, checking .rwnote, .rwfile, .rwmap, .rwamb, .rwpl and .rwsfx
    /// in that order, then stops. An .rwmeta with two siblings gets only the first one renamed.
    /// </summary>
    private static void ParseMetaFilesRename(string filePath, string newName)
    {
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwnote")))
        {
            RenameFile(Utilities.ReplaceExtension(filePath, ".rwnote"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwfile")))
        {
            RenameFile(Utilities.ReplaceExtension(filePath, ".rwfile"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwmap")))
        {
            RenameFile(Utilities.ReplaceExtension(filePath, ".rwmap"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwamb")))
        {
            RenameFile(Utilities.ReplaceExtension(filePath, ".rwamb"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwpl")))
        {
            RenameFile(Utilities.ReplaceExtension(filePath, ".rwpl"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwsfx")))
        {
            RenameFile(Utilities.ReplaceExtension(filePath, ".rwsfx"), newName);
        }
    }

    /// <summary>
    /// Duplicates a file
    /// </summary>
    /// <param name="filePath">The original file path to the item to duplicate</param>
    /// <param name="newName">The new name for this object</param>
    public static void DuplicateFile(string filePath, string newName)
    {
        // Loads the object and refuses if the target name already exists. It saves open content
        // first, renames the loaded object and saves it under the new name in the same directory;
        // the original file is left untouched.
        object file = LoadFile(filePath);

        if (File.Exists(Path.GetDirectoryName(filePath).Replace('\\', '/') + "/" + Utilities.AllowableFilenameString(newName) + ArkenLibraryUpgrade.ExtensionForType(file.GetType())))
        {
            PromptManager.TempPrompt("A file already exists with this name!");
            return;
        }
        if (ArkenLibraryUpgrade.FileOpened(filePath))
        {
            SaveFile(ArkenLibraryUpgrade.GetContentForFilepath(filePath));
        }
        SetContentName(ref file, newName);
        // SaveFile's pack redirect applies, so duplicating pack content writes into the pack's
        // Saved/ folder.
        SaveFile(file, Path.GetDirectoryName(filePath) + "/" + Utilities.AllowableFilenameString(newName) + ArkenLibraryUpgrade.ExtensionForType(file.GetType()));
        // For an .rwmeta, the first sibling found is duplicated under the same name, and the new
        // meta is registered with ArkenLibraryUpgrade.FileAdded.
        if (filePath.EndsWith(".rwmeta"))
        {
            ParseMetaFilesDuplicate(filePath, newName);
            ArkenLibraryUpgrade.FileAdded(Path.GetDirectoryName(filePath) + "/" + Utilities.AllowableFilenameString(newName) + ArkenLibraryUpgrade.ExtensionForType(file.GetType()), file);
        }
        OnFilesChanged?.Invoke();
    }

    /// <summary>
    /// Same first-match rule as ParseMetaFilesRename, except that .rwpl is checked before .rwamb.
    /// </summary>
    private static void ParseMetaFilesDuplicate(string filePath, string newName)
    {
        if (FileExists(Utilities.ReplaceExtension(filePath, ".rwnote")))
        {
            DuplicateFile(Utilities.ReplaceExtension(filePath, ".rwnote"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwfile")))
        {
            DuplicateFile(Utilities.ReplaceExtension(filePath, ".rwfile"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwmap")))
        {
            DuplicateFile(Utilities.ReplaceExtension(filePath, ".rwmap"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwpl")))
        {
            DuplicateFile(Utilities.ReplaceExtension(filePath, ".rwpl"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwamb")))
        {
            DuplicateFile(Utilities.ReplaceExtension(filePath, ".rwamb"), newName);
        }
        else if (FileExists(Utilities.ReplaceExtension(filePath, ".rwsfx")))
        {
            DuplicateFile(Utilities.ReplaceExtension(filePath, ".rwsfx"), newName);
        }
    }

    /// <summary>
    /// Rename a folder with the specified name
    /// </summary>
    /// <param name="folder">The folder to rename</param>
    public static void RenameFolder(string folder)
    {
        // Prefixes the data folder for relative input, normalises slashes and drops one trailing
        // '/', then offers the last segment as the default name. For example 'Maps/Caves/' becomes
        // dataPath + 'Maps/Caves' with the default 'Caves'.
        if (!folder.StartsWith(FilePathLocation.dataPath))
        {
            folder = FilePathLocation.dataPath + folder;
        }
        proposedDirectory = folder.Replace('\\', '/');
        if(proposedDirectory.EndsWith("/"))
        {
            proposedDirectory = proposedDirectory.Substring(0, proposedDirectory.Length - 1);
        }
        PromptManager.InputPrompt("Enter a new name for this folder", ConfirmRenameFolder, proposedDirectory.Substring(proposedDirectory.LastIndexOf('/') + 1));
    }
    /// <summary>
    /// Folder waiting for a rename or duplicate name, shared by both folder prompts. Rename stores
    /// it without a trailing '/'; duplicate stores it as passed.
    /// </summary>
    static string proposedDirectory;
    /// <summary>
    /// Rename a folder based on user input
    /// </summary>
    public static void ConfirmRenameFolder(string newName)
    {
        // Builds the sibling path from the parent folder and the new name, creating it if missing,
        // and raises OnFolderRenamed before anything moves. A change of letter case only is
        // applied through a temporary '_tempRename' folder; any other name moves the contents with
        // FilePathLocation.RecursiveMove.
        if(string.IsNullOrEmpty(newName))
        {
            return;
        }
        // GetParent returns an OS-style full path, so the joined newDirectory is slash-normalised
        // on the next line.
        string parentFolder = Directory.GetParent(proposedDirectory).FullName + '/';
        Debug.Log("ProposedDirectory: " + proposedDirectory);
        Debug.Log("Parent folder: " + parentFolder);
        string newDirectory = (parentFolder + newName).Replace('\\', '/');
        // An existing folder of that name is not refused; it becomes the target of the move.
        if (!Directory.Exists(parentFolder + newName))
        {
            newDirectory = Directory.CreateDirectory(parentFolder + newName).FullName.Replace('\\', '/');
        }
        OnFolderRenamed?.Invoke(proposedDirectory, newDirectory);
        // Paths equal ignoring case name the same folder, so nothing is moved across folders. The
        // two moves through '_tempRename' apply the new letter case to the same folder.
        if (proposedDirectory.ToLower() == newDirectory.ToLower())
        {
            //We don't need to move the entire folder in this case as we're only renaming
            //Just doing it to correct an illegal case
            if (proposedDirectory != newDirectory.ToLower())
            {
                Directory.Move(proposedDirectory, parentFolder + "_tempRename");
                Directory.Move(parentFolder + "_tempRename", newDirectory);
                OnFilesChanged?.Invoke();
            }
            return;
        }
        // Moves the contents from the old folder to the new one; the third argument passes the old
        // root.
        FilePathLocation.RecursiveMove(proposedDirectory, newDirectory, proposedDirectory);
        OnFilesChanged?.Invoke();
    }

    /// <summary>
    /// Duplicate a folder with the specified name
    /// </summary>
    /// <param name="folder">The folder to duplicate</param>
    public static void DuplicateFolder(string folder)
    {
        // Parks the folder as passed and offers its last segment as the default name. A trailing
        // '/' gives an empty default, e.g. 'Maps/Caves/' offers ''.
        proposedDirectory = folder;
        PromptManager.InputPrompt("Enter a name for your new folder", ConfirmDuplicateFolder, proposedDirectory.Substring(proposedDirectory.LastIndexOf('/') + 1));
    }

    /// <summary>
    /// Duplicate a folder based on user input
    /// </summary>
    public static void ConfirmDuplicateFolder(string newName)
    {
        if (string.IsNullOrEmpty(newName))
        {
            return;
        }
        // TrimEnd lets a folder passed with a trailing '/' still resolve to its parent, e.g. the
        // parent of 'Caves' for '.../Maps/Caves/'.
        string parentFolder = Directory.GetParent(proposedDirectory.TrimEnd('/')).FullName + '/';
        string newDirectory = parentFolder + newName + '/';
        // An existing target folder is refused here, unlike in ConfirmRenameFolder.
        if (DirectoryExists(newDirectory))
        {
            PromptManager.TempPrompt("This folder already exists!", 1.5f);
            return;
        }
        else
        {
            Directory.CreateDirectory(newDirectory);
        }
        // Copies the tree into the new folder, then raises OnFilesChanged.
        FilePathLocation.RecursiveCopy(proposedDirectory, newDirectory, proposedDirectory);
        OnFilesChanged?.Invoke();
    }

    /// <summary>
    /// Copy a file to a new directory, designed for cross-platform exporting
    /// </summary>
    public static bool CopyFile(string file, string newDir, bool overwrite)
    {
        // Copies a file into newDir under the same name, adding a trailing '/' if missing. Returns
        // false when the target exists and overwrite is off, or on a handled error. After the copy
        // the target is registered and events are raised, and an .rwmeta pulls each existing
        // sibling along by recursion.
        string path = Path.GetFileName(file);
        if (!newDir.EndsWith("/"))
        {
            newDir += '/';
        }

        if(File.Exists(newDir + path))
        {
            if(!overwrite)
            {
                return false;
            }
        }

        try
        {
            // File.Copy is told to overwrite; the test above has already returned false when
            // overwriting is not wanted.
            File.Copy(file, newDir + path, true);
        }
        catch (DirectoryNotFoundException e)
        {
            if ((newDir + path).Length > 255)
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("The following filepath exceeds Windows' max filename length of 256!\nTry a shorter name.\n" + newDir + path));
            }
            else
            {
                throw e;
            }
            return false;
        } catch (IOException e)
        {

            if (e.Message.ToLower().Contains("disk full"))
            {
                //Happens when the hard drive is full
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("You've run out of hard drive space!"));
                return false;
            }
            throw e;
        }
        catch (UnauthorizedAccessException)
        {
            // Has no return, so after the alert the registration and events below still run and
            // the method returns true.
            ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Your OS has forbidden this file from being copied:\n" + newDir + path + "\nTry adjusting your permissions, or ensuring\nthe Launcher is running as Adminsitrator"));
        }
        catch (Exception e)
        {
            Debug.Log("File copy error: " + e.Message + "\n" + e.StackTrace);
            throw e;
        }
        // A copied .rwmeta is loaded from its new place and reported to
        // ArkenLibraryUpgrade.FileAdded, and every copied file is added to ArkenIndex.
        if(path.EndsWith(".rwmeta"))
        {
            ArkenLibraryUpgrade.FileAdded(newDir + path, LoadFile(newDir + path));
        }
        ArkenIndex.AddFileToIndex(newDir + path);
        OnFilesChanged?.Invoke();
        
        // Raised once per copied file, siblings included, with the destination directory.
        OnFolderContentUpdated?.Invoke(newDir);
        //Copy over the required file depending on what's been selected for moving
        if (file.EndsWith(".rwmeta"))
        {
            if (FileExists(Utilities.ReplaceExtension(file, ".rwfile")))
            {
                CopyFile(Utilities.ReplaceExtension(file, ".rwfile"), newDir, overwrite);
            }
            if (FileExists(Utilities.ReplaceExtension(file, ".rwnote")))
            {
                CopyFile(Utilities.ReplaceExtension(file, ".rwnote"), newDir, overwrite);
            }
            if (FileExists(Utilities.ReplaceExtension(file, ".rwmap")))
            {
                CopyFile(Utilities.ReplaceExtension(file, ".rwmap"), newDir, overwrite);
            }
            if(FileExists(Utilities.ReplaceExtension(file, ".rwamb")))
            {
                CopyFile(Utilities.ReplaceExtension(file, ".rwamb"), newDir, overwrite);
            }
            if(FileExists(Utilities.ReplaceExtension(file, ".rwpl")))
            {
                CopyFile(Utilities.ReplaceExtension(file, ".rwpl"), newDir, overwrite);
            }
            if (FileExists(Utilities.ReplaceExtension(file, ".rwsfx")))
            {
                CopyFile(Utilities.ReplaceExtension(file, ".rwsfx"), newDir, overwrite);
            }
        }
        return true;
    }

    /// <summary>
    /// Move a file to the exports folder
    /// </summary>
    /// <param name="file">Relative path to the exports folder</param>
    /// <returns>The new filepath</returns>
    public static string MoveFileToExport(string exportFolderName, string file)
    {
        // Copies rather than moves. The file lands in dataPath + 'Export/' + exportFolderName +
        // '/' + its own data-relative directory with any 'MyAssets/' removed, and the original
        // stays in place. Returns the original full path, or null if the target already exists or
        // a handled error occurs. An .rwmeta also exports its siblings.
        string fileName = null;
        Debug.Log("File: " + file);
        Debug.Log("Export folder: " + exportFolderName);
        fileName = Path.GetFileName(file);
        string z = file;
        // A path containing ':' or starting with the data folder is cut by dataPath's length, so
        // such absolute paths must lie under the data folder. For example 'C:/Data/Maps/a.rwmeta'
        // becomes 'Maps/a.rwmeta'.
        if(file.Contains(":") || file.StartsWith(FilePathLocation.dataPath))
        {
            z = file.Substring(FilePathLocation.dataPath.Length);
            file = z;
        }
        
        z = z.Replace('\\', '/');
        // Keeps only the directory part, so the relative path must contain a '/'. For example
        // 'MyAssets/Maps/a.rwmeta' becomes 'MyAssets/Maps', which maps to 'Export/<name>/Maps/'.
        z = z.Substring(0, z.LastIndexOf('/'));
        string newDir = FilePathLocation.dataPath + "Export/" + exportFolderName + "/" + z.Replace("MyAssets/", "") + '/';
        Debug.Log("New directory: " + newDir);
        if (!Directory.Exists(newDir))
        {
            Directory.CreateDirectory(newDir);
        }
        // An existing export target ends the call with null, and its siblings are not exported.
        if(File.Exists(newDir + fileName))
        {
            return null;
        }
        try
        {
            Debug.Log("Moving file ot path: " + newDir + fileName);
            File.Copy(FilePathLocation.dataPath + file, newDir + fileName, true);
            
        } catch(DirectoryNotFoundException e)
        {
            if ((newDir + fileName).Length > 255)
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("The following filepath exceeds Windows' max filename length of 256!\nTry a shorter name.\n" + newDir + fileName));
            }
            else
            {
                throw e;
            }
            return null;
        } catch (IOException e)
        {
            if(e.Message.ToLower().Contains("disk full"))
            {
                //Happens when the hard drive is full
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("You've run out of hard drive space!"));
                return null;
            }
            throw e;
        } catch (UnauthorizedAccessException)
        {
            ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Your OS has forbidden this file from being copied:\n" + newDir + fileName + "\nTry adjusting your permissions, or ensuring\nthe Launcher is running as Adminsitrator"));
        } catch(Exception e)
        {
            Debug.Log("File copy error: " + e.Message + "\n" + e.StackTrace);
            throw e;
        }

        // Siblings are looked up next to the original file and exported through this same method,
        // so they keep the same relative directory.
        string controlFile = FilePathLocation.dataPath + file;

        //Copy over the required file depending on what's been selected for moving
        if (file.EndsWith(".rwmeta"))
        {
            if (FileExists(Utilities.ReplaceExtension(controlFile, ".rwfile")))
            {
                MoveFileToExport(exportFolderName, Utilities.ReplaceExtension(controlFile, ".rwfile"));
            }
            if (FileExists(Utilities.ReplaceExtension(controlFile, ".rwnote")))
            {
                MoveFileToExport(exportFolderName, Utilities.ReplaceExtension(controlFile, ".rwnote"));
            }
            if (FileExists(Utilities.ReplaceExtension(controlFile, ".rwmap")))
            {
                MoveFileToExport(exportFolderName, Utilities.ReplaceExtension(controlFile, ".rwmap"));
            }
            if (FileExists(Utilities.ReplaceExtension(controlFile, ".rwamb")))
            {
                MoveFileToExport(exportFolderName, Utilities.ReplaceExtension(controlFile, ".rwamb"));
            }
            if (FileExists(Utilities.ReplaceExtension(controlFile, ".rwpl")))
            {
                MoveFileToExport(exportFolderName, Utilities.ReplaceExtension(controlFile, ".rwpl"));
            }
            if (FileExists(Utilities.ReplaceExtension(controlFile, ".rwsfx")))
            {
                MoveFileToExport(exportFolderName, Utilities.ReplaceExtension(controlFile, ".rwsfx"));
            }
        }
        // Returns the source path rebuilt from the data folder, not the export path.
        return controlFile;
    }
    #endregion
    /// <summary>
    /// Searches for how many files of a given name exist in a given folder
    /// </summary>
    /// <param name="file">filepath to be searched for</param>
    /// <param name="dir">directory</param>
    /// <returns>int</returns>
    public static int NoOfSameFilesAtLocation(List<string> files, string dir)
    {
        // Counts the files whose name already exists in dir; dir must end with a separator because
        // the name is appended directly. A file already in dir counts as a match. A missing dir
        // shows a prompt and returns 0.
        if(!DirectoryExists(dir))
        {
            PromptManager.TempPrompt("This directory no longer exists!\n");
            return 0;
        }
        int i = 0;
        foreach (string file in files)
        {
            if (File.Exists((dir + Path.GetFileName(file)).Replace('\\', '/')))
            {
                i++;
            }
        }
        return i;
    }

    /// <summary>
    /// Searches for the number of files that exist in the given location
    /// </summary>
    /// <param name="files"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    public static int NoOfIdenticalFilesAtLocation(List<string> files, string dir)
    {
        // Counts files whose path equals dir plus their own name, normalising only the built path.
        // For example, dir 'C:/A/' with 'C:/A/x' and 'C:/B/y' gives 1.
        if(!DirectoryExists(dir))
        {
            PromptManager.TempPrompt("This directory no longer exists!\n");
            return 0;
        }
        int i = 0;
        foreach (string file in files)
        {
            if ((dir + Path.GetFileName(file)).Replace('\\', '/') == file)
            {
                i++;
            }
        }
        return i;
    }
    #region Content Portfolio
    /// <summary>
    /// Returns all files from a given directory and including subdirectories
    /// </summary>
    /// <param name="searchParams">Filetype to search for</param>
    /// <returns></returns>
    public static List<string> FilesinDirectory(string dir, string searchParams = "*")
    {
        // Top-level files only, matched with Directory.GetFiles wildcards. A missing folder shows
        // a prompt and returns an empty list.
        if(!DirectoryExists(dir))
        {
            PromptManager.TempPrompt("This directory no longer exists!\n");
            return new List<string>();
        }
        return new List<string>(Directory.GetFiles(dir, searchParams));
    }

    /// <summary>
    /// Recursively search a directory for all files with the given params (e.g. .PNG files)
    /// </summary>
    /// <param name="dir">The root search path</param>
    /// <param name="searchParams">Param to search for</param>
    /// <returns></returns>
    public static List<string> FilesInAllSubDirectories(string dir, string searchParams)
    {
        // Depth-first: this folder's files come first, then each subfolder in turn. Any folder
        // whose path contains /_tmp/ or /_safe_backup/ contributes nothing. The missing-folder
        // prompt is queued through ThreadDispatcher.
        if (!DirectoryExists(dir))
        {
            ThreadDispatcher.AddTask(() => PromptManager.TempPrompt("This directory no longer exists!\n" + dir));
            return new List<string>();
        }
        List<string> allFiles = new List<string>();
        //Don't compile diffs and safebackups. Each check normalizes the path as one version uses Win and the other Unix
        if(dir.Replace('\\', '/').Contains("/_tmp/") || dir.Replace('\\', '/').Contains("/_safe_backup/"))
        {
            return allFiles;
        }

        //Grab files from this directory first
        allFiles.AddRange(FilesinDirectory(dir, searchParams));
        //Then all sub directories
        foreach (string subDir in FoldersInDirectory(dir))
        {
            allFiles.AddRange(FilesInAllSubDirectories(subDir, searchParams));
        }
        return allFiles;
    }
    /// <summary>
    /// Returns true if the given directory exists
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    /// <summary>
    /// Creates a new directory at the given path, if the path doesn't already contain a folder of that name
    /// </summary>
    /// <param name="path">The path to create a directory</param>
    /// <returns>The appended path of the directory, with a trailing '/' ready for file saving. This will be a normalized path regardles of OS</returns>
    public static string CreateDirectory(string path)
    {
        // Rejects paths that contain any of Path.GetInvalidPathChars with a prompt listing them
        // and returns null. Otherwise it creates every missing level and returns the path as given
        // plus '/', without normalising slashes.
        List<char> invalidCharacters = new List<char>();
        foreach(char badChar in Path.GetInvalidPathChars())
        {
            if(path.IndexOf(badChar) != -1)
            {
                invalidCharacters.Add(badChar);
            }
        }
        if(invalidCharacters.Count > 0)
        {
            string concatString = "";
            foreach(char c in invalidCharacters)
            {
                concatString += c + " ";
            }
            PromptManager.TempPrompt("This folder name contains an invalid characters!\nInvalid characters: " + concatString, 1.5f);
            return null;
        }
        try
        {
            Directory.CreateDirectory(path);
            // An existing folder is not an error: Directory.CreateDirectory leaves it as it is,
            // and the same path is returned.
            return path + '/';
        } catch(IOException e)
        {
            if(e.Message.Contains("The directory name is invalid"))
            {
                PromptManager.TempPrompt("This folder name contains invalid characters");
                return null;
            }
            throw e;
        } catch(Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Deletes a given directory and all subdirectories/files within it
    /// </summary>
    /// <param name="path">The path to the directory to delete</param>
    public static void DeleteDirectory(string path, bool bypassDeleteDirectory = false)
    {
        // Depth-first: subfolders first, then each file through DeleteFile, so files go to the
        // deleted folder (or are removed outright with bypassDeleteDirectory) and the library
        // hears of them. Then the folder itself is removed, and OnFolderDeleted fires innermost
        // first. An IOException stops the walk, and only an access-denied message gets a prompt.
        try
        {
            foreach (string subDirectory in Directory.GetDirectories(path))
            {
                DeleteDirectory(subDirectory, bypassDeleteDirectory);
            }
            foreach (string fileToDelete in Directory.GetFiles(path))
            {
                DeleteFile(fileToDelete, bypassDeleteDirectory);
            }
            // recursive: true also removes whatever is still left after the per-file pass.
            Directory.Delete(path, true);
            OnFolderDeleted?.Invoke(path.Replace('\\', '/'));
        } catch(IOException e)
        {
            if(e.Message.Contains("is denied"))
            {
                ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("You do not have permission to delete this folder"));
            }
        } catch(Exception e)
        {
            throw e;
        }
        
    }
    /// <summary>
    /// Deletes the installed folder of a product or pack (InstallLocationManager.GetPath) on a worker
    /// thread, tells the user when it is gone and raises OnContentDeleted with the identifier.
    /// </summary>
    public static void DeleteContentThreaded(string content)
    {
        DeleteContentThreaded(content, true);
    }

    /// <summary>
    /// As DeleteContentThreaded, without the prompt (used before a reinstall).
    /// </summary>
    public static void DeleteContentThreadedNoPrompt(string content)
    {
        DeleteContentThreaded(content, false);
    }

    /// <summary>
    /// Resolves the path on the calling thread, deletes the folder on a worker thread, and hands
    /// the outcome back through UnityThreadHelper.Dispatcher, where the prompts and
    /// OnContentDeleted run. A missing or empty path counts as success, so the deleted message and
    /// the event still follow.
    /// </summary>
    static void DeleteContentThreaded(string content, bool prompt)
    {
        string path = InstallLocationManager.GetPath(content);
        UnityThreadHelper.CreateThread(() =>
        {
            string error = null;
            try
            {
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                // Only the message text is carried across threads. A failure reports it and skips
                // OnContentDeleted.
                error = e.Message;
            }
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                if (error != null)
                {
                    PromptManager.AlertPrompt("Could not delete " + content + ":\n" + error);
                    return;
                }
                if (prompt)
                    PromptManager.TempPrompt(content + " deleted");
                OnContentDeleted?.Invoke(content);
            });
        });
    }

    /// <summary>
    /// Clears the WelladexData folder (InstallLocationManager.QuavobexDataPath): every file and folder
    /// in it goes, the folder itself stays.
    /// </summary>
    public static void DeleteWelladexDataContents()
    {
        // Empties the data folder given by InstallLocationManager on a worker thread: subfolders
        // first, removed recursively, then top-level files. The folder itself remains. The first
        // failure stops the rest and is reported once the work is handed back.
        string path = InstallLocationManager.QuavobexDataPath;
        UnityThreadHelper.CreateThread(() =>
        {
            string error = null;
            try
            {
                foreach (string dir in Directory.GetDirectories(path))
                    Directory.Delete(dir, true);
                foreach (string file in Directory.GetFiles(path))
                    File.Delete(file);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                if (error != null)
                    PromptManager.AlertPrompt("Could not clear the WelladexData folder:\n" + error);
                else
                    PromptManager.TempPrompt("WelladexData folder cleared");
            });
        });
    }

    /// <summary>
    /// All files matching the pattern in a folder and its subfolders.
    /// </summary>
    public static string[] GetFiles(string dir, string searchPattern = "*")
    {
        // Unlike FilesInAllSubDirectories, this includes the _tmp and _safe_backup trees and
        // throws DirectoryNotFoundException for a missing folder.
        return Directory.GetFiles(dir, searchPattern, SearchOption.AllDirectories);
    }

    /// <summary>
    /// Returns the number of files in a directory, including subdirectories
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="extension"></param>
    /// <param name="noOfFiles"></param>
    /// <returns></returns>
    public static int NoOfFilesInFolders(string folder, string extension = "", int noOfFiles = 0)
    {
        // Counts files recursively, but the extension filter applies only to the top folder,
        // because subfolders are counted with an empty extension. With '.rwmeta', a top folder
        // holding 2 .rwmeta files and 1 .png, plus a subfolder with 3 files of any kind, gives 5.
        if (!Directory.Exists(folder))
        {
            return 0;
        }
        //Directories
        foreach (string subFolder in Directory.GetDirectories(folder))
        {
            noOfFiles += NoOfFilesInFolders(subFolder, "", 0);
        }
        //Files
        noOfFiles += Directory.GetFiles(folder, "*" + extension).Length;
        return noOfFiles;
    }

    /// <summary>
    /// Returns the number of files in a folder
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="extension"></param>
    /// <param name="noOfFiles"></param>
    /// <returns></returns>
    public static int NoOfFilesInCombinedCreatorFolders(string folder, string creator, string extension = "", int noOfFiles = 0)
    {
        // Same recursion over the creator's packs taken together. Folders come from
        // FoldersInCombinedCreatorDirectory as relative paths, merged across packs, and files from
        // FilesInCombinedCreatorDirectory, so only .rwmeta files are counted.
        foreach (string subFolder in FoldersInCombinedCreatorDirectory(creator, "", folder))
        {
            noOfFiles += NoOfFilesInCombinedCreatorFolders(subFolder, creator, extension, 0);//Directories
        }
        return noOfFiles + FilesInCombinedCreatorDirectory(creator, "", folder).Count; //Files
    }

    /// <summary>
    /// Returns whether a folder or any of its subfolders contains files
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="extension"></param>
    /// <returns></returns>
    public static bool FolderContainsContent(string folder, string extension = "")
    {
        // Stops at the first subfolder that holds any file. As in NoOfFilesInFolders, the
        // extension filter applies only to the top folder's own files.
        if (!Directory.Exists(folder))
        {
            return false;
        }
        //Directories
        foreach (string subFolder in Directory.GetDirectories(folder))
        {
            if(FolderContainsContent(subFolder, ""))
            {
                return true;
            }
        }
        //Files
        return Directory.GetFiles(folder, "*" + extension).Length > 0;
    }

    /// <summary>
    /// Returns whether a combined creator folder or any of its subfolders contains files
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="extension"></param>
    /// <returns></returns>
    public static bool CombinedCreatorFolderContainsContent(string folder, string creator, string extension = "")
    {
        // Same early-exit search over the creator's combined folder tree. A folder counts when any
        // of the creator's packs has an .rwmeta file in it.
        foreach (string subFolder in FoldersInCombinedCreatorDirectory(creator, "", folder))
        {
            if(CombinedCreatorFolderContainsContent(subFolder, creator, ""))
            {
                return true;
            }
        }
        return FilesInCombinedCreatorDirectory(creator, "", folder).Count > 0;
    }

    /// <summary>
    /// Returns the paths of all folders within a given folder
    /// </summary>
    /// <param name="dir"></param>
    /// <returns>List(string)</returns>
    public static List<string> FoldersInDirectory(string dir)
    {
        // A missing folder gives an empty list without a prompt.
        if(!Directory.Exists(dir))
        {
            return new List<string>();
        }
        return new List<string>(Directory.GetDirectories(dir));
    }

    /// <summary>
    /// Returns all folders from a given directory across all packs in a given project
    /// </summary>
    /// <param name="contentType"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    public static List<string> FoldersInCombinedCreatorDirectory(string creator, string contentType, string dir)
    {
        // Merges the subfolders of dir across every pack, content library included, whose Creator
        // matches. Paths are returned relative to each pack's base path and sorted. A folder that
        // appears in several packs is listed once, compared ignoring case, keeping the first
        // pack's spelling. 'CL-' is read as no content type.
        if(contentType == "CL-")
        {
            contentType = "";
        }
        List<string> files = new List<string>();
        List<string> caseInsensitiveCheck = new List<string>();
        foreach (ArkenPackMeta pack in ArkenLibraryUpgrade.AllPacksIncludingContentLibrary())
        {
            if(pack.Creator != creator)
            {
                continue;
            }
            string path = GetBasePathForType(pack.Name, pack.Creator, contentType), newDir = path + dir;
            if(DirectoryExists(newDir))
            {
                //Don't compile diffs and safebackups
                foreach (string folder in FoldersInDirectory(newDir))
                {
                    // At the root level the working folders and the CPresets, Misc and Tiles
                    // folders are left out; deeper levels keep folders with those names.
                    if(dir == "")
                    {
                        //Files expected in root folder, but not folders
                        if(Path.GetFileName(folder) == "_tmp" || Path.GetFileName(folder) == "_safe_backup" || 
                            Path.GetFileName(folder) == "CPresets" || Path.GetFileName(folder) == "Misc" || Path.GetFileName(folder) == "Tiles")
                        {
                            continue;
                        }
                    }
                    // A folder named 'hidden items', in any letter case, is left out for the one
                    // creator tested here.
                    if(Path.GetFileName(folder).ToLower() == "hidden items" && pack.Creator == "Quavobex")
                    {
                        continue;
                    }
                    // For example, 'Maps/Caves' in one pack and 'maps/caves' in another give only
                    // the first.
                    if(!caseInsensitiveCheck.Contains(folder.Substring(path.Length).ToLower()))
                    {
                        files.Add(folder.Substring(path.Length));
                        caseInsensitiveCheck.Add(folder.Substring(path.Length).ToLower());
                    }
                }
            }
        }
        return files.OrderBy(x => x).ToList();
    }

    /// <summary>
    /// Simply checks to see if FoldersInCombinedCreatorDirectory(...) will return any files
    /// </summary>
    /// <param name="contentType"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    public static bool FoldersInCombinedCreatorDirectoryExist(string creator, string contentType, string dir)
    {
        // True as soon as any of the creator's packs has at least one subfolder under dir. It
        // walks AllPacks rather than AllPacksIncludingContentLibrary and applies none of the
        // root-level exclusions.
        foreach (ArkenPackMeta pack in ArkenLibraryUpgrade.AllPacks())
        {
            if(pack.Creator != creator)
            {
                continue;
            }
            string path = GetBasePathForType(pack.Name, pack.Creator, contentType), newDir = path + dir;
            if (pack.Creator == "Quavobex" && path.ToLower() == "hidden items")
            {
                //Don't show users the recovery folder
                continue;
            }
            if (DirectoryExists(newDir) && FoldersInDirectory(newDir).Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns all files from a given directory across all packs in a given project
    /// </summary>
    /// <param name="contentType"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    public static List<string> FilesInCombinedCreatorDirectory(string creator, string contentType, string dir)
    {
        // Collects the full paths of .rwmeta files directly under dir in each of the creator's
        // packs, content library included. Duplicates are removed by exact path, and the list is
        // sorted by file name only, so same-named files from different packs sit next to each
        // other.
        List<string> files = new List<string>();
        foreach (ArkenPackMeta pack in ArkenLibraryUpgrade.AllPacksIncludingContentLibrary())
        {
            if(pack.Creator != creator)
            {
                continue;
            }
            string path = GetBasePathForType(pack.Name, pack.Creator, contentType), newDir = path + dir;
            if (pack.Creator == "Quavobex" && path.ToLower() == "hidden items")
            {
                //Don't show users the recovery folder. This is used to store old unused content
                continue;
            }
            if (DirectoryExists(newDir))
            {
                foreach (string file in FilesinDirectory(newDir, "*.rwmeta"))
                {
                    if(!files.Contains(file))
                    {
                        files.Add(file);
                    }
                }
            }
        }
        return files.OrderBy(m => Path.GetFileName(m)).ToList();
    }

    /// <summary>
    /// Returns all files from a given directory across all packs in a given project
    /// </summary>
    /// <param name="contentType"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    public static List<string> FilesInCombinedCreatorDirectoryByExtension(string creator, string dir, string extension)
    {
        // Like FilesInCombinedCreatorDirectory, but with a caller-given extension, the pack root
        // as base path and AllPacks only. The extension needs its leading dot: '.rwmap' makes the
        // pattern '*.rwmap'.
        List<string> files = new List<string>();
        foreach (ArkenPackMeta pack in ArkenLibraryUpgrade.AllPacks())
        {
            if(pack.Creator != creator)
            {
                continue;
            }
            string path = GetBasePathForType(pack.Name, pack.Creator, ""), newDir = path + dir;
            if (pack.Creator == "Quavobex" && path.ToLower() == "hidden items")
            {
                //We don't want to show users the recovery folder - it's for our own debugging uses only
                continue;
            }
            if (DirectoryExists(newDir))
            {
                foreach (string file in FilesinDirectory(newDir, "*" + extension))
                {
                    if(!files.Contains(file))
                    {
                        files.Add(file);
                    }
                }
            }
        }
        return files.OrderBy(m => Path.GetFileName(m)).ToList();
    }

    /// <summary>
    /// Simply checks to see if FilesinCombinedCreatorDirectory(...) will return any files
    /// </summary>
    /// <param name="contentType"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    public static bool FilesInCombinedCreatorDirectoryExist(string creator, string contentType, string dir)
    {
        // True once any of the creator's packs has, in dir, a file with the extension
        // ArkenLibraryUpgrade.ExtensionForType gives for contentType. It tests that extension, not
        // .rwmeta.
        foreach (ArkenPackMeta pack in ArkenLibraryUpgrade.AllPacks())
        {
            if(pack.Creator != creator)
            {
                continue;
            }
            string path = GetBasePathForType(pack.Name, pack.Creator, contentType), newDir = path + dir;
            if (pack.Creator == "Quavobex" && path.ToLower() == "hidden items")
            {
                //We don't want to show users the recovery folder - it's for our own debugging uses only
                continue;
            }
            if (DirectoryExists(newDir) && FilesinDirectory(newDir, "*" + ArkenLibraryUpgrade.ExtensionForType(contentType)).Count > 0)
            {
                return true;
            }
        }
        return false;
    }
    #endregion
    /// <summary>
    /// Converts request for a filepath, based on type
    /// </summary>
    /// <param name="pack"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public static string GetBasePathForType(string pack, string creator, Type t)
    {
        // Maps a content or meta type to its folder in the pack, matching exact types, so a
        // subclass of a listed type falls through. Unlisted types give '', whereas the string
        // overload falls back to the pack root. ReturnPackPath and most helpers take (creator,
        // pack), but the playlist, preset and palette helpers take (pack, creator).
        if(t.IsEquivalentTo(typeof(ArkenTileMeta)))
        {
            return FilePathLocation.ReturnPackPath(creator, pack) + "Media/";
        }
        if (t.IsEquivalentTo(typeof(ArkenSongMeta)))
        {
            return FilePathLocation.ReturnNewSongPath(creator, pack);
        }
        if (t.IsEquivalentTo(typeof(ArkenAmbientMeta)))
        {
            return FilePathLocation.ReturnAmbientPath(creator, pack);
        }
        if (t.IsEquivalentTo(typeof(ArkenSFXMeta)))
        {
            return FilePathLocation.ReturnNewSFXPath(creator, pack);
        }
        if (t.IsEquivalentTo(typeof(ArkenAudioMeta)))
        {
            return FilePathLocation.ReturnPackPath(creator, pack) + "Audio/";
        }
        if (t.IsEquivalentTo(typeof(ArkenPlaylist)) || t.IsEquivalentTo(typeof(ArkenPlaylistMeta)))
        {
            return FilePathLocation.ReturnPlaylistBasePath(pack, creator);
        }
        if (t.IsEquivalentTo(typeof(AmbiencePreset)) || t.IsEquivalentTo(typeof(ArkenAmbiencePresetMeta)))
        {
            return FilePathLocation.ReturnAmbiencePresetBasePath(pack, creator);
        }
        if (t.IsEquivalentTo(typeof(SFXPalette)) || t.IsEquivalentTo(typeof(ArkenSFXPaletteMeta)))
        {
            return FilePathLocation.ReturnSFXPaletteBasePath(pack, creator);
        }
        if (t.IsEquivalentTo(typeof(AmbienceMix)))
        {
            return FilePathLocation.ReturnMixerPath(creator, pack);
        }
        if(t.IsEquivalentTo(typeof(World)))
        {
            return FilePathLocation.ReturnWorldsPath(creator, pack);
        }
        if(t.IsEquivalentTo(typeof(ArkenNoteUpgradeMeta)))
        {
            return FilePathLocation.ReturnNotesPath(creator, pack);
        }
        return "";
    }

    /// <summary>
    /// Converts request for a file path, based on type in string form
    /// </summary>
    /// <param name="pack"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public static string GetBasePathForType(string pack, string creator, string t)
    {
        // Matches a lower-cased type name or label; '' and unknown names fall back to the pack
        // root. t must not be null. Here 'ambience' shares the SFX path, while the Type overload
        // sends ArkenAmbientMeta to ReturnAmbientPath. The map helper also takes (pack, creator).
        switch (t.ToLower())
        {
            case "":
                break;
            case "song":
                return FilePathLocation.ReturnNewSongPath(creator, pack);
            case "ambience":
            case "sfx":
                return FilePathLocation.ReturnNewSFXPath(creator, pack);
            case "arkenaudiometa":
                return FilePathLocation.ReturnPackPath(creator, pack) + "Audio/";
            case "arkenplaylist":
            case "playlist":
            case "arkenplaylistmeta":
                return FilePathLocation.ReturnPlaylistBasePath(pack, creator);
            case "ambiencepreset":
            case "ambience preset":
            case "arkenambiencepresetmeta":
                return FilePathLocation.ReturnAmbiencePresetBasePath(pack, creator);
            case "sfxpalette":
            case "sfx palette":
            case "arkensfxpalettemeta":
                return FilePathLocation.ReturnSFXPaletteBasePath(pack, creator);
            case "ambiencemix":
                return FilePathLocation.ReturnMixerPath(creator, pack);
            case "world":
                return FilePathLocation.ReturnWorldsPath(creator, pack);
            case "arkentilemeta":
                return FilePathLocation.ReturnPackPath(creator, pack) + "Media/";
            case "encyclopedia":
            case "encyclopedia media":
                return FilePathLocation.ReturnEncyclopediaMediaPath(creator, pack);
            case "note":
            case "arkennoteupgrademeta":
                return FilePathLocation.ReturnNotesPath(creator, pack);
            case "cartographer":
            case "map tile":
                return FilePathLocation.ReturnCartographerMediaPath(creator, pack);
            case "token":
                return FilePathLocation.ReturnEncyclopediaTokenPath(creator, pack);
            case "map":
            case "uvtt":
            case "arkenmapmeta":
                return FilePathLocation.ReturnMapBasePath(pack, creator);
        }
        return FilePathLocation.ReturnPackPath(creator, pack);
    }

    /// <summary>
    /// Folder the file browser opens in. It starts at the data folder and follows the last picked
    /// file. The open methods pass this, not their defaultLocation argument, as the start folder.
    /// </summary>
    public static string lastLocationOpened;

    /// <summary>
    /// Caller's callback for the pending file pick. Only one is held, so a new pick replaces one
    /// that has not been answered.
    /// </summary>
    static Action<string[]> fileMethod;

    /// <summary>
    /// Forwards the picked paths to the caller first, null included, and clears the callback. It
    /// then remembers the directory of the first path when that path contains a '.'; e.g.
    /// 'C:/Maps/a.png' moves the start folder to its Maps directory.
    /// </summary>
    private static void SetPreviousFileBrowserPath(string[] paths)
    {
        fileMethod(paths);
        fileMethod = null;
        if (paths == null)
        {
            return;
        }
        if (paths.Length < 1)
        {
            return;
        }
        if(paths[0].IndexOf('.') == -1)
        {
            return;
        }
        lastLocationOpened = Path.GetDirectoryName(paths[0]);
    }

    /// <summary>
    /// Single-file pick with the given filters; the answer comes back through
    /// SetPreviousFileBrowserPath.
    /// </summary>
    public static void OpenSingleFileBrowser(Action<string[]> method, string title, string defaultLocation, params ExtensionFilter[] extensions)
    {
        fileMethod = method;
        FileBrowser.Instance.OpenFilesAsync(SetPreviousFileBrowserPath, title, lastLocationOpened, "", false, extensions);
    }

    /// <summary>
    /// Multi-select pick with ExtensionFilter groups; answered through SetPreviousFileBrowserPath.
    /// </summary>
    public static void OpenMultiFileBrowser(Action<string[]> method, string title, string defaultLocation, params ExtensionFilter[] extensions)
    {
        fileMethod = method;
        FileBrowser.Instance.OpenFilesAsync(SetPreviousFileBrowserPath, title, lastLocationOpened, "", true, extensions);
    }

    /// <summary>
    /// Same multi-select pick, but with bare extension strings instead of filter groups.
    /// </summary>
    public static void OpenMultiFileBrowser(Action<string[]> method, string title, string defaultLocation, params string[] extensions)
    {
        fileMethod = method;
        FileBrowser.Instance.OpenFilesAsync(SetPreviousFileBrowserPath, title, lastLocationOpened, "", true, extensions);
    }

    /// <summary>
    /// Folder picks go straight to the caller and leave lastLocationOpened unchanged.
    /// </summary>
    public static void OpenFolderBrowser(Action<string[]> method)
    {
        FileBrowser.Instance.OpenFoldersAsync(method, true);
    }

    /// <summary>
    /// Synchronous save dialog. The default name is made filename-safe and AllowSyncCalls is
    /// switched on before the blocking SaveFile call, and the chosen path is returned as the
    /// library gives it.
    /// </summary>
    public static string OpenSaveFileBrowser(string defaultName, string extension)
    {
        defaultName = Utilities.AllowableFilenameString(defaultName);
        FileBrowser.Instance.AllowSyncCalls = true;
        return FileBrowser.Instance.SaveFile(defaultName, extension);
    }

    /// <summary>
    /// Common method for importing a single tile
    /// </summary>
    /// <param name="method"></param>
    /// <param name="windowTitle"></param>
    public static void SingleImageSelection(Action<string[]> method, string windowTitle)
    {
        // The three filters are offered in this order, and upper- and lower-case extensions are
        // listed because matching may be case-sensitive on some platforms.
        ExtensionFilter imageFilter = new ExtensionFilter("Supported Images (JPG or PNG)", new string[] { "jpg", "png", "JPG", "PNG", "JPEG", "jpeg" });
        ExtensionFilter jpgFilter = new ExtensionFilter("JPG", new string[] { "jpg", "JPEG", "jpeg" });
        ExtensionFilter pngFilter = new ExtensionFilter("png", new string[] { "PNG" });
        OpenSingleFileBrowser(method, windowTitle, "", imageFilter, jpgFilter, pngFilter);
    }

    static void AddSelectedFiles()
    {
        
    }

    #region OtherMethods
    /// <summary>
    /// Reads the display name by runtime type, unwrapping a ContentItem first. The first matching
    /// check wins, so ArkenTilePresetBase returns PresetName. Null and unlisted types give ''.
    /// </summary>
    public static string GetContentName(object content)
    {
        if(content is ContentItem)
        {
            return GetContentName((content as ContentItem).Content);
        }
        if(content is ArkenPlaylist)
        {
            return (content as ArkenPlaylist).Name;
        }
        if(content is ArkenBaseMeta)
        {
            return (content as ArkenBaseMeta).Name;
        }
        if (content is MusicTrackInfo)
        {
            return (content as MusicTrackInfo).Name;
        }
        if (content is AmbiencePreset)
        {
            return (content as AmbiencePreset).Name;
        }
        if (content is SFXPalette)
        {
            return (content as SFXPalette).Name;
        }
        if (content is AmbienceTrack)
        {
            return (content as AmbienceTrack).Name;
        }
        if (content is HotkeyManager.HotkeyProfile)
        {
            return (content as HotkeyManager.HotkeyProfile).Name;
        }
        if (content is AmbienceMix)
        {
            return (content as AmbienceMix).Name;
        }
        if (content is ScreenProfile)
        {
            return (content as ScreenProfile).Name;
        }
        if(content is ArkenTilePresetBase)
        {
            return (content as ArkenTilePresetBase).PresetName;
        }
        if(content is World)
        {
            return (content as World).Name;
        }
        if(content is ArkenNoteUpgrade)
        {
            return (content as ArkenNoteUpgrade).Name;
        }
        if(content is ArkenNoteField)
        {
            return (content as ArkenNoteField).Name;
        }
        if (content is ArkenTileUpgrade)
        {
            return (content as ArkenTileUpgrade).Name;
        }
        if(content is ArkenTile)
        {
            return (content as ArkenTile).Name;
        }
        if(content is ArkenMapUpgrade)
        {
            return (content as ArkenMapUpgrade).Name;
        }
        return "";
    }

    /// <summary>
    /// Writes the name back through each type's own setter; unlisted types are left unchanged.
    /// ArkenTileMeta is tested before ArkenBaseMeta, so when it matches all its variations are
    /// renamed too. ArkenAudio is renamed through SetSongName.
    /// </summary>
    public static void SetContentName(ref object content, string newName)
    {
        if (content is ArkenPlaylist)
        {
            ((ArkenPlaylist)content).Rename(newName);
        }
        else if(content is ArkenTileMeta)
        {
            ((ArkenTileMeta)content).SetName(newName);
            foreach(ArkenTilePresetBase variation in ((ArkenTileMeta)content).Variations)
            {
                variation.SetTileName(newName);
            }
        }
        else if (content is ArkenBaseMeta)
        {
            ((ArkenBaseMeta)content).SetName(newName);
        }
        else if (content is MusicTrackInfo)
        {
            ((MusicTrackInfo)content).SetName(newName);
        }
        else if (content is AmbiencePreset)
        {
            ((AmbiencePreset)content).SetName(newName);
        }
        else if (content is SFXPalette)
        {
            ((SFXPalette)content).SetName(newName);
        }
        else if (content is AmbienceTrack)
        {
            ((AmbienceTrack)content).SetName(newName);
        }
        else if (content is HotkeyManager.HotkeyProfile)
        {
            ((HotkeyManager.HotkeyProfile)content).SetName(newName);
        }
        else if (content is AmbienceMix)
        {
            ((AmbienceMix)content).SetName(newName);
        }
        else if (content is ScreenProfile)
        {
            ((ScreenProfile)content).SetName(newName);
        }
        else if(content is ArkenTilePresetBase)
        {
            ((ArkenTilePresetBase)content).SetTileName(newName);
        }
        else if (content is ArkenNoteUpgrade)
        {
            ((ArkenNoteUpgrade)content).SetName(newName);
        }
        else if (content is ArkenNoteField)
        {
            ((ArkenNoteField)content).SetName(newName);
        }
        else if(content is ArkenMapUpgrade)
        {
            ((ArkenMapUpgrade)content).SetName(newName);
        }
        else if(content is ArkenAudio)
        {
            ((ArkenAudio)content).SetSongName(newName);
        }
        else if(content is ArkenTileUpgrade)
        {
            ((ArkenTileUpgrade)content).SetName(newName);
        }
        else if(content is ArkenTile)
        {
            ((ArkenTile)content).SetName(newName);
        }
    }

    /// <summary>
    /// Returns the pack name by runtime type, or '' for anything unlisted. SaveFile and LoadFile
    /// treat a non-empty result as pack content that needs the Saved/ redirect.
    /// </summary>
    public static string GetContentPack(object content)
    {
        if (content is ContentItem)
        {
            return GetContentPack((content as ContentItem).Content);
        }
        if (content is ArkenPlaylist)
        {
            return (content as ArkenPlaylist).Pack;
        }
        if (content is ArkenBaseMeta)
        {
            return (content as ArkenBaseMeta).Pack;
        }
        if (content is MusicTrackInfo)
        {
            return (content as MusicTrackInfo).Pack;
        }
        if (content is AmbiencePreset)
        {
            return (content as AmbiencePreset).Pack;
        }
        if (content is SFXPalette)
        {
            return (content as SFXPalette).Pack;
        }
        if (content is AmbienceTrack)
        {
            return (content as AmbienceTrack).Pack;
        }
        if (content is ArkenTilePresetBase)
        {
            return (content as ArkenTilePresetBase).TilePack;
        }
        if (content is ArkenNoteUpgrade)
        {
            return (content as ArkenNoteUpgrade).Pack;
        }
        if (content is ArkenTileUpgrade)
        {
            return (content as ArkenTileUpgrade).Pack;
        }
        if (content is ArkenTile)
        {
            return (content as ArkenTile).Pack;
        }
        if (content is ArkenMapUpgrade)
        {
            return (content as ArkenMapUpgrade).Pack;
        }
        return "";
    }

    /// <summary>
    /// Creator counterpart of GetContentPack, with the same type order; maps use PackCreator and
    /// tile presets TileCreator. The result is paired with the pack name to build ReturnPackPath.
    /// </summary>
    public static string GetContentCreator(object content)
    {
        if (content is ContentItem)
        {
            return GetContentCreator((content as ContentItem).Content);
        }
        if (content is ArkenPlaylist)
        {
            return (content as ArkenPlaylist).Creator;
        }
        if (content is ArkenBaseMeta)
        {
            return (content as ArkenBaseMeta).Creator;
        }
        if (content is MusicTrackInfo)
        {
            return (content as MusicTrackInfo).Creator;
        }
        if (content is AmbiencePreset)
        {
            return (content as AmbiencePreset).Creator;
        }
        if (content is SFXPalette)
        {
            return (content as SFXPalette).Creator;
        }
        if (content is AmbienceTrack)
        {
            return (content as AmbienceTrack).Creator;
        }
        if (content is ArkenTilePresetBase)
        {
            return (content as ArkenTilePresetBase).TileCreator;
        }
        if (content is ArkenNoteUpgrade)
        {
            return (content as ArkenNoteUpgrade).Creator;
        }
        if (content is ArkenTileUpgrade)
        {
            return (content as ArkenTileUpgrade).Creator;
        }
        if (content is ArkenTile)
        {
            return (content as ArkenTile).Creator;
        }
        if (content is ArkenMapUpgrade)
        {
            return (content as ArkenMapUpgrade).PackCreator;
        }
        return "";
    }

    /// <summary>
    /// Uses the type's full name from ToString, so a nested type appears as 'Outer+Inner', which is
    /// how the hotkey entries below are written.
    /// </summary>
    public static string TypeNiceName(object content)
    {
        if(content == null)
        {
            return "";
        }
        return TypeNiceName(content.GetType().ToString());
    }

    /// <summary>
    /// Case-insensitive lookup from type or label names to display labels; unknown input comes back
    /// unchanged. The input must not be null.
    /// </summary>
    public static string TypeNiceName(string content)
    {
        switch (content.ToLower())
        {
            case "arkenplaylist":
            case "arkenplaylistmeta":
                return "Music Playlist";
            case "ambiencepreset":
            case "arkenambiencepresetmeta":
                return "Ambience Preset";
            case "sfxpalette":
            case "arkensfxpalettemeta":
                return "SFX Palette";
            case "arkensfxmeta":
            case "sfx":
                return "Sound Effect";
            case "arkensongmeta":
            case "song":
                return "Song";
            case "arkenmapupgrade":
                return "Map";
            case "arkenaudiometa":
                return "Audio";
            case "musictrackinfo":
                return "Audio - Song";
            case "hotkeymanager+hotkeyprofile":
                return "Hotkey Profile";
            case "hotkeymanager+hotkey":
                return "Hotkey";
            case "ambiencemix":
                return "Ambience Mix";
            case "screenprofile":
                return "Screen Profile";
            case "arkenwindow":
                return "UI Window";
            case "arkenmapmeta":
            case "map":
                return "Map";
            case "arkentilepresetbase":
            case "arkentilepresetgroup":
            case "arkentilepresetrepeatable":
            case "arkentilepresettileable":
            case "arkentilepresetvideo":
                return "Map Tile";
            case "arkentilemeta":
                return "Visual media";
            case "world":
                return "World";
            case "arkennoteupgrademeta":
            case "arkennoteupgrade":
                return "Note";
            case "arkennotefieldtext":
                return "Note Text Field";
            case "arkennotefieldcategory":
                return "Note Category Field";
            case "arkennotefieldhline":
                return "Note Horizontal Line";
            case "arkennotefieldvision":
                return "Note Vision Field";
            case "arkennotefieldstatcollection":
                return "Note Stat Block";
            case "imagefileimportbutton":
                return "Imported Image";
            case "audiofileimportbutton":
                return "Imported Audio";
            case "mapfileimportbutton":
                return "Imported Map";
            case "mapbookmark":
                return "Map Bookmark";
            case "cartographerpanelclickanddrag":
                return "Cartographer Panel";
            case "arkenfoldericonbutton":
                return "Folder";
            case "arkenbarbutton":
                return "Arkenbar item";
        }
        return content;
    }

    /// <summary>
    /// Returns a list of compatabilities for a given content type
    /// </summary>
    /// <param name="contentType"></param>
    /// <returns></returns>
    public static string UseableWith(string contentType)
    {
        // Every type except note fields lists Arkenbar. The switch compares case-sensitively
        // against a mix of type and display names, so 'Song' adds the playlist and queue lines
        // while 'song' adds nothing more.
        string returnString = "Can be dropped on:";
        if (!contentType.ToLower().Contains("arkennotefield"))
        {
            returnString += "\nArkenbar";
        }
        switch(contentType)
        {
            case "AmbiencePreset":
                returnString += "\nAmbience Mix";
                break;
            case "Sound Effect":
                returnString += "\nAmbience Preset";
                returnString += "\nSFX Palette";
                break;
            case "Song":
            case "MusicTrackInfo":
                returnString += "\nMusic Playlist";
                returnString += "\nMusic Queue";
                break;
            case "Folder":
                returnString += "\nContent Library Shortcuts";
                break;
        }
        return returnString;
    }

    /// <summary>
    /// Collects the selection as ContentItems and opens the tags panel on the popup canvas. If any
    /// selected entry has no ContentItem, the whole action stops, even after earlier items were
    /// gathered.
    /// </summary>
    private static void ChangeTags()
    {
        List<ContentItem> metas = new List<ContentItem>();
        Debug.Log("No of selected content: " + FileSelection.SelectedContent.Count);
        foreach (MultiSelectable content in FileSelection.SelectedContent)
        {
            ContentItem item = null;
            item = content.GetContentItemOfSelectedContent;
            if(item == null)
            {
                //CreatorFolder, which can contain no editable data
                return;
            }
            metas.Add(item);
        }
        Debug.Log("No of metas: " + metas.Count);
        // The prefab is loaded from Resources by path on each call, and the panel receives the
        // collected items to edit.
        GameObject properties = Instantiate(Resources.Load("Prefabs/UI/TagsPanel"), CanvasManager.PopupCanvas) as GameObject;
        properties.GetComponent<ContentTagsPanel>().Initialize(metas);
    }
    /// <summary>
    /// Applies one tag string to every selected ArkenBaseMeta and saves each; null means the prompt
    /// was cancelled. The selection is read when this runs.
    /// </summary>
    private static void ConfirmChangeTags(string tags)
    {
        if(tags == null)
        {
            return;
        }
        foreach(MultiSelectable selection in FileSelection.SelectedContent)
        {
            ArkenBaseMeta content = null;
            ContentItem item = selection.GetContentItemOfSelectedContent;
            if(item.Content is ArkenBaseMeta)
            {
                content = item.As<ArkenBaseMeta>();
                if (content == null)
                {
                    continue;
                }
                content.SetTags(tags);
                SaveFile(item);
            }
        }
    }

    /// <summary>
    /// Pre-fills the prompt with the genre when every selected meta shares it, and leaves it blank
    /// on any difference. 'Horror', 'Horror' pre-fills 'Horror'; 'Horror', 'Jazz' pre-fills ''.
    /// </summary>
    private static void ChangeGenre()
    {
        string genre = "";
        bool useGenre = true;
        foreach (MultiSelectable content in FileSelection.SelectedContent)
        {
            ArkenBaseMeta metaContent = null;
            ContentItem item = content.GetContentItemOfSelectedContent;
            if (item.Content is ArkenBaseMeta)
            {
                metaContent = item.As<ArkenBaseMeta>();
                if (metaContent == null)
                {
                    continue;
                }
                string _genre = metaContent.Genre;
                // The comparison only starts once genre is non-empty, so empty genres before the
                // first real one do not break the match: '', 'Horror' pre-fills 'Horror'.
                if (_genre != genre && genre != "")
                {
                    useGenre = false;
                    break;
                }
                genre = _genre;
            }
        }
        PromptManager.InputPrompt("Enter the new genre", ConfirmChangeGenre, useGenre ? genre : "");
    }
    /// <summary>
    /// Null is a cancelled prompt, while an empty string is saved as an empty genre on every
    /// selected meta. Each save goes through SaveFile, so pack content lands in Saved/.
    /// </summary>
    private static void ConfirmChangeGenre(string genre)
    {
        if (genre == null)
        {
            return;
        }
        foreach (MultiSelectable selection in FileSelection.SelectedContent)
        {
            ArkenBaseMeta content = null;
            ContentItem item = selection.GetContentItemOfSelectedContent;
            if (item.Content is ArkenBaseMeta)
            {
                content = item.As<ArkenBaseMeta>();
                if (content == null)
                {
                    continue;
                }
                content.SetGenre(genre);
                SaveFile(item);
            }
        }
    }

    /// <summary>
    /// Same shared-value rule as ChangeGenre, applied to SubGenre.
    /// </summary>
    private static void ChangeSubGenre()
    {
        string subgenre = "";
        bool useSubGenre = true;
        foreach (MultiSelectable content in FileSelection.SelectedContent)
        {
            ArkenBaseMeta metaContent = null;
            ContentItem item = content.GetContentItemOfSelectedContent;
            if (item.Content is ArkenBaseMeta)
            {
                metaContent = item.As<ArkenBaseMeta>();
                if (metaContent == null)
                {
                    continue;
                }
                string _subgenre = metaContent.SubGenre;
                if (_subgenre != subgenre && subgenre != "")
                {
                    useSubGenre = false;
                    break;
                }
                subgenre = _subgenre;
            }
        }
        PromptManager.InputPrompt("Enter the new subgenre", ConfirmChangeSubGenre, useSubGenre ? subgenre : "");
    }
    /// <summary>
    /// Same as ConfirmChangeGenre, for SubGenre: null cancels, and each changed meta is saved
    /// through SaveFile.
    /// </summary>
    private static void ConfirmChangeSubGenre(string subgenre)
    {
        if (subgenre == null)
        {
            return;
        }
        foreach (MultiSelectable selection in FileSelection.SelectedContent)
        {
            ArkenBaseMeta content = null;
            ContentItem item = selection.GetContentItemOfSelectedContent;
            if (item.Content is ArkenBaseMeta)
            {
                content = item.As<ArkenBaseMeta>();
                if (content == null)
                {
                    continue;
                }
                content.SetSubGenre(subgenre);
                SaveFile(item);
            }
        }
    }
    #endregion
}
