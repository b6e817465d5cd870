/*
 * Colors its raw image green while at least one ambience is active and red otherwise. The color is
 * rechecked at start and on every ambience added, removed or hard-stopped event, and OnDestroy
 * removes the handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighlightWhenAmbiencePlaying : MonoBehaviour
{
    void Start()
    {
        AmbiencePlayer.OnAmbienceAdded += TestAmbiences;
        AmbiencePlayer.OnAmbienceRemoved += TestAmbiences;
        AmbiencePlayer.OnHardStopAllAmbience += TestAmbiences;
        TestAmbiences();
    }

    void OnDestroy()
    {
        AmbiencePlayer.OnAmbienceAdded -= TestAmbiences;
        AmbiencePlayer.OnAmbienceRemoved -= TestAmbiences;
        AmbiencePlayer.OnHardStopAllAmbience -= TestAmbiences;
    }

    /// <summary>
    /// Overload that matches the ambience events' signature; the ContentItem passed in is ignored
    /// and the check runs on the full active set.
    /// </summary>
    void TestAmbiences(ContentItem amb)
    {
        TestAmbiences();
    }

    void TestAmbiences()
    {
        if (AmbiencePlayer.ActiveAmbiences.Count > 0)
        {
            GetComponent<DrasavoUIRawImage>().color = UISettings.DrasavoGreen;
        }
        else
        {
            GetComponent<DrasavoUIRawImage>().color = UISettings.DrasavoRed;
        }
    }
}
