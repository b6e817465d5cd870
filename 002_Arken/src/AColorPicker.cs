using UnityEngine;

/// <summary>SKELETON: declared so the build gets past declarations; the core helper writes it.</summary>
public class AColorPicker : MonoBehaviour
{
}
