/*
 * Keeps two static tables that map an old asset name within a pack to a new name, one for map
 * assets and one for sound effects. AddToChangedNames fills them and the two Get methods read
 * them, all keyed as pack, a pipe, then the old name. The tables are shared by every instance, and
 * Awake records the latest instance and makes sure both tables exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class OfficialRenamedAssets : MonoBehaviour
{
    public static OfficialRenamedAssets instance;

    public TextAsset mapAssets;

    public TextAsset sfxAssets;

    static Dictionary<string, string> _changedMapNames;

    static Dictionary<string, string> _changedSFXNames;

    private void Awake()
    {
        instance = this;

        DictionaryCheck();
    }

    /// <summary>
    /// Creates a table only while it is null, so repeat calls keep existing entries;
    /// AddToChangedNames calls it too, so adds work even before Awake has run.
    /// </summary>
    private static void DictionaryCheck()
    {
        if (_changedMapNames == null)
        {
            _changedMapNames = new Dictionary<string, string>();
        }

        if (_changedSFXNames == null)
        {
            _changedSFXNames = new Dictionary<string, string>();
        }
    }

    class RenamedAsset
    {
        string _pack;
        string _oldName;
        string _newName;

        public RenamedAsset(string pack, string oldName, string newName)
        {
            _pack = pack;
            _oldName = oldName;
            _newName = newName;
        }

        public string Pack
        {
            get { return _pack; }
        }

        public string OldName
        {
            get { return _oldName; }
        }

        public string NewName
        {
            get { return _newName; }
        }

        /// <summary>
        /// The hash joins pack and old name with no separator, so pack "ab" with name "c" hashes
        /// the same as pack "a" with name "bc"; the new name plays no part.
        /// </summary>
        public override int GetHashCode()
        {
            return (_pack + _oldName).GetHashCode();
        }
    }

    public static void AddToChangedNames(string name, string newName, string pack, bool sfx)
    {
        DictionaryCheck();

        if (sfx)
        {
            // A repeat key is ignored, so the first new name added for a pack and name wins.
            if (!_changedSFXNames.ContainsKey(pack + "|" + name))
            {
                _changedSFXNames.Add(pack + "|" + name, newName);
            }
        }
        else
        {
            if (!_changedMapNames.ContainsKey(pack + "|" + name))
            {
                _changedMapNames.Add(pack + "|" + name, newName);
            }
        }
    }

    public static string GetNewMapAssetName(string name, string pack, string creator)
    {
        // Only assets whose creator is exactly "Quavobex" are renamed; any other creator returns
        // null.
        if (creator != "Quavobex")
        {
            return null;
        }

        // This lookup does not create the tables, so Awake or an earlier add must have run first.
        _changedMapNames.TryGetValue(pack + "|" + name, out string returnedString);

        if (returnedString != null)
        {
            return returnedString;
        }

        return null;
    }

    public static string GetNewSFXAssetName(string name, string pack, string creator)
    {
        if (creator != "Quavobex")
        {
            return null;
        }

        if (_changedSFXNames.ContainsKey(pack + "|" + name))
        {
            return _changedSFXNames[pack + "|" + name];
        }

        return null;
    }
}
