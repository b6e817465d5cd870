using UnityEngine;

/// <summary>
/// Pressing Escape on any frame quits the application.
/// </summary>
public class EscapeToExit : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
