/*
 * Stores the TileHolder handed to it through Initialize for later use.
 */
using UnityEngine;

public class MainWheel : MonoBehaviour
{
    private TileHolder tileHolder;

    public void Initialize(TileHolder holder)
    {
        tileHolder = holder;
    }
}
