/*
 * Defines two serializable note fields: a base field, and an item block built from six formatted
 * text strings with three show flags. The base field holds a name, an int UID, a list of player
 * names it is visible to, and a GameObject that only exists at runtime. Its link hooks, ChangeLink
 * and AllLinks, do nothing by default. The item block overrides both hooks to rewrite or gather
 * links across all six strings, and it raises OnUpdateRequired when any string reports a change.
 * Events and the GameObject are marked non-serialized, so after loading, listeners must be
 * attached again and SetObject called again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ArkenNoteField
{
    protected string _name;
    /// <summary>
    /// VisibleToPlayer checks this list by exact string match, so an empty list makes the field
    /// visible to no player name.
    /// </summary>
    protected List<string> _visibleToPlayers;

    /// <summary>
    /// This scene reference is not saved with the field. It is null after deserialization until
    /// SetObject is called again.
    /// </summary>
    [System.NonSerialized]
    private GameObject _gameObject;
    /// <summary>
    /// The constructor never assigns this, so it stays 0 until SetUID is called.
    /// </summary>
    protected int _UID;

    /// <summary>
    /// The field: target puts NonSerialized on the event's hidden delegate field, so subscribers
    /// are left out when the field is serialized.
    /// </summary>
    [field: System.NonSerialized]
    public event VoidEvent OnNoteFieldRemoved;

    public ArkenNoteField(string name)
    {
        _name = name;
        _visibleToPlayers = new List<string>();
    }

    public void SetObject(GameObject g)
    {
        _gameObject = g;
    }

    public GameObject GameObject
    {
        get { return _gameObject; }
    }

    public int UID
    {
        get { return _UID; }
    }

    public void SetUID(int uid)
    {
        _UID = uid;
    }

    public string Name
    {
        get { return _name; }
    }

    public void SetName(string name)
    {
        _name = name;
    }

    public DrasavoNoteField NoteCopy(DrasavoNoteField copy)
    {
        return copy;
    }

    /// <summary>
    /// Uses List.Contains, so the comparison is case-sensitive.
    /// </summary>
    public bool VisibleToPlayer(string playerName)
    {
        return _visibleToPlayers.Contains(playerName);
    }

    /// <summary>
    /// The null-conditional call makes raising this safe when nothing has subscribed.
    /// </summary>
    public void FieldRemoved()
    {
        OnNoteFieldRemoved?.Invoke();
    }

    /// <summary>
    /// No-op by default. Fields that hold linked text override this to rewrite references.
    /// </summary>
    public virtual void ChangeLink(string oldLink, string newLink) 
    {
    }

    /// <summary>
    /// Returns a new empty list on each call, so callers can append to the result without affecting
    /// the field.
    /// </summary>
    public virtual List<string> AllLinks() 
    {
        return new List<string>();
    }
}

[System.Serializable]
public class ArkenNoteField5e2024ItemBlock : DrasavoNoteField
{
    [field: System.NonSerialized]
    public event VoidEvent OnUpdateRequired;

    /// <summary>
    /// The three show flags decide whether the ability, utilize and craft lines appear. Their text
    /// strings are kept even while a line is hidden.
    /// </summary>
    private DrasavoTextString _nameText;
    private bool _showAbility;
    private DrasavoTextString _abilityText;
    private bool _showUtilize;
    private DrasavoTextString _utilizeText;
    private bool _showCraft;
    private DrasavoTextString _craftText;
    private DrasavoTextString _typeText;
    private DrasavoTextString _descriptionText;

    /// <summary>
    /// Builds placeholder text using fonts and colours taken from NoteDefaultValues. Each italics
    /// range covers only the label prefix: "Ability:" and "Utilize:" are 8 characters long and
    /// "Craft:" is 6, which gives the end values 8, 8 and 6.
    /// </summary>
    public ArkenNoteField5e2024ItemBlock() : base("5e2024ItemBlock")
    {
        _nameText = new DrasavoTextString("Item Name");
        _nameText.SetFont(NoteDefaultValues._textDefaults["5e2024Heading"].Font);
        _nameText.SetSizeAtPosition(80, 0, 20);
        _nameText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Heading"].Color, 0, 50);

        _showAbility = true;
        _abilityText = new DrasavoTextString("Ability: Strength");
        _abilityText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        _abilityText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
        _abilityText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);
        _abilityText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italics, 0, 8);

        _showUtilize = true;
        _utilizeText = new DrasavoTextString("Utilize: Utilize conditions (DC 15)");
        _utilizeText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        _utilizeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
        _utilizeText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);
        _utilizeText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italics, 0, 8);

        _showCraft = true;
        _craftText = new DrasavoTextString("Craft: Craftable items");
        _craftText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        _craftText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
        _craftText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);
        _craftText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italics, 0, 6);

        _typeText = new DrasavoTextString("Item type");
        _typeText.SetFont(NoteDefaultValues._textDefaults["5e2024White"].Font);
        _typeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024White"].Color, 0, 100);
        _typeText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024White"], 0, 50);
        _descriptionText = new DrasavoTextString("Item description");
        _descriptionText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        _descriptionText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
    }

    /// <summary>
    /// Gives each string its own new DrasavoTextString, filled through CopyFromTextString, instead
    /// of sharing the source object's references.
    /// </summary>
    public ArkenNoteField5e2024ItemBlock(DrasavoNoteField5e2024ItemBlock other) : base(other.Name)
    {
        _nameText = new DrasavoTextString();
        _nameText.CopyFromTextString(other._nameText);
        _showAbility = other._showAbility;
        _abilityText = new DrasavoTextString();
        _abilityText.CopyFromTextString(other._abilityText);
        _showUtilize = other._showUtilize;
        _utilizeText = new DrasavoTextString();
        _utilizeText.CopyFromTextString(other._utilizeText);
        _showCraft = other._showCraft;
        _craftText = new DrasavoTextString();
        _craftText.CopyFromTextString(other._craftText);
        _typeText = new DrasavoTextString();
        _typeText.CopyFromTextString(other._typeText);
        _descriptionText = new DrasavoTextString();
        _descriptionText.CopyFromTextString(other._descriptionText);
    }

    public DrasavoTextString NameField
    {
        get { return _nameText; }
    }

    public DrasavoTextString TypeField
    {
        get { return _typeText; }
    }

    public bool ShowAbilityField
    {
        get { return _showAbility; }
    }

    /// <summary>
    /// Changing a show flag raises no event. Refreshing the display is a separate call to
    /// UpdateRequired.
    /// </summary>
    public void SetShowAbilityField(bool val)
    {
        _showAbility = val;
    }

    public DrasavoTextString AbilityField
    {
        get { return _abilityText; }
    }

    public bool ShowUtilizeField
    {
        get { return _showUtilize; }
    }

    public void SetShowUtilizeField(bool val)
    {
        _showUtilize = val;
    }

    public DrasavoTextString UtilizeField
    {
        get { return _utilizeText; }
    }

    public bool ShowCraftField
    {
        get { return _showCraft; }
    }

    public void SetShowCraftField(bool val)
    {
        _showCraft = val;
    }

    public DrasavoTextString CraftField
    {
        get { return _craftText; }
    }

    public DrasavoTextString DescriptionField
    {
        get { return _descriptionText; }
    }

    /// <summary>
    /// Lets the owner, or ChangeLink, tell listeners that the block needs to be redrawn.
    /// </summary>
    public void UpdateRequired()
    {
        OnUpdateRequired?.Invoke();
    }

    /// <summary>
    /// A single | evaluates every operand, so all six strings get their links rewritten even after
    /// one returns true; with || the later strings would be skipped. For example, if only the craft
    /// text contains oldLink, the whole expression is true and UpdateRequired fires exactly once.
    /// </summary>
    public override void ChangeLink(string oldLink, string newLink)
    {
        if (
            false //just to make them all the same now that they're lists
            | _nameText.ChangeLink(oldLink, newLink)
            | _typeText.ChangeLink(oldLink, newLink)
            | _abilityText.ChangeLink(oldLink, newLink)
            | _utilizeText.ChangeLink(oldLink, newLink)
            | _craftText.ChangeLink(oldLink, newLink)
            | _descriptionText.ChangeLink(oldLink, newLink)
            )
        {
            Debug.Log("Link changed! Updating field");
            UpdateRequired();
        }
    }

    /// <summary>
    /// Concatenates links in a fixed order: name, type, ability, utilize, craft, description.
    /// Duplicates are kept, and hidden lines are included because the show flags are not checked.
    /// </summary>
    public override List<string> AllLinks()
    {
        List<string> allLinks = new List<string>();
        allLinks.AddRange(_nameText.AllLinks());
        allLinks.AddRange(_typeText.AllLinks());
        allLinks.AddRange(_abilityText.AllLinks());
        allLinks.AddRange(_utilizeText.AllLinks());
        allLinks.AddRange(_craftText.AllLinks());
        allLinks.AddRange(_descriptionText.AllLinks());
        return allLinks;
    }

    public void UpdateLinkColours()
    {
    }
}
