/*
 * Handles clicks on a map object and passes them on by click count. Single and double left clicks
 * go to TileManager for this object's MapObjectUpgrade. A triple left click on a locked tile shows
 * a hint to hold Shift. Other buttons, and click counts above three, are ignored.
 */
using UnityEngine;

public class MapClickableObject : MonoBehaviour
{
    public void Clicked(int mouse, int clickCount)
    {
        if(mouse == 0)
        {
            if(clickCount == 1)
            {
                SingleLeftClicked();
            }
            else if(clickCount == 2)
            {
                DoubleLeftClicked();
            }
            else if(clickCount == 3)
            {
                TripleLeftClicked();
            }
        }
    }

    void SingleLeftClicked()
    {
        if(GetComponent<MapObjectUpgrade>() != null)
        {
            TileManager.SelectTile(GetComponent<MapObjectUpgrade>());
        }
    }

    void DoubleLeftClicked()
    {
        if (GetComponent<MapObjectUpgrade>() != null)
        {
           TileManager.DoubleClickTile(GetComponent<MapObjectUpgrade>());
        }
    }

    void TripleLeftClicked()
    {
        if (GetComponent<MapObjectUpgrade>() != null)
        {
            // Only locked tiles get the hint. On other tiles a triple click does nothing.
            if (GetComponent<MapObjectUpgrade>().MyTile.TileInfo.Locked)
            {
                PromptManager.TempPrompt("This asset is locked. Hold SHIFT to select it", 0f);
            }
        }
    }
}
