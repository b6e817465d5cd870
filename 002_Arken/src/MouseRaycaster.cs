/*
 * Each frame, casts a ray through the mouse position from myCam. For every 2D collider hit, it
 * uses reflection to call public parameterless methods named MouseOver, MouseDown or MouseUp on
 * each component of that collider's GameObject.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class MouseRaycaster : MonoBehaviour
{
    public Camera myCam;
    public GraphicRaycaster uiCaster;
    // Start is called before the first frame update
    void Start()
    {

    }

    void Update()
    {
        ObjectRaycast();
    }

    void ObjectRaycast()
    {
        var ray = myCam.ScreenPointToRay(InputManager.mousePosition);

        // RaycastAll returns every collider along the ray, so overlapping objects all get the
        // calls, not just the nearest one.
        var allHits = Physics2D.RaycastAll(ray.origin, ray.direction);
        foreach (RaycastHit2D item in allHits)
        {
            foreach (var comp in item.collider.GetComponents<Component>())
            {

                Type thisType = comp.GetType();
                // MouseOver is invoked on every frame the pointer stays over the collider; there
                // is no separate enter or exit call.
                MethodInfo mthd = thisType.GetMethod("MouseOver");
                if (mthd != null)
                {
                    mthd.Invoke(comp, null);
                }

                // The button state comes straight from Input, so MouseDown and MouseUp fire only
                // on the single frame the left button is pressed or released.
                if(Input.GetMouseButtonDown(0))
                {
                    mthd = thisType.GetMethod("MouseDown");
                    if (mthd != null)
                    {
                        mthd.Invoke(comp, null);
                    }
                }
                if (Input.GetMouseButtonUp(0))
                {
                    mthd = thisType.GetMethod("MouseUp");
                    if (mthd != null)
                    {
                        mthd.Invoke(comp, null);
                    }
                }
            }
        }
    }

}
