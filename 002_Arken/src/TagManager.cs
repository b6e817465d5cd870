/*
 * Groups content tags by a display content type, with each tag recording the file paths that carry
 * it. Initialize creates the store and subscribes AddTags to the library's content-loaded event,
 * so tags accumulate as content loads; RemoveTag undoes one path. Tag names match
 * case-insensitively within a content type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TagManager
{
    public static event StringStringEvent OnTagAdded;

    private static Dictionary<string, List<Tag>> _tags;

    public static void Initialize() 
    {
        _tags = new Dictionary<string, List<Tag>>();
        DrasavoLibraryUpgrade.OnContentLoaded += AddTags;
    }
    
    /// <summary>
    /// Add tags to tag manager library. This method is meant to intercept the content loaded event.
    /// </summary>
    public static void AddTags(ContentItem i)
    {
        // if content has metadata, add its tags to the tags dictionary
        if (i.Content is DrasavoBaseMeta)
        {
            // The content type key comes from the content and its full path, while the tag records
            // i.FilePath; RemoveTag must be given that same path to undo it.
            DrasavoBaseMeta m = i.As<DrasavoBaseMeta>();
            string contentType = DrasavoLibraryUpgrade.ContentNiceType(i.Content, i.FullFilePath);
            foreach (string s in m.Tags)
            {
                // add tag to the tags dictionary with a reference to the content item's path
                Tag tag = GetTagForContentTypeAndName(contentType, s);
                // A tag differing only in case reuses the existing Tag, which keeps the first
                // spelling seen.
                if (tag == null) { tag = new Tag(s); }
                if (!_tags.ContainsKey(contentType))
                {
                    _tags.Add(contentType, new List<Tag>());
                }
                tag.AddContent(i.FilePath);
                
                if (!_tags[contentType].Contains(tag))
                {
                    _tags[contentType].Add(tag);
                }

                // Fires for every tag of every loaded item, including tags that already existed.
                if (OnTagAdded != null)
                {
                    OnTagAdded(contentType, s);
                }
            }
        }
        
    }

    /// <summary>
    /// Drops the path from the tag, and the tag itself once no paths remain; the content type key
    /// stays even when its list becomes empty.
    /// </summary>
    public static void RemoveTag(string tag, string path, string contentType)
    {
        if (!_tags.ContainsKey(contentType)) { return;}
        Debug.Log("Tag: " + tag +  " -- " + contentType);
        Tag t = GetTagForContentTypeAndName(contentType, tag);
        if (t == null)
        {
            Debug.Log("tag is null");
            return;
        }
        t.RemoveContent(path);
        if (t.NoOfPaths == 0)
        {
            _tags[contentType].Remove(t);
        }
    }

    public static Tag GetTagForContentTypeAndName(string contentType, string tag)
    {
        if (!_tags.ContainsKey(contentType)) { return null;}
        foreach (Tag t in _tags[contentType])
        {
            if (t.TagName.ToLower() == tag.ToLower())
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller affect the store; an unknown type gets
    /// a fresh empty list.
    /// </summary>
    public static List<Tag> TagsForContentType(string contentType)
    {
        if (_tags.ContainsKey(contentType))
        {
            return _tags[contentType];
        }
        else
        {
            return new List<Tag>();
        }
    }
    public class Tag
    {
        private string _tag;
        private List<string> _paths;

        public Tag(string tag)
        {
            _tag = tag;
            _paths = new List<string>();
        }

        public string TagName { get { return _tag; } }
        public List<string> Paths { get { return _paths; } }
        /// <summary>
        /// Duplicate paths are ignored, so NoOfPaths counts distinct paths.
        /// </summary>
        public void AddContent(string path)
        {
            if (!_paths.Contains(path)) { _paths.Add(path); }
        }

        public void RemoveContent(string path)
        {
            _paths.Remove(path);
        }

        public int NoOfPaths { get { return _paths.Count; } }
    }

    /// <summary>
    /// A copy of the current content type keys.
    /// </summary>
    public static List<string> TagContentTypes
    {
        get
        {
            List<string> types = new List<string>();
            foreach (string s in _tags.Keys)
            {
                types.Add(s);
            }

            return types;
        }
    }
}
