/*
 * Rebuilds its camera's render texture at start and on each display update, sized to the camera's
 * viewport share of the screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapRenderTexture : MonoBehaviour {

	void Start () {
		SetNewRenderTextureSize();
		
		DisplayManager.OnDisplayUpdated += SetNewRenderTextureSize;
	
	}
	
	void OnDestroy()
	{
		DisplayManager.OnDisplayUpdated -= SetNewRenderTextureSize;
	}
	
	void SetNewRenderTextureSize()
	{
		if(GetComponent<Camera>().targetTexture != null)
		{
			GetComponent<Camera>().targetTexture.Release();
		}
		// With a 1920-pixel-wide screen and a rect width of 0.5 the texture is 960 pixels wide,
		// rounded down; the old texture is released before this.
		RenderTexture newRenderTexture = new RenderTexture(Mathf.FloorToInt(Screen.width * GetComponent<Camera>().rect.width), Mathf.FloorToInt(Screen.height * GetComponent<Camera>().rect.height), 24, RenderTextureFormat.ARGB32);
		GetComponent<Camera>().targetTexture = newRenderTexture;
	}
}
