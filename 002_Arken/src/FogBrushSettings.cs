/*
 * Forwards brush shape (circle, square) and brush type (hide, erase) choices from parameterless UI
 * methods to the static FogOfWarOptions. When marked as the brush-mode menu, it also clears its
 * MultiMenuHighlight selection whenever the brush type returns to None.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FogBrushSettings : MonoBehaviour
{
    public bool isBrushMode;

    void Start()
    {
        // Only brush-mode instances listen, but OnDestroy removes the handler either way, which C#
        // allows for a handler that was never added.
        if (isBrushMode)
        {
            FogOfWarOptions.OnFogTypeChanged += FogBrushModeChanged;
        }
    }

    void OnDestroy()
    {
        FogOfWarOptions.OnFogTypeChanged -= FogBrushModeChanged;
    }

    public void SetCircleBrush()
    {
        FogOfWarOptions.SetBrushShape(FoW.FogOfWarShapeType.Circle);
    }

    public void SetSquareBrush()
    {
        FogOfWarOptions.SetBrushShape(FoW.FogOfWarShapeType.Square);
    }

    public void SetBrushMode()
    {
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.Brush);
    }

    public void SetEraseMode()
    {
        FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.Erase);
    }

    private void FogBrushModeChanged(FogOfWarOptions.FogType ft)
    {
        if(ft == FogOfWarOptions.FogType.None)
        {
            GetComponent<MultiMenuHighlight>().ClearSelection();
        }
    }
}
