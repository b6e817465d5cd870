/*
 * Shows this object only while fog of war is enabled and the warning-text option is on, and
 * re-checks whenever either setting raises its event.
 */
using UnityEngine;
using UnityEngine.UI;

public class FogOfWarWarningText : MonoBehaviour
{
    void Start()
    {
        FogEnabled(FogOfWarOptions.fogEnabled);
        // The handlers are added in Start and removed only in OnDestroy, so they keep running
        // while this object is inactive and can switch it back on.
        FogOfWarOptions.OnFogEnabled += FogEnabled;
        FogOfWarOptions.OnFogOfWarWarningTextEnabledUpdated += TextEnabledChanged;
    }

    void OnDestroy()
    {
        FogOfWarOptions.OnFogEnabled -= FogEnabled;
        FogOfWarOptions.OnFogOfWarWarningTextEnabledUpdated -= TextEnabledChanged;
    }

    void FogEnabled(bool val)
    {
        // The event carries the new fog state, so only the other flag is read. For example, fog on
        // with warnings off keeps the text hidden.
        gameObject.SetActive(val && FogOfWarOptions.fogWarningTextEnabled);
    }

    void TextEnabledChanged(bool val)
    {
        gameObject.SetActive(val && FogOfWarOptions.fogEnabled);
    }
}
