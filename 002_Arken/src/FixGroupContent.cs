/*
 * Component holding a single public path string, editable in the Unity inspector.
 */
using UnityEngine;

public class FixGroupContent : MonoBehaviour
{
    public string path;
}
