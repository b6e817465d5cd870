/*
 * Shows the main camera's x and y in the text each frame, finding the camera by tag at start.
 */
using UnityEngine;

using TMPro;

public class MapCoOrdinates : MonoBehaviour
{
    public TextMeshProUGUI myText;
    public Transform cam;

    private void Start()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera").transform;
    }

    private void Update()
    {
        myText.text = ((Vector2)cam.position).ToString();
    }
}
