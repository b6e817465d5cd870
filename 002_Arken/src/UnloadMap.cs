/*
 * Unloads the current map after confirmation, optionally saving it first. Unload prompts once,
 * ConfirmUnload asks about saving only when there are unsaved changes, and FinishUnloadingMap then
 * saves, clears and unloads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UnloadMap : MonoBehaviour
{
    public void Unload()
    {
        if (MapManagerUpgrade.CurrentMap == null)
        {
            PromptManager.TempPrompt("No map is currently loaded!", 1f);
            return;
        }

        PromptManager.YesNoPrompt("Are you sure you would like to unload your map?\nThis will clear all assets and hide the map view", ConfirmUnload);
    }

    private void ConfirmUnload(bool confirm)
    {
        if (confirm)
        {
            if (MapManagerUpgrade.CurrentMap.UnsavedChanges)
            {
                PromptManager.YesNoPrompt("This map has unsaved changes!\nWould you like us to save your map before unloading", ConfirmUnsaved);
            }
            else
            {
                // With no unsaved changes, this still passes true, so the map is saved before it
                // is cleared.
                ConfirmUnsaved(true);
            }
        }
    }

    private void ConfirmUnsaved(bool confirm) {
        // The coroutine runs on RunCoroutine.instance, so its lifetime is tied to that object
        // rather than to this one.
        RunCoroutine.instance.StartCoroutine(FinishUnloadingMap(confirm));
    }

    IEnumerator FinishUnloadingMap(bool saveFirst)
    {
        if (saveFirst)
        {
            MapManagerUpgrade.SaveMap();
            // The half-second wait comes after SaveMap and before the map is cleared; ClearMap
            // then runs before UnloadMap.
            yield return new WaitForSeconds(.5f);
        }

        MapManagerUpgrade.ClearMap();
        MapManagerUpgrade.UnloadMap();
    }
}
