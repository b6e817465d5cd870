/*
 * Pressing Space logs the value that MapLayerManagerUpgrade.TerrainLayerStart returns for argument
 * 0.
 */
using UnityEngine;

public class GetTerrainLowestLEvel : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Debug.Log("Terrain level: " + MapLayerManagerUpgrade.TerrainLayerStart(0).ToString());
        }
    }
}
