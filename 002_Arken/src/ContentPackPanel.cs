/*
 * Builds the list of pack creator buttons in the store panel and shows or hides the install-all
 * and update-all buttons. Pack data comes from PackInfoManager events and from the allowed product
 * identifiers. Both are grouped by creator and sorted, and each change restarts a coroutine that
 * clears the holder and re-creates the buttons across frames. The official and custom dictionaries
 * and creator lists are shared state: the ordering methods replace them and the coroutine reads
 * them. Start must run before OnEnable can rebuild, since the lists stay null until then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ContentPackPanel : MonoBehaviour
{
    private Dictionary<string, List<PackInfo>> officialPacksOrderedByCreator = new Dictionary<string, List<PackInfo>>();
    public Dictionary<string, List<PackInfo>> customPacksOrderedByCreator = new Dictionary<string, List<PackInfo>>();

    /// <summary>
    /// Set in Awake, so the last panel to wake is the one other code reaches.
    /// </summary>
    public static ContentPackPanel instance;

    public Transform holder;

    private List<string> officialCreators;
    private List<string> customCreators;
    private List<string> minimisedCreators;
    private string selectedCreator;

    public GameObject installAllBtn;
    public GameObject updateAllBtn;

    private void Awake() {
        instance = this;
    }

    private void Start() {
        officialCreators = new List<string>();
        customCreators = new List<string>();
        minimisedCreators = new List<string>();
        officialPacksOrderedByCreator = new Dictionary<string, List<PackInfo>>();
        customPacksOrderedByCreator = new Dictionary<string, List<PackInfo>>();

        // Handlers are subscribed before GetAllCustomPacks is called, so a reply raised during
        // that call still reaches this panel.
        PackInfoManager.OnCustomPackInfoReturned += CreateCustomPackList;
        PackInfoManager.OnPackInfoReturned += CreatePackListFromPackInfo;
        PackInfoManager.OnCustomPackAdded += CustomPackAdded;

        if(PackInfoManager.instance != null) {
            PackInfoManager.instance.GetAllCustomPacks();
        }
        // The official list is built from the products the user is allowed, not from every known
        // pack.
        CreatePackList(PackAuthManager.GetAllowedProducts());
        CheckUpdateButtons();
    }

    private void OnEnable() {
        // Unity calls OnEnable before Start, so on the first enable the lists are still null and
        // Start does the build; later re-enables rebuild here.
        if(officialCreators != null) {
            CreatePackList(PackAuthManager.GetAllowedProducts());
            CheckUpdateButtons();
        }
    }

    /// <summary>
    /// Shows install-all when at least one authenticated pack is neither installed nor in the
    /// install queue. Shows update-all when at least one authenticated pack has an update and is
    /// not in the software queue. Each scan stops at its first match.
    /// </summary>
    private void CheckUpdateButtons() {
        //Check if install all button should be shown
        bool installAll = false;
        foreach(PackInfo packInfo in PackInfoManager.instance.allPacks) {
            if(PackAuthManager.PackAuthenticated(packInfo.Identifier) && !InstallLocationManager.PackInstalled(packInfo.Identifier, packInfo.Name) && !UpdateManager.installQueue.Contains(packInfo.Identifier)) {
                installAll = true;
                break;
            }
        }

        //Check if update all button should be shown
        bool updateAll = false;
        foreach(PackInfo packInfo in PackInfoManager.instance.allPacks) {
            if(PackAuthManager.PackAuthenticated(packInfo.Identifier) && UpdateManager.UpdateAvailable(packInfo.Identifier) && !UpdateManager.softwareQueue.Contains(packInfo.Identifier)) {
                updateAll = true;
                break;
            }
        }

        installAllBtn.SetActive(installAll);
        updateAllBtn.SetActive(updateAll);
    }

    /// <summary>
    /// Groups packs by Creator, then sorts the creator names and each creator's packs by Name; e.g.
    /// packs (Zed, b), (Amy, a), (Zed, a) give creators [Amy, Zed] and Zed's list [a, b].
    /// </summary>
    private void OrderOfficialPacks(PackInfo[] packs) {
        officialPacksOrderedByCreator = new Dictionary<string, List<PackInfo>>();
        for(int i = 0; i < packs.Length; i++) {
            if(!officialPacksOrderedByCreator.ContainsKey(packs[i].Creator)) {
                officialPacksOrderedByCreator.Add(packs[i].Creator, new List<PackInfo>());
            }
            officialPacksOrderedByCreator[packs[i].Creator].Add(packs[i]);
        }

        officialCreators = new List<string>(officialPacksOrderedByCreator.Keys);
        officialCreators.Sort();

        // The pinned creator always gets a dictionary entry, even with no packs; it is appended
        // after the sort, so it sits last in officialCreators unless it already had packs.
        if(!officialCreators.Contains("Quavobex")) {
            officialCreators.Add("Quavobex");
            officialPacksOrderedByCreator.Add("Quavobex", new List<PackInfo>());
        }

        foreach(string creator in officialCreators) {
            officialPacksOrderedByCreator[creator].Sort((a, b) => a.Name.CompareTo(b.Name));
        }

        Debug.Log("Number of packs: " + officialCreators.Count + " -- " + officialPacksOrderedByCreator.Count);
    }

    /// <summary>
    /// Uses the same grouping and sorting as the official path but adds no pinned creator, and it
    /// starts a UI rebuild itself.
    /// </summary>
    private void OrderCustomPacks(PackInfo[] packs) {
        customPacksOrderedByCreator = new Dictionary<string, List<PackInfo>>();
        for(int i = 0; i < packs.Length; i++) {
            if(!customPacksOrderedByCreator.ContainsKey(packs[i].Creator)) {
                customPacksOrderedByCreator.Add(packs[i].Creator, new List<PackInfo>());
            }
            customPacksOrderedByCreator[packs[i].Creator].Add(packs[i]);
        }

        customCreators = new List<string>(customPacksOrderedByCreator.Keys);
        customCreators.Sort();

        foreach(string creator in customCreators) {
            customPacksOrderedByCreator[creator].Sort((a, b) => a.Name.CompareTo(b.Name));
        }


        CreatePackListUI();
    }

    private void CreatePackListFromPackInfo(PackInfo[] packs) {
        OrderOfficialPacks(packs);

        CreatePackListUI();
    }

    private void CreatePackList(string[] packIdentifiers) {
        List<PackInfo> packs = new List<PackInfo>();
        foreach(string packIdentifier in packIdentifiers) {
            PackInfo pack = PackInfoManager.instance.GetPackForIdentifier(packIdentifier);

            if(pack != null) {
                packs.Add(pack);
            }
        }

        OrderOfficialPacks(packs.ToArray());

        CreatePackListUI();
    }

    /// <summary>
    /// StartCoroutine cannot run on an inactive object, so rebuilds while hidden are skipped and
    /// OnEnable catches up. StopAllCoroutines drops any half-finished build so that two builds
    /// never add buttons at once.
    /// </summary>
    private void CreatePackListUI() {
        if(gameObject.activeInHierarchy && gameObject.activeSelf) {
            StopAllCoroutines();
            StartCoroutine(CreatePackListOverTime());
        }
    }

    private IEnumerator CreatePackListOverTime() {
        UIUtilities.ClearButtons(holder);
        // Waits one frame after clearing before adding new buttons.
        yield return null;
        
        //Create Quavobex first
        CreateCreator("Quavobex");

        //Create all other creators
        foreach(string creator in officialCreators) {
            // A creator gets one button only if at least one of its packs is authenticated; the
            // break after the first hit prevents one button per pack.
            foreach(PackInfo pack in officialPacksOrderedByCreator[creator]) {
                if(PackAuthManager.PackAuthenticated(pack.Identifier)) {
                    //Do not duplicate Quavobex creator segment
                    if(creator != "Quavobex") {
                        CreateCreator(creator);
                    }
                    break;
                }
            }

            // Yields once per creator, so a long list is spread over frames.
            yield return null;
        }
        
        // All custom creators share one Community Packs button rather than getting one each.
        if(customCreators.Count > 0) {
            CreateCreator("Community Packs");
        }
    }

    private void CreateCustomPackList(PackInfo[] packs) {
        OrderCustomPacks(packs);
    }

    /// <summary>
    /// Regroups from PackInfoManager's community packs instead of an event payload, then restarts
    /// the rebuild.
    /// </summary>
    private void CustomPackAdded() {
        OrderCustomPacks(PackInfoManager.instance.GetCommunityPacks().ToArray());
        CreatePackListUI();
    }

    /// <summary>
    /// Each button is a copy of the shared contentCreatorBtn prefab parented to holder;
    /// PackCreatorUI receives only the creator name.
    /// </summary>
    private void CreateCreator(string creatorName) {
        GameObject btn = Instantiate(GameObjectReference.instance.contentCreatorBtn, holder);
        btn.GetComponent<PackCreatorUI>().Initialize(creatorName);
    }

    public void UpdateAllAvailablePacks() {
        UpdateManager.UpdateAll();

        // The button is hidden at once without a recheck and stays hidden until CheckUpdateButtons
        // runs again on Start or re-enable.
        updateAllBtn.SetActive(false);
    }

    public void InstallAllAvailablePacks() {
        installAllBtn.SetActive(false);

        // The install loop runs through RunCoroutine.instance instead of this component's
        // StartCoroutine, so rebuilds here, which call StopAllCoroutines, do not stop it.
        RunCoroutine.instance.RunNewCoroutine(InstallAllPacksOverTime());
    }

    private IEnumerator InstallAllPacksOverTime() {
        //Create install list
        List<PackInfo> packsToInstall = new List<PackInfo>();

        // Collects every authenticated pack not yet installed; queue membership is not checked in
        // this list.
        foreach(PackInfo packInfo in PackInfoManager.instance.allPacks) {
            if(PackAuthManager.PackAuthenticated(packInfo.Identifier) && !InstallLocationManager.PackInstalled(packInfo.Identifier, packInfo.Name)) {
                packsToInstall.Add(packInfo);
            }
        }

        // The loadbar's total is the pack count and each queued pack advances it by one, e.g. 3
        // packs give three steps before CloseLoadbar; with none it opens and closes at once.
        PromptManager.LoadbarPrompt("Adding packs to install queue...", packsToInstall.Count);

        foreach(PackInfo pack in packsToInstall) {
            UpdateManager.AddSoftwareToInstall(pack.Identifier);

            PromptManager.AdvanceLoadbar(1);
            
            yield return null;
        }

        PromptManager.CloseLoadbar();
    }
}
