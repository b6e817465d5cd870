/*
 * Removes SetPosition from the current map's start-point event whenever the map is cleared.
 */
using UnityEngine;

public class StartPointObj : MonoBehaviour
{
    private void Awake()
    {
        MapManagerUpgrade.OnMapCleared += UnsubscribeFromMap;
        MapManagerUpgrade.OnMapPreLoad += SubscribetoMap;
    }

    void UnsubscribeFromMap()
    {
        MapManagerUpgrade.CurrentMap.OnStartPointSet -= SetPosition;
    }

    void SubscribetoMap(DrasavoMapUpgrade map)
    {
    }

    void SetPosition(Vector2 pos)
    {
    }
}
