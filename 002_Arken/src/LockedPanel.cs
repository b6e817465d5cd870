/*
 * Panel that locks or unlocks whole categories of map content at once. While it is shown it forces
 * the "Locked" overlay to 2 and puts back the earlier value when hidden. ProcessLock and
 * ProcessUnlock share ProcessNewLockState, which calls OverlayManager once per ticked category. A
 * coroutine then shows a status message for 1.5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LockedPanel : MonoBehaviour
{
    public DrasavoCheckbox everythingToggle;
    public DrasavoCheckbox objectToggle;
    public DrasavoCheckbox tileToggle;
    public DrasavoCheckbox lineToggle;
    public DrasavoCheckbox animationToggle;
    public DrasavoCheckbox videoToggle;
    public DrasavoCheckbox barrierToggle;
    public DrasavoCheckbox contentLinkToggle;
    public DrasavoCheckbox terrainLayerToggle;
    public DrasavoCheckbox objectLayerToggle;

    public DrasavoText statusText;

    /// <summary>
    /// Overlay value saved on enable so OnDisable can restore it.
    /// </summary>
    int lockState = 0;

    private void OnEnable()
    {
        lockState = MapOptions.overlayState["Locked"];
        MapOptions.SetOverlaySetting("Locked", 2);
    }

    private void OnDisable()
    {
        MapOptions.SetOverlaySetting("Locked", lockState);
    }

    public void ProcessLock()
    {
        ProcessNewLockState(true);
    }

    public void ProcessUnlock()
    {
        ProcessNewLockState(false);
    }

    /// <summary>
    /// Copies the "everything" value onto all nine category checkboxes so they visibly match it.
    /// </summary>
    public void EverythingToggled(bool val)
    {
        objectToggle.isOn = val;
        tileToggle.isOn = val;
        lineToggle.isOn = val;
        animationToggle.isOn = val;
        videoToggle.isOn = val;
        terrainLayerToggle.isOn = val;
        objectLayerToggle.isOn = val;
        barrierToggle.isOn = val;
        contentLinkToggle.isOn = val;
    }

    /// <summary>
    /// val true locks, false unlocks; success records whether any checkbox was ticked at all.
    /// </summary>
    void ProcessNewLockState(bool val)
    {
        bool success = false;
        // "Everything" takes priority: when it is ticked the category checkboxes are skipped
        // entirely.
        if (everythingToggle.isOn)
        {
            OverlayManager.LockEverything(val);
            success = true;
        }

        if (!success)
        {
            if (objectToggle.isOn)
            {
                OverlayManager.LockAllObjects(val);
                success = true;
            }

            if (tileToggle.isOn)
            {
                OverlayManager.LockAllTiles(val);
                success = true;
            }

            if (lineToggle.isOn)
            {
                OverlayManager.LockAllRepeatables(val);
                success = true;
            }

            if (animationToggle.isOn)
            {
                OverlayManager.LockAllAnimations(val);
                success = true;
            }

            if (videoToggle.isOn)
            {
                OverlayManager.LockAllVideo(val);
                success = true;
            }

            if(contentLinkToggle.isOn)
            {
                OverlayManager.LockAllVideo(val);
                success = true;
            }

            if(terrainLayerToggle.isOn)
            {
                OverlayManager.LockAllTerrainLayer(val);
                success = true;
            }

            if(objectLayerToggle.isOn)
            {
                OverlayManager.LockAllObjectLayer(val);
                success = true;
            }

            if (barrierToggle.isOn)
            {
                OverlayManager.LockAllBarriers(val);
                success = true;
            }
        }

        // With nothing ticked no lock call is made and no status message appears.
        if (success)
        {
            StartCoroutine(LockSuccessful());
        }
    }

    IEnumerator LockSuccessful()
    {
        statusText.Text = "Lock state updated!";
        // Turning it on then off leaves "everything" unticked after each successful change.
        everythingToggle.isOn = true;
        everythingToggle.isOn = false;
        yield return new WaitForSeconds(1.5f);
        statusText.Text = "";
    }
}
