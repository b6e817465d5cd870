/*
 * Filters the content library by typed search terms and suggests completions for partly typed
 * terms. A search runs synchronously: StartSearch logs the filters, ProcessSearchModifiers splits
 * each filter's text on '+' into separate filters of the same type, and GetSearchResults walks
 * DrasavoIndex.Index. Every item that passes all filters has its relative path passed to the
 * supplied callback. GetFilterPairForSearchTerm turns one typed term such as "tag:forest" into a
 * FilterPair, and SuggestedSearch lists candidate FilterPairs drawn from packs, creators, tags and
 * content types. FilterPair compares by its raw type and text, which keeps suggestion lists free
 * of duplicates.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.IO;
using UnityEngine.UI;

public class SearchIndex
{
    public static event StringEvent OnSearchResultReturned;

    public static void StartSearch(List<FilterPair> filters,System.Action<string> SearchResultReturnFunction)
    {
        PerformSearch(filters,SearchResultReturnFunction);
    }

    private static void PerformSearch(List<FilterPair> filters, System.Action<string> SearchResultReturnFunction)
    {
        string f = "";
        foreach (FilterPair tf in filters)
        {
            f += tf.FilterType + " - " + tf.FilterText + "\n";
        }
        Debug.Log("Filters:\n" + f);

        GetSearchResults(ProcessSearchModifiers(filters), SearchResultReturnFunction);
    }

    /// <summary>
    /// Every resulting pair must match in GetSearchResults, so '+' means AND within one filter
    /// type: ("tag", "forest+night") becomes two tag filters and an item needs both. An empty
    /// segment, as in "forest+", yields an empty tag filter, which any item passes because Contains
    /// of an empty string is true.
    /// </summary>
    private static List<FilterPair> ProcessSearchModifiers(List<FilterPair> filters)
    {
        List<SearchIndex.FilterPair> output = new List<SearchIndex.FilterPair>();
        foreach (SearchIndex.FilterPair tf in filters)
        {
            foreach (string tag in tf.FilterText.Split('+'))
            {
                output.Add(new SearchIndex.FilterPair(tf.FilterType, tag));
            }
        }
        return output;
    }

    /// <summary>
    /// Returns the existing filters followed by new suggestions for the partly typed text; it does
    /// not search items. A recognised prefix (c:/creator:, p:/pack:, t:/tag:, type:, subtype:)
    /// limits suggestions to that category and returns early. Otherwise every category is tried
    /// against the whole text. Matching is a case-insensitive prefix test, and each suggestion
    /// keeps the source's original casing.
    /// </summary>
    public static List<FilterPair> SuggestedSearch(string searchText, List<FilterPair> existingFilters)
    {
        // Lowering here makes the prefix checks below case-insensitive. The term cut from this
        // text is lowercase too, and each candidate name is lowered before being compared with it.
        searchText = searchText.ToLower();
        List<SearchIndex.FilterPair> output = new List<SearchIndex.FilterPair>();

        foreach(SearchIndex.FilterPair f in existingFilters)
        {
            output.Add(f);
        }

        if(searchText.StartsWith("c:") || searchText.StartsWith("creator:"))
        {
            // Takes the text after the first colon: "c:ab" gives "ab". An empty term, as in "c:",
            // matches every creator, since any string starts with the empty string.
            string term = searchText.Substring(searchText.IndexOf(':') + 1);
            foreach(DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacksIncludingContentLibrary())
            {
                if (pack.Creator.ToLower().StartsWith(term))
                {
                    SearchIndex.FilterPair f = new SearchIndex.FilterPair("creator", pack.Creator);
                    // Several packs can share a creator; this check makes that creator appear
                    // once. The comparison is FilterPair's case-sensitive equality of type and
                    // text.
                    if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                    {
                        output.Add(f);
                    }
                }
            }
            return output;
        }


        if (searchText.StartsWith("p:") || searchText.StartsWith("pack:"))
        {
            string term = searchText.Substring(searchText.IndexOf(':') + 1);
            foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacksIncludingContentLibrary())
            {
                if (pack.Name.ToLower().StartsWith(term))
                {
                    SearchIndex.FilterPair f = new SearchIndex.FilterPair("pack", pack.Name);
                    if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                    {
                        output.Add(f);
                    }
                }
            }
            //User
            if ("user".StartsWith(term))
            {
                // The pseudo-pack "user" is offered when it starts with the term, e.g. "p:us". In
                // GetSearchResults it selects items that have no pack.
                SearchIndex.FilterPair f = new SearchIndex.FilterPair("pack", "user");
                if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                {
                    output.Add(f);
                }
            }
            return output;
        }

        if (searchText.StartsWith("t:") || searchText.StartsWith("tag:"))
        {
            string term = searchText.Substring(searchText.IndexOf(':') + 1);
            foreach (string tag in DrasavoIndex.Tags)
            {
                if (tag.ToLower().StartsWith(term))
                {
                    SearchIndex.FilterPair f = new SearchIndex.FilterPair("tag", tag);
                    if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                    {
                        output.Add(f);
                    }
                }
            }
            
            return output;
        }

        // "subtype:" text does not start with "type:", so it reaches its own branch below rather
        // than being taken here.
        if(searchText.StartsWith("type:"))
        {
            string term = searchText.Substring(searchText.IndexOf(':') + 1);
            foreach (string type in DrasavoLibraryUpgrade.ContentTypes)
            {
                if (type.ToLower().StartsWith(term))
                {
                    SearchIndex.FilterPair f = new SearchIndex.FilterPair("type", type);
                    if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                    {
                        output.Add(f);
                    }
                }
            }
            return output;
        }

        if(searchText.StartsWith("subtype:"))
        {
            string term = searchText.Substring(searchText.IndexOf(':') + 1);
            foreach (string type in DrasavoLibraryUpgrade.ContentSubtypes)
            {
                if (type.ToLower().StartsWith(term))
                {
                    SearchIndex.FilterPair f = new SearchIndex.FilterPair("subtype", type);
                    if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                    {
                        output.Add(f);
                    }
                }
            }
            return output;
        }

        //No recognized unique characters. Create a list of all prolific packs with matching terms

        //Iterate through all packs
        foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacksIncludingContentLibrary()) {
            //Creator
            if (pack.Creator.ToLower().StartsWith(searchText))
            {
                // Without a prefix, one text can match several categories: "for" could suggest a
                // creator, a pack and a tag that all begin with "for".
                SearchIndex.FilterPair f = new SearchIndex.FilterPair("creator",pack.Creator);
                if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                {
                    output.Add(f);
                }
            }
            //Pack
            if (pack.Name.ToLower().StartsWith(searchText))
            {
                SearchIndex.FilterPair f = new SearchIndex.FilterPair("pack", pack.Name);
                if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                {
                    output.Add(f);
                }
            }
        }


        // Empty text matches everything, so an empty search suggests every creator, pack, tag,
        // type and subtype, plus "user".
        if ("user".StartsWith(searchText))
        {
            SearchIndex.FilterPair f = new SearchIndex.FilterPair("pack", "user");
            if (output.Contains(f) == false && existingFilters.Contains(f) == false)
            {
                output.Add(f);
            }
        }
        //Tags
        foreach (string tag in DrasavoIndex.Tags)
        {
            if (tag.ToLower().StartsWith(searchText))
            {
                SearchIndex.FilterPair f = new SearchIndex.FilterPair("tag", tag);
                if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                {
                    output.Add(f);
                }
            }
        }
        //Content Type
        foreach (string t in DrasavoLibraryUpgrade.ContentTypes)
        {
            if (t.ToLower().StartsWith(searchText))
            {
                SearchIndex.FilterPair f = new SearchIndex.FilterPair("type", t);
                if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                {
                    output.Add(f);
                }
            }
        }

        //Content subtype
        foreach (string t in DrasavoLibraryUpgrade.ContentSubtypes)
        {
            if (t.ToLower().StartsWith(searchText))
            {
                SearchIndex.FilterPair f = new SearchIndex.FilterPair("subtype", t);
                if (output.Contains(f) == false && existingFilters.Contains(f) == false)
                {
                    output.Add(f);
                }
            }
        }

        return output;
    }


    /// <summary>
    /// Parses one typed term into a filter, or returns null for null or empty input or if parsing
    /// throws. Long prefixes are tested on the lowercased text, but the short forms t:, p: and c:
    /// on the original. So "T:forest" is not treated as a tag and becomes a name filter for the
    /// whole text. The value keeps its original casing; FilterText lowers it on read.
    /// </summary>
    public static FilterPair GetFilterPairForSearchTerm(string search)
    {
        
        try {
            if (string.IsNullOrEmpty(search))
            {
                return null;
            }

            string n = search.ToLower();

            if (n.StartsWith("tag:") || search.StartsWith("t:"))
            {
                // Cuts after the first colon: "Tag:Dark Forest" gives ("tag", "Dark Forest").
                return new FilterPair("tag", search.Substring(search.IndexOf(":") + 1));
            }
            if (n.StartsWith("pack:") || search.StartsWith("p:"))
            {
                return new FilterPair("pack", search.Substring(search.IndexOf(":") + 1));
            }
            if (n.StartsWith("creator:") || search.StartsWith("c:"))
            {
                return new FilterPair("creator", search.Substring(search.IndexOf(":") + 1));
            }
            if (n.StartsWith("type:"))
            {
                return new FilterPair("type", search.Substring(search.IndexOf(":") + 1));
            }
            if (n.StartsWith("subtype:"))
            {
                return new FilterPair("subtype", search.Substring(search.IndexOf(":") + 1));
            }

            if (n.StartsWith("folder:"))
            {
                return new FilterPair("folder", search.Substring(search.IndexOf(":") + 1));
            }

            // Only the default case exists, so any text without a known prefix becomes a name
            // filter holding the whole input.
            switch (n)
            {
                default:
                    return new FilterPair("name", search);
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Tests every index item against all filters. An item is reported through the callback only if
    /// no filter rejects it, and the loop over filters stops at the first rejection. Null items are
    /// skipped before filtering, as are items whose pack and creator pair is not enabled. An empty
    /// filter list accepts every remaining item.
    /// </summary>
    static void GetSearchResults(List<FilterPair> filters, System.Action<string> SearchResultReturnFunction)
    {
        for (int i = 0; i < DrasavoIndex.Index.Count; i++)
        {
            DrasavoIndexItem ai = DrasavoIndex.Index[i];

            if(ai == null)
            {
                continue;
            }

            if (!DrasavoLibraryUpgrade.PackEnabled(new DrasavoPackMeta(ai.Pack, ai.Creator)))
            {
                continue;
            }
            bool accepted = true;

            foreach (FilterPair tf in filters)
            {
                //Type
                if (tf.FilterType == "type")
                {
                    // Multi-word type names are rewritten in place to the lowercased enum
                    // spelling, so "map tile" compares against "maptile". The change is stored in
                    // the pair itself, so later items see the already-rewritten text.
                    if (tf.FilterText == "map tile")
                    {
                        tf.UpdateFilterText("maptile");
                    }
                    else if (tf.FilterText == "ambience preset")
                    {
                        tf.UpdateFilterText("ambiencepreset");
                    }
                    else if (tf.FilterText == "sfx palette")
                    {
                        tf.UpdateFilterText("sfxpalette");
                    }
                    else if (tf.FilterText == "encyclopedia media")
                    {
                        tf.UpdateFilterText("encyclopediamedia");
                    }

                    // "visual" is a group rather than a type. It accepts maptile, token and
                    // encyclopediamedia items, but rejects any whose subtype is Group.
                    if (tf.FilterText == "visual")
                    {
                        if (ai.Type.ToString().ToLower() != "maptile" && ai.Type.ToString().ToLower() != "token" && ai.Type.ToString().ToLower() != "encyclopediamedia" && string.IsNullOrEmpty(tf.FilterText) == false)
                        {
                            accepted = false;
                            break;
                        }
                        if (ai.SubType == DrasavoIndexItem.ContentSubType.Group)
                        {
                            accepted = false;
                            break;
                        }
                    }
                    else if (tf.FilterText == "audio")
                    {
                        // "audio" groups song and sfx items.
                        if (ai.Type.ToString().ToLower() != "song" && ai.Type.ToString().ToLower() != "sfx" && string.IsNullOrEmpty(tf.FilterText) == false)
                        {
                            accepted = false;
                            break;
                        }
                    }
                    else
                    {
                        // Any other text must equal the item's type name lowercased; an empty type
                        // filter accepts everything.
                        if (ai.Type.ToString().ToLower() != tf.FilterText && string.IsNullOrEmpty(tf.FilterText) == false)
                        {
                            accepted = false;
                            break;
                        }
                    }
                }

                //Match Name
                if (tf.FilterType == "name")
                {
                    // Substring match on the lowercased name, also tried with spaces turned into
                    // underscores, so "dark forest" matches "Dark_Forest_01".
                    if (ai.Name.ToLower().Contains(tf.FilterText) == false && ai.Name.ToLower().Contains(tf.FilterText.Replace(' ','_')) == false)
                    {
                        accepted = false;
                        break;
                    }
                }

                //Match Pack Exactly
                if (tf.FilterType == "packexact")
                {
                    // Whole-name equality, unlike the prefix test used for "pack" below.
                    if (ai.Pack.ToLower() != tf.FilterText)
                    {
                        accepted = false;
                        break;
                    }
                }
                
                //Match Pack
                if (tf.FilterType == "pack")
                {
                    //User pack
                    if (tf.FilterText == "user")
                    {
                        // "user" selects items with a null or empty pack, not a pack named user.
                        if (string.IsNullOrEmpty(ai.Pack) == false)
                        {
                            accepted = false;
                            break;
                        }
                    }
                    else
                    {
                        // Prefix match: "dun" accepts packs "Dungeon" and "Dunes".
                        if (ai.Pack.ToLower().StartsWith(tf.FilterText) == false)
                        {
                            accepted = false;
                            break;
                        }
                    }
                }

                //Match Creator exactly
                if (tf.FilterType == "creatorexact")
                {
                    if (ai.Creator.ToLower() != tf.FilterText)
                    {
                        accepted = false;
                        break;
                    }
                }

                //Match Creator
                if (tf.FilterType == "creator")
                {
                    //User pack
                    if (tf.FilterText == "user")
                    {
                        // Same rule as the pack filter: "user" keeps only items with no creator.
                        if (string.IsNullOrEmpty(ai.Creator) == false)
                        {
                            accepted = false;
                            break;
                        }
                    }
                    else
                    {
                        if (ai.Creator.ToLower().StartsWith(tf.FilterText) == false)
                        {
                            accepted = false;
                            break;
                        }
                    }
                }
                if (tf.FilterType == "subtype")
                {
                    // "all subtypes" acts as a wildcard. Otherwise the item's subtype name,
                    // lowercased, must equal the text.
                    if (ai.SubType.ToString().ToLower() != tf.FilterText && tf.FilterText != "all subtypes")
                    {
                        accepted = false;
                        break;
                    }
                }

                //Match Tags
                if (tf.FilterType == "tag")
                {
                    // Substring test on the whole tag string, so "for" accepts an item tagged
                    // "forest", and a match may span more than one tag.
                    if (ai.TagsString.ToLower().Contains(tf.FilterText) == false)
                    {
                        accepted = false;
                        break;
                    }
                }


                //match Folders
                if (tf.FilterType == "folder")
                {
                    // Backslashes in the filter become forward slashes, so a Windows-style path
                    // such as "maps\caves" matches "maps/caves" within the lowercased directory.
                    if (ai.Directory.ToLower().Contains(tf.FilterText.Replace('\\', '/')) == false)
                    {
                        accepted = false;
                        break;
                    }
                }

            }
            if (accepted)
            {
                if (SearchResultReturnFunction != null)
                {
                    // Results are delivered one at a time during the loop, in index order; nothing
                    // is collected or returned.
                    SearchResultReturnFunction(ai.FullPathRelative);
                }
            }
        }
        Debug.Log("Search results complete");
    }

    /// <summary>
    /// Type and text of one filter. Equality and hashing use the raw stored text, while FilterText
    /// returns it lowercased. So ("tag", "Forest") and ("tag", "forest") filter alike yet compare
    /// unequal.
    /// </summary>
    public class FilterPair
    {
        string _filterText;
        string _filterType;

        public string FilterType
        {
            get
            {
                return _filterType;
            }
        }

        public string FilterText
        {
            get
            {
                // Lowered on every read, so filters built from original-case names still match the
                // lowercased item fields in GetSearchResults.
                return _filterText.ToLower();
            }
        }

        public void UpdateFilterText(string text)
        {
            // Stores the lowered text, so a rewritten filter no longer carries its original
            // casing.
            _filterText = text.ToLower();
        }

        public FilterPair(string t, string text)
        {
            _filterText = text;
            _filterType = t;
        }

        public override string ToString()
        {
            return _filterType + ": " + _filterText;
        }

        public static bool operator ==(FilterPair s1, FilterPair s2)
        {
            if ((object)s1 == null)
            {
                return (object)s2 == null;
            }
            if ((object)s2 == null)
            {
                return false;
            }
            return s1._filterText == s2._filterText && s1._filterType == s2._filterType;
        }

        public static bool operator !=(FilterPair s1, FilterPair s2)
        {
            return !(s1 == s2);
        }

        public override bool Equals(object obj)
        {
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return this == (FilterPair)obj;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields that == compares, so equal pairs hash alike, as
            // hashed collections require.
            return (_filterType + _filterText).GetHashCode();
        }

    }
}
