/*
 * Keeps a brush-type button in step with FogOfWarOptions. It is clickable only while fog is
 * enabled, shows the tab-on colour while the current brush type equals its own, and sets that type
 * when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class FogOfWarBrushButton : MonoBehaviour
{
    private Button myButton;
    public FogOfWarOptions.FogType myBrushType;

    // Start is called before the first frame update
    void Start()
    {
        myButton = GetComponent<Button>();

        SetInteractive(FogOfWarOptions.fogEnabled);
        FogOfWarOptions.OnFogEnabled += SetInteractive;
        FogOfWarOptions.OnFogTypeChanged += SetColour;
    }

    void OnDestroy()
    {
        FogOfWarOptions.OnFogEnabled -= SetInteractive;
        FogOfWarOptions.OnFogTypeChanged -= SetColour;
    }

    private void SetInteractive(bool enable)
    {
        myButton.interactable = enable;
    }

    private void SetColour(FogOfWarOptions.FogType fogType)
    {
        // Every button receives each change, so the buttons whose type matches light up and the
        // others revert to the off colour.
        if(fogType == myBrushType)
        {
            GetComponent<Image>().color = DrasavoColor.TabOnColor;
        }
        else
        {
            GetComponent<Image>().color = DrasavoColor.TabOffColor;
        }
    }

    public void OnPress()
    {
        FogOfWarOptions.SetBrushType(myBrushType);
    }
}
