using UnityEngine;

/// <summary>
/// Holds only the empty default Start and Update methods.
/// </summary>
public class CombinedCreatorFolderButton : MonoBehaviour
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
