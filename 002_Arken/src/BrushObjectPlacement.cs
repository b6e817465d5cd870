/*
 * Scatters copies of the selected preset at random points inside a circular brush while the mouse
 * drags. StartPlacement resets the lists and places the first object, then sets a minimum spacing
 * from that object's radius and the density option. Each Placing call makes one random attempt,
 * which CreateObject rejects if it falls too close to any earlier placement. EndPlacement records
 * every object placed in the stroke as one undoable creation. The placement sound rises in pitch
 * and falls in volume with each object placed.
 */
using FoW;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BrushObjectPlacement : IPlacementTool
{
	/// <summary>
	/// Minimum distance between placements; it is 0 while the first object is made, so that attempt
	/// always succeeds.
	/// </summary>
	float threshold;
	List<Vector2> placements;
	List<MapObjectUpgrade> allObjs;
	float pitch = 1f;
	/// <summary>
	/// Volume falls by 0.005 per object, down to 0.25.
	/// </summary>
	float volume = 1f;

	public bool CanForget()
	{
		return true;
	}

	public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		// If StartPlacement never ran, there is nothing to record.
		if (allObjs == null || placements == null)
			return;

		MapActionManager.AddAction(new MapActionCreate(allObjs.ToArray()));
	}

	public void Forget()
	{

	}

	public void Update(Vector2 mousePos)
	{

	}

	public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		if (allObjs == null || placements == null)
			return;

		if (CreateObject(currentPreset, mousePos, mapTileHolder))
		{
			// With randomise on or Shift held, a new random content item is selected after each
			// successful placement, so the next object can come from a different preset.
			if (MapPlacementOptions.randomise || InputManager.ShiftHeld)
			{
				SelectedContentManager.RandomSelectedContent();
				PlaceMapTile.instance.ChangeCurrentTile(SelectedContentManager.CurrentlySelectedPreset);
			}
				
		}
	}

	public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		allObjs = new List<MapObjectUpgrade>();
		placements = new List<Vector2>();

		threshold = 0;
		pitch = 1f;

		CreateObject(currentPreset, mousePos, mapTileHolder);

		// allObjs[0] always exists here, because the first attempt cannot be rejected. For
		// example, a radius of 1.28 and a density of 2 give a spacing of 0.64.
		threshold = UIUtilities.ObjectTrueRadius(allObjs[0].gameObject) / MapPlacementOptions.objectDensity;
	}

	bool CreateObject(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		// The offset is at most objectBrushSize / 2 from the cursor, so the brush size acts as a
		// diameter.
		Vector2 testPos = mousePos + (Random.insideUnitCircle * (MapPlacementOptions.objectBrushSize / 2));

		bool valid = true;

		// Each attempt checks every earlier placement in the stroke, so the cost grows with the
		// number of objects placed.
		foreach (Vector2 v in placements)
		{
			if (Vector2.Distance(testPos, v) < threshold)
			{
				valid = false;
				break;
			}
		}

		if (valid)
		{
			GameObject baseObj = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);

			baseObj.name = currentPreset.PresetName;
			baseObj.transform.position = testPos;

			DrasavoMapTileUpgradeBase tileInfo = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase(currentPreset, false), MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);

			tileInfo._brushType = MapOptions.PlacementType.Single;
			tileInfo._placementType = MapOptions.ObjectPlacementType.Object;


			tileInfo.TileInfo.SetMapLevel(MapOptions.mapLevel);
			tileInfo.TileInfo.SetPosition((Vector2)baseObj.transform.position);
			tileInfo.TileInfo.Blocking.SetColliderMode(MapPlacementOptions.colliderMode);

			tileInfo.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);

			if (InputManager.ShiftHeld || MapPlacementOptions.randomise)
			{
				// Hue, saturation and brightness are drawn within plus or minus the option ranges
				// around the preset's values. Rotation is set absolutely, and scale multiplies the
				// existing x scale.
				tileInfo.TileInfo.SetHue(Random.Range(currentPreset.Hue - MapPlacementOptions.randomHue, currentPreset.Hue + MapPlacementOptions.randomHue));
				tileInfo.TileInfo.SetSaturation(Random.Range(currentPreset.Saturation - MapPlacementOptions.randomSaturation, currentPreset.Saturation + MapPlacementOptions.randomSaturation));
				tileInfo.TileInfo.SetBrightness(Random.Range(currentPreset.Brightness - MapPlacementOptions.randomBrightness, currentPreset.Brightness + MapPlacementOptions.randomBrightness));
				tileInfo.TileInfo.SetRotation(Random.Range(-MapPlacementOptions.randomRotation, MapPlacementOptions.randomRotation));
				tileInfo.TileInfo.SetScale(Random.Range(MapPlacementOptions.randomScaleMin, MapPlacementOptions.randomScaleMax) * tileInfo.TileInfo.Scale.x);
			}

			if (MapPlacementOptions.playOnce)
			{
				tileInfo.TileInfo.Animation._triggered = true;
			}

			if (MapPlacementOptions.destroyAfterOnePlay)
			{
				tileInfo.TileInfo.Animation._destroyAfterOnePlay = true;
			}

			baseObj.GetComponent<MapObjectUpgrade>().Initialize(tileInfo);

			allObjs.Add(baseObj.GetComponent<MapObjectUpgrade>());
			placements.Add(testPos);

			UISoundManager.PlaySound(UISoundManager.SoundType.Placement, MapRaycast.MapToScreen(testPos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x, pitch, volume);
			// Starting from 1.0, pitch reaches its 1.6 cap after 120 objects, and volume reaches
			// 0.25 after 150.
			pitch = Mathf.Clamp(pitch + 0.005f, 1f, 1.6f);
			volume = Mathf.Clamp(volume - 0.005f, 0.25f, 1f);

			return true;
		}

		// A rejected attempt places nothing, and Placing skips the random content change.
		return false;
	}
}
