/*
 * Builds one creator row in the enabled-packs list. Initialize labels the row, turns its
 * enable-all toggle on if any pack by that creator is enabled, and starts a coroutine that spawns
 * one EnabledPackItem per pack by the creator, one per frame. SetAllPacksEnabledState passes the
 * toggle value to EnableAllPacks or DisableAllPacks. Those enable or disable every library pack
 * whose Creator equals the creator stored by Initialize, so Initialize must run first.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class EnabledPackCreatorBtn : MonoBehaviour
{
    public Transform contentHolder;
    public ArkenCheckbox enableAllPacksToggle;
    public ArkenTextImageButton btn;
    /// <summary>
    /// Set by Initialize. Every pack filter in this class compares against it with plain string
    /// equality.
    /// </summary>
    private string myCreator;
    public void Initialize(string creator)
    {
        myCreator = creator;
        btn.Text = creator;
        if (AtLeastOnePackEnabledForCreator(creator))
        {
            // Setting the value without notify keeps the toggle's listeners from running, so
            // syncing the display does not enable or disable packs. The toggle is only switched on
            // here; when no pack is enabled it keeps whatever state it already had.
            enableAllPacksToggle.SetIsOnWithoutNotify(val: true);
            enableAllPacksToggle.RefreshButton();
        }
        StartCoroutine(CreatePacksOverTime());
    }
    private IEnumerator CreatePacksOverTime()
    {
        foreach (ArkenPackMeta allPacksIncludingDisabled in ArkenLibraryUpgrade.AllPacksIncludingDisabled(true))
        {
            if (!(allPacksIncludingDisabled.Creator != myCreator))
            {
                Instantiate(GameObjectReference.instance.enabledPacksPackButton, contentHolder).GetComponent<EnabledPackItem>().Initialize(allPacksIncludingDisabled);
                yield return null;
            }
        }
        // The parent layout is refreshed, with a one-frame delay, after the last item is spawned
        // so that it takes the new rows into account.
        UIUtilities.RefreshLayoutOneFrameDelay(base.transform.parent as RectTransform);
    }
    private bool AtLeastOnePackEnabledForCreator(string creator)
    {
        foreach (ArkenPackMeta tempAllPacksIncludingDisabled in ArkenLibraryUpgrade.AllPacksIncludingDisabled(false))
        {
            if (tempAllPacksIncludingDisabled.Creator == creator && ArkenLibraryUpgrade.PackEnabled(tempAllPacksIncludingDisabled))
            {
                return true;
            }
        }
        return false;
    }
    public void SetAllPacksEnabledState(bool enabled)
    {
        if (enabled)
        {
            EnableAllPacks();
        }
        else
        {
            DisableAllPacks();
        }
    }
    public void EnableAllPacks()
    {
        try
        {
            // The library's pack sequence is copied into a list before any pack changes, so
            // changes SetPackEnabled makes to the library cannot disturb a loop that is still
            // reading it.
            System.Collections.Generic.List<ArkenPackMeta> list = new System.Collections.Generic.List<ArkenPackMeta>();
            foreach (ArkenPackMeta tempAllPacksIncludingDisabled in ArkenLibraryUpgrade.AllPacksIncludingDisabled(false))
            {
                list.Add(tempAllPacksIncludingDisabled);
            }
            foreach (ArkenPackMeta item in list)
            {
                if (!(item.Creator != myCreator))
                {
                    ArkenLibraryUpgrade.SetPackEnabled(item);
                }
            }
        }
        catch (System.Exception ex)
        {
            // Failures are logged with their message and stack trace and then thrown again to the
            // caller.
            Debug.Log("Enable all packs crash! " + ex.Message);
            Debug.Log("Stack trace: " + ex.StackTrace);
            throw ex;
        }
    }
    public void DisableAllPacks()
    {
        try
        {
            System.Collections.Generic.List<ArkenPackMeta> list = new System.Collections.Generic.List<ArkenPackMeta>();
            foreach (ArkenPackMeta tempAllPacksIncludingDisabled in ArkenLibraryUpgrade.AllPacksIncludingDisabled(false))
            {
                list.Add(tempAllPacksIncludingDisabled);
            }
            foreach (ArkenPackMeta item in list)
            {
                if (!(item.Creator != myCreator))
                {
                    ArkenLibraryUpgrade.SetPackDisabled(item);
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log("Disable all packs crash! " + ex.Message);
            Debug.Log("Stack trace: " + ex.StackTrace);
            throw ex;
        }
    }
}
