/*
 * Renders a square snapshot from this object's camera into its target texture, encodes it as JPG
 * inside a DrasavoImage and passes it to OnThumbnailCreated subscribers. GenerateThumbnail sets up
 * and enables the camera. A coroutine then waits one frame so the camera has rendered before its
 * pixels are read. The static thumbnailCreated flag stays false from the request until the event
 * has been raised.
 */
using System.Collections;
using UnityEngine;

public class CreateMapThumbnail : MonoBehaviour
{
    public static CreateMapThumbnail instance;

    public static bool thumbnailCreated;

    public event DrasavoImageEvent OnThumbnailCreated;

    void Awake()
    {
        instance = this;
    }

    public void GenerateThumbnail()
    {
        thumbnailCreated = false;

        Camera cam = GetComponent<Camera>();

        cam.enabled = true;

        cam.aspect = 1.0f;

        // Copying the main camera's orthographic size gives the thumbnail the same zoom as the
        // main view.
        cam.orthographicSize = CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize;

        cam.backgroundColor = MapOptions.backgroundColor;

        StartCoroutine(TakeSnapshot());
    }

    IEnumerator TakeSnapshot()
    {
        print("Taking snapshot!");

        yield return 0;

        Camera cam = GetComponent<Camera>();

        print("Camera: " + cam);

        RenderTexture rt = cam.targetTexture;

        RenderTexture.active = rt;

        print("Rendertexture: " + rt);

        // RGB24
        Texture2D shot = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
        shot.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0, false);
        Color32[] pixels = shot.GetPixels32();
        shot.SetPixels32(pixels);
        shot.Apply();

        DrasavoImage image = new DrasavoImage();
        image.SetTexRAW(shot.EncodeToJPG(), -1, -1, TextureFormat.ARGB32);

        Destroy(shot);
        RenderTexture.active = null; // Added to avoid errors
        rt.DiscardContents();
        cam.enabled = false;

        yield return 0;

        if (OnThumbnailCreated != null)
            OnThumbnailCreated(image);

        thumbnailCreated = true;
    }
}
