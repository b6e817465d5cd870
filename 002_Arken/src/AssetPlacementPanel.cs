/*
 * Enabling this panel while a flat colour, barrier or standalone light brush or content-selector
 * placement is active clears all selected content and drops the current brush.
 */
using UnityEngine;

public class AssetPlacementPanel : MonoBehaviour
{
    void OnEnable()
    {
        if(PlaceMapTile.instance.IsFlatColourPlacement() || PlaceMapTile.instance.IsBarrierPlacement() || PlaceMapTile.instance.IsStandaloneLightPlacement() || MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.ContentSelector)
        {
            Debug.Log("Asset placement selected content null");
            SelectedContentManager.RemoveAllSelectedContent();

            PlaceMapTile.instance.ForgetBrush();            
        }
    }
}
