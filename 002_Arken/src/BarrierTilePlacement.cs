/*
 * Builds a light, vision, sound and movement blocking polyline one vertex at a time on a single
 * map object. StartPlacement creates that object and its Repeatable preset on the first click and
 * appends a vertex on every click. Placing appends more vertices while Shift is held, and Update
 * stretches a live segment from the last vertex to the cursor. Forget finishes the barrier: with
 * two or more vertices it is refreshed and recorded as an undoable creation, otherwise it is
 * condemned. The fields wallTile, preset and positions hold the barrier in progress between these
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BarrierTilePlacement : IPlacementTool
{
	/// <summary>
	/// A non-null wallTile means a barrier is under construction, so CanForget reports false until
	/// Forget clears it.
	/// </summary>
	GameObject wallTile;
	bool placing;
	DrasavoTilePresetRepeatable preset;
	/// <summary>
	/// Holds only the vertices already placed; while building, the LineRenderer has one extra
	/// trailing position that follows the cursor.
	/// </summary>
	List<Vector3> positions;
	/// <summary>
	/// Both are reset to the newest vertex, so the size indicator measures cells from the last
	/// vertex rather than from the first.
	/// </summary>
	Vector2 startCoord, currentCoord;

	GameObject xByX;
	int oldOverlayState;

	public bool CanForget()
	{
		return (wallTile == null);
	}

	public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{

	}

	public void Forget()
	{
		if (xByX != null)
		{
			GameObject.Destroy(xByX);
			xByX = null;
		}

		// If no barrier was started, only the indicator is removed.
		if (positions == null || wallTile == null)
			return;

		// Trimming to positions.Count drops the cursor-following point that Update appends, so the
		// final line ends at the last real vertex.
		wallTile.GetComponent<LineRenderer>().positionCount = positions.Count;

		// A single click gives one vertex and no segment, so that object is condemned instead of
		// kept.
		if (positions.Count > 1)
		{
			// The pivot is moved to the middle of the final points before the refresh, so the
			// object's position reflects the whole barrier.
			wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetPivot(UIUtilities.TrueMiddlePoint(((DrasavoTilePresetRepeatable)wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo).Points), true);
			((DrasavoTilePresetRepeatable)wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo).CorrectPivotOffset();
			wallTile.GetComponent<MapObjectUpgrade>().FullRefresh();
			wallTile.GetComponent<MapObjectUpgrade>().TriggerMapChange();

			MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { wallTile.GetComponent<MapObjectUpgrade>() }));
		}
		else
		{
			Condemner.Condemn(wallTile.GetComponent<MapObjectUpgrade>(), false);
		}

		

		// Clearing wallTile makes the next StartPlacement begin a new barrier and lets CanForget
		// return true.
		wallTile = null;

		

		UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);


		placing = false;

		MapOptions.SetOverlaySetting("Barrier", oldOverlayState);
	}

	public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		// Every call made while Shift is held adds the cursor as a vertex, which allows a barrier
		// to be traced freehand.
		if (InputManager.ShiftHeld && wallTile != null)
		{
			
			if (MapOptions.SnapToGrid)
			{
				positions.Add(UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints));
			}
			else
			{
				positions.Add(mousePos);
			}

			preset.SetPoints(positions.ToArray());
			preset.SetPivot(UIUtilities.TrueMiddlePoint(preset.Points), true);

			// Both coordinates are reset so the indicator restarts at 0 by 0 from the new vertex.
			startCoord = UIUtilities.GridPosition(mousePos);
			currentCoord = UIUtilities.GridPosition(mousePos);

			wallTile.GetComponent<MapObjectUpgrade>().RefreshShape();
		}
	}

	public void Update(Vector2 mousePos)
	{
		if (MapOptions.SnapToGrid)
		{
			mousePos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
		}

		if (wallTile != null)
		{
			// The extra slot at index positions.Count is the cursor; for example, with 3 vertices
			// the renderer has 4 positions, and index 3 tracks the mouse.
			wallTile.GetComponent<LineRenderer>().positionCount = positions.Count + 1;
			wallTile.GetComponent<LineRenderer>().SetPosition(positions.Count, mousePos);


			currentCoord = UIUtilities.GridPosition(mousePos);
		}

		if (xByX != null)
		{
			// The indicator sits 100 screen units to the right of the cursor.
			xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);

			// The int casts truncate toward zero, and Mathf.Abs turns the differences into cell
			// counts whatever the drag direction.
			int xs = (int)currentCoord.x - (int)startCoord.x;
			int ys = (int)currentCoord.y - (int)startCoord.y;

			xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(xs), Mathf.Abs(ys), -1);
		}
	}

	public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		if (MapOptions.SnapToGrid)
		{
			mousePos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
		}

		// Only the first click builds the object; later clicks skip to appending a vertex.
		if (wallTile == null)
		{
			wallTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);

			// The preset width of 0.05 matches the renderer's widthMultiplier set below.
			preset = new DrasavoTilePresetRepeatable(true, 0.05f);
			preset.SetWidth(0.05f);
			preset.SetMapLevel(MapOptions.mapLevel);
			// The blocking flags are copied from MapPlacementOptions once, when the barrier is
			// created, so later option changes do not alter a barrier already in progress.
			preset.Blocking.SetBlockingEnabled(true);
			preset.Blocking.SetLightBlocking(MapPlacementOptions.blockLight);
			preset.Blocking.SetVisionBlocking(MapPlacementOptions.blockVision);
			preset.Blocking.SetSoundBlocking(MapPlacementOptions.blockSound);
			preset.Blocking.SetToggleable(MapPlacementOptions.blockToggleable);
			preset.Blocking.SetMovementBlocking(MapPlacementOptions.blockMovement);


			preset.Blocking.SetOneWayBlocking(MapPlacementOptions.blockOneWay);
			preset.Blocking.SetOneWayDirection(MapPlacementOptions.blockOneWayDirection);

			preset.DropShadowProperties._shadowActive = false;

			DrasavoMapTileUpgradeBase tileInfo = new DrasavoMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Line, MapOptions.PlacementType.Polygon);

			wallTile.GetComponent<MapObjectUpgrade>().Initialize(tileInfo);
			positions = new List<Vector3>();

			LineRenderer renderer = wallTile.GetComponent<LineRenderer>();

			// Both positions start at the click; Update then points index 1 at the cursor.
			renderer.positionCount = 2;
			renderer.SetPosition(0, mousePos);
			renderer.SetPosition(1, mousePos);

			renderer.widthMultiplier = 0.05f;
		}

		positions.Add(mousePos);
		preset.SetPoints(positions.ToArray());
		preset.SetPivot(UIUtilities.TrueMiddlePoint(preset.Points), true);

		startCoord = UIUtilities.GridPosition(mousePos);
		currentCoord = UIUtilities.GridPosition(mousePos);

		wallTile.GetComponent<MapObjectUpgrade>().RefreshShape();

		// One indicator is shared for the whole barrier and is destroyed in Forget.
		if (xByX == null)
			xByX = GameObject.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform) as GameObject;

		// Notifies the map manager of a change on the barrier's map level.
		MapManagerUpgrade.MapChanged(Vector2.zero, 0, preset.MapLevel);
	}
}
