using UnityEngine;

/// <summary>
/// Unity component with empty Start and Update; it adds no behaviour when attached.
/// </summary>
public class LauncherTest : MonoBehaviour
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
