/*
 * Widget for one stat inside a stat collection, showing the stat's name, a current-value box and
 * an optional second box that holds either a numeric maximum or free text. Edits in the boxes go
 * straight to the stat model through onValueChanged listeners, and MinMax stats are clamped
 * between 0 and their maximum. Colours, renaming, removal and property paste come from a
 * right-click menu opened on mouse down. The widget also shows whether the stat is the note's
 * indicated stat, following the stat's OnStatIndicatorStateChanged event. Tab and Shift+Tab move
 * focus between the two boxes.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Arken.UI;

namespace Arken.ContentContainers
{
    public class ArkenNoteFieldUIStat : ArkenNoteFieldUIBase
    {
        private ArkenNoteFieldStat myStat;
        /// <summary>
        /// Collection that owns the stat; Order and RemoveStat work through it rather than through
        /// a category.
        /// </summary>
        private ArkenNoteFieldStatCollection myCollection;

        public ArkenText statName;
        public ArkenInputField currentValField;
        public ArkenInputField otherValField;
        public ArkenButton fieldindicatedBtn;

        public List<ArkenUIImage> bgImages;

        public Sprite statVisibleSprite;
        public Sprite statNotShownSprite;

        private List<GameObject> colorPrompts;

        /// <summary>
        /// Chooses what the second box means: true stores it as a numeric maximum through
        /// SetMaxValue, and false stores it as raw text through SetAltValue.
        /// </summary>
        public bool altFieldIsNumber;

        #region set up
        public void Initialize(ArkenNoteFieldStat stat, ArkenNoteFieldStatCollection collection, StandaloneNoteWindow window)
        {
            myStat = stat;
            myCollection = collection;
            // Stats belong to a collection, not a category, so this stays null.
            parentCategory = null;
            noteWindow = window;

            statName.Text = myStat.Name;

            if (currentValField != null)
            {
                currentValField.text = stat.CurrentValue.ToString();
                currentValField.onValueChanged.AddListener(delegate (string s) { SetCurrentVal(s); });
                // Passes a fully transparent background colour for the box.
                currentValField.OverrideDefaultBGColour(new Color(0, 0, 0, 0));
            }

            if (otherValField != null)
            {
                otherValField.text = stat.MaxValue.ToString();
                if (altFieldIsNumber)
                {
                    otherValField.onValueChanged.AddListener(delegate (string s) { SetMaxValue(s); });
                }
                else
                {
                    otherValField.onValueChanged.AddListener(delegate (string s) { SetAltValue(s); });
                }
                otherValField.OverrideDefaultBGColour(new Color(0, 0, 0, 0));
            }

            if (fieldindicatedBtn != null)
            {
                // The button starts in the state the note reports for this stat, with the matching
                // sprite.
                fieldindicatedBtn.toggledOn = window.MyNoteContent.As<ArkenNoteUpgrade>().StatIsIndicated(stat);
                fieldindicatedBtn.gameObject.GetComponent<ArkenUIImage>().sprite = fieldindicatedBtn.toggledOn ? statVisibleSprite : statNotShownSprite;
                fieldindicatedBtn.RefreshButton();
            }

            foreach (ArkenUIImage im in bgImages)
            {
                im.color = myStat.FieldColour;
            }

            currentValField.OverrideDefaultColour(stat.CurrentValueTextColour);

            if (otherValField != null)
            {
                otherValField.OverrideDefaultColour(stat.MaxValueColour);
            }
            
            statName.color = stat.NameTextColour;

            //events
            stat.OnStatIndicatorStateChanged -= SetIndicatorButtonState;
            // Removing the handler before adding it keeps a single subscription when Initialize
            // runs again, as it does after a property paste.
            stat.OnStatIndicatorStateChanged += SetIndicatorButtonState;

            //subscribe
            foreach (PassClickToOther clickReader in clickReaders)
            {
                // Subscribes to mouse down rather than click; ProcessClick then opens the menu
                // only for the right button.
                clickReader.MouseDownSubscribe(ProcessClick);
            }

            //lock mode
            if (currentValField != null)
            {
                currentValField.interactable = !window.Locked;
            }

            if (otherValField != null)
            {
                otherValField.interactable = !window.Locked;
            }

            Initialize(myStat);
        }
        #endregion

        #region update
        private void Update()
        {
            // Tab moves from the current box to the second one and Shift+Tab moves back; any other
            // focus is left alone.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (!InputManager.ShiftHeld)
                {
                    if (currentValField.isFocused && otherValField != null)
                    {
                        otherValField.Select();
                    }
                }
                else
                {
                    if (otherValField != null && otherValField.isFocused)
                    {
                        currentValField.Select();
                    }
                }
            }
        }
        #endregion

        #region property access
        public ArkenNoteFieldStat MyField
        {
            get
            {
                return myStat;
            }
        }

        /// <summary>
        /// Index of this stat in its collection; RemoveStat passes it to remove the block.
        /// </summary>
        public int Order
        {
            get
            {
                return myCollection.OrderForStat(myStat);
            }
        }
        #endregion

        #region value setting
        public void SetCurrentVal(string value)
        {
            if (myStat.StatType == ArkenNoteFieldStat.StatFieldType.MinMax)
            {
                //set min max
                float val;
                if (!float.TryParse(value, out val))
                {
                    return;
                }

                // MaxValue must hold numeric text here, because float.Parse throws otherwise.
                float max = float.Parse(myStat.MaxValue);

                // For example, with a max of 10, typing 15 gives 10 with the warning, typing -3
                // gives 0 with no warning because only values above the maximum raise it, and
                // typing 7 is stored as it is.
                float clampVal = Mathf.Clamp(val, 0, max);

                if (val > clampVal)
                {
                    PromptManager.TempPrompt("Value must be equal or lower than the maximum value", 1.5f);
                }

                // Only out-of-range input is replaced. Setting text fires onValueChanged again with
                // the clamped value. That second call is in range, so it is stored.
                if (clampVal != val)
                {
                    currentValField.text = clampVal.ToString();
                    return;
                }

                // An undo point is taken only for a value that will actually be stored.
                noteWindow.TriggerUndoPoint();

                myStat.SetCurrentValue(val.ToString());
            }
            else
            {
                //set raw text
                noteWindow.TriggerUndoPoint();

                // Stats that aren't MinMax store any text, including an empty string.
                myStat.SetCurrentValue(value);
            }
        }

        public void SetAltValue(string value)
        {
            //set raw text

            myStat.SetMaxValue(value);
        }

        public void SetMinValue(string value)
        {
            myStat.SetMinValue(value);
        }

        public void SetMaxValue(string value)
        {
            float val;

            // Non-numbers are dropped, and a number is stored in float form, so "07" becomes "7".
            if (!float.TryParse(value, out val))
            {
                return;
            }

            noteWindow.TriggerUndoPoint();

            myStat.SetMaxValue(val.ToString());
        }

        public void RemoveStat()
        {
            noteWindow.TriggerUndoPoint();

            // Order is read while the stat is still in the collection, then the widget is
            // destroyed.
            myCollection.RemoveSingleStatBlock(Order);
            Destroy(gameObject);
        }
        #endregion

        #region indicated Stat

        public void Toggleindicated()
        {
            // Only the note is changed here; the button's look changes in SetIndicatorButtonState
            // when the stat raises its event.
            noteWindow.MyNoteContent.As<ArkenNoteUpgrade>().SetIndicatedStat(myStat);
            noteWindow.SaveNote();
        }

        private void SetIndicatorButtonState(bool val)
        {
            // The event lives on the stat model and can fire after this widget is destroyed;
            // Unity's null check catches that case.
            if (!this)
            {
                return;
            }

            // Stat layouts without the button ignore the state.
            if (fieldindicatedBtn == null)
            {
                return;
            }

            fieldindicatedBtn.toggledOn = val;
            fieldindicatedBtn.gameObject.GetComponent<ArkenUIImage>().sprite = fieldindicatedBtn.toggledOn ? statVisibleSprite : statNotShownSprite;
            fieldindicatedBtn.RefreshButton();
        }
        #endregion

        #region base methods and properties
        private void Rename(string newName)
        {
            // Skips the rename if the widget was destroyed while the rename prompt was open.
            if (this == false)
            {
                return;
            }

            if (newName == null)
            {
                return;
            }

            noteWindow.TriggerUndoPoint();
            myStat.SetName(newName);

            statName.Text = newName;
            Save();
        }
        private void ProcessRightClick(RightClickProperty value)
        {
            if (noteWindow.Locked)
            {
                return;
            }

            string command = value.Command;

            switch (command)
            {
                case "RemoveStatBlock":
                    RemoveStat();
                    break;
                    
                case "renamestatfield":
                    PromptManager.InputPrompt("Set a new name for this stat field", delegate(string s) { Rename(s); }, myStat.Name, TMP_InputField.ContentType.Standard);
                    break;

                case "set border colour":
                    // Each colour case takes the undo point when its prompt opens.
                    noteWindow.TriggerUndoPoint();
                    PromptManager.ColourPrompt(gameObject, SetFieldColour, myStat.FieldColour, NoteDefaultValues._textFieldHeadingDefaultColor, true);
                    break;

                case "set current val colour":
                    noteWindow.TriggerUndoPoint();
                    PromptManager.ColourPrompt(gameObject, SetCurrentValueColour, myStat.CurrentValueTextColour, NoteDefaultValues._textFieldHeadingDefaultColor, true);
                    break;

                case "set max val colour":
                    noteWindow.TriggerUndoPoint();
                    PromptManager.ColourPrompt(gameObject, SetMaxValueColour, myStat.MaxValueColour, NoteDefaultValues._textFieldHeadingDefaultColor, true);
                    break;

                case "set name colour":
                    noteWindow.TriggerUndoPoint();
                    PromptManager.ColourPrompt(gameObject, SetNameColour, myStat.NameTextColour, NoteDefaultValues._textFieldHeadingDefaultColor, true);
                    break;

                case "pastenotefieldproperties":
                    noteWindow.TriggerUndoPoint();
                    // Copies the clipboard stat's properties, then reruns Initialize so the name,
                    // values and colours are redrawn from the model.
                    myStat.CopyProperties(value.Data.As<ArkenNoteFieldStat>());
                    Initialize(myStat, myCollection, NoteWindow);
                    break;
            }
        }

        public void Save()
        {
            noteWindow.SaveNote();
        }

        private void SetFieldColour(Color c)
        {
            // Paints every background image and stores the colour on the stat.
            foreach (ArkenUIImage im in bgImages)
            {
                im.color = c;
            }

            myStat.SetFieldColour(c);
        }

        private void SetCurrentValueColour(Color c)
        {
            // Sets the text colour now and also passes it as the box's override default colour.
            currentValField.textComponent.color = c;
            myStat.SetCurrentValueTextColour(c);

            currentValField.OverrideDefaultColour(myStat.CurrentValueTextColour);
        }

        private void SetMaxValueColour(Color c)
        {
            otherValField.textComponent.color = c;
            myStat.SetMaxValueColour(c);

            otherValField.OverrideDefaultColour(myStat.MaxValueColour);
        }

        private void SetNameColour(Color c)
        {
            statName.color = c;
            myStat.SetNameTextColour(c);
        }

        public void ProcessClick(PointerEventData eventData)
        {
            if (noteWindow.Locked)
            {
                return;
            }

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");

                menu.SetCustomButton("Remove Stat", new RightClickProperty("RemoveStatBlock"));
                menu.SetCustomButton("Rename", new RightClickProperty("renamestatfield"));

                //copy/paste
                menu.SetCustomButton("Copy Field", new RightClickProperty("copynotefield", new ContentItem("", myStat, false)));
                Debug.Log("Paste field: " + CopyPasteManager.PasteField());

                // Paste is offered only when the copied field's exact type is ArkenNoteFieldStat,
                // because GetType equality doesn't match subclasses.
                if (CopyPasteManager.PasteField() != null && CopyPasteManager.PasteField().GetType() == typeof(ArkenNoteFieldStat))
                {
                    menu.SetCustomButton("Paste Field properties", new RightClickProperty("pastenotefieldproperties", new ContentItem("", CopyPasteManager.PasteField(), false), "Copy the properties of the copied field to this field"));
                }

                menu.AddDivider();

                menu.SetCustomButton("Set name colour", new RightClickProperty("set name colour"));
                menu.SetCustomButton("Set border colour", new RightClickProperty("set border colour"));
                menu.SetCustomButton("Set current value colour", new RightClickProperty("set current val colour"));

                // The max value colour entry needs the second box, which SetMaxValueColour writes
                // to.
                if (otherValField != null)
                {
                    menu.SetCustomButton("Set max value colour", new RightClickProperty("set max val colour"));
                }

                menu.OnMenuClosed += RCMenuClosed;

                // Held only while the menu is open; RCMenuClosed and OnDestroy remove it.
                RightClickButton2.OnButtonPressed += ProcessRightClick;
                noteWindow.SubscribeToRightClick();
            }
        }

        private void RCMenuClosed()
        {
            RightClickButton2.OnButtonPressed -= ProcessRightClick;
            noteWindow.RCMenuDestroyed();
        }

        private void OnDestroy()
        {
            RightClickButton2.OnButtonPressed -= ProcessRightClick;
            // The stat model outlives this widget, so its event must drop the handler here.
            myStat.OnStatIndicatorStateChanged -= SetIndicatorButtonState;
        }

        public void CreateDraggable()
        {
            if (noteWindow.Locked)
            {
                return;
            }

            // The dragged item carries the stat model, not this widget.
            UIUtilities.CreateDraggable(new ContentItem("", myStat, false));
        }
        #endregion
    }
}
