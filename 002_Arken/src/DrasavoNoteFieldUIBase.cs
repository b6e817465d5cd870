/*
 * Holds what every note field card shares, its category, window, drag handle and click readers,
 * and ties the card's lifetime to its data field. Initialize links the field to this GameObject,
 * and a removal event from the field destroys the card.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrasavoNoteFieldUIBase : MonoBehaviour
{
    protected DrasavoNoteFieldCategory parentCategory;
    public StandaloneNoteWindow noteWindow;
    protected DrasavoNoteField baseField;

    public GameObject mainDragPoint;
    public List<PassClickToOther> clickReaders;

    protected void Initialize(DrasavoNoteField bField)
    {
        baseField = bField;
        bField.OnNoteFieldRemoved += FieldRemoved;
        baseField.SetObject(gameObject);
    }

    private void FieldRemoved()
    {
        baseField.OnNoteFieldRemoved -= FieldRemoved;
        Destroy(gameObject);
    }

    public DrasavoNoteFieldCategory ParentCategory
    {
        get
        {
            return parentCategory;
        }
    }

    public StandaloneNoteWindow NoteWindow
    {
        get
        {
            return noteWindow;
        }
    }

    /// <summary>
    /// Derived cards return their field's position in the category; the base returns 0.
    /// </summary>
    public virtual int Order
    {
        get { return 0; }
    }

    private void OnDestroy()
    {
        baseField.OnNoteFieldRemoved -= FieldRemoved;
    }

    private void OnDisable()
    {
        baseField.OnNoteFieldRemoved -= FieldRemoved;
    }
}
