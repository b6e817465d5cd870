using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Carries no behaviour of its own.
/// </summary>
public class IgnoreLayout : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
}
