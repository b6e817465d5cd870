/*
 * Holds a fifth-edition creature stat block as a note field: formatted text strings, a min/max
 * hit-point tracker, on/off flags for optional lines, and four lists of "Name. description"
 * entries. The parameterless constructor fills in placeholder text. The copy constructor builds
 * new string objects from another block. CopyDataFromJSON replaces every stored part from a
 * SimpleJSON monster record and derives ability modifiers, experience and proficiency bonus from
 * small lookup helpers. ChangeLink rewrites links across the text parts and raises
 * OnUpdateRequired through UpdateRequired when anything changed, and AllLinks gathers links the
 * same way. Two serialization callbacks supply the six score strings, the vulnerabilities line and
 * the hit-point tracker when a deserialized stream leaves them unset.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Note field holding a fifth-edition creature stat block. Every text part is a DrasavoTextString
/// so it can carry fonts, colours, bold or italic spans and links, and the four lists hold any
/// number of abilities, actions, reactions and legendary actions.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldStatBlock5e : DrasavoNoteField
{
    /// <summary>
    /// The backing field is NonSerialized, so subscribers are not written out with the note and a
    /// deserialized block starts with no handlers. UpdateRequired is the only place in this class
    /// that raises the event.
    /// </summary>
    [field: System.NonSerialized]
    public event VoidEvent OnUpdateRequired;

    // Fields

    DrasavoTextString _nameText;
    /// <summary>
    /// Type line in the form "size type (subtype), alignment" once CopyDataFromJSON has filled it.
    /// </summary>
    DrasavoTextString _typeText;

    /// <summary>
    /// Each line from here to the proficiency bonus uses the "5eRed" defaults and makes its label
    /// bold. The bold range runs from 0 to the label's character count.
    /// </summary>
    DrasavoTextString _armorClassText;
    DrasavoTextString _hitPointsText;
    /// <summary>
    /// Holds the numeric current and maximum hit points, kept apart from _hitPointsText, which only
    /// shows the dice expression in parentheses. SetHitPointsCurrent and SetHitPointsMax write to
    /// it without a null check, so the OnDeserialized callback recreates it when it is null.
    /// </summary>
    DrasavoNoteFieldStat _trackedHitPoints;
    DrasavoTextString _speedText;

    /// <summary>
    /// The six ability scores, each stored as one string "score (modifier)", such as "10 (+0)".
    /// These six fields are the ones both deserialization callbacks replace with defaults.
    /// </summary>
    DrasavoTextString _strValNew;
    DrasavoTextString _dexValNew;
    DrasavoTextString _conValNew;
    DrasavoTextString _intValNew;
    DrasavoTextString _wisValNew;
    DrasavoTextString _chaValNew;

    DrasavoTextString _savingThrowsText;
    /// <summary>
    /// Each ...FieldActive flag belongs to the text string declared just before it. The text is
    /// kept whether the flag is true or false. CopyDataFromJSON sets the flags from whether the
    /// source had content, while skills, senses, languages and the other lines have no flag.
    /// </summary>
    bool _savingThrowsFieldActive;
    DrasavoTextString _skillsText;
    DrasavoTextString _damageResistancesText;
    bool _damageResistanceFieldActive;
    DrasavoTextString _damageVulnerabilitiesText;
    bool _damageVulnerabilitiesFieldActive;
    DrasavoTextString _damageImmunitiesText;
    bool _damageImmunitiesFieldActive;
    DrasavoTextString _conditionImmunitiesText;
    bool _conditionImmunitiesFieldActive;

    /// <summary>
    /// Senses, languages, challenge and proficiency bonus have no active flag, and their bold
    /// labels are 6, 9, 9 and 17 characters long.
    /// </summary>
    DrasavoTextString _sensesText;
    DrasavoTextString _languagesText;
    DrasavoTextString _challengeText;
    DrasavoTextString _proficiencyBonusText;

    /// <summary>
    /// Each entry is a single "Name. description" string whose name prefix is bold. A list can be
    /// empty after CopyDataFromJSON, and the CreateNew...Field methods append placeholder entries.
    /// </summary>
    List<DrasavoTextString> _abilities;
    List<DrasavoTextString> _actions;
    List<DrasavoTextString> _reactions;
    List<DrasavoTextString> _legendaryActions;

    /// <summary>
    /// Builds a placeholder stat block named "5eStatBlock". Each text part takes its font and
    /// colour from NoteDefaultValues._textDefaults under "5eHeading", "5eBlackItalic", "5eRed" or
    /// "5eBlack". Bold ranges start at 0 and end at the label length: "Armor Class" has 11
    /// characters, so the tag runs from 0 to 11 and the value "10" stays plain.
    /// </summary>
    public ArkenNoteFieldStatBlock5e() : base("5eStatBlock")
    {
        _nameText = new DrasavoTextString("Creature Name");
        _nameText.SetFont(NoteDefaultValues._textDefaults["5eHeading"].Font);
        // Heading size 90 over positions 0 to 20, which spans all 13 characters of "Creature
        // Name".
        _nameText.SetSizeAtPosition(90, 0, 20);
        _nameText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eHeading"].Color, 0, 50);

        _typeText = new DrasavoTextString("Creature type");
        _typeText.SetFont(NoteDefaultValues._textDefaults["5eBlackItalic"].Font);
        _typeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlackItalic"].Color, 0, 50);
        // Passes the whole "5eBlackItalic" default entry rather than only its font or colour, so
        // the type line also takes that entry's other character settings.
        _typeText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5eBlackItalic"], 0, 50);

        _armorClassText = new DrasavoTextString("Armor Class 10");
        _armorClassText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _armorClassText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _armorClassText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 11);

        // Only the dice expression goes here; the numbers 10 of 10 are stored in the tracker
        // below.
        _hitPointsText = new DrasavoTextString("(9d1 + 1)");
        _hitPointsText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _hitPointsText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        // The tracker has an empty name and the MinMax type, with the maximum set before the
        // current value.
        _trackedHitPoints = new DrasavoNoteFieldStat("", DrasavoNoteFieldStat.StatFieldType.MinMax);
        _trackedHitPoints.SetMaxValue("10");
        _trackedHitPoints.SetCurrentValue("10");

        _speedText = new DrasavoTextString("Speed 30 ft");
        _speedText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _speedText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        // "Speed" is 5 characters, so bold covers only the label and leaves "30 ft" plain.
        _speedText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 5);

        // The placeholder scores are written directly as "10 (+0)". A zero modifier computed by
        // CalculateStatBonus would show as "(0)" instead.
        _strValNew = new DrasavoTextString("10 (+0)");
        _strValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _strValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _dexValNew = new DrasavoTextString("10 (+0)");
        _dexValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _dexValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _conValNew = new DrasavoTextString("10 (+0)");
        _conValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _conValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _intValNew = new DrasavoTextString("10 (+0)");
        _intValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _intValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _chaValNew = new DrasavoTextString("10 (+0)");
        _chaValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _chaValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _wisValNew = new DrasavoTextString("10 (+0)");
        _wisValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _wisValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);

        // Placeholder saving throws, damage resistances, damage immunities and condition
        // immunities start active. Damage vulnerabilities starts inactive.
        _savingThrowsText = new DrasavoTextString("Saving Throws Str +0, Dex +0");
        _savingThrowsText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _savingThrowsText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        // "Saving Throws" is 13 characters, so bold stops there and the listed saves stay plain.
        _savingThrowsText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 13);
        _savingThrowsFieldActive = true;
        // Skills has no active flag. Its bold range from 0 to 6 covers "Skills".
        _skillsText = new DrasavoTextString("Skills Perception +0,");
        _skillsText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _skillsText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _skillsText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 6);
        _damageResistancesText = new DrasavoTextString("Damage Resistances fire");
        _damageResistancesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _damageResistancesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        // "Damage Resistances" is 18 characters long.
        _damageResistancesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 18);
        _damageResistanceFieldActive = true;

        _damageVulnerabilitiesText = new DrasavoTextString("Damage Vulnerabilities fire");
        _damageVulnerabilitiesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _damageVulnerabilitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        // "Damage Vulnerabilities" is 22 characters, and unlike the resistance and immunity lines
        // this one is created inactive.
        _damageVulnerabilitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 22);
        _damageVulnerabilitiesFieldActive = false;

        _damageImmunitiesText = new DrasavoTextString("Damage Immunities acid");
        _damageImmunitiesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _damageImmunitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _damageImmunitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 17);
        _damageImmunitiesFieldActive = true;

        _conditionImmunitiesText = new DrasavoTextString("Condition Immunities prone");
        _conditionImmunitiesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _conditionImmunitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        // "Condition Immunities" is 20 characters long.
        _conditionImmunitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 20);
        _conditionImmunitiesFieldActive = true;

        _sensesText = new DrasavoTextString("Senses passive Perception 10");
        _sensesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _sensesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _sensesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 6);
        _languagesText = new DrasavoTextString("Languages Common");
        _languagesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _languagesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _languagesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 9);
        _challengeText = new DrasavoTextString("Challenge 1 (200 XP)");
        _challengeText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _challengeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _challengeText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 9);

        _proficiencyBonusText = new DrasavoTextString("Proficiency Bonus +1");
        _proficiencyBonusText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _proficiencyBonusText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        // "Proficiency Bonus" is 17 characters long.
        _proficiencyBonusText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 17);

        // Each list starts with one placeholder entry that matches what the corresponding
        // CreateNew...Field method appends.
        _abilities = new List<DrasavoTextString>();
        DrasavoTextString abilityTextString = new DrasavoTextString("Ability. Ability description");
        abilityTextString.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
        abilityTextString.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 50);
        // "Ability." is 8 characters, so the bold covers the name and its period.
        abilityTextString.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 8);

        _abilities.Add(abilityTextString);

        _actions = new List<DrasavoTextString>();
        // In this placeholder, bold from 0 to 7 covers "Attack.", italic from 8 to 20 covers
        // "Attack type:", and italic from 25 to 29 covers "Hit:".
        DrasavoTextString action = new DrasavoTextString("Attack. Attack type: +0. Hit: 4 (3d1 + 1)");
        action.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
        action.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 50);
        action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 7);
        action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, 8, 20);
        action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, 25, 29);
        _actions.Add(action);

        _reactions = new List<DrasavoTextString>();
        DrasavoTextString reaction = new DrasavoTextString("Reaction. Reaction description");
        reaction.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
        reaction.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 50);
        reaction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 9);
        _reactions.Add(reaction);

        _legendaryActions = new List<DrasavoTextString>();
        DrasavoTextString legendaryAction = new DrasavoTextString("Legendary Action. Ability description");
        legendaryAction.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
        legendaryAction.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 50);
        // "Legendary Action." is 17 characters including its period, and this entry gets no italic
        // span.
        legendaryAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 17);
        _legendaryActions.Add(legendaryAction);
    }

    /// <summary>
    /// Copies another stat block. The source is a DrasavoNoteFieldStatBlock5e and supplies the base
    /// name. Each text string is a new DrasavoTextString filled by CopyFromTextString, and the
    /// tracker goes through DrasavoNoteFieldStat's copy constructor, so this block holds its own
    /// objects rather than references to the source's. Flags are copied as values, and the event is
    /// not copied, so the new block has no subscribers.
    /// </summary>
    public ArkenNoteFieldStatBlock5e(DrasavoNoteFieldStatBlock5e other) : base(other.Name)
    {
        _nameText = new DrasavoTextString();
        _nameText.CopyFromTextString(other._nameText);
        _typeText = new DrasavoTextString();
        _typeText.CopyFromTextString(other._typeText);
        _armorClassText = new DrasavoTextString();
        _armorClassText.CopyFromTextString(other._armorClassText);
        _hitPointsText = new DrasavoTextString();
        _hitPointsText.CopyFromTextString(other._hitPointsText);
        _trackedHitPoints = new DrasavoNoteFieldStat(other._trackedHitPoints);
        _speedText = new DrasavoTextString();
        _speedText.CopyFromTextString(other._speedText);

        // These six are copied with CopyFromTextString like the rest.
        _strValNew = new DrasavoTextString();
        _strValNew.CopyFromTextString(other._strValNew);
        _dexValNew = new DrasavoTextString();
        _dexValNew.CopyFromTextString(other._dexValNew);
        _conValNew = new DrasavoTextString();
        _conValNew.CopyFromTextString(other._conValNew);
        _intValNew = new DrasavoTextString();
        _intValNew.CopyFromTextString(other._intValNew);
        _wisValNew = new DrasavoTextString();
        _wisValNew.CopyFromTextString(other._wisValNew);
        _chaValNew = new DrasavoTextString();
        _chaValNew.CopyFromTextString(other._chaValNew);

        _savingThrowsText = new DrasavoTextString();
        _savingThrowsText.CopyFromTextString(other._savingThrowsText);
        _savingThrowsFieldActive = other._savingThrowsFieldActive;
        _skillsText = new DrasavoTextString();
        _skillsText.CopyFromTextString(other._skillsText);
        _damageResistancesText = new DrasavoTextString();
        _damageResistancesText.CopyFromTextString(other._damageResistancesText);
        _damageResistanceFieldActive = other._damageResistanceFieldActive;
        _damageVulnerabilitiesText = new DrasavoTextString();
        _damageVulnerabilitiesText.CopyFromTextString(other._damageVulnerabilitiesText);
        _damageVulnerabilitiesFieldActive = other._damageVulnerabilitiesFieldActive;
        _damageImmunitiesText = new DrasavoTextString();
        _damageImmunitiesText.CopyFromTextString(other._damageImmunitiesText);
        _damageImmunitiesFieldActive = other._damageImmunitiesFieldActive;
        _conditionImmunitiesText = new DrasavoTextString();
        _conditionImmunitiesText.CopyFromTextString(other._conditionImmunitiesText);
        _conditionImmunitiesFieldActive = other._conditionImmunitiesFieldActive;
        _sensesText = new DrasavoTextString();
        _sensesText.CopyFromTextString(other._sensesText);
        _languagesText = new DrasavoTextString();
        _languagesText.CopyFromTextString(other._languagesText);
        _challengeText = new DrasavoTextString();
        _challengeText.CopyFromTextString(other._challengeText);
        _proficiencyBonusText = new DrasavoTextString();
        _proficiencyBonusText.CopyFromTextString(other._proficiencyBonusText);

        // Each list is rebuilt entry by entry in the source's order. An empty source list gives an
        // empty list here, not a placeholder.
        _abilities = new List<DrasavoTextString>();
        foreach (DrasavoTextString ts in other._abilities)
        {
            DrasavoTextString newTs = new DrasavoTextString();
            newTs.CopyFromTextString(ts);
            _abilities.Add(newTs);
        }
        _actions = new List<DrasavoTextString>();
        foreach (DrasavoTextString ts in other._actions)
        {
            DrasavoTextString newTs = new DrasavoTextString();
            newTs.CopyFromTextString(ts);
            _actions.Add(newTs);
        }
        _reactions = new List<DrasavoTextString>();
        foreach (DrasavoTextString ts in other._reactions)
        {
            DrasavoTextString newTs = new DrasavoTextString();
            newTs.CopyFromTextString(ts);
            _reactions.Add(newTs);
        }
        _legendaryActions = new List<DrasavoTextString>();
        foreach (DrasavoTextString ts in other._legendaryActions)
        {
            DrasavoTextString newTs = new DrasavoTextString();
            newTs.CopyFromTextString(ts);
            _legendaryActions.Add(newTs);
        }
    }

    /// <summary>
    /// Replaces every stored part with values read from a SimpleJSON node shaped like a monster
    /// record. String values are read through ToString, which in SimpleJSON returns JSON text with
    /// surrounding quotes; that is why Replace("\"", "") appears throughout, and it also removes
    /// any quote characters inside the text. New objects are assigned to each field, so references
    /// earlier handed out by the properties no longer belong to this block. The method does not
    /// raise OnUpdateRequired; callers that need a refresh must call UpdateRequired.
    /// </summary>
    public void CopyDataFromJSON(SimpleJSON.JSONNode json)
    {
        _nameText = new DrasavoTextString(json["name"].ToString().Replace("\"", ""));
        _nameText.SetFont(NoteDefaultValues._textDefaults["5eHeading"].Font);
        // Unlike the constructor, the heading size and colour here run over positions 0 to 100.
        _nameText.SetSizeAtPosition(90, 0, 100);
        _nameText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eHeading"].Color, 0, 100);

        // Builds "size type (subtype), alignment". A subtype whose JSON text is two characters or
        // fewer, such as an empty string serialised as "\"\"", adds nothing. For example, Medium,
        // humanoid, goblinoid and neutral evil give "Medium humanoid (goblinoid), neutral evil".
        _typeText = new DrasavoTextString($"{json["size"].ToString().Replace("\"", "")} {json["type"].ToString().Replace("\"", "")}{(json["subtype"].ToString().Length > 2 ? $" ({json["subtype"].ToString().Replace("\"", "")})" : "")}, {json["alignment"].ToString().Replace("\"", "")}");
        _typeText.SetFont(NoteDefaultValues._textDefaults["5eBlackItalic"].Font);
        _typeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlackItalic"].Color, 0, 100);
        _typeText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5eBlackItalic"], 0, 100);

        // armor_class is inserted through its JSON text without quote stripping, which suits a
        // plain number such as 15.
        _armorClassText = new DrasavoTextString($"Armor Class {json["armor_class"]}");
        _armorClassText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _armorClassText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _armorClassText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 11);

        // The hit dice are trimmed and wrapped in parentheses, so "2d6 " becomes "(2d6)". The
        // hit-point number itself goes to the tracker.
        _hitPointsText = new DrasavoTextString($"({json["hit_dice"].ToString().Replace("\"", "").Trim()})");
        _hitPointsText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _hitPointsText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _trackedHitPoints = new DrasavoNoteFieldStat("", DrasavoNoteFieldStat.StatFieldType.MinMax);
        // hit_points goes through SimpleJSON's implicit string conversion. Maximum and current
        // both start at that value, so the creature begins at full health.
        _trackedHitPoints.SetMaxValue(json["hit_points"]);
        _trackedHitPoints.SetCurrentValue(json["hit_points"]);
        // The speed text is used as-is after quote stripping, and bold from 0 to 5 covers "Speed".
        _speedText = new DrasavoTextString($"Speed {json["speed"].ToString().Replace("\"", "")}");
        _speedText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _speedText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _speedText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 5);

        // The node converts implicitly to int for CalculateStatBonus, while the score itself is
        // printed from its JSON text. For example, strength 15 gives "15 (+2)" and strength 8
        // gives "8 (-1)".
        _strValNew = new DrasavoTextString($"{json["strength"]} {CalculateStatBonus(json["strength"])}");
        _strValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _strValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _dexValNew = new DrasavoTextString($"{json["dexterity"]} {CalculateStatBonus(json["dexterity"])}");
        _dexValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _dexValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _conValNew = new DrasavoTextString($"{json["constitution"]} {CalculateStatBonus(json["constitution"])}");
        _conValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _conValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _intValNew = new DrasavoTextString($"{json["intelligence"]} {CalculateStatBonus(json["intelligence"])}");
        _intValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _intValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _wisValNew = new DrasavoTextString($"{json["wisdom"]} {CalculateStatBonus(json["wisdom"])}");
        _wisValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _wisValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        _chaValNew = new DrasavoTextString($"{json["charisma"]} {CalculateStatBonus(json["charisma"])}");
        _chaValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _chaValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);

        // `first` turns true once any save has been appended. It decides whether a ", " separator
        // goes before the next save, and afterwards whether any save was found. Saves appear in
        // the fixed order STR, DEX, CON, INT, WIS, CHA, and a "+" is written before each value.
        // For example, dexterity_save 3 and wisdom_save 5 give "Saving Throws DEX +3, WIS +5".
        string tmp = "Saving Throws ";
        bool first = false;
        if (json["strength_save"] != null)
        {
            tmp += $"STR +{json["strength_save"]}";
            first = true;
        }
        if (json["dexterity_save"] != null)
        {
            tmp += $"{(first ? ", " : "")}DEX +{json["dexterity_save"]}";
            first = true;
        }
        if (json["constitution_save"] != null)
        {
            tmp += $"{(first ? ", " : "")}CON +{json["constitution_save"]}";
            first = true;
        }
        if (json["intelligence_save"] != null)
        {
            tmp += $"{(first ? ", " : "")}INT +{json["intelligence_save"]}";
            first = true;
        }
        if (json["wisdom_save"] != null)
        {
            tmp += $"{(first ? ", " : "")}WIS +{json["wisdom_save"]}";
            first = true;
        }
        if (json["charisma_save"] != null)
        {
            tmp += $"{(first ? ", " : "")}CHA +{json["charisma_save"]}";
            first = true;
        }
        // When no save is present, the text gets "Strength +0" so it is not left as the bare
        // label, and the line is marked inactive.
        if (first)
        {
            _savingThrowsFieldActive = true;
        }
        else
        {
            tmp += "Strength +0";
            _savingThrowsFieldActive = false;
        }

        _savingThrowsText = new DrasavoTextString(tmp);
        _savingThrowsText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _savingThrowsText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 100);
        _savingThrowsText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 13);

        // Skills follow the same pattern in a fixed alphabetical order. Each non-null skill key
        // adds "Name +value".
        tmp = "Skills ";
        first = false;
        if (json["acrobatics"] != null)
        {
            tmp += $"Acrobatics +{json["acrobatics"]}";
            first = true;
        }
        if (json["animal_handling"] != null)
        {
            tmp += $"{(first ? ", " : "")}Animal Handling +{json["animal_handling"]}";
            first = true;
        }
        if (json["arcana"] != null)
        {
            tmp += $"{(first ? ", " : "")}Arcana +{json["arcana"]}";
            first = true;
        }
        if (json["athletics"] != null)
        {
            tmp += $"{(first ? ", " : "")}Athletics +{json["athletics"]}";
            first = true;
        }
        if (json["deception"] != null)
        {
            tmp += $"{(first ? ", " : "")}Deception +{json["deception"]}";
            first = true;
        }
        if (json["history"] != null)
        {
            tmp += $"{(first ? ", " : "")}History +{json["history"]}";
            first = true;
        }
        if (json["insight"] != null)
        {
            tmp += $"{(first ? ", " : "")}Insight +{json["insight"]}";
            first = true;
        }
        if (json["intimidation"] != null)
        {
            tmp += $"{(first ? ", " : "")}Intimidation +{json["intimidation"]}";
            first = true;
        }
        if (json["investigation"] != null)
        {
            tmp += $"{(first ? ", " : "")}Investigation +{json["investigation"]}";
            first = true;
        }
        if (json["medicine"] != null)
        {
            tmp += $"{(first ? ", " : "")}Medicine +{json["medicine"]}";
            first = true;
        }
        if (json["nature"] != null)
        {
            tmp += $"{(first ? ", " : "")}Nature +{json["nature"]}";
            first = true;
        }
        if (json["perception"] != null)
        {
            tmp += $"{(first ? ", " : "")}Perception +{json["perception"]}";
            first = true;
        }
        if (json["performance"] != null)
        {
            tmp += $"{(first ? ", " : "")}Performance +{json["performance"]}";
            first = true;
        }
        if (json["persuasion"] != null)
        {
            tmp += $"{(first ? ", " : "")}Persuasion +{json["persuasion"]}";
            first = true;
        }
        if (json["religion"] != null)
        {
            tmp += $"{(first ? ", " : "")}Religion +{json["religion"]}";
            first = true;
        }
        if (json["sleight_of_hand"] != null)
        {
            tmp += $"{(first ? ", " : "")}Sleight of Hand +{json["sleight_of_hand"]}";
            first = true;
        }
        if (json["stealth"] != null)
        {
            tmp += $"{(first ? ", " : "")}Stealth +{json["stealth"]}";
            first = true;
        }
        if (json["survival"] != null)
        {
            tmp += $"{(first ? ", " : "")}Survival +{json["survival"]}";
            first = true;
        }
        // Skills has no active flag, so an empty result is filled with "Perception +0" and kept
        // like any other skills line.
        if (!first)
        {
            tmp += "Perception +0";
        }

        _skillsText = new DrasavoTextString(tmp);
        _skillsText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        // The colour range here runs to 500, longer than the other single lines, because a full
        // skills list can grow long.
        _skillsText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 500);
        _skillsText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 6);

        // The resistance text is stored whether or not it is empty; the flag below decides if the
        // line is in use.
        _damageResistancesText = new DrasavoTextString($"Damage Resistances {json["damage_resistances"].ToString().Replace("\"", "")}");
        _damageResistancesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _damageResistancesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 100);
        _damageResistancesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 18);
        // The line is active only when the JSON text is longer than three characters. An empty
        // string "\"\"" (2 characters) is inactive, while "\"fire\"" (6 characters) is active. The
        // same test is used for vulnerabilities and both immunity lines.
        _damageResistanceFieldActive = (json["damage_resistances"].ToString().Length > 3);

        _damageVulnerabilitiesText = new DrasavoTextString($"Damage Vulnerabilities {json["damage_vulnerabilities"].ToString().Replace("\"", "")}");
        _damageVulnerabilitiesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _damageVulnerabilitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 200);
        _damageVulnerabilitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 22);
        _damageVulnerabilitiesFieldActive = (json["damage_vulnerabilities"].ToString().Length > 3);

        _damageImmunitiesText = new DrasavoTextString($"Damage Immunities {json["damage_immunities"].ToString().Replace("\"", "")}");
        _damageImmunitiesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _damageImmunitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 200);
        _damageImmunitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 17);
        _damageImmunitiesFieldActive = (json["damage_immunities"].ToString().Length > 3);

        _conditionImmunitiesText = new DrasavoTextString($"Condition Immunities {json["condition_immunities"].ToString().Replace("\"", "")}");
        _conditionImmunitiesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _conditionImmunitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 200);
        _conditionImmunitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 20);
        _conditionImmunitiesFieldActive = (json["condition_immunities"].ToString().Length > 3);

        // Senses and languages are copied verbatim after quote stripping, with the labels "Senses"
        // and "Languages" in bold.
        _sensesText = new DrasavoTextString($"Senses {json["senses"].ToString().Replace("\"", "")}");
        _sensesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _sensesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 200);
        _sensesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 6);
        _languagesText = new DrasavoTextString($"Languages {json["languages"].ToString().Replace("\"", "")}");
        _languagesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _languagesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 200);
        _languagesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 9);
        // The challenge_rating text, with quotes removed, is used both for display and as the key
        // into CalculateCRXP. For example, "1/4" gives "Challenge 1/4 (50 XP)".
        _challengeText = new DrasavoTextString($"Challenge {json["challenge_rating"].ToString().Replace("\"", "")} ({CalculateCRXP(json["challenge_rating"].ToString().Replace("\"", ""))} XP)");
        _challengeText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _challengeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 200);
        _challengeText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 9);

        // The same rating string feeds CalculateProficiencyBonus, so "1/4" falls to the default
        // "+2" and "10" gives "+4".
        _proficiencyBonusText = new DrasavoTextString($"Proficiency Bonus {CalculateProficiencyBonus(json["challenge_rating"].ToString().Replace("\"", ""))}");
        _proficiencyBonusText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        _proficiencyBonusText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 200);
        _proficiencyBonusText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 17);

        // A missing or null array leaves the list empty rather than holding a placeholder entry.
        _abilities = new List<DrasavoTextString>();
        if (json["special_abilities"] != null)
        {
            for (int i = 0; i < json["special_abilities"].Count; i++)
            {
                // ". " is appended to the name before its length is taken, so bold and italic
                // cover the name, the period and the space. "Keen Smell" becomes "Keen Smell. "
                // and is tagged from 0 to 12.
                string name = json["special_abilities"][i]["name"].ToString().Replace("\"", "").Trim()+". ";
                string desc = json["special_abilities"][i]["desc"].ToString().Replace("\"", "").Trim();
                DrasavoTextString abilityTextString = new DrasavoTextString($"{name}{desc}");
                abilityTextString.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
                abilityTextString.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 500);
                abilityTextString.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, name.Length);
                abilityTextString.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, 0, name.Length);
                _abilities.Add(abilityTextString);
            }
        }
        // Actions follow the same name-and-description pattern as abilities, plus italic spans for
        // attack wording found in the description.
        _actions = new List<DrasavoTextString>();
        if (json["actions"] != null)
        {
            for (int i = 0; i < json["actions"].Count; i++)
            {
                string name = json["actions"][i]["name"].ToString().Replace("\"", "").Trim() + ". ";
                string desc = json["actions"][i]["desc"].ToString().Replace("\"", "").Trim();
                DrasavoTextString action = new DrasavoTextString($"{name}{desc}");
                action.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
                // The colour range runs one position past the combined length of name and
                // description.
                action.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, name.Length + desc.Length + 1);
                action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, name.Length);
                action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, 0, name.Length);

                // When the description contains "Attack:", italic runs from the start of the
                // description to its first colon, offset by the name length. With name "Bite. " (6
                // characters) and description "Melee Weapon Attack: +4 to hit", IndexOf(':') is
                // 19, so italic covers positions 6 to 25, the words "Melee Weapon Attack".
                if (desc.IndexOf("Attack:") != -1)
                {
                    action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, name.Length, name.Length + desc.IndexOf(':'));
                }
                if (desc.IndexOf("Hit:") != -1)
                {
                    // "Hit:" is 4 characters, so its first occurrence in the description gets
                    // italic, offset by the name length.
                    action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, name.Length + desc.IndexOf("Hit:"), name.Length + desc.IndexOf("Hit:") + 4);
                }

                _actions.Add(action);
            }
        }

        // Reactions give their names bold and italic, like abilities and actions.
        _reactions = new List<DrasavoTextString>();
        if (json["reactions"] != null)
        {
            for (int i = 0; i < json["reactions"].Count; i++)
            {
                string name = json["reactions"][i]["name"].ToString().Replace("\"", "").Trim() + ". ";
                string desc = json["reactions"][i]["desc"].ToString().Replace("\"", "").Trim();
                DrasavoTextString reaction = new DrasavoTextString($"{name}{desc}");
                reaction.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
                reaction.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, name.Length + desc.Length + 1);
                reaction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, name.Length);
                reaction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, 0, name.Length);
                _reactions.Add(reaction);
            }
        }

        // Legendary action names get bold only, with no italic span.
        _legendaryActions = new List<DrasavoTextString>();
        if (json["legendary_actions"] != null)
        {
            for (int i = 0; i < json["legendary_actions"].Count; i++)
            {
                string name = json["legendary_actions"][i]["name"].ToString().Replace("\"", "").Trim() + ". ";
                string desc = json["legendary_actions"][i]["desc"].ToString().Replace("\"", "").Trim();
                DrasavoTextString legendaryAction = new DrasavoTextString($"{name}{desc}");
                legendaryAction.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
                legendaryAction.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, name.Length + desc.Length + 1);
                legendaryAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, name.Length);
                _legendaryActions.Add(legendaryAction);
            }
        }
    }


    /// <summary>
    /// Computes the modifier with integer division: 15 gives 7 - 5 = 2, shown "(+2)"; 9 gives 4 - 5
    /// = -1, shown "(-1)". Only values above zero get a "+"; negative values carry their own "-",
    /// and 10 or 11 give "(0)", without the sign the placeholders use.
    /// </summary>
    private string CalculateStatBonus(int val)
    {
        int bonus = (val / 2) - 5;
        if (bonus > 0)
            return $"(+{bonus})";
        else
            return $"({bonus})";
    }

    /// <summary>
    /// Maps a challenge-rating string to an experience total written with thousands separators.
    /// Matching is exact string comparison, so "1/4" matches but "0.25" or " 1" do not. Anything
    /// unmatched returns "200", the same as "1".
    /// </summary>
    private string CalculateCRXP(string val)
    {
        switch (val)
        {
            case "0":
                return "10";
            case "1/8":
                return "25";
            case "1/4":
                return "50";
            case "1/2":
                return "100";
            case "1":
                return "200";
            case "2":
                return "450";
            case "3":
                return "700";
            case "4":
                return "1,100";
            case "5":
                return "1,800";
            case "6":
                return "2,300";
            case "7":
                return "2,900";
            case "8":
                return "3,900";
            case "9":
                return "5,000";
            case "10":
                return "5,900";
            case "11":
                return "7,200";
            case "12":
                return "8,400";
            case "13":
                return "10,000";
            case "14":
                return "11,500";
            case "15":
                return "13,500";
            case "16":
                return "15,000";
            case "17":
                return "18,000";
            case "18":
                return "20,000";
            case "19":
                return "22,000";
            case "20":
                return "25,000";
            case "21":
                return "33,000";
            case "22":
                return "41,000";
            case "23":
                return "50,000";
            case "24":
                return "62,000";
            case "25":
                return "75,000";
            case "26":
                return "90,000";
            case "27":
                return "105,000";
            case "28":
                return "120,000";
            case "29":
                return "135,000";
            case "30":
                return "155,000";
            default:
                return "200";
        }
    }

    /// <summary>
    /// Anything not listed returns "+2", which covers "0" to "4", the fractional ratings and
    /// unrecognised strings. From "5" upward each run of four ratings adds one, ending at "+9" for
    /// "29" and "30".
    /// </summary>
    private string CalculateProficiencyBonus(string val)
    {
        switch (val)
        {
            case "5":
            case "6":
            case "7":
            case "8":
                return "+3";
            case "9":
            case "10":
            case "11":
            case "12":
                return "+4";
            case "13":
            case "14":
            case "15":
            case "16":
                return "+5";
            case "17":
            case "18":
            case "19":
            case "20":
                return "+6";
            case "21":
            case "22":
            case "23":
            case "24":
                return "+7";
            case "25":
            case "26":
            case "27":
            case "28":
                return "+8";
            case "29":
            case "30":
                return "+9";
            default:
                return "+2";
        }
    }

    /// <summary>
    /// These properties return the stored objects themselves, so callers edit the block in place.
    /// After CopyDataFromJSON they return the newly built objects.
    /// </summary>
    public DrasavoTextString NameField { get { return _nameText; } }
    public DrasavoTextString TypeField { get { return _typeText; } }

    public DrasavoTextString ArmorClassField { get { return _armorClassText; } }
    public DrasavoTextString HitPointsField { get { return _hitPointsText; } }
    public DrasavoNoteFieldStat TrackedHitPointsField { get { return _trackedHitPoints; } }
    /// <summary>
    /// Returns an empty string when no tracker exists; otherwise returns the tracker's current
    /// value, which is already a string.
    /// </summary>
    public string HitPointsCurrent { get { if (_trackedHitPoints == null) { return ""; } return _trackedHitPoints.CurrentValue; } }
    /// <summary>
    /// Converts the number to a string before storing it. There is no null check, so this relies on
    /// the tracker being assigned, which both constructors, CopyDataFromJSON and the OnDeserialized
    /// callback do.
    /// </summary>
    public void SetHitPointsCurrent(int val) { _trackedHitPoints.SetCurrentValue(val.ToString()); }
    public string HitPointsMax { get { if (_trackedHitPoints == null) { return ""; } return _trackedHitPoints.MaxValue; } }
    /// <summary>
    /// Changes only the maximum; the current value is left as it was, and no update event is
    /// raised.
    /// </summary>
    public void SetHitPointsMax(int val) { _trackedHitPoints.SetMaxValue(val.ToString()); }
    public DrasavoTextString SpeedField { get { return _speedText; } }

    public DrasavoTextString SavingThrowsField { get { return _savingThrowsText; } }
    /// <summary>
    /// Flag setters change only the flag. They neither touch the paired text nor raise
    /// OnUpdateRequired.
    /// </summary>
    public void SetSavingThrowsFieldActive(bool val) { _savingThrowsFieldActive = val; }
    public bool SavingThrowsFieldActive { get { return _savingThrowsFieldActive; } }
    public DrasavoTextString SkillsField { get { return _skillsText; } }

    public DrasavoTextString DamageResistancesField { get { return _damageResistancesText; } }
    public void SetDamageResistancesFieldActive(bool val) { _damageResistanceFieldActive = val; }
    public bool DamageResistancesFieldActive { get { return _damageResistanceFieldActive; } }

    public DrasavoTextString DamageVulnerabilitiesField { get { return _damageVulnerabilitiesText; } }
    public void SetDamageVulnerabilitiesFieldActive(bool val) { _damageVulnerabilitiesFieldActive = val; }
    public bool DamageVulnerabilitiesFieldActive { get { return _damageVulnerabilitiesFieldActive; } }

    public DrasavoTextString DamageImmunitiesField { get { return _damageImmunitiesText; } }
    public void SetDamageImmunitiesFieldActive(bool val) { _damageImmunitiesFieldActive = val; }
    public bool DamageImmunitiesFieldActive { get { return _damageImmunitiesFieldActive; } }

    public DrasavoTextString ConditionImmunitiesField { get { return _conditionImmunitiesText; } }
    public void SetConditionImmunitiesFieldActive(bool val) { _conditionImmunitiesFieldActive = val; }
    public bool ConditionImmunitiesFieldActive { get { return _conditionImmunitiesFieldActive; } }

    public DrasavoTextString SensesField { get { return _sensesText; } }
    public DrasavoTextString LanguagesField { get { return _languagesText; } }
    public DrasavoTextString ChallengeField { get { return _challengeText; } }
    public DrasavoTextString ProficiencyBonusField { get { return _proficiencyBonusText; } }

    /// <summary>
    /// These return the live lists, so adding or removing through them changes this block directly.
    /// LegendaryAbilities exposes _legendaryActions.
    /// </summary>
    public List<DrasavoTextString> Actions { get { return _actions; } }
    public List<DrasavoTextString> Abilities { get { return _abilities; } }
    public List<DrasavoTextString> Reactions { get { return _reactions; } }
    public List<DrasavoTextString> LegendaryAbilities { get { return _legendaryActions; } }

    public DrasavoTextString StrField { get { return _strValNew; } }
    public DrasavoTextString DexField { get { return _dexValNew; } }
    public DrasavoTextString ConField { get { return _conValNew; } }
    public DrasavoTextString IntField { get { return _intValNew; } }
    public DrasavoTextString WisField { get { return _wisValNew; } }
    public DrasavoTextString ChaField { get { return _chaValNew; } }

    /// <summary>
    /// Appends the same placeholder ability the parameterless constructor creates. It does not
    /// raise OnUpdateRequired.
    /// </summary>
    public void CreateNewAbilityField()
    {
        DrasavoTextString abilityTextString = new DrasavoTextString("Ability. Ability description");
        abilityTextString.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
        abilityTextString.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 50);
        abilityTextString.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 8);

        _abilities.Add(abilityTextString);
    }
    /// <summary>
    /// Appends the placeholder attack, whose bold and italic spans are positioned for that fixed
    /// text.
    /// </summary>
    public void CreateNewActionField()
    {
        DrasavoTextString action = new DrasavoTextString("Attack. Attack type: +0. Hit: 4 (3d1 + 1)");
        action.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
        action.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 50);
        action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 7);
        action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, 8, 20);
        action.SetTagAtPosition(DrasavoTextCharacter.FontSettings.ITALICS, 25, 29);
        _actions.Add(action);
    }
    public void CreateNewReactionField()
    {
        DrasavoTextString reaction = new DrasavoTextString("Reaction. Reaction description");
        reaction.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
        reaction.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 50);
        reaction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 9);
        _reactions.Add(reaction);
    }
    /// <summary>
    /// Appends a placeholder legendary action with "Legendary Action." in bold.
    /// </summary>
    public void CreateNewLegendaryActionField()
    {
        DrasavoTextString legendaryAction = new DrasavoTextString("Legendary Action. Ability description");
        legendaryAction.SetFont(NoteDefaultValues._textDefaults["5eBlack"].Font);
        legendaryAction.SetColourAtPosition(NoteDefaultValues._textDefaults["5eBlack"].Color, 0, 50);
        legendaryAction.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 17);
        _legendaryActions.Add(legendaryAction);
    }

    /// <summary>
    /// Raises OnUpdateRequired when at least one handler is subscribed; with none it does nothing.
    /// ChangeLink calls it after any link changes.
    /// </summary>
    public void UpdateRequired()
    {
        if (OnUpdateRequired != null) { OnUpdateRequired(); }
    }

    public override void ChangeLink(string oldLink, string newLink)
    {
        bool changed = false;
        // ChangeLink is called first on every part, so each part is processed, and `changed`
        // records whether any of them returned true.
        changed = _nameText.ChangeLink(oldLink, newLink) || changed;
        changed = _typeText.ChangeLink(oldLink, newLink) || changed;

        changed = _armorClassText.ChangeLink(oldLink, newLink) || changed;
        changed = _hitPointsText.ChangeLink(oldLink, newLink) || changed;
        changed = _speedText.ChangeLink(oldLink, newLink) || changed;

        changed = _strValNew.ChangeLink(oldLink, newLink) || changed;
        changed = _dexValNew.ChangeLink(oldLink, newLink) || changed;
        changed = _conValNew.ChangeLink(oldLink, newLink) || changed;
        changed = _intValNew.ChangeLink(oldLink, newLink) || changed;
        changed = _wisValNew.ChangeLink(oldLink, newLink) || changed;
        changed = _chaValNew.ChangeLink(oldLink, newLink) || changed;

        changed = _savingThrowsText.ChangeLink(oldLink, newLink) || changed;
        changed = _skillsText.ChangeLink(oldLink, newLink) || changed;
        changed = _damageResistancesText.ChangeLink(oldLink, newLink) || changed;
        changed = _damageVulnerabilitiesText.ChangeLink(oldLink, newLink) || changed;
        changed = _damageImmunitiesText.ChangeLink(oldLink, newLink) || changed;
        changed = _conditionImmunitiesText.ChangeLink(oldLink, newLink) || changed;
        changed = _sensesText.ChangeLink(oldLink, newLink) || changed;
        changed = _languagesText.ChangeLink(oldLink, newLink) || changed;
        changed = _challengeText.ChangeLink(oldLink, newLink) || changed;
        changed = _proficiencyBonusText.ChangeLink(oldLink, newLink) || changed;

        foreach (DrasavoTextString ts in _abilities)
        {
            changed = ts.ChangeLink(oldLink, newLink) || changed;
        }
        foreach (DrasavoTextString ts in _actions)
        {
            changed = ts.ChangeLink(oldLink, newLink) || changed;
        }
        foreach (DrasavoTextString ts in _reactions)
        {
            changed = ts.ChangeLink(oldLink, newLink) || changed;
        }
        foreach (DrasavoTextString ts in _legendaryActions)
        {
            changed = ts.ChangeLink(oldLink, newLink) || changed;
        }

        // The log line and the single UpdateRequired call happen only when at least one part
        // reported a change. A rename that touches several parts still raises the event once.
        if (changed)
        {
            Debug.Log("Link changed! Updating field");
            UpdateRequired();
        }
    }

    /// <summary>
    /// Concatenates links from the text parts in a fixed order, then from each list entry in list
    /// order. Duplicates are kept, so a link used in two parts appears twice, and empty lists add
    /// nothing.
    /// </summary>
    public override List<string> AllLinks()
    {
        List<string> returnList = new List<string>();

        returnList.AddRange(_nameText.AllLinks());
        returnList.AddRange(_typeText.AllLinks());

        returnList.AddRange(_armorClassText.AllLinks());
        returnList.AddRange(_hitPointsText.AllLinks());
        returnList.AddRange(_speedText.AllLinks());

        returnList.AddRange(_strValNew.AllLinks());
        returnList.AddRange(_dexValNew.AllLinks());
        returnList.AddRange(_conValNew.AllLinks());
        returnList.AddRange(_intValNew.AllLinks());
        returnList.AddRange(_wisValNew.AllLinks());
        returnList.AddRange(_chaValNew.AllLinks());

        returnList.AddRange(_savingThrowsText.AllLinks());
        returnList.AddRange(_skillsText.AllLinks());
        returnList.AddRange(_damageResistancesText.AllLinks());
        returnList.AddRange(_damageImmunitiesText.AllLinks());
        returnList.AddRange(_conditionImmunitiesText.AllLinks());
        returnList.AddRange(_sensesText.AllLinks());
        returnList.AddRange(_languagesText.AllLinks());
        returnList.AddRange(_challengeText.AllLinks());
        returnList.AddRange(_proficiencyBonusText.AllLinks());

        foreach (DrasavoTextString ts in _abilities)
        {
            returnList.AddRange(ts.AllLinks());
        }
        foreach (DrasavoTextString ts in _actions)
        {
            returnList.AddRange(ts.AllLinks());
        }
        foreach (DrasavoTextString ts in _reactions)
        {
            returnList.AddRange(ts.AllLinks());
        }
        foreach (DrasavoTextString ts in _legendaryActions)
        {
            returnList.AddRange(ts.AllLinks());
        }

        return returnList;
    }

    public void UpdateLinkColours()
    {
        
    }

    /// <summary>
    /// Runs before the formatter reads the stream, so these defaults survive only for fields the
    /// stream does not contain; any stored value overwrites them. The vulnerabilities line defaults
    /// to inactive, as in the constructor.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    private void FixStatIssue(System.Runtime.Serialization.StreamingContext context)
    {
        // The strength string is given the font "5eText" by name, while the other five use the
        // "5eRed" default font.
        this._strValNew = new DrasavoTextString("10 (+0)");
        this._strValNew.SetFont("5eText");
        this._strValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        this._dexValNew = new DrasavoTextString("10 (+0)");
        this._dexValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        this._dexValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        this._conValNew = new DrasavoTextString("10 (+0)");
        this._conValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        this._conValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        this._intValNew = new DrasavoTextString("10 (+0)");
        this._intValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        this._intValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        this._chaValNew = new DrasavoTextString("10 (+0)");
        this._chaValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        this._chaValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        this._wisValNew = new DrasavoTextString("10 (+0)");
        this._wisValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        this._wisValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);

        this._damageVulnerabilitiesText = new DrasavoTextString("Damage Vulnerabilities fire");
        this._damageVulnerabilitiesText.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
        this._damageVulnerabilitiesText.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        this._damageVulnerabilitiesText.SetTagAtPosition(DrasavoTextCharacter.FontSettings.BOLD, 0, 22);
        this._damageVulnerabilitiesFieldActive = false;
    }

    /// <summary>
    /// Runs after all stored fields are read, patching what is still missing.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    private void FixStatIssue2(System.Runtime.Serialization.StreamingContext context)
    {
        try
        {
            // Reading Font is a probe: if _strValNew is null or the read throws, the catch
            // rebuilds all six score strings as "10 (+0)". A score string that was read correctly
            // keeps all six as stored.
            string font = this._strValNew.Font;
        }
        catch
        {
            this._strValNew = new DrasavoTextString("10 (+0)");
            this._strValNew.SetFont("5eText");
            this._strValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
            this._dexValNew = new DrasavoTextString("10 (+0)");
            this._dexValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
            this._dexValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
            this._conValNew = new DrasavoTextString("10 (+0)");
            this._conValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
            this._conValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
            this._intValNew = new DrasavoTextString("10 (+0)");
            this._intValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
            this._intValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
            this._chaValNew = new DrasavoTextString("10 (+0)");
            this._chaValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
            this._chaValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
            this._wisValNew = new DrasavoTextString("10 (+0)");
            this._wisValNew.SetFont(NoteDefaultValues._textDefaults["5eRed"].Font);
            this._wisValNew.SetColourAtPosition(NoteDefaultValues._textDefaults["5eRed"].Color, 0, 50);
        }

        // A null tracker is replaced with an empty MinMax stat that has no maximum or current
        // value, unlike the constructors, which set both to 10.
        if (this._trackedHitPoints == null)
        {
            this._trackedHitPoints = new DrasavoNoteFieldStat("", DrasavoNoteFieldStat.StatFieldType.MinMax);
        }
    }
}
