/*
 * When Space is pressed, every placed tile of the current map that is not a barrier gets a fixed
 * creator and pack name, and the map is then saved.
 */
using UnityEngine;

public class ConvertMap : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            foreach (ArkenMapTileUpgradeBase arkenMapTileUpgradeBase in MapManagerUpgrade.CurrentMap.AllTilesPlaced)
            {
                if (arkenMapTileUpgradeBase._placementType != MapOptions.ObjectPlacementType.Barrier)
                {
                    arkenMapTileUpgradeBase.TileInfo.SetCreator("Quavobex");
                    arkenMapTileUpgradeBase.TileInfo.SetPack("Dungeons Deep");
                }
            }
            // The map is saved once, after the loop, so all the tile changes go into a single
            // save.
            MapManagerUpgrade.SaveMap();
        }
    }
}
