/*
 * Reveals fog of war inside a rectangle the user drags out. StartPlacement spawns a green
 * selection sprite and a size indicator, and Placing stretches the sprite from the start corner to
 * the cursor. EndPlacement records an action and unfogs the rectangle on both the main and the
 * player camera, then calls Forget to destroy the preview objects. A drag with no StartPlacement
 * does nothing, because placingTile stays null.
 */
using FoW;
using UnityEngine;
using UnityEngine.UI;

public class BoxDragFogPlacement : IPlacementTool
{
	GameObject placingTile;
	Vector2 startPos;
	Vector2 endPos;

	/// <summary>
	/// startCoord is fixed at the start of the drag; Update and Placing refresh currentCoord for
	/// the size indicator.
	/// </summary>
	Vector2 startCoord, currentCoord;

	GameObject xByX;

	public bool CanForget()
	{
		return true;
	}

	public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		if (placingTile != null)
		{
			// The recorded action carries no map objects, because this tool creates none.
			MapActionManager.AddAction(new MapActionFogOfWar(new MapObjectUpgrade[0]));

			// The corners go around the rectangle in order, so the polygon never crosses itself
			// whichever way the user dragged.
			Vector2[] boxPoints  = new Vector2[4] { startPos, new Vector2(startPos.x, endPos.y), endPos, new Vector2(endPos.x, startPos.y) };

			// Both cameras' FogOfWar components get the same polygon, so the two views stay in
			// step.
			CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWar>().Unfog(boxPoints, false);
			CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FogOfWar>().Unfog(boxPoints, false);

			Forget();
		}
	}

	public void Forget()
	{
		Object.Destroy(placingTile);
		placingTile = null;

		Object.Destroy(xByX);
		xByX = null;
	}

	public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		if (placingTile != null)
		{
			if (MapOptions.SnapToGrid)
			{
				endPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
			}
			else
			{
				endPos = mousePos;
			}

			placingTile.transform.position = UIUtilities.TilableGridCenterPoint(startPos, endPos);

			Vector2 size = endPos - startPos;
			// When snapping, both corners are cell centres, so one cell (1.28) is added to cover
			// the end cells fully; for example, a start and end in the same cell give a size of 0
			// + 1.28, which is exactly one cell.
			size = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) + (MapOptions.SnapToGrid ? new Vector2(1.28f, 1.28f) : new Vector2(0, 0));

			placingTile.GetComponent<SpriteRenderer>().size = size;

			currentCoord = UIUtilities.GridPosition(mousePos);
		}
	}

	public void Update(Vector2 mousePos)
	{
		if (MapOptions.SnapToGrid)
		{
			mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
		}

		currentCoord = UIUtilities.GridPosition(mousePos);

		if (xByX != null)
		{
			xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);

			int xs = (int)currentCoord.x - (int)startCoord.x;
			int ys = (int)currentCoord.y - (int)startCoord.y;

			xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(xs), Mathf.Abs(ys), -1);
		}
	}

	public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
	{
		placingTile = GameObject.Instantiate(Resources.Load("Prefabs/Map/SelectionArea"), mapTileHolder) as GameObject;

		placingTile.GetComponent<SpriteRenderer>().color = Color.green;

		if (MapOptions.SnapToGrid)
		{
			startPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
		}
		else
		{
			startPos = mousePos;
		}

		if (MapOptions.SnapToGrid)
		{
			endPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
		}
		else
		{
			endPos = mousePos;
		}

		placingTile.transform.position = UIUtilities.TilableGridCenterPoint(startPos, endPos);

		Vector2 size = endPos - startPos;
		size = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) + (MapOptions.SnapToGrid ? new Vector2(1.28f, 1.28f) : new Vector2(0, 0));

		placingTile.GetComponent<SpriteRenderer>().size = size;

		// endPos equals startPos here, so the indicator starts at 0 by 0.
		startCoord = UIUtilities.GridPosition(endPos);
		currentCoord = UIUtilities.GridPosition(endPos);

		// A new indicator is created on each drag; Forget destroys it.
		xByX = GameObject.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform) as GameObject;
	}
}
