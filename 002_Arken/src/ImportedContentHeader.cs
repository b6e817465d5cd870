using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Empty component; it only marks the imported-content header object.
/// </summary>
public class ImportedContentHeader : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
