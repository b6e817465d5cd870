/*
 * Widget for a size field, with an input box for the square size and a heading whose colour can be
 * changed. Typed sizes are parsed, stored on the field model, and then the note is saved. The
 * heading colour is set through a colour prompt opened from the right-click menu. Editing, menu
 * actions and dragging are refused while the note window is locked, and the right-click handler
 * stays on the static event only while its menu is open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Arken.UI;

namespace Arken.ContentContainers
{
    public class ArkenNoteFieldUISize : ArkenNoteFieldUIBase
    {
        public ArkenInputField sizeInput;
        public ArkenText headingText;

        /// <summary>
        /// Size model this widget reads and writes; Order and the menu options look it up in the
        /// parent category.
        /// </summary>
        private ArkenNoteFieldSize mySize;

        #region set up
        public void Initialize(ArkenNoteFieldSize size, ArkenNoteFieldCategory pCategory, StandaloneNoteWindow window)
        {
            mySize = size;
            parentCategory = pCategory;
            noteWindow = window;

            //input settings
            sizeInput.text = mySize.SquareSize.ToString();

            //ui display
            headingText.color = mySize.HeadingColor;

            //subscribe
            foreach (PassClickToOther clickReader in clickReaders)
            {
                clickReader.MouseClickSubscribe(ProcessClick);
            }

            //lock mode
            sizeInput.interactable = !window.Locked;
            // A locked window gets a read-only box and no drag handle.
            mainDragPoint.SetActive(!window.Locked);

            Initialize(mySize);
        }
        #endregion

        #region property access
        public ArkenNoteFieldSize MyField
        {
            get
            {
                return mySize;
            }
        }

        public override int Order { get { return parentCategory.GetFields.GetOrderForEntry(mySize); } }
        #endregion

        #region header colour
        public void SetSize(string val)
        {
            // Empty text, a lone "." and anything float.TryParse rejects leave the stored size
            // unchanged, so half-typed input does nothing; for example, "2.5" stores 2.5 and
            // saves.
            if (string.IsNullOrEmpty(val))
            {
                return;
            }

            if (val == ".")
            {
                return;
            }

            float value;
            if (!float.TryParse(val, out value))
            {
                return;
            }

            mySize.SetSquareSize(value);

            Save();
        }

        /// <summary>
        /// Called by the colour prompt with the chosen colour; it updates the model but doesn't
        /// save the note itself.
        /// </summary>
        public void SetHeadingColour(Color c)
        {
            headingText.color = c;
            mySize.SetHeadingColor(c);
        }

        #endregion

        #region notewindow
        private void ProcessRightClick(RightClickProperty value)
        {
            if (noteWindow.Locked)
            {
                return;
            }

            string command = value.Command;

            switch (command)
            {
                case "setheadingcolour":
                    // The undo point is taken when the prompt opens, before any colour is picked.
                    noteWindow.TriggerUndoPoint();
                    PromptManager.ColourPrompt(gameObject, SetHeadingColour, mySize.HeadingColor, NoteDefaultValues._sizeFieldHeadingDefaultColor, true);
                    break;

                case "pastenotefieldhere":
                    noteWindow.TriggerUndoPoint();
                    // Inserts the copied field directly after this one; a size field at order 3
                    // puts the pasted field at 4, and the window is then rebuilt to show it.
                    parentCategory.AddNoteField(value.Data.Content as ArkenNoteField, parentCategory.OrderForNoteField(mySize) + 1);
                    noteWindow.RefreshWindow();
                    break;
            }
        }

        public void Save()
        {
            noteWindow.SaveNote();
        }

        public void ProcessClick(PointerEventData eventData)
        {
            if (noteWindow.Locked)
            {
                return;
            }

            RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");

            menu.SetCustomButton("Set Heading Colour", new RightClickProperty("setheadingcolour"));
            menu.AddDivider();

            NoteRightClickFieldOptions.SetRightClickValues(menu, mySize, parentCategory, NoteWindow.MyNoteContent.As<ArkenNoteUpgrade>());

            menu.OnMenuClosed += RCMenuClosed;

            // Removed again in RCMenuClosed or in OnDestroy.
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

        public void CreateDraggable()
        {
            if (noteWindow.Locked)
            {
                return;
            }

            UIUtilities.CreateDraggable(new ContentItem("", mySize, false));
        }
        #endregion
    }
}
