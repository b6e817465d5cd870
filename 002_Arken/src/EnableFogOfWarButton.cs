/*
 * Keeps a UI Toggle in step with the shared fog-of-war setting: it reads the setting on Start,
 * mirrors later changes through the OnFogEnabled event, forwards user changes to FogOfWarOptions,
 * and unsubscribes on destroy.
 */
using UnityEngine.UI;
using UnityEngine;

public class EnableFogOfWarButton : MonoBehaviour
{
    Toggle myToggle;

    void Start()
    {
        myToggle = GetComponent<Toggle>();
        myToggle.isOn = FogOfWarOptions.fogEnabled;

        FogOfWarOptions.OnFogEnabled += ToggleActivated;
    }

    public void EnableFogOfWar(bool enable)
    {
        if (enable)
        {
            FogOfWarOptions.EnableFog();
        }
        else
        {
            FogOfWarOptions.DisableFog();
        }
    }

    public void ToggleActivated(bool value) {
        myToggle.isOn = value;
    }

    void OnDestroy()
    {
        FogOfWarOptions.OnFogEnabled -= ToggleActivated;
    }
}
