/*
 * Makes the module's protected last-pointer-data lookup public, keyed by pointer id.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomStandaloneInputModule : StandaloneInputModule
{
    public PointerEventData GetPointerData(int id)
    {
        return GetLastPointerEventData(id);
    }
}
