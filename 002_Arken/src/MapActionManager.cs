/*
 * Keeps the map editor's undo and redo history as two static deques of action groups, where each
 * group is one user step replayed as a unit. Undo and Redo move the newest group from one stack to
 * the other and replay it. AddAction starts a new branch by discarding all redo history, and it
 * trims the oldest undo group when the limit is reached. Every change to either stack raises
 * OnUndoRedoQueueUpdated so that listeners can refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using Sanford.Collections.Generic;
using System.Linq;

public class MapActionManager : MonoBehaviour
{
    public enum MapActionType {Create, Delete}

    /// <summary>
    /// Maximum number of undo groups kept; Awake replaces it with the configured value, which
    /// defaults to 100.
    /// </summary>
    static int undoLimit = 100;

    static Deque<List<MapAction>> undoItems;
    static Deque<List<MapAction>> redoItems;

    public static event VoidEvent OnUndoRedoQueueUpdated;

    private void Awake()
    {
        // The stacks are static but are only created here, so calling Undo, Redo or AddAction
        // before any instance has woken would hit a null deque.
        undoItems = new Deque<List<MapAction>>();
        redoItems = new Deque<List<MapAction>>();

        MapManagerUpgrade.OnMapCleared += MapCleared;
        InputManager.OnHotkeyPressed += ParseHotkey;

        undoLimit = ConfigFileManager.GetVariable("UndoRedoQueueSize", 100);
    }

    static void ParseHotkey(string function)
    {
        switch (function)
        {
            case "Undo":
                Undo();
                break;
            case "Redo":
                Redo();
                break;
            default:
                break;
        }
        
    }

    /// <summary>
    /// Example: undo holds [A, B] and redo is empty; Undo pops B, pushes it onto redo and undoes
    /// every action in B, leaving undo [A] and redo [B].
    /// </summary>
    public static void Undo()
    {
        if (undoItems.Count == 0) return;
        List<MapAction> latest = undoItems.PopBack();
        redoItems.PushBack(latest);
        foreach (MapAction r in latest)
            r.Undo();
        OnUndoRedoQueueUpdated?.Invoke();
    }

    public static void Redo()
    {
        if (redoItems.Count == 0) return;
        List<MapAction> latest = redoItems.PopBack();
        undoItems.PushBack(latest);
        foreach (MapAction r in latest)
            r.Redo();
        OnUndoRedoQueueUpdated?.Invoke();
    }

    public static void AddAction(MapAction action)
    {
        List<MapAction> temp = new List<MapAction>();
        temp.Add(action);
        AddAction(temp);
    }

    /// <summary>
    /// Adding a step discards the whole redo branch and calls LeaveRedo on every action in each
    /// dropped group.
    /// </summary>
    public static void AddAction(List<MapAction> actions)
    {
        Debug.Log($"Action added!");
        // With the limit at 100 and 100 groups stored, the oldest group leaves from the front,
        // with LeaveUndo called on each of its actions, so the count stays at 100 after the push.
        if(undoItems.Count == undoLimit)
        {
            foreach (MapAction m in undoItems.PopFront())
                m.LeaveUndo();
        }
        undoItems.PushBack(actions);
        while(redoItems.Count > 0)
        {
            foreach(MapAction m in redoItems.PopBack())
                m.LeaveRedo();
        }
        redoItems = new Deque<List<MapAction>>();
        OnUndoRedoQueueUpdated?.Invoke();
    }

    public static void RemoveObject(GameObject obj)
    {
        // Every stored action in both stacks is told about the object, and ToArray walks a copy of
        // each deque.
        foreach(List<MapAction> action in undoItems.ToArray())
        {
            foreach(MapAction a in action)
                a.RemoveObject(obj);
        }
        foreach (List<MapAction> action in redoItems.ToArray())
        {
            foreach (MapAction a in action)
                a.RemoveObject(obj);
        }
        OnUndoRedoQueueUpdated?.Invoke();
    }

    void MapCleared()
    {
        ClearUndoRedoQueue();
    }

    public static void ClearUndoRedoQueue()
    {
        undoItems = new Deque<List<MapAction>>();
        redoItems = new Deque<List<MapAction>>();
        OnUndoRedoQueueUpdated?.Invoke();
    }

    /// <summary>
    /// Drops undo groups that start with a delete and redo groups that start with a create, along
    /// with null or empty groups. Only a group's first action decides this, and the kept groups
    /// keep their oldest-to-newest order.
    /// </summary>
    public static void ClearPlaceDeleteQueue()
    {
        Deque<List<MapAction>> topack = new Deque<List<MapAction>>();
        while (undoItems.Count > 0)
        {
            List<MapAction> temp = undoItems.PopFront();
            if (temp == null || temp.Count == 0) continue;
            if (temp[0] is MapActionDelete) continue;
            topack.PushBack(temp);
        }
        while (topack.Count > 0)
            undoItems.PushBack(topack.PopFront());
        topack = new Deque<List<MapAction>>();
        while (redoItems.Count > 0)
        {
            List<MapAction> temp = redoItems.PopFront();
            if (temp == null || temp.Count == 0) continue;
            if (temp[0] is MapActionCreate) continue;
            topack.PushBack(temp);
        }
        while (topack.Count > 0)
            redoItems.PushBack(topack.PopFront());
        OnUndoRedoQueueUpdated?.Invoke();
    }


    /// <summary>
    /// Changing the limit empties both stacks, calls LeaveUndo on each undo action and saves the
    /// new size to the config.
    /// </summary>
    public static void SetUndoRedoQueueLimit(int val)
    {
        undoLimit = val;
        foreach (List<MapAction> m in undoItems)
            foreach (MapAction ma in m)
                ma.LeaveUndo();
        undoItems = new Deque<List<MapAction>>();
        redoItems = new Deque<List<MapAction>>();
        ConfigFileManager.SetConfigVariable("UndoRedoQueueSize", val);
    }

    public static int UndoQueueSize => undoItems.Count;
    public static int RedoQueueSize => redoItems.Count;
}
