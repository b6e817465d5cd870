/*
 * When destroyed, schedules a one-frame-delayed layout rebuild of its grandparent RectTransform.
 */
using UnityEngine;

public class FolderNest : MonoBehaviour {

    private void OnDestroy()
    {
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent.parent as RectTransform);
    }
}
