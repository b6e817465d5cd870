/*
 * Displays a stat collection note field in Unity UI as a heading, a border and one instantiated
 * prefab per stat, chosen by the stat's type, plus an add button while the note window is
 * unlocked. Initialize must run first: it binds the backing collection, hooks click readers and
 * the collection's refresh event, builds the stat objects and then sizes them. Each menu this
 * block opens subscribes ProcessRightClick to the static button event until the menu closes, and
 * that handler maps command strings to prompts, colour changes, zoom, paste and removal. Edits
 * take an undo point first, and several of them save the note afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DrasavoNoteFieldUIStatBlock : DrasavoNoteFieldUIBase
{
    public Transform statHolder;
    public DrasavoText fieldName;
    public DrasavoUIImage borderImg;

    /// <summary>
    /// Keeps the most recently built add button so SetSize can scale it; it stays null if the
    /// window was locked on every rebuild.
    /// </summary>
    private GameObject addStatBtn;

    private DrasavoNoteFieldStatCollection myField;

    /// <summary>
    /// Maps each stat to the object built for it; it is replaced on every rebuild and read by
    /// SetSize for scaling.
    /// </summary>
    private Dictionary<DrasavoNoteFieldStat, GameObject> statFields;

    public void Initialize(DrasavoNoteFieldStatCollection stats, DrasavoNoteFieldCategory pCategory,
        StandaloneNoteWindow window)
    {
        myField = stats;
        this.parentCategory = pCategory;
        this.noteWindow = window;
        fieldName.Text = stats.Name;
        borderImg.color = stats.BorderColor;
        fieldName.color = stats.HeadingColor;

        foreach (PassClickToOther b in clickReaders)
        {
            b.MouseClickSubscribe(ProcessClick);
        }

        // Must run before SetSize, because SetSize iterates statFields, which is only assigned
        // inside CreateStatFields.
        CreateStatFields();

        SetSize();
        mainDragPoint.SetActive(!window.Locked);

        // Removing before adding leaves one handler even when Initialize runs again on the same
        // collection.
        myField.OnUIRefreshRequired -= CreateStatFields;
        myField.OnUIRefreshRequired += CreateStatFields;

        Initialize(myField);
    }

    /// <summary>
    /// The backing field that this UI represents
    /// </summary>
    public DrasavoNoteFieldStatCollection MyField => myField;

    /// <summary>
    /// The order in the note window this is
    /// </summary>
    public override int Order => parentCategory.GetFields.GetOrderForEntry(myField);

    /// <summary>
    /// Rebuilds the stat objects from scratch: the holder is cleared, then one prefab per entry is
    /// created in AllStats order. Stat types other than Single, Split and MinMax get no object and
    /// no dictionary entry. Dictionary.Add throws if the same stat is enumerated twice.
    /// </summary>
    private void CreateStatFields()
    {
        statFields = new Dictionary<DrasavoNoteFieldStat, GameObject>();

        UIUtilities.ClearButtons(statHolder);
        foreach (KVPOrderedList<DrasavoNoteFieldStat>.KVPEntry<DrasavoNoteFieldStat> kvp in myField.AllStats)
        {
            GameObject go = null;
            if (kvp.Value.StatType == DrasavoNoteFieldStat.StatFieldType.Single)
            {
                go = Instantiate(GameObjectReference.instance.noteFieldStatBlockGenericSingleStatObject, statHolder);
            }
            else if (kvp.Value.StatType == DrasavoNoteFieldStat.StatFieldType.Split)
            {
                go = Instantiate(GameObjectReference.instance.noteFieldStatBlockGenericSplitStatObject, statHolder);
            }
            else if (kvp.Value.StatType == DrasavoNoteFieldStat.StatFieldType.MinMax)
            {
                go = Instantiate(GameObjectReference.instance.noteFieldStatBlockGenericMinMaxStatObject, statHolder);
            }

            if (go != null)
            {
                go.GetComponent<DrasavoNoteFieldUIStat>().Initialize(kvp.Value, myField, noteWindow);
                statFields.Add(kvp.Value, go);
            }
        }

        // The add button is created after the stats, so it sits last in the holder.
        if (!noteWindow.Locked)
        {

            GameObject addStatButton = Instantiate(GameObjectReference.instance.noteFieldStatBlockGenericAddStatButton, statHolder);
            addStatButton.GetComponent<DrasavoButton>().onClick.AddListener(OpenAddStatMenu);
            addStatBtn = addStatButton;
        }

    }

    /// <summary>
    /// Commands are matched as exact strings, and unmatched commands fall through and do nothing. A
    /// locked window ignores every command, including ones already queued from an open menu.
    /// </summary>
    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked) return;
        switch (value.Command)
        {
            case "Add Single Stat Field":
                PromptManager.InputPrompt("Enter a name for your stat:", AddSingleStatBlock);
                break;

            case "Add Split Stat Field":
                PromptManager.InputPrompt("Enter a name for your stat:", AddSplitStatBlock);
                break;

            case "Add Min/Max Stat Field":
                PromptManager.InputPrompt("Enter a name for your stat:", AddMinMaxStatBlock);
                break;

            case "renamestatblockfield":
                // The prompt is prefilled with the current name.
                PromptManager.InputPrompt("Set a new name for this stat collection field", Rename, myField.Name);

                break;

            case "setbordercolour":
                // The undo point is taken before the prompt opens, because SetBorderColour and
                // SetHeadingColour take none themselves.
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(this.gameObject, SetBorderColour, myField.BorderColor,
                    NoteDefaultValues._fieldDefaultColor);
                break;

            case "setheadingcolour":
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(this.gameObject, SetHeadingColour, myField.HeadingColor,
                    NoteDefaultValues._textFieldHeadingDefaultColor);
                break;

            case "remove note field":
                // Destroying the object runs OnDestroy, which drops both event subscriptions.
                Destroy(gameObject);
                break;
            
            case "increase stat size":
                // Zoom is stored on the backing field, and SetSize then reapplies it to the border
                // height and the stat scales.
                myField.ZoomLevelUp();
                SetSize();

                break;

            case "decrease stat size":
                myField.ZoomLevelDown();
                SetSize();

                break;

            case "pastenotefieldproperties":
                noteWindow.TriggerUndoPoint();
                myField.CopyProperties(value.Data.As<DrasavoNoteFieldStatCollection>());
                // The whole UI is re-initialised so the copied name, colours and stats appear.
                // This runs the full Initialize again, which keeps a single subscription for the
                // click readers and OnUIRefreshRequired.
                Initialize(myField, parentCategory, NoteWindow);
                noteWindow.SaveNote();
                break;
            
            case "pastenotefieldhere":
                
                noteWindow.TriggerUndoPoint();
                
                // Inserts the pasted field directly after this one: if this field has order 2, the
                // new field goes in at 3.
                parentCategory.AddNoteField(value.Data.Content as DrasavoNoteField, 
                    parentCategory.OrderForNoteField(myField)+1);
                
                noteWindow.RefreshWindow();

                break;
        }
    }

    /// <summary>
    /// A null name returns before any undo point is taken or anything changes. The three add
    /// methods differ only in the stat type they pass, and each rebuilds the UI after saving.
    /// </summary>
    private void AddSingleStatBlock(string name)
    {
        if(name == null) return;
        noteWindow.TriggerUndoPoint();
        myField.AddStatBlock(name, DrasavoNoteFieldStat.StatFieldType.Single);

        Save();
        CreateStatFields();
    }

    private void AddSplitStatBlock(string name)
    {
        if(name == null) return;
        noteWindow.TriggerUndoPoint();
        myField.AddStatBlock(name, DrasavoNoteFieldStat.StatFieldType.Split);

        Save();
        CreateStatFields();
    }

    private void AddMinMaxStatBlock(string name)
    {
        if(name == null) return;
        noteWindow.TriggerUndoPoint();
        myField.AddStatBlock(name, DrasavoNoteFieldStat.StatFieldType.MinMax);

        Save();
        CreateStatFields();
    }
    
    private void Rename(string newName)
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so a prompt
        // callback arriving later does nothing.
        if (this == null)
        {
            return;
        }

        if (newName == null)
        {
            return;
        }


        noteWindow.TriggerUndoPoint();
        myField.SetName(newName);
        fieldName.Text = newName;
        Save();
    }

    /// <summary>
    /// Updates both the UI text and the backing field, but does not save the note itself.
    /// </summary>
    private void SetHeadingColour(Color c)
    {
        if (this == null)
        {
            return;
        }

        fieldName.color = c;
        myField.SetHeadingColor(c);
    }

    private void SetBorderColour(Color c)
    {
        if (this == null)
        {
            return;
        }

        borderImg.color = c;
        myField.SetBorderColor(c);
    }

    /// <summary>
    /// Save the note if needed
    /// </summary>
    public void Save()
    {
        noteWindow.SaveNote();
    }

    /// <summary>
    /// Opens a menu on the stat block allowing for a new stat type to be chosen
    /// </summary>
    public void OpenAddStatMenu()
    {
        if (noteWindow.Locked) return;
        // Offers only the three add commands; the fuller menu comes from ProcessClick.
        RightClickMenu2 rcMenu = UIUtilities.RightClickMenu("Stat block options");

        rcMenu.SetCustomButton("Add Single Stat Field", new RightClickProperty("Add Single Stat Field"));
        rcMenu.SetCustomButton("Add Split Stat Field", new RightClickProperty("Add Split Stat Field"));
        rcMenu.SetCustomButton("Add Min/Max Stat Field", new RightClickProperty("Add Min/Max Stat Field"));
        rcMenu.OnMenuClosed += RCMenuClosed;

        // The event is static, so the handler stays attached until RCMenuClosed or OnDestroy
        // removes it.
        RightClickButton2.OnButtonPressed += ProcessRightClick;

        noteWindow.SubscribeToRightClick();
    }

    /// <summary>
    /// Builds the full right-click menu: add commands, colours, zoom, rename and the shared field
    /// options.
    /// </summary>
    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked) return;
        RightClickMenu2 rcMenu = UIUtilities.RightClickMenu("Stat block options");


        rcMenu.SetCustomButton("Add Single Stat Field",
            new RightClickProperty("Add Single Stat Field"));
        rcMenu.SetCustomButton("Add Split Stat Field",
            new RightClickProperty("Add Split Stat Field"));
        rcMenu.SetCustomButton("Add Min/Max Stat Field",
            new RightClickProperty("Add Min/Max Stat Field"));
        rcMenu.AddDivider();
        
        rcMenu.SetCustomButton("Set Border Colour",
            new RightClickProperty("setbordercolour"));
        rcMenu.SetCustomButton("Set Name Colour",
            new RightClickProperty("setheadingcolour"));
        rcMenu.AddDivider();

        rcMenu.SetCustomButton("Increase stat size", new RightClickProperty("increase stat size", ""));
        rcMenu.SetCustomButton("Decrease stat size", new RightClickProperty("decrease stat size", ""));

        rcMenu.AddDivider();
        
        rcMenu.SetCustomButton("Rename",
            new RightClickProperty("renamestatblockfield"));


        // Appends further buttons from NoteRightClickFieldOptions, based on this field, its
        // category and the note content.
        NoteRightClickFieldOptions.SetRightClickValues(rcMenu, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());
        
        
        rcMenu.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessRightClick;

        noteWindow.SubscribeToRightClick();
    }

    /// <summary>
    /// Unsubscribing here stops button presses in later menus from reaching this block.
    /// </summary>
    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }

    public void CreateDraggable()
    {
        if (noteWindow.Locked) return;
        // Wraps the backing field in a ContentItem with an empty label for dragging.
        UIUtilities.CreateDraggable(new ContentItem("", myField));
    }

    private void SetSize()
    {
        // The height is 250 × Lerp(1, UIPercentage, 0.5) × ZoomLevel, and the width is kept. For
        // example, UIPercentage 1.5 gives 1.25, so at zoom 2 the height is 250 × 1.25 × 2 = 625.
        borderImg.GetComponent<DrasavoUIImage>().extraMultiplier = MyField.ZoomLevel;

        (borderImg).rectTransform.sizeDelta = new Vector2(borderImg.rectTransform.sizeDelta.x, 250 * Mathf.Lerp(1, UISettings.UIPercentage, 0.5f) * myField.ZoomLevel);

        foreach (var o in statFields.Values)
        {
            o.transform.localScale = Vector3.one * myField.ZoomLevel;
        }

        if (addStatBtn != null)
        {
            addStatBtn.transform.localScale = Vector3.one * myField.ZoomLevel;
        }

        // The holder and the parent are both refreshed one frame later, so their layouts pick up
        // the new sizes and scales.
        UIUtilities.RefreshLayoutOneFrameDelay(statHolder as RectTransform);
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    /// <summary>
    /// Removes the collection and static-event handlers so neither calls into this component after
    /// it is gone.
    /// </summary>
    private void OnDestroy()
    {
        myField.OnUIRefreshRequired -= CreateStatFields;
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }
}
