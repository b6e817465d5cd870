/*
 * A single click creates a note file pair and a map token that links to it. StartPlacement picks
 * an unused file name in the current map's notes folder and copies the note template, creating a
 * default "Empty token" template the first time. It then saves the note and its meta file and
 * places a ContentLink object that references the meta file. The other interface members do
 * nothing beyond EndPlacement clearing placingTile, and CreateNote has an empty body.
 */
using FoW;
using UnityEngine;
using UnityEngine.UI;

public class ContentLinkPlacement : IPlacementTool
{
	GameObject placingTile;

	public bool CanForget()
	{
		return true;
	}

	public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		placingTile = null;
	}

	public void Forget()
	{
		
	}

	public void Update(Vector2 mousePos)
	{
		
	}

	public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{

	}

	public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		Vector2 camPos = mousePos;
		

		// With no preset selected, clicking does nothing.
		if (currentPreset != null)
		{
			string presetName = currentPreset.PresetName;

			string adjustedName = Utilities.AllowableFilenameString(presetName);
			string adjustedMapName = Utilities.AllowableFilenameString(MapManagerUpgrade.CurrentMap.Name);

			
			int i = 1;
			// Existing files are skipped by adding a suffix. For example, if Goblin.rwnote exists,
			// Goblin_1 is tried next, then Goblin_2. The suffixed names are built from the raw
			// preset name. A map with no name uses the "New Map" folder.
			while (FilesManager.FileExists(FilePathLocation.ReturnNotesPath() + @"Map Notes/" + (string.IsNullOrEmpty(MapManagerUpgrade.CurrentMap.Name) ? "New Map" : adjustedMapName) + @"/" + adjustedName + ".rwnote"))
			{
				adjustedName = presetName + "_" + (i++).ToString();
			}


			// The default template is stored in MapPlacementOptions, so later placements reuse it.
			if (MapPlacementOptions.contentLinkPreset == null)
			{
				DrasavoNoteFieldCategory fields = new DrasavoNoteFieldCategory("Empty Token");
				fields.AddIconField(-1);

				MapPlacementOptions.contentLinkPreset = new DrasavoNoteUpgrade("Empty token", fields);
			}

			DrasavoNoteUpgrade newNote = DrasavoNoteUpgrade.NoteCopy(MapPlacementOptions.contentLinkPreset);
			newNote.SetName(adjustedName);

			// An icon field is added when missing, so SetIcon has a field to fill.
			if (!newNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldIcon)))
				newNote.Fields.AddIconField(0);

			newNote.SetIcon(currentPreset.TilePath);

			// The note and its meta share one base name. The ContentItem below points at the
			// .rwmeta path.
			DrasavoNoteUpgradeMeta meta = new DrasavoNoteUpgradeMeta(newNote);

			FilesManager.SaveFile(newNote, FilePathLocation.ReturnNotesPath() + @"Map Notes/" + (string.IsNullOrEmpty(MapManagerUpgrade.CurrentMap.Name) ? "New Map" : adjustedMapName) + @"/" + adjustedName + ".rwnote");
			FilesManager.SaveFile(meta, FilePathLocation.ReturnNotesPath() + @"Map Notes/" + (string.IsNullOrEmpty(MapManagerUpgrade.CurrentMap.Name) ? "New Map" : adjustedMapName) + @"/" + adjustedName + ".rwmeta");

			// The parent is found by the MapTileHolder tag rather than taken from the
			// mapTileHolder parameter.
			GameObject baseObj = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);

			if (MapOptions.SnapToGrid)
			{
				baseObj.transform.position = UIUtilities.MousePointToGridHalfCorner(camPos);
			}
			else
			{
				baseObj.transform.position = camPos;
			}

			DrasavoMapTileUpgradeBase tileInfo = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(
				new ContentItem(FilePathLocation.ReturnNotesPath() + @"Map Notes/" + (string.IsNullOrEmpty(MapManagerUpgrade.CurrentMap.Name) ? "New Map" : adjustedMapName) + @"/" + adjustedName + ".rwmeta", meta, false)), 
				MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);

			tileInfo._brushType = MapOptions.PlacementType.Single;
			tileInfo._placementType = MapOptions.ObjectPlacementType.ContentLink;

			tileInfo.TileInfo.SetPosition((Vector2)baseObj.transform.position);
			tileInfo.TileInfo.SetMapLevel(MapOptions.mapLevel);

			tileInfo.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);

			// Tokens whose note has a Controllable field are set to be stopped by movement
			// blockers.
			if (newNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldControllable)))
			{
				tileInfo.TileInfo.SetBlockedByMovementBlockers(true);
			}

			((DrasavoTilePresetContentLink)tileInfo.TileInfo).SetUseDefaultTint(false);
			((DrasavoTilePresetContentLink)tileInfo.TileInfo).SetVisibleOnLowerLevels(true);


			baseObj.name = currentPreset.PresetName;

			// Unlike the object brush, the random rotation here is added to the current rotation
			// rather than replacing it.
			if (InputManager.ShiftHeld)
			{
				tileInfo.TileInfo.SetHue(Random.Range(currentPreset.Hue - MapPlacementOptions.randomHue, currentPreset.Hue + MapPlacementOptions.randomHue));
				tileInfo.TileInfo.SetSaturation(Random.Range(currentPreset.Saturation - MapPlacementOptions.randomSaturation, currentPreset.Saturation + MapPlacementOptions.randomSaturation));
				tileInfo.TileInfo.SetBrightness(Random.Range(currentPreset.Brightness - MapPlacementOptions.randomBrightness, currentPreset.Brightness + MapPlacementOptions.randomBrightness));
				tileInfo.TileInfo.SetRotation(tileInfo.TileInfo.Rotation + Random.Range(-MapPlacementOptions.randomRotation, MapPlacementOptions.randomRotation));
				tileInfo.TileInfo.SetScale(Random.Range(MapPlacementOptions.randomScaleMin, MapPlacementOptions.randomScaleMax) * tileInfo.TileInfo.Scale.x);
			}

			Debug.Log("Attempting to place preset: " + tileInfo);

			// Initialize runs only after all preset settings are applied, then the creation is
			// recorded for undo.
			baseObj.GetComponent<MapObjectUpgrade>().Initialize(tileInfo);
			MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { baseObj.GetComponent<MapObjectUpgrade>() }));

			UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
		}
	}

	void CreateNote(DrasavoTilePresetBase preset)
	{
	}
}
