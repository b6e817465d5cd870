/*
 * Exposes a Pressed handler for a button, with hand and content-panel references.
 */
using UnityEngine;

public class ResetMapWindowPositions : MonoBehaviour
{
    public Transform hand;
    public OpenContentSelectionPanel contentPanel;

    public void Pressed()
    {
	}
}
