/*
 * Keeps the object horizontally centred, bobbing up to 500 pixels above and below screen centre.
 */
using UnityEngine;

public class SinMovement : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        transform.position = new Vector3(Screen.width/2, (Screen.height/2) + (Mathf.Sin(Time.time)*500f), 0);
    }
}
