/*
 * Keeps an in-memory catalogue of notes, grouped by note type and type category, and moves notes
 * and their metadata between that catalogue and per-world files. Initialize must run first: it
 * creates the dictionaries, builds the category lists with the built-in quest types, and reads
 * default colours and sizes from config. Loading reads each metadata file into `_notes`, and a
 * full note is read from disk only when `LoadNote` asks for it. After that, the note is cached
 * both ways, in `_loadedNotes` and `_metasForNote`, so later lookups by meta or by note find the
 * same pair. Create, rename, retype, duplicate and delete operations write files and keep these
 * dictionaries in step, then raise the static events. NoteType equality and hashing are based on
 * name and category, and QuestObjective tracks completion per campaign.
 */
using System;
using System.Collections.Generic;
using TMPro;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class NoteManager
{
    /// <summary>
    /// Note metadata grouped by type. Keys are matched by NoteType name and category, so a
    /// separately built NoteType with the same values finds the same list.
    /// </summary>
    private static Dictionary<NoteType, List<DrasavoNoteMeta>> _notes;
    /// <summary>
    /// One list per Categories value, created by CreateBaseNoteTypes. Lookups such as
    /// `_noteCategories[category]` therefore work for every declared category.
    /// </summary>
    private static Dictionary<NoteType.Categories, List<NoteType>> _noteCategories;
    private static List<NoteHierarchyCategory> _noteHierarchyCatgories;

    /// <summary>
    /// Filled only for notes read through LoadNote or re-keyed by SetNewNoteType, so a cached note
    /// is returned without reading its file again.
    /// </summary>
    private static Dictionary<DrasavoNoteMeta, DrasavoNote> _loadedNotes;
    /// <summary>
    /// Reverse of `_loadedNotes`. GetMetaForLoadedNote, RenameNote and DuplicateNote rely on it, so
    /// a note must have been loaded before those calls.
    /// </summary>
    private static Dictionary<DrasavoNote, DrasavoNoteMeta> _metasForNote;

    public static NoteType currentSelectedNoteType;

    public static event VoidEvent OnNotesLoaded;
    public static event VoidEvent OnNoteTypesUpdated;
    public static event VoidEvent OnNotesChanged;
    public static event DrasavoNoteEvent OnNoteDeleted;


    /// <summary>
    /// `_notes` must exist before LoadNoteTypes runs, because that method adds an entry for each
    /// built-in type.
    /// </summary>
    public static void Initialize()
    {
        _notes = new Dictionary<NoteType, List<DrasavoNoteMeta>>();
        _loadedNotes = new Dictionary<DrasavoNoteMeta, DrasavoNote>();
        _metasForNote = new Dictionary<DrasavoNote, DrasavoNoteMeta>();

        LoadNoteTypes(true);
        LoadNoteHierarchies();
        LoadNoteDefaultValues();
    }

    /// <summary>
    /// Copies each configured colour and size into the static NoteDefaultValues fields. Each key is
    /// read with a built-in value passed alongside it, for example `NoteTextSize` with 40 and
    /// `CaretWidth` with 3.
    /// </summary>
    public static void LoadNoteDefaultValues()
    {
        NoteDefaultValues._categoryDefaultColor = ConfigFileManager.GetVariable("NoteCategoryColour", new Color32(163, 164, 164, 255));
        NoteDefaultValues._textDefaultColor = ConfigFileManager.GetVariable("NoteTextColour", new Color32(90, 90, 90, 255));
        NoteDefaultValues._textFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteTextHeadingColour", new Color32(90, 90, 90, 255));
        NoteDefaultValues._fieldDefaultColor = ConfigFileManager.GetVariable("NoteTextFieldColour", new Color32(25, 25, 25, 255));
        NoteDefaultValues._mediaFrameDefaultColor = ConfigFileManager.GetVariable("NoteMediaFrameColour", new Color32(163, 164, 164, 255));
        NoteDefaultValues._linkDefaultColor = ConfigFileManager.GetVariable("NoteLinkColour", new Color32(185, 206, 255, 255));
        NoteDefaultValues._hLineDefaultColor = ConfigFileManager.GetVariable("NoteHLineColour", new Color32(25, 25, 25, 255));
        NoteDefaultValues._statBlockFieldDefaultNameColour = ConfigFileManager.GetVariable("NoteStatBlockFieldNameColour", new Color32(90, 90, 90, 255));
        NoteDefaultValues._statBlockFieldDefaultFrameColour = ConfigFileManager.GetVariable("NoteStatBlockFieldFrameColour", new Color32(90, 90, 90, 255));
        NoteDefaultValues._statFieldDefaultNameColor = ConfigFileManager.GetVariable("NoteStatFieldNameColour", new Color32(25, 25, 25, 255));
        NoteDefaultValues._statFieldDefaultFrameColor = ConfigFileManager.GetVariable("NoteStatFieldFrameColour", new Color32(25, 25, 25, 255));
        NoteDefaultValues._statFieldCurrentValueDefaultColor = ConfigFileManager.GetVariable("NoteStatFieldCurrentValueColour", new Color32(90, 90, 90, 255));
        NoteDefaultValues._statFieldMaxValueValueDefaultColor = ConfigFileManager.GetVariable("NoteStatFieldAltValueColour", new Color32(90, 90, 90, 255));
        NoteDefaultValues._visionFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteVisionFieldHeadingColour", new Color32(90, 90, 90, 255));
        NoteDefaultValues._sizeFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteSizeFieldHeadingColour", new Color32(90, 90, 90, 255));
        NoteDefaultValues._textDefaultSize = ConfigFileManager.GetVariable("NoteTextSize", 40);
        NoteDefaultValues._hLineDefaultThickness = ConfigFileManager.GetVariable("NoteHLineThickness", 15);
        NoteDefaultValues._caretWidth = ConfigFileManager.GetVariable("CaretWidth", 3);
    }


    private static void LoadAllContent(World w)
    {
    }

    private static void LoadAllContent(Campaign c)
    {
    }

    private static void LoadAllContent()
    {
        LoadAllNotes();
    }


    /// <summary>
    /// Adds an empty list for every Categories value, then registers two Quest types. "Basic Quest"
    /// has no fields. "Detailed Quest" gets six fields with orders 0 to 5, in the order added.
    /// </summary>
    private static void CreateBaseNoteTypes()
    {
        foreach (NoteType.Categories c in Enum.GetValues(typeof(NoteType.Categories)))
        {
            _noteCategories.Add(c, new List<NoteType>());
        }

        NoteType basicQuest = new NoteType("Basic Quest", NoteType.Categories.Quest);

        _noteCategories[basicQuest.Category].Add(basicQuest);

        NoteType detailedQuest = new NoteType("Detailed Quest", NoteType.Categories.Quest);

        detailedQuest.AddField("Beginning", NoteElement.ElementType.Heading);
        detailedQuest.AddField("Quest Giver", NoteElement.ElementType.Text);
        detailedQuest.AddField("Intro Text", NoteElement.ElementType.Text);
        detailedQuest.AddField("Ending", NoteElement.ElementType.Heading);
        detailedQuest.AddField("Closing Text", NoteElement.ElementType.Text);
        detailedQuest.AddField("Reward Giver", NoteElement.ElementType.Text);

        _noteCategories[detailedQuest.Category].Add(detailedQuest);

    }

    public static void NotesChanged()
    {
        OnNotesChanged?.Invoke();
    }

    /// <summary>
    /// The dictionary is created fresh just before the count check, so the base types are created
    /// on every call. Each type then gets an entry in `_notes`. With clearExistingNotes, an
    /// existing list is replaced by an empty one, dropping its metadata from memory.
    /// </summary>
    private static void LoadNoteTypes(bool clearExistingNotes)
    {
        _noteCategories = new Dictionary<NoteType.Categories, List<NoteType>>();

        if (_noteCategories.Keys.Count == 0)
        {
            CreateBaseNoteTypes();
        }


        foreach(NoteType.Categories c in _noteCategories.Keys)
        {
            foreach(NoteType t in _noteCategories[c])
            {
                if (!_notes.ContainsKey(t))
                {
                    _notes.Add(t, new List<DrasavoNoteMeta>());
                }

                if (clearExistingNotes)
                {
                    _notes[t] = new List<DrasavoNoteMeta>();
                }
            }
        }

        SaveNoteTypes();
    }

    /// <summary>
    /// Adds the type to its category only if no equal type (same name and category) is already
    /// there, then raises OnNoteTypesUpdated. The category must be a key of `_noteCategories`.
    /// </summary>
    public static void AddNoteType(NoteType.Categories cat, NoteType t)
    {
        if (!_noteCategories[cat].Contains(t))
        {
            _noteCategories[cat].Add(t);
        }

        SaveNoteTypes();

        OnNoteTypesUpdated?.Invoke();
    }

    public static void RemoveNoteType(NoteType.Categories cat, NoteType t)
    {
        _noteCategories[cat].Remove(t);

        SaveNoteTypes();

        OnNoteTypesUpdated?.Invoke();
    }

    public static void SaveNoteTypes()
    {
    }

    private static void LoadNoteHierarchies()
    {
        _noteHierarchyCatgories = new List<NoteHierarchyCategory>();
    }

    public static void SaveNoteHierarchies()
    {
    }

    /// <summary>
    /// Filters hierarchy entries by note category and sorts them by their string form, so callers
    /// get a stable alphabetical order.
    /// </summary>
    public static List<NoteHierarchyCategory> GetAllNoteHierarchiesForCategory(NoteType.Categories category)
    {
        List<NoteHierarchyCategory> hierarchies = new List<NoteHierarchyCategory>();

        foreach (NoteHierarchyCategory cat in _noteHierarchyCatgories)
        {
            if (cat.NoteCategory == category)
            {
                hierarchies.Add(cat);
            }
        }

        return hierarchies.OrderBy(x => x.ToString()).ToList();
    }

    /// <summary>
    /// Moves a hierarchy entry under newParent by renaming its levels. For example, ("A","B","C")
    /// moved under ("X","Y","") becomes ("X","Y","C"). A sub-level entry whose new parent has only
    /// a major level keeps its names. A minor-level entry takes the parent's major, and a
    /// major-only entry keeps its names.
    /// </summary>
    public static void MoveToNewCategory(NoteHierarchyCategory cat, NoteHierarchyCategory newParent, bool save = true)
    {
        // Snapshot of the names before renaming. Both the child search and the note search below
        // match on these old names, which the rename would otherwise overwrite.
        NoteHierarchyCategory oldHierarchy = new NoteHierarchyCategory(cat.MajorCategory, cat.MinorCategory, cat.SubCategory, cat.NoteCategory);

        //now rename heirarchy itself

        if (!string.IsNullOrEmpty(cat.SubCategory))
        {
            if (!string.IsNullOrEmpty(newParent.MinorCategory))
            {
                cat.RenameMajorCategory(newParent.MajorCategory);
                cat.RenameMinorCategory(newParent.MinorCategory);
            }
            else if (string.IsNullOrEmpty(newParent.MajorCategory))
            {
                cat.RenameMajorCategory("");
                cat.RenameMinorCategory("");
            }
        }
        else if (!string.IsNullOrEmpty(cat.MinorCategory))
        {
            cat.RenameMajorCategory(newParent.MajorCategory);
        }

        // A major- or minor-level entry carries its sub-level children along. Each child that
        // shared its old major and minor is moved under the renamed entry, with saving suppressed
        // so that only the outermost call saves once.
        if (string.IsNullOrEmpty(cat.SubCategory))
        {
            //rename subcategories
            foreach (NoteHierarchyCategory sub in _noteHierarchyCatgories)
            {
                if (sub == cat)
                {
                    continue;
                }
                if (sub.MajorCategory == oldHierarchy.MajorCategory && sub.MinorCategory == oldHierarchy.MinorCategory && !string.IsNullOrEmpty(sub.SubCategory))
                {
                    MoveToNewCategory(sub, cat, false);
                }
            }
        }

        //now rename all notes that use the hiearchy


        foreach (DrasavoNoteMeta meta in GetAllNotesForHierarchyCategory(oldHierarchy))
        {
            // Each note filed under the old path takes all three of the entry's new level names
            // and has its meta file rewritten.
            meta.HierarchyCategory.RenameMajorCategory(cat.MajorCategory);
            meta.HierarchyCategory.RenameMinorCategory(cat.MinorCategory);
            meta.HierarchyCategory.RenameSubCategory(cat.SubCategory);

            SaveNoteMeta(meta);
        }

        if (save)
        {
            SaveNoteHierarchies();
        }
    }

    public static void NoteTypeSelected(NoteType t)
    {
        currentSelectedNoteType = t;
    }

    /// <summary>
    /// Returns the registered instance when one matches, otherwise a new NoteType that is not added
    /// anywhere. Because equality is by name and category, that new instance still works as a key
    /// for an existing `_notes` entry.
    /// </summary>
    public static NoteType GetNoteType(string name, NoteType.Categories category)
    {
        foreach(NoteType t in _noteCategories[category])
        {
            if (t.Name == name)
            {
                return t;
            }
        }

        return new NoteType(name, category);
    }

    /// <summary>
    /// Returns a copy of the category's list, so adding to or removing from it leaves the
    /// registered types unchanged.
    /// </summary>
    public static List<NoteType> GetAllNoteTypesForCategory(NoteType.Categories category)
    {
        List<NoteType> l = new List<NoteType>();


        foreach (NoteType t in _noteCategories[category])
        {
            l.Add(t);
        }

        return l;
    }

    /// <summary>
    /// Returns a list of all the notes for the relevant category, ordered by name
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    public static List<DrasavoNoteMeta> GetAllNotesForCategory(NoteType.Categories category)
    {
        List<DrasavoNoteMeta> l = new List<DrasavoNoteMeta>();

        // Gathers metadata across every type in the category before sorting. OrderBy is stable, so
        // notes with the same name keep their type order.
        foreach (NoteType t in _notes.Keys)
        {
            if (t.Category == category)
            {
                foreach (DrasavoNoteMeta meta in _notes[t])
                {
                    l.Add(meta);
                }
            }

        }

        return l.OrderBy(x => x.Name).ToList();
    }

    /// <summary>
    /// Returns the stored list itself rather than a copy, so callers that change it change the
    /// catalogue. Returns null for a type with no entry.
    /// </summary>
    public static List<DrasavoNoteMeta> GetAllNotesForNoteType(NoteType t)
    {
        if (_notes.ContainsKey(t))
        {
            return _notes[t];
        }

        return null;
    }

    /// <summary>
    /// Reuses the category-wide list, then keeps only the notes whose HierarchyCategory matches the
    /// given entry.
    /// </summary>
    public static List<DrasavoNoteMeta> GetAllNotesForHierarchyCategory(NoteHierarchyCategory cat)
    {
        List<DrasavoNoteMeta> l = new List<DrasavoNoteMeta>();

        foreach(DrasavoNoteMeta meta in GetAllNotesForCategory(cat.NoteCategory))
        {
            if (meta.HierarchyCategory == cat)
            {
                l.Add(meta);
            }
        }

        return l.OrderBy(x => x.Name).ToList();
    }

    /// <summary>
    /// Concatenates per category in enum declaration order (Quest, then Character). Each block is
    /// sorted by name, but the whole list is not.
    /// </summary>
    public static List<DrasavoNoteMeta> GetAllNotes()
    {
        List<DrasavoNoteMeta> l = new List<DrasavoNoteMeta>();

        foreach (NoteType.Categories cat in Enum.GetValues(typeof(NoteType.Categories)))
        {
            foreach (DrasavoNoteMeta meta in GetAllNotesForCategory(cat))
            {
                l.Add(meta);
            }
        }

        return l;
    }

    /// <summary>
    /// Only notes cached by LoadNote, SetNewNoteType or RenameNote are found here. For any other
    /// note this returns null.
    /// </summary>
    public static DrasavoNoteMeta GetMetaForLoadedNote(DrasavoNote n)
    {
        Debug.Log("Finding note: " + n.Name + " - " + _metasForNote.ContainsKey(n) + " - " + _metasForNote.Count);

        if (_metasForNote.ContainsKey(n))
        {
            return _metasForNote[n];
        }

        return null;
    }

    /// <summary>
    /// Matches on the major level, the minor level and the note category only, ignoring the sub
    /// level. The first entry in list order wins.
    /// </summary>
    public static NoteHierarchyCategory GetNoteHierarchyCategory(string majorCat, string minorCat, NoteType.Categories c)
    {
        foreach (NoteHierarchyCategory cat in _noteHierarchyCatgories)
        {
            if (cat.MajorCategory == majorCat && cat.MinorCategory == minorCat && cat.NoteCategory == c)
            {
                return cat;
            }
        }

        return null;
    }

    public static void AddNoteHierarchy(NoteHierarchyCategory cat)
    {
        if (!_noteHierarchyCatgories.Contains(cat))
        {
            _noteHierarchyCatgories.Add(cat);
        }

        SaveNoteHierarchies();
    }

    /// <summary>
    /// Returns a note for the notetype and category. Will return null if not found
    /// </summary>
    /// <param name="noteType"></param>
    /// <param name="category"></param>
    /// <param name="name"></param>
    public static DrasavoNoteMeta GetNote(string noteType, NoteType.Categories category, string name)
    {
        NoteType t = GetNoteType(noteType, category);

        if (!_notes.ContainsKey(t))
        {
            return null;
        }

        foreach (DrasavoNoteMeta meta in _notes[t])
        {
            if (name == meta.Name)
            {
                return meta;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the cached note when present. Otherwise it reads the `.rwnote` file and records the
    /// note in both caches, so that later calls and GetMetaForLoadedNote see the same instance.
    /// </summary>
    public static DrasavoNote LoadNote(DrasavoNoteMeta meta)
    {
        if (meta == null)
        {
            PromptManager.AlertPrompt("This note does not exist");
            return null;
        }


        if (_loadedNotes.ContainsKey(meta))
        {
            return _loadedNotes[meta];
        }

        try
        {
            DrasavoNote note = (DrasavoNote)FilesManager.LoadFile(NoteFilePath(meta.Category, meta.Name, ".rwnote"));
            if (note == null)
            {
                return null;
            }

            _loadedNotes[meta] = note;
            _metasForNote[note] = meta;
            return note;
        }
        catch (Exception e)
        {
            // A missing file yields null without a prompt. Any other failure is logged and
            // reported to the user as a corrupt note, and also yields null.
            if (e.Message.Contains("Could not find file"))
            {
                return null;
            }

            Debug.Log("Note load error:\n" + e.Message + "\n" + e.StackTrace);
            PromptManager.AlertPrompt(meta.Category.ToString() + " note corrupt: " + meta.Name);

            return null;
        }
    }

    /// <summary>
    /// The file name comes from the note's category and name, so a note saved after a rename is
    /// written to a different file. When no world is selected, nothing is written.
    /// </summary>
    public static void SaveNote(DrasavoNote note)
    {
        string path = NoteFilePath(note.NoteTypeCategory, note.Name, ".rwnote");
        if (path != null)
        {
            FilesManager.SaveFile(note, path);
        }
    }

    public static void SaveNoteMeta(DrasavoNoteMeta meta)
    {
        string path = NoteFilePath(meta.Category, meta.Name, ".rwmeta");
        if (path != null)
        {
            FilesManager.SaveFile(meta, path);
        }
    }

    /// <summary>
    /// Legacy notes live beside the current world's file, in Notes/&lt;category&gt;/ (the layout
    /// Library.UpgradeLegacyNotes reads). Null while no world is selected.
    /// </summary>
    private static string NoteFilePath(NoteType.Categories category, string name, string extension)
    {
        if (WorldManager.CurrentWorld == null)
        {
            return null;
        }

        string folder = Path.GetDirectoryName(WorldManager.CurrentWorld.FullFilePath).Replace('\\', '/') + "/Notes/" + category + "/";
        Directory.CreateDirectory(folder);
        return folder + Utilities.AllowableFilenameString(name) + extension;
    }

    /// <summary>
    /// Entries are removed while the note still carries its old type, then re-added under the new
    /// one. The note's current type must already be a key of `_notes`. The Add calls cannot
    /// collide, because the same keys were removed just above.
    /// </summary>
    public static DrasavoNote SetNewNoteType(DrasavoNoteMeta meta, DrasavoNote note, NoteType newType)
    {
        _notes[note.NoteType].Remove(meta);
        _metasForNote.Remove(note);
        _loadedNotes.Remove(meta);

        meta.SetNewNoteType(newType.Name);
        note.SetNewNoteType(newType);

        if (!_notes.ContainsKey(note.NoteType))
        {
            _notes.Add(note.NoteType, new List<DrasavoNoteMeta>());
        }

        _notes[note.NoteType].Add(meta);
        _metasForNote.Add(note, meta);
        _loadedNotes.Add(meta, note);

        SaveNote(note);
        SaveNoteMeta(meta);

        return note;
    }


    /// <summary>
    /// Writes both files, then registers the meta under noteType. The note itself is not cached, so
    /// the first LoadNote for it reads the file back from disk.
    /// </summary>
    public static DrasavoNoteMeta CreateNote(string note, NoteType noteType, NoteHierarchyCategory cat)
    {
        DrasavoNote ark = CreateCorrectNoteType(note, noteType);
        DrasavoNoteMeta meta = new DrasavoNoteMeta(ark);

        meta.SetHierarchyCategory(cat);

        SaveNote(ark);
        SaveNoteMeta(meta);

        if (!_notes.ContainsKey(noteType))
        {
            _notes.Add(noteType, new List<DrasavoNoteMeta>());
        }

        _notes[noteType].Add(meta);

        OnNotesChanged?.Invoke();

        return meta;
    }

    /// <summary>
    /// Quest types get the DrasavoNoteQuest subclass. Character and any other category get a plain
    /// DrasavoNote.
    /// </summary>
    private static DrasavoNote CreateCorrectNoteType(string note, NoteType t)
    {
        switch (t.Category)
        {
            case NoteType.Categories.Quest:
                return CreateQuestNote(note, t);
            case NoteType.Categories.Character:
            default:
                return new DrasavoNote(note, t);
        }
    }

    private static DrasavoNoteQuest CreateQuestNote(string note, NoteType t)
    {
        return new DrasavoNoteQuest(note, t);
    }

    /// <summary>
    /// Used when a link is clicked, returns the meta of the note
    /// </summary>
    /// <param name="link"></param>
    /// <returns></returns>
    public static DrasavoNoteMeta SelectNoteFromLink(string link)
    {
        string[] parse = link.Split('|');

        if (parse.Length != 3)
        {
            return null;
        }

        NoteType.Categories cat = (NoteType.Categories)Enum.Parse(typeof(NoteType.Categories), parse[0]);
        string noteType = parse[1];
        string noteName = parse[2];

        foreach (NoteType t in _notes.Keys)
        {
            if (t.Category == cat && t.Name == noteType)
            {
                foreach (DrasavoNoteMeta meta in _notes[t])
                {
                    if (meta.Name == noteName)
                    {
                        return meta;
                    }
                }
                // Type names are unique within a category under NoteType equality. Once the
                // matching type has no note of that name, no other type can match, so the search
                // stops.
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Stops before raising OnNotesLoaded when no world is selected. Otherwise, each category
    /// folder is scanned for meta files.
    /// </summary>
    private static void LoadAllNotes()
    {
        _loadedNotes = new Dictionary<DrasavoNoteMeta, DrasavoNote>();

        if (WorldManager.CurrentWorld == null)
        {
            return;
        }

        foreach (NoteType.Categories c in Enum.GetValues(typeof(NoteType.Categories)))
        {
            // NoteFilePath with an empty name and extension returns the folder with a trailing
            // slash. GetDirectoryName strips that slash, and the call also ensures the folder
            // exists before GetFiles reads it.
            string folder = Path.GetDirectoryName(NoteFilePath(c, "", ""));
            LoadAllMetaFilesinDirectory(folder);
        }

        OnNotesLoaded?.Invoke();
    }

    /// <summary>
    /// Each meta file is deserialized with BinaryFormatter, using ContentFileBinder as its binder.
    /// The meta is then filed under its type, and that type is added to its category list if it is
    /// new.
    /// </summary>
    private static void LoadAllMetaFilesinDirectory(string directory)
    {
        foreach (string file in Directory.GetFiles(directory, "*.rwmeta"))
        {
            FileStream filestream = new FileStream(file, FileMode.Open);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new ContentFileBinder();
            filestream.Position = 0;

            DrasavoNoteMeta meta = (DrasavoNoteMeta)formatter.Deserialize(filestream);

            filestream.Close();

            NoteType t = GetNoteType(meta.NoteType, meta.Category);

            AddMetaToList(meta, t);

            // When the meta has no matching `.rwnote` beside it, CreateNote writes a fresh note of
            // the same name, type and hierarchy, so later loads find a file.
            if (!File.Exists(Utilities.ReplaceExtension(file, ".rwnote")))
            {
                CreateNote(meta.Name, GetNoteType(meta.NoteType, meta.Category), meta.HierarchyCategory);
            }
        }
    }

    /// <summary>
    /// Creates the type's list on first use and adds the type to its category only once. Metadata
    /// itself is appended without a duplicate check.
    /// </summary>
    private static void AddMetaToList(DrasavoNoteMeta meta, NoteType t)
    {
        if (!_notes.ContainsKey(t))
        {
            _notes.Add(t, new List<DrasavoNoteMeta>());
        }

        _notes[t].Add(meta);

        if (!_noteCategories[t.Category].Contains(t))
        {
            _noteCategories[t.Category].Add(t);
        }

    }

    /// <summary>
    /// The type is a key of `_notes`, and its hash is built from its name. Changing the name while
    /// the type is still stored would leave the entry under the old hash. So the entry is taken
    /// out, every note and meta is rewritten with the new type name, and the same list is then
    /// stored again.
    /// </summary>
    public static void RenameNoteType(NoteType t, string newName)
    {
        List<DrasavoNoteMeta> renamedMetas = null;

        // Taken out under the old name first: renaming a loaded note renames this shared type too.
        if (_notes.ContainsKey(t))
        {
            renamedMetas = _notes[t];
            _notes.Remove(t);

            foreach (DrasavoNoteMeta meta in renamedMetas)
            {
                DrasavoNote ark = LoadNote(meta);
                ark.RenameNoteType(newName);
                meta.SetNewNoteType(newName);

                SaveNote(ark);
                SaveNoteMeta(meta);
            }
        }

        t.SetNewName(newName);

        if (renamedMetas != null)
        {
            _notes[t] = renamedMetas;
        }

        SaveNoteTypes();

        OnNoteTypesUpdated?.Invoke();
    }

    public static void DeleteNoteHierarchyCategory(NoteHierarchyCategory cat)
    {
        _noteHierarchyCatgories.Remove(cat);
        SaveNoteHierarchies();
    }

    /// <summary>
    /// Removes the files of every note of this type, then takes the type out of its category list
    /// and out of `_notes`.
    /// </summary>
    public static void DeleteNoteType(NoteType t)
    {
        if (_notes.ContainsKey(t))
        {
            foreach(DrasavoNoteMeta meta in _notes[t])
            {
                DeleteNoteFiles(meta);
            }
        }

        if (_noteCategories.ContainsKey(t.Category))
        {
            _noteCategories[t.Category].Remove(t);
        }

        _notes.Remove(t);

        SaveNoteTypes();

        OnNoteTypesUpdated?.Invoke();
    }

    public static void DeleteNoteFiles(DrasavoNoteMeta meta)
    {
        meta.NoteDeleted();
    }

    /// <summary>
    /// The note is loaded first, because its NoteType selects the list to edit and the note object
    /// is the key in `_metasForNote`. If loading fails, a prompt is shown and nothing is changed.
    /// </summary>
    public static void DeleteNote(DrasavoNoteMeta meta)
    {
        DrasavoNote n = LoadNote(meta);

        if (n == null)
        {
            PromptManager.AlertPrompt("Error deleting " + meta.Name + ". Could not find file");
            return;
        }

        DeleteNoteFiles(meta);

        if (_loadedNotes.ContainsKey(meta))
        {
            _loadedNotes.Remove(meta);
        }

        if (_notes.ContainsKey(n.NoteType))
        {
            _notes[n.NoteType].Remove(meta);
        }


        if (_metasForNote.ContainsKey(n))
        {
            _metasForNote.Remove(n);
        }

        // OnNoteDeleted receives the removed note before the general OnNotesChanged notification
        // is raised.
        OnNoteDeleted?.Invoke(n);
        OnNotesChanged?.Invoke();

    }

    /// <summary>
    /// The meta comes from `_metasForNote`, so the note must have been loaded earlier. Old files
    /// are deleted before the rename, because file names follow the note name. A new meta inherits
    /// the old hierarchy, is saved under the new name, and replaces the old meta in the type list
    /// and the reverse cache.
    /// </summary>
    public static bool RenameNote(DrasavoNote note, string newName)
    {
        DrasavoNoteMeta meta = GetMetaForLoadedNote(note);

        Debug.Log("Loaded note: " + note.Name);

        DeleteNoteFiles(meta);
        note.RenameNote(newName);


        DrasavoNoteMeta newMeta = new DrasavoNoteMeta(note);
        newMeta.SetHierarchyCategory(meta.HierarchyCategory);

        SaveNote(note);
        SaveNoteMeta(newMeta);

        _loadedNotes.Remove(meta);

        if (!_notes.ContainsKey(note.NoteType))
        {
            _notes.Add(note.NoteType, new List<DrasavoNoteMeta>());
        }

        _notes[note.NoteType].Add(newMeta);
        _notes[note.NoteType].Remove(meta);

        if (_metasForNote.ContainsKey(note))
        {
            _metasForNote[note] = newMeta;
        }
        else
        {
            _metasForNote.Add(note, newMeta);
        }

        OnNotesChanged?.Invoke();

        return true;
    }

    /// <summary>
    /// Picks the first free numeric suffix by checking names against GetNote. For "Orc", when
    /// "Orc1" exists but "Orc2" does not, the copy is named "Orc2". The source note must be in
    /// `_metasForNote`, because its hierarchy is copied from there.
    /// </summary>
    public static void DuplicateNote(DrasavoNote note)
    {
        string newNoteName = note.Name;
        int copynum = 1;

        while (GetNote(note.NoteType.Name, note.NoteType.Category, note.Name + copynum.ToString()) != null)
        {
            copynum++;
        }

        newNoteName += copynum.ToString();

        DrasavoNote newNote;

        // Keeps the quest subclass, so that CopyNoteContents receives a note of the same kind as
        // the source.
        if (note is DrasavoNoteQuest)
        {
            newNote = new DrasavoNoteQuest(newNoteName, note.NoteType);

        }
        else
        {
            newNote = new DrasavoNote(newNoteName, note.NoteType);
        }

        newNote.CopyNoteContents(note);
        SaveNote(newNote);

        DrasavoNoteMeta meta = new DrasavoNoteMeta(newNote);
        meta.SetHierarchyCategory(_metasForNote[note].HierarchyCategory);

        SaveNoteMeta(meta);

        NoteType t = GetNoteType(meta.NoteType, meta.Category);

        // GetNoteType returns an instance equal to the source note's type, so the copy joins that
        // type's existing list.
        _notes[t].Add(meta);

        OnNotesChanged?.Invoke();
    }

    private void QuestDuplicate(DrasavoNote note)
    {
    }
}

/// <summary>
/// Serializable so that note types can be written out with their fields. The event's backing field
/// is NonSerialized, so subscribers are not stored with the type.
/// </summary>
[Serializable]
public class NoteType
{
    private string _noteType;
    private Categories _category;
    private List<NoteElement> _noteElements;

    [field: NonSerialized]
    public event VoidEvent OnNoteTypeAltered;

    /// <summary>
    /// Declaration order fixes the order of GetAllNotes and of the lists created in
    /// CreateBaseNoteTypes.
    /// </summary>
    public enum Categories
    {
        Quest,
        Character
    }

    public NoteType(string name, Categories category)
    {
        _noteType = name;
        _category = category;
        _noteElements = new List<NoteElement>();
    }

    public string Name { get { return _noteType; } }
    public Categories Category { get { return _category; } }

    public void SetNewName(string name)
    {
        _noteType = name;
    }

    public int ElementCount
    {
        get
        {
            return _noteElements.Count;
        }
    }

    /// <summary>
    /// The new element gets order equal to the current element count, placing it after the existing
    /// ones. An element that Contains already finds is not added, but the altered event still
    /// fires.
    /// </summary>
    public void AddField(string field, NoteElement.ElementType t)
    {
        NoteElement e = new NoteElement(field, t);
        e.SetOrder(_noteElements.Count);

        if (!_noteElements.Contains(e))
        {
            _noteElements.Add(e);
        }

        OnNoteTypeAltered?.Invoke();
    }

    /// <summary>
    /// Uses the given order as-is, without shifting other elements, so two elements can end up with
    /// the same order.
    /// </summary>
    public void AddField(string field, NoteElement.ElementType t, int order)
    {
        NoteElement e = new NoteElement(field, t);
        e.SetOrder(order);

        if (!_noteElements.Contains(e))
        {
            _noteElements.Add(e);
        }

        OnNoteTypeAltered?.Invoke();
    }


    public void AddField(NoteElement e)
    {
        if (_noteElements.Contains(e))
        {
            return;
        }

        _noteElements.Add(e);

        OnNoteTypeAltered?.Invoke();
    }

    /// <summary>
    /// Closes the gap left by the removed element. For orders 0,1,2,3 with 1 removed, the remaining
    /// elements become 0,1,2.
    /// </summary>
    public void RemoveField(NoteElement e)
    {
        if (!_noteElements.Contains(e))
        {
            return;
        }

        _noteElements.Remove(e);

        foreach (NoteElement ne in _noteElements)
        {
            if (ne.Order > e.Order)
            {
                ne.SetOrder(ne.Order - 1);
            }
        }

        OnNoteTypeAltered?.Invoke();
    }

    /// <summary>
    /// The target is clamped to 0 through ElementCount inclusive. Each other element is visited
    /// once and shifted toward the vacated slot. Moving an element from 3 to 1 pushes the elements
    /// at 1 and 2 to 2 and 3. Moving from 1 to 3 pulls the elements at 2 and 3 down to 1 and 2.
    /// </summary>
    public void SetElementOrder(NoteElement e, int order)
    {
        order = Mathf.Clamp(order, 0, ElementCount);

        int oldP = e.Order;

        e.SetOrder(order);

        foreach (NoteElement ne in _noteElements)
        {

            //adjust all others

            if (oldP > ne.Order)
            {
                if (ne == e)
                {
                    continue;
                }

                if (ne.Order >= e.Order && ne.Order <= oldP)
                {
                    ne.SetOrder(ne.Order + 1);
                }
            }
            else if (oldP < ne.Order)
            {
                if (ne == e)
                {
                    continue;
                }

                if (ne.Order >= oldP && ne.Order <= e.Order)
                {
                    ne.SetOrder(ne.Order - 1);
                }
            }
        }

        NoteManager.SaveNoteTypes();

        OnNoteTypeAltered?.Invoke();
    }

    public void RenameElement(NoteElement e, string newName)
    {
        e.SetName(newName);

        NoteManager.SaveNoteTypes();

        OnNoteTypeAltered?.Invoke();
    }

    /// <summary>
    /// Returns a new list sorted by Order, which is stable for equal orders. The NoteElement
    /// objects in it are the type's own, so renaming one through the list affects the type.
    /// </summary>
    public List<NoteElement> GetFields
    {
        get
        {
            return _noteElements.OrderBy(x => x.Order).ToList();
        }
    }

    /// <summary>
    /// Two nulls are equal, and a null and a non-null value are not. Otherwise, types are equal
    /// when both name and category match.
    /// </summary>
    public static bool operator ==(NoteType s1, NoteType s2)
    {
        if (s1 is null)
        {
            if (s2 is null)
            {
                return true;
            }

            return false;
        }

        if (s2 is null)
        {
            return false;
        }

        return s1._noteType == s2._noteType && s1._category == s2._category;
    }

    public static bool operator !=(NoteType s1, NoteType s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (NoteType)obj;
    }

    /// <summary>
    /// Built from the same two values as `==`, so equal types hash alike. For example, "Basic
    /// Quest" with Quest hashes the string "Basic QuestQuest".
    /// </summary>
    public override int GetHashCode()
    {
        return (_noteType + _category.ToString()).GetHashCode();
    }
}

[Serializable]
public class QuestObjective
{
    private TextString _objective;

    /// <summary>
    /// Completion state per campaign. A missing key means no state has been recorded for that
    /// campaign.
    /// </summary>
    private Dictionary<string, bool> _completed;

    [field: NonSerialized]
    public event VoidEvent OnQuestStateChanged;

    public QuestObjective(string objective)
    {
        _objective = new TextString(objective);
        _completed = new Dictionary<string, bool>();
    }

    public QuestObjective(TextString objective)
    {
        _objective = objective;
        _completed = new Dictionary<string, bool>();
    }

    /// <summary>
    /// Inserts or overwrites the campaign's flag. The event fires on every call, even when the
    /// value is unchanged.
    /// </summary>
    public void SetObjectiveComplete(string campaign, bool complete)
    {
        if (!_completed.ContainsKey(campaign))
        {
            _completed.Add(campaign, complete);
        }
        else
        {
            _completed[campaign] = complete;
        }

        OnQuestStateChanged?.Invoke();
    }

    /// <summary>
    /// Removes the campaign's entry rather than storing false, so ObjectiveComplete then returns 1,
    /// not 0.
    /// </summary>
    public void SetObjectiveUnfinished(string campaign)
    {
        if (_completed.ContainsKey(campaign))
        {
            _completed.Remove(campaign);
        }

        OnQuestStateChanged?.Invoke();
    }

    public TextString Objective { get { return _objective; } }

    public void SetObjective(TextString obj)
    {
        _objective = obj;
    }

    /// <summary>
    /// A copy of the campaign keys, so callers can change it without affecting the stored states.
    /// </summary>
    public List<string> AllCampaigns
    {
        get
        {
            List<string> l = new List<string>();

            foreach (string c in _completed.Keys)
            {
                l.Add(c);
            }

            return l;
        }
    }

    /// <summary>
    /// Three-way result: 1 when the campaign has no entry, 0 when it is stored as not complete, and
    /// 2 when it is stored as complete.
    /// </summary>
    public int ObjectiveComplete(string campaign)
    {
        if (!_completed.ContainsKey(campaign))
        {
            return 1;
        }

        if (!_completed[campaign])
        {
            return 0;
        }

        return 2; //links to templates for ticking the quest as complete
    }
}
