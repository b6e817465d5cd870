/*
 * Holds a single public string field named tag and has no behaviour.
 */
using UnityEngine;

public class ForceTag : MonoBehaviour
{
    public string tag;
}
