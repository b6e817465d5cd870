/*
 * Shared base for effect panels. Initialize binds the panel to one effect and its preset, loads
 * and wires the enabled toggle, and subscribes to the preset's effect-removed event. RemoveEffect
 * asks for confirmation before the preset removes the effect. The removal event then destroys
 * whichever panel shows that effect.
 */
using UnityEngine;

public class EffectUIBase : MonoBehaviour
{
    public DrasavoCheckbox effectEnabledToggle;
    protected ObjectEffectBase myEffect;
    DrasavoTilePresetBase myPreset;

    public virtual void Initialize(ObjectEffectBase e, DrasavoTilePresetBase preset)
    {
        myEffect = e;
        myPreset = preset;
        effectEnabledToggle.isOn = myEffect.Enabled;
        effectEnabledToggle.onValueChanged.AddListener(SetEffectEnabled);
        myPreset.OnEffectRemoved += EffectRemoved;
    }

    public void SetEffectEnabled(bool val)
    {
        myEffect.SetEnabled(val);
    }

    public void SetEffectEnabledExternal(bool val)
    {
        // Only sets the toggle; the effect is updated through the listener added in Initialize.
        effectEnabledToggle.isOn = val;
    }

    public void RemoveEffect()
    {
        PromptManager.YesNoPrompt("Remove effect: " + myEffect.Name + "?", ConfirmRemoveEffect);
    }

    private void ConfirmRemoveEffect(bool confirm)
    {
        if (confirm)
        {
            myPreset.RemoveEffect(myEffect);
        }
    }

    private void OnDestroy()
    {
        myPreset.OnEffectRemoved -= EffectRemoved;
    }

    private void EffectRemoved(ObjectEffectBase e)
    {
        // Other panels on the same preset get the same event and ignore effects that are not
        // theirs.
        if (e == myEffect)
        {
            Destroy(gameObject);
        }
    }
}
