/*
 * Gives a map object a fog-of-war viewer by adding a FoW.FogOfWarUnit on team 1 whose radius,
 * half-angle and direction follow the vision field. VisionStateChanged is the central step: it
 * enables the unit only while vision is on, fog is enabled with a mode other than None, and the
 * tile is visible or vision works while hidden. In Vision mode with simulated darkness it also
 * adds child effect prefabs and turns on a radius-1 tile light if the tile has none. Field,
 * option, hidden-state and movement events all lead into it or into a fog refresh. OnDestroy
 * unhooks everything, removes the unit and refreshes the fog.
 */
using UnityEngine;

public class MapObjectVisionAttachment : MonoBehaviour
{
    private DrasavoNoteFieldVision vision;
    private MapObjectUpgrade mapObj;
    private FoW.FogOfWarUnit fogComponent;
    private GameObject regularVisionEffectAttachment;
    private GameObject visionEffectAttachment;
    private GameObject tokenIcon;
    /// <summary>
    /// Set when MapChanged unhooks itself; the next Update hooks it back, so each object reacts to
    /// at most one map change per frame.
    /// </summary>
    private bool mapChanged;

    public void Initialize(DrasavoNoteFieldVision field, MapObjectUpgrade o)
    {
        vision = field;
        mapObj = o;
        mapChanged = false;
        fogComponent = this.gameObject.AddComponent<FoW.FogOfWarUnit>() as FoW.FogOfWarUnit;
        fogComponent.team = 1;
        fogComponent.innerRadius = 0.66f;
        fogComponent.lineOfSightMask = LayerMask.GetMask("Default", "InvisibleWall");
        fogComponent.parentTile = o;
        fogComponent.lineOfSightPenetration = -0.256f;

        vision.OnVisionStatusChanged += VisionStateChanged;
        FogOfWarOptions.OnSimulateDarknessChanged += VisionStateChanged;
        FogOfWarOptions.OnFogEnabled += FogEnabledChanged;
        o.MyTile.TileInfo.OnTransformUpdated += ObjectMoved;
        o.MyTile.TileInfo.OnHiddenUpdated += VisionStateChanged;
        MapManagerUpgrade.OnMapChanged += MapChanged;
        
        VisionStateChanged();
    }

    void MapChanged(Vector2 position, float radius, int mapLevel)
    {
        if (mapLevel != mapObj.MyTile.TileInfo.MapLevel)
        {
            return;
        }

        // Refreshes when the changed circle comes within vision range: a change 10 units away with
        // radius 3 and vision 8 gives 7 ≤ 8. A zero position with zero radius refreshes regardless
        // of distance.
        if (Vector2.Distance(position, transform.position) - radius <= vision.VisionDistanceSquares || (position == Vector2.zero && radius == 0))
        {
            ObjectMoved();
            // Unhooked from inside the handler; Update restores it next frame.
            MapManagerUpgrade.OnMapChanged -= MapChanged;
            mapChanged = true;
        }
    }

    void Update()
    {
        if (mapChanged)
        {
            MapManagerUpgrade.OnMapChanged += MapChanged;
            mapChanged = false;
        }
    }

    void FogEnabledChanged(bool val)
    {
        VisionStateChanged();
    }

    void VisionStateChanged()
    {
        if (vision.VisionActivated && FogOfWarOptions.fogMode != FogOfWarOptions.FogMode.None
            && (!mapObj.MyTile.TileInfo.Hidden || vision.VisionWorksWhileHidden)
            && FogOfWarOptions.fogEnabled)
        {
            fogComponent.enabled = true;
            fogComponent.radius = vision.VisionDistanceSquares;
            // The unit takes half the field of view, so a 90 degree FOV becomes 45.
            fogComponent.angle = (vision.VisionFOV / 2);
            // Direction is mirrored: a VisionDirection of 90 becomes 270.
            fogComponent.direction = (360 - vision.VisionDirection);
            if (FogOfWarOptions.fogMode == FogOfWarOptions.FogMode.Vision && FogOfWarOptions.simulateDarkness)
            {
                // This first destroys any night or dark effect, so the special effect below must
                // be created after it, never before.
                CreateRegularVisionAttachment();
                if (vision.NightVision)
                {
                    CreateNightVision();
                    // Night vision drops the radius-1 light, while dark vision and plain vision
                    // keep it.
                    RemoveRegularAttachmentLight();
                }
                else if (vision.DarkVision)
                {
                    CreateDarkVision();
                    CreateRegularAttachmentLight();
                }
                else
                {
                    CreateRegularAttachmentLight();
                }
            }
            else
            {
                // Fog is on but not in Vision mode with simulated darkness, so no effects or
                // helper light are kept; the unit itself stays enabled.
                RemoveVisionAttachmentEffect();
                RemoveRegularAttachmentLight();
                RemoveVisionAttachment();
            }
        }
        else
        {
            fogComponent.enabled = false;
            RemoveVisionAttachment();
            RemoveRegularAttachmentLight();
        }

        // Runs in every branch so the fog reflects the new unit settings.
        FogOfWarOptions.UpdateFog();
    }

    void CreateNightVision()
    {
        if (visionEffectAttachment != null)
        {
            Destroy(visionEffectAttachment);
        }
        visionEffectAttachment = Instantiate(Resources.Load("Prefabs/Map/NightvisionAttachment"), transform) as GameObject;
        visionEffectAttachment.transform.localPosition = Vector3.zero;
        visionEffectAttachment.GetComponent<MapObjectVisionMeshGen>().SetProperties(vision);
    }

    void CreateDarkVision()
    {
        if (visionEffectAttachment != null)
        {
            Destroy(visionEffectAttachment);
        }
        visionEffectAttachment = Instantiate(Resources.Load("Prefabs/Map/DarkvisionAttachment"), transform) as GameObject;
        visionEffectAttachment.transform.localPosition = Vector3.zero;
        visionEffectAttachment.GetComponent<MapObjectVisionMeshGen>().SetProperties(vision);
    }

    void CreateRegularVisionAttachment()
    {
        if (visionEffectAttachment != null)
        {
            Destroy(visionEffectAttachment);
        }
        if (regularVisionEffectAttachment != null)
        {
            Destroy(regularVisionEffectAttachment);
        }
        regularVisionEffectAttachment = Instantiate(Resources.Load("Prefabs/Map/RegularVisionAttachment"), transform) as GameObject;
        regularVisionEffectAttachment.transform.localPosition = Vector3.zero;
        // Scales with range: 6 squares gives a scale of 600 on each axis.
        regularVisionEffectAttachment.transform.localScale = Vector3.one * vision.VisionDistanceSquares * 100f;
    }

    void CreateRegularAttachmentLight()
    {
        // Only adds a light when the tile has none, so an existing light keeps its own radius.
        if (!mapObj.MyTile.TileInfo.HasLight)
        {
            mapObj.MyTile.TileInfo.SetLightRadius(1);
            mapObj.MyTile.TileInfo.SetHasLight(true);
        }
    }

    void RemoveRegularAttachmentLight()
    {
        // Only turns off a light of radius exactly 1, the radius CreateRegularAttachmentLight
        // sets; lights of other radii are left alone.
        if (mapObj.MyTile.TileInfo.HasLight && mapObj.MyTile.TileInfo.LightRadius == 1)
        {
            mapObj.MyTile.TileInfo.SetHasLight(false);
        }
    }

    void RemoveVisionAttachmentEffect()
    {
        if (visionEffectAttachment != null)
        {
            Destroy(visionEffectAttachment);
        }
    }
    void RemoveVisionAttachment()
    {
        if (visionEffectAttachment != null)
        {
            Destroy(visionEffectAttachment);
        }
        if (regularVisionEffectAttachment != null)
        {
            Destroy(regularVisionEffectAttachment);
        }
    }

    void ObjectMoved()
    {
        // Movement refreshes fog only while some fog mode is active.
        if (FogOfWarOptions.fogMode != FogOfWarOptions.FogMode.None)
        {
            FogOfWarOptions.UpdateFog();
        }
        if (tokenIcon != null)
        {
            tokenIcon.transform.position = MapRaycast.MapToScreen(transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Player));
        }
    }

    void OnDestroy()
    {
        vision.OnVisionStatusChanged -= VisionStateChanged;
        FogOfWarOptions.OnSimulateDarknessChanged -= VisionStateChanged;
        FogOfWarOptions.OnFogEnabled -= FogEnabledChanged;
        mapObj.MyTile.TileInfo.OnTransformUpdated -= ObjectMoved;
        MapManagerUpgrade.OnMapChanged -= MapChanged;
        mapObj.MyTile.TileInfo.OnHiddenUpdated -= VisionStateChanged;

        if (tokenIcon != null)
        {
            Destroy(tokenIcon);
        }
        // Removes the unit added in Initialize before the fog is recomputed.
        Destroy(GetComponent<FoW.FogOfWarUnit>());
        if (FogOfWarOptions.fogEnabled && FogOfWarOptions.fogMode == FogOfWarOptions.FogMode.Vision)
            FogOfWarOptions.UpdateFog();
    }

    /// <summary>
    /// Enabling or disabling the object changes what is seen, so the fog is refreshed while fog is
    /// enabled in Vision mode.
    /// </summary>
    void OnDisable()
    {
        if (FogOfWarOptions.fogEnabled && FogOfWarOptions.fogMode == FogOfWarOptions.FogMode.Vision)
            FogOfWarOptions.UpdateFog();
    }

    void OnEnable()
    {
        if (FogOfWarOptions.fogEnabled && FogOfWarOptions.fogMode == FogOfWarOptions.FogMode.Vision)
            FogOfWarOptions.UpdateFog();
    }
}
