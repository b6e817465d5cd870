/*
 * Rescales a preset so its grid matches the map: the user clicks three grid points, and
 * CalculateGridSize turns their spacing into scale factors. SetPlacing(true) hooks left click to
 * SetPoint and right click to Reset. After the third point, releasing the left button ends
 * placement. Markers for clicked points are kept in pointObjsPlaced and moved every frame to
 * follow the camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapGridSizeScale : MonoBehaviour
{
	Vector2 point1;
	Vector2 point2;
	Vector2 point3;

	Dictionary<GameObject, Vector2> pointObjsPlaced;

	int pointsPlaced;

	bool selectingPoints;

	DrasavoTilePresetBase preset;
	public void Initialize(DrasavoTilePresetBase p)
	{
		preset = p;
		Reset();
	}
	void Update()
	{
		if (pointObjsPlaced != null)
		{
			foreach (GameObject g in pointObjsPlaced.Keys)
			{
				g.transform.position = MapRaycast.MapToScreen(pointObjsPlaced[g], CameraManagement.GetCamera(CameraManagement.Cameras.Main));
			}
		}
	}
	/// <summary>
	/// Destroys the markers and unhooks input through SetPlacing(false) before replacing the
	/// dictionary, so a right click during placement cancels it completely.
	/// </summary>
	public void Reset()
	{
		point1 = Vector2.zero;
		point2 = Vector2.zero;
		point3 = Vector2.zero;

		pointsPlaced = 0;

		if (pointObjsPlaced != null)
		{
			foreach (GameObject g in pointObjsPlaced.Keys)
			{
				Destroy(g);
			}
		}

		SetPlacing(false);

		pointObjsPlaced = new Dictionary<GameObject, Vector2>();
	}

	public void SetPlacing(bool placing)
	{
		if (placing)
		{
			InputManager.OnLeftClickDown += SetPoint;
			InputManager.OnRightClickDown += Reset;

			MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.GridScale, true);
			PlaceMapTile.isPlacingTile = true;
		}
		else
		{
			InputManager.OnLeftClickDown -= SetPoint;
			InputManager.OnRightClickDown -= Reset;

			MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, true);
			PlaceMapTile.isPlacingTile = false;
		}
	}
	public void SetPoint()
    {
		// Clicks over UI are ignored and do not count as points.
		if (MapRaycast.CursorOnUI)
        {
			return;
        }

		Vector2 point = MapRaycast.ScreenToWorldPoint(InputManager.MousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main));

		pointObjsPlaced.Add(Instantiate(Resources.Load("Prefabs/UI/Point"), InputManager.MousePosition, Quaternion.identity, CanvasManager.PopunderCanvas) as GameObject, point);

		// Only the first three clicks fill point1 to point3, but every click still adds a marker.
		switch (pointsPlaced)
		{
			case 0:
				point1 = point;
				break;
			case 1:
				point2 = point;
				break;
			case 2:
				point3 = point;
				break;
		}

		pointsPlaced++;

		if(pointsPlaced == 3)
        {
			//finish
			InputManager.OnLeftClickRelease += PlacementFinished;
		}
    }
	void PlacementFinished()
    {
		InputManager.OnLeftClickRelease -= PlacementFinished;
		SetPlacing(false);
    }

	/// <summary>
	/// Averages three horizontal and three vertical spacings, halving the point1-to-point3 gap
	/// because it spans two cells, then multiplies the preset's scale by 2.56 divided by each
	/// average. Example: x values 0, 1.28 and 2.56 give spacings 1.28, 1.28 and 1.28, so the
	/// horizontal multiplier is 2 and the x scale doubles. An average of zero makes the multiplier
	/// infinite.
	/// </summary>
	public void CalculateGridSize()
    {
		float horiFirstSum = point2.x - point1.x;
		float vertFirstSum = point1.y - point2.y;

		float horiSecondSum = (point3.x - point1.x) / 2f;
		float vertSecondSum = (point1.y - point3.y) / 2f; //differeing directions for second set of points so difference in different directions

		float horiThirdSum = point3.x - point2.x;
		float vertThirdSum = point2.y - point3.y;

		float gridScaleMultiHori = 2.56f / ((horiFirstSum + horiSecondSum + horiThirdSum) / 3f);
		float gridScaleMultiVert = 2.56f / ((vertFirstSum + vertSecondSum + vertThirdSum) / 3f);

		preset.SetScale(new SVector2(preset.Scale.x * gridScaleMultiHori, preset.Scale.y * gridScaleMultiVert), true);

		Reset();
		SetPlacing(false);
    }
}
