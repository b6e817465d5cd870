/*
 * Shows a rollable table field as a list of row widgets and rolls a random value against the rows'
 * From–To ranges. Initialize stores the field and the window, applies the edit mode, and starts
 * the CreateRows coroutine, which builds one row widget per frame. AddRow, RemoveRow and the row
 * widgets change the field model and then call Save, which normalises the field and saves the
 * note. Roll picks a number up to the last row's To value, prints the matching row's data and
 * highlights the matching widget. The right-click menu, undo points and dragging all go through
 * the owning note window, and they are refused while that window is locked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Ixvetor.Utils;
using TMPro;
using Arken.UI;

namespace Arken.ContentContainers
{
    public class ArkenNoteFieldUIRollableTable : ArkenNoteFieldUIBase
    {
        /// <summary>
        /// Model that the widgets edit; every change is written here and then stored through Save.
        /// </summary>
        private ArkenNoteFieldRollableTable myField;
        /// <summary>
        /// Row widgets in the order they were created; Roll and ClearRoll search this list, and
        /// SetEditModeOptions treats its first entry as the row that never gets a remove button.
        /// </summary>
        private List<ArkenNoteFieldUIRollableTableRow> rows;
        public ArkenText rollTableNameText;
        public ArkenText rollValueText;
        public Transform rowHolder;
        /// <summary>
        /// Starts false on a new component and changes only through ToggleEditMode, so calling
        /// Initialize again keeps the current mode.
        /// </summary>
        private bool isEditing;
        public GameObject addRowBtn;
        public GameObject rowHeadersBtn;
        public ArkenInputField noOfRowsInput;
        private bool refreshSubscribed;

        public void Initialize(ArkenNoteFieldRollableTable field, ArkenNoteFieldCategory pCategory, StandaloneNoteWindow window)
        {
            myField = field;
            parentCategory = pCategory;
            noteWindow = window;

            //subscribe
            foreach (PassClickToOther clickReader in clickReaders)
            {
                clickReader.MouseClickSubscribe(ProcessClick);
            }

            //lock mode
            mainDragPoint.SetActive(!window.Locked);

            if (!refreshSubscribed)
            {
                refreshSubscribed = true;
            }

            rollTableNameText.Text = field.Name;

            // Reset before the coroutine starts, so SetEditModeOptions below sees an empty list
            // rather than widgets from an earlier call.
            rows = new List<ArkenNoteFieldUIRollableTableRow>();

            rowHolder.GetComponent<ArkenVerticalLayoutGroup>().SetSpacing(0);


            SetEditModeOptions();

            // Stops a CreateRows run left over from an earlier Initialize, so two runs can't fill
            // the same holder at once.
            base.StopAllCoroutines();

            // Rows appear over several frames; until the run ends, rows holds only part of the
            // table.
            StartCoroutine(CreateRows());

            // Passes the model to the base class's own Initialize overload.
            Initialize(myField);
        }

        private void SetEditModeOptions()
        {
            addRowBtn.SetActive(isEditing);
            rowHeadersBtn.SetActive(isEditing);

            bool firstRow = true;

            foreach (ArkenNoteFieldUIRollableTableRow row in rows)
            {
                // The first row only ever gets false, so its remove button stays hidden; for
                // example, with three rows in edit mode, only rows two and three show it.
                row.SetEditing(!firstRow && isEditing);
                firstRow = false;
            }

            UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
        }

        public void ToggleEditMode()
        {
            // A locked window keeps whichever mode was active.
            if (noteWindow.Locked)
            {
                return;
            }

            isEditing = !isEditing;
            SetEditModeOptions();
        }

        private IEnumerator CreateRows()
        {
            UIUtilities.ClearButtons(rowHolder);

            rows = new List<ArkenNoteFieldUIRollableTableRow>();

            bool firstRow = true;

            // Each row is built and then the coroutine waits one frame, so a table of 50 rows
            // takes 50 frames to fill.
            foreach (ArkenNoteFieldRollableTableRow row in myField.Rows)
            {
                CreateRow(row, firstRow);
                firstRow = false;

                yield return null;
            }

            UIUtilities.RefreshLayoutOneFrameDelay(rowHolder as RectTransform);
        }

        private void CreateRow(ArkenNoteFieldRollableTableRow row, bool firstRow)
        {
            GameObject rowPanel = Instantiate(GameObjectReference.instance.noteFieldRollableTableRow, rowHolder);

            // New widgets take the current edit mode, except the first row, which is never
            // editable.
            rowPanel.GetComponent<ArkenNoteFieldUIRollableTableRow>().Initialize(row, this, !firstRow && isEditing);
            rows.Add(rowPanel.GetComponent<ArkenNoteFieldUIRollableTableRow>());
        }

        public void AddRow()
        {
            TriggerUndoPoint();

            int noOfRows;

            // Empty or non-numeric input gives 1, and Max lifts zero or negative counts to 1; for
            // example, "3" adds three rows, while "-2" or "x" adds one.
            if (string.IsNullOrEmpty(noOfRowsInput.text))
            {
                noOfRows = 1;
            }
            else if (!int.TryParse(noOfRowsInput.text, out noOfRows))
            {
                noOfRows = 1;
            }

            noOfRows = Mathf.Max(1, noOfRows);

            for (int count = 0; count < noOfRows; count ++)
            {
                myField.CreateNewRow();
            }

            // The model is saved before any widgets exist for the new rows.
            Save();

            //refresh
            for (int count = myField.Rows.Count - noOfRows; count < myField.Rows.Count; count++)
            {
                CreateRow(myField.Rows[count], false);
            }

            UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
        }

        public void RemoveRow(ArkenNoteFieldUIRollableTableRow row)
        {
            TriggerUndoPoint();

            // Drops the model row and the list entry; the row widget destroys its own object after
            // this returns, in its RemoveRow.
            myField.RemoveRow(row.Row);
            rows.Remove(row);

            Save();

            UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
        }

        public void Roll()
        {
            // Clears the previous highlight and text first, so only this roll's row is marked.
            ClearRoll();

            Debug.Log("Rolling on Rollable Table!");

            if (myField.Rows.Count == 0)
            {
                rollValueText.Text = "Table has no rows";
                return;
            }

            // The top of the range is the last row's To, so rows are expected in ascending order;
            // for example, a last To of 20 gives rolls from 1 to 20, because Random.Range with
            // ints excludes the upper bound.
            int maxVal = myField.Rows[myField.Rows.Count - 1].To;

            int val = Random.Range(1, maxVal + 1);

            string data = "";

            // The first row whose inclusive From–To range holds the roll wins; if none does, data
            // stays empty and only the value is shown.
            for (int count = 0; count < myField.Rows.Count; count ++)
            {
                if (myField.Rows[count].From <= val && myField.Rows[count].To >= val)
                {
                    data = myField.Rows[count].Data.ToString();
                    break;
                }
            }

            // Widgets are matched by their own row's range, so the highlight follows the same
            // first-match rule.
            for (int count = 0; count < rows.Count; count ++)
            {
                if (rows[count].Row.From <= val && rows[count].Row.To >= val)
                {
                    rows[count].SetHighlightImage(true);
                    break;
                }
            }

            rollValueText.Text = "Value: " + val.ToString() + "\n" + data;

            Debug.Log("Roll value: " + val.ToString() + " - " + data);

            UIUtilities.RefreshLayoutOneFrameDelay(rowHolder.parent as RectTransform);
        }

        public void ClearRoll()
        {
            for (int count = 0; count < rows.Count; count ++)
            {
                rows[count].SetHighlightImage(false);
            }

            rollValueText.Text = "";

            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
        }

        #region base methods and properties
        /// <summary>
        /// Position of this field within its category's list of fields.
        /// </summary>
        public override int Order { get { return parentCategory.GetFields.GetOrderForEntry(myField); } }

        private void RefreshField()
        {

        }

        public void Save()
        {
            // Normalises the field's values before the note is written.
            myField.EnsureCorrectFieldValues();
            noteWindow.SaveNote();
        }

        public void TriggerUndoPoint()
        {
            noteWindow.TriggerUndoPoint();
        }

        private void Rename(string newName)
        {
            // Unity's overloaded comparison is true once this component is destroyed, which can
            // happen while the rename prompt is still open.
            if (this == false)
            {
                return;
            }

            // Null means no name came back, so nothing changes.
            if (newName == null)
            {
                return;
            }

            noteWindow.TriggerUndoPoint();
            myField.SetName(newName);

            rollTableNameText.Text = newName;
            UIUtilities.RefreshLayout(transform.parent as RectTransform);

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
                case "rename rollable field":
                    // The prompt opens filled with the current name and passes its result to
                    // Rename.
                    PromptManager.InputPrompt("Set a new name for this rollable table field", delegate(string s) { Rename(s); }, myField.Name, TMP_InputField.ContentType.Standard);
                    break;
                case "remove note field":
                    // Destroys only this widget's object here.
                    Destroy(gameObject);
                    break;

            
            }
        }

        public void ProcessClick(PointerEventData eventData)
        {
            if (noteWindow.Locked)
            {
                return;
            }

            RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");

            menu.SetCustomButton("Rename", new RightClickProperty("rename rollable field"));
            menu.AddDivider();

            NoteRightClickFieldOptions.SetRightClickValues(menu, myField, parentCategory, NoteWindow.MyNoteContent.As<ArkenNoteUpgrade>());

            menu.OnMenuClosed += RCMenuClosed;

            // ProcessRightClick sits on a static event only while this menu is open; RCMenuClosed
            // and OnDestroy take it off again.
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
            // Also unsubscribed here in case the widget is destroyed while its menu is still open,
            // so the static event keeps no handler from a destroyed object.
            RightClickButton2.OnButtonPressed -= ProcessRightClick;

            if (myField != null)
            {
                Debug.Log("unsubscribed");
                myField.OnUpdateRequired -= RefreshField;
            }
        }

        public void CreateDraggable()
        {
            if (noteWindow.Locked)
            {
                return;
            }

            // The dragged item carries the field model itself, not this widget.
            UIUtilities.CreateDraggable(new ContentItem("", myField, false));
        }
        #endregion
        
    }
}
