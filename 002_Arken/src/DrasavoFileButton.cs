/*
 * Builds a list-row button for one file. Initialize normalizes the path, loads the file's content
 * and checks it against a list of allowed types, then shows the content's name and icon; the row
 * destroys itself when the content is missing or of the wrong type. The row subscribes to
 * FilesManager's delete and rename events: on delete it destroys itself, on rename it re-runs
 * Initialize with the new path, and OnDestroy drops both subscriptions. Clicks reach callers
 * through three string events that carry the file path: single click comes through the
 * DrasavoButton listener, double and middle click through the pointer handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;


public class DrasavoFileButton : MonoBehaviour, IPointerUpHandler, IDragHandler, IPointerClickHandler
{
    //The main text
    private TextButton myText;
    public DrasavoUIRawImage myImg;
    private ContentItem myContent;

    //The core type of this element
    private Type coreType;
    /// <summary>
    /// Kept so a rename can re-run Initialize with the same type list; its first entry is also
    /// stored as coreType.
    /// </summary>
    private List<Type> allAllowedTypes;

    //The file path of this element
    private string filePath;

    //Bool holds if this element is allowed to be moved or unget it's context menu options for deleting/renaming/etc.
    private bool moveable;

    //Events that get fired when selecting this element
    public event StringEvent OnFileSingleClick;
    public event StringEvent OnFileDoubleClicked;
    public event StringEvent OnFileMiddleClicked;

    //Initialze function for this element
    //Contains filepath, list of allowed content types and bool on if this element can be moved or renamed
    public bool Initialize(string path, List<Type> types, bool canMove = true)
    {
        // The stored path uses one separator form; TestDelete and TestRename compare incoming
        // paths against it by exact string equality.
        filePath = path.Replace('\\', '/');
        moveable = canMove;
        myText = GetComponent<TextButton>();
        ((TextMeshProUGUI)myText.targetGraphic).alignment = TMPro.TextAlignmentOptions.Left;
        //Attempt to load the content.  If LoadContent returns true set the function that gets fired when the button is clicked
        if (LoadContent(path, types))
        {
            // Removing before adding keeps a single Selected listener when Initialize runs again
            // after a rename.
            GetComponent<DrasavoButton>().onClick.RemoveListener(Selected);
            GetComponent<DrasavoButton>().onClick.AddListener(Selected);
        }
        else
            return false;

        //Set the core type value
        if (types.Count > 0)
            coreType = types[0];
        allAllowedTypes = types;

        //Set the image texture
        if (myContent != null)
            myImg.texture = TextureReference.instance.GetContentIcon(FilesManager.TypeNiceName(myContent.Content));

        // TestRename unsubscribes both handlers before it calls Initialize again, so a rename does
        // not add a second pair.
        FilesManager.OnFileDeleted += TestDelete;
        FilesManager.OnFileRenamed += TestRename;

        return true;
    }

    private void TestDelete(string file)
    {
        // Unity's object test is false once this component has been destroyed, so a handler still
        // attached after destruction does nothing.
        if (!this) return;
        if (file == filePath) Destroy(gameObject);
    }

    private void TestRename(string from, string to)
    {
        if (from == filePath)
        {
            FilesManager.OnFileDeleted -= TestDelete;
            FilesManager.OnFileRenamed -= TestRename;

            // Re-initializing reloads the content at the new path, updates the label and icon, and
            // subscribes both handlers again; if loading fails the row is destroyed.
            Initialize(to, allAllowedTypes, moveable);
        }
    }

    public void SetSingleClickFunction(Action<string> action)
    {
        // A null action leaves the current handler in place; a non-null one replaces every earlier
        // subscriber rather than adding to them.
        if (action != null)
            OnFileSingleClick = action.Invoke;
    }

    public void SetDoubleClickFunction(Action<string> action)
    {
        if (action != null)
            OnFileDoubleClicked = action.Invoke;
    }

    public void SetMiddleClickFunction(Action<string> action)
    {
        if (action != null)
            OnFileMiddleClicked = action.Invoke;
    }

    /// <summary>
    /// Set on the first IOException and never cleared, so this instance retries a load once and
    /// rethrows any later IOException.
    /// </summary>
    private bool ioException;

    private bool LoadContent(string path, List<Type> types)
    {
        //Get the inner content
        object content = null;
        try
        {
            ContentItem cItem = DrasavoLibraryUpgrade.GetContentForFilepath(path);

            if (cItem == null)
            {
                DestroyImmediate(gameObject);
                return false;
            }

            content = cItem.Content;
            myContent = cItem;
        }
        catch (IOException e)
        {
            Debug.Log("IO EXCEPTION ERROR!");
            if(!ioException)
            {
                ioException = true;
                // The retry runs after 0.1 s, but true is returned now, so Initialize carries on
                // with myContent unset and no label or icon; InitializeRefresh sets the icon if
                // the retry loads.
                StartCoroutine(InitializeRefresh(path, types));
                return true;
            }
            else
            {
                throw e;
            }
        }
        catch (Exception e)
        {
            Debug.Log("ERROR: " + e.Message);
            Debug.Log("Stack trace: " + e.StackTrace);
            throw e;
        }
      

        if (content == null)
        {
            Debug.Log("File info: " + FilesManager.LoadFile(path, false).GetType());
            Debug.Log("Content is null: " + path);
            DestroyImmediate(gameObject);
            return false;
        }

        bool typeFound = false;

        foreach (var allowedType in types)
        {
            // A match is either the content's own type or, when the content is itself a
            // ContentItem, the type of the object it wraps; an empty types list matches nothing.
            if (content.GetType().IsEquivalentTo(allowedType))
            {
                typeFound = true;
                break;
            }

            if (content is ContentItem item && item.Content.GetType().IsEquivalentTo(allowedType))
            {
                typeFound = true;
                break;
            }
        }

        if (typeFound)
        {
            myText.Text = FilesManager.GetContentName(content);
        }
        else
        {
            // A type mismatch asks FilesManager to delete the file at this path before the row
            // destroys itself.
            FilesManager.DeleteFile(path);
            Debug.Log("Content is wrong type:");
            Debug.Log("Type count: " + types.Count);
            Debug.Log("Content details: " + path + " - " + content.GetType() + " -- Expected type: " + (types.Count > 0 ? types[0].ToString() : ""));
            DestroyImmediate(gameObject);
            return false;
        }

        return true;
    }

    IEnumerator InitializeRefresh(string path, List<Type> types)
    {
        yield return new WaitForSeconds(0.1f);
        if (LoadContent(path, types) && myContent != null)
            myImg.texture = TextureReference.instance.GetContentIcon(FilesManager.TypeNiceName(myContent.Content));
    }

    public void Selected()
    {
        if (OnFileSingleClick != null)
            OnFileSingleClick(filePath);
    }

    public bool Official
    {
        get
        {
            return !moveable;
        }
    }

    public string GetFolderPath
    {
        get
        {
            // For "Maps/Town/inn.map" this returns "Maps/Town/"; the Replace covers platforms
            // where GetDirectoryName returns backslashes.
            return Path.GetDirectoryName(filePath).Replace('\\', '/') + "/";
        }
    }
    public string GetFilePath
    {
        get
        {
            return filePath;
        }
    }
    public string GetFileName
    {
        get
        {
            return Path.GetFileName(filePath);
        }
    }

    public Type AllowedType
    {
        get
        {
            return coreType;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Destroy(GetComponent<LayoutElement>());
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
            UIUtilities.CreateDraggable();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Middle)
        {
            if (OnFileMiddleClicked != null)
                OnFileMiddleClicked(filePath);
        }
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Only left clicks that InputManager flags as double clicks fire this event; single
            // left clicks arrive through the Selected listener instead.
            if (((InputManager.doubleLeftClicked)))
                if (OnFileDoubleClicked != null)
                    OnFileDoubleClicked(filePath);
        }
    }

    void OnDestroy()
    {
        // FilesManager's events are static, so without these lines they would keep calling the
        // handlers of a destroyed row.
        FilesManager.OnFileDeleted -= TestDelete;
        FilesManager.OnFileRenamed -= TestRename;
    }
}
