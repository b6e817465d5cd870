/*
 * Drives one note editor window: it shows a note's name, hover text, alias text, lock state,
 * background and field tree, and lets the user add, move, paste, remove and link fields.
 * Initialize binds a ContentItem to selectedNote. Most edits then follow one path:
 * TriggerUndoPoint hands the current note to noteActionManager, the note model is changed, the
 * file is saved through FilesManager, and RefreshWindow rebuilds the field UI under contentHolder
 * from scratch. Right-click menus carry string commands that ProcessRightClick dispatches;
 * commands needing a name go through an input prompt whose callback reads the shared catToAddTo
 * and orderToAdd fields set beforehand. Static file events keep selectedNote in step with moves,
 * renames and deletes, and OnDestroy unsubscribes them all.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Deriving from UIBehaviour gives the OnRectTransformDimensionsChange callback used below, and
/// IPointerDownHandler routes presses on this window's raycast area to OnPointerDown.
/// </summary>
public class StandaloneNoteWindow : UIBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Parent of the generated field UI and of the drop indicator; RefreshWindow clears it through
    /// UIUtilities.ClearButtons, passing the indicator's object name, and
    /// OnRectTransformDimensionsChange sizes its LayoutElement.
    /// </summary>
    public Transform contentHolder;

    /// <summary>
    /// Viewport rect of the note; its height sets contentHolder's minimum height, and
    /// JumpToNoteFieldCoroutine maps a field's position through it to a scroll value.
    /// </summary>
    public RectTransform noteScroll;

    /// <summary>
    /// Shown by Initialize once a note is bound.
    /// </summary>
    public GameObject noteHardcoded;

    /// <summary>
    /// Title control; RefreshWindow blanks its text when no note is selected.
    /// </summary>
    public TextButton noteNameText;

    public DrasavoText noteHoverText;

    public DrasavoText noteAliasText;

    /// <summary>
    /// UpdateNoteBackgroundImage sets this layer's color to zero alpha whenever the scrollable
    /// layer holds a tiled image.
    /// </summary>
    public DrasavoUIImage noteFieldBGStatic; //used when not tiled

    /// <summary>
    /// Made transparent by UpdateNoteBackgroundImage when the note has no image or a non-tiled one.
    /// </summary>
    public DrasavoUIImage noteFieldBGScrollable; //used when tiled

    /// <summary>
    /// HideContentDropIndicator puts it back under contentHolder and hides it on each left-click
    /// release.
    /// </summary>
    public RectTransform contentDropIndicator; //should be the same as content holder until any content is dragged out of its position in the list
    /// <summary>
    /// Drop target of a pending field drag, written by SetNoteFieldDropLocation and read by
    /// ConfirmNoteFieldDropLocation; dropUnder true means insert after the target rather than
    /// before it.
    /// </summary>
    private DrasavoNoteFieldUIBase dropField;
    private bool dropUnder;

    /// <summary>
    /// Toggle button whose state and sprite SetNoteLockedButtonState keeps in step with noteLocked.
    /// </summary>
    public DrasavoButton noteLockBtn;
    public Sprite lockedSprite;
    public Sprite unlockedSprite;

    /// <summary>
    /// These three controls are disabled or hidden while the note is locked, in both Initialize and
    /// ToggleNoteLock.
    /// </summary>
    public DrasavoButton highlightTextBtn;
    public DrasavoButton aliasButton;
    public GameObject noteFormatBar;

    /// <summary>
    /// Insert position handed to every Add*Field call; above/below commands set it, and
    /// RefreshWindow resets it to -1 after each add so the next add passes -1 unless it sets its
    /// own.
    /// </summary>
    private int orderToAdd = -1;

    /// <summary>
    /// The note being edited, or null when none is bound or it was deleted; most handlers return
    /// early on null.
    /// </summary>
    private ContentItem selectedNote;
    /// <summary>
    /// Undo/redo queue for this window; Initialize clears it, so history never carries over from
    /// one bound note to the next.
    /// </summary>
    private NoteActionManager noteActionManager;
    /// <summary>
    /// Non-null only while an alias panel opened from this window is up, which stops ChangeAliases
    /// from opening a second one.
    /// </summary>
    private NoteAliasPanel aliasPanel;
    /// <summary>
    /// Cached copy of the note's Locked flag, refreshed in Initialize and ToggleNoteLock;
    /// OnPointerDown and ProcessRightClick read this cache, while the Locked property reads the
    /// model.
    /// </summary>
    private bool noteLocked;

    /// <summary>
    /// Category that the next add targets, set by SetCategory; RefreshWindow resets it to null, so
    /// a name prompt answered after some other refresh finds it null and NullNoteCheck drops the
    /// add.
    /// </summary>
    private DrasavoNoteFieldCategory catToAddTo;

    /// <summary>
    /// Template note built by CreateNotePreset and finished and saved by ConfirmNotePreset once a
    /// name is entered.
    /// </summary>
    private DrasavoNoteUpgrade intendedPreset; //Note preset / "stamp"

    /// <summary>
    /// Subscribes to static events that outlive this component, so each subscription here has a
    /// matching removal in OnDestroy.
    /// </summary>
    protected override void Awake()
    {
        FilesManager.OnFileMoved += FileMoved;
        FilesManager.OnFileRenamed += FileRenamed;
        FilesManager.OnFileDeleted += FileDeleted;

        InputManager.OnLeftClickRelease += HideContentDropIndicator;

        // Initialize repeats this guard, so whichever of the two runs first creates the manager.
        if (noteActionManager == null) 
        {  
            noteActionManager = new NoteActionManager();
        }
        base.Awake();
    }

    /// <summary>
    /// Binds a note and rebuilds the whole window for it; FileMoved and FileRenamed call this again
    /// with the content loaded from the new path, which also discards the undo history.
    /// </summary>
    public void Initialize(ContentItem note) 
    {
        if (noteActionManager == null) 
        { 
            noteActionManager = new NoteActionManager();
        }
        // Snapshots queued for the previous note would restore the wrong content, so the queue is
        // emptied before the new note is bound.
        noteActionManager.ClearQueue();
        selectedNote = note;
        noteNameText.Text = note.As<DrasavoNoteUpgrade>().Name;
        noteNameText.gameObject.SetActive(true);
        // The lock flag is cached before the button and the three editing controls are set from
        // it; ToggleNoteLock repeats the same sequence after flipping the flag.
        noteLocked = note.As<DrasavoNoteUpgrade>().Locked;
        SetNoteLockedButtonState();
        highlightTextBtn.interactable = !noteLocked;
        aliasButton.interactable = !noteLocked;
        noteFormatBar.SetActive(!noteLocked);

        //Set the hover text
        if (note.As<DrasavoNoteUpgrade>().TooltipSummary != null) noteHoverText.Text = note.As<DrasavoNoteUpgrade>().TooltipSummary;

        //Set the alias text
        noteAliasText.Text = selectedNote.As<DrasavoNoteUpgrade>().AliasString;

        // The note's field values are updated before RefreshWindow builds the field UI from them.
        note.As<DrasavoNoteUpgrade>().UpdateNoteFieldValues();
        UpdateNoteBackgroundImage();
        noteHardcoded.SetActive(true);

        RefreshWindow();

        
    }

    /// <summary>
    /// Pushes noteLocked into the lock button: toggle state, a refresh of the button, then the
    /// sprite; the cast requires the button's targetGraphic to be an Image.
    /// </summary>
    private void SetNoteLockedButtonState() 
    {
        noteLockBtn.toggledOn = noteLocked;
        noteLockBtn.RefreshButton();
        ((Image)noteLockBtn.targetGraphic).sprite = noteLocked ? lockedSprite : unlockedSprite;
    }

    #region Content drop indicator functions
    /// <summary>
    /// Read-only access so other UI can position the drop indicator during a drag.
    /// </summary>
    public RectTransform ContentDropIndicator 
    {
        get
        {
            return contentDropIndicator;
        }
    }

    /// <summary>
    /// Runs on every left-click release whether or not a drag happened, so the indicator always
    /// ends up hidden and back under contentHolder after a drop.
    /// </summary>
    private void HideContentDropIndicator() 
    {
        if (contentDropIndicator != null)
        {
            contentDropIndicator.transform.parent = contentHolder;
            contentDropIndicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stores where a dragged field would land; each call overwrites the previous target, so the
    /// last call before the drop wins.
    /// </summary>
    public void SetNoteFieldDropLocation(DrasavoNoteFieldUIBase field, bool under) 
    {
        dropField = field;
        dropUnder = under;
    }

    /// <summary>
    /// Moves a dragged field next to dropField: checks for a target, rejects cycles for categories,
    /// works out the insert order, removes the field from the note, inserts it into the target's
    /// parent category, opens that category and rebuilds; returns false with a short prompt when
    /// the move is refused.
    /// </summary>
    public bool ConfirmNoteFieldDropLocation(ContentItem droppedField) 
    {
        Debug.Log("Dropping field! " + droppedField);
        Debug.Log("Drop field location: " + dropField);
        if (dropField == null)
        {
            PromptManager.TempPrompt("Could not move note field", 1.5f);
            return false;
        }

        // For a target at order 3, dropping under gives 4 and dropping over gives 3, so the field
        // lands right after or right before the target.
        int dropOrder = dropUnder ? dropField.Order + 1 : dropField.Order;
        Debug.Log("Order: " + dropOrder);

        //Filter for valid category additions
        if (droppedField.Content is DrasavoNoteFieldCategory)
        {
            // The dropped category becomes a sibling of dropField, so it joins dropField's parent;
            // that parent must be neither the category itself nor any category nested inside it.
            if (!ValidCategoryCheck(droppedField.As<DrasavoNoteFieldCategory>(), dropField.ParentCategory))
            {
                PromptManager.TempPrompt("You can't move a category into one of its own sub-categories!", 1.5f);
                return false;
            }
        }
        //Remove the field from any category it's in so we can add it to the new category (no duplicate frames)
        {
            // A field moved down its own category leaves its place above the drop point, and the
            // removal moves the orders after it up by one.
            int oldOrder = dropField.ParentCategory.GetFields.GetOrderForEntry(droppedField.As<DrasavoNoteField>());
            // Example: a field at order 1 dropped under a sibling at order 3 gives dropOrder 4,
            // which drops to 3 because removing the field shifts the sibling to 2; the > -1 test
            // applies the shift only when the field's order is found in that same category.
            if (oldOrder > -1 && oldOrder < dropOrder) dropOrder--;
            selectedNote.As<DrasavoNoteUpgrade>().RemoveNoteField(droppedField.As<DrasavoNoteField>());

            // Insertion happens after removal, so dropOrder already refers to the list without the
            // moved field.
            dropField.ParentCategory.AddNoteField(droppedField.As<DrasavoNoteField>(), dropOrder);
            Debug.Log("Field add complete!");
            // Debug dump of the root category's order after the move.
            foreach (var t in selectedNote.As<DrasavoNoteUpgrade>().Fields.GetFields.Ordered)
            {
                Debug.Log(t.Order + ": " + t.Value);
            }
            // Opening the target category lets the moved field be laid out by the refresh that
            // follows.
            dropField.ParentCategory.SetOpen(true);

            RefreshWindow();
        }
        return true;
    }

    /// <summary>
    /// Depth-first walk of category's subtree that returns false as soon as possibleCategory turns
    /// up. Example: A holds B, B holds C; checking A against C compares A, recurses into B, then
    /// into C, where C == C returns false up the chain. Fields that are not categories are skipped,
    /// and recursion depth equals the nesting depth.
    /// </summary>
    private bool ValidCategoryCheck(DrasavoNoteFieldCategory category, DrasavoNoteFieldCategory possibleCategory) 
    {
        if (category == possibleCategory) return false;
        foreach (var v in category.GetFields.Ordered) 
        {
            if (v.Value is DrasavoNoteFieldCategory)
            {
                if (!ValidCategoryCheck(v.Value as DrasavoNoteFieldCategory, possibleCategory))
                {
                    return false;
                }
            }
        }
        return true;
    }
    #endregion

    #region Hover / alias button functions
    /// <summary>
    /// Opens a text prompt prefilled with the current hover text; ConfirmNewHoverText applies the
    /// answer.
    /// </summary>
    public void ChangeHoverText() 
    {
        if (selectedNote == null) return;
        if (selectedNote.Content == null) return;
        PromptManager.InputPrompt("Enter new hover text for this note:", ConfirmNewHoverText, selectedNote.As<DrasavoNoteUpgrade>().TooltipSummary,TMP_InputField.ContentType.Standard);

    }

    /// <summary>
    /// A null answer changes nothing, while an empty string is accepted and stored as the new hover
    /// text.
    /// </summary>
    private void ConfirmNewHoverText(string t) 
    {
        if (t == null) return;
        //Set note hover text
        selectedNote.As<DrasavoNoteUpgrade>().SetTooltipSummary(t);

        //load meta
        ContentItem metaTip = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(selectedNote.FullFilePath, ".rwmeta"), false);
        // The hover text is also written into the note's .rwmeta sibling, loaded by swapping the
        // note's extension, so both files carry the same tooltip.
        metaTip.As<DrasavoNoteUpgradeMeta>().SetTooltip(t);

        //Update the displayed hover text
        noteHoverText.Text = t;

        // The meta file is saved first, then the note through SaveNote.
        FilesManager.SaveFile(metaTip);
        SaveNote();
    }


    /// <summary>
    /// Opens the alias panel on the popup canvas, at most one at a time per window; closing it runs
    /// RefreshAliasText, which clears aliasPanel so a later call can open a new one.
    /// </summary>
    public void ChangeAliases() 
    {
        if (selectedNote == null ) return;
        if (aliasPanel == null)
        {
            GameObject a = Instantiate(GameObjectReference.instance.noteAliasPanel, CanvasManager.PopupCanvas);
            aliasPanel = a.GetComponent<NoteAliasPanel>();
            aliasPanel.Initialize(selectedNote);
            aliasPanel.OnPanelClosed += RefreshAliasText;
        }
    }

    /// <summary>
    /// Runs once when the alias panel closes: shows the note's updated alias string, then
    /// unsubscribes and forgets the panel.
    /// </summary>
    private void RefreshAliasText() 
    {
        noteAliasText.Text = selectedNote.As<DrasavoNoteUpgrade>().AliasString;
        aliasPanel.OnPanelClosed -= RefreshAliasText;
        aliasPanel = null;
    }
    #endregion

    #region file system functions

    /// <summary>
    /// Rebinds only when the moved file is the shown note and the path really changed; a move onto
    /// the same path is ignored.
    /// </summary>
    private void FileMoved(string oldPath, string newPath) 
    {
        if (selectedNote == null) return;
        if(selectedNote.FullFilePath == oldPath && selectedNote.FullFilePath != newPath)
        {
            Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(newPath, false));
        }
    }

    /// <summary>
    /// Same rule as FileMoved: a rename of the shown note rebinds the window to the content at the
    /// new path.
    /// </summary>
    private void FileRenamed(string oldPath, string newPath)
    {
        if (selectedNote == null) return;
        if (selectedNote.FullFilePath == oldPath && selectedNote.FullFilePath != newPath)
        {
            Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(newPath, false));
        }
    }

    /// <summary>
    /// The deleted path is compared after its extension is replaced with .rwnote; on a match the
    /// note is dropped and RefreshWindow blanks the name and builds no field UI.
    /// </summary>
    private void FileDeleted(string path) 
    {
        if (selectedNote == null) return;
        if(selectedNote.FullFilePath == Utilities.ReplaceExtension(path, ".rwnote"))
        {
            selectedNote = null;
            RefreshWindow();
        }
    }

    /// <summary>
    /// Prompts with the current name prefilled; it reads selectedNote without a null check, so a
    /// note must be bound first.
    /// </summary>
    public void StartNoteRename()
    {
        PromptManager.InputPrompt("Enter a new name for this note", ConfirmNoteRename, selectedNote.As<DrasavoNoteUpgrade>().Name, TMP_InputField.ContentType.Standard);
    }

    /// <summary>
    /// this == null uses Unity's overloaded comparison, true once the component is destroyed, so a
    /// prompt answered after the window closed does nothing. Null, empty and unchanged names are
    /// ignored.
    /// </summary>
    private void ConfirmNoteRename(string newName)
    {
        if (this == null) return;
        if (selectedNote == null) return;
        if (string.IsNullOrEmpty(newName)) return;
        if (selectedNote.As<DrasavoNoteUpgrade>().Name == newName) return;

        selectedNote.As<DrasavoNoteUpgrade>().SetName(newName);

        // The meta file is looked up by the note's relative path with the extension swapped; when
        // none exists the method returns with only the note model renamed.
        ContentItem meta = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(selectedNote.FilePath, ".rwmeta"));
        if (meta == null) return;
        meta.As<DrasavoNoteUpgradeMeta>().SetName(newName);

        // The name is set in the model first, then the meta file itself is renamed on disk through
        // FilesManager.
        FilesManager.RenameFile(meta.FullFilePath, newName);

    }
    #endregion

    #region note window UI functions

    //Refreshes the window UI
    public void RefreshWindow() 
    {
        // Each call throws away the whole field UI and rebuilds it, which is why every add, move,
        // undo and lock change ends here.
        UIUtilities.ClearButtons(contentHolder, "ContentDropIndicator");

        // Resetting the add target here means an above/below order or a category choice never
        // leaks into a later add.
        catToAddTo = null;
        orderToAdd = -1;

        if (selectedNote == null)
        {
            noteNameText.Text = "";
            return;
        }

        UpdateNoteBackgroundImage();

        // An empty root category gets a single add-field button whose click opens the
        // AddNoteFieldPressed menu; otherwise one root category UI is built for the whole tree.
        if (selectedNote.As<DrasavoNoteUpgrade>().Fields.GetFields.Count == 0)
        {
            GameObject g = Instantiate(GameObjectReference.instance.addNoteFieldButton, contentHolder);
            g.GetComponent<DrasavoButton>().onClick.AddListener(AddNoteFieldPressed);
        }
        else
        {
            GameObject g = Instantiate(GameObjectReference.instance.noteFieldCategory, contentHolder);
            DrasavoNoteFieldUICategory cat = g.GetComponent<DrasavoNoteFieldUICategory>();
            // The root category UI gets no parent category and a reference to this window.
            cat.Initialize(selectedNote.As<DrasavoNoteUpgrade>().Fields, null, this);
        }
    }

    /// <summary>
    /// Every edit path calls this before it changes the note, passing the current note to a new
    /// NoteAction in the queue.
    /// </summary>
    public void TriggerUndoPoint() 
    {
        noteActionManager.AddAction(new NoteAction(selectedNote.As<DrasavoNoteUpgrade>()));
    }

    /// <summary>
    /// The manager returns null when there is nothing to undo; otherwise the returned note is
    /// wrapped in a new ContentItem at the same file path, replaces selectedNote, and the window is
    /// rebuilt and saved.
    /// </summary>
    public void Undo()
    {
        DrasavoNoteUpgrade note = noteActionManager.Undo(this);
        if (note != null)
        {
            selectedNote = new ContentItem(selectedNote.FullFilePath, note, false);
            RefreshWindow();
            SaveNote();
        }
    }

    /// <summary>
    /// Mirror of Undo, except that the manager's Redo is not passed this window.
    /// </summary>
    public void Redo()
    {
        DrasavoNoteUpgrade note = noteActionManager.Redo();
        if (note != null)
        {
            selectedNote = new ContentItem(selectedNote.FullFilePath, note, false);
            RefreshWindow();
            SaveNote();
        }
    }

    public ContentItem MyNoteContent 
    {
        get
        {
            return selectedNote;
        }
    }

    /// <summary>
    /// Root field category of the bound note, or null when no note is bound.
    /// </summary>
    public DrasavoNoteFieldCategory BaseCategory 
    {
        get
        {
            if (selectedNote == null) return null;
            return selectedNote.As<DrasavoNoteUpgrade>().Fields;
        }
        
    }

    /// <summary>
    /// File-browser callback for a static background; any selection other than exactly one item is
    /// ignored. The colour is set to opaque white, which draws the image untinted.
    /// </summary>
    public void SetNoteBGImage(List<ContentItem> content) 
    {
        if (content.Count != 1) return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().SetBGImage(content[0].FilePath, false);
        selectedNote.As<DrasavoNoteUpgrade>().SetBGColor(new Color(1, 1, 1, 1), false);
        UpdateNoteBackgroundImage();

        SaveNote();
    }

    /// <summary>
    /// Same as SetNoteBGImage, but the image is stored with the tiled flag set, so
    /// UpdateNoteBackgroundImage puts it on the scrollable layer.
    /// </summary>
    public void SetNoteBGTexture(List<ContentItem> content) 
    {
        if (content.Count != 1) return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().SetBGImage(content[0].FilePath, true);
        selectedNote.As<DrasavoNoteUpgrade>().SetBGColor(new Color(1, 1, 1, 1), false);
        UpdateNoteBackgroundImage();

        SaveNote();
    }

    /// <summary>
    /// Removes the image and falls back to an opaque black colour, with an undo point first and a
    /// save after.
    /// </summary>
    private void ClearNoteBGImage() 
    {
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().SetBGImage(null, false);
        selectedNote.As<DrasavoNoteUpgrade>().SetBGColor(new Color(0, 0, 0, 1), false);
        UpdateNoteBackgroundImage();

        SaveNote();

    }

    /// <summary>
    /// Chooses the layer from the model. No image: the static layer shows BGColor and the
    /// scrollable one is transparent. Image found as a .rwfile: tiled goes on the scrollable layer,
    /// otherwise stretched on the static layer. Image set but not found: neither layer is touched.
    /// </summary>
    private void UpdateNoteBackgroundImage() 
    {
        if (selectedNote == null) return;
        // IsNullOrEmpty treats a cleared image (null) and an empty path alike as no image.
        if (string.IsNullOrEmpty(selectedNote.As<DrasavoNoteUpgrade>().BGImage))
        {
            noteFieldBGStatic.sprite = null;
            noteFieldBGStatic.color = selectedNote.As<DrasavoNoteUpgrade>().BGColor;
            noteFieldBGScrollable.sprite = null;
            noteFieldBGScrollable.color = new Color(0, 0, 0, 0);
        }
        else if(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(selectedNote.As<DrasavoNoteUpgrade>().BGImage, ".rwfile")) != null) 
        {
            // In the tiled case the static layer's sprite is left in place, but its zero-alpha
            // colour hides it.
            if (selectedNote.As<DrasavoNoteUpgrade>().BGImageTiled)
            {
                noteFieldBGScrollable.sprite = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(selectedNote.As<DrasavoNoteUpgrade>().BGImage, ".rwfile")).As<DrasavoTileUpgrade>().FirstFrame.GetTiledSprite();
                noteFieldBGScrollable.color = new Color(1, 1, 1, 1);
                noteFieldBGScrollable.type = Image.Type.Tiled;
                noteFieldBGStatic.color = new Color(0, 0, 0, 0);
            }
            else
            {
                noteFieldBGScrollable.sprite = null;
                noteFieldBGScrollable.color = new Color(0, 0, 0, 0);
                noteFieldBGStatic.sprite = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(selectedNote.As<DrasavoNoteUpgrade>().BGImage, ".rwfile")).As<DrasavoTileUpgrade>().FirstFrame.GetTiledSprite();
                noteFieldBGStatic.color = new Color(1, 1, 1, 1);
                // Simple type stretches the sprite over the static layer's rect, unlike the Tiled
                // type used on the scrollable layer.
                noteFieldBGStatic.type = Image.Type.Simple;
            }
        }
    }

    /// <summary>
    /// Reads the model rather than the noteLocked cache and reports false when no note is bound.
    /// </summary>
    public bool Locked
    {
        get
        {
            if (selectedNote == null) return false;
            return selectedNote.As<DrasavoNoteUpgrade>().Locked;
        }
    }

    /// <summary>
    /// Flips the lock in the model, saves, then refreshes the cache, the lock button and the
    /// editing controls before rebuilding the field UI; no undo point is taken.
    /// </summary>
    public void ToggleNoteLock() 
    {
        if (selectedNote == null)
        {
            PromptManager.TempPrompt("No active note", 1f);
            return;
        }
        selectedNote.As<DrasavoNoteUpgrade>().SetLocked(!selectedNote.As<DrasavoNoteUpgrade>().Locked);
        SaveNote();

        noteLocked = selectedNote.As<DrasavoNoteUpgrade>().Locked;
        SetNoteLockedButtonState();
        highlightTextBtn.interactable = !noteLocked;
        aliasButton.interactable = !noteLocked;
        noteFormatBar.SetActive(!noteLocked);

        RefreshWindow();
    }

    /// <summary>
    /// Writes the bound note through FilesManager; does nothing when none is bound.
    /// </summary>
    public void SaveNote()
    {
        if (selectedNote != null)
        {
            FilesManager.SaveFile(selectedNote);
        }
    }
    #endregion

    /// <summary>
    /// Unity calls OnDisable before OnDestroy, so the note is saved both when the window is hidden
    /// and when it is destroyed.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        SaveNote();
    }

    #region right click menu management

    /// <summary>
    /// Right-click only, and only with an unlocked note: subscribes ProcessRightClick to the static
    /// menu-button event, builds the menu, and hooks RCMenuDestroyed to remove that subscription
    /// when the menu closes.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (selectedNote == null) return;
        if (noteLocked) return;
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // Subscription comes before the menu is built so a press on any of its buttons reaches
            // ProcessRightClick.
            RightClickButton2.OnButtonPressed += ProcessRightClick;
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Note options");
            // A paste entry is offered only when the clipboard holds a field that is not a
            // DrasavoNoteFieldStat; the field is wrapped in a ContentItem with an empty path as
            // the button's data.
            if(CopyPasteManager.PasteField() != null && CopyPasteManager.PasteField().GetType() != typeof(DrasavoNoteFieldStat)) 
            {
                menu.SetCustomButton("Paste Field", new RightClickProperty("pastenotefield", new ContentItem("", CopyPasteManager.PasteField(), false), "Paste field: " + CopyPasteManager.PasteField().Name));
                menu.AddDivider();
            }

            if (selectedNote != null)
            {
                // In these labels '|' separates a parent entry from its child, and each parent is
                // registered first with a null property before its children.
                menu.SetCustomButton("Set Background", null);
                menu.SetCustomButton("Set Background|Colour", new RightClickProperty("set bg color"));
                menu.SetCustomButton("Set Background|Static Image", new RightClickProperty("set static bg image","Sets a background image that will scale with the note window"));
                menu.SetCustomButton("Set Background|Scrollable Texture", new RightClickProperty("set tiled bg image","Sets a background image that will tile and scroll with the note"));
                menu.SetCustomButton("Clear Background", new RightClickProperty("reset bg"));
                menu.AddDivider();
            }
            menu.SetCustomButton("Add Field", null);
            menu.SetCustomButton("Add Field|Folder", new RightClickProperty("add category field"));
            menu.SetCustomButton("Add Field|Horizontal Line", new RightClickProperty("add horizontal line"));
            menu.SetCustomButton("Add Field|Media", new RightClickProperty("add media field"));
            menu.SetCustomButton("Add Field|Rollable Table", new RightClickProperty("add rollable table field"));
            menu.SetCustomButton("Add Field|Text", new RightClickProperty("add text field"));


            // Icon, size, vision, controllable and listener fields are limited to one per note:
            // when the root category reports one present, the entry is shown non-interactive with
            // a reason instead.
            if (NoteFieldTypeExists(typeof(DrasavoNoteFieldIcon)))
            {
                menu.SetNonInteractiveButton("Add Field|Token Image / Icon", new RightClickProperty("", "This note already has an icon field attached"));
            }
            else
            {
                menu.SetCustomButton("Add Field|Token Image / Icon", new RightClickProperty("add icon field"));
            }

            menu.SetCustomButton("Add Field|Stat Blocks", null);
            menu.SetCustomButton("Add Field|Stat Blocks|Generic", null);
            menu.SetCustomButton("Add Field|Stat Blocks|5e", null);
            menu.SetCustomButton("Add Field|Stat Blocks|5.5e", null);
            menu.SetCustomButton("Add Field|Stat Blocks|Generic|Stat Block", new RightClickProperty("add statblock field"));
            menu.SetCustomButton("Add Field|Stat Blocks|5e|Character Stat Block", new RightClickProperty("add 5estatblock field"));
            menu.SetCustomButton("Add Field|Stat Blocks|5e|Item Block", new RightClickProperty("add 5eitemblock field"));
            menu.SetCustomButton("Add Field|Stat Blocks|5e|Spell Block", new RightClickProperty("add 5espellblock field"));
            menu.SetCustomButton("Add Field|Stat Blocks|5.5e|Character Stat Block", new RightClickProperty("add 5e2024statblock field"));
            menu.SetCustomButton("Add Field|Stat Blocks|5.5e|Item Block", new RightClickProperty("add 5e2024itemblock field"));
            menu.SetCustomButton("Add Field|Stat Blocks|5.5e|Spell Block", new RightClickProperty("add 5e2024spellblock field"));
            menu.SetCustomButton("Add Field|Properties", null);

            if (NoteFieldTypeExists(typeof(DrasavoNoteFieldSize)))
            {
                menu.SetNonInteractiveButton("Add Field|Properties|Size", new RightClickProperty("", "This note already has a size field attached"));
            }
            else
            {
                menu.SetCustomButton("Add Field|Properties|Size", new RightClickProperty("add size field"));
            }
            if (NoteFieldTypeExists(typeof(DrasavoNoteFieldVision)))
            {
                menu.SetNonInteractiveButton("Add Field|Properties|Vision", new RightClickProperty("", "This note already has a vision field attached"));
            }
            else
            {
                menu.SetCustomButton("Add Field|Properties|Vision", new RightClickProperty("add vision field"));
            }
            if (NoteFieldTypeExists(typeof(DrasavoNoteFieldControllable)))
            {
                menu.SetNonInteractiveButton("Add Field|Properties|Controllable", new RightClickProperty("", "This note already has a controllable field attached"));
            }
            else
            {
                menu.SetCustomButton("Add Field|Properties|Controllable", new RightClickProperty("add controllable field"));
            }
            if (NoteFieldTypeExists(typeof(DrasavoNoteFieldListener)))
            {
                menu.SetNonInteractiveButton("Add Field|Properties|Listener", new RightClickProperty("", "This note already has a listener field attached"));
            }
            else
            {
                menu.SetCustomButton("Add Field|Properties|Listener", new RightClickProperty("add listener field"));
            }
            // This stat block entry is offered only to admin users.
            if (AccountManager.AdminUser)
            {
                menu.SetCustomButton("Add Field|Dark Vigil Stat Block", new RightClickProperty("add dark vigil stat field"));
            }

            menu.AddDivider();
            if (selectedNote != null)
            {
                menu.SetCustomButton("Create note template", new RightClickProperty("create note template"));
            }
            // RCMenuDestroyed removes the subscription made at the top, so presses in later menus
            // don't reach this window.
            menu.OnMenuClosed += RCMenuDestroyed;
        }
    }
    /// <summary>
    /// Flat version of the add-field submenu, opened by the button RefreshWindow places in an empty
    /// note; it sends the same command strings, so ProcessRightClick handles both menus alike.
    /// </summary>
    public void AddNoteFieldPressed()
    {
        // The properties here carry no data argument, which SetCategory handles by targeting the
        // note's root category.
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Add note field");
        menu.SetCustomButton("Folder", new RightClickProperty("add category field"));
        menu.SetCustomButton("Horizontal Line", new RightClickProperty("add horizontal line"));
        menu.SetCustomButton("Media", new RightClickProperty("add media field"));
        menu.SetCustomButton("Rollable Table", new RightClickProperty("add rollable table field"));
        menu.SetCustomButton("Text", new RightClickProperty("add text field"));
        if (NoteFieldTypeExists(typeof(DrasavoNoteFieldIcon)))
        {
            menu.SetNonInteractiveButton("Token Image / Icon", new RightClickProperty("", "This note already has an icon field attached"));
        }
        else
        {
            menu.SetCustomButton("Token Image / Icon", new RightClickProperty("add icon field"));
        }

        menu.SetCustomButton("Stat Blocks", null);
        menu.SetCustomButton("Stat Blocks|Generic", null);
        menu.SetCustomButton("Stat Blocks|5e", null);
        menu.SetCustomButton("Stat Blocks|5.5e", null);
        menu.SetCustomButton("Stat Blocks|Generic|Stat Block", new RightClickProperty("add statblock field"));
        menu.SetCustomButton("Stat Blocks|5e|Stat Block", new RightClickProperty("add 5estatblock field"));
        menu.SetCustomButton("Stat Blocks|5e|Item Block", new RightClickProperty("add 5eitemblock field"));
        menu.SetCustomButton("Stat Blocks|5e|Spell Block", new RightClickProperty("add 5espellblock field"));
        menu.SetCustomButton("Stat Blocks|5.5e|Stat Block", new RightClickProperty("add 5e2024statblock field"));
        menu.SetCustomButton("Stat Blocks|5.5e|Item Block", new RightClickProperty("add 5e2024itemblock field"));
        menu.SetCustomButton("Stat Blocks|5.5e|Spell Block", new RightClickProperty("add 5e2024spellblock field"));
        menu.SetCustomButton("Properties", null);

        if (NoteFieldTypeExists(typeof(DrasavoNoteFieldSize)))
        {
            menu.SetNonInteractiveButton("Properties|Size", new RightClickProperty("", "This note already has a size field attached"));
        }
        else
        {
            menu.SetCustomButton("Properties|Size", new RightClickProperty("add size field"));
        }
        if (NoteFieldTypeExists(typeof(DrasavoNoteFieldVision)))
        {
            menu.SetNonInteractiveButton("Properties|Vision", new RightClickProperty("", "This note already has a vision field attached"));
        }
        else
        {
            menu.SetCustomButton("Properties|Vision", new RightClickProperty("add vision field"));
        }
        if (NoteFieldTypeExists(typeof(DrasavoNoteFieldControllable)))
        {
            menu.SetNonInteractiveButton("Properties|Controllable", new RightClickProperty("", "This note already has a controllable field attached"));
        }
        else
        {
            menu.SetCustomButton("Properties|Controllable", new RightClickProperty("add controllable field"));
        }
        if (NoteFieldTypeExists(typeof(DrasavoNoteFieldListener)))
        {
            menu.SetNonInteractiveButton("Properties|Listener", new RightClickProperty("", "This note already has a listener field attached"));
        }
        else
        {
            menu.SetCustomButton("Properties|Listener", new RightClickProperty("add listener field"));
        }
        if (AccountManager.AdminUser)
        {
            menu.SetCustomButton("Dark Vigil Stat Block", new RightClickProperty("add dark vigil stat field"));
        }
        // As in OnPointerDown, closing the menu removes this window's handler from the static
        // button event.
        menu.OnMenuClosed += RCMenuDestroyed;
    }

    /// <summary>
    /// Handler for the static menu-button event, so it receives commands from this window's menus
    /// and from any other menu opened after SubscribeToRightClick. Everything is ignored while
    /// noteLocked is set, and unknown commands fall through the switch.
    /// </summary>
    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteLocked) return;
        if (value == null) return;
        switch (value.Command)
        {
            // Pasted fields always go into the root category at order -1.
            case "pastenotefield":
                TriggerUndoPoint();
                catToAddTo = selectedNote.As<DrasavoNoteUpgrade>().Fields;
                catToAddTo.AddNoteField(value.Data.Content as DrasavoNoteField, -1);
                RefreshWindow();
                break;
            // For this and the above/below and move commands, Data holds a List<DrasavoNoteField>
            // whose [0] is the target field and [1] its parent category, as the casts read it.
            case "remove note field":
                TriggerUndoPoint();
                (value.Data.As<List<DrasavoNoteField>>()[1] as DrasavoNoteFieldCategory).RemoveEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                // After removal the note is saved, and removing a vision, size or stat collection
                // field also asks the note for a token update.
                FilesManager.SaveFile(selectedNote);
                if (value.Data.As<List<DrasavoNoteField>>()[0] is DrasavoNoteFieldVision || value.Data.As<List<DrasavoNoteField>>()[0] is DrasavoNoteFieldSize || value.Data.As<List<DrasavoNoteField>>()[0] is DrasavoNoteFieldStatCollection)
                {
                    selectedNote.As<DrasavoNoteUpgrade>().TokenUpdateRequired();
                }
                break;
            // The undo point is taken before the colour prompt opens, and the prompt's callback
            // SetBGColor applies the chosen colour.
            case "set bg color":
                if (selectedNote == null) return;
                TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetBGColor, selectedNote.As<DrasavoNoteUpgrade>().BGColor, Color.black, true);
                break;
            // Queues SetNoteBGImage as the file browser's selection action, limited to
            // DrasavoTileMeta content with the "visual" filter, then opens the library window for
            // the user to pick from.
            case "set static bg image":
                if (selectedNote == null) return;
                ContentLibraryFileBrowser.PrepareFileSelectionAction("Select an image for your note background",
                    true, SetNoteBGImage, new List<Type> { typeof(DrasavoTileMeta) }, "visual");
                WindowManager.OpenWindow("Content Library", "content library");
                break;
            // Same flow as the static image, but the selection goes to SetNoteBGTexture for a
            // tiled background.
            case "set tiled bg image":
                if (selectedNote == null) return;
                ContentLibraryFileBrowser.PrepareFileSelectionAction("Select a tileable image for your note background",
                    true, SetNoteBGTexture, new List<Type> { typeof(DrasavoTileMeta) }, "visual");
                WindowManager.OpenWindow("Content Library", "content library");
                break;
            case "reset bg":
                if (selectedNote == null) return;
                ClearNoteBGImage();
                break;
            case "create note template":
                if (selectedNote == null) return;
                CreateNotePreset();
                break;
            // Plain add commands pick the target category and keep orderToAdd at the value left by
            // the last refresh; commands that need a name defer the add to the prompt callback.
            case "add category field":
                SetCategory(value);
                PromptManager.InputPrompt("Set a name for your new folder:", AddCategoryField, "");
                break;
            case "add text field":
                SetCategory(value);
                PromptManager.InputPrompt("Set a name for your new text field:\n(name can be empty)", AddTextField, "");
                break;
            case "add media field":
                SetCategory(value);
                PromptManager.InputPrompt("Set a name for your new media field:\n(name can be empty)", AddMediaField, "");
                break;
            // Fields without a name are added at once, with no prompt.
            case "add horizontal line":
                SetCategory(value);
                AddHorizontalLine();
                break;
            case "add vision field":
                SetCategory(value);
                AddVisionField();
                break;
            case "add icon field":
                SetCategory(value);
                AddIconField();
                break;
            case "add statblock field":
                SetCategory(value);
                PromptManager.InputPrompt("Set a name for your new stat block:\n(name can be empty)", AddStatBlockField, "");
                break;

            case "add 5estatblock field":
                SetCategory(value);
                AddStatBlock5eField();
                break;
            case "add 5eitemblock field":
                SetCategory(value);
                Add5eItemBlockField();
                break;
            case "add 5espellblock field":
                SetCategory(value);
                Add5eSpellBlockField();
                break;
            case "add 5e2024statblock field":
                SetCategory(value);
                Add5e2024StatBlockField();
                break;
            case "add 5e2024itemblock field":
                SetCategory(value);
                Add5e2024ItemBlockField();
                break;
            case "add 5e2024spellblock field":
                SetCategory(value);
                Add5e2024SpellBlockField();
                break;
            case "add dark vigil stat field":
                SetCategory(value);
                AddStatBlockDarkVigilField();
                break;
            case "add size field":
                SetCategory(value);
                AddSizeField();
                break;
            case "add controllable field":
                SetCategory(value);
                AddControllableField();
                break;
            case "add listener field":
                SetCategory(value);
                AddListenerField();
                break;
            case "add rollable table field":
                SetCategory(value);
                PromptManager.InputPrompt("Set a name for your new rollable table:\n(name can be empty)", AddRollableTableField, "");
                break;
            // Above uses the anchor field's own order, so the new field takes its place and pushes
            // it down; below uses the next order. Example: an anchor at order 2 gives 2 for above
            // and 3 for below.
            case "add category field above":
                SetCategory(value);
                // The order is looked up in catToAddTo, which SetCategory has just set to the
                // anchor's parent category from Data [1].
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                PromptManager.InputPrompt("Set a name for your new folder:", AddCategoryField, "");
                break;
            case "add category field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                PromptManager.InputPrompt("Set a name for your new folder:", AddCategoryField, "");
                break;
            case "add text field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                PromptManager.InputPrompt("Set a name for your new text field:\n(name can be empty)", AddTextField, "");
                break;
            case "add text field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                PromptManager.InputPrompt("Set a name for your new text field:\n(name can be empty)", AddTextField, "");
                break;
            case "add media field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                PromptManager.InputPrompt("Set a name for your new media field:\n(name can be empty)", AddMediaField, "");
                break;
            case "add media field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                PromptManager.InputPrompt("Set a name for your new media field:\n(name can be empty)", AddMediaField, "");
                break;
            case "add horizontal line above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                AddHorizontalLine();
                break;
            case "add horizontal line below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                AddHorizontalLine();
                break;
            case "add vision field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                AddVisionField();
                break;
            case "add vision field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                AddVisionField();
                break;
            case "add statblock field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                PromptManager.InputPrompt("Set a name for your new stat block:\n(name can be empty)", AddStatBlockField, "");
                break;
            case "add statblock field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                PromptManager.InputPrompt("Set a name for your new stat block:\n(name can be empty)", AddStatBlockField, "");
                break;

            case "add 5estatblock field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                AddStatBlock5eField();
                break;
            case "add 5estatblock field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                AddStatBlock5eField();
                break;
            case "add 5eitemblock field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                Add5eItemBlockField();
                break;
            case "add 5eitemblock field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                Add5eItemBlockField();
                break;
            case "add 5espellblock field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                Add5eSpellBlockField();
                break;
            case "add 5espellblock field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                Add5eSpellBlockField();
                break;
            case "add 5e2024statblock field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                Add5e2024StatBlockField();
                break;
            case "add 5e2024statblock field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                Add5e2024StatBlockField();
                break;
            case "add 5e2024itemblock field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                Add5e2024ItemBlockField();
                break;
            case "add 5e2024itemblock field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                Add5e2024ItemBlockField();
                break;
            case "add 5e2024spellblock field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                Add5e2024SpellBlockField();
                break;
            case "add 5e2024spellblock field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                Add5e2024SpellBlockField();
                break;
            case "add dark vigil stat field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                AddStatBlockDarkVigilField();
                break;
            case "add dark vigil stat field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                AddStatBlockDarkVigilField();
                break;
            case "add size field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                AddSizeField();
                break;
            case "add size field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                AddSizeField();
                break;
            case "add icon field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                AddIconField();
                break;
            case "add icon field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                AddIconField();
                break;
            case "add controllable field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                AddControllableField();
                break;
            case "add controllable field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                AddControllableField();
                break;
            case "add listener field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                AddListenerField();
                break;
            case "add listener field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                AddListenerField();
                break;
            case "add rollable table field above":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]);
                PromptManager.InputPrompt("Set a name for your new rollable table:\n(name can be empty)", AddRollableTableField, "");
                break;
            case "add rollable table field below":
                SetCategory(value);
                orderToAdd = catToAddTo.GetFields.GetOrderForEntry(value.Data.As<List<DrasavoNoteField>>()[0]) + 1;
                PromptManager.InputPrompt("Set a name for your new rollable table:\n(name can be empty)", AddRollableTableField, "");
                break;
            // Moves the field one order step within its parent category. Example: a field at order
            // 4 is given order 3; down would give 5. The window is rebuilt but not saved here.
            case "move note field up":
                TriggerUndoPoint();
                SetCategory(value);
                DrasavoNoteField a = value.Data.As<List<DrasavoNoteField>>()[0];
                catToAddTo.GetFields.SetNewOrder(a, catToAddTo.GetFields.GetOrderForEntry(a) - 1);
                RefreshWindow();
                break;
            case "move note field down":
                TriggerUndoPoint();
                SetCategory(value);
                DrasavoNoteField b = value.Data.As<List<DrasavoNoteField>>()[0];
                catToAddTo.GetFields.SetNewOrder(b, catToAddTo.GetFields.GetOrderForEntry(b) + 1);
                RefreshWindow();
                break;
            // Here Data holds a single field rather than a list. The copied text reads "Field: "
            // plus the field name, with a link across every character pointing to the note's
            // relative path, "|F|" and the field's UID.
            case "GetNoteFieldLink":
                DrasavoTextString newClip = new DrasavoTextString("Field: " + value.Data.As<DrasavoNoteField>().Name);
                newClip.SetLinkAtPosition(selectedNote.FilePath + "|F|" + value.Data.As<DrasavoNoteField>().UID.ToString(), 0, newClip.CharacterCount);
                StringUtilities.Clipboard = newClip;
                
                PromptManager.TempPrompt("Note field link copied", 1f);
                break;
        }
    }

    //Take an DrasavoNoteField and move all containing categories and locate its GameObject. When the game object is detected,
    //Jump the scroll to that spot in the note
    public void JumpToNoteField(DrasavoNoteField f) 
    {
        // Runs as a coroutine on this component, so the scroll happens after layout; disabling the
        // window stops the coroutine.
        StartCoroutine(JumpToNoteFieldCoroutine(f));
    }

    /// <summary>
    /// Opens every category between the root and f, rebuilds the window, then waits frame by frame
    /// until f.GameObject is set before scrolling to it.
    /// </summary>
    IEnumerator JumpToNoteFieldCoroutine(DrasavoNoteField f) 
    {
        //Clear all occluding categories/note fields
        List<DrasavoNoteFieldCategory> path = selectedNote.As<DrasavoNoteUpgrade>().AllCategoriesInNotePath(f);
        // Open every category on the path to the field so the field gets laid out. A category
        // that is already open stays open.
        foreach (var cat in path)
        {
            cat.SetOpen(true);
        }
        RefreshWindow();

        // One frame is yielded first so the rebuilt UI exists before the field object is checked.
        yield return null;
        // Polls every frame for as long as f.GameObject stays null.
        while (f.GameObject == null)
        {
            Debug.Log("GameObject: " + f.GameObject);
            yield return null;
        }
        // The scroll value is 1 minus the field's y, mapped through noteScroll, divided by
        // contentHolder's height. Example: y 300 with content height 1200 gives 1 - 0.25 = 0.75.
        Debug.Log("GameObject assigned: " + f.GameObject);

        //Easiest way to find scroll position is to transform the position into the scroll menu and divide by the content height
        //this is not visual, so it doesnt matter that it doesnt look good
        noteScroll.GetComponent<ScrollRectOverride>().verticalNormalizedPosition = 1- noteScroll.TransformPoint(f.GameObject.transform.position).y / contentHolder.GetComponent<RectTransform>().sizeDelta.y;
        Debug.Log("Setting scroll position: " + noteScroll.GetComponent<ScrollRectOverride>().verticalNormalizedPosition);

    }

    /// <summary>
    /// Colour prompt callback: shows the colour on the static layer at once, drops its sprite, and
    /// stores the colour in the note model.
    /// </summary>
    private void SetBGColor(Color c)
    {
        if (selectedNote == null) return;
        noteFieldBGStatic.color = c;
        noteFieldBGStatic.sprite = null;
        selectedNote.As<DrasavoNoteUpgrade>().SetBGColor(c, true);
        
    }

    /// <summary>
    /// Picks the add target from the command's data: no data means the root category, a category
    /// means that category, and a field list means the parent at [1]. Any other data leaves
    /// catToAddTo as it was.
    /// </summary>
    private void SetCategory(RightClickProperty value)
    {
        if (value.Data == null)
        {
            Debug.Log("My content: " + selectedNote);
            catToAddTo = selectedNote.As<DrasavoNoteUpgrade>().Fields;
        }
        else if (value.Data.Content is DrasavoNoteFieldCategory)
        {
            catToAddTo = value.Data.As<DrasavoNoteFieldCategory>();
        }
        else if (value.Data.Content is List<DrasavoNoteField>)
        {
            catToAddTo = value.Data.As<List<DrasavoNoteField>>()[1] as DrasavoNoteFieldCategory;
        }
        Debug.Log("Cat to add to: " + catToAddTo.Name);
    }

    /// <summary>
    /// Copies the root category's structure into a new unnamed category through
    /// CreatePresetFromCategoryField, wraps it in a new unnamed note, and asks for a template name.
    /// </summary>
    public void CreateNotePreset()
    {
        if (MyNoteContent == null) return;

        DrasavoNoteFieldCategory preset = new DrasavoNoteFieldCategory("");

        preset.CreatePresetFromCategoryField(BaseCategory);

        intendedPreset = new DrasavoNoteUpgrade("", preset);
        PromptManager.InputPrompt("Set a name for your note template", ConfirmNotePreset, "");
    }

    /// <summary>
    /// A null answer ends quietly, while a blank or whitespace-only name gets a prompt. The
    /// template copies the source note's background colour when it has no image, otherwise its
    /// image path and tiled flag.
    /// </summary>
    private void ConfirmNotePreset(string noteName)
    {
        if (noteName == null) return;
        if (string.IsNullOrWhiteSpace(noteName))
        {
            PromptManager.TempPrompt("You must set a name!", 1);
            return;
        }
        intendedPreset.SetName(noteName);
        if (string.IsNullOrEmpty(selectedNote.As<DrasavoNoteUpgrade>().BGImage))
            intendedPreset.SetBGColor(selectedNote.As<DrasavoNoteUpgrade>().BGColor, false);
        else intendedPreset.SetBGImage(selectedNote.As<DrasavoNoteUpgrade>().BGImage, selectedNote.As<DrasavoNoteUpgrade>().BGImageTiled);
        // Templates are saved under the note presets path with the name passed through
        // AllowableFilenameString and the .rwnp extension.
        FilesManager.SaveFile(intendedPreset, FilePathLocation.ReturnNotePresetsPath("", "") + Utilities.AllowableFilenameString(intendedPreset.Name) + ".rwnp");
        PromptManager.TempPrompt("Note template saved: " + noteName, 1);
    }

    //You need to refresh the window after each of these adds. There isnt a way around it, as the nested fields are not automatically created unless they need to be

    #region Add field functions
    private void AddCategoryField(string name)
    {
        // Each Add method follows the same order: guard, undo point, add into catToAddTo at
        // orderToAdd, report the new field to the note through FieldAdded, save, then rebuild,
        // which also resets the target and order.
        if (!NullNoteCheck())
            return;
        // Folders need a non-empty name, while the text, media, rollable table and stat block adds
        // below only reject null and accept an empty name.
        if (string.IsNullOrEmpty(name)) return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddCategoryField(name, orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddTextField(string name)
    {
        if (!NullNoteCheck())
            return;
        if (name == null) return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddTextField(name, orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddMediaField(string name)
    {
        if (!NullNoteCheck())
            return;
        if (name == null) return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddMediaField(name, orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    /// <summary>
    /// No name is asked for; only the target category and order decide where the icon field goes.
    /// </summary>
    private void AddIconField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddIconField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddHorizontalLine()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddHorizontalLineField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddVisionField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddVisionField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
        // The token update is requested after the save and the rebuild; AddSizeField does the
        // same.
        selectedNote.As<DrasavoNoteUpgrade>().TokenUpdateRequired();
    }

    private void AddControllableField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddControllableField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddListenerField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddListenerField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddRollableTableField(string name)
    {
        if (!NullNoteCheck())
            return;
        if (name == null) return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddRollableTableField(name, orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddStatBlockField(string name)
    {
        if (!NullNoteCheck())
            return;
        if (name == null) return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddStatBlockField(name, orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }


    //These dont need prompt specifiers since they'll generate a name based on given character data
    private void AddStatBlock5eField()
    {
        // Like the other edition-specific adds below, this uses only orderToAdd and catToAddTo.
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddStatBlock5eField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void Add5eItemBlockField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.Add5eItemBlockField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void Add5eSpellBlockField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.Add5eSpellBlockField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void Add5e2024StatBlockField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.Add5e2024StatBlockField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void Add5e2024ItemBlockField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.Add5e2024ItemBlockField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void Add5e2024SpellBlockField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.Add5e2024SpellBlockField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddStatBlockDarkVigilField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddStatBlockDarkVigilField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
    }

    private void AddSizeField()
    {
        if (!NullNoteCheck())
            return;
        TriggerUndoPoint();
        selectedNote.As<DrasavoNoteUpgrade>().FieldAdded(catToAddTo.AddSizeField(orderToAdd));
        FilesManager.SaveFile(selectedNote);
        RefreshWindow();
        selectedNote.As<DrasavoNoteUpgrade>().TokenUpdateRequired();
    }

    /// <summary>
    /// Guards every add callback: the component must not be destroyed (Unity's overloaded ==), a
    /// note must be bound, and a target category must still be set, which RefreshWindow clears.
    /// </summary>
    private bool NullNoteCheck() 
    {
        if (this == null)
            return false;
        if (selectedNote == null)
            return false;
        if (catToAddTo == null)
            return false;
        return true;
    }
    #endregion


    /// <summary>
    /// Used by both menus to decide whether a one-per-note field type is greyed out; the check is
    /// made on the note's root category.
    /// </summary>
    public bool NoteFieldTypeExists(Type o)
    {
        return selectedNote.As<DrasavoNoteUpgrade>().Fields.NoteFieldTypeExists(o);
    }

    /// <summary>
    /// For menus built elsewhere that should send their commands here; each call must be matched by
    /// one RCMenuDestroyed, since a handler added twice runs twice per press.
    /// </summary>
    public void SubscribeToRightClick()
    {
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    /// <summary>
    /// Removes one subscription of ProcessRightClick; removing when none is present does nothing.
    /// </summary>
    public void RCMenuDestroyed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }


    //CreateDraggable note. The note content and appropriate metadata will be required
    public void CreateDraggable() 
    {
        // The drag uses the note's .rwmeta sibling path, not the note file's path.
        UIUtilities.CreateDraggable(Utilities.ReplaceExtension(selectedNote.FilePath, ".rwmeta"));
    }
    #endregion


    #region callback management
    //This prevents race conditions between the onscreen rect size being changed before the note content is created/formatted.
    //it sets the contentholder min height to prevent a collapsed empty window. 
    protected override void OnRectTransformDimensionsChange()
    {
        // Unity calls this whenever the rect's size changes; the minimum height is one unit less
        // than the scroll viewport's height and needs a LayoutElement on contentHolder.
        contentHolder.GetComponent<LayoutElement>().minHeight = noteScroll.rect.size.y-1;
    }

    /// <summary>
    /// Removes every static subscription this window made, including a right-click handler left by
    /// a menu still open, so static events never call into a destroyed window; removing an absent
    /// handler is harmless.
    /// </summary>
    protected override void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        FilesManager.OnFileMoved -= FileMoved;
        FilesManager.OnFileRenamed -= FileRenamed;
        FilesManager.OnFileDeleted -= FileDeleted;
        InputManager.OnLeftClickRelease -= HideContentDropIndicator;
        if (aliasPanel != null) 
        { 
            aliasPanel.OnPanelClosed -= RefreshAliasText;
        }
        base.OnDestroy();
    }
    #endregion

}
