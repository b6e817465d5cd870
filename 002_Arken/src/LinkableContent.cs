using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Keeps a list of link strings that point at this item, with no duplicates.
/// </summary>
[Serializable]
public class LinkableContent
{
    protected List<string> _links;

    public LinkableContent()
    {
        _links = new List<string>();
    }

    public void AddLink(string link)
    {
        // The list can be null after loading older data, so every access creates it when missing.
        if(_links == null)_links = new List<string>();
        if(!_links.Contains(link)) _links.Add(link);
    }

    public void RemoveLink(string link)
    {
        if(_links == null) _links = new List<string>();
        _links.Remove(link);
    }

    public void ChangeLink(string oldLink, string newLink)
    {
        // Removes first, so an old link equal to the new one still ends up present once.
        RemoveLink(oldLink);
        AddLink(newLink);
    }

    /// <summary>
    /// For content moved into a pack: links to files under MyAssets/ now point at the same files
    /// under newBase (e.g. "Packs/AnnForest"), as the pack keeps the MyAssets layout.
    /// </summary>
    public void UpdateRelativeLinkPath(string newBase)
    {
        if(_links == null) _links = new List<string>();
        for (int i = 0; i < _links.Count; i++)
        {
            if (_links[i] != null && _links[i].StartsWith("MyAssets/"))
            {
                _links[i] = newBase.TrimEnd('/') + "/" + _links[i].Substring("MyAssets/".Length);
            }
        }
        _links = _links.Distinct().ToList();
    }

    public List<string> LinkedFrom
    {
        get
        {
            if(_links == null)_links = new List<string>();
            // Returns the live list, so changes made by callers bypass the duplicate check in
            // AddLink.
            return _links;
        }
    }
}
