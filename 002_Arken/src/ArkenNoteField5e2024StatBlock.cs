/*
 * Holds one editable creature stat block as a note field. Each single line is its own styled
 * DrasavoTextString, and hit points are a DrasavoNoteFieldStat with a current and a max value.
 * Traits, actions, bonus actions, reactions and legendary actions are growable lists of text
 * strings. The default constructor fills every field with placeholder text whose bold and italic
 * ranges are sized to that text, and the CreateNew methods append list entries built the same way.
 * ChangeLink walks the text fields to rewrite one link into another and raises OnUpdateRequired
 * once if anything changed, while AllLinks gathers the links into one flat list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Editable monster stat block for the 2024 layout: styled text fields, tracked hit points, five
/// lists of traits and actions, and link upkeep across the text fields.
/// </summary>
[System.Serializable]
public class ArkenNoteField5e2024StatBlock : DrasavoNoteField
{
    /// <summary>
    /// The heading line, and the only field the constructor sizes to 90. Its font comes from one
    /// defaults entry and its colour from another.
    /// </summary>
    private DrasavoTextString _nameText;
    private DrasavoTextString _typeText;

    // AC
    private DrasavoTextString _armorClassText;
    /// <summary>
    /// The name is used as it stands. ChangeLink tests only this text field for null, so a null
    /// value here counts as no link change instead of throwing.
    /// </summary>
    private DrasavoTextString _initativeText;

    // HP
    private DrasavoNoteFieldStat _trackedHitPoints;
    /// <summary>
    /// Free text shown beside the tracked hit points, such as "(9d1 + 1)". It is a styled string
    /// like the other lines, so ChangeLink visits it.
    /// </summary>
    private DrasavoTextString _hitPointsCalculationText;

    // Mobility
    private DrasavoTextString _speedText;

    // Ability scores
    private DrasavoTextString _strVal;
    /// <summary>
    /// Each ability has three independent strings: a value, a modifier and a save. Nothing in this
    /// class derives the modifier or save from the value, so changing "10" to "18" leaves "+0" as
    /// it was.
    /// </summary>
    private DrasavoTextString _strMod;

    private DrasavoTextString _strSave;

    private DrasavoTextString _dexVal;
    private DrasavoTextString _dexMod;

    private DrasavoTextString _dexSave;

    private DrasavoTextString _conVal;
    private DrasavoTextString _conMod;

    private DrasavoTextString _conSave;

    private DrasavoTextString _intVal;
    private DrasavoTextString _intMod;

    private DrasavoTextString _intSave;

    private DrasavoTextString _wisVal;
    private DrasavoTextString _wisMod;

    private DrasavoTextString _wisSave;

    private DrasavoTextString _chaVal;
    private DrasavoTextString _chaMod;

    private DrasavoTextString _chaSave;

    // skills
    private DrasavoTextString _skillsText;

    // resists
    private DrasavoTextString _resistancesText;
    /// <summary>
    /// Visibility flag for the resistances line. The four section flags are plain bools, written by
    /// the constructors and their Set...Active methods.
    /// </summary>
    private bool _resistanceFieldActive;

    // vulnerabilities
    private DrasavoTextString _vulnerabilitiesText;
    private bool _vulnerabilitiesFieldActive;

    // immunities
    private DrasavoTextString _immunitiesText;
    private bool _immunitiesFieldActive;

    // gear
    private DrasavoTextString _gearText;
    private bool _gearFieldActive;

    // senses
    private DrasavoTextString _sensesText;

    // languages
    private DrasavoTextString _languagesText;

    // challenge
    private DrasavoTextString _challengeText;

    // traits
    private List<DrasavoTextString> _traits;

    /// <summary>
    /// Each list keeps its entries in display order. The constructor seeds one placeholder and the
    /// CreateNew methods append more. No method here removes entries, but callers holding the list
    /// from its property can.
    /// </summary>
    private List<DrasavoTextString> _actions;

    private List<DrasavoTextString> _bonusActions;

    private List<DrasavoTextString> _reactions;

    private List<DrasavoTextString> _legendaryActions;

    /// <summary>
    /// Subscribers are runtime-only; the event is excluded from serialization so listeners are not
    /// saved with the note or restored on load.
    /// </summary>
    [field: System.NonSerialized]
    public event VoidEvent OnUpdateRequired;


    /// <summary>
    /// Default constructor builds a placeholder creature. Tag ranges are character index pairs
    /// sized to the placeholder text, so changing a default string means changing its ranges too;
    /// for example "Armor Class 10" bolds 0 to 11, which covers "Armor Class".
    /// </summary>
    public ArkenNoteField5e2024StatBlock() : base("5e2024StatBlock")
    {
        // name
        this._nameText = new DrasavoTextString("Creature Name");
        // The name uses the 2024 heading font but takes its colour from the "5eHeading" entry, not
        // "5e2024Heading".
        this._nameText.SetFont(NoteDefaultValues._textDefaults["5e2024Heading"].Font);
        // Size 90 is set on characters 0 to 20, which covers the whole 13-character default name.
        this._nameText.SetSizeAtPosition(90, 0, 20);
        // Colour is applied over characters 0 to 50, which is wider than every placeholder here;
        // the longest default, the action line, is 41 characters.
        this._nameText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eHeading"].Color, 0, 50);

        // type
        this._typeText = new DrasavoTextString("Creature type, alignment");
        // The type line draws its font, its colour and then its full character settings from
        // "5eBlackItalic", all over the same 0 to 50 range.
        this._typeText.SetFont(NoteDefaultValues._textDefaults["5eBlackItalic"].Font);
        this._typeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlackItalic"].Color, 0, 50);
        // Only the type line gets the full character settings of "5eBlackItalic" on top of its
        // font and colour.
        this._typeText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5eBlackItalic"], 0, 50);

        // AC
        this._armorClassText = new DrasavoTextString("Armor Class 10");
        // This line and every one after it share the "5e2024Black" entry for font and colour; only
        // their bold and italic tag ranges differ.
        this._armorClassText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._armorClassText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        this._armorClassText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 11);

        this._initativeText = new DrasavoTextString("Initiative 0 (10)");
        this._initativeText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._initativeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // Bold 0 to 10 covers the ten characters of "Initiative", so "0 (10)" stays plain.
        this._initativeText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 10);

        // HP
        this._trackedHitPoints = new DrasavoNoteFieldStat("", DrasavoNoteFieldStat.StatFieldType.MinMax);
        // The stat is created with an empty name and the MinMax type, and its values are stored as
        // strings rather than numbers.
        this._trackedHitPoints.SetMaxValue("10");
        // Current is set to the same "10" as the max, so a new block starts at full hit points. If
        // the default max changes, this value needs the same change to stay in step.
        this._trackedHitPoints.SetCurrentValue("10");

        // Dice text is shown beside the tracked hit points and is only text; nothing here checks
        // that it matches the max value.
        this._hitPointsCalculationText = new DrasavoTextString("(9d1 + 1)");
        this._hitPointsCalculationText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._hitPointsCalculationText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        // Mobility
        this._speedText = new DrasavoTextString("Speed 30 ft");
        this._speedText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._speedText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // "Speed" is five characters, so bold 0 to 5 stops before "30 ft".
        this._speedText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 5);

        // Ability scores
        this._strVal = new DrasavoTextString("10");
        // All eighteen ability strings get the same font and colour with no tags, so placeholders
        // like "10" and "+0" carry no bold or italic.
        this._strVal.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._strVal.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._strMod = new DrasavoTextString("+0");
        this._strMod.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._strMod.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._strSave = new DrasavoTextString("+0");
        this._strSave.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._strSave.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._dexVal = new DrasavoTextString("10");
        this._dexVal.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._dexVal.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._dexMod = new DrasavoTextString("+0");
        this._dexMod.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._dexMod.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._dexSave = new DrasavoTextString("+0");
        this._dexSave.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._dexSave.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._conVal = new DrasavoTextString("10");
        this._conVal.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._conVal.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._conMod = new DrasavoTextString("+0");
        this._conMod.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._conMod.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._conSave = new DrasavoTextString("+0");
        this._conSave.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._conSave.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._intVal = new DrasavoTextString("10");
        this._intVal.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._intVal.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._intMod = new DrasavoTextString("+0");
        this._intMod.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._intMod.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._intSave = new DrasavoTextString("+0");
        this._intSave.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._intSave.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._wisVal = new DrasavoTextString("10");
        this._wisVal.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._wisVal.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._wisMod = new DrasavoTextString("+0");
        this._wisMod.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._wisMod.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._wisSave = new DrasavoTextString("+0");
        this._wisSave.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._wisSave.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._chaVal = new DrasavoTextString("10");
        this._chaVal.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._chaVal.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._chaMod = new DrasavoTextString("+0");
        this._chaMod.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._chaMod.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._chaSave = new DrasavoTextString("+0");
        this._chaSave.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._chaSave.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);

        this._skillsText = new DrasavoTextString("Skills Passive Perception 10");
        this._skillsText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._skillsText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // Bold 0 to 6 covers only "Skills", so the following "Passive Perception 10" stays plain.
        this._skillsText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 6);

        // resistances
        this._resistancesText = new DrasavoTextString("Resistances fire");
        this._resistancesText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._resistancesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // "Resistances" is 11 characters, which matches the bold range 0 to 11.
        this._resistancesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 11);
        // Resistances, immunities and gear start visible while vulnerabilities start hidden,
        // though all four hold placeholder text.
        this._resistanceFieldActive = true;

        // vulnerabilities
        this._vulnerabilitiesText = new DrasavoTextString("Vulnerabilities fire");
        this._vulnerabilitiesText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._vulnerabilitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // Bold 0 to 15 matches the 15 characters of "Vulnerabilities".
        this._vulnerabilitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 15);
        // Calling SetVulnerabilitiesFieldActive(true) turns the section on and keeps the stored
        // placeholder text unchanged.
        this._vulnerabilitiesFieldActive = false;

        // immunities
        this._immunitiesText = new DrasavoTextString("Immunities fire");
        this._immunitiesText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._immunitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // "Immunities" is 10 characters, hence the range 0 to 10.
        this._immunitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 10);
        this._immunitiesFieldActive = true;

        // gear
        this._gearText = new DrasavoTextString("Gear list of gear");
        this._gearText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._gearText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // Bold 0 to 4 covers "Gear"; the remaining "list of gear" is the editable part.
        this._gearText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 4);
        this._gearFieldActive = true;

        // senses
        this._sensesText = new DrasavoTextString("Senses Passive Perception 10");
        this._sensesText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._sensesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // "Senses" is six characters, the same length as "Skills", so both lines use 0 to 6.
        this._sensesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 6);

        // languages
        this._languagesText = new DrasavoTextString("Languages Common");
        this._languagesText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._languagesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // Bold 0 to 9 covers the nine characters of "Languages".
        this._languagesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 9);

        // Challenge Rating
        this._challengeText = new DrasavoTextString("CR 1 (200 XP)");
        this._challengeText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        this._challengeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // Bold 0 to 2 marks only "CR"; the rating and the XP figure after it stay plain.
        this._challengeText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 2);

        // Traits
        this._traits = new List<DrasavoTextString>();

        // Trait default bolds and italicises 0 to 11, which covers "Trait name." including the
        // full stop.
        DrasavoTextString newTrait = new DrasavoTextString("Trait name. Trait information.");
        newTrait.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newTrait.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        // Bold and italic share the range 0 to 11. Any new tag added here must also be added in
        // CreateNewTraitField so new traits keep the same look.
        newTrait.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 11);
        newTrait.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 11);

        // Every list starts with exactly one placeholder entry, so a new block holds one entry in
        // each of the five sections.
        this._traits.Add(newTrait);

        // actions
        this._actions = new List<DrasavoTextString>();

        // Action default: "Attack." bold over 0 to 7, italic over 0 to 20, which covers "Attack.
        // Attack type:", and italic over 25 to 29, which covers "Hit:".
        DrasavoTextString newAction = new DrasavoTextString("Attack. Attack type: +0. Hit: 4 (3d1 + 1)");
        // The action uses the same font and colour as every other lower line; only the three tag
        // spans below set it apart from a trait.
        newAction.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newAction.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 7);
        newAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 20);
        // The gap from 20 to 25 leaves the attack bonus " +0. " upright between the two italic
        // spans.
        newAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 25, 29);
        this._actions.Add(newAction);

        // bonus actions
        this._bonusActions = new List<DrasavoTextString>();

        // Bonus action name plus its full stop spans 0 to 18; the same bold and italic range is
        // used for reactions at 14 and legendary actions at 17.
        DrasavoTextString newBonus = new DrasavoTextString("Bonus Action name. Description");
        newBonus.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newBonus.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newBonus.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 18);
        newBonus.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 18);

        this._bonusActions.Add(newBonus);

        // reactions
        this._reactions = new List<DrasavoTextString>();

        // Reactions and legendary actions follow the trait pattern: bold and italic over the same
        // span, which ends just after the first full stop.
        DrasavoTextString newReaction = new DrasavoTextString("Reaction name. Reaction description");
        newReaction.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newReaction.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newReaction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 14);
        newReaction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 14);

        this._reactions.Add(newReaction);

        // legendary actions
        this._legendaryActions = new List<DrasavoTextString>();

        DrasavoTextString newLegendaryAbility = new DrasavoTextString("Legendary Action. Ability description");
        newLegendaryAbility.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newLegendaryAbility.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newLegendaryAbility.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 17);
        newLegendaryAbility.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 17);

        this._legendaryActions.Add(newLegendaryAbility);
    }

    /// <summary>
    /// Copy constructor. Most text fields get a fresh DrasavoTextString filled by
    /// CopyFromTextString, and the five lists are rebuilt item by item, so editing the copy leaves
    /// those fields of the source alone.
    /// </summary>
    public ArkenNoteField5e2024StatBlock(DrasavoNoteField5e2024StatBlock other) : base(other.Name)
    {
        // name
        this._nameText = new DrasavoTextString();
        // Each field is created empty and then filled from the source, so this block never holds
        // the source's own text objects. OnUpdateRequired is not copied, so its listeners stay
        // with the source block.
        this._nameText.CopyFromTextString(other._nameText);

        // type
        this._typeText = new DrasavoTextString();
        this._typeText.CopyFromTextString(other._typeText);

        // AC
        this._armorClassText = new DrasavoTextString();
        this._armorClassText.CopyFromTextString(other._armorClassText);

        this._initativeText = new DrasavoTextString();
        // The initiative field is guarded because a source may hold null here; the copy then keeps
        // an empty text string rather than null.
        if (other._initativeText != null)
            this._initativeText.CopyFromTextString(other._initativeText);

        // HP
        this._hitPointsCalculationText = new DrasavoTextString();
        this._hitPointsCalculationText.CopyFromTextString(other._hitPointsCalculationText);

        // Hit points go through the DrasavoNoteFieldStat copy constructor instead of
        // CopyFromTextString, since this field is a stat, not a text string.
        this._trackedHitPoints = new DrasavoNoteFieldStat(other._trackedHitPoints);

        // Mobility
        this._speedText = new DrasavoTextString();
        this._speedText.CopyFromTextString(other._speedText);

        // Ability scores
        this._strVal = new DrasavoTextString();
        this._strVal.CopyFromTextString(other._strVal);

        this._strMod = new DrasavoTextString();
        this._strMod.CopyFromTextString(other._strMod);

        this._strSave = new DrasavoTextString();
        this._strSave.CopyFromTextString(other._strSave);

        this._dexVal = new DrasavoTextString();
        this._dexVal.CopyFromTextString(other._dexVal);

        this._dexMod = new DrasavoTextString();
        this._dexMod.CopyFromTextString(other._dexMod);

        this._dexSave = new DrasavoTextString();
        this._dexSave.CopyFromTextString(other._dexSave);

        this._conVal = new DrasavoTextString();
        this._conVal.CopyFromTextString(other._conVal);

        this._conMod = new DrasavoTextString();
        this._conMod.CopyFromTextString(other._conMod);

        this._conSave = new DrasavoTextString();
        this._conSave.CopyFromTextString(other._conSave);

        this._intVal = new DrasavoTextString();
        this._intVal.CopyFromTextString(other._intVal);

        this._intMod = new DrasavoTextString();
        this._intMod.CopyFromTextString(other._intMod);

        this._intSave = new DrasavoTextString();
        this._intSave.CopyFromTextString(other._intSave);

        this._wisVal = new DrasavoTextString();
        this._wisVal.CopyFromTextString(other._wisVal);

        this._wisMod = new DrasavoTextString();
        this._wisMod.CopyFromTextString(other._wisMod);

        this._wisSave = new DrasavoTextString();
        this._wisSave.CopyFromTextString(other._wisSave);

        this._chaVal = new DrasavoTextString();
        this._chaVal.CopyFromTextString(other._chaVal);

        this._chaMod = new DrasavoTextString();
        this._chaMod.CopyFromTextString(other._chaMod);

        this._chaSave = new DrasavoTextString();
        this._chaSave.CopyFromTextString(other._chaSave);

        // skills
        this._skillsText = new DrasavoTextString();
        this._skillsText.CopyFromTextString(other._skillsText);

        // resistances
        this._resistancesText = new DrasavoTextString();
        this._resistancesText.CopyFromTextString(other._resistancesText);
        // Visibility flags are plain bools and are copied by value along with each section's text.
        this._resistanceFieldActive = other._resistanceFieldActive;

        // vulnerabilities
        this._vulnerabilitiesText = new DrasavoTextString();
        this._vulnerabilitiesText.CopyFromTextString(other._vulnerabilitiesText);
        this._vulnerabilitiesFieldActive = other._vulnerabilitiesFieldActive;

        // immunities
        this._immunitiesText = new DrasavoTextString();
        this._immunitiesText.CopyFromTextString(other._immunitiesText);
        this._immunitiesFieldActive = other._immunitiesFieldActive;

        // senses
        this._sensesText = new DrasavoTextString();
        this._sensesText.CopyFromTextString(other._sensesText);

        // gear
        this._gearText = new DrasavoTextString();
        this._gearText.CopyFromTextString(other._gearText);
        this._gearFieldActive = other._gearFieldActive;

        // languages
        this._languagesText = new DrasavoTextString();
        this._languagesText.CopyFromTextString(other._languagesText);

        // challenge
        this._challengeText = new DrasavoTextString();
        this._challengeText.CopyFromTextString(other._challengeText);

        // traits
        this._traits = new List<DrasavoTextString>();
        // Each list is rebuilt in source order with a new string for every entry, and an empty
        // source list gives an empty copy. The foreach reads every source list, so all five must
        // be non-null.
        foreach (DrasavoTextString str in other._traits)
        {
            DrasavoTextString newStr = new DrasavoTextString();
            newStr.CopyFromTextString(str);
            this._traits.Add(newStr);
        }

        // actions
        this._actions = new List<DrasavoTextString>();
        // Works the same way as the trait rebuild: a source with three actions gives three new
        // strings in the same order.
        foreach (DrasavoTextString str in other._actions)
        {
            DrasavoTextString newStr = new DrasavoTextString();
            newStr.CopyFromTextString(str);
            this._actions.Add(newStr);
        }

        // bonus actions
        this._bonusActions = new List<DrasavoTextString>();
        foreach (DrasavoTextString str in other._bonusActions)
        {
            DrasavoTextString newStr = new DrasavoTextString();
            newStr.CopyFromTextString(str);
            this._bonusActions.Add(newStr);
        }

        // reactions
        this._reactions = new List<DrasavoTextString>();
        foreach (DrasavoTextString str in other._reactions)
        {
            DrasavoTextString newStr = new DrasavoTextString();
            newStr.CopyFromTextString(str);
            this._reactions.Add(newStr);
        }

        // legendary actions
        this._legendaryActions = new List<DrasavoTextString>();
        foreach (DrasavoTextString str in other._legendaryActions)
        {
            DrasavoTextString newStr = new DrasavoTextString();
            newStr.CopyFromTextString(str);
            this._legendaryActions.Add(newStr);
        }
    }

    #region Stat block fields

    /// <summary>
    /// Getters return the stored objects, not copies, so text edits made through NameField and the
    /// other field properties change this block directly.
    /// </summary>
    public DrasavoTextString NameField { get { return this._nameText; } }
    public DrasavoTextString TypeField { get {  return this._typeText; } }


    public DrasavoTextString ArmorClassField 
    {
        get { return this._armorClassText;  }
    }

    public DrasavoTextString InitiativeField
    {
        get { return this._initativeText; }
    }


    /// <summary>
    /// Returns the stat object itself. HitPointsCurrent and HitPointsMax below read its values as
    /// strings.
    /// </summary>
    public DrasavoNoteFieldStat TrackedHitPointsField { get  { return this._trackedHitPoints; } }
    /// <summary>
    /// Returns an empty string rather than failing when no tracked hit points exist, which can only
    /// happen if the field was never set.
    /// </summary>
    public string HitPointsCurrent 
    {
        get 
        {
            if (this._trackedHitPoints == null)
                return "";

            // Returns the stat's stored string, which is "10" after default construction; it is
            // not parsed to a number here.
            return this._trackedHitPoints.CurrentValue;
        }
    }

    /// <summary>
    /// Hit point setters take an int and store its decimal string; unlike the getters they do not
    /// guard against a null stat.
    /// </summary>
    public void SetHitPointsCurrent(int val)
    {
        // For example, SetHitPointsCurrent(7) stores "7". No comparison with the max happens in
        // this method.
        this._trackedHitPoints.SetCurrentValue(val.ToString());
    }

    public string HitPointsMax
    {
        get
        {
            if (this._trackedHitPoints == null)
                return "";

            return this._trackedHitPoints.MaxValue;
        }
    }

    public void SetHitPointsMax(int val)
    {
        // Only the max is replaced here. Lowering it from 10 to 5 leaves the current value at "10"
        // unless DrasavoNoteFieldStat adjusts it itself.
        this._trackedHitPoints.SetMaxValue(val.ToString());
    }

    public DrasavoTextString HitPointsCalculationField { get { return this._hitPointsCalculationText; } }


    public DrasavoTextString SpeedField { get { return this._speedText; } }
    public DrasavoTextString SkillsField { get { return this._skillsText; } }


    public DrasavoTextString ResistancesField 
    {
        get
        {
            return this._resistancesText;
        }
    }

    /// <summary>
    /// The active flags only record whether a section is shown; the text stays stored while hidden,
    /// and link updates and listings below still cover hidden resistances and immunities.
    /// </summary>
    public void SetResistancesFieldActive(bool val)
    {
        // No event is raised when a flag changes, because in this class only ChangeLink calls
        // UpdateRequired. A visibility change alone therefore does not notify OnUpdateRequired
        // listeners.
        this._resistanceFieldActive = val;
    }
    public bool ResistancesFieldActive
    {
        // Read-only. The field is written only by the constructors and SetResistancesFieldActive.
        get { return this._resistanceFieldActive; }
    }

    public DrasavoTextString VulnerabilitiesField
    {
        get
        {
            return this._vulnerabilitiesText;
        }
    }


    /// <summary>
    /// Works like the resistances setter: it writes one bool and raises nothing.
    /// </summary>
    public void SetVulnerabilitiesFieldActive(bool val)
    {
        this._vulnerabilitiesFieldActive = val;
    }
    public bool VulnerabilitiesFieldActive
    {
        get { return this._vulnerabilitiesFieldActive; }
    }


    public DrasavoTextString ImmunitiesField
    {
        get
        {
            return this._immunitiesText;
        }
    }


    public void SetImmunitiesFieldActive(bool val)
    {
        this._immunitiesFieldActive = val;
    }
    public bool ImmunitiesFieldActive
    {
        get { return this._immunitiesFieldActive; }
    }


    public DrasavoTextString GearField
    {
        get
        {
            return this._gearText;
        }
    }

    public void SetGearFieldActive(bool val)
    {
        this._gearFieldActive = val;
    }
    public bool GearFieldActive
    {
        get { return this._gearFieldActive; }
    }

    public DrasavoTextString SensesField { get { return this._sensesText; } }
    public DrasavoTextString LanguagesField { get { return this._languagesText; } }
    public DrasavoTextString ChallengeField { get { return this._challengeText; } }

    /// <summary>
    /// The list properties hand out the live lists, so callers that add or remove entries change
    /// this stat block directly.
    /// </summary>
    public List<DrasavoTextString> Actions { get { return this._actions; } }
    public List<DrasavoTextString> BonusActions { get { return this._bonusActions; } }
    public List<DrasavoTextString> Reactions { get { return this._reactions; } }
    public List<DrasavoTextString> LegendaryAbilities { get { return this._legendaryActions; } }

    /// <summary>
    /// Traits are listed after the action lists here, but they are the first list that ChangeLink
    /// and AllLinks walk.
    /// </summary>
    public List<DrasavoTextString> Traits { get {  return this._traits; } }

    /// <summary>
    /// The ability properties come in value, modifier and save triples. Each returns its own stored
    /// string, so the modifier and save must be edited separately from the value.
    /// </summary>
    public DrasavoTextString StrField { get { return this._strVal; } }
    public DrasavoTextString StrMod { get { return this._strMod; } }
    public DrasavoTextString StrSave { get { return this._strSave; } }

    public DrasavoTextString DexField { get { return this._dexVal; } }
    public DrasavoTextString DexMod { get { return this._dexMod; } }
    public DrasavoTextString DexSave { get { return this._dexSave; } }

    public DrasavoTextString ConField { get { return this._conVal; } }
    public DrasavoTextString ConMod { get { return this._conMod; } }
    public DrasavoTextString ConSave { get { return this._conSave; } }

    public DrasavoTextString IntField { get { return this._intVal; } }
    public DrasavoTextString IntMod { get { return this._intMod; } }
    public DrasavoTextString IntSave { get { return this._intSave; } }

    public DrasavoTextString WisField { get { return this._wisVal; } }
    public DrasavoTextString WisMod { get { return this._wisMod; } }
    public DrasavoTextString WisSave { get { return this._wisSave; } }

    public DrasavoTextString ChaField { get { return this._chaVal; } }
    public DrasavoTextString ChaMod { get { return this._chaMod; } }
    public DrasavoTextString ChaSave { get { return this._chaSave; } }


    /// <summary>
    /// Appends a trait with the same text and styling as the constructor's default; keep the two in
    /// step when changing either.
    /// </summary>
    public void CreateNewTraitField()
    {
        // Appends at the end of the list, after any existing traits, including the constructor's
        // placeholder.
        DrasavoTextString newTrait = new DrasavoTextString("Trait name. Trait information.");
        newTrait.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newTrait.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newTrait.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 11);
        newTrait.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 11);

        // Appending does not raise OnUpdateRequired, and the same holds for the other CreateNew
        // methods.
        this._traits.Add(newTrait);
    }

    /// <summary>
    /// Same placeholder and tag ranges as the constructor's default action.
    /// </summary>
    public void CreateNewActionField()
    {
        DrasavoTextString newAction = new DrasavoTextString("Attack. Attack type: +0. Hit: 4 (3d1 + 1)");
        newAction.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newAction.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 7);
        newAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 20);
        newAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 25, 29);
        this._actions.Add(newAction);
    }

    /// <summary>
    /// Appends a bonus action that matches the constructor default, with bold and italic over the
    /// 18 characters of "Bonus Action name.".
    /// </summary>
    public void CreateNewBonusActionField()
    {
        DrasavoTextString newBonus = new DrasavoTextString("Bonus Action name. Description");
        newBonus.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newBonus.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newBonus.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 18);
        newBonus.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 18);

        this._bonusActions.Add(newBonus);
    }

    /// <summary>
    /// Appends a reaction styled like the constructor default, with its name span running from 0 to
    /// 14.
    /// </summary>
    public void CreateNewReactionField()
    {
        DrasavoTextString newReaction = new DrasavoTextString("Reaction name. Reaction description");
        newReaction.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newReaction.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newReaction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 14);
        newReaction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 14);

        this._reactions.Add(newReaction);
    }

    /// <summary>
    /// Appends a legendary action like the constructor default; bold and italic over 0 to 17 cover
    /// "Legendary Action." with its full stop.
    /// </summary>
    public void CreateNewLegendaryActionField()
    {
        DrasavoTextString newLegendaryAbility = new DrasavoTextString("Legendary Action. Ability description");
        newLegendaryAbility.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
        newLegendaryAbility.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
        newLegendaryAbility.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Bold, 0, 17);
        newLegendaryAbility.SetTagAtPosition(DrasavoTextCharacter.FontSettings.Italic, 0, 17);

        this._legendaryActions.Add(newLegendaryAbility);
    }
    #endregion
    /// <summary>
    /// Raises OnUpdateRequired when there is at least one subscriber; with none it does nothing.
    /// </summary>
    public void UpdateRequired()
    {
        // The null check matters because invoking an event that has no subscribers throws a
        // NullReferenceException in C#.
        if (this.OnUpdateRequired != null)
            this.OnUpdateRequired();
    }

    /// <summary>
    /// Rewrites oldLink to newLink in each covered text field and raises the update event once if
    /// any field changed. Each call is placed before "|| requiresUpdate" so it always runs;
    /// reversing the operands would let short-circuiting skip the remaining fields after the first
    /// change.
    /// </summary>
    public override void ChangeLink(string oldLink, string newLink)
    {
        // Starts false. Once any field reports a change, the flag stays true, because each later
        // line ORs its own result with it.
        bool requiresUpdate = false;
        // For example, if only _typeText holds oldLink, this line yields false and the next yields
        // true. Every line after that keeps true, and each still calls ChangeLink on its own
        // field.
        requiresUpdate = this._nameText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._typeText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._armorClassText.ChangeLink(oldLink, newLink) || requiresUpdate;
        // The && test makes a null initiative count as no change, so ChangeLink is never called on
        // null.
        requiresUpdate = (this._initativeText != null && this._initativeText.ChangeLink(oldLink, newLink)) || requiresUpdate;
        requiresUpdate = this._hitPointsCalculationText.ChangeLink(oldLink, newLink) || requiresUpdate;
        // Vulnerabilities and gear are visited whatever their active flags hold, so links inside
        // hidden sections are rewritten too.
        requiresUpdate = this._vulnerabilitiesText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._gearText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._speedText.ChangeLink(oldLink, newLink) || requiresUpdate;

        // str
        requiresUpdate = this._strVal.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._strMod.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._strSave.ChangeLink(oldLink, newLink) || requiresUpdate;

        // dex
        requiresUpdate = this._dexVal.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._dexMod.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._dexSave.ChangeLink(oldLink, newLink) || requiresUpdate;

        // con
        requiresUpdate = this._conVal.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._conMod.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._conSave.ChangeLink(oldLink, newLink) || requiresUpdate;

        // int
        requiresUpdate = this._intVal.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._intMod.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._intSave.ChangeLink(oldLink, newLink) || requiresUpdate;

        // wis
        requiresUpdate = this._wisVal.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._wisMod.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._wisSave.ChangeLink(oldLink, newLink) || requiresUpdate;

        // cha
        requiresUpdate = this._chaVal.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._chaMod.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._chaSave.ChangeLink(oldLink, newLink) || requiresUpdate;

        // Resistances and immunities are handled in this group, while vulnerabilities and gear
        // were handled above, so each of the four sections is visited exactly once.
        requiresUpdate = this._skillsText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._resistancesText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._immunitiesText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._sensesText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._languagesText.ChangeLink(oldLink, newLink) || requiresUpdate;
        requiresUpdate = this._challengeText.ChangeLink(oldLink, newLink) || requiresUpdate;

        // List entries are visited in list order. An empty list contributes nothing and leaves the
        // flag as it was.
        foreach (DrasavoTextString str in this._traits)
        {
            // Assigning to the outer flag inside foreach is allowed; only the loop variable is
            // read-only.
            requiresUpdate = str.ChangeLink(oldLink, newLink) || requiresUpdate;
        }

        foreach (DrasavoTextString str in this._actions)
        {
            requiresUpdate = str.ChangeLink(oldLink, newLink) || requiresUpdate;
        }

        foreach (DrasavoTextString str in this._bonusActions)
        {
            requiresUpdate = str.ChangeLink(oldLink, newLink) || requiresUpdate;
        }

        foreach (DrasavoTextString str in this._reactions)
        {
            requiresUpdate = str.ChangeLink(oldLink, newLink) || requiresUpdate;
        }

        foreach (DrasavoTextString str in this._legendaryActions)
        {
            requiresUpdate = str.ChangeLink(oldLink, newLink) || requiresUpdate;
        }

        // One notification per call no matter how many fields changed, so listeners refresh once.
        if (requiresUpdate)
        {
            // Writes one message to the Unity console for each call that changed at least one
            // field.
            Debug.Log("Link changed! Updating field");

            // Goes through UpdateRequired, so with no subscribers the links are still rewritten
            // but nobody is notified.
            this.UpdateRequired();
        }
    }

    /// <summary>
    /// Gathers links from most of the fields ChangeLink covers, in field order. Duplicates are kept,
    /// so a link used in two fields appears twice, and an untouched block may return an empty list.
    /// </summary>
    public override List<string> AllLinks()
    {
        // A new list is built on every call, so callers can change the result without touching the
        // block.
        List<string> allLinks = new List<string>();

        // name
        allLinks.AddRange(this._nameText.AllLinks());

        // type
        allLinks.AddRange(this._typeText.AllLinks());

        // AC
        allLinks.AddRange(this._armorClassText.AllLinks());

        // Mobility
        allLinks.AddRange(this._speedText.AllLinks());

        // Ability scores
        allLinks.AddRange(this._strVal.AllLinks());

        // Each text string adds its own links in order, and a field with no links adds nothing.
        allLinks.AddRange(this._strMod.AllLinks());

        allLinks.AddRange(this._strSave.AllLinks());

        allLinks.AddRange(this._dexVal.AllLinks());

        allLinks.AddRange(this._dexMod.AllLinks());

        allLinks.AddRange(this._dexSave.AllLinks());

        allLinks.AddRange(this._conVal.AllLinks());

        allLinks.AddRange(this._conMod.AllLinks());

        allLinks.AddRange(this._conSave.AllLinks());

        allLinks.AddRange(this._intVal.AllLinks());

        allLinks.AddRange(this._intMod.AllLinks());

        allLinks.AddRange(this._intSave.AllLinks());

        allLinks.AddRange(this._wisVal.AllLinks());

        allLinks.AddRange(this._wisMod.AllLinks());

        allLinks.AddRange(this._wisSave.AllLinks());

        allLinks.AddRange(this._chaVal.AllLinks());

        allLinks.AddRange(this._chaMod.AllLinks());

        allLinks.AddRange(this._chaSave.AllLinks());

        // skills
        allLinks.AddRange(this._skillsText.AllLinks());

        // resistances
        allLinks.AddRange(this._resistancesText.AllLinks());

        // immunities
        allLinks.AddRange(this._immunitiesText.AllLinks());

        // senses
        allLinks.AddRange(this._sensesText.AllLinks());

        // languages
        allLinks.AddRange(this._languagesText.AllLinks());

        // challenge
        allLinks.AddRange(this._challengeText.AllLinks());

        // traits
        foreach (DrasavoTextString str in this._traits)
        {
            // Trait links come after those of every single-line field, so list links always follow
            // the name, ability and other line links in the result.
            allLinks.AddRange(str.AllLinks());
        }

        // actions
        foreach (DrasavoTextString str in this._actions)
        {
            allLinks.AddRange(str.AllLinks());
        }

        // bonus actions
        foreach (DrasavoTextString str in this._bonusActions)
        {
            allLinks.AddRange(str.AllLinks());
        }

        // reactions
        foreach (DrasavoTextString str in this._reactions)
        {
            allLinks.AddRange(str.AllLinks());
        }

        // legendary actions
        foreach (DrasavoTextString str in this._legendaryActions)
        {
            allLinks.AddRange(str.AllLinks());
        }

        // The order of the result follows the calls above, starting with the name field's links.
        return allLinks;
    }

    /// <summary>
    /// Called for link colour refresh; its body is empty, so it currently changes nothing.
    /// </summary>
    public void UpdateLinkColours()
    {

    }
}
