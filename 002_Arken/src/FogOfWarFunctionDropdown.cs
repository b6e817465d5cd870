/*
 * Mirrors the fog brush type in a TMP_Dropdown and maps selections back to FogOfWarOptions, with
 * index 0 as None, 1 as Erase and 2 as Brush. The dropdown is interactable only while fog is
 * enabled.
 */
using UnityEngine;
using TMPro;

public class FogOfWarFunctionDropdown : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        FogOfWarOptions.OnFogTypeChanged += FogTypeChanged;
        // No initial state is applied here, so interactability and selection follow only later
        // events.
        FogOfWarOptions.OnFogEnabled += FogEnabled;
    }

    private void OnDestroy()
    {
        FogOfWarOptions.OnFogTypeChanged -= FogTypeChanged;
        FogOfWarOptions.OnFogEnabled -= FogEnabled;
    }

    private void FogEnabled(bool enabled)
    {
        GetComponent<TMP_Dropdown>().interactable = enabled;
    }

    private void FogTypeChanged(FogOfWarOptions.FogType fogType)
    {
        switch (fogType)
        {
            case FogOfWarOptions.FogType.None:
                // The value is written only when it differs, and this index order must match
                // SetOption's.
                if (GetComponent<TMP_Dropdown>().value != 0)
                {
                    GetComponent<TMP_Dropdown>().value = 0;
                }
                break;
            case FogOfWarOptions.FogType.Erase:
                if (GetComponent<TMP_Dropdown>().value != 1)
                {
                    GetComponent<TMP_Dropdown>().value = 1;
                }
                break;
            case FogOfWarOptions.FogType.Brush:
                if (GetComponent<TMP_Dropdown>().value != 2)
                {
                    GetComponent<TMP_Dropdown>().value = 2;
                }
                break;
        }
    }

    public void SetOption(int value)
    {
        switch (value)
        {
            case 0:
                FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
                break;
            case 1:
                FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.Erase);
                break;
            case 2:
                FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.Brush);
                break;
            // Any index outside 0 to 2 turns the brush off, like option 0.
            default:
                FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.None);
                break;
        }
    }
}
