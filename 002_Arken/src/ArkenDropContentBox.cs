/*
 * A drop target for dragged content items. While a drag is in progress it tints itself green or
 * red, depending on whether the dragged item's type is allowed, and it links an accepted item when
 * that item is dropped. It listens to DraggedContent's static drag start and drag end events only
 * while enabled. UpdateContentType works out an item's type, either from the loaded Content object
 * or, when that is null, from markers in its file path. Each accepted drop raises
 * OnContentItemSet, and SetItemDetails refreshes the label after every change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
    
public class ArkenDropContentBox : MonoBehaviour {
    public string nonInteractiveText;
    public bool interactive = true;
    public bool oneItemOnly = true;
    /// <summary>
    /// Holds lowercased nice type names. An empty list accepts any type on drop, but while
    /// dragging, ArkenBarButton items are still tinted as rejected.
    /// </summary>
    public List<string>allowedContent;
    public event ContentItemEvent OnContentItemSet;
    public event ContentItemListEvent OnMultipleContentSet;
    public ArkenUIImage dropBoxImg;
    public ArkenText myText;
    public string dragContentHereText;
    ContentItem linkedItem;

    public bool passContentThrough;

    void OnEnable() {
        DraggedContent.OnContentDragStarted += TestStartDrag;
        DraggedContent.OnContentDragEnded += DragContentEnded;

        // Catches a drag that began before this box was enabled.
        if (DraggedContent.dragging && DraggedContent.instance != null) {
            TestStartDrag(DraggedContent.instance.FirstItem);
        }

        SetItemDetails();
        DragContentEnded();
    }

    void OnDisable() {
        DraggedContent.OnContentDragStarted -= TestStartDrag;
        DraggedContent.OnContentDragEnded -= DragContentEnded;
    }

    public void SetContentExternal(ContentItem item) {
        linkedItem = item;
        SetItemDetails();
    }

    public void ClearLinkedContent()
    {
        DropContent(null);
    }

    /// <summary>
    /// The label follows a fixed priority: the non-interactive text first, then the linked item's
    /// name, then the drag prompt.
    /// </summary>
    public void SetItemDetails() {
        if (!interactive) {
            myText.Text = nonInteractiveText;
            return;
        }

        if (linkedItem != null) {
            myText.Text = FilesManager.GetContentName(linkedItem);
            return;
        }

        myText.Text = dragContentHereText;
    }

    void TestStartDrag(ContentItem content) {
        if (!interactive) {
            return;
        }

        bool pickUp = false;
        // ArkenBarButton is tested first and is never tinted as accepted, whatever allowedContent
        // holds.
        Type UpdatedType = UpdateContentType(content);
        if (UpdatedType == typeof(ArkenBarButton)) {
            pickUp = false;
        } else if (allowedContent.Contains("NoteField")) {
            if (UpdatedType.ToString().Contains("ArkenNoteField")) {
                pickUp = true;
            }
        } else if (allowedContent.Contains(FilesManager.TypeNiceName(UpdatedType.ToString()).ToLower()) || allowedContent.Count == 0) {
            pickUp = true;
        }
        
        dropBoxImg.color = pickUp ? UISettings.ArkenGreen : UISettings.ArkenRed;
        myText.color = pickUp ? UISettings.ArkenGreen : UISettings.ArkenRed;

        if (!pickUp && allowedContent.Count > 0) {
            myText.Text = "Invalid type (" + FilesManager.TypeNiceName(UpdatedType.ToString().ToLower()) + ")";
        }
    }

    /// <summary>
    /// When Content is null, the path markers are tested in order and the first match wins; for
    /// example, "FOLDER|x" gives ArkenFolderIconButton, and a path that matches nothing gives
    /// ContentItem. Audio metadata is narrowed to song or SFX by which creator and pack folder its
    /// full path lies in; otherwise the runtime type is returned.
    /// </summary>
    Type UpdateContentType(ContentItem content) {
        if (content.Content == null) {
            if (content.FilePath.StartsWith("WINDOW|")) {
                 return typeof(ArkenWindow);
            } else if (content.FilePath.Contains("://")) {
                 return typeof(Website);
            } else if (content.FilePath.Contains("|B|")) {
                 return typeof(MapBookmark);
            } else if (content.FilePath.StartsWith("Menu -"))  {
                return typeof(CartographerPanelClickAndDrag);
            } else if (content.FilePath.StartsWith("FOLDER|")) {
                return typeof(ArkenFolderIconButton);
            } else if (content.FilePath.StartsWith("HKEY|")) {
                return typeof(HotkeyManager.Hotkey);
            } else if (content.FilePath.StartsWith("ARKENBAR|")) {
                return typeof(ArkenBarButton);
            }
            return typeof(ContentItem);
        }

        if (content.Content.GetType() == typeof(ArkenAudioMeta)) {
            if (content.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(content.As<ArkenAudioMeta>().Creator, content.As<ArkenAudioMeta>().Pack))) {
                return typeof(ArkenSongMeta);
            } else if (content.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(content.As<ArkenAudioMeta>().Creator, content.As<ArkenAudioMeta>().Pack))) {
                return typeof(ArkenSFXMeta);
            }
        }

        return content.Content.GetType();
    }

    void DragContentEnded() {
        dropBoxImg.color = UISettings.UILightColor;
        myText.color = UISettings.UILightColor;
        SetItemDetails();
    }

    public void SetInteractive(bool val) {
        interactive = val;
        SetItemDetails();
    }
    IEnumerator TooMuchContentPrompt() {
        myText.Text = "Only one content item supported in this box";
        yield return new WaitForSeconds(1);
        SetItemDetails();
    }

    /// <summary>
    /// A null or empty list clears the link and raises OnContentItemSet with null. While the box is
    /// not interactive nothing happens at all, including clearing through ClearLinkedContent.
    /// </summary>
    public void DropContent(List<ContentItem> items) {
        if (!interactive) {
            return;
        }

        Debug.Log("Content dropped in box");
        bool isEmpty = false;
        if (items == null) {
            isEmpty = true;
        } else if (items.Count == 0) {
            isEmpty = true;
        }
        if (isEmpty) {
            linkedItem = null;
            if (OnContentItemSet != null) {
                OnContentItemSet(null);
            }
            SetItemDetails();
            DragContentEnded();
            return;
        }
        
        // Stopping the running coroutine first restarts the timer, so the warning stays up for a
        // full second after the latest rejected drop.
        if (oneItemOnly && items.Count > 1) {
            StopAllCoroutines();
            StartCoroutine(TooMuchContentPrompt());
            return;
        }
        // Only the first item's type is checked, and that result applies to every item in the
        // list.
        Type type = UpdateContentType(items[0]);
        
        foreach (ContentItem c in items) {
            if (allowedContent.Contains(FilesManager.TypeNiceName(type.ToString()).ToLower()) || allowedContent.Count == 0) {
                // With passContentThrough set, items are reported without being kept. Otherwise
                // the last accepted item stays linked.
                if (!passContentThrough) {
                    linkedItem = c;
                }
                if (OnContentItemSet != null) { OnContentItemSet(c); }
                SetItemDetails();
                DragContentEnded();
            }
        }
    }
}
