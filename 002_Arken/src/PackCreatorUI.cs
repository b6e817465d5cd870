/*
 * Represents one creator's row in the content pack list: a toggle that expands a nest of pack
 * buttons below it, plus install-all and update-all buttons. Initialize names the row, subscribes
 * to update-queue events and sets which bulk buttons show. Select creates or destroys the nest and
 * starts CreatePacks, which adds pack buttons one per frame from a source chosen by creator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PackCreatorUI : MonoBehaviour{
    string myCreator;
    GameObject nest;

    public DrasavoTextImageButton myButton;
    public Transform openArrow;

    public GameObject installAllPacksBtn;
    public GameObject updateAllPacksBtn;

    /// <summary>
    /// Identifiers already given a button in the current nest, so a pack isn't added twice. The
    /// list is reset each time the nest is created or destroyed.
    /// </summary>
    List<string> createdPacks;

    public void Initialize(string creator){
        myCreator = creator;

        createdPacks = new List<string>();

        myButton.Text = myCreator;
        // The arrow at 90 degrees means collapsed and at 0 means expanded; Select flips between
        // them.
        openArrow.transform.localEulerAngles = new Vector3(0, 0, 90);

        // The "Quavobex" row starts expanded.
        if(myCreator == "Quavobex"){
            Select();
        }
        CheckUpdateButtons();

        UpdateManager.OnSoftwareUpdateQueued += CheckUpdateButtons;
        UpdateManager.OnSoftwareUpdateAvailable += CheckUpdateButtons;
    }

    private void OnDestroy() {
        UpdateManager.OnSoftwareUpdateQueued -= CheckUpdateButtons;
        UpdateManager.OnSoftwareUpdateAvailable -= CheckUpdateButtons;
    }

    /// <summary>
    /// Adapter for the two-argument events; it ignores both strings and rechecks.
    /// </summary>
    void CheckUpdateButtons(string s1, string s2){
        CheckUpdateButtons();
    }

    /// <summary>
    /// Install shows when any authenticated pack by this creator is neither installed nor in
    /// installQueue. Update shows when any authenticated pack has an update not already in
    /// softwareQueue. Each loop stops at its first hit.
    /// </summary>
    void CheckUpdateButtons(){
        bool showInstall = false;
        foreach (PackInfo pack in PackInfoManager.instance.GetAllPacksForCreator((myCreator)))
        {
            if (!PackAuthManager.PackAuthenticated(pack.Identifier)) continue;

            if (InstallLocationManager.PackInstalled(pack.Identifier, pack.Name))
            {

            }
            else{
                if(UpdateManager.installQueue.Contains(pack.Identifier)){
                    
                }
                else{
                    showInstall = true;
                    break;
                }
            }
        }


        bool showUpdate = false;
        foreach (PackInfo pack in PackInfoManager.instance.GetAllPacksForCreator((myCreator)))
        {
            if (!PackAuthManager.PackAuthenticated(pack.Identifier)) continue;

            if (UpdateManager.UpdateAvailable(pack.Identifier)){
                if (UpdateManager.softwareQueue.Contains(pack.Identifier))                {
                    
                }
                else
                {
                    showUpdate = true;
                    break;
                }
            }
        }

		installAllPacksBtn.SetActive(showInstall);
		updateAllPacksBtn.SetActive(showUpdate);
    }

    public void Select(){
        // No nest means collapsed, so the nest is created as the next sibling and sits directly
        // under this row.
        if (nest == null)
        {
            createdPacks = new List<string>();

            nest = Instantiate(GameObjectReference.instance.contentPackNest, transform.parent);
            nest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            StopAllCoroutines();
            StartCoroutine(CreatePacks());

            UIUtilities.RefreshLayout(nest.transform as RectTransform);
            UIUtilities.RefreshLayout(transform.parent as RectTransform);

            openArrow.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        else{
            createdPacks = new List<string>();

            // Any running CreatePacks is stopped right after, since it would otherwise keep
            // instantiating into the destroyed nest.
            DestroyImmediate(nest);
            nest = null;
            StopAllCoroutines();
            UIUtilities.RefreshLayout(transform.parent as RectTransform);
            openArrow.transform.localEulerAngles = new Vector3(0, 0, 90);
        }
    }

    /// <summary>
    /// Picks its source by creator: the hard-coded creator walks all packs, the community entry
    /// walks the custom-pack dictionary, and any other creator walks its allowed product
    /// identifiers.
    /// </summary>
    IEnumerator CreatePacks(){
        if(myCreator == "Quavobex"){
            // Belveto is always added first and recorded, so the loop below skips it.
            CreatePackObject(new PackInfo("Belveto", "Quavobex", "Belveto", false));
            createdPacks.Add("Belveto");

            // OrderByDescending on a bool puts authenticated packs first, and ThenBy sorts each
            // half by name.
            foreach (PackInfo pack in PackInfoManager.instance.allPacks.OrderByDescending(x => PackAuthManager.PackAuthenticated(x.Identifier)).ThenBy(x => x.Name))
            {
                //Hide Unreleased packs
                if(string.IsNullOrEmpty(pack.StoreURL) && !PackAuthManager.PackAuthenticated(pack.Identifier)){
                    continue;
                }
                if (pack.Creator == myCreator && !createdPacks.Contains(pack.Identifier))
                {
                    // Yielding before each button spreads instantiation over frames, one pack per
                    // frame.
                    yield return null;
                    CreatePackObject(pack);
                    createdPacks.Add(pack.Identifier);
                }
            }
        } 
        else if (myCreator == "Community Packs"){
            // Creators come in the dictionary's key order, only packs within each creator are
            // sorted by name, and null entries are skipped.
            foreach (string creator in ContentPackPanel.instance.customPacksOrderedByCreator.Keys)
            {
                foreach (PackInfo pack in ContentPackPanel.instance.customPacksOrderedByCreator[creator].OrderBy(x => x.Name))
                {
                    if (pack == null) continue;

                    yield return null;

                    CreatePackObject(pack);
                }
            }
        }
        else{
			// Identifiers are sorted as strings. An identifier with no PackInfo, or one belonging
			// to another creator, is skipped.
			foreach (string packID in PackAuthManager.GetAllowedProducts().OrderBy(x => x))
			{
				PackInfo pack = PackInfoManager.instance.GetPackForIdentifier(packID);

                if((pack != null) && (pack.Creator == myCreator) && !createdPacks.Contains(packID)){
                    yield return null;

                    CreatePackObject(pack);
                    createdPacks.Add(packID);
                }
			}
        }
        // Runs once all buttons exist, so the nest's layout reflects the full list.
        UIUtilities.RefreshLayout(nest.transform as RectTransform);
    }

    void CreatePackObject(PackInfo pack){
        GameObject newPack = Instantiate(GameObjectReference.instance.contentPackBtn, nest.transform);
        newPack.GetComponent<PackUI>().Initialize(pack);
    }

    /// <summary>
    /// Queues every authenticated, uninstalled pack by this creator; unlike CheckUpdateButtons, it
    /// doesn't look at installQueue first.
    /// </summary>
    public void InstallAllFromCreator()
    {
        foreach (PackInfo pack in PackInfoManager.instance.GetAllPacksForCreator((myCreator)))
        {
            if (!PackAuthManager.PackAuthenticated(pack.Identifier)) continue;

            if (InstallLocationManager.PackInstalled(pack.Identifier, pack.Name))
            {

            }
            else
            {
                UpdateManager.AddSoftwareToInstall(pack.Identifier);
            }
        }
    }

    /// <summary>
    /// Queues each authenticated pack that has an available update through AddSoftware, the same
    /// call Repair uses.
    /// </summary>
    public void UpdateAllFromCreator()
    {
        foreach (PackInfo pack in PackInfoManager.instance.GetAllPacksForCreator((myCreator)))
        {
            if (!PackAuthManager.PackAuthenticated(pack.Identifier)) continue;

            if (UpdateManager.UpdateAvailable(pack.Identifier))
            {
                UpdateManager.AddSoftware(pack.Identifier);
            }
        }
    }
}
