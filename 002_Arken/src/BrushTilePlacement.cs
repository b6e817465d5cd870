/*
 * Paints a textured brush stroke and turns it into one Tileable map object. StartPlacement sets
 * the movement threshold, loads the tile's tiled texture and places the first preview cap. Placing
 * lays caps at even steps along each cursor movement, and each cap records its position in
 * brushPoints. EndPlacement re-centres those points on their middle, builds a single preset and
 * map object from them, records it for undo and destroys the preview caps. A non-null brushes list
 * means a stroke is active.
 */
using FoW;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BrushTilePlacement : IPlacementTool
{
	/// <summary>
	/// This is the end of the last interpolated segment; the next segment starts here.
	/// </summary>
	Vector2 lastPoint;
	float threshold;

	List<SVector2> brushPoints;
	Texture2D brushTexture;
	float texScale;

	List<GameObject> brushes;
	DrasavoTilePresetBase myPreset;

	public bool CanForget()
	{
		// Forgetting is allowed only when no stroke is in progress.
		return brushes == null;
	}

	public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		if (brushes == null)
			return;


		// The points become offsets from trueMid, and the preset is positioned at trueMid. For
		// example, if trueMid is (1,0), the points (0,0) and (2,0) become (-1,0) and (1,0).
		SVector2 trueMid = UIUtilities.TrueMiddlePoint(brushPoints);
		for (int i = 0; i < brushPoints.Count; i++)
		{
			brushPoints[i].x -= trueMid.x;
			brushPoints[i].y -= trueMid.y;
		}


		DrasavoTilePresetTileable preset = new DrasavoTilePresetTileable(currentPreset, false);
		preset.SetPosition(trueMid, false);
		preset.SetScale(1);
		preset.SetRotation(0);
		preset.SetPoints(brushPoints);
		preset.SetBrushWidth(MapPlacementOptions.tileBrushWidth);
		preset.SetOpacity(MapPlacementOptions.tileOpacity);
		preset.SetMapLevel(MapOptions.mapLevel);
		preset.SetSoftBrush(MapPlacementOptions.tileSoftBrush);

		GameObject baseObj = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
		DrasavoMapTileUpgradeBase tileInfo = new DrasavoMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Tile, MapOptions.PlacementType.Brush);

		tileInfo.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);

		baseObj.GetComponent<MapObjectUpgrade>().Initialize(tileInfo);
		MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { baseObj.GetComponent<MapObjectUpgrade>() }));

		// The preview caps are only temporary and are destroyed once the real object exists.
		foreach (GameObject g in brushes)
		{
			GameObject.Destroy(g);
		}

		// Clearing brushes ends the stroke, so later Placing calls return early.
		brushes = null;

		UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
	}

	public void Forget()
	{
		// lastPoint is reset only when no stroke is active.
		if (brushes == null)
			lastPoint = Vector2.zero;
	}

	public void Update(Vector2 mousePos)
	{

	}

	public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		if (brushes == null)
			return;

		// Moves shorter than the threshold (width × 2.56 / 50) are ignored.
		if (Vector2.Distance(mousePos, lastPoint) > threshold)
		{
			// diff holds the segment's start point, despite its name.
			var diff = lastPoint;

			lastPoint = mousePos;

			float bufferDist = 0;

			// Caps are placed from diff toward the new point every width × 2.56 / 10. For example,
			// with a width of 1 the step is 0.256, so a move of 0.6 puts caps at distances 0,
			// 0.256 and 0.512. The end point is capped as the start of the next segment.
			while (bufferDist < Vector2.Distance(diff, lastPoint))
			{
				SetPoint(currentPreset, Vector2.Lerp(diff, lastPoint, bufferDist / Vector2.Distance(diff, lastPoint)));

				bufferDist += MapPlacementOptions.tileBrushWidth * 2.56f / 10f;
			}
		}
	}

	public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		Debug.Log("Attempting to brush preset: " + currentPreset);

		// The threshold is one fifth of the cap spacing used in Placing.
		threshold = MapPlacementOptions.tileBrushWidth * 2.56f / 50f;

		brushPoints = new List<SVector2>();

		DrasavoTilePresetTileable preset = new DrasavoTilePresetTileable(currentPreset, false);
		myPreset = preset;
		preset.SetScale(1);
		preset.SetPosition(new Vector2(0, 0));
		preset.SetScale(1);
		preset.SetRotation(0);
		preset.SetPoints(new List<SVector2>());

		DrasavoTileUpgrade tileInfo = LoadedTiles.GetTileForPreset(currentPreset);

		// Animated presets take their texture from the first animation entry.
		brushTexture = preset.Category == DrasavoTileUpgrade.TileCategory.Animated ? tileInfo.AnimationContent[0].GetTiledTexture() : tileInfo.ObjectContent.GetTiledTexture();

		// The first cap goes at the click point, through CreateLineSection.
		lastPoint = mousePos;

		CreateLineSection(currentPreset);
	}

	void SetPoint(DrasavoTilePresetBase tilePreset, Vector2 pos)
	{
		CreateCap(pos, LoadedTiles.GetTileForPreset(tilePreset));
	}

	void CreateLineSection(DrasavoTilePresetBase tilePreset)
	{
		// Allocating brushes here is what marks the stroke as active.
		brushes = new List<GameObject>();

		CreateCap(lastPoint, LoadedTiles.GetTileForPreset(tilePreset));
	}

	void CreateCap(Vector2 position, DrasavoTileUpgrade tile)
	{
		// Caps are created with no parent, outside the map tile holder.
		GameObject g = GameObject.Instantiate(Resources.Load("Prefabs/Map/MapBrushCap"), null) as GameObject;

		g.transform.position = position;
		g.transform.localScale = Vector3.one * 0.95f * MapPlacementOptions.tileBrushWidth;

		g.GetComponent<MeshRenderer>().material = Resources.Load(MapPlacementOptions.tileSoftBrush ? "Materials/WorldSpaceBrushSoft" : "Materials/WorldSpaceBrush") as Material;
		Material m = g.GetComponent<MeshRenderer>().material;

		m.SetTexture("_TiledTex", brushTexture);
		m.SetColor("_TintColor", myPreset.Tint);
		// The tile opacity travels in the alpha channel of _HueColor.
		m.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, MapPlacementOptions.tileOpacity));
		// The z component scales with the texture width; for example, a 512-pixel texture gives
		// 100 / 512, about 0.195.
		m.SetVector("_BaseScale", new Vector4(1, 1, 100f / (float)brushTexture.width, 1));
		m.SetFloat("_TexRatio", (float)brushTexture.height / (float)brushTexture.width);

		brushes.Add(g);
		// brushes and brushPoints grow together, one entry per cap.
		brushPoints.Add(new SVector2(position));
	}
}
