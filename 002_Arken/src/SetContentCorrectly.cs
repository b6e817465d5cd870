/*
 * Component holding creator and pack strings whose non-empty defaults the inspector can override.
 */
using UnityEngine;

public class SetContentCorrectly : MonoBehaviour
{
    public string creator = "Quavobex";

    public string pack = "Towns and Cities";
}
