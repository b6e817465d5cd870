using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Progress bar slider whose look never changes with hover or press state.
/// </summary>
public class ProgressBarSlider : DrasavoSlider
{
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // not able to interact, never do any transitions, will be more annoying if i say it's not interactable though
    }
}
