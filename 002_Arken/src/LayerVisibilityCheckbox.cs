/*
 * Keeps a checkbox in step with MapOptions' terrain-only or object-layer-only flag, chosen by
 * isTerrainLayer, refreshing it on enable and whenever that option changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayerVisibilityCheckbox : MonoBehaviour
{
    public bool isTerrainLayer = false;
    private void OnEnable()
    {
        MapOptions.OnOnlyShowTerrainChanged += UpdateCheckboxState;
        UpdateCheckboxState();
    }

    private void OnDisable()
    {
        MapOptions.OnOnlyShowTerrainChanged -= UpdateCheckboxState;
    }

    void UpdateCheckboxState()
    {
        GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(isTerrainLayer ? MapOptions.onlyShowTerrain : MapOptions.onlyShowObjectLayer);
        GetComponent<DrasavoCheckbox>().RefreshButton();

    }
}
