/*
 * Spawns two marker prefabs at start. Each frame after that, it snaps one marker to the centre of
 * the hex cell under the mouse and puts the other at the exact mouse world point, finding the
 * camera by its MainCamera tag.
 */
using System;
using UnityEngine;

public class HexGridObjCreation : MonoBehaviour
{
    public float modifier = 1.4f;

    private GameObject cellMarker;

    private GameObject cursorMarker;

    public Vector2 mousePos;

    private void Start()
    {
        this.cellMarker = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Marker")) as GameObject;
        this.cursorMarker = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Marker 1")) as GameObject;
    }

    private void Update()
    {
        Vector2 hexGridCoord = UIUtilities.GetHexGridCoord(GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().ScreenToWorldPoint(InputManager.mousePosition), 1.478132f);
        // The (int) casts truncate toward zero, so a coordinate of 2.9 becomes 2 and -0.5 becomes
        // 0 before the cell centre is computed.
        this.cellMarker.transform.position = UIUtilities.HexGridCoordToCenter((int)hexGridCoord.x, (int)hexGridCoord.y);
        // The Vector2 cast drops the z from ScreenToWorldPoint, so this marker is placed at z = 0.
        this.cursorMarker.transform.position = (Vector2)GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().ScreenToWorldPoint(InputManager.mousePosition);
    }
}
