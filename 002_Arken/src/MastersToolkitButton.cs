/*
 * Only holds an activation panel reference, set in the inspector.
 */
using UnityEngine;

public class MastersToolkitButton : MonoBehaviour
{
    public GameObject activationPanel;
}
