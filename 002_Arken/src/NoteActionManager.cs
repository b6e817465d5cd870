/*
 * Keeps undo/redo history for a note window. Each NoteAction snapshots a copy of the note when it
 * is created. The manager holds two deques and moves an action from one to the other on every undo
 * or redo, returning the note content for the caller to apply. History holds 100 actions: adding
 * one to a full history evicts the oldest, and any new action discards all redo entries, calling
 * LeaveUndo or LeaveRedo on each dropped action.
 */
using Sanford.Collections.Generic;
using UnityEngine;

public class NoteAction : MonoBehaviour {
    protected ArkenNoteUpgrade undoContent;
    protected ArkenNoteUpgrade redoContent;

    public NoteAction(ArkenNoteUpgrade note) {
        undoContent = ArkenNoteUpgrade.NoteCopy(note);
        redoContent = null;
    }

    /// <summary>
    /// Copies the window's current content as the redo state before returning the stored undo
    /// state. Until Undo has run, Redo returns null.
    /// </summary>
    public virtual ArkenNoteUpgrade Undo(StandaloneNoteWindow window) {
        redoContent = ArkenNoteUpgrade.NoteCopy(window.MyNoteContent.As<ArkenNoteUpgrade>());
        return undoContent;
    }

    public virtual ArkenNoteUpgrade Redo() {
        return redoContent;
    }

    public virtual void LeaveUndo() {

    }

    public virtual void LeaveRedo() {

    }
}

public class NoteActionManager {
    private Deque<NoteAction> undoItems;
    private Deque<NoteAction> redoItems;
    int undoLimit = 100;

    public NoteActionManager() {
        undoItems = new Deque<NoteAction>();
        redoItems = new Deque<NoteAction>();
    }

    public void ClearQueue() {
        undoItems = new Deque<NoteAction>();
        redoItems = new Deque<NoteAction>();
    }

    /// <summary>
    /// Returns null when there is nothing to undo, so callers must check before applying.
    /// </summary>
    public ArkenNoteUpgrade Undo(StandaloneNoteWindow window) {
        if (undoItems.Count != 0) {
            NoteAction n = undoItems.PopBack();
            redoItems.PushBack(n);
            return n.Undo(window);
        }

        return null;
    }

    public ArkenNoteUpgrade Redo() {
        if (redoItems.Count != 0) {
            NoteAction n = redoItems.PopBack();
            undoItems.PushBack(n);
            return n.Redo();
        }

        return null;
    }

    public void AddAction(NoteAction action) {
        Debug.Log("Undo action added!");

        // Once the limit of 100 is reached, adding the 101st action removes the front (oldest)
        // entry first.
        if (undoItems.Count == undoLimit) {
            undoItems.PopFront().LeaveUndo();
        }
        
        undoItems.PushBack(action);

        while (redoItems.Count > 0) {
            redoItems.PopBack().LeaveRedo();
        }

        redoItems = new Deque<NoteAction>();
    }
}
