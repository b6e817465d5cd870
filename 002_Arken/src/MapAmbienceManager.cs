/*
 * Keeps static registries of ambience emitters, grouped by the preset content they play, and of
 * listener map objects, and turns them into queued ambience volumes. Initialize creates both
 * collections and hooks the map events, so it must run before any register call; a cleared map
 * empties both registries. A listener move, or an emitter registration while listeners exist,
 * starts a recompute. Each recompute filters the emitters for every active listener and visits
 * them nearest first. It ray-casts for sound-blocking map objects between listener and emitter,
 * and hands each unblocked emitter's distance-scaled volume, times the map ambience option, to the
 * ambience player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapAmbienceManager : MonoBehaviour
{
	/// <summary>
	/// True while at least one listener is registered; LoadMapAmbiences checks it so emitter
	/// registrations only recompute when someone can hear.
	/// </summary>
	private static bool hasListeners;

	/// <summary>
	/// A preset key stays only while its emitter list is non-empty, because DeregisterAmbience
	/// drops emptied keys.
	/// </summary>
	private static Dictionary<ContentItem, List<MapObjectUpgrade>> _ambiences;

	private static List<MapObjectUpgrade> _listeners;

	public static void Initialize()
	{
		// Fresh collections replace any earlier ones, so registrations made before this call are
		// lost, and register calls made before the first call have no collection to use.
		_ambiences = new Dictionary<ContentItem, List<MapObjectUpgrade>>();
		_listeners = new List<MapObjectUpgrade>();
		hasListeners = false;
		// Volumes are rechecked whenever a listener token moves or the listener set changes; a map
		// cleared for another starts with no emitters or listeners.
		MapManagerUpgrade.OnListenerPositionChanged -= MapPositionUpdated;
		MapManagerUpgrade.OnListenerPositionChanged += MapPositionUpdated;
		// Each handler is removed before it is added, so repeated Initialize calls leave a single
		// subscription.
		MapManagerUpgrade.OnMapCleared -= NewMapLoaded;
		MapManagerUpgrade.OnMapCleared += NewMapLoaded;
	}

	public static void NewMapLoaded()
	{
		_ambiences.Clear();
		_listeners.Clear();
		hasListeners = false;
	}

	public static void LoadMapAmbiences()
	{
		if (hasListeners)
		{
			MapPositionUpdated();
		}
	}

	public static void RegisterListener(MapObjectUpgrade u)
	{
		// A listener registered twice is stored once.
		if (!_listeners.Contains(u))
		{
			_listeners.Add(u);
		}
		hasListeners = true;
	}

	public static void DeregisterListener(MapObjectUpgrade u)
	{
		_listeners.Remove(u);
		// The flag follows the list, so once the last listener leaves, emitter registrations stop
		// triggering recomputes.
		hasListeners = _listeners.Count > 0;
	}

	/// <summary>
	/// Emitters are grouped by the ambience preset they play, looked up by path as the object's own
	/// volume pass does.
	/// </summary>
	public static void RegisterAmbience(MapObjectUpgrade u)
	{
		ContentItem preset = ArkenLibraryUpgrade.GetContentForRelativeFilePath(u.MyTile.TileInfo.Ambience.Path);
		// Tiles whose ambience path resolves to no content are not registered at all.
		if (preset == null)
		{
			return;
		}
		if (!_ambiences.ContainsKey(preset))
		{
			_ambiences.Add(preset, new List<MapObjectUpgrade>());
		}
		if (!_ambiences[preset].Contains(u))
		{
			_ambiences[preset].Add(u);
		}
		// A new emitter is heard at once if any listener is registered.
		LoadMapAmbiences();
	}

	public static void DeregisterAmbience(MapObjectUpgrade u)
	{
		// The keys are copied first because emptied groups are removed inside the loop, which
		// enumerating Keys directly would not allow.
		foreach (ContentItem key in _ambiences.Keys.ToList())
		{
			_ambiences[key].Remove(u);
			if (_ambiences[key].Count == 0)
			{
				_ambiences.Remove(key);
			}
		}
	}

	private static void MapPositionUpdated()
	{
		Dictionary<ContentItem, float> presetVolumes = new Dictionary<ContentItem, float>();
		foreach (ContentItem key in _ambiences.Keys)
		{
			presetVolumes.Add(key, 0f);
		}
		List<Vector3> listenerPoints = new List<Vector3>();
		foreach (MapObjectUpgrade listener in _listeners)
		{
			listenerPoints.Add(new Vector3(listener.transform.position.x, listener.transform.position.y, listener.MyTile.TileInfo.MapLevel));
		}
		if (_listeners.Count == 0)
		{
			if (DisplayManager.PlayerScreenActivated)
			{
				listenerPoints.Add(new Vector3(CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position.x, CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position.y, MapOptions.mapLevel));
			}
			else
			{
				listenerPoints.Add(new Vector3(CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position.x, CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position.y, MapOptions.mapLevel));
			}
		}
		foreach (MapObjectUpgrade listener in _listeners)
		{
			// Inactive listener objects add nothing.
			if (!listener.gameObject.activeSelf)
			{
				continue;
			}
			Dictionary<ContentItem, List<MapObjectUpgrade>> emittersInRange = new Dictionary<ContentItem, List<MapObjectUpgrade>>();
			foreach (ContentItem preset in _ambiences.Keys)
			{
				foreach (MapObjectUpgrade emitter in _ambiences[preset])
				{
					// An emitter is kept only if it is active and on the listener's map level
					// unless it plays on all levels. It must also be visible unless it plays while
					// hidden, and inside its time-of-day window with both ends included. Its x-y
					// distance, with z ignored by the Vector2 conversion, may not exceed its
					// falloff radius.
					if (!emitter.gameObject.activeSelf || (listener.MyTile.TileInfo.MapLevel != emitter.MyTile.TileInfo.MapLevel && !emitter.MyTile.TileInfo.Ambience.PlayOnAllLevels) || (emitter.MyTile.TileInfo.Hidden && !emitter.MyTile.TileInfo.Ambience.PlayWhileHidden) || (AmbientLight.timeOfDay < emitter.MyTile.TileInfo.Ambience.ActiveTimeMin) || (AmbientLight.timeOfDay > emitter.MyTile.TileInfo.Ambience.ActiveTimeMax) || (Vector2.Distance(listener.transform.position, emitter.transform.position) > emitter.MyTile.TileInfo.Ambience.FalloffRadius))
					{
						continue;
					}
					if (!emittersInRange.ContainsKey(preset))
					{
						emittersInRange.Add(preset, new List<MapObjectUpgrade>());
					}
					emittersInRange[preset].Add(emitter);
				}
			}
			foreach (ContentItem preset in emittersInRange.Keys)
			{
				// Within one preset, emitters are visited nearest first.
				foreach (MapObjectUpgrade emitter in emittersInRange[preset].OrderBy((MapObjectUpgrade x) => Vector2.Distance(x.transform.position, listener.transform.position)))
				{
					bool blocked = false;
					Vector2 origin = new Vector2(listener.transform.position.x, listener.transform.position.y);
					float distance = Vector2.Distance(origin, emitter.transform.position);
					// Casts along the listener-to-emitter segment against layer mask bit 8 only,
					// and every hit along it is examined, not just the first.
					RaycastHit2D[] hit = Physics2D.RaycastAll(origin, (Vector2)emitter.transform.position - origin, distance, (1 << 8));
					for (int i = 0; i < hit.Length; i++)
					{
						// Hits on the emitter's grandparent object are ignored.
						if (!(hit[i].collider.gameObject == emitter.transform.parent.parent.gameObject))
						{
							// The map object is looked up on the collider's own object first, then
							// on its parent.
							MapObjectUpgrade mapObjectUpgrade = hit[i].collider.gameObject.GetComponent<MapObjectUpgrade>();
							if (mapObjectUpgrade == null)
							{
								mapObjectUpgrade = hit[i].collider.transform.parent.gameObject.GetComponent<MapObjectUpgrade>();
							}
							// Only sound-blocking objects on the emitter's map level can block.
							if (mapObjectUpgrade.MyTile.TileInfo.Blocking.Sound && mapObjectUpgrade.MyTile.TileInfo.MapLevel == emitter.MyTile.TileInfo.MapLevel)
							{
								bool blocks = true;
								if (hit[i].collider is EdgeCollider2D && mapObjectUpgrade.MyTile.TileInfo is DrasavoTilePresetRepeatable && mapObjectUpgrade.MyTile.TileInfo.Blocking.OneWay)
								{
									// The signed angle runs from the ray direction to the wall's
									// direction at the hit point, taken in the wall's local space;
									// its sign shows which side the sound crosses from, and the
									// one-way setting lets one sign through.
									float angle = Vector2.SignedAngle((Vector2)emitter.transform.position - origin, ((DrasavoTilePresetRepeatable)mapObjectUpgrade.MyTile.TileInfo).DirectionAtPosition(mapObjectUpgrade.transform.InverseTransformPoint(hit[i].point)));
									if ((mapObjectUpgrade.MyTile.TileInfo.Blocking.OneWayDirection && angle < 0f) || (!mapObjectUpgrade.MyTile.TileInfo.Blocking.OneWayDirection && angle > 0f))
									{
										blocks = false;
									}
								}
								if (blocks)
								{
									blocked = true;
									// One blocking hit is enough, so the scan stops.
									break;
								}
							}
						}
					}
					if (!blocked && AmbiencePlayer.ContainsAmbiencePresetFile(emitter.MyTile.TileInfo.Ambience.Path))
					{
						// The distance volume is scaled by the global option; for example 0.4 with
						// the option at 0.5 queues 0.2.
						AmbiencePlayer.SetQueuedVolume(preset, GetVolumeForDistance(distance, emitter) * MapOptions.mapAmbienceVolume);
					}
				}
			}
		}
	}

	/// <summary>
	/// Gives full volume inside Radius, falls linearly to zero at FalloffRadius and is zero beyond.
	/// Example: Radius 2, FalloffRadius 6, Volume 0.8 and distance 4 give a range of 4 and (1 -
	/// 2/4) * 0.8 = 0.4. When FalloffRadius is not above Radius the ramp branch is never entered,
	/// so its division never sees zero.
	/// </summary>
	private static float GetVolumeForDistance(float distance, MapObjectUpgrade u)
	{
		if (distance < u.MyTile.TileInfo.Ambience.Radius)
		{
			return u.MyTile.TileInfo.Ambience.Volume;
		}
		if (distance < u.MyTile.TileInfo.Ambience.FalloffRadius)
		{
			float falloffRange = u.MyTile.TileInfo.Ambience.FalloffRadius - u.MyTile.TileInfo.Ambience.Radius;
			return (1f - (distance - u.MyTile.TileInfo.Ambience.Radius) / falloffRange) * u.MyTile.TileInfo.Ambience.Volume;
		}
		return 0f;
	}
}
