/*
 * Extends MovableUI to keep its position in ConfigFileManager under the keys uiName + "X", "Y" and
 * "Screen". Start restores the local position, and each release saves it, so uiName must be unique
 * per element.
 */
using UnityEngine;
using UnityEngine.UI;

public class PersistentMovableUI : MovableUI
{
    public string uiName;

    /// <summary>
    /// The fallback is the current local position, so before anything is saved the element keeps
    /// its scene layout.
    /// </summary>
    protected virtual void Start()
    {
        if (baseTransform == null)
        {
            baseTransform = transform;
        }

        float x = ConfigFileManager.GetVariable(uiName + "X", baseTransform.localPosition.x);
        float y = ConfigFileManager.GetVariable(uiName + "Y", baseTransform.localPosition.y);
        int screen = ConfigFileManager.GetVariable(uiName + "Screen", 0);

        baseTransform.localPosition = new Vector2(x, y);
        Debug.Log("Setting local position :" + uiName + " -- " + x + " - " + y);
    }

    public override void SetMouseOffset()
    {
        base.SetMouseOffset();
        if (GetComponentInParent<DrasavoWindowUI>())
        {
            // Picking up an element inside a DrasavoWindowUI also brings that window to the front.
            GetComponentInParent<DrasavoWindowUI>().BringToFront();
        }
    }

    /// <summary>
    /// Saves after the base release, so the stored values reflect any revert or centring it did. It
    /// also saves when no drag took place, for example on a full-screen window.
    /// </summary>
    public override void ClearMouseOffset()
    {
        base.ClearMouseOffset();

        //If the base transform has moved, save that in the persistent UI parameters
        ConfigFileManager.SetConfigVariable(uiName + "X", baseTransform.localPosition.x);
        ConfigFileManager.SetConfigVariable(uiName + "Y", baseTransform.localPosition.y);
        ConfigFileManager.SetConfigVariable(uiName + "Screen", screen);
        Debug.Log("Saving local position :" + uiName + " -- " + baseTransform.localPosition.x + " - " + baseTransform.localPosition.y);
        Debug.Log("Clearing mouse offset: " + base.transform.position);
    }

    /// <summary>
    /// Ends the drag with the base behaviour but writes nothing to the config.
    /// </summary>
    public void ClearMouseOffsetWithoutSaving()
    {
        base.ClearMouseOffset();
    }

    public override void DragUI()
    {
        base.DragUI();
    }

    /// <summary>
    /// Reads the stored position, falling back to the current local position for missing keys.
    /// </summary>
    public Vector3 SavedPosition
    {
        get
        {
            float x = ConfigFileManager.GetVariable(uiName + "X", baseTransform.localPosition.x);
            float y = ConfigFileManager.GetVariable(uiName + "Y", baseTransform.localPosition.y);

            return new Vector3(x, y);
        }
    }
}
