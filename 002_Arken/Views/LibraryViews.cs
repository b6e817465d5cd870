using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The library part's prefabs: the file and folder buttons of the browsers, the content library
/// shortcut and filter buttons, the tag panel and its buttons, the export list row and the export
/// selection area.
/// </summary>
public static class LibraryViews
{
    public static void Register()
    {
        Resources.Register("Prefabs/UI/Files/FileIconButton", () =>
        {
            var g = TextImageButton("FileIconButton", typeof(DrasavoFileIconButton), typeof(MultiSelectable));
            var f = g.GetComponent<DrasavoFileIconButton>();
            f.myText = g.GetComponent<DrasavoTextImageButton>().textComponent;
            f.myContentImg = Node("ContentImage", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            f.contentTypeIcon = Node("ContentTypeIcon", g.transform);
            f.contentTypeImg = Node("ContentTypeImage", f.contentTypeIcon.transform, typeof(Image), typeof(TooltipTextObject)).GetComponent<Image>();
            return g;
        });
        Resources.Register("Prefabs/UI/Files/FileListButton", () =>
        {
            var g = TextImageButton("FileListButton", typeof(DrasavoFileListButton), typeof(MultiSelectable), typeof(TooltipTextObject));
            g.GetComponent<DrasavoFileListButton>().contentImg = Node("ContentImage", g.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            return g;
        });
        Resources.Register("Prefabs/UI/Files/FolderIconButton", () => FolderButton("FolderIconButton"));
        Resources.Register("Prefabs/UI/Files/FolderListButton", () => FolderButton("FolderListButton"));
        Resources.Register("Prefabs/UI/Files/NewFolderIconButton", () => NewFolderButton("NewFolderIconButton"));
        Resources.Register("Prefabs/UI/Files/NewFolderListButton", () => NewFolderButton("NewFolderListButton"));

        Resources.Register("Prefabs/UI/ContentLibrary/ContentLibraryFolderButton", () =>
        {
            var g = Node("ContentLibraryFolderButton", null, typeof(ContentLibraryFolderShortcut), typeof(TooltipTextObject));
            var s = g.GetComponent<ContentLibraryFolderShortcut>();
            s.myBtn = TextButton("Button", g.transform);
            s.hoverText = g.GetComponent<TooltipTextObject>();
            return g;
        });
        Resources.Register("Prefabs/UI/ContentLibrary/SearchFilterBtn", () =>
        {
            var g = Node("SearchFilterBtn", null, typeof(SearchFilterBtn));
            var b = g.GetComponent<SearchFilterBtn>();
            b.myText = Text(g);
            TextButton("Remove", g.transform).onClick.AddListener(b.RemoveFilter);
            return g;
        });
        Resources.Register("Prefabs/UI/ContentLibrary/SuggestedSearchFilterBtn", () =>
        {
            var g = Node("SuggestedSearchFilterBtn", null, typeof(SuggestedSearchFilterBtn));
            var b = g.GetComponent<SuggestedSearchFilterBtn>();
            b.myText = TextButton("Button", g.transform);
            b.myText.onClick.AddListener(b.SelectFilter);
            return g;
        });
        Resources.Register("Prefabs/UI/ContentLibrary/ContentExportItem", () =>
        {
            var g = Node("ContentExportItem", null, typeof(ContentExportItem));
            var e = g.GetComponent<ContentExportItem>();
            e.myText = Text(g);
            e.fileIconImg = Node("FileIcon", g.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            e.fileHoverImg = Node("FileHover", g.transform, typeof(DrasavoUIImage)).GetComponent<DrasavoUIImage>();
            TextButton("Remove", g.transform).onClick.AddListener(e.RemoveContentItem);
            return g;
        });

        Resources.Register("Prefabs/UI/TagsPanel", () =>
        {
            var g = Node("TagsPanel", null, typeof(ContentTagsPanel));
            var p = g.GetComponent<ContentTagsPanel>();
            p.presetHolder = Node("Tags", g.transform).transform;
            p.tagField = Node("TagField", g.transform, typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
            p.tagField.textComponent = Text(p.tagField.gameObject);
            TextButton("AddTag", g.transform).onClick.AddListener(p.AddTag);
            return g;
        });
        Resources.Register("Prefabs/UI/TagsPanelTagButton", () =>
        {
            var g = Node("TagsPanelTagButton", null, typeof(ContentTagButton));
            var b = g.GetComponent<ContentTagButton>();
            b.tagName = Text(g);
            TextButton("Remove", g.transform).onClick.AddListener(b.RemoveTag);
            return g;
        });
        Resources.Register("Prefabs/UI/Files/ContentLibrary/TagButton", () =>
        {
            var g = Node("TagButton", null, typeof(TagSelectionButton));
            var b = g.GetComponent<TagSelectionButton>();
            b.myText = Text(g);
            TextButton("Remove", g.transform).onClick.AddListener(b.RemoveTag);
            return g;
        });

        Resources.Register("Prefabs/Map/SelectionArea", () =>
        {
            var g = new GameObject("SelectionArea");
            g.AddComponent<SpriteRenderer>();
            return g;
        });
        Resources.Register("Prefabs/Map/XbyXIndicator", () =>
        {
            var g = Node("XbyXIndicator", null);
            Text(g);
            return g;
        });
    }

    static GameObject FolderButton(string name)
    {
        var g = TextImageButton(name, typeof(ArkenFolderIconButton), typeof(MultiSelectable));
        var f = g.GetComponent<ArkenFolderIconButton>();
        f.myText = g.GetComponent<DrasavoTextImageButton>().textComponent;
        f.folderIcon = Node("FolderIcon", g.transform, typeof(Image)).GetComponent<Image>();
        f.cleanFolder = Resources.Load<Sprite>("Sprites/UI/Folder");
        f.protectedFolder = Resources.Load<Sprite>("Sprites/UI/ProtectedFolder");
        return g;
    }

    static GameObject NewFolderButton(string name)
    {
        var g = TextImageButton(name, typeof(NewFolderButton));
        g.GetComponent<DrasavoTextImageButton>().onClick.AddListener(g.GetComponent<NewFolderButton>().Clicked);
        return g;
    }

    /// <summary>
    /// A DrasavoTextImageButton whose label is its target graphic, with the given scripts beside it.
    /// </summary>
    static GameObject TextImageButton(string name, params Type[] scripts)
    {
        var g = Node(name, null, typeof(DrasavoTextImageButton));
        var b = g.GetComponent<DrasavoTextImageButton>();
        b.extraImages = new List<Graphic>();
        b.backgroundImages = new List<Graphic>();
        b.otherImages = new List<Graphic>();
        b.textComponent = Text(g);
        b.targetGraphic = b.textComponent;
        foreach (Type t in scripts)
            g.AddComponent(t);
        return g;
    }

    static TextButton TextButton(string name, Transform parent)
    {
        var g = Node(name, parent, typeof(Image), typeof(TextButton));
        var b = g.GetComponent<TextButton>();
        b.targetGraphic = g.GetComponent<Image>();
        b.textComponent = Text(g);
        return b;
    }

    static DrasavoText Text(GameObject parent)
    {
        return Node("Text", parent.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
    }

    static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var g = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            g.transform.SetParent(parent, false);
        foreach (Type t in components)
            g.AddComponent(t);
        return g;
    }
}
