/*
 * Holds links to a gizmo sprite, a Unity light and a 2D light, with private helpers that recolor
 * the 2D light or set the Unity light's intensity.
 */
using UnityEngine;

public class LightObject : MonoBehaviour
{
	public SpriteRenderer gizmo;

	public Light myLight;

	public ZippyLights2D my2DLight;

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void ChangeLightColour(Color c)
	{
		my2DLight.vertexColor = c;
		my2DLight.ForceUpdate();
	}

	private void ChangeLightIntensity(float intensity)
	{
		myLight.intensity = intensity;
	}
}
