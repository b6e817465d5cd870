/*
 * Keeps the selected tags grouped by content type in a static dictionary shared by every header,
 * and draws one TagSelectionButton per tag, sorted by type and then by tag. While enabled it
 * listens to the static OnTagRemoved event. Selecting a tag without Ctrl or Shift replaces the
 * whole selection; holding either adds to it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TagsHeader : MonoBehaviour
{
    public Transform holder;
    private static Dictionary<string, List<string>> selectedTags;

    void OnEnable()
    {
        if (selectedTags == null)
        {
            selectedTags = new Dictionary<string, List<string>>();
        }

        TagSelectionButton.OnTagRemoved += TagRemoved;
        CreateTagList();
    }

    private void OnDisable()
    {
        TagSelectionButton.OnTagRemoved -= TagRemoved;
    }

    public void TagSelected(string tag, string contentType)
    {
        // For example, selecting "forest" for "Maps" with Ctrl held after "cave" gives Maps: cave,
        // forest; without a modifier only forest remains.
        if (!InputManager.CtrlHeld && !InputManager.ShiftHeld)
        {
            selectedTags = new Dictionary<string, List<string>>();
        }
        if (!selectedTags.ContainsKey(contentType))
        {
            selectedTags.Add(contentType, new List<string>());
        }
        // Selecting the same tag twice for one type adds it only once.
        if (!selectedTags[contentType].Contains(tag))
        {
            selectedTags[contentType].Add(tag);
        }
        CreateTagList();
    }

    void TagRemoved(string tag, string contentType)
    {
        if (!selectedTags.ContainsKey(contentType))
        {
            return;
        }
        // The type key stays even when its list becomes empty; CreateTagList then draws nothing
        // for it.
        selectedTags[contentType].Remove(tag);
        CreateTagList();
    }

    void CreateTagList()
    {
        UIUtilities.ClearButtons(holder);

        foreach (string s in selectedTags.Keys.OrderBy(x => x))
        {
            foreach (string t in selectedTags[s].OrderBy(x => x))
            {
                GameObject btnObj = Instantiate(Resources.Load("Prefabs/UI/Files/ContentLibrary/TagButton"), holder) as GameObject;
                btnObj.GetComponent<TagSelectionButton>().Initialize(t, s);
            }
        }
    }

    public void ClearTags()
    {
        // Does not redraw the buttons; the next CreateTagList call does that.
        selectedTags = new Dictionary<string, List<string>>();
    }

    public Dictionary<string, List<string>> SelectedTags
    {
        get { return selectedTags; }
    }
}
