/*
 * Entry points for quick imports, offering background or map-asset import through a right-click
 * menu and passing the other kinds to MapManagerUpgrade.
 */
using Crosstales.FB;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class QuickImportBtn : MonoBehaviour
{
    public void ImportImageOrVideo()
    {
        RightClickMenu2 rc = UIUtilities.RightClickMenu("Import to map");
        // The property strings name the action that the menu runs when the entry is chosen.
        rc.SetCustomButton("Import as background", new RightClickProperty("Quick Import: Map"));
        rc.SetCustomButton("Import as map asset", new RightClickProperty("Quick Import: Map Tile"));
    }

    public void ImportPNGSequence()
    {
        MapManagerUpgrade.ImportPNGSequenceDirectly();
    }

    public void ImportToken()
    {
        MapManagerUpgrade.ImportTokenDirectly();
    }

    public void ImportUVTT()
    {
        MapManagerUpgrade.ImportUVTTDirectly();
    }
}
