/*
 * Each frame, moves this object to matchPosition's x and to the higher y of the two target
 * transforms, with z set to zero.
 */
using UnityEngine;

public class SetWidgetDropdownBtnPosition : MonoBehaviour
{
    public Transform matchPosition;
    public Transform matchPosition2;

    private void Update()
    {
        SetPosition();
    }


    private void SetPosition()
    {
        float yPos = Mathf.Max(matchPosition.position.y, matchPosition2.position.y);
        transform.position = new Vector3(matchPosition.position.x, yPos);
    }
}
