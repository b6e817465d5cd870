/*
 * Draws a sprite drop shadow for an object preset. SetDropShadow ensures a SpriteRenderer with the
 * shadow material, picks the tile or animation-frame sprite, sizes the shadow and then calls
 * PositionUpdate. Later PositionUpdate calls move, rescale and retint the shadow. The renderer is
 * cached in a field, so the retint in PositionUpdate happens only after SetDropShadow has found a
 * renderer.
 */
using UnityEngine;

public class TileDropShadowObject : ITileDropShadow
{
	private SpriteRenderer r;

	public void SetDropShadow(GameObject shadow, DrasavoTilePresetBase preset)
	{
		// A null shadow object makes the call do nothing.
		if (!(shadow == null))
		{
			r = shadow.GetComponent<SpriteRenderer>();
			if (r == null)
			{
				r = shadow.AddComponent<SpriteRenderer>();
			}
			// Loads the material only when the current material's name lacks the shadow name, so
			// repeat calls keep the existing material.
			if (!r.material.name.Contains("ObjectDropShadow"))
			{
				r.material = (Resources.Load("Materials/ObjectDropShadow") as Material);
			}
			// Black tint whose alpha is the shadow strength.
			r.material.color = new Color(0f, 0f, 0f, preset.DropShadowProperties.ShadowStrength);
			DrasavoTileUpgrade tileForPreset = LoadedTiles.GetTileForPreset(preset);
			// With no loaded tile for the preset, the method returns before setting a sprite, a
			// scale or a position.
			if (tileForPreset == null)
			{
				return;
			}
			if (preset.Category == DrasavoTileUpgrade.TileCategory.Animated)
			{
				// A frame index past the end of the animation list falls back to frame 0.
				if (preset.Animation._currentFrame >= tileForPreset.AnimationContent.Count)
				{
					r.sprite = tileForPreset.AnimationContent[0].GetTiledSprite();
				}
				else
				{
					r.sprite = tileForPreset.AnimationContent[preset.Animation._currentFrame].GetTiledSprite();
				}
			}
			else
			{
				r.sprite = tileForPreset.ObjectContent.GetTiledSprite();
			}
			shadow.transform.localScale = Vector3.one * preset.DropShadowProperties.ShadowSize;
			PositionUpdate(shadow, preset);
		}
	}

	/// <summary>
	/// Places the shadow at the preset's temporary position plus the direction offset.
	/// </summary>
	public void PositionUpdate(GameObject shadow, DrasavoTilePresetBase preset)
	{
		shadow.transform.position = preset.TempPosition + preset.DropShadowProperties.DropShadowDirectionVector;
		shadow.transform.localScale = Vector3.one * preset.DropShadowProperties.ShadowSize;
		if (r != null)
		{
			r.material.color = new Color(0f, 0f, 0f, preset.DropShadowProperties.ShadowStrength);
		}
	}

	/// <summary>
	/// Removes only the renderer and leaves the shadow GameObject in place.
	/// </summary>
	public void ClearDropShadow(GameObject shadow)
	{
		Object.Destroy(shadow.GetComponent<SpriteRenderer>());
	}
}
