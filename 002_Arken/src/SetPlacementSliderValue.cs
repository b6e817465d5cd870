/*
 * Binds one UI control to one field of the static MapPlacementOptions, chosen by mySliderType. On
 * enable, GetSliderValue reads that field. The value is shown on the slider, checkbox or dropdown
 * on the same object; for Layer with none of these, it goes to the parent's text. The SetValue
 * overloads and ToggleLayer write the value back through SetSliderValue. Every value passes as a
 * float: booleans become 1 or 0, integer options are floored, and widths are stored at 2.56 times
 * the shown value.
 */
using UnityEngine;
using TMPro;

public class SetPlacementSliderValue : MonoBehaviour
{
    /// <summary>
    /// Each member selects one MapPlacementOptions field in both GetSliderValue and SetSliderValue.
    /// A new member needs a case in each, or it reads as 0 and its writes are ignored.
    /// </summary>
    public enum PlacementSliders { RepeatableWidth, TileableBrushWidth, TileableOpacity, ObjectBrushWidth, ObjectBrushDensity, SoftBrush, WorldspaceLine, LineOverhang, ColliderMode, AnimPlayOnce, AnimDestroyAfterPlay, Randomise, Layer, AnimationGhostFrame }
    public PlacementSliders mySliderType;
    
    private void OnEnable()
    {
        // The first component found decides, checked in the order slider, checkbox, dropdown.
        if(GetComponent<DrasavoSlider>())
        {
            GetComponent<DrasavoSlider>().value = GetSliderValue(mySliderType);
        }
        else if(GetComponent<DrasavoCheckbox>())
        {
            // A checkbox is ticked only when the value is exactly 1.
            GetComponent<DrasavoCheckbox>().isOn = ( GetSliderValue(mySliderType) == 1f );
        }
        else if(GetComponent<DrasavoDropdown>())
        {
            // The dropdown index is the floored value, so a colliderMode of 2 selects option 2.
            GetComponent<DrasavoDropdown>().value = Mathf.FloorToInt( GetSliderValue(mySliderType) );
            GetComponent<DrasavoDropdown>().RefreshShownValue();
        }else if(mySliderType == PlacementSliders.Layer)
        {
            //hack
            transform.parent.GetComponent<DrasavoText>().Text = GetSliderValue(PlacementSliders.Layer) == 0 ? "Terrain Layer" : "Object Layer";
        }
    }

    public void SetValue(float value)
    {
        SetSliderValue(mySliderType, value);
    }
    public void SetValue(int value)
    {
        SetSliderValue(mySliderType, value);
    }
    public void SetValue(bool value)
    {
        // Booleans are sent as 1 or 0, which the Mathf.Approximately(value, 1) tests in
        // SetSliderValue turn back into true or false.
        SetSliderValue(mySliderType, value ? 1 : 0);
    }

    public void ToggleLayer()
    {
        // Does nothing unless this control is the Layer type. It flips layerPlacement and relabels
        // the parent text: 0 shows Terrain Layer and 1 shows Object Layer.
        if(mySliderType == PlacementSliders.Layer)
        {
            if(MapPlacementOptions.layerPlacement)
            {
                SetSliderValue(mySliderType, 0);
            }
            else
            {
                SetSliderValue(mySliderType, 1);
            }
            transform.parent.GetComponent<DrasavoText>().Text = GetSliderValue(PlacementSliders.Layer) == 0 ? "Terrain Layer" : "Object Layer";
        }
    }

    float GetSliderValue(PlacementSliders sliderName)
    {
        switch(sliderName)
        {
            case PlacementSliders.ObjectBrushDensity:
                return MapPlacementOptions.objectDensity;
            case PlacementSliders.ObjectBrushWidth:
                // Widths are stored scaled by 2.56 and divided back for display. For example, a
                // stored objectBrushSize of 5.12 shows as 2, and setting 2 stores 5.12.
                return MapPlacementOptions.objectBrushSize / 2.56f;
            case PlacementSliders.RepeatableWidth:
                return MapPlacementOptions.lineWidth / 2.56f;
            case PlacementSliders.TileableBrushWidth:
                return MapPlacementOptions.tileBrushWidth / 2.56f;
            case PlacementSliders.TileableOpacity:
                return MapPlacementOptions.tileOpacity;
            case PlacementSliders.SoftBrush:
                // Booleans read as 1 or 0 so checkbox and dropdown controls can share the float
                // path.
                return MapPlacementOptions.tileSoftBrush ? 1f : 0f;
            case PlacementSliders.WorldspaceLine:
                return MapPlacementOptions.lineWorldspaceTex ? 1f : 0;
            case PlacementSliders.LineOverhang:
                return MapPlacementOptions.lineOverhang ? 1f : 0;
            case PlacementSliders.ColliderMode:
                return MapPlacementOptions.colliderMode;
            case PlacementSliders.AnimPlayOnce:
                return MapPlacementOptions.playOnce ? 1 : 0;
            case PlacementSliders.AnimDestroyAfterPlay:
                return MapPlacementOptions.destroyAfterOnePlay ? 1 : 0;
            case PlacementSliders.Randomise:
                return MapPlacementOptions.randomise ? 1 : 0;
            case PlacementSliders.Layer:
                return MapPlacementOptions.layerPlacement ? 1 : 0;
            case PlacementSliders.AnimationGhostFrame:
                return MapPlacementOptions.animationGhostFrame;
        }
        // Any type without a case reads as 0.
        return 0;
    }

    // Send this value back to the client's placement options.
    // This calls the client's placement options.
    // Hence should ONLY be called by the player and not be an OnSetValue from the slider!
    public void SetSliderValue(PlacementSliders slider, float value)
    {
        switch(slider)
        {
            case PlacementSliders.ObjectBrushDensity:
                MapPlacementOptions.objectDensity = value;
                break;
            case PlacementSliders.ObjectBrushWidth:
                MapPlacementOptions.objectBrushSize = value * 2.56f;
                break;
            case PlacementSliders.RepeatableWidth:
                MapPlacementOptions.lineWidth = value * 2.56f;
                break;
            case PlacementSliders.TileableBrushWidth:
                MapPlacementOptions.tileBrushWidth = value * 2.56f;
                break;
            case PlacementSliders.TileableOpacity:
                MapPlacementOptions.tileOpacity = value;
                break;
            case PlacementSliders.SoftBrush:
                // A boolean becomes true only for a value approximately equal to 1, so 0, 0.5 or
                // any other value makes it false.
                MapPlacementOptions.tileSoftBrush = Mathf.Approximately(value, 1) ? true : false;
                break;
            case PlacementSliders.WorldspaceLine:
                MapPlacementOptions.lineWorldspaceTex = Mathf.Approximately(value, 1) ? true : false;
                break;
            case PlacementSliders.LineOverhang:
                MapPlacementOptions.lineOverhang = Mathf.Approximately(value, 1) ? true : false;
                break;
            case PlacementSliders.ColliderMode:
                // Integer fields take the floor, so 2.7 becomes 2 and -0.5 becomes -1.
                MapPlacementOptions.colliderMode = Mathf.FloorToInt(value);
                break;
            case PlacementSliders.AnimPlayOnce:
                MapPlacementOptions.playOnce = Mathf.Approximately(value, 1) ? true : false;
                break;
            case PlacementSliders.AnimDestroyAfterPlay:
                MapPlacementOptions.destroyAfterOnePlay = Mathf.Approximately(value, 1) ? true : false;
                break;
            case PlacementSliders.Randomise:
                MapPlacementOptions.randomise = Mathf.Approximately(value, 1) ? true : false;
                break;
            case PlacementSliders.Layer:
                MapPlacementOptions.layerPlacement = Mathf.Approximately(value, 1) ? true : false;
                break;
            case PlacementSliders.AnimationGhostFrame:
                MapPlacementOptions.animationGhostFrame = Mathf.FloorToInt(value);
                // Only the ghost frame field calls a MapPlacementOptions update after it is set;
                // the other cases just assign.
                MapPlacementOptions.UpdateAnimationGhostFrame();
                break;
        }
    }

}
