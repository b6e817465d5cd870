/*
 * Widget for one rollable table row that shows the row's From, To and data, writes edits back to
 * the row model, and saves through the owning table. Initialize subscribes to the row's
 * external-change event so the From and To boxes follow changes made elsewhere, and OnDestroy
 * removes that subscription.
 */
using UnityEngine;
using Arken.UI;

namespace Arken.UI { }

namespace Arken.ContentContainers
{
    public class ArkenNoteFieldUIRollableTableRow : MonoBehaviour
    {
        private ArkenNoteFieldRollableTableRow myRow;
        private ArkenNoteFieldUIRollableTable baseTable;
        public ArkenInputField fromField;
        public ArkenInputField toField;
        public TextStringInputField dataField;
        public GameObject removeRowBtn;
        private bool editing;
        public GameObject highlightImage;

        public void Initialize(ArkenNoteFieldRollableTableRow row, ArkenNoteFieldUIRollableTable parentTable, bool editMode)
        {
            // Sets the colour that new characters in the data field get, before the text is
            // loaded.
            ArkenTextCharacter defChar = new ArkenTextCharacter(' ');
            defChar.SetColor(NoteDefaultValues._textDefaultColor);
            dataField.SetDefaultCharacterProperties(defChar);

            myRow = row;
            baseTable = parentTable;
            fromField.text = myRow.From.ToString();
            toField.text = myRow.To.ToString();
            dataField.SetText(myRow.Data);

            editing = editMode;

            removeRowBtn.SetActive(editMode);

            myRow.OnFromToValuesChangedExternally += ValuesChanged;
        }


        public ArkenNoteFieldRollableTableRow Row
        {
            get
            {
                return myRow;
            }
        }

        private void ValuesChanged()
        {
            fromField.text = myRow.From.ToString();
            toField.text = myRow.To.ToString();
        }

        public void SetFrom(string val)
        {
            // The box is rewritten from the model after the call, so it shows the From value the
            // row actually holds rather than the raw typed text.
            myRow.SetFrom(val);
            fromField.text = myRow.From.ToString();

            baseTable.Save();
        }

        public void SetTo(string val)
        {
            // Same pattern as SetFrom: the box shows the model's To value after the call.
            myRow.SetTo(val);
            toField.text = myRow.To.ToString();

            baseTable.Save();
        }

        public void SetEditing(bool val)
        {
            editing = val;
            removeRowBtn.SetActive(editing);
        }

        public void RemoveRow()
        {
            // The table drops this widget and its row before the object is destroyed.
            baseTable.RemoveRow(this);

            Destroy(gameObject);
        }

        public void SetHighlightImage(bool val)
        {
            highlightImage.SetActive(val);
        }

        public void Save()
        {
            baseTable.Save();
        }

        private void OnDestroy()
        {
            myRow.OnFromToValuesChangedExternally -= ValuesChanged;
        }
    }
}
