/*
 * Hides objects by deactivating them and parenting them under one pile transform, then destroys
 * that pile's children a few per frame. Start must have run before either Condemn overload is
 * called, since both read the static pile it sets.
 */
using UnityEngine;

public class Condemner : MonoBehaviour
{
    public static Condemner instance;

    public int _objsToDestroy;
    public static Transform condemnPile;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;
        condemnPile = transform;
    }

    // Update is called once per frame
    void Update()
    {
        // With 3 to destroy and 10 children, max is 3 and children 3 down to 0 are destroyed; with
        // no children max is -1 and the loop does not run.
        int max = Mathf.Min(_objsToDestroy, transform.childCount - 1);
        for (int i = max; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    public static void Condemn(MapObjectUpgrade tile, bool mapCleared = false, bool undoable = true)
    {
        if (undoable)
            MapActionManager.RemoveObject(tile.gameObject);

        tile.Condemn(mapCleared);

        tile.gameObject.SetActive(false);
        tile.transform.SetParent(condemnPile, false);
    }

    public static void Condemn(Transform obj)
    {
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(condemnPile, false);
    }
}
