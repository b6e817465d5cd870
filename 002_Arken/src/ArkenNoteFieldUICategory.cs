/*
 * Shows one folder row of a note and, while the folder is open, the rows of the fields inside it.
 * Opening creates a nest object placed right after the row under the same parent, and a coroutine
 * then adds one child row per frame in the category's stored order; a child folder repeats this
 * inside the nest. Closing stops that coroutine and destroys the nest. A row with no parent
 * category acts as the root: it hides its header, always opens, and ends its list with an
 * add-field button when unlocked. During a drag, each named folder other than the dragged one
 * shows a drop box that moves the field into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;



/// <summary>
/// Besides its own pointer-down and drag handlers, the row also gets pointer events forwarded from
/// its click readers, which Initialize hooks up.
/// </summary>
public class ArkenNoteFieldUICategory : ArkenNoteFieldUIBase, IPointerDownHandler, IDragHandler
{
    public ArkenTextImageButton myText;
    /// <summary>
    /// Rotated to 270 degrees when open and back to 0 when closed; the root hides it.
    /// </summary>
    public RectTransform folderOpenIndicator;
    /// <summary>
    /// Hidden when the window is locked, so locked notes offer no drag handle.
    /// </summary>
    public GameObject draggableIcon;
    /// <summary>
    /// Kept inactive except while a field drag is in progress; see TestStartDrag.
    /// </summary>
    public ArkenDropContentBox dropBox;
    ArkenNoteFieldCategory myCategory;

    /// <summary>
    /// Holds the child rows. It is a sibling placed right after this row, not a child of it, so it
    /// is not destroyed along with this row; OnDestroy removes it.
    /// </summary>
    GameObject nest;
    /// <summary>
    /// Whether the nest is currently shown. Kept apart from the category's stored Open flag, which
    /// CategoryToggled updates to match.
    /// </summary>
    bool toggled = false;
    /// <summary>
    /// Stops a later call to Initialize, such as after pasting properties, from adding the same
    /// static handlers a second time.
    /// </summary>
    bool subscribed = false;

    #region using and deleting
    /// <summary>
    /// Sets up the row for a category inside pCategory. Passing a null pCategory makes this the
    /// root. It subscribes to static drag events that OnDestroy removes; these subscriptions are
    /// made only on the first call.
    /// </summary>
    public void Initialize(ArkenNoteFieldCategory category, ArkenNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myCategory = category;
        parentCategory = pCategory;
        noteWindow = window;

        // The colour has to be set before RefreshButton so the button redraws with it.
        myText.SetDefaultColour(myCategory.TextColor);
        myText.RefreshButton();

        // The root row has no header of its own: its text, image, button, indicator, drag handle
        // and drag points are removed or hidden, and only its nest of fields stays visible.
        if (parentCategory == null)
        {
            Debug.Log("Parent category is null!");
            myText.Text = "";
            GetComponent<Image>().enabled = false;
            GetComponent<ArkenTextImageButton>().enabled = false;
            folderOpenIndicator.gameObject.SetActive(false);
            draggableIcon.SetActive(false);
            DestroyImmediate(transform.Find("TopDragPoint").gameObject);
            DestroyImmediate(transform.Find("BottomDragPoint").gameObject);
            DestroyImmediate(transform.Find("TopDragPoint").gameObject);
            DestroyImmediate(transform.Find("BottomDragPoint").gameObject);

        }
        else
        {
            myText.Text = category.Name;
            GetComponent<Image>().enabled = true;
            folderOpenIndicator.gameObject.SetActive(true);
            draggableIcon.SetActive(!window.Locked);
        }

        // The root always opens. Other folders reopen if their category was saved as open.
        // SetToggleState does nothing when the row is already open, so calling Initialize again
        // does not rebuild the nest.
        if (myCategory.Open || parentCategory == null)
        {
            SetToggleState(true);
        }

        // The drag events are static and shared by every row, so OnDestroy has to remove these
        // handlers.
        if (!subscribed)
        {
            foreach(PassClickToOther b in clickReaders)
            {
                b.MouseDownSubscribe(OnPointerDown);
                b.MouseClickSubscribe(OnMouseLeftClick);
            }
            dropBox.OnContentItemSet += FieldAddedFromDropBox;
            DraggedContent.OnContentDragStarted += TestStartDrag;
            DraggedContent.OnContentDragEnded += DragContentEnded;
            subscribed = true;
        }

        // Hidden until a drag starts, whatever state the row was in before.
        dropBox.gameObject.SetActive(false);

        Initialize(myCategory);
    }
    public ArkenNoteFieldCategory MyCategory
    {
        get { return myCategory; }
    }
    #endregion

    public override int Order
    {
        get
        {
            // The root has no parent list to look itself up in, so it reports position 0.
            if (parentCategory == null) return 0;

            return parentCategory.GetFields.GetOrderForEntry(myCategory);
        }
    }
    /// <summary>
    /// Runs when a field is dropped on this folder's drop box. The field is removed from the note's
    /// base category and added here. Then the folder is closed and reopened so the nest is rebuilt
    /// with it. If the folder was closed, the false call does nothing and the true call opens it;
    /// if it was open, both calls run and every child row is recreated.
    /// </summary>
    void FieldAddedFromDropBox(ContentItem item)
    {
        noteWindow.BaseCategory.RemoveEntry(item.As <ArkenNoteField>());
        myCategory.AddNoteField(item.As<ArkenNoteField>(), -1);
        SetToggleState(false);
        SetToggleState(true);
    }

    public bool CategoryOpen
    {
        get { return toggled; }
    }

    /// <summary>
    /// Only acts on a change, so it is safe to call with the current state: SetToggleState(true) on
    /// an open folder keeps its nest instead of creating a second one.
    /// </summary>
    public void SetToggleState(bool val)
    {
        if (toggled != val)
        {
            toggled = val;
            CategoryToggled();
        }
    }

    /// <summary>
    /// Unlike SetToggleState this always flips the state, but it is ignored on the root so the root
    /// can never be closed.
    /// </summary>
    public void ToggleCategory()
    {
        if (parentCategory == null) return;
        toggled = !toggled;
        CategoryToggled();
    }
    void CategoryToggled()
    {
        // Closing: StopAllCoroutines halts a LoadFieldsOverTime that may still be adding rows into
        // the nest being destroyed. The layout of the parent is refreshed a frame later so the
        // space the nest took up is reclaimed.
        if (!toggled)
        {
            myCategory.SetOpen(false);
            StopAllCoroutines();
            if (nest != null)
            {
                Destroy(nest);
            }
            if (parentCategory != null) folderOpenIndicator.eulerAngles = new Vector3(0, 0, 0);
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
            return;
        }

        myCategory.SetOpen(true);
        // The nest goes right after this row, at its sibling index plus one. Example: a row at
        // index 3 gets its nest at index 4, so the children show directly under their folder. The
        // nest must exist before the coroutine starts because every Create method places its row
        // inside it.
        nest = Instantiate(GameObjectReference.instance.noteFieldNest, transform.parent);
        nest.AddComponent<ForceUpdateChildWidth>();
        nest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

        if (parentCategory != null) folderOpenIndicator.eulerAngles = new Vector3(0, 0, 270);
        StartCoroutine(LoadFieldsOverTime());
    }
    #region UI create
    /// <summary>
    /// Picks the row prefab from the field's runtime type. The checks run from top to bottom and
    /// the first match wins, so a field that matches none of them gets no row.
    /// </summary>
    public void CreateFieldUI(ArkenNoteField field)
    {

        if (field is ArkenNoteFieldText) CreateTextFieldUI((field as ArkenNoteFieldText));
        else if (field is ArkenNoteFieldMedia) CreateMediaFieldUI((field as ArkenNoteFieldMedia));
        else if (field is ArkenNoteFieldCategory) CreateCategoryFieldUI((field as ArkenNoteFieldCategory));
        else if (field is ArkenNoteFieldHLine) CreateHLineFieldUI((field as ArkenNoteFieldHLine));
        else if (field is ArkenNoteFieldVision) CreateVisionFieldUI((field as ArkenNoteFieldVision));
        else if (field is ArkenNoteFieldStatCollection) CreateStatBlockField(field as ArkenNoteFieldStatCollection);
        else if (field is ArkenNoteFieldStatBlock5e) Create5eField(field as ArkenNoteFieldStatBlock5e);
        else if (field is ArkenNoteField5eItemBlock) Create5eItemBlockField(field as ArkenNoteField5eItemBlock);
        else if (field is ArkenNoteField5eSpellBlock) Create5eSpellBlockField(field as ArkenNoteField5eSpellBlock);
        else if (field is ArkenNoteFieldStatBlockDarkVigil) CreateDarkVigilStatField(field as ArkenNoteFieldStatBlockDarkVigil);
        else if (field is ArkenNoteFieldSize) CreateSizeFieldUI(field as ArkenNoteFieldSize);
        else if (field is ArkenNoteFieldIcon) CreateIconFieldUI(field as ArkenNoteFieldIcon);
        else if (field is ArkenNoteFieldControllable) CreateControllableFieldUI(field as ArkenNoteFieldControllable);
        else if (field is ArkenNoteFieldListener) CreateListenerFieldUI(field as ArkenNoteFieldListener);
        else if(field is ArkenNoteFieldRollableTable) CreateRollableTableField(field as ArkenNoteFieldRollableTable);
        else if (field is ArkenNoteField5e2024ItemBlock) Create5e2024ItemBlockField(field as ArkenNoteField5e2024ItemBlock);
        else if (field is ArkenNoteField5e2024SpellBlock) Create5e2024SpellBlockField(field as ArkenNoteField5e2024SpellBlock);
        else if (field is ArkenNoteField5e2024StatBlock) Create5e2024StatBlockField(field as ArkenNoteField5e2024StatBlock);
    }
    /// <summary>
    /// Each Create method below works the same way: it copies a prefab from GameObjectReference
    /// into the nest and initializes its component with this row's category as the parent and the
    /// same window. This row must be open, because otherwise nest is null.
    /// </summary>
    public void CreateTextFieldUI(ArkenNoteFieldText field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldText, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIText>().Initialize(field, myCategory, noteWindow);
    }
    public void CreateMediaFieldUI(ArkenNoteFieldMedia field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldMedia, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIMedia>().Initialize(field, myCategory, noteWindow);
    }
    public void CreateIconFieldUI(ArkenNoteFieldIcon field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldIcon, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIIcon>().Initialize(field, myCategory, noteWindow);
    }

    /// <summary>
    /// A nested folder gets its own ArkenNoteFieldUICategory, which builds its own nest inside this
    /// one when it opens.
    /// </summary>
    public void CreateCategoryFieldUI(ArkenNoteFieldCategory field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldCategory, nest.transform);
        clone.GetComponent<ArkenNoteFieldUICategory>().Initialize(field, myCategory, noteWindow);
    }
    public void CreateHLineFieldUI(ArkenNoteFieldHLine field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldHLine, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIHLine>().Initialize(field, myCategory, noteWindow);
    }
    public void CreateVisionFieldUI(ArkenNoteFieldVision field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldVision, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIVision>().Initialize(field, myCategory, noteWindow);
    }
    public void CreateControllableFieldUI(ArkenNoteFieldControllable field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldControllable, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIControllable>().Initialize(field, myCategory, noteWindow);
    }
    public void CreateListenerFieldUI(ArkenNoteFieldListener field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldListener, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIListener>().Initialize(field, myCategory, noteWindow);
    }

    public void CreateStatBlockField(ArkenNoteFieldStatCollection field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldStatBlockGeneric, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIStatBlock>().Initialize(field, myCategory, noteWindow);
    }

    public void CreateSizeFieldUI(ArkenNoteFieldSize field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldSize, nest.transform);
        clone.GetComponent<ArkenNoteFieldUISize>().Initialize(field, myCategory, noteWindow);
    }
    //DnD 5e stat block
    public void Create5eField(ArkenNoteFieldStatBlock5e field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteField5e2014StatBlock, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIStatBlock5e>().Initialize(field, myCategory, noteWindow);
    }
    public void Create5eItemBlockField(ArkenNoteField5eItemBlock field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteField5e2014ItemBlock, nest.transform);
        clone.GetComponent<ArkenNoteFieldUI5eItemBlock>().Initialize(field, myCategory, noteWindow);
    }
    public void Create5eSpellBlockField(ArkenNoteField5eSpellBlock field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteField5e2014SpellBlock, nest.transform);
        clone.GetComponent<ArkenNoteFieldUI5eSpellBlock>().Initialize(field, myCategory, noteWindow);
    }
    public void CreateDarkVigilStatField(ArkenNoteFieldStatBlockDarkVigil field)
    {
        Debug.Log("Creating DarkVigil statblock");
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldDarkVigilStatBlock, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIStatBlockDarkVigil>().Initialize(field, myCategory, noteWindow);
    }
    public void CreateRollableTableField(ArkenNoteFieldRollableTable field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteFieldRollableTable, nest.transform);
        clone.GetComponent<ArkenNoteFieldUIRollableTable>().Initialize(field, myCategory, noteWindow);
    }
    public void Create5e2024ItemBlockField(ArkenNoteField5e2024ItemBlock field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteField5e2024ItemBlock, nest.transform);
        clone.GetComponent<ArkenNoteFieldUI5e2024ItemBlock>().Initialize(field, myCategory, noteWindow);
    }
    public void Create5e2024SpellBlockField(ArkenNoteField5e2024SpellBlock field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteField5e2024SpellBlock, nest.transform);
        clone.GetComponent<ArkenNoteFieldUI5e2024SpellBlock>().Initialize(field, myCategory, noteWindow);
    }
    public void Create5e2024StatBlockField(ArkenNoteField5e2024StatBlock field)
    {
        GameObject clone = Instantiate(GameObjectReference.instance.noteField5e2024StatBlock, nest.transform);
        clone.GetComponent<ArkenNoteFieldUI5e2024StatBlock>().Initialize(field, myCategory, noteWindow);
    }
    #endregion
    /// <summary>
    /// Adds one row per frame, so a large folder does not stall a single frame. Closing the folder
    /// while this runs stops it through StopAllCoroutines. Only the root, and only when unlocked,
    /// gets the add-field button after the last field. The nest layout is refreshed once, after all
    /// rows exist.
    /// </summary>
    IEnumerator LoadFieldsOverTime()
    {
        foreach(var kvp in myCategory.GetFields.Ordered)
        {
            var field = kvp.Value;
            CreateFieldUI(field);
            yield return null;
        }
        if (parentCategory == null)
        {
            if (!NoteWindow.Locked)
            {
                GameObject add = Instantiate(GameObjectReference.instance.addNoteFieldButton, nest.transform);
                add.GetComponent<ArkenButton>().onClick.AddListener(noteWindow.AddNoteFieldPressed);
            }
        }
        UIUtilities.RefreshLayoutOneFrameDelay(nest.transform as RectTransform);
    }

    #region Right Clicks

    /// <summary>
    /// Right button only; other buttons do nothing here. Locked windows get no menu.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (noteWindow.Locked) return;
        if(eventData.button == PointerEventData.InputButton.Right)
        {
            CreateRightClickMenu();
        }
    }
    /// <summary>
    /// Opens the same menu without checking which button was used or whether the window is locked.
    /// Commands chosen from it are still ignored while locked, because ProcessRightClick checks the
    /// lock.
    /// </summary>
    void OnMouseLeftClick(PointerEventData eventData)
    {
        CreateRightClickMenu();
    }
    /// <summary>
    /// Menu paths use '|' to nest entries; the entries given a null property are the ones the
    /// deeper paths sit under. Each add entry carries this category so a new field lands in this
    /// folder.
    /// </summary>
    void CreateRightClickMenu()
    {
        var rc = UIUtilities.RightClickMenu("Note field options")
            .SetCustomButton("Copy", new RightClickProperty("copynotefield", new ContentItem("", myCategory), null));
            // Paste appears only when something has been copied and it is not an
            // ArkenNoteFieldStat.
            if (CopyPasteManager.PasteField() != null && CopyPasteManager.PasteField().GetType() != typeof(ArkenNoteFieldStat))
                rc.SetCustomButton("Paste", new RightClickProperty("pastenotefieldhere", new ContentItem("", CopyPasteManager.PasteField()), "Paste field: " + CopyPasteManager.PasteField().Name));
            rc.SetCustomButton("Rename", new RightClickProperty("renamecategoryfield"))
            .AddDivider()
            .SetCustomButton("Set Text Colour", new RightClickProperty("setcategorytextcolour"))
            .AddDivider()
            .SetCustomButton("Add Field", null)
            .SetCustomButton("Add Field|Folder", new RightClickProperty("add category field", new ContentItem("",myCategory), null))
            .SetCustomButton("Add Field|Horizontal Line", new RightClickProperty("add horizontal line", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Media", new RightClickProperty("add media field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Rollable Table", new RightClickProperty("add rollable table field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Text", new RightClickProperty("add text field", new ContentItem("", myCategory), null));

        // Icon, size, vision, controllable and listener fields are limited to one per note. When
        // the note already has one, its entry is shown greyed out with the reason instead of being
        // offered.
        if (noteWindow.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)))
        {
            rc.SetNonInteractiveButton("Add Field|Token Image / Icon", new RightClickProperty("", "This note already has an icon field attached"));
        }
        else
        {
            rc.SetCustomButton("Add Field|Token Image / Icon", new RightClickProperty("add icon field", new ContentItem("", myCategory), null));
        }
            rc.SetCustomButton("Add Field|Stat Blocks", null)
            .SetCustomButton("Add Field|Stat Blocks|Generic", null)
            .SetCustomButton("Add Field|Stat Blocks|5e", null)
            .SetCustomButton("Add Field|Stat Blocks|5.5e", null)
            .SetCustomButton("Add Field|Stat Blocks|Generic|Stat Block", new RightClickProperty("add statblock field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Stat Blocks|5e|Stat Block", new RightClickProperty("add 5estatblock field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Stat Blocks|5e|Item Block", new RightClickProperty("add 5eitemblock field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Stat Blocks|5e|Spell Block", new RightClickProperty("add 5espellblock field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Stat Blocks|5.5e|Stat Block", new RightClickProperty("add 5e2024statblock field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Stat Blocks|5.5e|Item Block", new RightClickProperty("add 5e2024itemblock field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Stat Blocks|5.5e|Spell Block", new RightClickProperty("add 5e2024spellblock field", new ContentItem("", myCategory), null))
            .SetCustomButton("Add Field|Properties", null);

        if (noteWindow.NoteFieldTypeExists(typeof(ArkenNoteFieldSize)))
        {
            rc.SetNonInteractiveButton("Add Field|Properties|Size", new RightClickProperty("", "This note already has a size field attached"));
        }
        else
        {
            rc.SetCustomButton("Add Field|Properties|Size", new RightClickProperty("add size field", new ContentItem("", myCategory), null));
        }
        if (noteWindow.NoteFieldTypeExists(typeof(ArkenNoteFieldVision)))
        {
            rc.SetNonInteractiveButton("Add Field|Properties|Vision", new RightClickProperty("", "This note already has a vision field attached"));
        }
        else
        {
            rc.SetCustomButton("Add Field|Properties|Vision", new RightClickProperty("add vision field", new ContentItem("", myCategory), null));
        }
        if (noteWindow.NoteFieldTypeExists(typeof(ArkenNoteFieldControllable)))
        {
            rc.SetNonInteractiveButton("Add Field|Properties|Controllable", new RightClickProperty("", "This note already has a controllable field attached"));
        }
        else
        {
            rc.SetCustomButton("Add Field|Properties|Controllable", new RightClickProperty("add controllable field", new ContentItem("", myCategory), null));
        }
        if (noteWindow.NoteFieldTypeExists(typeof(ArkenNoteFieldListener)))
        {
            rc.SetNonInteractiveButton("Add Field|Properties|Listener", new RightClickProperty("", "This note already has a listener field attached"));
        }
        else
        {
            rc.SetCustomButton("Add Field|Properties|Listener", new RightClickProperty("add listener field", new ContentItem("", myCategory), null));
        }
        // Only shown to admin accounts.
        if (AccountManager.AdminUser)
            rc.SetCustomButton("Add Field|Dark Vigil Stat Block", new RightClickProperty("add dark vigil stat field", new ContentItem("", myCategory), null));

        
        // Remove and move carry both this category and its parent so the handler can find the list
        // to change. ProcessRightClick in this class does not handle these commands or the add
        // commands.
        rc.SetCustomButton("Remove Field", new RightClickProperty("remove note field", new ContentItem("", new List<ArkenNoteField> { myCategory, parentCategory })))
        .AddDivider()
        .SetCustomButton("Move Up One", new RightClickProperty("move note field up", new ContentItem("", new List<ArkenNoteField> { myCategory, parentCategory }), "",true))
        .SetCustomButton("Move Down One", new RightClickProperty("move note field down", new ContentItem("", new List<ArkenNoteField> { myCategory, parentCategory }), "",true));

        rc.OnMenuClosed += RCMenuClosed;

        // The button event is static, so this handler stays attached only from the moment the menu
        // opens until RCMenuClosed removes it.
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        noteWindow.SubscribeToRightClick();
    }
    void ProcessRightClick(RightClickProperty value)
    {

        if (noteWindow.Locked) return;
        switch (value.Command)
        {
            // The undo point is taken before the colour prompt opens, so the state before the
            // change is the one recorded.
            case "setcategorytextcolour":
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetCategoryColour, MyCategory.TextColor, NoteDefaultValues._categoryDefaultColor);
                break;
            case "renamecategoryfield":
                PromptManager.InputPrompt("Set a new name for this folder", Rename, myCategory.Name);
                break;
            case "pastenotefieldhere":
                noteWindow.TriggerUndoPoint();
                // The pasted field goes into this folder. The window is then refreshed in full
                // instead of just this folder's nest.
                myCategory.AddNoteField(value.Data.Content as ArkenNoteField, -1);
                noteWindow.RefreshWindow();
                break;
            case "pastenotefieldproperties":
                noteWindow.TriggerUndoPoint();
                // Copies the settings of another category into this one. Calling Initialize again
                // applies the new colour and name to the row, and the subscribed flag keeps the
                // handlers from being added twice.
                myCategory.CopyProperties(value.Data.As < ArkenNoteFieldCategory>());
                Initialize(myCategory, parentCategory, NoteWindow);
                noteWindow.SaveNote();
                break;
        }
    }
    /// <summary>
    /// A callback from the colour prompt. The 'this == null' check uses Unity's rule that a
    /// destroyed object compares equal to null, so a row closed while the prompt was open is left
    /// alone.
    /// </summary>
    void SetCategoryColour(Color c)
    {
        if (this == null) return;
        myCategory.SetTextColour(c);
        myText.SetDefaultColour(c);
        myText.RefreshButton();
    }
    /// <summary>
    /// A null name returns with no change, and an empty name brings up an alert. The undo point is
    /// taken only after these checks, so a rejected name leaves no undo entry.
    /// </summary>
    void Rename(string newName)
    {
        if (this == null) return;

        if (newName == null) return;
        if (newName == string.Empty)
        {
            PromptManager.AlertPrompt("A folder must have a name! >:(");
            return;
        }
        noteWindow.TriggerUndoPoint();

        myCategory.SetName(newName);
        myText.Text = newName;
    }

    /// <summary>
    /// Removes the static handler so a later menu opened from another row does not also reach this
    /// one.
    /// </summary>
    void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }
    #endregion Right Clicks

    #region Dragging

    /// <summary>
    /// Called on each OnDrag event. A locked window cannot have its fields dragged.
    /// </summary>
    public void CreateDraggable()
    {
        if (noteWindow.Locked) return;
        UIUtilities.CreateDraggable(new ContentItem("", myCategory));
    }

    public void OnDrag(PointerEventData eventData)
    {
        CreateDraggable();
    }
    /// <summary>
    /// Shows the drop box only when the dragged item's type name contains ArkenNoteField, it is not
    /// this row's own category, and this category has a non-empty name. Example: dragging a text
    /// field from another folder shows this box; dragging this folder shows none on itself.
    /// </summary>
    void TestStartDrag(ContentItem item)
    {
        if (item.Content == null) return;
        if (item.Content.GetType().ToString().Contains("ArkenNoteField") && item.Content != myCategory && !string.IsNullOrEmpty(myCategory.Name))
        {
            dropBox.gameObject.SetActive(true);
        }
    }
    void DragContentEnded()
    {
        dropBox.gameObject.SetActive(false);
    }
    /// <summary>
    /// Destroys the nest, which is a sibling and so would otherwise stay behind with its child
    /// rows. Also removes the static drag handlers and the drop-box handler so they no longer
    /// reference this destroyed row.
    /// </summary>
    void OnDestroy()
    {
        if (nest != null)
        {
            Destroy(nest);
        }
        dropBox.OnContentItemSet -= FieldAddedFromDropBox;
        DraggedContent.OnContentDragStarted -= TestStartDrag;
        DraggedContent.OnContentDragEnded -= DragContentEnded;
    }
    #endregion
}
