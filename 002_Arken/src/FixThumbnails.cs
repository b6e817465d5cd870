/*
 * Component holding public pack and creator strings, both editable in the inspector.
 */
using UnityEngine;

public class FixThumbnails : MonoBehaviour
{
    public string pack;

    public string creator;
}
