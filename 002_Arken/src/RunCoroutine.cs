using System.Collections;
using UnityEngine;

/// <summary>
/// Lets objects that are not MonoBehaviours start coroutines through a single object that persists
/// across scenes.
/// </summary>
public class RunCoroutine : MonoBehaviour
{
    public static RunCoroutine instance;

    void Start()
    {
        // The instance is set in Start, not Awake, so it is still null for anything that runs
        // before this Start.
        instance = this;

        //We have to keep this MonoBehaviour active so every class can
        //start coroutines, so it's dont destroy on load. Because of that, we have to
        //explicitly stop those coroutines.
        //We are doing this by subscribing the StopAllCoroutine method in a quitting event.
        DontDestroyOnLoad(this.gameObject);
        // Subscribed once per Start; no unsubscribe is shown.
        Quit.OnQuitting += StopAllCoroutinesAtQuit;
    }

    /// <summary>
    /// The coroutine runs on this persistent object, so a scene change does not stop it.
    /// </summary>
    public Coroutine Begin(IEnumerator coroutine)
    {
        return StartCoroutine(coroutine);
    }

    public Coroutine RunNewCoroutine(IEnumerator coroutine)
    {
        return Begin(coroutine);
    }

    void StopAllCoroutinesAtQuit()
    {
        StopAllCoroutines();
    }
}
