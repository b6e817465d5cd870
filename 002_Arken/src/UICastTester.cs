/*
 * Each frame, raycasts the pointer against the main canvas, then the popunder canvas, then the
 * canvas tagged MapCanvas. It stops at the first canvas with any hit and shows the top hit's
 * object name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UICastTester : MonoBehaviour
{
    public DrasavoText t;

    private void Update()
    {
        List<RaycastResult> hitGraphics = new List<RaycastResult>();
        CanvasManager.CanvasRaycaster.Raycast(InputManager.PointerData(), hitGraphics);

        if (hitGraphics.Count == 0)
        {
            CanvasManager.PopunderCanvas.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), hitGraphics);

            if (hitGraphics.Count == 0)
            {
                GameObject.FindGameObjectWithTag("MapCanvas").GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), hitGraphics);
                if (hitGraphics.Count == 0)
                {
                    // When all three canvases miss, the cursor becomes Droppable and the label
                    // keeps its previous text.
                    CursorManager.SetCursor(CursorManager.CursorHovering.Droppable);
                    return;
                }
            }
        }

        if (hitGraphics.Count == 0)
            t.Text = "NO HIT";
        else
            t.Text = hitGraphics[0].gameObject.name;
    }
}
