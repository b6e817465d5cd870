/*
 * Lists the effects on the current selection as one UI row per effect, and lets the user add,
 * toggle or clear effects. SetCorrectValues rebuilds the rows when the panel is enabled and on
 * every selection change. When exactly one item is selected, its effects are shown directly; any
 * other count goes through GetEffectsOnMultiple. Adding works through a right-click menu whose
 * command strings ProcessRightClick matches. Each match becomes a new effect passed to
 * ContentEditingManager.AddEffect, and then the rows are rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Linq;

public class EffectsPanel : MonoBehaviour
{
    /// <summary>
    /// Parent of the generated effect rows, and the rows are found under it again in
    /// ToggleAllEffects. It is cast to RectTransform when the layout is refreshed.
    /// </summary>
    public Transform effectsHolder;

    private void OnEnable()
    {
        // Rows are built first and the handler is added second, so later selection changes rebuild
        // the rows. OnDisable removes the handler, so a hidden panel does no rebuilding and
        // enabling the panel again adds no second subscription.
        SetCorrectValues();
        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    private void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    private void SetCorrectValues()
    {
        // Every rebuild starts from an emptied holder, so rows from an earlier selection don't
        // pile up under the new ones.
        UIUtilities.ClearButtons(effectsHolder, "AddNewEffectBtn");

        // Exactly one selection shows every effect that GetEffectsOnSelected returns. Zero or
        // several selections go through the shared-effects filter instead.
        if (SelectedContentManager.NoOfSelectedContent == 1)
        {
            foreach(var effect in ContentEditingManager.GetEffectsOnSelected)
            {
                CreateEffectBtn(effect);
            }
        }
        else
        {
            GetEffectsOnMultiple();
        }

        // The layout is refreshed after all rows are in place.
        UIUtilities.RefreshLayoutOneFrameDelay(effectsHolder as RectTransform);

    }

    /// <summary>
    /// Shows only effects whose Name passes HasEffect on every selected preset, one row per Name,
    /// keeping the first instance met. Example: the returned list holds Blink, Float, Blink, and
    /// only Blink is on every preset. Float fails the first check, and the second Blink fails the
    /// duplicate check, so one Blink row is made. With nothing selected the inner loop never runs,
    /// so every effect passes and only the Name check applies.
    /// </summary>
    private void GetEffectsOnMultiple()
    {
        Debug.Log("Getting multiple effects!");
        // The returned effects are copied into a list so they can be counted for the log and then
        // walked again below.
        List<ObjectEffectBase> effectsForAll = new List<ObjectEffectBase>();

        foreach (ObjectEffectBase e in ContentEditingManager.GetEffectsOnSelected)
        {
            effectsForAll.Add(e);
        }

        Debug.Log("Number of effects: " + effectsForAll.Count);

        List<ObjectEffectBase> toDisplay = new List<ObjectEffectBase>();

        foreach (ObjectEffectBase e in effectsForAll)
        {
            bool validForAll = true;

            foreach (DrasavoTilePresetBase p in SelectedContentManager.AllSelectedContent)
            {
                if (!p.HasEffect(e.Name))
                {
                    validForAll = false;
                    break;
                }
            }

            if (validForAll)
            {
                // Matching is by Name, not by instance, so the same effect found on several
                // presets still gives a single row.
                bool alreadyAdded = false;
                foreach (ObjectEffectBase b in toDisplay)
                {
                    if (b.Name == e.Name)
                    {
                        alreadyAdded = true;
                    }
                }

                if (!alreadyAdded)
                {
                    toDisplay.Add(e);
                }
            }
        }

        // Rows come out in the order in which each Name was first met.
        foreach (ObjectEffectBase e in toDisplay)
        {
            CreateEffectBtn(e);
        }
    }

    /// <summary>
    /// Chooses the prefab and UI component by the effect's runtime type. Only the first matching
    /// type test runs, and an effect of a type not listed here gets no row. Each branch loads a
    /// prefab from Resources, creates it under effectsHolder, and passes the effect and
    /// CurrentlySelectedPreset to the row's Initialize. A new effect type needs a branch here, a
    /// case in ProcessRightClick and a button in OpenAddEffectPanel.
    /// </summary>
    private void CreateEffectBtn(ObjectEffectBase e)
    {
        if (e is ObjectEffectBlink blinkEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-Blink"), effectsHolder) as GameObject;
            BlinkEffectUI effectUI = btn.GetComponent<BlinkEffectUI>();
            // The preset passed is CurrentlySelectedPreset, even when the rows were built for
            // several selected presets.
            effectUI.Initialize(blinkEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectFloat floatEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-Float"), effectsHolder) as GameObject;
            FloatEffectUI effectUI = btn.GetComponent<FloatEffectUI>();
            effectUI.Initialize(floatEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectLightFlicker flickerEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-LightFlicker"), effectsHolder) as GameObject;
            LightFlickerEffectUI effectUI = btn.GetComponent<LightFlickerEffectUI>();
            effectUI.Initialize(flickerEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectRotate rotateEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-Rotation"), effectsHolder) as GameObject;
            RotateEffectUI effectUI = btn.GetComponent<RotateEffectUI>();
            effectUI.Initialize(rotateEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectRotatePivot rotatePivotEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-PivotRotation"), effectsHolder) as GameObject;
            PivotRotateEffectUI effectUI = btn.GetComponent<PivotRotateEffectUI>();
            effectUI.Initialize(rotatePivotEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectShake shakeEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-Shake"), effectsHolder) as GameObject;
            ShakeEffectUI effectUI = btn.GetComponent<ShakeEffectUI>();
            effectUI.Initialize(shakeEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectTileScroll tileScrollEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-TileScroll"), effectsHolder) as GameObject;
            TileScrollEffectUI effectUI = btn.GetComponent<TileScrollEffectUI>();
            effectUI.Initialize(tileScrollEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectLineScroll lineScrollEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-LineScroll"), effectsHolder) as GameObject;
            LineScrollEffectUI effectUI = btn.GetComponent<LineScrollEffectUI>();
            effectUI.Initialize(lineScrollEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectPulse pulseEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-Pulse"), effectsHolder) as GameObject;
            PulseEffectUI effectUI = btn.GetComponent<PulseEffectUI>();
            effectUI.Initialize(pulseEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectLightBlink lightBlinkEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-LightBlink"), effectsHolder) as GameObject;
            LightBlinkEffectUI effectUI = btn.GetComponent<LightBlinkEffectUI>();
            effectUI.Initialize(lightBlinkEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if(e is ObjectEffectSoundTrigger soundTriggerEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-SoundTrigger"), effectsHolder) as GameObject;
            SoundTriggerEffectUI effectUI = btn.GetComponent<SoundTriggerEffectUI>();
            effectUI.Initialize(soundTriggerEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
        else if (e is ObjectEffectDoubleClick doubleClickEffect)
        {
            GameObject btn = Instantiate(Resources.Load("Prefabs/UI/Cartographer/Effects/EffectUI-DoubleClick"), effectsHolder) as GameObject;
            DoubleClickEffectUI effectUI = btn.GetComponent<DoubleClickEffectUI>();
            effectUI.Initialize(doubleClickEffect, SelectedContentManager.CurrentlySelectedPreset);
        }
    }

    /// <summary>
    /// Builds the add-effect menu from the kinds of content selected. Universal effects are always
    /// listed, and object, tile and line sections are added when those kinds are selected. A label
    /// may differ from its command: "Light - Flicker" carries "Add effect: Light Flicker". A
    /// command that matches no case in ProcessRightClick adds nothing.
    /// </summary>
    public void OpenAddEffectPanel() 
    {
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Add effect");

        menu.AddHeading("Universal effects");
        menu.SetCustomButton("Blink", new RightClickProperty("Add effect: Blink"));
        menu.SetCustomButton("Sound Trigger", new RightClickProperty("Add effect: Sound Trigger"));
        menu.SetCustomButton("Double Click", new RightClickProperty("Add effect: Double Click"));

        if(SelectedContentManager.ObjectSelected)
        {
            menu.AddHeading("Object effects");
            menu.SetCustomButton("Float", new RightClickProperty("Add effect: Float"));
            menu.SetCustomButton("Pulse", new RightClickProperty("Add effect: Pulse"));
            menu.SetCustomButton("Rotate - Regular", new RightClickProperty("Add effect: Rotate - Regular"));
            menu.SetCustomButton("Rotate - Pivot", new RightClickProperty("Add effect: Rotate - Pivot"));
            menu.SetCustomButton("Shake", new RightClickProperty("Add effect: Shake"));
            menu.SetCustomButton("Light - Flicker", new RightClickProperty("Add effect: Light Flicker"));
            menu.SetCustomButton("Light - Blink", new RightClickProperty("Add effect: Light Blink"));
        }

        if(SelectedContentManager.TileSelected)
        {
            menu.AddHeading("Tile effects");
            menu.SetCustomButton("Tile Scroll", new RightClickProperty("Add effect: Tile Scroll"));
        }

        if(SelectedContentManager.LineSelected)
        {
            // These four shared effects are added before the Line effects heading, so they have no
            // heading of their own.
            menu.SetCustomButton("Float", new RightClickProperty("Add effect: Float"));
            menu.SetCustomButton("Rotate - Regular", new RightClickProperty("Add effect: Rotate - Regular"));
            menu.SetCustomButton("Rotate - Pivot", new RightClickProperty("Add effect: Rotate - Pivot"));
            menu.SetCustomButton("Shake", new RightClickProperty("Add effect: Shake"));
            menu.AddHeading("Line effects");
            menu.SetCustomButton("Line Scroll", new RightClickProperty("Add effect: Line Scroll"));
        }

        // ProcessRightClick listens to the static button event only while this menu is open.
        // RCMenuClosed removes the handler again, so presses in later menus don't add effects
        // through this panel.
        menu.OnMenuClosed += RCMenuClosed;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    private void RCMenuClosed() 
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    private void ProcessRightClick(RightClickProperty value) 
    {
        // A command with no matching case adds nothing but still falls through to the rebuild
        // below.
        switch (value.Command) 
        {
            case "Add effect: Blink":
                ContentEditingManager.AddEffect(new ObjectEffectBlink());
                break;
            case "Add effect: Float":
                ContentEditingManager.AddEffect(new ObjectEffectFloat());
                break;
            case "Add effect: Rotate - Regular":
                ContentEditingManager.AddEffect(new ObjectEffectRotate());
                break;
            case "Add effect: Rotate - Pivot":
                ContentEditingManager.AddEffect(new ObjectEffectRotatePivot());
                break;
            case "Add effect: Shake":
                ContentEditingManager.AddEffect(new ObjectEffectShake());
                break;
            case "Add effect: Tile Scroll":
                ContentEditingManager.AddEffect(new ObjectEffectTileScroll());
                break;
            case "Add effect: Line Scroll":
                ContentEditingManager.AddEffect (new ObjectEffectLineScroll());
                break;
            case "Add effect: Light Flicker":
                ContentEditingManager.AddEffect(new ObjectEffectLightFlicker());
                break;
            case "Add effect: Light Blink":
                ContentEditingManager.AddEffect(new ObjectEffectLightBlink());
                break;
            case "Add effect: Pulse":
                ContentEditingManager.AddEffect(new ObjectEffectPulse());
                break;
            case "Add effect: Sound Trigger":
                ContentEditingManager.AddEffect(new ObjectEffectSoundTrigger());
                break;
            case "Add effect: Double Click":
                ContentEditingManager.AddEffect(new ObjectEffectDoubleClick());
                break;
        }

        // Rows are rebuilt right after adding, so the new effect shows without waiting for a
        // selection-change event.
        SetCorrectValues();
    }

    public void ToggleAllEffects(bool val)
    {
        // Called without includeInactive, GetComponentsInChildren returns only rows on active
        // objects, so inactive rows are left as they are.
        EffectUIBase[] effectsToBeUpdated = effectsHolder.GetComponentsInChildren<EffectUIBase>();

        for(int i = 0; i < effectsToBeUpdated.Length; i++)
        {
            effectsToBeUpdated[i].SetEffectEnabledExternal(val);
        }
    }

    public void ClearAllEffects()
    {
        ContentEditingManager.RemoveAllEffects();
    }
}
