using UnityEngine;

public class BlurPlacementPanel : MonoBehaviour
{
    public DrasavoSlider blurStrengthField;
    
    void OnEnable()
    {
        // On opening, the blur brush uses the strength already on the slider.
        SetBlurPlacement(blurStrengthField.value);
    }

    // Set the brush that places blur
    public void SetBlurPlacement(float blurStrength)
    {
        MapPlacementOptions.blurStrength = blurStrength;
        // Placement type is cleared so that blur replaces any object brush.
        MapOptions.objectPlacementType = MapOptions.ObjectPlacementType.None;
        PlaceMapTile.instance.BlurPlacement();
    }

    // Help figure out which variables to send to the brush
    public void SetBlurPlacement()
    {
        SetBlurPlacement(blurStrengthField.value);
    }

    public void SetBlurStrength(float val) { MapPlacementOptions.blurStrength = val; SetBlurPlacement(val); }
}
