/*
 * Edits tags across several content items at once. Initialize builds one button for each distinct
 * tag on the items and hooks Enter on the input field. AddTag and RemoveTag then write the change
 * to every selected item, register it with TagManager and save each item's file. Close rebuilds
 * the index entry of every item, raises OnPanelClosed and destroys the panel. selectedMeta holds
 * the items shared by all these methods; Initialize sets it and Close clears it.
 */
using LevelDB;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContentTagsPanel : MonoBehaviour
{
    public Transform presetHolder;
    public DrasavoInputField tagField;
    private List<ContentItem> selectedMeta;
    private List<string> createdTags;
    private List<string> sameTags;
    public event VoidEvent OnPanelClosed;

    public void Initialize(List<ContentItem> meta)
    {
        selectedMeta = meta;
        Debug.Log("Meta: " + selectedMeta);

        createdTags = new List<string>();
        sameTags = new List<string>();

        foreach (ContentItem i in selectedMeta)
        {
            foreach (string s in i.As<DrasavoBaseMeta>().Tags)
            {
                // createdTags is also the set of tags already seen, because CreateTagButton fills
                // it, so a tag shared by two items gets one button. The check is case-sensitive,
                // so "Map" and "map" each get a button.
                if (!createdTags.Contains(s))
                {
                    CreateTagButton(s);
                }
            }
        }

        tagField.Select();
        tagField.onSubmit.AddListener(AddTagFromEnter);
    }

    private void CreateTagButton(string tag)
    {
        createdTags.Add(tag);
        GameObject button = Instantiate(Resources.Load("Prefabs/UI/TagsPanelTagButton"), presetHolder) as GameObject;
        button.GetComponent<ContentTagButton>().Initialize(tag, this);
    }

    public void AddTag()
    {
        string tag = tagField.text;
        if (string.IsNullOrEmpty(tag))
        {
            PromptManager.TempPrompt("You must enter a tag", 1.5f);
            return;
        }
        foreach (ContentItem i in selectedMeta)
        {
            // The existence check ignores case, so an item that already holds "Map" blocks adding
            // "map".
            if (i.As<DrasavoBaseMeta>().Tags.Exists(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase)))
            {
                PromptManager.TempPrompt("This tag already exists!", 1.5f);
                return;
            }
            i.As<DrasavoBaseMeta>().AddTag(tag);
            TagManager.AddTags(i);
            FilesManager.SaveFile(i);
        }
        CreateTagButton(tag);
        tagField.text = "";
    }

    /// <summary>
    /// onSubmit passes the field text, but AddTag reads tagField.text itself. This check only stops
    /// a blank Enter from raising the "You must enter a tag" prompt.
    /// </summary>
    private void AddTagFromEnter(string tag)
    {
        if (!string.IsNullOrEmpty(tag))
        {
            AddTag();
        }
    }

    public void RemoveTag(string tag)
    {
        foreach (ContentItem i in selectedMeta)
        {
            i.As<DrasavoBaseMeta>().RemoveTag(tag);
            TagManager.RemoveTag(tag, i.FilePath, DrasavoLibraryUpgrade.ContentNiceType(i.Content, i.FullFilePath));
            FilesManager.SaveFile(i);
        }
    }

    public void Close()
    {
        foreach (ContentItem i in selectedMeta)
        {
            Debug.Log("Content item filepath: " + i.FilePath);
            // Each item is dropped from DrasavoIndex and added back by its full path, once per
            // item, whether or not its tags changed.
            DrasavoIndex.RemoveFileFromIndex(i.FullFilePath);
            DrasavoIndex.AddFileToIndex(i.FullFilePath);
        }
        selectedMeta = null;
        // The null check skips the invoke when nothing has subscribed.
        if (OnPanelClosed != null) OnPanelClosed.Invoke();
        Destroy(gameObject);
    }
}
