/*
 * Binds a vision note field's model to its checkboxes, sliders and heading label. Initialize loads
 * the model's values into the widgets and hooks the click readers to a context menu, while the
 * public setters are widget callbacks that write one value to the model and save the note at once.
 * The context menu offers a heading colour and the shared field options, and ProcessRightClick
 * stays attached to the shared RightClickButton2 event only while that menu is open.
 */
using Michsky.UI.Dark;
using UnityEngine;
using UnityEngine.EventSystems;

public class DrasavoNoteFieldUIVision : DrasavoNoteFieldUIBase
{
    public DrasavoCheckbox visionStateToggle;
    public DrasavoCheckbox visionWorksWhileHiddenToggle;
    public DrasavoSlider visionDistanceSlider;
    public DrasavoSlider visionFOVSlider;
    public DrasavoSlider visionDirectionSlider;
    public DrasavoCheckbox darkVisionCheckbox;
    public DrasavoCheckbox nightVisionCheckbox;

    public DrasavoText headingText;

    private DrasavoNoteFieldVision myVision;

    public void Initialize(DrasavoNoteFieldVision vision, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myVision = vision;

        parentCategory = pCategory;
        noteWindow = window;

        visionStateToggle.isOn = myVision.VisionActivated;
        visionWorksWhileHiddenToggle.isOn = myVision.VisionWorksWhileHidden;
        visionDistanceSlider.value = myVision.VisionDistance;
        visionFOVSlider.value = myVision.VisionFOV;
        visionDirectionSlider.value = myVision.VisionDirection;
        headingText.color = myVision.HeadingColor;

        darkVisionCheckbox.isOn = vision.DarkVision;
        nightVisionCheckbox.isOn = vision.NightVision;

        for (int i = 0; i < clickReaders.Count; i++)
        {
            clickReaders[i].MouseClickSubscribe(ProcessClick);
        }
        // On a locked window the two toggles and the distance and direction sliders are disabled
        // and the drag handle is hidden.
        visionStateToggle.interactable = !window.Locked;
        visionWorksWhileHiddenToggle.interactable = !window.Locked;
        visionDistanceSlider.interactable = !window.Locked;
        visionDirectionSlider.interactable = !window.Locked;

        mainDragPoint.SetActive(!window.Locked);

        Initialize(myVision);
    }

    /// <summary>
    /// Read-only access to the model this row edits.
    /// </summary>
    public DrasavoNoteFieldVision MyField => myVision;

    public override int Order
    {
        get
        {
            return parentCategory.GetFields.GetOrderForEntry(myVision);
        }
    }

    public void SetVisionState(bool val)
    {
        myVision.SetVisionActivated(val);
        Save();
    }

    public void SetVisionWorksWhileHidden(bool val)
    {
        myVision.SetVisionWorksWhileHidden(val);
        Save();
    }
    
    public void SetVisionDistance(float val)
    {
        myVision.SetVisionDistance(val);
        Save();
    }

    /// <summary>
    /// The slider's float is truncated to an int before storing, e.g. 44.9 becomes 44;
    /// SetVisionDirection does the same.
    /// </summary>
    public void SetVisionFOV(float val)
    {
        myVision.SetVisionFOV((int)val);
        Save();
    }

    public void SetVisionDirection(float val)
    {
        myVision.SetVisionDirection((int)val);
        Save();
    }

    /// <summary>
    /// After the model sets darkvision, the nightvision checkbox is reloaded from the model so it
    /// shows any change the model made to that flag; SetNightvision does the same in the other
    /// direction.
    /// </summary>
    public void SetDarkvision(bool val)
    {
        myVision.SetDarkVision(val);
        nightVisionCheckbox.isOn = myVision.NightVision;
        Save();
    }

    public void SetNightvision(bool val)
    {
        myVision.SetNightVision(val);
        darkVisionCheckbox.isOn = myVision.DarkVision;
        Save();
    }

    /// <summary>
    /// Prompt callback for the heading colour; the undo point was recorded when the prompt was
    /// opened.
    /// </summary>
    public void SetHeadingColour(Color c)
    {
        headingText.color = c;
        myVision.SetHeadingColor(c);
        Save();
    }

    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked) return;

        switch (value.Command)
        {
            case "setheadingcolour":
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetHeadingColour, myVision.HeadingColor, NoteDefaultValues._visionFieldHeadingDefaultColor, true);
                break;

            case "pastenotefieldhere":
                noteWindow.TriggerUndoPoint();
                // Inserts the pasted field just after this one, e.g. at 4 if this field's order is
                // 3, then refreshes the window.
                parentCategory.AddNoteField(value.Data.Content as DrasavoNoteField, parentCategory.OrderForNoteField(myVision) + 1);
                noteWindow.RefreshWindow();
                break;
        }
    }

    public void Save()
    {
        Debug.Log("Save");
        noteWindow.SaveNote();
    }

    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked) return;

        RightClickMenu2 rc = UIUtilities.RightClickMenu("Note field options");
        rc.SetCustomButton("Set Heading Colour", new RightClickProperty("setheadingcolour", null));

        rc.AddDivider();

        NoteRightClickFieldOptions.SetRightClickValues(rc, myVision, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());

        // The handler added below is removed in RCMenuClosed and again in OnDestroy, so it only
        // hears presses while this row's menu is open.
        rc.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessRightClick;
        noteWindow.SubscribeToRightClick();
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }

    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    /// <summary>
    /// Starts a drag carrying the vision model; a locked window blocks it.
    /// </summary>
    public void CreateDraggable()
    {
        if (noteWindow.Locked) return;
        UIUtilities.CreateDraggable(new ContentItem("", myVision));
    }
}
