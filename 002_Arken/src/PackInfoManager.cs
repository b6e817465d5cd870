/*
 * Finds, sorts and hands out the packs the app knows about. On Awake it scans each subfolder of
 * the packs base path for .rwmeta files and turns every non-official entry into a custom pack in
 * allPacks and in the static communityPacks list, then raises OnCustomPackInfoReturned. After
 * that, each PackAuthManager.OnPacksAuthorized event filters allPacks by the allowed identifiers
 * and raises OnPackInfoReturned. allPacks must already be non-null when Awake runs, because the
 * scan adds to it. The query methods build a new list from allPacks on every call.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Networking;

public class PackInfoManager : MonoBehaviour
{
    public static PackInfoManager instance;

    public List<PackInfo> allPacks;
    public Dictionary<PackInfo, bool> enabledPacks;

    public static event PackInfoArrayEvent OnPackInfoReturned;
    public static event PackInfoArrayEvent OnCustomPackInfoReturned;
    public static event VoidEvent OnCustomPackAdded;

    public static List<PackInfo> communityPacks;

    public void Awake()
    {
        instance = this;
        GetAllCustomPacks();
        PackAuthManager.OnPacksAuthorized += LoadAllAuthorisedPacks;
    }

    public void LoadAllAuthorisedPacks()
    {
        GetAllAuthorisedPacks(PackAuthManager.GetAllowedProducts());
    }

    /// <summary>
    /// Keeps the packs whose Identifier equals one of the authorised strings, ordered by that
    /// string array, and puts packs with the fixed first-party Creator ahead of all others. The
    /// Contains checks drop repeats. Example: authorised ["b","a"], with "a" first-party and "b"
    /// community, gives [a, b].
    /// </summary>
    public void GetAllAuthorisedPacks(string[] authorisedPacks)
    {
        var ASPacks = new List<PackInfo>();
        var communityPacksAuth = new List<PackInfo>();

        foreach (var s in authorisedPacks)
        {
            foreach (var pack in allPacks)
            {
                if (pack.Identifier == s)
                {
                    if (pack.Creator == "Quavobex")
                    {
                        if (!ASPacks.Contains(pack))
                        {
                            ASPacks.Add(pack);
                        }
                    }
                    else if (!communityPacksAuth.Contains(pack))
                    {
                        communityPacksAuth.Add(pack);
                    }
                }
            }
        }

        foreach (var pack in communityPacksAuth)
        {
            if (!ASPacks.Contains(pack))
            {
                ASPacks.Add(pack);
            }
        }

        // The array goes only to current subscribers and is discarded if there are none.
        if (OnPackInfoReturned != null)
        {
            OnPackInfoReturned(ASPacks.ToArray());
        }
    }

    /// <summary>
    /// Uses the same first-party-first ordering as the authorised list, but without filtering or
    /// duplicate checks, so a pack held twice in allPacks is returned twice.
    /// </summary>
    public List<PackInfo> GetAllPacks() {
        var ASPacks = new List<PackInfo>();
        var communityPacksAuth = new List<PackInfo>();
        foreach (var pack in allPacks) {
            if (pack.Creator == "Quavobex") {
                ASPacks.Add(pack);
            } else {
                communityPacksAuth.Add(pack);
            }
        }

        foreach (var pack in communityPacksAuth)
        {
            ASPacks.Add(pack);
        }

        return ASPacks;
    }

    public List<PackInfo> GetAllPacksForCreator(string creator) {
        var packs = new List<PackInfo>();

        foreach (var pack in allPacks) {
            if (pack.Creator == creator) {
                packs.Add(pack);
            }
        }

        return packs;
    }

    /// <summary>
    /// Selects by the Custom flag rather than by Creator, so the result can differ from the
    /// non-first-party group above.
    /// </summary>
    public List<PackInfo> GetCommunityPacks() {
        var packs = new List<PackInfo>();

        foreach (var pack in allPacks) {
            if (pack.Custom) {
                packs.Add(pack);
            }
        }

        return packs;
    }

    /// <summary>
    /// Returns the first pack with a matching Identifier, or null when none matches or allPacks is
    /// unset.
    /// </summary>
    public PackInfo GetPackForIdentifier(string identifier) {
        if (allPacks == null) {
            return null;
        }
        
        foreach (var pack in allPacks)
        {
            if (pack.Identifier == identifier)
            {
                return pack;
            }
        }
        return null;
    }

    /// <summary>
    /// Listeners are notified even when the pack was already present and nothing was added.
    /// </summary>
    public void CustomPackAdded(PackInfo p) {
        if (!allPacks.Contains(p)) allPacks.Add(p);

        if (OnCustomPackAdded != null) {
            OnCustomPackAdded.Invoke();
        }
        
    }

    public void AddPackToAllPacks(PackInfo i) {
        if (!allPacks.Contains(i)) allPacks.Add(i);
    }

    public void GetAllCustomPacks() {
        // Replaced on every scan, while allPacks keeps the entries it already has.
        communityPacks = new List<PackInfo>();

        Debug.Log("Getting all custom packs");
        var packInfoReturnVals = new List<PackInfo>();
        var erroneousPacks = new List<string>();
        foreach (string dir in Directory.GetDirectories(InstallLocationManager.PacksBasePath))
        {
            // The try covers the whole folder, so a failing file marks the folder as erroneous and
            // skips its remaining files. Packs already read from that folder stay registered.
            try {
                foreach (string f in Directory.GetFiles(dir, "*.rwmeta")) {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new ContentFileBinder();

                    FileStream file = new FileStream(f, FileMode.Open);
                    file.Position = 0;
                    var packMeta = (DrasavoPackMeta)bf.Deserialize(file);
                    file.Close();

                    // Official metadata is skipped. The identifier joins Creator and Name, e.g.
                    // "Ann" + "Trees" gives "AnnTrees", and true marks the pack as custom.
                    if (!packMeta.Official) {
                        var pack = new PackInfo(packMeta.Name, packMeta.Creator, packMeta.Creator + packMeta.Name, true, packMeta.Image.GetTexture());
                        packInfoReturnVals.Add(pack);
                        communityPacks.Add(pack);
                        AddPackToAllPacks(pack);
                    }
                }
            } catch (System.Exception e) {
                Debug.Log($"Pack auth error! {e.Message}\n{e.StackTrace}");
                erroneousPacks.Add(Path.GetFileName(dir));
            }
        }

        // Folder names are joined with a trailing comma, e.g. "A,B,", and shown in a single alert.
        if (erroneousPacks.Count != 0) {
            string msg = "";
            foreach (var er in erroneousPacks) {
                msg += $"{er},";
            }
            PromptManager.AlertPrompt($"The following packs contained errors. They may need to be reinstalled:\n{msg}");
        }

        if (OnCustomPackInfoReturned != null)
        {
            OnCustomPackInfoReturned(packInfoReturnVals.ToArray());
        }
    }
}
