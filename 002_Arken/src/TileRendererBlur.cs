/*
 * Renders blur tiles. SetImage gives sprite renderers the first frame of the built-in "Blur"
 * asset, loads the Blur material sized by the preset's BlurStrength, and adds a collider when
 * editing is allowed. AtLevel and BelowLevel call SetImage again, so the sprite and material are
 * rebuilt on each level change.
 */
using UnityEngine;

public class TileRendererBlur : ITileRenderer
{
	private DrasavoTilePresetTileableBlur myPreset;

	private Renderer myRenderer;

	private bool ignoreTOD;

	private bool subscribed;

	public Renderer MyRenderer()
	{
		return myRenderer;
	}

	public void UpdateImageProperties()
	{
		// A fresh material is loaded on each call, so a changed BlurStrength shows on the next
		// call.
		myRenderer.material = Resources.Load("Materials/Blur") as Material;
		myRenderer.material.SetFloat("_Size", myPreset.BlurStrength);
	}

	public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
	{
		myPreset = preset as DrasavoTilePresetTileableBlur;
		myRenderer = renderer;
		if (myRenderer is SpriteRenderer)
		{
			((SpriteRenderer)myRenderer).sprite = LoadedTiles.GetBuiltInAsset("Blur").FirstFrame.GetSprite(false);
		}
		UpdateImageProperties();
		// A collider is added only if none exists and the preset is not super-locked, or the user
		// is an admin. Super-locked blur tiles therefore cannot be hit by non-admin users.
		if (!(renderer.gameObject.GetComponent<Collider2D>() != null) && (!preset.SuperLocked || AccountManager.AdminUser))
		{
			renderer.gameObject.AddComponent<BoxCollider2D>();
		}
	}

	public void AboveLevel()
	{
		// Blur tiles on any higher level are hidden.
		myRenderer.enabled = false;
		if (!myPreset.OnTerrainLayer && myRenderer.enabled)
		{
			myRenderer.enabled = !MapOptions.onlyShowTerrain;
		}
		else if (myPreset.OnTerrainLayer && myRenderer.enabled)
		{
			myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
		}
	}

	public void AtLevel()
	{
		myRenderer.enabled = true;
		// Re-running SetImage reapplies the sprite and Blur material, and adds a collider if one
		// is missing and allowed.
		SetImage(myPreset, myRenderer);
		if (!myPreset.OnTerrainLayer)
		{
			myRenderer.enabled = !MapOptions.onlyShowTerrain;
			return;
		}
		myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
	}

	public void BelowLevel()
	{
		// Unlike ambience tiles, lower-level blur tiles get no darkening.
		if (MapOptions.hideLowerLevel)
		{
			myRenderer.enabled = false;
			return;
		}
		myRenderer.enabled = true;
		SetImage(myPreset, myRenderer);
		if (!myPreset.OnTerrainLayer)
		{
			myRenderer.enabled = !MapOptions.onlyShowTerrain;
			return;
		}
		myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
	}

	public void OnRendererRemoved()
	{
	}

	public void ClearRenderer()
	{
	}

	public void HiddenUpdate(bool update)
	{
		// Skips a destroyed renderer and writes enabled only when the value changes.
		if (!(myRenderer == null) && myRenderer.enabled != update)
		{
			myRenderer.enabled = update;
		}
	}

	public void UpdateCollider()
	{
	}
}
