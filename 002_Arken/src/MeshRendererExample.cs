/*
 * Spins the object about Y at 50 degrees per second, reversing when the rotation quaternion's y
 * component passes 0.8 or falls under 0.3.
 */
using UnityEngine;

public class MeshRendererExample : MonoBehaviour
{
    private float dir = 1.0f;

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0.0f, dir, 0.0f) * 50f * Time.deltaTime);
        if (transform.rotation.y > 0.8)
        {
            dir = -1.0f;
        }

        if (transform.rotation.y < 0.3)
        {
            dir = 1.0f;
        }
    }
}
