/*
 * Holds one note's data (name, pack, creator, aliases, tags, tooltip, icon, background, lock
 * state, a tree of fields under one root category and the indicated stats) and builds it in four
 * ways: from a name, from a name plus a preset category, as a copy of another note through
 * NoteCopy, or from a legacy ArkenNote whose formatted text and links are converted character by
 * character. Setters such as SetIcon and SetIndicatedStat raise events so listeners can refresh,
 * while FieldAdded, FieldRemoved and TokenUpdateRequired only forward to events for code that
 * calls them. After deserialization, two hooks give older saves a default icon and number every
 * field with a UID. NoteCopy also renames the copied icon field's token identifier until it
 * clashes with no name in MapManagerUpgrade.currentTokenNames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ArkenNoteUpgrade
{
    /// <summary>
    /// Kept on one line: both constructors and SetName turn each '\n' into a space.
    /// </summary>
    private string _name;
    private string _pack;
    private string _creator;
    private List<string> _aliases;
    private List<string> _tags;
    private string _tooltipSummary;
    private ArkenNoteIcon _noteIcon;
    /// <summary>
    /// Can be null in loaded notes; BGColor falls back to black, and NoteCopy then keeps the black
    /// set by the name constructor.
    /// </summary>
    private SVector3 _bgColour;
    private bool _locked;
    private bool _linkColourFix;      //Fix for Arken v1.5 Alpha 02 allowing links to adopt inappropriate colours
    private bool _noteIconFieldFix;   //Fix for Arken v1.5 Alpha 08 note icon edits not saving icon field value
	/// <summary>
	/// Neither name constructor sets this, so it can be null; SetIndicatedStat, StatIsIndicated and
	/// IndicatedStat each create the list when they find it null.
	/// </summary>
	private List<ArkenNoteFieldStat> _indicatedStats;
    /// <summary>
    /// Root category with an empty name; every field of the note, nested categories included, sits
    /// below it.
    /// </summary>
    private ArkenNoteFieldCategory _noteFields;
    private string _bgImage;
    private bool _bgImageTiled;

    /// <summary>
    /// Zero means the fields have not been numbered yet; SetUID numbers them on load and leaves
    /// this at the last UID handed out.
    /// </summary>
    private int nextUID;

    /// <summary>
    /// The attribute targets each event's delegate field, so subscribers are left out when the note
    /// is serialized and every event is null after loading until code subscribes again.
    /// </summary>
    [field: NonSerialized]      public event VoidEvent OnIndicatedStatsChanged;
    [field: NonSerialized]      public event VoidEvent OnNoteIconChanged;
    [field: NonSerialized]      public event VoidEvent OnTokenUpdateRequired;
    [field: NonSerialized]      public event ArkenNoteFieldEvent OnFieldAdded;
    [field: NonSerialized]      public event ArkenNoteFieldEvent OnFieldRemoved;

    #region Variable instantiation
    //Construct bare bones note
    public ArkenNoteUpgrade(string name)
    {
		// E.g. "Old\nTower" becomes "Old Tower".
		if (name.IndexOf('\n') != -1)
		{
			name = name.Replace('\n', ' ');
		}

		_name = name;
        _pack = "";
        // The creator is whoever AccountManager reports as the current user when the note is made.
        _creator = AccountManager.currentUser;
        _aliases = new List<string>();
        _tags = new List<string>();
        _tooltipSummary = "";
        _noteIcon = new ArkenNoteIcon();
        _locked = false;
        _noteFields = new ArkenNoteFieldCategory("");
        _bgColour = new SVector3(0,0,0);
        // New notes start with both flags true, so UpdateNoteFieldValues leaves them alone; it
        // only acts when _noteIconFieldFix is false.
        _linkColourFix = true;
        _noteIconFieldFix = true;
        _bgImage = null;
    }

    //Construct bare bones note
    public ArkenNoteUpgrade(string name, ArkenNoteFieldCategory preset)
    {
		if (name.IndexOf('\n') != -1)
		{
			name = name.Replace('\n', ' ');
		}

		_name = name;
        _pack = "";
        _creator = AccountManager.currentUser;
        _aliases = new List<string>();
        _tags = new List<string>();
        _tooltipSummary = "";
        _noteIcon = new ArkenNoteIcon();
        _locked = false;
        _noteFields = new ArkenNoteFieldCategory("");
        // The root is made empty first and then filled from the preset's fields.
        _noteFields.CreatePresetFromCategoryField(preset);
        _bgColour = new SVector3(0,0,0);
        _bgImage = null;
        _linkColourFix = true;
        _noteIconFieldFix = true;
    }

    //Deep Copy Constructor
    public static ArkenNoteUpgrade NoteCopy(ArkenNoteUpgrade other)
    {
        try
        {
            Debug.Log("Copying other note: " + other.Name);
            ArkenNoteUpgrade copiedNote = new ArkenNoteUpgrade(other.Name);
            copiedNote._pack = other._pack;
            copiedNote._creator = other._creator;
            Debug.Log("Note creator copied");
            copiedNote._aliases = new List<string>();
            if (other._aliases != null)
            {
                foreach (string alias in other._aliases)
                {
                    copiedNote._aliases.Add(alias);
                }
            }
            Debug.Log("Aliases copied");
            copiedNote._tags = new List<string>();
            copiedNote._tooltipSummary = other._tooltipSummary;
            copiedNote._noteIcon = new ArkenNoteIcon(other._noteIcon);
            Debug.Log("Note icon copied");
            // A null colour in the source leaves the copy with the black set by the constructor; a
            // null image likewise leaves the copy's image null.
            if (other._bgColour != null)
            {
                copiedNote._bgColour = new SVector3(other._bgColour.x, other._bgColour.y, other._bgColour.z);
            }
            if (other._bgImage != null)
            {
                copiedNote._bgImage = other._bgImage;
            }
            Debug.Log("Note background settings copied");            
            copiedNote._linkColourFix = other._linkColourFix;
            copiedNote._noteIconFieldFix = other._noteIconFieldFix;
            // The token renaming below goes through copiedNote.Fields, the category built here.
            copiedNote._noteFields = new ArkenNoteFieldCategory(other._noteFields);
            Debug.Log("Note fields copied");   
            copiedNote._locked = other._locked;
            copiedNote._indicatedStats = new List<ArkenNoteFieldStat>();
            if (other._indicatedStats != null)
            {
                foreach (ArkenNoteFieldStat stat in other._indicatedStats)
                {
                    copiedNote._indicatedStats.Add(new ArkenNoteFieldStat(stat));
                }
            }
            Debug.Log("Indicated stats copied");
            // Notes without an icon field skip renaming. Numeric identifiers count up: "7" tries
            // "8", then "9", and so on until the name is not in currentTokenNames. The do-while
            // always changes the identifier at least once, even if the original name was free.
            if (copiedNote.Fields.IconField != null)
            {
                Debug.Log("Determined current identifier");
                string currentIdentifier = copiedNote.Fields.IconField.TokenIdentifier;

                int foundID;
                Debug.Log("Current identifier: " + currentIdentifier);
                if (Int32.TryParse(currentIdentifier, out foundID))
                {
                    Debug.Log("Identifier is already a number");
                    // Increment
                    do
                    {
                        Debug.Log("Identifier before: " + foundID);
                        Debug.Log("Token identifier before: " + copiedNote.Fields.IconField.TokenIdentifier);
                        foundID++;
                        copiedNote.Fields.IconField.SetTokenIdentifier(foundID.ToString());
                        Debug.Log("New Token identifier: " + copiedNote.Fields.IconField.TokenIdentifier + " -- " + MapManagerUpgrade.currentTokenNames.Contains(copiedNote.Fields.IconField.TokenIdentifier));
                    } while (MapManagerUpgrade.currentTokenNames.Contains(copiedNote.Fields.IconField.TokenIdentifier));
                }
                else if(currentIdentifier.Length > 1)
                {
                    Debug.Log("Identifier is not just a number");

                    if (Int32.TryParse(currentIdentifier[currentIdentifier.Length-1].ToString(), out foundID))
                    {
                        do
                        {
                            foundID++;
                            copiedNote.Fields.IconField.SetTokenIdentifier(currentIdentifier.Substring(0,currentIdentifier.Length-1) + foundID.ToString());
                            Debug.Log("Token identifier: " + copiedNote.Fields.IconField.TokenIdentifier + " -- " + MapManagerUpgrade.currentTokenNames.Contains(copiedNote.Fields.IconField.TokenIdentifier));
                        } while (MapManagerUpgrade.currentTokenNames.Contains(copiedNote.Fields.IconField.TokenIdentifier));
                    }
                }
                else
                {
                    Debug.Log("identifier is empty");
                    copiedNote.Fields.IconField.SetTokenIdentifier(copiedNote.Fields.IconField.TokenIdentifier + "1");
                }
            }
            Debug.Log("Icon field copied");

            return copiedNote;
        }
        catch (Exception e)
        {
            Debug.Log("Note copy issue!");
            Debug.Log("Other note: " + other);
            Debug.Log("Other note name: " + other.Name);
            Debug.Log("Other note fields: " + other._noteFields);
            Debug.Log("Other note fields 2: " + other.Fields);
            Debug.Log("Other note icon: " + other._noteIcon);
            Debug.Log("Icon field: " + other.Fields.IconField);
            throw e;
        }
    }

    //Backwards compatibility
    public ArkenNoteUpgrade(ArkenNote legacy, string world)
    {
        _name = legacy.Name;
        _pack = "";
        _creator = "";
        _aliases = legacy.Aliases;
        _tags = legacy.Tags;
        _tooltipSummary = "";
        _locked = false;
        _noteIcon = new ArkenNoteIcon();

        _noteFields = new ArkenNoteFieldCategory("");

        NoteManager.GetNoteType(legacy.NoteTypeName, legacy.NoteTypeCategory);
        List<NoteElement> allElements = legacy.NoteType.GetFields;

        //Construct Quest note fields
        if (legacy is ArkenNoteQuest)
        {
            ArkenNoteQuest questNote = legacy as ArkenNoteQuest;

            //Quest has no further special fields
            if(questNote.Objectives.Count > 0 )
            {
                ArkenNoteFieldCategory questCategory = _noteFields.AddCategoryField("Objectives");
                foreach(QuestObjective objective in questNote.Objectives)
                {
                    ArkenNoteFieldText nextObjective = new ArkenNoteFieldText("");
                    nextObjective.SetTextString(LegacyUpgrade(objective.Objective, world));
                    questCategory.AddTextField(nextObjective);
                }
            }
            if(questNote.Clues.Count > 0)
            {
                ArkenNoteFieldCategory questCategory = _noteFields.AddCategoryField("Clues");
                foreach (QuestObjective clue in questNote.Clues)
                {
                    ArkenNoteFieldText nextObjective = new ArkenNoteFieldText("");
                    nextObjective.SetTextString(LegacyUpgrade(clue.Objective, world));
                    questCategory.AddTextField(nextObjective);
                }
            }
            if(questNote.Progression.Count > 0)
            {
                ArkenNoteFieldCategory questCategory = _noteFields.AddCategoryField("Progression");
                foreach (QuestObjective prog in questNote.Progression)
                {
                    ArkenNoteFieldText nextObjective = new ArkenNoteFieldText("");
                    nextObjective.SetTextString(LegacyUpgrade(prog.Objective, world));
                    questCategory.AddTextField(nextObjective);
                }
            }
            if (questNote.Rewards.Count > 0)
            {
                ArkenNoteFieldCategory questCategory = _noteFields.AddCategoryField("Rewards");
                foreach (QuestObjective reward in questNote.Rewards)
                {
                    ArkenNoteFieldText nextObjective = new ArkenNoteFieldText("");
                    nextObjective.SetTextString(LegacyUpgrade(reward.Objective, world));
                    questCategory.AddTextField(nextObjective);
                }
            }
            if (questNote.Narrative.Objective.CharacterCount > 0)
            {
                ArkenNoteFieldText nextObjective = new ArkenNoteFieldText("Narrative");
                nextObjective.SetTextString(LegacyUpgrade(questNote.Narrative.Objective, world));
                _noteFields.AddTextField(nextObjective);
            }
        }

        //Add category fields and category entries
        ArkenNoteFieldCategory currentCategory = null;
        foreach (NoteElement element in legacy.AllValues.Keys)
        {
            //Start of a new category
            if (element.EType == NoteElement.ElementType.Category)
            {
                currentCategory = _noteFields.AddCategoryField(element.Name);
                continue;
            }

            if(element.EType == NoteElement.ElementType.Text)
            {

                TextString content = legacy.GetValueForElement(element);
                if (content.CharacterCount == 0)
                    continue;

                ArkenNoteFieldText newField = new ArkenNoteFieldText(element.Name);
                newField.SetTextString(LegacyUpgrade(content, world));

                if (currentCategory == null)
                {
                    _noteFields.AddTextField(newField);
                }
                else
                {
                    currentCategory.AddTextField(newField);
                }
            }
        }

        _bgColour = new SVector3(0,0,0);
        _bgImage = null;
        _linkColourFix = true;
        _noteIconFieldFix = true;
    }

	#endregion

	#region Perform upgrade
	/// <summary>
	/// Copies each character, mapping each legacy format flag to the Arken flag of the same name.
	/// Alignment, colour and size values are carried only when their flag is set, with the size
	/// passed as a string. Links are rewritten through LegacyLinkUpgrade. It also resets this
	/// note's background to black with no image.
	/// </summary>
	private ArkenTextString LegacyUpgrade(TextString legacyText, string world)
    {
        ArkenTextString upgradedString = new ArkenTextString("");

        for(int i=0;i<legacyText.CharacterCount;i++)
        {
            TextCharacter currentChar = legacyText.GetCharacterForPosition(i);
            ArkenTextCharacter nextChar = new ArkenTextCharacter(currentChar.Character);

            ArkenTextCharacter.FontSettings formatting = ArkenTextCharacter.FontSettings.None;
            if (currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Bold))
            {
                formatting |= ArkenTextCharacter.FontSettings.Bold;
            }
            if(currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Italic))
            {
                formatting |= ArkenTextCharacter.FontSettings.Italic;
            }
            if(currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Underline))
            {
                formatting |= ArkenTextCharacter.FontSettings.Underline;
            }
            if (currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Subscript))
            {
                formatting |= ArkenTextCharacter.FontSettings.Subscript;
            }
            if (currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Superscript))
            {
                formatting |= ArkenTextCharacter.FontSettings.Superscript;
            }
            if (currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Highlight))
            {
                formatting |= ArkenTextCharacter.FontSettings.Highlight;
            }
            if (currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Alignment))
            {
                formatting |= ArkenTextCharacter.FontSettings.Alignment;
                nextChar.SetAlignment(currentChar.AlignmentAsInt);
            }
            if (currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Color))
            {
                formatting |= ArkenTextCharacter.FontSettings.Color;
                nextChar.SetColor(currentChar.Color);
            }
            if (currentChar.CurrentSetting.HasFlag(TextCharacter.FontSettings.Size))
            {
                formatting |= ArkenTextCharacter.FontSettings.Size;
                nextChar.SetSize(currentChar.Size.ToString());
            }
            if(currentChar.HasLink)
            {
                nextChar.SetLink(LegacyLinkUpgrade(currentChar.Link, world));
            }

            // Called after the alignment, colour and size setters, with the flag set built above.
            nextChar.SetFormattingDirectly(formatting);

            // Appending at CharacterCount keeps the characters in their original order.
            upgradedString.AddCharacterToPosition(nextChar, upgradedString.CharacterCount);            
        }

        _bgColour = new SVector3(0,0,0);
        _bgImage = null;

        return upgradedString;
    }

    /// <summary>
    /// Legacy links are '|'-separated, with the kind in part 0. Kind "0" names a quest note in part
    /// 2: its .rwmeta is looked up under Worlds/&lt;world&gt;/Notes/Quest/, first with the
    /// sanitized name and then with apostrophes also replaced by '_'. If neither exists the result
    /// is null. Any other kind, "1" included, yields an empty string.
    /// </summary>
    private string LegacyLinkUpgrade(string legacy, string world)
    {
        string upgradedLink = "";
        string[] splitLink = legacy.Split(new char[]{'|'});

        switch (splitLink[0])
        {
            case "0":
                //In Quest folder
                string fName = splitLink[2];
                string full = FilePathLocation.dataPath + "Worlds/" + world + "/Notes/Quest/" + Utilities.AllowableFilenameString(fName) + ".rwmeta";
                if(!FilesManager.FileExists(full))
                {
                    full = FilePathLocation.dataPath + "Worlds/" + world + "/Notes/Quest/" + Utilities.AllowableFilenameString(fName).Replace('\'', '_') + ".rwmeta";
                }
                if(!FilesManager.FileExists(full))
                {
                    return null;
                }
                
                ArkenNoteMeta meta = FilesManager.LoadFile(full, false) as ArkenNoteMeta;
                string filePath = "";
                // Each hierarchy level is a folder only if non-empty: e.g. Major "People", Minor
                // empty, Sub "Allies" and name "Rook" (none changed by AllowableFilenameString)
                // give ".../<world>/People/Allies/Rook.rwmeta".
                if (!string.IsNullOrEmpty(meta.HierarchyCategory.MajorCategory))
                {
                    filePath = filePath + Utilities.AllowableFilenameString(meta.HierarchyCategory.MajorCategory) + "/";
                }
                if (!string.IsNullOrEmpty(meta.HierarchyCategory.MinorCategory))
                {
                    filePath = filePath + Utilities.AllowableFilenameString(meta.HierarchyCategory.MinorCategory) + "/";
                }
                if (!string.IsNullOrEmpty(meta.HierarchyCategory.SubCategory))
                {
                    filePath = filePath + Utilities.AllowableFilenameString(meta.HierarchyCategory.SubCategory) + "/";
                }
                // Cutting dataPath.Length characters off the front makes the path relative only if
                // ReturnNotesPath's result begins with dataPath.
                return (FilePathLocation.ReturnNotesPath("", "") + world + "/" + filePath + Utilities.AllowableFilenameString(meta.Name) + ".rwmeta").Substring(FilePathLocation.dataPath.Length);
            case "1":
                //In main folder
                break;
        }
        return upgradedLink;
    }
		
	#endregion

	#region Field Accessors
	public string Name
    {
        get { return _name; }
    }
    public void SetName(string newName)
    {
		if (newName.IndexOf('\n') != -1)
		{
			newName = newName.Replace('\n', ' ');
		}

		_name = newName;
    }
    public string Pack
    {
        get { return _pack; }
    }
    public string Creator
    {
        get { return _creator; }
    }
    public void SetPack(string pack)
    {
        _pack = pack;
    }
    public void SetCreator(string creator)
    {
        _creator = creator;
    }
    /// <summary>
    /// For a note moved into a pack: a background image or icon under MyAssets/ now lies in
    /// Packs/&lt;packFolder&gt;/ (packFolder is creator and pack name joined, as pack folders are
    /// named). The icon keeps its hue, saturation and brightness.
    /// </summary>
    public void UpdateRelativePaths(string packFolder)
    {
        if (_bgImage != null && _bgImage.StartsWith("MyAssets/"))
        {
            // E.g. "MyAssets/bg/stone.png" with packFolder "ownerPack" becomes
            // "Packs/ownerPack/bg/stone.png".
            _bgImage = "Packs/" + packFolder + "/" + _bgImage.Substring("MyAssets/".Length);
        }
        if (_noteIcon != null && _noteIcon.IconPath != null && _noteIcon.IconPath.StartsWith("MyAssets/"))
        {
            // Read before SetPath and written back after it, so the icon ends with the same hue,
            // saturation and brightness it had.
            float hue = _noteIcon.Hue, sat = _noteIcon.Saturation, bri = _noteIcon.Brightness;
            _noteIcon.SetPath("Packs/" + packFolder + "/" + _noteIcon.IconPath.Substring("MyAssets/".Length));
            _noteIcon.SetHue(hue);
            _noteIcon.SetSaturation(sat);
            _noteIcon.SetBrightness(bri);
        }
    }
    public List<string> Aliases
    {
        get { return _aliases; }
    }
    /// <summary>
    /// Each alias is followed by "; ", so ["Ash", "Ember"] gives "Ash; Ember; " and an empty or
    /// null list gives "".
    /// </summary>
    public string AliasString
    {
        get {
            if(_aliases == null)
            {
                return "";
            }
            string retVal = "";
            foreach(string alias in _aliases)
            {
                retVal += alias + "; ";
            }
            return retVal;
        }
    }
    public ArkenNoteFieldCategory Fields
    {
        get { return _noteFields; }
    }
	public List<ArkenNoteField> AllFields
	{
		get { return _noteFields.AllFields; }
	}
    /// <summary>
    /// Concatenates AllLinks() of every field in AllFields in order; duplicate links are kept.
    /// </summary>
    public List<string> AllNoteLinks
    {
        get
        {
            List<string> allLinks = new List<string>();
            foreach(ArkenNoteField field in _noteFields.AllFields)
            {
                allLinks.AddRange(field.AllLinks());
            }
            return allLinks;
        }
    }
    /// <summary>
    /// Returns, in AllFields order, each category whose NoteFieldInCategoryPath reports the given
    /// field.
    /// </summary>
    public List<ArkenNoteFieldCategory> AllCategoriesInNotePath(ArkenNoteField field)
    {
        List<ArkenNoteFieldCategory> allCategories = new List<ArkenNoteFieldCategory>();
        foreach(ArkenNoteField thisField in AllFields)
        {
            if(thisField is ArkenNoteFieldCategory && ((ArkenNoteFieldCategory)thisField).NoteFieldInCategoryPath(field))
            {
                allCategories.Add(thisField as ArkenNoteFieldCategory);
            }
        }
        return allCategories;
    }
	/// <summary>
	/// Linear search over AllFields; returns the first field with that UID, or null if none has it.
	/// </summary>
	public ArkenNoteField FieldForUID(int uid)
	{
		List<ArkenNoteField> allFields = AllFields;
		for(int i=0;i<allFields.Count;i++)
		{
			if(allFields[i].UID == uid)
			{
				return allFields[i];
			}
		}

		return null;
	}
    public ArkenNoteFieldVision Vision
    {
        get { return _noteFields.VisionField; }
    }
	public bool Locked
	{
		get {return _locked;}
	}
	public void SetLocked(bool val)
	{
		_locked = val;
	}

	public void SetTooltipSummary(string tooltip)
	{
		_tooltipSummary = tooltip;
	}
	public string TooltipSummary
	{
		get { return _tooltipSummary; }
	}
	#endregion

	#region Fields
	public void RemoveNoteField(ArkenNoteField field)
	{
		_noteFields.RemoveEntry(field);
	}
	public void ChangeLink(string oldLink, string newLink)
    {
        _noteFields.ChangeLink(oldLink, newLink);
    }

    #endregion

    #region Note Icon Accessors

    public Texture2D NoteIconTex
    {
        get { return _noteIcon.Icon; }
    }
    /// <summary>
    /// The icon path's extension is swapped to .rwfile to find library content. A legacy ArkenTile
    /// is wrapped in a new ArkenTileUpgrade, otherwise the content is read as one. Any exception
    /// while fetching the frame, such as a frameNo outside the frames, yields null, as do a missing
    /// path, content or tile.
    /// </summary>
    public Texture2D NoteIconAnimatedTex(int frameNo)
    {
        if (string.IsNullOrEmpty(_noteIcon.IconPath))
        {
            return null;
        }

        ContentItem content = ArkenLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(_noteIcon.IconPath, ".rwfile"));
        if (content == null)
        {
            return null;
        }
        ArkenTileUpgrade tile = (content.Content is ArkenTile)? new ArkenTileUpgrade(content.As<ArkenTile>()) : content.As<ArkenTileUpgrade>();
        Texture2D tileTex;
        if (tile != null)
        {
            try
            {
                tileTex = tile.AnimationContent[frameNo].GetTexture(true, false);
            }
            catch
            {
                tileTex = null;
            }
        }
        else
        {
            // ArkenTile doesn't exist...
            return null;
        }

        return tileTex;
    }
    /// <summary>
    /// Uses the same lookup as NoteIconAnimatedTex and returns 0 where that method would return
    /// null before reaching a frame.
    /// </summary>
    public int NoteIconAnimatedFrameCount
    {
        get
        {
            if (string.IsNullOrEmpty(_noteIcon.IconPath))
            {
                return 0;
            }

            ContentItem content = ArkenLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(_noteIcon.IconPath, ".rwfile"));
            if (content == null)
            {
                return 0;
            }
            ArkenTileUpgrade tile = (content.Content is ArkenTile) ? new ArkenTileUpgrade(content.As<ArkenTile>()) : content.As<ArkenTileUpgrade>();
            if (tile != null)
            {
                return tile.AnimationContent.Count;
            }
            else
            {
                // ArkenTile doesn't exist...
                return 0;
            }
        }
    }
    public ArkenVideo NoteIconVideo
    {
        get { return _noteIcon.VideoIcon; }
    }
    /// <summary>
    /// Listeners are told after the path is stored; the null check skips the call when nobody has
    /// subscribed.
    /// </summary>
    public void SetIcon(string iconPath)
    {
        _noteIcon.SetPath(iconPath);
        if (OnNoteIconChanged != null)
            OnNoteIconChanged();
    }
    public ArkenNoteIcon NoteIcon
    {
        get { return _noteIcon; }
    }

    #endregion
    #region Indicated stat

    /// <summary>
    /// Toggles: an already indicated stat is removed and told false. Otherwise every currently
    /// indicated stat is told false, the list is replaced by one holding only this stat, and that
    /// stat is told true. OnIndicatedStatsChanged is raised either way.
    /// </summary>
    public void SetIndicatedStat(ArkenNoteFieldStat stat)
    {
        if(_indicatedStats == null)
        {
            _indicatedStats = new List<ArkenNoteFieldStat>();
        }

        if (_indicatedStats.Contains(stat))
        {
            _indicatedStats.Remove(stat);
            stat.IndicatorStateChanged(false);
        }
        else
        {
            foreach (ArkenNoteFieldStat otherStat in _indicatedStats)
            {
                otherStat.IndicatorStateChanged(false);
            }
            _indicatedStats = new List<ArkenNoteFieldStat>();
            _indicatedStats.Add(stat);
            stat.IndicatorStateChanged(true);
        }
        if (OnIndicatedStatsChanged != null)
            OnIndicatedStatsChanged();
    }
    public bool StatIsIndicated(ArkenNoteFieldStat stat)
    {
        if(_indicatedStats == null)
        {
            _indicatedStats = new List<ArkenNoteFieldStat>();
        }
        return _indicatedStats.Contains(stat);
    }
    /// <summary>
    /// Returns null when the list was null (creating it) or when val is not below Count.
    /// </summary>
    public ArkenNoteFieldStat IndicatedStat(int val)
    {
        if(_indicatedStats == null)
        {
            _indicatedStats = new List<ArkenNoteFieldStat>();
            return null;
        }

        if (_indicatedStats.Count-1 < val)
        {
            return null;
        }
        return _indicatedStats[val];
    }

    #endregion

    #region Token linked changes

    public void TokenUpdateRequired()
    {
        if (OnTokenUpdateRequired != null)
            OnTokenUpdateRequired();
    }

    #endregion

    #region Background

    /// <summary>
    /// With overrideImage the background image is cleared; without it any image is kept alongside
    /// the new colour.
    /// </summary>
    public void SetBGColor(Color c, bool overrideImage = false)
    {
        _bgColour = SVector3.FromColor(c);
        if (overrideImage)
        {
            _bgImage = null;
        }
    }
    public Color BGColor
    {
        get
        {
            if (_bgColour == null)
            {
                return Color.black;
            }
            return _bgColour.ToColor;
        }
    }
    /// <summary>
    /// Sets the image and its tiling together; a null img clears the image.
    /// </summary>
    public void SetBGImage(string img, bool tiled)
    {
        _bgImage = img;
        _bgImageTiled = tiled;
    }
    public string BGImage
    {
        get { return _bgImage; }
    }
    public bool BGImageTiled
    {
        get { return _bgImageTiled; }
    }

    #endregion

    #region Version fixes
	/// <summary>
	/// Runs only when _noteIconFieldFix is false and then sets it, so the work happens once per
	/// note. An icon field is added unless the icon path starts with "marker" (compared in lower
	/// case) or an ArkenNoteFieldIcon already exists.
	/// </summary>
	public void UpdateNoteFieldValues()
	{
		if(!_noteIconFieldFix)
        {
            if(!(_noteIcon.IconPath.ToLower().StartsWith("marker")|| _noteFields.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon))))
            {
                Fields.AddIconField(0);
            }
            _noteIconFieldFix = true;
        }
	}

	#endregion

	#region Field Events
	/// <summary>
	/// Only raises OnFieldAdded for the given field; the null check covers having no subscribers.
	/// </summary>
	public void FieldAdded(ArkenNoteField f)
	{
        if(OnFieldAdded != null)
        {
            OnFieldAdded(f);
        }
    }
	public void FieldRemoved(ArkenNoteField f)
	{
        if (OnFieldRemoved != null)
        {
            OnFieldRemoved(f);
        }
    }
	/// <summary>
	/// Runs after deserialization, like SetUID below; notes saved without an icon get an empty one,
	/// so icon accessors never meet a null _noteIcon.
	/// </summary>
	[System.Runtime.Serialization.OnDeserializedAttribute]
	public void SetCategory(System.Runtime.Serialization.StreamingContext context)
    {
        // Backwards-compatability - added NoteIcon; older saves have no ArkenNoteIcon
        if (_noteIcon == null)
        {
            _noteIcon = new ArkenNoteIcon();
        }
    }
	/// <summary>
	/// Numbers fields 1..n in AllFields order only while nextUID is 0, e.g. three fields get UIDs
	/// 1, 2, 3 and nextUID ends at 3. A note with no fields keeps nextUID at 0, so the numbering is
	/// tried again on its next load.
	/// </summary>
	[System.Runtime.Serialization.OnDeserializedAttribute]
	public void SetUID(System.Runtime.Serialization.StreamingContext context)
	{
		if(nextUID == 0)
		{
			List<ArkenNoteField> allFields = AllFields;
			for(int i=0;i<allFields.Count;i++)
			{
				nextUID++;
				allFields[i].SetUID(nextUID);
			}
		}
	}
	#endregion
}
