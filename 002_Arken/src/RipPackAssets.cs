/*
 * Empty component; adding it in the editor also adds an InstallLocationManager to the same
 * GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(InstallLocationManager))]
public class RipPackAssets : MonoBehaviour
{
}
