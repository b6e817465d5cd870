/*
 * Renders an ambience-preset tile. SetImage stores the preset and renderer, gives sprite renderers
 * a sprite cut from the shared ambience texture, tints the material through _HueColor and makes
 * sure a 2D collider exists. SetImage must run first, because AboveLevel, AtLevel and BelowLevel
 * read the stored fields. Those three methods swap the material and visibility according to the
 * preset's level relative to MapOptions.mapLevel and the layer filters. ClearRenderer destroys the
 * generated sprite or texture.
 */
using UnityEngine;

public class TileRendererAmbiencePreset : ITileRenderer
{
	private DrasavoTilePresetAmbiencePreset myPreset;

	private Renderer myRenderer;

	public Renderer MyRenderer()
	{
		return myRenderer;
	}

	public void UpdateImageProperties()
	{
	}

	public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
	{
		// The as cast leaves myPreset null for any other preset type, and the level methods
		// dereference it, so callers must pass an ambience preset.
		myPreset = preset as DrasavoTilePresetAmbiencePreset;
		myRenderer = renderer;
		if (renderer is SpriteRenderer)
		{
			((SpriteRenderer)renderer).sprite = UIUtilities.CreateFullRectSpriteFromTexture(TextureReference.instance.ambiencePresetSprite);
		}
		// Hue, saturation and brightness fill the colour's first three channels and opacity fills
		// alpha.
		renderer.material.SetColor("_HueColor", new Color(preset.Hue, preset.Saturation, preset.Brightness, preset.Opacity));
		// The collider is only added when none exists, so repeated SetImage calls reuse it.
		if (renderer.gameObject.GetComponent<Collider2D>() == null)
		{
			renderer.gameObject.AddComponent<BoxCollider2D>();
		}
	}

	public void AboveLevel()
	{
		// Only the level directly above gets the faded tile, at alpha 0.33. For example, with
		// mapLevel 2 a preset on level 3 fades, while one on level 4 falls to the shadow branch
		// unless shadows are hidden.
		if (myPreset.MapLevel == MapOptions.mapLevel + 1 && MapOptions.upperLevelTransparency)
		{
			myRenderer.enabled = true;
			myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
			myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, 0.33f));
		}
		else if (!MapOptions.hideLevelShadows)
		{
			myRenderer.enabled = true;
			myRenderer.material = Resources.Load("Materials/ObjectShadow") as Material;
			myRenderer.material.SetFloat("_ShadowStrength", MapOptions.upperLevelShadowStregth);
		}
		else
		{
			myRenderer.enabled = false;
		}
		// The layer filters only apply if the branch above left the renderer on. Object-layer
		// tiles hide under onlyShowTerrain, and terrain tiles hide under onlyShowObjectLayer.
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
		myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
		Color color = new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, myPreset.Opacity);
		myRenderer.material.SetColor("_HueColor", color);
		if (!myPreset.OnTerrainLayer)
		{
			myRenderer.enabled = !MapOptions.onlyShowTerrain;
			return;
		}
		myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
	}

	public void BelowLevel()
	{
		if (MapOptions.hideLowerLevel)
		{
			myRenderer.enabled = false;
			return;
		}
		myRenderer.enabled = true;
		myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
		// Darkening lowers only the brightness channel, so 0.5 becomes 0.467.
		Color color = new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness - (MapOptions.darkenLowerLevel ? 0.033f : 0f), myPreset.Opacity);
		myRenderer.material.SetColor("_HueColor", color);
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
		// Sprite renderers free their created sprite, and other renderers free their material's
		// main texture.
		if (myRenderer is SpriteRenderer)
		{
			Object.Destroy(((SpriteRenderer)myRenderer).sprite);
		}
		else
		{
			Object.Destroy(myRenderer.material.mainTexture);
		}
	}

	public void HiddenUpdate(bool update)
	{
		// Guards against a destroyed renderer and writes enabled only when the value changes.
		if (!(myRenderer == null) && myRenderer.enabled != update)
		{
			myRenderer.enabled = update;
		}
	}

	public void UpdateCollider()
	{
	}
}
