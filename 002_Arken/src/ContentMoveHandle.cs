/*
 * Shows a draggable screen-space handle for one point of a map object's shape. Initialize projects
 * that point to the screen and subscribes the handle to cancel, delete and right-click input and
 * to a static removal event. DeleteMe drops those subscriptions and parks the handle under the
 * condemn pile. Between DragStart and DragStop, Update writes the dragged position back into a
 * repeatable preset and refreshes the shape; otherwise the handle follows its point. A single
 * right-click on a polygon line with more than two points offers removal of the point.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ContentMoveHandle : MonoBehaviour, IPointerDownHandler {
	Vector3 myHandlePos;
	bool positionDragging;

	MapObjectUpgrade obj;
	ArkenTilePresetBase myPreset;
	int myPoint;

	public Image myImg;

	public void Initialize(ArkenTilePresetBase preset, int point, MapObjectUpgrade o) {
		myPreset = preset;
		myPoint = point;
		obj = o;


		// Repeatable points are local to the object, so they go through obj.transform; tileable
		// points are offset by the preset Position instead. A failed lookup only logs the point
		// count and index and leaves myHandlePos unset.
		if (preset is ArkenTilePresetRepeatable) { // arken shape
			try {
				myHandlePos = MapRaycast.MapToScreen(o.transform.TransformPoint((Vector3)((ArkenTilePresetRepeatable)myPreset).Points[myPoint].ToVector2()), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
			}
			catch {
				Debug.Log("Error with preset: " + preset, o.gameObject);
				Debug.Log(((ArkenTilePresetRepeatable)myPreset).Points.Count.ToString() + " -- " + myPoint.ToString());
			}
		} else if (preset is ArkenTilePresetTileable) { // tileable shape
			myHandlePos = MapRaycast.MapToScreen(((ArkenTilePresetTileable)myPreset).Points[myPoint].ToVector2() + preset.Position.ToVector2(), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
		}

		// These subscriptions are mirrored in DeleteMe and OnDestroy, so the static events drop
		// the handle however it goes away.
		InputManager.OnRightClick += DeleteMeFromRightClick;
		InputManager.OnCancel += DeleteMe;
		InputManager.OnDelete += DeleteMe;
		OnPointRemoved += DeleteMe;

		SetHovered(false);
	}

	/// <summary>
	/// Every live handle subscribes DeleteMe here, so one RemoveCurrentHandles call dismisses them
	/// all.
	/// </summary>
	static event VoidEvent OnPointRemoved;
	public static void RemoveCurrentHandles() {
		if (OnPointRemoved != null)
			OnPointRemoved();
	}

	public void DragStart() {
		positionDragging = true;
		MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] { obj }));
	}

	void DeleteMe() {
		InputManager.OnRightClick -= DeleteMeFromRightClick;
		InputManager.OnCancel -= DeleteMe;
		InputManager.OnDelete -= DeleteMe;
		OnPointRemoved -= DeleteMe;

		transform.parent = Condemner.condemnPile;
	}
	void DeleteMeFromRightClick() {
		// A right-click over UI leaves the handle in place.
		if (!MapRaycast.CursorOnUI) {
			DeleteMe();
		}
	}

	public void DragStop() {
		positionDragging = false;

		// Only repeatable presets re-derive their position and shape after a drag.
		if (myPreset is ArkenTilePresetRepeatable) {
			((ArkenTilePresetRepeatable)myPreset).UpdateCorrectPosition();
			obj.RefreshTransforms();
			obj.RefreshShape();
		}

		// The handle's own screen position is sent to the world and back, snapped to grid points
		// when enabled.
		if (MapOptions.SnapToGrid) {
			myHandlePos = MapRaycast.MapToScreen(UIUtilities.MousePointToGridCustomCorner(MapRaycast.ScreenToWorldPoint(transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), MapOptions.gridSnappingPoints), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
		} else {
			myHandlePos = MapRaycast.MapToScreen(MapRaycast.ScreenToWorldPoint(transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
		}

		MapManagerUpgrade.MapChanged(TileHolder.instance.transform.position, TileHolder.instance.totalObjectRadius, myPreset.MapLevel); // relabel everything
	}

	private void Update() {

		// Line brushes remap the handle index when the point list switches between 3 and 51
		// entries. With 51 points, index 1 becomes 25 and 2 becomes 50; with 3 points, the
		// reverse. The casts assume a repeatable preset whenever the brush is Line.
		if (obj.MyTile._brushType == MapOptions.PlacementType.Line) {
			if (((ArkenTilePresetRepeatable)myPreset).Points.Count == 3) {
				if (myPoint == 50)
					myPoint = 2;
				if (myPoint == 25)
					myPoint = 1;
			} else if (((ArkenTilePresetRepeatable)myPreset).Points.Count == 51) {// we need to move both to stay within the allowed range
				if (myPoint == 1)
					myPoint = 25;
				if (myPoint == 2)
					myPoint = 50;
			}
		}

		try {
			// Dragging position
			if (!MapMovement.MapMoving && positionDragging) {
				// Snapping the transform first makes the local conversion below use the snapped
				// spot.
				if (MapOptions.SnapToGrid)
					transform.position = MapRaycast.MapToScreen(UIUtilities.MousePointToGridCustomCorner(MapRaycast.ScreenToWorldPoint(transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), MapOptions.gridSnappingPoints), CameraManagement.GetCamera(CameraManagement.Cameras.Main));


				if (myPreset is ArkenTilePresetRepeatable) {
					SVector2 pos = new SVector2(obj.transform.InverseTransformPoint(MapRaycast.ScreenToWorldPoint(transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main))));

					// A point that moved 0.001 units or less is not rewritten, so a still handle
					// causes no per-frame SetPoint or line recalculation.
					if (Vector2.Distance(pos.ToVector2(), ((ArkenTilePresetRepeatable)myPreset).Points[myPoint].ToVector2()) > 0.001f) {
						((ArkenTilePresetRepeatable)myPreset).SetPoint(myPoint, pos);
						if (obj.MyTile._brushType == MapOptions.PlacementType.Line)
							((ArkenTilePresetRepeatable)myPreset).RecalculateLinePoints();
					}
				} else if (myPreset is ArkenTilePresetTileable) { // tileable shape
					// This raw point value is overwritten later in the same frame, since a
					// dragging handle takes the mouse position below.
					myHandlePos = ((ArkenTilePresetTileable)myPreset).Points[myPoint].ToVector2();
				}

				obj.RefreshShape();
			}
		} catch (System.Exception e) {
			// Failure details are logged and the exception is thrown again.
			Debug.Log("Error with contnet handle point: " + myPoint.ToString() + " -- " + ((ArkenTilePresetRepeatable)myPreset).Points.Count.ToString());


			Debug.Log("My object: " + obj?.ToString());
			Debug.Log("My transform: " + transform?.ToString());
			Debug.Log("My preset: " + myPreset?.ToString());
			Debug.Log("Content type: " + myPreset.GetType()?.ToString());
			if (myPreset is ArkenTilePresetRepeatable) {
				Debug.Log("My point: " + ((ArkenTilePresetRepeatable)myPreset).Points[myPoint]?.ToString());
			}
			throw e;
		}

		try {
			// Position
			if (!positionDragging) {
				// An idle tileable handle keeps its previous myHandlePos. Any exception in this
				// block is swallowed and the handle stays where it was.
				if (myPreset is ArkenTilePresetRepeatable)
					myHandlePos = MapRaycast.MapToScreen(obj.transform.TransformPoint((Vector3)((ArkenTilePresetRepeatable)myPreset).Points[myPoint].ToVector2()), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
			} else if (MapOptions.SnapToGrid) {
				myHandlePos = MapRaycast.MapToScreen(UIUtilities.MousePointToGridCustomCorner(MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), MapOptions.gridSnappingPoints), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
			} else {
				myHandlePos = InputManager.mousePosition;
			}
		} catch { }

		transform.position = myHandlePos;
	}

	public void SetHovered(bool val) {
		// Unhovered handles use the light color at alpha 0.8.
		myImg.color = val ? UISettings.UIHighlightColor : UISettings.UILightColor;
		if (!val)
			myImg.color = new Color(myImg.color.r, myImg.color.g, myImg.color.b, 0.8f);
	}

	public void OnPointerDown(PointerEventData eventData) {
		// With the point count above 2, removal leaves a polygon line at least two points.
		if (eventData.button == PointerEventData.InputButton.Right && eventData.clickCount == 1 && obj.MyTile._placementType == MapOptions.ObjectPlacementType.Line && obj.MyTile._brushType == MapOptions.PlacementType.Polygon && ((ArkenTilePresetRepeatable)obj.MyTile.TileInfo).Points.Count > 2) {
			RightClickMenu2 rcm = UIUtilities.RightClickMenu("Line point");

			rcm.SetCustomButton("Remove point", new RightClickProperty("Remove Point"));
			// ProcessRightClick stays subscribed until the menu closes or the handle turns out to
			// be destroyed.
			RightClickButton2.OnButtonPressed += ProcessRightClick;
			rcm.OnMenuClosed += RCMenuClosed;
		}
	}

	private void ProcessRightClick(RightClickProperty p) {
		// A destroyed handle compares false in Unity and unsubscribes itself when an event reaches
		// it.
		if (!this) {
			RightClickButton2.OnButtonPressed -= ProcessRightClick;

			return;
		}

		if (p.Command == "Remove Point") {
			Debug.Log("Removing point!", gameObject);

			// The preset action is added before RemovePoint changes the preset, as in DragStart.
			MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] { obj }));

			((ArkenTilePresetRepeatable)myPreset).RemovePoint(myPoint);

			MapManagerUpgrade.MapChanged(Vector2.zero, 0f, MapOptions.mapLevel);

			((ArkenTilePresetRepeatable)myPreset).ShapeAlterRequired();

			// Destroying the handle lets OnDestroy drop its input subscriptions.
			Destroy(gameObject);
		}
	}

	void RCMenuClosed() {
		RightClickButton2.OnButtonPressed -= ProcessRightClick;
	}
	
	private void OnDestroy() {
		InputManager.OnRightClick -= DeleteMeFromRightClick;
		InputManager.OnCancel -= DeleteMe;
		InputManager.OnDelete -= DeleteMe;
		OnPointRemoved -= DeleteMe;
	}
}
