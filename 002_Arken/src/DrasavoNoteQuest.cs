/*
 * Extends a note into a quest that holds lists of objectives, clues, rewards and progression
 * entries plus a single narrative entry, all of them QuestObjective instances. Only objectives are
 * wired to StatusChanged, which passes their state changes on as OnQuestStatusChanged. QuestStatus
 * works out the quest's state for a campaign from those objectives and the base note's open flags.
 * Removals raise OnQuestContentsChanged. Both events are skipped by serialization, and after
 * loading SubscribeToObjectives rewires the objectives while ClearEmptyObjectives drops entries
 * whose text is empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class DrasavoNoteQuest : DrasavoNote
{
    private List<QuestObjective> _objectives;
    private List<QuestObjective> _clues;
    private List<QuestObjective> _rewards;
    private QuestObjective _narrative;
    private List<QuestObjective> _questProgression;


    /// <summary>
    /// Subscribers are not saved, so listeners must attach again after a note is loaded.
    /// </summary>
    [field: NonSerialized]
    public event VoidEvent OnQuestContentsChanged;

    [field: NonSerialized]
    public event VoidEvent OnQuestStatusChanged;

    public DrasavoNoteQuest(string name, NoteType noteType) : base(name, noteType)
    {
        _objectives = new List<QuestObjective>();
        _clues = new List<QuestObjective>();
        _rewards = new List<QuestObjective>();
        _narrative = new QuestObjective("");
        _questProgression = new List<QuestObjective>();
    }

    public List<QuestObjective> Objectives { get { return _objectives; } }
    public List<QuestObjective> Clues { get { return _clues; } }
    public List<QuestObjective> Rewards { get { return _rewards; } }
    public QuestObjective Narrative { get { return _narrative; } }
    public List<QuestObjective> Progression { get { return _questProgression; } }

    public List<QuestObjective> AllFields
    {
        get
        {
            // Returns a new list in the order objectives, clues, rewards, narrative, progression;
            // changing the list leaves the note alone, but its items are the note's own objects.
            List<QuestObjective> l = new List<QuestObjective>();
            l.AddRange(_objectives);
            l.AddRange(_clues);
            l.AddRange(_rewards);
            l.Add(_narrative);
            l.AddRange(_questProgression);

            return l;
        }
    }

    // Workaround to accommodate scenario campaigns
    public int QuestStatus(Campaign c)
    {
        return QuestStatus(c.Name);
    }

    // Status indicator to check if the quest is complete, and to help with filtering.
    // If in scenario mode, quest needs a valid objective in that quest to be returned as active.
    public int QuestStatus(string campaign)
    {
        // Result codes are -1, 0, 1 or 2. With no objectives, a closed or unknown campaign gives
        // -1, while an open one falls through to 2 because 0 completed equals 0 objectives.
        int objectiveCount = _objectives.Count;
        if (objectiveCount == 0)
        {
            if (!(_openInScenario.ContainsKey(campaign)))
            {
                return -1;
            } else if (!_openInScenario[campaign])
            {
                return -1;
            }
        } 

        int questsCompleted = 0;
        bool questInProgress = false;

        foreach (QuestObjective o in _objectives)
        {
            
            // ObjectiveComplete is called twice for each objective, and any single result of 0
            // makes the whole quest 0 regardless of how many are complete.
            if (o.ObjectiveComplete(campaign) == 0)
            {
                questInProgress = true;
            }

            if (o.ObjectiveComplete(campaign) == 2)
            {
                questsCompleted++;
            }
        }

        if (questInProgress) { return 0; }

        if (questsCompleted == objectiveCount) { return 2; }

        // Example: objectives reporting 1, 2, 2 give 2 of 3 completed and so 1, while two
        // objectives reporting 1 give -1 in a closed campaign and 1 in an open one.
        if (questsCompleted == 0)
        {
            if (!(_openInScenario.ContainsKey(campaign)))
            {
                return -1;
            }
            else if (!_openInScenario[campaign])
            {
                return -1;
            }
        }
        //This means that the quest is not complete or in progress
        return 1;
    }

    public QuestObjective AddNewObjective()
    {
        // Adding raises no contents event; only removals do.
        QuestObjective q = new QuestObjective("");

        _objectives.Add(q); 
        // Only objectives are hooked; clues, rewards and progression entries never raise a status
        // event.
        q.OnQuestStateChanged += StatusChanged;
        return q;
    }

    public QuestObjective AddNewClue()
    {
        QuestObjective q = new QuestObjective("");
        _clues.Add(q);
        return q;
    }
    public QuestObjective AddNewReward()
    {
        QuestObjective q = new QuestObjective("");
        _rewards.Add(q);
        return q;
    }
    public QuestObjective AddNewProgression()
    {
        QuestObjective q = new QuestObjective("");
        _questProgression.Add(q);
        return q;
    }

    // Correctly removes the objective from the note.
    public void RemoveQuestObjective(QuestObjective o)
    {
        // Checks the lists in this order and removes the entry from the first list that contains
        // it; the narrative or an unknown entry matches nothing, so nothing is removed and no
        // event fires.
        if (_objectives.Contains(o)) { RemoveObjective(o); }
        else if (_clues.Contains(o)) { RemoveClue(o); }
        else if (_rewards.Contains(o)) { RemoveReward(o); }
        else if (_questProgression.Contains(o)) { RemoveProgression(o); }
    }

    // Specifies the type of objective to ensure the method has been called in the correct circumstances.
    private void RemoveObjective(QuestObjective o)
    {
        _objectives.Remove(o);
        // Unhooking stops a removed objective from still raising OnQuestStatusChanged.
        o.OnQuestStateChanged -= StatusChanged;
        if (OnQuestContentsChanged != null) OnQuestContentsChanged();
    }

    private void RemoveClue(QuestObjective o)
    {
        _clues.Remove(o);
        if (OnQuestContentsChanged != null) OnQuestContentsChanged();
    }

    private void RemoveReward(QuestObjective o)
    {
        _rewards.Remove(o);
        if (OnQuestContentsChanged != null) OnQuestContentsChanged();
    }

    private void RemoveProgression(QuestObjective o)
    {
        _questProgression.Remove(o);
        if (OnQuestContentsChanged != null) OnQuestContentsChanged();
    }
    private void StatusChanged()
    {
        if (OnQuestStatusChanged != null) {
            OnQuestStatusChanged();
        }
    }

    public override void CopyNoteContents(DrasavoNote fromNote)
    {
        // fromNote must be a DrasavoNoteQuest or q is null and this throws. New entries are
        // appended to any already present, and only objective text is copied, not per-campaign
        // state.
        DrasavoNoteQuest q = fromNote as DrasavoNoteQuest;
        
        // Each copy made by AddNewObjective is hooked to StatusChanged, and base.CopyNoteContents
        // runs last to copy values, aliases and tags.
        foreach (QuestObjective o in q._objectives)
        {
            AddNewObjective().SetObjective(o.Objective);
        }

        foreach (QuestObjective c in q._clues)
        {
            AddNewClue().SetObjective(c.Objective);
        }

        foreach (QuestObjective r in q._rewards)
        {
            AddNewReward().SetObjective(r.Objective);
        }

        _narrative.SetObjective(q._narrative.Objective);

        foreach (QuestObjective p in q._questProgression)
        {
            AddNewProgression().SetObjective(p.Objective);
        }
        base.CopyNoteContents(fromNote);
    }
    
    public override int GetHashCode()
    {
        return base.GetHashCode(); 
    }

    [OnDeserialized()]
    public void ClearEmptyObjectives(StreamingContext c)
    {
        // Walks backwards so that removing index i does not shift entries still to be checked;
        // narrative and progression entries are not pruned.
        for (int i = _objectives.Count - 1; i >= 0; i--)
        {
            if (_objectives[i].Objective.CharacterCount == 0)
            {
                _objectives.Remove(_objectives[i]);
            }
        }

        for (int i = _clues.Count - 1; i >= 0; i--)
        {
            if (_clues[i].Objective.CharacterCount == 0)
            {
                _clues.Remove(_clues[i]);
            }
        }

        for (int i = _rewards.Count - 1; i >= 0; i--)
        {
            if (_rewards[i].Objective.CharacterCount == 0)
            {
                _rewards.Remove(_rewards[i]);
            }
        }
    }

    [OnDeserialized()]
    public void SubscribeToObjectives(StreamingContext c)
    {
        // Rebuilds the objective subscriptions to StatusChanged after loading, since the quest's
        // own events come back without listeners.
        foreach (QuestObjective q in _objectives)
        {
            q.OnQuestStateChanged += StatusChanged;
        }
    }
}
