/*
 * Draws a line drop shadow for a repeatable preset with a LineRenderer in local space.
 * SetDropShadow copies the preset's points, adds short lead-in and lead-out points when there are
 * at least two points, applies the shadow material and an alpha gradient that fades the ends, and
 * then calls PositionUpdate. PositionUpdate moves the shadow and sets the widths from the preset
 * width, tapers and shadow size, and it uses the renderer cached by SetDropShadow.
 */
using UnityEngine;

public class TileDropShadowRepeatable : ITileDropShadow
{
	private LineRenderer r;

	public void SetDropShadow(GameObject shadow, DrasavoTilePresetBase preset)
	{
		r = shadow.GetComponent<LineRenderer>();
		if (r == null)
		{
			r = shadow.AddComponent<LineRenderer>();
		}
		r.useWorldSpace = false;
		// The preset is cast with as, so the code relies on the preset being repeatable.
		DrasavoTilePresetRepeatable repeatablePreset = preset as DrasavoTilePresetRepeatable;
		// With two or more points, four extra positions are added: two before the first point and
		// two after the last point.
		if (repeatablePreset.Points.Count >= 2)
		{
			r.positionCount = repeatablePreset.Points.Count + 4;
			// The outer lead-in sits 0.25 width back along the first segment, and the inner
			// lead-in sits 0.05 width back. For example, points (0,0) and (1,0) with width 2 give
			// (-0.5,0) and (-0.1,0).
			Vector2 outerLeadIn = repeatablePreset.Points[0].ToVector2() + (repeatablePreset.Points[1].ToVector2() - repeatablePreset.Points[0].ToVector2()).normalized * repeatablePreset.Width * -0.25f;
			Vector2 innerLeadIn = repeatablePreset.Points[0].ToVector2() + (repeatablePreset.Points[1].ToVector2() - repeatablePreset.Points[0].ToVector2()).normalized * repeatablePreset.Width * -0.05f;
			r.SetPosition(0, outerLeadIn);
			r.SetPosition(1, innerLeadIn);
			for (int i = 0; i < repeatablePreset.Points.Count; i++)
			{
				// The preset points are shifted by 2 to follow the lead-ins.
				r.SetPosition(i + 2, repeatablePreset.Points[i].ToVector2());
			}
			// Mirrors the lead-ins past the last point along the direction of the final segment,
			// at 0.05 width and then 0.25 width beyond the end.
			r.SetPosition(r.positionCount - 2, repeatablePreset.Points[repeatablePreset.Points.Count - 1].ToVector2() + (repeatablePreset.Points[repeatablePreset.Points.Count - 2].ToVector2() - repeatablePreset.Points[repeatablePreset.Points.Count - 1].ToVector2()).normalized * repeatablePreset.Width * -0.05f);
			r.SetPosition(r.positionCount - 1, repeatablePreset.Points[repeatablePreset.Points.Count - 1].ToVector2() + (repeatablePreset.Points[repeatablePreset.Points.Count - 2].ToVector2() - repeatablePreset.Points[repeatablePreset.Points.Count - 1].ToVector2()).normalized * repeatablePreset.Width * -0.25f);
		}
		else
		{
			// With zero or one point, the points are copied with no lead-in or lead-out.
			r.positionCount = repeatablePreset.Points.Count;
			for (int i = 0; i < repeatablePreset.Points.Count; i++)
			{
				r.SetPosition(i, repeatablePreset.Points[i].ToVector2());
			}
		}
		r.material = (Resources.Load("Materials/WallDropShadowMat") as Material);
		// The alpha rises from 0 to 1 over the first 0.2% of the line and falls back to 0 over the
		// last 0.2%, so the ends fade out.
		Gradient gradient = new Gradient();
		gradient.mode = GradientMode.Blend;
		gradient.SetKeys(new GradientColorKey[2]
		{
			new GradientColorKey(Color.white, 0f),
			new GradientColorKey(Color.white, 1f)
		}, new GradientAlphaKey[4]
		{
			new GradientAlphaKey(0f, 0f),
			new GradientAlphaKey(1f, 0.002f),
			new GradientAlphaKey(1f, 0.998f),
			new GradientAlphaKey(0f, 1f)
		});
		r.colorGradient = gradient;
		PositionUpdate(shadow, preset);
	}

	public void PositionUpdate(GameObject shadow, DrasavoTilePresetBase preset)
	{
		DrasavoTilePresetRepeatable drasavoTilePresetRepeatable = preset as DrasavoTilePresetRepeatable;
		shadow.transform.position = preset.TempPosition + preset.DropShadowProperties.DropShadowDirectionVector;
		// Doubles the preset width and scales it by shadow size, and the start and end widths also
		// apply the tapers. For example, width 1, start taper 0.5 and size 1 give a start width of
		// 1.
		r.widthMultiplier = drasavoTilePresetRepeatable.Width * 2f * preset.DropShadowProperties.ShadowSize;
		r.startWidth = drasavoTilePresetRepeatable.Width * 2f * drasavoTilePresetRepeatable.StartTaper * preset.DropShadowProperties.ShadowSize;
		r.endWidth = drasavoTilePresetRepeatable.Width * 2f * drasavoTilePresetRepeatable.EndTaper * preset.DropShadowProperties.ShadowSize;
		if (r != null)
		{
			r.material.color = new Color(0f, 0f, 0f, preset.DropShadowProperties.ShadowStrength);
		}
	}

	public void ClearDropShadow(GameObject shadow)
	{
		// Removes only the LineRenderer and leaves the shadow GameObject in place.
		Object.Destroy(shadow.GetComponent<LineRenderer>());
	}
}
