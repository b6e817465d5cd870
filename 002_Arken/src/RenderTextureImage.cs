using UnityEngine;
using UnityEngine.UI;

public class RenderTextureImage : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Shows whatever render texture the camera tagged MainCamera targets, read only once at
        // Start.
        GetComponent<RawImage>().texture = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>().targetTexture;
    }

}
