/*
 * Each frame casts a 2D ray leftward from the world origin, up to 100 units, and logs the hit
 * normal and the hit object's name.
 */
using UnityEngine;

public class DUMMYTESTSCRIPT : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
        RaycastHit2D raycastHit2D = Physics2D.Raycast(Vector2.zero, Vector2.left, 100f);
        // DrawRay draws from start to start plus direction, so the drawn line covers only the
        // first unit of the cast.
        Debug.DrawRay(Vector2.zero, Vector2.left);
        if (raycastHit2D.collider != null)
        {
            Debug.Log(raycastHit2D.normal.ToString() + " -- " + raycastHit2D.collider.gameObject.name);
        }
    }
}
