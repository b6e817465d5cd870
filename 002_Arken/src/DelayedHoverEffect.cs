/*
 * Raises OnDelayedHoverStart once the pointer has stayed over the object longer than
 * hoverEffectDelay, and raises OnDelayedHoverEnd whenever the pointer leaves. Entering restarts
 * the timer, and Update adds time only while the timer is running and the start event hasn't fired
 * yet.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DelayedHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    bool hoverKickedIn = false;
    bool runHoverTimer = false;
    float currentHoverTimer;

    public float hoverEffectDelay;

    public VoidEvent OnDelayedHoverStart;
    public VoidEvent OnDelayedHoverEnd;

    private void Start()
    {
        ResetHoverTimer();
    }

    private void Update()
    {
        if (runHoverTimer && !hoverKickedIn)
        {
            currentHoverTimer += Time.deltaTime;
        }

        // The start event fires at most once per hover: with a delay of 0.5 it fires on the first
        // frame where the accumulated time passes 0.5.
        if(currentHoverTimer > hoverEffectDelay && !hoverKickedIn)
        {
            hoverKickedIn = true;
            if (OnDelayedHoverStart != null)
            {
                OnDelayedHoverStart();
            }
        }    
    }

    void ResetHoverTimer()
    {
        currentHoverTimer = 0;
        hoverKickedIn = false;
        runHoverTimer = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ResetHoverTimer();
        runHoverTimer = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // The end event fires on every exit, even when the start event never fired.
        ResetHoverTimer();
        if (OnDelayedHoverEnd != null)
        {
            OnDelayedHoverEnd();
        }
    }
}
