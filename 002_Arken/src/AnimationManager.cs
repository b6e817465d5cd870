/*
 * Steps every registered map object animator once per frame from EverythingManager.OnUpdate.
 * Animations pause from the moment a map is cleared until the next map finishes loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationManager : MonoBehaviour {

    /// <summary>
    /// The list is created in Awake, so registration only works after this component has woken.
    /// </summary>
    private static List<MapObjectAnimator> registeredAnimations;
    private static bool mapLoading;

    void Awake () {
        registeredAnimations = new List<MapObjectAnimator>();
		MapManagerUpgrade.OnMapCleared += SetStopAnimation;
		MapManagerUpgrade.OnMapLoaded += SetPlayAnimation;
        EverythingManager.OnUpdate += ManualUpdate;
    }

    void SetStopAnimation ()
	{
		mapLoading = true;
	}
	void SetPlayAnimation (ArkenMapUpgrade u)
	{
		mapLoading = false;
	}

    public static void RegisterAnimation (MapObjectAnimator animation)
    {
        // Duplicate registrations are ignored, so one animator is never stepped twice in a frame.
        if (!registeredAnimations.Contains(animation))
            registeredAnimations.Add(animation);
    }

    public static void RemoveAnimation(MapObjectAnimator animation)
    {
        registeredAnimations.Remove(animation);
    }

    void ManualUpdate()
    {
        if (mapLoading) return;

        foreach (MapObjectAnimator a in registeredAnimations)
        {
            // The animator reports how many frames it is due, and all of them are applied in one
            // call; zero skips it.
            int reps = a.ReadyForNextFrame;
            if (reps > 0) a.NextFrame(reps);
        }
    }
}
