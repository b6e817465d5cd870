/*
 * Holds the full description of one placeable tile preset: the base tile it draws (name, pack,
 * creator, path, type, category), its transform, colour and chroma-key settings, lighting,
 * blocking, drop shadow, animation and effects, plus the library flags used when presets are saved
 * and listed. Presets are built from library metadata, legacy or live map tiles, plain names or
 * another preset; each of these constructors first calls SetDefaultParameters, then fills fields,
 * then calls LegacyFix. Most setters write a field and then raise a matching event so whatever
 * draws or manages the placed object can refresh, and several also play enabled Sound Trigger
 * effects whose trigger fits the change. Static helpers make stripped copies for export, file
 * loading and placement. On deserialization one callback restores defaults before fields are read,
 * and a second fills nulls and upgrades legacy effect, blocking, collider and drop-shadow data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crosstales.FB;

/// <summary>
/// Serializable, so every field without NonSerialized is written out, including private legacy
/// fields such as _effects, _baseName and _dropShadowLegacyUpgrade; renaming or retyping a field
/// changes what older saved data can fill in.
/// </summary>
[Serializable()]
public class DrasavoTilePresetBase
{
    // Name of the preset, visible in library
    protected string                _name;
    // Keeping track of base name for when we do incremental saves
    private string                  _baseName;
    // Flag used to determine whether or not this preset can be made permanent via the Library, or if it is used for confiramtion purposes i.e. delete confirm
    protected bool                  _editable;
    // Flag used to determine if this preset should be visible
    protected bool                  _visibleInLibrary;
    // Flag used to determine if this preset has been made in the editor or is an officially provided piece of content
    protected bool                  _official;
    // NOT TO BE USED FOR LOTS OF THINGS, BUT BASICALLY TO SAY THIS HAS JUST BEEN LOADED IN FOR OUR USE, I.E. SELECTED TILE INFO/SAVED IN FAVOURITES
    protected bool                  _imported;
    // Version number to be used when we save the file via increments
    protected int                   _version;
    // Name of base tile we are basing this preset on
    protected string                _tileName;
    // Pack the tile is from
    protected string                _tilePack;
    // Creator of thepack
    protected string                _tileCreator;
    // File path of the base tile
    protected string                _tilePath;
    // Type of tile the presets are based off
    protected DrasavoTile.TileType    _tileType;
    // Tile category i.e. image/video/animated
    protected DrasavoTileUpgrade.TileCategory _category;
    // Flag to determine where its placed by default (i.e. object/terrain)
    protected MapOptions.ObjectPlacementType _defaultPlacementType;
    // Tile placement
    protected SVector2              _position;
    /// <summary>
    /// Stored in image-quality-multiplied units: SetPivot(Vector2) multiplies on the way in and the
    /// Pivot getter divides on the way out.
    /// </summary>
    protected SVector2              _pivot;
    protected float                 _rotation;
    protected SVector2              _scale;
    /// <summary>
    /// Runtime-only state from here to _tempRotationSet is left out of serialization, so a loaded
    /// preset starts unselected, not moving, and with no saved pre-effect transform.
    /// </summary>
    [NonSerialized]
    public bool                     selected;
    [NonSerialized]
    protected bool                  _moving;
    /// <summary>
    /// Vector2.zero means "nothing recorded": TempPosition falls back to Position and RemoveEffect
    /// skips restoring when this is zero, so a real saved position of exactly (0,0) is treated as
    /// unset.
    /// </summary>
    [NonSerialized]
    protected Vector2               _tempPosition;
    [NonSerialized]
    protected Vector2               _tempScale;
    [NonSerialized]
    protected float                 _tempRotation;
    /// <summary>
    /// Needed because 0 is a valid rotation, so _tempRotation alone cannot show whether a value was
    /// recorded; RemoveEffect restores the rotation only when this is true.
    /// </summary>
    [NonSerialized]
    protected bool                  _tempRotationSet;
    /// <summary>
    /// Defaults to -1 in SetDefaultParameters; copies keep -1 unless sort order copying is asked
    /// for.
    /// </summary>
    protected int                   _sortingOrder;
    protected int                   _mapLevel;
    protected bool                  _onTerrainLayer;
    /// <summary>
    /// Not serialized, so a loaded preset always comes back with layer order 0 until SetLayerOrder
    /// is called.
    /// </summary>
    [NonSerialized]
    protected int                   _layerOrder;
    // Effects
    protected bool                  _hidden;
    protected bool                  _locked;
    /// <summary>
    /// Set either directly or by SetLocked when AdminSettings.locksAreSuperLocked is on; it is a
    /// separate flag from _locked and both raise OnLockUpdateRequired on change.
    /// </summary>
    protected bool                  _superLocked;
    protected float                 _hue;
    protected float                 _brightness;
    protected float                 _saturation;
    protected float                 _opacity;
    protected SVector3              _tint;
    protected bool                  _flipH;
    protected bool                  _flipV;
    protected bool                  _ignoreTimeOfDay;
    protected bool                  _chromaKeyEnabled;
    protected SVector3              _chromaKeyColour;
    /// <summary>
    /// Defaults to 0.075 in SetDefaultParameters.
    /// </summary>
    protected float                 _chromeKeyTolerance;
    // Lighting
    protected TileLightingProperties _lighting;
    // Legacy effect details, converted on load
    private List<IObjectEffect> _effects;

    // New effect details
    protected List<ObjectEffectBase> _effectsNew;

    // Shadow effects
    protected bool                  _hasDropShadow;
    /// <summary>
    /// Legacy light-blocking flag: SetCorrectProperties turns a true value into
    /// TileBlockingProperties settings and then clears it.
    /// </summary>
    protected bool                  _blocksLight;
    /// <summary>
    /// Legacy flag: on load it switches the blocking collider mode from 0 to 1 and is then cleared.
    /// </summary>
    protected bool                  _alphaFriendlyCollider;

    // New blocking system
    protected TileBlockingProperties _blocking;
    protected SVector3              _chromaKeyReplacementColour;
    protected float                 _chromaKeyReplacementAlpha;
    protected bool                  _blockedByMovementBlockers;

    // Drop shadow
    private TileDropShadowProperties _dropShadow;
    /// <summary>
    /// Stays true for presets made in code; the deserializing callback sets it false, so the
    /// drop-shadow upgrade in SetCorrectProperties runs unless the stored data brings back true.
    /// </summary>
    private bool                    _dropShadowLegacyUpgrade;

    // Animation
    protected TileAnimationProperties _animation;

    // Public properties

    public long         UID  { get { return _uID; } }

    /// <summary>
    /// Starts at -1 until set; Undeleted uses it to find the placed tile on the current map.
    /// </summary>
    public void         SetUID(long uid) { _uID = uid; }

    // Actual properties
    // Event triggers for changes 
    // NOTE THESE ARE NOT ENSURING FIELDS WITH DEFAULTS!!!

    [field: NonSerialized]
    public event BoolEvent             OnSelected;
    /// <summary>
    /// Every event in this block marks its backing field NonSerialized, so subscribed handlers are
    /// never written with the preset and a deserialized preset has no listeners until they
    /// subscribe again.
    /// </summary>
    [field: NonSerialized]
    public event VoidEvent             OnSelectedLight;
    [field: NonSerialized]
    public event VoidEvent             OnSelectedAsGroup;
    [field: NonSerialized]
    public event VoidEvent             OnSelectedUI;
    [field: NonSerialized]
    public event VoidEvent             OnDeselected;
    [field: NonSerialized]
    public event VoidEvent             OnDeselectedLight;
    [field: NonSerialized]
    public event VoidEvent             OnDeselectedUI;
    [field: NonSerialized]
    public event VoidEvent             OnTransformUpdated;
    [field: NonSerialized]
    public event VoidEvent             OnMapLevelUpdated;
    [field: NonSerialized]
    public event VoidEvent             OnRendererUpdateRequired;
    [field: NonSerialized]
    public event VoidEvent             OnColliderUpdated;
    [field: NonSerialized]
    public event VoidEvent             OnHiddenUpdated;
    [field: NonSerialized]
    public event VoidEvent             OnShapeUpdateRequired;
    [field: NonSerialized]
    public event VoidEvent             OnLightingUpdateRequired;
    [field: NonSerialized]
    public event VoidEvent             OnLockUpdateRequired;
    [field: NonSerialized]
    public event VoidEvent             OnDropShadowUpdateRequired;
    [field: NonSerialized]
    public event VoidEvent             OnEffectsUpdated;
    [field: NonSerialized]
    public event StringEvent           OnEffectAdded;
    [field: NonSerialized]
    public event ObjectEffectEvent     OnEffectRemoved;
    [field: NonSerialized]
    public event VoidEvent             OnShapeAlterRequired;
    [field: NonSerialized]
    public event VoidEvent             OnLayerUpdateRequired;
    [field: NonSerialized]
    public event VoidEvent             OnDeleted;
    [field: NonSerialized]
    public event VoidEvent             OnUndeleted;
    [field: NonSerialized]
    public event VoidEvent             OnCondemned;

    // Group associated with
    protected int _groupID = -1;

    // Unique ID
    protected long _uID = -1;

    // Constructor for object copy
    public DrasavoTilePresetBase(DrasavoTileUpgrade tile)
    {
        // Defaults come first so every field the constructor does not set (lighting, blocking,
        // effect lists and so on) is non-null and valid.
        SetDefaultParameters();

        _name           = tile.Name;
        _tileName       = tile.Name;
        _tilePack       = tile.Pack;
        _tileCreator    = tile.Creator;
        _tileType       = tile.LegacyType;
        _category       = tile.Category;
        _ignoreTimeOfDay = false;

        // Runs last so the pack name is already known when missing creator credits are filled in.
        LegacyFix();
    }

    // Constructor for tile meta copy
    public DrasavoTilePresetBase(DrasavoTileMeta meta)
    {
        SetDefaultParameters();

        _name           = meta.Name;
        _tileName       = meta.Name;
        _tilePack       = meta.Pack;
        _tileCreator    = meta.Creator;
        _tileType       = meta.Type;
        // Same mapping as SetCategory except that an UNDEFINED type takes the category stored in
        // the metadata instead of falling back to Image.
        switch(meta.Type)
        {
            case DrasavoTile.TileType.Object:
            case DrasavoTile.TileType.Wall:
            case DrasavoTile.TileType.Tilable:
            case DrasavoTile.TileType.Rope:
            case DrasavoTile.TileType.Map:
                _category = DrasavoTileUpgrade.TileCategory.Image;
                break;
            case DrasavoTile.TileType.Animated:
                _category = DrasavoTileUpgrade.TileCategory.Animated;
                break;
            case DrasavoTile.TileType.Video:
                _category = DrasavoTileUpgrade.TileCategory.Video;
                break;
            // For example, metadata with Type UNDEFINED and TileCategory Video gives a Video
            // preset, while SetCategory would have picked Image.
            case DrasavoTile.TileType.UNDEFINED:
                _category = meta.TileCategory;
                break;
            default:
                _category = DrasavoTileUpgrade.TileCategory.Image;
                break;
        }

        LegacyFix();
    }

    // Constructor for map tile (LEGACY)
    public DrasavoTilePresetBase(PresetTile tile)
    {
        SetDefaultParameters();

        _name           = tile.Name;
        _tileName       = tile.Name;
        _tilePack       = tile.Pack;
        _tileType       = tile.TileType;
        _tileCreator    = tile.Creator;
        // The legacy PresetTile carries no category, so it is derived from the tile type.
        SetCategory(tile.TileType);

        // Animated legacy tiles get a fixed frame rate here, since the source object carries none.
        if(tile.TileType == DrasavoTile.TileType.Animated)
            _animation._framesPerSecond = 30f; // Average framerate for most

        LegacyFix();
    }

    // Constructor for map tile
    public DrasavoTilePresetBase(DrasavoMapTileBase tile)
    {
        SetDefaultParameters();
                
        _name           = tile.MyPreset.Name;
        _tileName       = tile.MyPreset.Name;
        _tilePack       = tile.MyPreset.Pack;
        _tileCreator    = tile.MyPreset.Creator;
        _tileType       = tile.MyPreset.TileType;
        SetCategory(_tileType);

        _position       = tile.Position;
        _rotation       = tile.Rotation;
        // The map tile holds one uniform scale, expanded to equal x and y; for example a scale of
        // 1.5 becomes (1.5, 1.5).
        _scale          = new SVector2(Vector2.one * tile.Scale);
        _pivot          = new SVector2(tile.Pivot);
        _sortingOrder   = tile.SortingOrder;
        _mapLevel       = tile.MapLevel;
        _hidden         = tile.Hidden;
        _hasDropShadow  = tile.GetDropShadow();
        _blocksLight    = tile.GetShadow();

        _locked         = tile.Locked;
        // These map tile kinds are placed on the terrain layer; any other kind keeps the default
        // false.
        if(tile is DrasavoMapTilePolygon || tile is DrasavoMapTileTilable || tile is DrasavoMapTileTilableHex || tile is DrasavoMapTileTilableIso
            || tile is DrasavoMapBrushHolder || tile is DrasavoMapBrush || tile is DrasavoMapVideoTile)
            _onTerrainLayer = true;

        // Animated tiles are tested before DrasavoMapTile, and only the first matching branch
        // runs, so colour, flip and light values come from whichever type matches first; animated
        // tiles also get the fixed 30 fps frame rate.
        if(tile is DrasavoMapAnimatedTile)
        {
            _animation._framesPerSecond = 30f;
            DrasavoMapAnimatedTile animatedTile = tile as DrasavoMapAnimatedTile;

            if(animatedTile.HasLight())
            {
                _lighting._hasLight = true;
                _lighting.SetLightColor(animatedTile.GetLightColor());
                // Writes index 0 of the radius list, so the default lighting object built in
                // SetDefaultParameters must already hold at least one radius entry.
                _lighting._lightRadius[0] = animatedTile.GetLightRadius();
                _lighting._visibleThroughFog = animatedTile.GetLightThroughFog;
            }

            _hue            = animatedTile.Hue;
            _saturation     = animatedTile.Saturation;
            _brightness     = animatedTile.Brightness;
            _opacity        = animatedTile.Opacity;
            _flipH          = animatedTile.FlippedH;
            _flipV          = animatedTile.FlippedV;
        }
        else if (tile is DrasavoMapTile)
        {
            DrasavoMapTile staticTile = tile as DrasavoMapTile;
            if(staticTile.HasLight())
            {
                _lighting._hasLight = true;
                _lighting.SetLightColor(staticTile.GetLightColor());
                _lighting._lightRadius[0] = staticTile.GetLightRadius();
                _lighting._visibleThroughFog = staticTile.GetLightThroughFog;
            }

            _hue            = staticTile.Hue;
            _saturation     = staticTile.Saturation;
            _brightness     = staticTile.Brightness;
            _opacity        = staticTile.Opacity;
            _flipH          = staticTile.FlippedH;
            _flipV          = staticTile.FlippedV;
        }

        // Replaces the blocking object made by SetDefaultParameters with a fresh one, so map tiles
        // start with default blocking.
        _blocking = new TileBlockingProperties();

        LegacyFix();
    }

    public DrasavoTilePresetBase(string tileName, string tilePack, string tileCreator, DrasavoTile.TileType tileType, DrasavoTileUpgrade.TileCategory category = DrasavoTileUpgrade.TileCategory.Image)
    {
        SetDefaultParameters();

        _tileName       = tileName;
        _name           = tileName;
        _tilePack       = tilePack;
        _tileCreator    = tileCreator;
        _tileType       = tileType;
        // Only an UNDEFINED type uses the category argument; every other type derives its category
        // here and the argument is ignored.
        if(_tileType == DrasavoTile.TileType.UNDEFINED) // This is only used in dialogs which have nothing to do with this,
        {
            _category = category;
        }
        else if(_tileType == DrasavoTile.TileType.Animated)
        {
            _category = DrasavoTileUpgrade.TileCategory.Animated;
        }
        else if(_tileType == DrasavoTile.TileType.Video)
        {
            _category = DrasavoTileUpgrade.TileCategory.Video;
        }
        else
        {
            _category = DrasavoTileUpgrade.TileCategory.Image;
        }

        LegacyFix();
    }

    // Copy constructor to be used for things like presets
    public DrasavoTilePresetBase(DrasavoTilePresetBase copy, bool copySortOrder = false)
    {
        SetDefaultParameters();

        // Copies base tile, transform, colour, lighting, effects and library flags; sort order,
        // map level and layer order follow copySortOrder.
        CopyValuesFromOtherPreset(copy, true, copySortOrder);

        // Group ID and map level are always taken from the source, so a copy made without sort
        // order still keeps the source's map level.
        _groupID        = copy._groupID;
        if(copySortOrder)
            _sortingOrder   = copy.SortingOrder;
        _mapLevel       = copy.MapLevel;
        LegacyFix();
    }

    /// <summary>
    /// Leaves every field at its language default (null lists and property objects, zero numbers);
    /// used by EmptyPresetBase, which fills only identity fields.
    /// </summary>
    public DrasavoTilePresetBase() {}
    
    // Important function to retain file path etc for presets in library
    // Used mostly for exporting so we can leave out some data we don't want people to see
    public static DrasavoTilePresetBase EmptyPresetBase(DrasavoTilePresetBase original)
    {
        // Only these identity and library fields are set; effect lists, lighting, blocking and
        // drop shadow stay null, so members that walk or read them, such as HasEffect, HasLight or
        // SetHidden, cannot be used on the result.
        return new DrasavoTilePresetBase()
        {
            _tileCreator        = original._tileCreator,
            _tileName           = original._tileName,
            _tilePack           = original._tilePack,
            _tilePath           = original._tilePath,
            _tileType           = original._tileType,
            _category           = original._category,
            _name               = original._name,
            _official           = original._official,
            _baseName           = original._baseName,
            _defaultPlacementType = original._defaultPlacementType
        };
    }

    // Function to fix file paths for presets loaded from maps and add the correct qualifier for loading
    public static DrasavoTilePresetBase PresetForFileLoading(DrasavoTilePresetBase preset)
    {
        // A null preset gives null rather than an empty preset.
        if(preset == null)
            return null;

        DrasavoTilePresetBase newPreset = EmptyPresetBase(preset);
        if(preset is DrasavoTilePresetContentLink contentLink)
        {
            // Get the relative file path from the content path when they are links
            ContentItem content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(contentLink.ContentPath);
            // A content link whose content path finds nothing still yields the stripped preset,
            // keeping its original path.
            if(content == null) // Fix for weird bug where new notes would break old noted maps
            {
                return newPreset;
            }
            // Content that is found but holds no object makes the whole result null, so callers
            // must handle null here.
            if(content.Content == null)
            {
                return null;
            }
            switch(content.Content)
            {
                case DrasavoNoteUpgradeMeta meta:
                    // Note links take their path from the note icon rather than the preset; for
                    // example "X/Saved/Media/icon.png" becomes "X/Media/icon.png".
                    newPreset.SetTilePath(meta.NoteIcon.IconPath.Replace("/Saved/Media/", "/Media/"));
                    break;
                case DrasavoNoteUpgrade note:
                    newPreset.SetTilePath(note.NoteIcon.IconPath.Replace("/Saved/Media/", "/Media/"));
                    break;
            }
        }
        else if(newPreset.TilePath != null)
        {
            // TilePath on the stripped copy has already removed any data path prefix and turned
            // backslashes into slashes before the media folder is rewritten.
            newPreset.SetTilePath(newPreset.TilePath.Replace("/Saved/Media/", "/Media/"));
        }

        return newPreset;
    }

    public static DrasavoTilePresetBase PresetEmptyPath(DrasavoTilePresetBase preset)
    {
        // Inherits the null results of PresetForFileLoading, so a null here is passed straight
        // back.
        DrasavoTilePresetBase newPreset = PresetForFileLoading(preset);

        if(newPreset != null)
            newPreset.SetTilePath("");

        return newPreset;
    }

    // Function to turn a preset into an object for placement, ensures unwanted data such as position is removed
    public static DrasavoTilePresetBase PresetForPlacement(DrasavoTilePresetBase preset)
    {
        DrasavoTilePresetBase newPreset;
        // The first matching type test wins, so a type that derives from another in this chain
        // must be tested above it or the less specific copy constructor is used.
        if(preset is DrasavoTilePresetGroup)
            newPreset = new DrasavoTilePresetGroup(preset, false);
        else if(preset is DrasavoTilePresetTileableBlur)
            newPreset = new DrasavoTilePresetTileableBlur(preset, false);
        else if(preset is DrasavoTilePresetTileable)
            newPreset = new DrasavoTilePresetTileable(preset, false);
        else if(preset is DrasavoTilePresetRepeatable)
            newPreset = new DrasavoTilePresetRepeatable(preset, false);
        else if(preset is DrasavoTilePresetVideo)
            newPreset = new DrasavoTilePresetVideo(preset, false);
        else if(preset is DrasavoTilePresetText)
            newPreset = new DrasavoTilePresetText(preset, false);
        else
            newPreset = new DrasavoTilePresetBase(preset, false);
        // Every placement copy starts at the origin; SetPosition raises OnTransformUpdated, but
        // the new object has no listeners yet.
        newPreset.SetPosition(new Vector2(0f, 0f));
        newPreset.SetDefaultPlacementType(preset.DefaultPlacement);
        // Placement copies belong to no group; sort order stays at the default -1 because
        // copySortOrder is false, while map level is still copied by the copy constructor.
        newPreset.SetGroupID(-1);

        return newPreset;
    }

    // Function to see if this is the same base tile as another
    public bool     SameBaseTile(DrasavoTilePresetBase other) { return _tileName == other._tileName && _tilePack == other._tilePack && _tileCreator == other._tileCreator; }

    // Keeps this preset's own base tile (e.g. a link made from a placed object) and takes the sort
    // order, so the copy can stand in the other's layer slot.
    public void CopyValuesFromOtherPreset(DrasavoTilePresetBase other) { CopyValuesFromOtherPreset(other, false, true); }

    // Alternative copy constructor that doesn't copy positioning and group
    public virtual void CopyValuesFromOtherPreset(DrasavoTilePresetBase other, bool copyBaseTile, bool copySortOrder)
    {
        // Base tile info (required for placement)
        if(copyBaseTile)
        {
            // Base tile fields are copied only when asked; the one-argument overload leaves them
            // alone so this preset keeps pointing at its own tile.
            _name           = other._name;
            _tileName       = other.TileName;
            _tilePack       = other._tilePack;
            _tileCreator    = other.TileCreator;
            _tileType       = other.TileType;
            _tilePath       = other._tilePath;
            _category       = other.Category;
        }
        // New SVector2 objects are built for position and pivot, and a null source value becomes
        // (0,0) instead of being copied as null.
        _defaultPlacementType = other._defaultPlacementType;
        // Position for library linked items (IMPORTANT!!!!!!)
        if(other._position == null)
            _position = new SVector2(0f, 0f);
        else
            _position       = new SVector2(other._position.ToVector2());
        if(other._pivot == null)
            _pivot = new SVector2(0f, 0f);
        else
            _pivot          = new SVector2(other._pivot.ToVector2());
        _rotation           = other._rotation;
        _scale              = other._scale;
        _blockedByMovementBlockers = other._blockedByMovementBlockers;

        _hue                = other._hue;
        _brightness         = other._brightness;
        _saturation         = other._saturation;
        _tint               = other._tint;
        _opacity            = other._opacity;
        _ignoreTimeOfDay    = other._ignoreTimeOfDay;
        _flipH              = other._flipH;
        _flipV              = other._flipV;
        _chromaKeyEnabled   = other._chromaKeyEnabled;
        _chromaKeyColour    = other._chromaKeyColour;
        _chromeKeyTolerance = other._chromeKeyTolerance;
        _chromaKeyReplacementAlpha = other._chromaKeyReplacementAlpha;
        _chromaKeyReplacementColour = other._chromaKeyReplacementColour;
        _hidden             = other._hidden;
        _locked             = other._locked;
        _hasDropShadow      = other._hasDropShadow;
        _blocksLight        = other._blocksLight;
        _alphaFriendlyCollider = other._alphaFriendlyCollider;
        _onTerrainLayer     = other._onTerrainLayer;

        // Sort order, map level and layer order travel together; when false this preset keeps its
        // own values.
        if(copySortOrder)
        {
            _sortingOrder       = other._sortingOrder;
            _mapLevel           = other._mapLevel;
            _layerOrder         = other._layerOrder;
        }

        // When the source has no lighting object this preset keeps its current one; otherwise a
        // fresh object receives a copy.
        if(other._lighting != null)
        {
            _lighting = new TileLightingProperties();
            _lighting.CopyLightingProperties(other._lighting);
        }

        // Animation and blocking are copied into this preset's existing objects, so those must be
        // non-null here, as SetDefaultParameters guarantees for every constructor.
        if(other._animation != null)
        {
            _animation.CopyAnimationProperties(other._animation);
        }

        if(other._blocking != null)
        {
            _blocking.CopyBlockingProperties(other._blocking);
        }

        // The legacy list is always rebuilt; each supported legacy effect becomes a new instance
        // with its two properties copied.
        _effects = new List<IObjectEffect>();
        if(other._effects != null)
        {
            foreach(IObjectEffect effect in other._effects)
            {
                IObjectEffect newEffect = null;

                // Only these five legacy effect types are recreated.
                if(effect is TileEffectFloat)                   newEffect = new TileEffectFloat();
                else if(effect is TileEffectHFloat)             newEffect = new TileEffectHFloat();
                else if(effect is TileEffectRotate)             newEffect = new TileEffectRotate();
                else if(effect is TileEffectShake)              newEffect = new TileEffectShake();
                else if(effect is TileEffectTileScroll)         newEffect = new TileEffectTileScroll();

                newEffect.SetProperty1(effect.GetProperty1());
                newEffect.SetProperty2(effect.GetProperty2());

                _effects.Add(newEffect);
            }
        }

        // Each new-style effect is rebuilt through its own copy constructor, so the two presets
        // never share effect objects; an effect type not listed below is left out of the copy.
        _effectsNew = new List<ObjectEffectBase>();
        if(other._effectsNew != null)
        {
            foreach(ObjectEffectBase effect in other._effectsNew)
            {
                if(effect is ObjectEffectBlink)             _effectsNew.Add(new ObjectEffectBlink(effect as ObjectEffectBlink));
                else if(effect is ObjectEffectFloat)        _effectsNew.Add(new ObjectEffectFloat(effect as ObjectEffectFloat));
                else if(effect is ObjectEffectLightBlink)   _effectsNew.Add(new ObjectEffectLightBlink(effect as ObjectEffectLightBlink));
                else if(effect is ObjectEffectLightFlicker) _effectsNew.Add(new ObjectEffectLightFlicker(effect as ObjectEffectLightFlicker));
                else if(effect is ObjectEffectPulse)        _effectsNew.Add(new ObjectEffectPulse(effect as ObjectEffectPulse));
                else if(effect is ObjectEffectRotate)       _effectsNew.Add(new ObjectEffectRotate(effect as ObjectEffectRotate));
                else if(effect is ObjectEffectRotatePivot)  _effectsNew.Add(new ObjectEffectRotatePivot(effect as ObjectEffectRotatePivot));
                else if(effect is ObjectEffectShake)        _effectsNew.Add(new ObjectEffectShake(effect as ObjectEffectShake));
                else if(effect is ObjectEffectTileScroll)   _effectsNew.Add(new ObjectEffectTileScroll(effect as ObjectEffectTileScroll));
                else if(effect is ObjectEffectLineScroll)   _effectsNew.Add(new ObjectEffectLineScroll(effect as ObjectEffectLineScroll));
                else if(effect is ObjectEffectSoundTrigger) _effectsNew.Add(new ObjectEffectSoundTrigger(effect as ObjectEffectSoundTrigger));
                else if(effect is ObjectEffectDoubleClick)  _effectsNew.Add(new ObjectEffectDoubleClick(effect as ObjectEffectDoubleClick));
            }
        }

        // Drop shadow and ambience are rebuilt only when the source has them; otherwise this
        // preset keeps its own objects.
        if(other._dropShadow != null)
        {
            _dropShadow = new TileDropShadowProperties();
            _dropShadow.CopyDropShadowProperties(other._dropShadow);
        }

        // The null test reads the Ambience property, which returns the same field that is copied
        // below.
        if(other.Ambience != null)
        {
            _ambience = new TileAmbienceProperties();
            _ambience.CopyAmbienceProperties(other._ambience);
        }

        // Library visibility and official status always follow the source; the editable flag and
        // name versioning are not copied.
        _visibleInLibrary = other._visibleInLibrary;
        _official = other._official;
    }

    // Function to use to change to other tiles w/o needing a completely new preset
    public void     SetNewTile(DrasavoTilePresetBase tile)
    {
        // Swaps only the base tile identity and path, leaving transform, colour, effects and
        // library flags as they are.
        Debug.Log("Setting new tile: " + tile);
        _name                   = tile._name;
        _tileName               = tile._tileName;
        _tilePack               = tile._tilePack;
        _tileCreator            = tile._tileCreator;
        _tilePath               = tile._tilePath;
        _tileType               = tile._tileType;
        // An UNDEFINED type takes the other preset's category; any other type gets it derived, so
        // a category set by hand on the other preset is not carried over.
        if(_tileType == DrasavoTile.TileType.UNDEFINED)
        {
            _category           = tile._category;
        }
        else
        {
            SetCategory(_tileType);
        }
    }

    // Function to change file path, mostly for placing imported content in MapEditor
    public      void    SetFilepath(string path) { SetTilePath(path); }
    
    /// <summary>
    /// Fills in a creator only when it is null or empty and the pack matches one of two fixed pack
    /// names; every other preset is left unchanged.
    /// </summary>
    private void LegacyFix()
    {
        // Fill in missing creator credits for older packs
        if(string.IsNullOrEmpty(_tileCreator) && _tilePack == "Essentials") _tileCreator = "Quavobex";
        if(string.IsNullOrEmpty(_tileCreator) && _tilePack == "Sample Creator Tiles") _tileCreator = "Sample Creator";

    }
    public void SetCategoryExternal(DrasavoTileUpgrade.TileCategory category)
    {
        _category = category;
    }
    /// <summary>
    /// Maps the tile type to Image, Animated or Video; Object, Wall, Tilable, Rope, Map and any
    /// other type, UNDEFINED included, give Image.
    /// </summary>
    protected void SetCategory(DrasavoTile.TileType tileType)
    {
        switch(tileType)
        {
            case DrasavoTile.TileType.Object:
            case DrasavoTile.TileType.Wall:
            case DrasavoTile.TileType.Tilable:
            case DrasavoTile.TileType.Rope:
            case DrasavoTile.TileType.Map:
                _category           = DrasavoTileUpgrade.TileCategory.Image;
                break;
            case DrasavoTile.TileType.Animated:
                _category           = DrasavoTileUpgrade.TileCategory.Animated;
                break;
            case DrasavoTile.TileType.Video:
                _category           = DrasavoTileUpgrade.TileCategory.Video;
                break;
            default:
                _category           = DrasavoTileUpgrade.TileCategory.Image;
                break;
        }
    }
    
    /// <summary>
    /// Called first by the constructors and by the deserializing callback, so every field a derived
    /// class relies on exists before anything else is set or read from data.
    /// </summary>
    public virtual void     SetDefaultParameters()
    {
        _position               = new SVector2(Vector2.zero);
        _pivot                  = new SVector2(Vector2.zero);
        _rotation               = 0f;
        _scale                  = new SVector2(1f, 1f);
        // A sort order of -1 and map level 0 are the starting values until the preset is placed or
        // copied with sort order.
        _sortingOrder           = -1;
        _mapLevel               = 0;
        _onTerrainLayer         = false;
        _groupID                = -1;
        _blockedByMovementBlockers = false;

        _hidden                 = false;
        // Hue, brightness and saturation default to the midpoint 0.5 with full opacity and a white
        // tint.
        _hue                    = .5f;
        _brightness             = .5f;
        _saturation             = .5f;
        _tint                   = new SVector3(1f,1f,1f);
        _opacity                = 1f;
        _ignoreTimeOfDay        = false;
        _chromaKeyEnabled       = false;
        _chromaKeyColour        = new SVector3(1f, 1f, 1f);
        _chromeKeyTolerance     = 0.075f;
        _chromaKeyReplacementAlpha = 0f;
        _chromaKeyReplacementColour = SVector3.FromColor(Color.white);

        _lighting               = new TileLightingProperties();
        _hasDropShadow          = false;
        // True here means no drop-shadow upgrade is pending; only the deserializing callback sets
        // it false.
        _dropShadowLegacyUpgrade = true;
        _blocksLight            = false;
        _alphaFriendlyCollider  = false;

        _animation              = new TileAnimationProperties();

        _effects                = new List<IObjectEffect>();
        _effectsNew             = new List<ObjectEffectBase>();

        _blocking               = new TileBlockingProperties();

        _dropShadow             = new TileDropShadowProperties();
        _ambience               = new TileAmbienceProperties();
        // New presets are visible, editable, not official, and placed as objects by default.
        _visibleInLibrary       = true;
        _official               = false;
        _editable               = true;
        _defaultPlacementType   = MapOptions.ObjectPlacementType.Object;
    }
   
    // Function to simply rename preset
    public void     Rename(string name) { _name = name; }
    public void     SetPresetName(string name) { Rename(name); }
    public void     SetTileName(string name) { _tileName = name; }
    // Function to set preset editable, should be disabled for things like scene exit and item deletion confirms
    public void     SetEditable(bool value) { _editable = value; }
    // Function to determine if preset is editable;
    public bool     Editable { get { return _editable; } }
    // Function to determine if preset should be visible in library
    public void     SetVisibleInLibrary(bool value) { _visibleInLibrary = value; }
    // Function to determine if preset should be visible in library
    public bool     VisibleInLibrary { get { return _visibleInLibrary; } }
    // Function to incrememnt the version of the preset and add on at end
    public void     IncrementVersion()
    {
        // The base name is fixed on the first call, so later calls keep the same stem: "Tree"
        // becomes "Tree_1", then "Tree_2", even after a rename in between.
        if(string.IsNullOrEmpty(_baseName))
            _baseName = _name;
        _version ++;
        _name = _baseName + "_" + _version.ToString();
    }
    // Function to determine if a preset is from the same tile as this preset
    public bool     PresetMatch(DrasavoTileMeta meta)
    {
        if(meta == null)
            return false;
        // All four values must match, including the tile type, unlike SameBaseTile, which ignores
        // type.
        return _tileName == meta.Name && _tilePack == meta.Pack && _tileCreator == meta.Creator && _tileType == meta.Type;
    }
    public bool     Official { get { return _official; } }
    public void     SetOfficial(bool official) { _official = official; }
    // Function to get the default placement type
    public MapOptions.ObjectPlacementType     DefaultPlacement { get { return _defaultPlacementType; } }
    public void     SetDefaultPlacementType(MapOptions.ObjectPlacementType placement) { _defaultPlacementType = placement; }
    // Function to access values
    public string   PresetName  { get { return _name; } private set { return; } }
    public string   TileName    { get { return _tileName; } private set { return; } }
    public string   TilePack    { get { return _tilePack; } private set { return; } }
    public string   TileCreator { get { return _tileCreator; } private set { return; } }
    /// <summary>
    /// True only when name, creator, pack and path are all null or empty; the preset name itself is
    /// not checked.
    /// </summary>
    public bool     IsEmpty     { get { return string.IsNullOrEmpty(_tileName) && string.IsNullOrEmpty(_tileCreator) && string.IsNullOrEmpty(_tilePack) && string.IsNullOrEmpty(_tilePath); } }
    public string   TilePath    
    {
        get 
        {
            // Reading the path also rewrites the stored field: any path containing
            // FilePathLocation.dataPath loses that many leading characters, so
            // "<dataPath>/Media/a.png" is kept as "/Media/a.png".
            if(_tilePath != null)
            {
                if(_tilePath.Contains(FilePathLocation.dataPath))
                    _tilePath = _tilePath.Substring(FilePathLocation.dataPath.Length);
            }
            else
                return null;
            // Separators are normalised on every read, so values written straight to _tilePath
            // still come out with forward slashes.
            return _tilePath.Replace("\\", "/"); 
        } 
        private set { return; } 
    }
    public void     SetTilePath(string path)
    {
        if(path == null)
            return;
        // A null path is ignored and the old path kept; any other value has backslashes turned
        // into forward slashes.
        _tilePath = path.Replace("\\", "/");
    }
    public DrasavoTile.TileType TileType { get { return _tileType; } private set { return; } }
    public DrasavoTileUpgrade.TileCategory Category { get { return _category; } private set { return; } }
    public void SetCreator(string creator) { _tileCreator = creator; }
    public void SetPack(string pack) { _tilePack = pack; }

    public SVector2 Position
    {
        get
        {
            // A missing position reads as a new (0,0) object rather than null.
            if(_position == null)
                return new SVector2(0f, 0f);
            else
                return _position;
        }
        private set { return; }
    }
    public void     SetPosition(Vector2 pos)
    {
        _position = new SVector2(pos);
        // This overload always raises OnTransformUpdated, while the SVector2 overload can skip it
        // for batched changes.
        TransformUpdateRequired();
    }
    public void     SetPosition(SVector2 pos, bool update = true)
    {
        _position = pos;
        if (update)
        {
            TransformUpdateRequired();
        }
    }
    public SVector2 Pivot
    {
        // Divides the stored pivot by the quality multiplier; for example with a multiplier of 2 a
        // stored (6,8) reads as (3,4).
        get { return new SVector2(_pivot.x / MapOptions.ImageQualityMultiplier, _pivot.y / MapOptions.ImageQualityMultiplier); }
        private set { return; }
    }
    public void     SetPivot(Vector2 pivot, bool update = true)
    {
        // Converts to stored units; with a multiplier of 2, SetPivot(new Vector2(3,4)) stores
        // (6,8) so Pivot reads (3,4) back.
        _pivot = new SVector2(pivot * (float)MapOptions.ImageQualityMultiplier);
        if (update)
            TransformUpdateRequired();
    }
    public void     SetPivot(SVector2 pivot, bool update = true)
    {
        // Stored without scaling, so the value must already be in multiplied units; Pivot still
        // divides it on read.
        _pivot = pivot;
        if (update)
            TransformUpdateRequired();
    }
    public float    Rotation { get { return _rotation; } private set { return; } }
    public float    RotationRads { get { return _rotation * Mathf.Deg2Rad; } }
    public void     SetRotation(float rotation, bool update = true)
    {
        _rotation = rotation;
        if (update)
        {
            TransformUpdateRequired();
        }
    }

    public SVector2 Scale           { get { return _scale; } }
    public virtual Vector2 ScaleAsVector2 
    {
        get 
        { 
            // Flips are applied as negative scale on read only; for example scale (2,3) with FlipH
            // gives (-2,3), while Scale keeps returning (2,3).
            float x = _scale.x * (_flipH ? -1 : 1);
            float y = _scale.y * (_flipV ? -1 : 1);
            return new Vector2(x, y);
        }
    }
    public virtual Vector3 ScaleAsVector3
    {
        get 
        { 
            float x = _scale.x * (_flipH ? -1 : 1);
            float y = _scale.y * (_flipV ? -1 : 1);
            return new Vector3(x, y, 1);
        }
    }
    public virtual void    SetScale(SVector2 size, bool update = true)
    {
        _scale = size;
        if (update)
        {
            TransformUpdateRequired();
        }
    }
    public void SetScale(float size, bool update = true)
    {
        _scale = new SVector2(size, size);
        if (update)
        {
            TransformUpdateRequired();
        }
    }

    public Vector2 TempScale { get { return _tempScale; } }
    public void                     SetTempScale(Vector2 scale)
    {
        _tempScale = scale;
    }

    /// <summary>
    /// A zero temp position counts as unset, so callers get the current position instead.
    /// </summary>
    public Vector2 TempPosition { get { return _tempPosition == Vector2.zero ? Position.ToVector2() : _tempPosition; } }
    public void                     SetTempPosition(Vector2 pos)
    {
        _tempPosition = pos;
    }

    public float TempRotation { get { return _tempRotation; } }
    public void                     SetTempRotation(float val)
    {
        // The flag marks the value as real even when it is 0, so RemoveEffect can restore a zero
        // rotation.
        _tempRotationSet = true;
        _tempRotation = val;
    }
    
    public bool TempRotationSet { get { return _tempRotationSet; } }

    // Map Level between -5, +5 determines which layer it is on
    public int  MapLevel        { get { return _mapLevel; } }
    /// <summary>
    /// The -5 to +5 range is not enforced here; the transform event is raised so listeners can move
    /// the object.
    /// </summary>
    public void SetMapLevel(int level)
    {
        _mapLevel = level;
        TransformUpdateRequired();
    }

    // Sorting order in any given level order
    public int  SortingOrder    { get { return _sortingOrder; } }
    /// <summary>
    /// Raises no event; LayerUpdateRequired has to be called for the map manager to re-sort.
    /// </summary>
    public void SetSortOrder(int order)
    {
        _sortingOrder = order;
    }

    // Temporary sorting order used for overlays
    public int  LayerOrder      { get { return _layerOrder; } }
    /// <summary>
    /// Not serialized and raises no event.
    /// </summary>
    public void SetLayerOrder(int order) { _layerOrder = order; }
    
    // Function to tell the map manager to update its sorting order from this tile
    public void LayerUpdateRequired() { if(OnLayerUpdateRequired != null) OnLayerUpdateRequired(); }

    // Flag that dictates whether its below or above the default content layer
    public bool OnTerrainLayer      { get { return _onTerrainLayer; }}
    public void SetOnTerrainLayer(bool value) { _onTerrainLayer = value;}

    // Flag for whether the movement blockers are enabled for this object
    public bool BlockedByMovementBlockers   { get { return _blockedByMovementBlockers; } }
    public void SetBlockedByMovementBlockers(bool value) { _blockedByMovementBlockers = value; }

    // Grouping IDs, if not present, preset will not have a group ID assigned (-1)
    public int  GroupID             { get { return _groupID; } }
    /// <summary>
    /// -1 means no group; PresetForPlacement resets to that value.
    /// </summary>
    public void SetGroupID(int ID)
    {
        _groupID = ID;
    }

    public TileLightingProperties LightProperties   { get { return _lighting; } }
    public TileDropShadowProperties DropShadowProperties { get { return _dropShadow; } }
    /// <summary>
    /// Reads the drop-shadow object, not the legacy _hasDropShadow field, which is only used by the
    /// load upgrade.
    /// </summary>
    public bool HasDropShadow       { get { return _dropShadow.ShadowActive; } private set { return; } }
    public void SetDropShadow(bool value) { _dropShadow._shadowActive = value; if(OnDropShadowUpdateRequired != null) OnDropShadowUpdateRequired(); }
    public void UpdateDropshadow()
    {
        // Listeners are told only while the shadow is active, so calling this with the shadow off
        // does nothing.
        if(_dropShadow._shadowActive)
        {
            if(OnDropShadowUpdateRequired != null) OnDropShadowUpdateRequired();
        }
    }
    public TileBlockingProperties Blocking          { get { return _blocking; } }
    public void ColliderUpdateRequired()
    {
        if(OnColliderUpdated != null)
        {
            OnColliderUpdated();
        }
    }

    public bool HasLight            { get { return _lighting._hasLight; } private set { return; } }
    /// <summary>
    /// The lighting event is raised before any sound triggers play.
    /// </summary>
    public void SetHasLight(bool value) 
    {
        _lighting._hasLight = value;
        LightingUpdateRequired();

        // Loops over AllEffectsNew, which is a fresh list, and each enabled Sound Trigger plays
        // when its trigger is LightOn and the light is now on, or LightOff and it is now off.
        if(HasEffect("Sound Trigger"))
        {
            foreach(ObjectEffectBase effect in AllEffectsNew)
            {
                if(effect.Name == "Sound Trigger" && effect.Enabled)
                {
                    if(((ObjectEffectSoundTrigger)effect).EffectTrigger == ObjectEffectSoundTrigger.Trigger.LightOn && _lighting._hasLight)
                    {
                        ((ObjectEffectSoundTrigger)effect).PlaySFX(Position.ToVector2(), _hidden);
                    }
                    else if(((ObjectEffectSoundTrigger)effect).EffectTrigger == ObjectEffectSoundTrigger.Trigger.LightOff && !_lighting._hasLight)
                    {
                        ((ObjectEffectSoundTrigger)effect).PlaySFX(Position.ToVector2(), _hidden);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Only the first radius entry is read.
    /// </summary>
    public float LightRadius        { get { return _lighting._lightRadius[0]; }  private set { return; } }
    /// <summary>
    /// Example: a stored radius of 2.25 is divided to 2 and then converted from unity units to
    /// inches.
    /// </summary>
    public float LightRadiusSquares { get { return UnitConversion.ConvertDistanceUnit(_lighting._lightRadius[0] / 1.125f, UnitConversion.DistanceUnit.unity, UnitConversion.DistanceUnit.inch); }  private set { return; } }
    public void  SetLightRadius(float value) 
    {
        // Replaces the whole radius list with a single entry holding the new value.
        _lighting._lightRadius = new List<float>();
        _lighting._lightRadius.Add(value);
        _lighting.LightUpdated();
        LightingUpdateRequired();
    }
    public Color LightColor         { get { return _lighting.LightColor; } private set { return; } }
    public void  SetLightColor(Color value)
    {
        // Only red, green and blue are stored.
        _lighting._lightR   = value.r;
        _lighting._lightG   = value.g;
        _lighting._lightB   = value.b;
        LightingUpdateRequired();
    }
    public bool LightThroughFog     { get { return _lighting._visibleThroughFog; } private set { return; } }
    public void SetLightFOV(int value) 
    {
        _lighting.SetFOV(value);
        LightingUpdateRequired();
    }
    public void SetLightDirection(int value)
    {
        _lighting.SetLightDirection(value);
        LightingUpdateRequired();
    }
    public void SetLightIntensity(float value)
    {
        _lighting._lightIntensity = value;
        LightingUpdateRequired();
    }
    public void SetLightThroughFog(bool value)
    {
        _lighting._visibleThroughFog = value;
        LightingUpdateRequired();
    }
    public float    Hue                 { get { return _hue; } }
    public void     SetHue(float hue)
    {
        _hue = hue;
        // Each colour and chroma-key setter below follows the same pattern: write the field, then
        // raise OnRendererUpdateRequired.
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public float    Saturation          { get { return _saturation; } }
    public void     SetSaturation(float sat)
    {
        _saturation = sat;
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public float    Brightness          { get { return _brightness; } }
    public void     SetBrightness(float brightness)
    {
        _brightness = brightness;
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public Color    Tint                { get { return _tint.ToColor; } }
    public void     SetTint(Color c)
    {
        _tint = SVector3.FromColor(c);
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public float    Opacity             { get { return _opacity; } }
    public void     SetOpacity(float value)
    {
        _opacity = value;
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public bool     IgnoreTimeOfDay     { get { return _ignoreTimeOfDay; } }
    public void     SetIgnoreTimeOfDay(bool value)
    {
        _ignoreTimeOfDay = value;
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    //New MT5 change for single-sided objects
    public virtual bool       FlipH               { get { return _flipH; } }
    /// <summary>
    /// Flips raise the shape event instead of the renderer event because they change the sign of
    /// the scale that ScaleAsVector2 and ScaleAsVector3 return.
    /// </summary>
    public void     SetFlipH(bool flip)
    {
        _flipH = flip;
        ShapeUpdateRequired();
    }
    public virtual bool       FlipV               { get { return _flipV; } }
    public void     SetFlipV(bool flip)
    {
        _flipV = flip;
        ShapeUpdateRequired();
    }
    public bool     ChromaKeyEnabled    { get { return _chromaKeyEnabled; } }
    public void     SetChromaKeyEnabled(bool val)
    {
        _chromaKeyEnabled = val;
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public Color    ChromaKeyColour     { get { return _chromaKeyColour.ToColor; } }
    public void     SetChromaKeyColour(Color c)
    {
        _chromaKeyColour = SVector3.FromColor(c);
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public float    ChromaKeyTolerance  { get { return _chromeKeyTolerance; } }
    public void     SetChromaKeyTolerance(float val)
    {
        _chromeKeyTolerance = val;
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public Color    ChromaKeyReplacementColour { get { return _chromaKeyReplacementColour.ToColor; } }
    public void     SetChromaKeyReplacementColour(Color c)
    {
        _chromaKeyReplacementColour = SVector3.FromColor(c);
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }
    public float    ChromaKeyReplacementAlpha   { get { return _chromaKeyReplacementAlpha; } }
    public void     SetChromaKeyReplacementAlpha(float val)
    {
        _chromaKeyReplacementAlpha = val;
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }

    public bool     Hidden              { get { return _hidden; } }
    public void     SetHidden(bool value)
    {
        // A built-in asset whose preset name starts with "Barrier" ignores this call entirely, so
        // no event and no sound happen.
        if(LoadedTiles.IsBuiltInAsset(this) && PresetName.StartsWith("Barrier"))
            return;
        bool oldValue = _hidden;
        _hidden = value;
        // The hidden event fires only when the value actually changes.
        if(_hidden != oldValue && OnHiddenUpdated != null)
            OnHiddenUpdated();

        // Sound triggers run on every call, even when the value did not change; hide and unhide
        // sounds are passed false instead of the hidden state.
        foreach(ObjectEffectBase effect in _effectsNew)
        {
            if(effect is ObjectEffectSoundTrigger)
            {
                ObjectEffectSoundTrigger sfxTrigger = effect as ObjectEffectSoundTrigger;
                if(effect.Enabled)
                {
                    if(_hidden && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.Hide)
                    {
                        sfxTrigger.PlaySFX(Position.ToVector2(), false);
                    }
                    else if(!_hidden && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.Unhide)
                    {
                        sfxTrigger.PlaySFX(Position.ToVector2(), false);
                    }
                }
            }
        }
    }

    public bool     Locked              { get { return _locked; } }
    public void     SetLocked(bool locked)
    {
        // When the admin setting is on, the super lock is set instead and _locked is left
        // unchanged.
        if(AdminSettings.locksAreSuperLocked)
        {
            SetSuperLocked(locked);
        }
        else
        {
            bool oldValue = _locked;
            _locked = locked;
            if(_locked != oldValue && OnLockUpdateRequired != null)
                OnLockUpdateRequired();
        }
    }

    public bool SuperLocked { get { return _superLocked; } }
    public void SetSuperLocked(bool locked)
    {
        bool oldValue = _superLocked;
        _superLocked = locked;
        if(_superLocked != oldValue && OnLockUpdateRequired != null)
            OnLockUpdateRequired();
    }

    public void SetBlockingEnabled(bool enabled)
    {
        // Sound triggers read the blocking state after it is set, and the collider event is raised
        // after all sounds.
        Blocking.SetBlockingEnabled(enabled);
        foreach(ObjectEffectBase effect in _effectsNew)
        {
            if(effect is ObjectEffectSoundTrigger)
            {
                ObjectEffectSoundTrigger sfxTrigger = effect as ObjectEffectSoundTrigger;
                if(effect.Enabled)
                {
                    if(Blocking.BlockingEnabled && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.BarrierToggleOn)
                    {
                        sfxTrigger.PlaySFX(Position.ToVector2(), _hidden);
                    }
                    else if(!Blocking.BlockingEnabled && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.BarrierToggleOff)
                    {
                        sfxTrigger.PlaySFX(Position.ToVector2(), _hidden);
                    }
                }
            }
        }
        ColliderUpdateRequired();
    }

    private TileAmbienceProperties _ambience;
    public TileAmbienceProperties Ambience { get { return _ambience; } }

    public TileAnimationProperties Animation { get { return _animation; } }

    public List<IObjectEffect> AllEffects
    {
        get
        {
            // Returns a new list holding the same effect objects, so changing the list does not
            // change the preset.
            List<IObjectEffect> returnValues = new List<IObjectEffect>();

            foreach(IObjectEffect value in _effects)
                returnValues.Add(value);

            return returnValues;
        }
    }

    public List<ObjectEffectBase> AllEffectsNew
    {
        get
        {
            // Callers can add or remove effects on the preset while looping over this copy.
            List<ObjectEffectBase> returnValues = new List<ObjectEffectBase>();

            foreach(ObjectEffectBase value in _effectsNew)
                returnValues.Add(value);

            return returnValues;
        }
    }

    /// <summary>
    /// Matches by effect name, returning the first in list order or null when none match.
    /// </summary>
    public ObjectEffectBase GetFirstEffectForName(string name)
    {
        foreach(ObjectEffectBase effect in _effectsNew)
        {
            if(effect.Name == name)
                return effect;
        }
        return null;
    }
    
    public List<ObjectEffectBase> GetAllEffectsForName(string effectName)
    {
        List<ObjectEffectBase> effects = new List<ObjectEffectBase>();

        foreach(ObjectEffectBase effect in _effectsNew)
        {
            if(effect.Name == effectName)
                effects.Add(effect);
        }

        return effects;
    }

    public void AddEffect(ObjectEffectBase e)
    {
        Debug.Log("Effect added: " + e.Name);
        // The same object is not added twice, but both events are still raised.
        if(!_effectsNew.Contains(e))
            _effectsNew.Add(e);
        if(OnEffectsUpdated != null)
            OnEffectsUpdated();
        if(OnEffectAdded != null)
            OnEffectAdded(e.Name);
        // Adding a light effect turns the light on, which also raises the lighting event and may
        // play light sound triggers.
        if(e.Name == "Light Flicker" || e.Name == "Light Blink")
        {
            SetHasLight(true);
        }
    }
    
    /// <summary>
    /// Removal events fire before the rotation restore below.
    /// </summary>
    public void RemoveEffect(ObjectEffectBase e)
    {
        _effectsNew.Remove(e);
        if(OnEffectRemoved != null)
            OnEffectRemoved(e);
        if(OnEffectsUpdated != null)
            OnEffectsUpdated();

       // After the last rotation effect is removed, the position and rotation saved before the
       // effect started are restored. A value that was never recorded leaves the current one in
       // place.
       if(e.Name.Contains("Rotate") && !HasEffect("Pivot Rotate") && !HasEffect("Rotate"))
       {
           if(_tempPosition != Vector2.zero)
               _position = new SVector2(_tempPosition);
           _tempPosition = Vector2.zero;

           if(_tempRotationSet)
               _rotation = _tempRotation;
           _tempRotation = 0f;
           _tempRotationSet = false;
       }
    }

    public void RemoveAllEffects()
    {
        // Walks backwards because each RemoveEffect call shrinks the list.
        for(int i = _effectsNew.Count - 1; i >= 0; i--)
        {
            RemoveEffect(_effectsNew[i]);
        }
    }
    
    /// <summary>
    /// Matches by name, so two different effects with the same name both count.
    /// </summary>
    public bool HasEffect(string effectName)
    {
        foreach(ObjectEffectBase effect in _effectsNew)
        {
            if(effect.Name == effectName)
                return true;
        }
        return false;
    }

    // Function to inform the world that this preset is selected
    public void Select(bool asGroup = false)
    {
        // The asGroup flag is passed to OnSelected listeners.
        selected = true;
        if(OnSelected != null)
            OnSelected(asGroup); 
    }

    public void SelectEvent()
    {
        if(OnSelectedUI != null)
            OnSelectedUI();
    }

    public void SelectLight()
    {
        if(OnSelectedLight != null)
            OnSelectedLight();
    }
    
    // Function to inform the world that this preset is deselected
    public void Deselect()
    {
        Debug.Log("Deselected 1");
        selected = false;
        if(OnDeselected != null)
            OnDeselected();
        
    }
    public void DeselectEvent()
    {
        if(OnDeselectedUI != null)
            OnDeselectedUI();
    }
    public void DeselectLight()
    {
        // Clearing the light selection also clears the moving flag without playing any move
        // sounds.
        _moving = false;
        if(OnDeselectedLight != null)
            OnDeselectedLight();
    }
    
    public void Deleted()
    {
        // Only enabled Sound Trigger effects set to the Deleted trigger play, before OnDeleted
        // fires.
        if(HasEffect("Sound Trigger"))
        {
            foreach(ObjectEffectBase effect in AllEffectsNew)
            {
                if(effect.Name == "Sound Trigger" && effect.Enabled && ((ObjectEffectSoundTrigger)effect).EffectTrigger == ObjectEffectSoundTrigger.Trigger.Deleted)
                {
                    ((ObjectEffectSoundTrigger)effect).PlaySFX(Position.ToVector2(), _hidden);
                }
            }
        }

        if(OnDeleted != null) OnDeleted();
    }
    
    public void Condemned()
    {
        if(OnCondemned != null) OnCondemned();
    }

    /// <summary>
    /// Raises undelete, renderer and shape events so listeners rebuild the restored object.
    /// </summary>
    public void Undeleted()
    {
        if(OnUndeleted != null) OnUndeleted();
        if(OnRendererUpdateRequired != null) OnRendererUpdateRequired();
        if(OnShapeUpdateRequired != null) OnShapeUpdateRequired();
        if(Blocking.Light || Blocking.Vision)
        {
            // When the tile blocks light or vision the map is told to refresh around it; this
            // needs the current map to hold a tile with this preset's UID, sized from that tile's
            // SpriteWidth divided by 100.
            MapManagerUpgrade.MapChanged(Position.ToVector2(), MapManagerUpgrade.CurrentMap.GetMapTileForUID(_uID).SpriteWidth / 100, _mapLevel);
        }
    }

    public void RendererUpdateRequired()
    {
        if(OnRendererUpdateRequired != null)
            OnRendererUpdateRequired();
    }

    public void ShapeUpdateRequired()
    {
        if(OnShapeUpdateRequired != null)
            OnShapeUpdateRequired();
    }

    public void LightingUpdateRequired()
    {
        if(OnLightingUpdateRequired != null)
            OnLightingUpdateRequired();
        // Listeners are told before the lighting object's own update runs.
        _lighting.LightUpdated();
    }

    public void TransformUpdateRequired()
    {
        if(OnTransformUpdated != null)
            OnTransformUpdated();
    }

    public void MapLevelUpdateRequired()
    {
        if(OnMapLevelUpdated != null)
            OnMapLevelUpdated();
    }

    public void ShapeAlterRequired()
    {
        if(OnShapeAlterRequired != null)
            OnShapeAlterRequired();
    }

    public override string ToString()
    {
        // Lists name, tile name, pack, creator, category, map level, sort order, placement type
        // and position, with the path set apart by "---".
        return string.Format( "{0} - {1} - {2} - {3} - {4} - {5} - {6} - {7} - {8} --- {9}", _name, _tileName, _tilePack, _tileCreator, _category, _mapLevel, _sortingOrder, _defaultPlacementType, Position, _tilePath );
    }

    public bool Moving { get { return _moving; } }
    public void SetMoving(bool val)
    {
        _moving = val;
        // Starting or ending a move clears the saved temp position, so TempPosition falls back to
        // Position.
        _tempPosition = Vector2.zero;

        foreach(ObjectEffectBase effect in _effectsNew)
        {
            if(effect is ObjectEffectSoundTrigger)
            {
                ObjectEffectSoundTrigger sfxTrigger = effect as ObjectEffectSoundTrigger;
                if(effect.Enabled)
                {
                    // Enabled Sound Trigger effects play StartMove when moving becomes true and
                    // EndMove when it becomes false.
                    if(_moving && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.StartMove)
                    {
                        sfxTrigger.PlaySFX(Position.ToVector2(), _hidden);
                    }
                    else if(!_moving && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.EndMove)
                    {
                        sfxTrigger.PlaySFX(Position.ToVector2(), _hidden);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Uses the same moving flag as SetMoving and clears the temp position, but plays the
    /// StartRotate and EndRotate triggers instead.
    /// </summary>
    public void SetRotating(bool val)
    {
        _tempPosition = Vector2.zero;
        _moving = val;
        foreach(ObjectEffectBase effect in _effectsNew)
        {
            if(effect is ObjectEffectSoundTrigger)
            {
                ObjectEffectSoundTrigger sfxTrigger = effect as ObjectEffectSoundTrigger;
                if(effect.Enabled)
                {
                    if(val && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.StartRotate)
                    {
                        sfxTrigger.PlaySFX(Position.ToVector2(), _hidden);
                    }
                    else if(!val && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.EndRotate)
                    {
                        sfxTrigger.PlaySFX(Position.ToVector2(), _hidden);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Plays every enabled Sound Trigger set to AnimationStart; nothing else changes.
    /// </summary>
    public void SetAnimationStarted()
    {
        foreach(ObjectEffectBase effect in _effectsNew)
        {
            if(effect is ObjectEffectSoundTrigger)
            {
                ObjectEffectSoundTrigger sfxTrigger = effect as ObjectEffectSoundTrigger;
                if(effect.Enabled && sfxTrigger.EffectTrigger == ObjectEffectSoundTrigger.Trigger.AnimationStart)
                {
                    sfxTrigger.PlaySFX(Position.ToVector2(), _hidden);
                }
            }
        }
    }

    // Comparators
    public static bool operator == (DrasavoTilePresetBase s1, DrasavoTilePresetBase s2)
    {
        // The "is null" tests avoid calling this operator again; two nulls are equal and one null
        // is not.
        if(s1 is null) return s2 is null;
        if(s2 is null) return false;
        // Compares identity, path, category, sort order, position, map level and placement type
        // only; colour, effects and lighting do not affect equality.
        return s1._name == s2._name &&
               s1._tileName == s2._tileName &&
               s1._tilePack == s2._tilePack &&
               s1._tileCreator == s2._tileCreator &&
               s1._tilePath == s2._tilePath &&
               s1._category == s2._category &&
               s1._sortingOrder == s2._sortingOrder &&
               s1.Position == s2.Position &&
               s1._mapLevel == s2._mapLevel &&
               s1._defaultPlacementType == s2._defaultPlacementType;
    }
    public static bool operator != (DrasavoTilePresetBase s1, DrasavoTilePresetBase s2)
    {
        return !(s1 == s2);
    }
    public override bool Equals(object obj)
    {
        // Equals also needs the same runtime type, so a base preset and a derived preset with
        // equal fields are not Equals, although == still says they match.
        if(obj is null || obj.GetType() != this.GetType())
        {
            return false;
        }
        return this == (DrasavoTilePresetBase)obj;
    }
    public override int GetHashCode()
    {
        // Hashes the same fields that == compares, joined into one string, so equal presets give
        // equal hashes.
        return (_name + _tileName + _tilePack + _tileCreator + _tilePath + ((int)_category).ToString() + _sortingOrder.ToString() + Position?.ToString() + _mapLevel.ToString() + ((int)_defaultPlacementType).ToString()).GetHashCode();
    }

    // First class to run should ensure default variable
    [OnDeserializing]
    public void     EnsureDefaultVariables(StreamingContext context)
    {
        // Runs before the stored fields are read, so any field missing from older data keeps the
        // default set here.
        SetDefaultParameters();
        // Marks the drop-shadow upgrade as pending; data that stored true overwrites this and
        // skips the upgrade.
        _dropShadowLegacyUpgrade = false;
    }

    // Second tell to run, will convert old effect data to new effect data
    [OnDeserialized]
    public void     SetCorrectProperties(StreamingContext context)
    {
        // An Undefined placement type from stored data is treated as Object.
        if(_defaultPlacementType == MapOptions.ObjectPlacementType.Undefined)
        {
            _defaultPlacementType = MapOptions.ObjectPlacementType.Object;
        }

        // Fields that were stored as null get their defaults back before they are used.
        if(_position == null) _position = new SVector2(0f, 0f);
        if(_pivot == null) _pivot = new SVector2(0f, 0f);
        if(_effects == null) _effects = new List<IObjectEffect>();
        if(_effectsNew == null) _effectsNew = new List<ObjectEffectBase>();
        if(_lighting == null) _lighting = new TileLightingProperties();
        if(_blocking == null) _blocking = new TileBlockingProperties();
        if(_dropShadow == null) _dropShadow = new TileDropShadowProperties();

        // Only x is checked; a NaN in y alone is kept. These fields are not null here because
        // of the defaults restored above.
        if(float.IsNaN(_position.x)) _position = new SVector2(0f, 0f);
        if(float.IsNaN(_pivot.x)) _pivot = new SVector2(0f, 0f);

        // Legacy effects are converted only when present, and the new list is replaced, so any
        // new-style effects already read are discarded.
        if(_effects.Count > 0)
        {
            _effectsNew = new List<ObjectEffectBase>();

            foreach(IObjectEffect effect in _effects)
            {
                if(effect is TileEffectFloat)
                {
                    _effectsNew.Add(new ObjectEffectFloat((TileEffectFloat)effect));
                }
                else if(effect is TileEffectHFloat)
                {
                    _effectsNew.Add(new ObjectEffectFloat((TileEffectHFloat)effect));
                }
                else if(effect is TileEffectRotate)
                {
                    // A legacy rotate whose second property is exactly 1 becomes a pivot rotation;
                    // any other value gives a plain rotation.
                    if(((TileEffectRotate)effect).GetProperty2() == 1f)
                    {
                        _effectsNew.Add(new ObjectEffectRotatePivot((TileEffectRotate)effect));
                    }
                    else
                    {
                        _effectsNew.Add(new ObjectEffectRotate((TileEffectRotate)effect));
                    }
                }
                else if(effect is TileEffectShake)
                {
                    _effectsNew.Add(new ObjectEffectShake((TileEffectShake)effect));
                }
                else if(effect is TileEffectTileScroll)
                {
                    _effectsNew.Add(new ObjectEffectTileScroll((TileEffectTileScroll)effect));
                }
            }

            // Clearing the legacy list stops the conversion from running again on the next load.
            _effects = new List<IObjectEffect>();
        }

        // The legacy flicker flag adds one light flicker effect unless one is already in the list.
        if(LightProperties._flicker)
        {
            bool containsFlicker = false;
            foreach(ObjectEffectBase effect in _effectsNew)
            {
                if(effect is ObjectEffectLightFlicker)
                {
                    containsFlicker = true;
                    break;
                }
            }

            if(!containsFlicker)
                _effectsNew.Add(new ObjectEffectLightFlicker());
        }

        // If blocks light convert to new blocking
        if(_blocksLight)
        {
            // A legacy light blocker becomes enabled blocking for light, vision and movement, not
            // sound, and not toggleable; the old flag is then cleared so this runs once.
            _blocking._blockingEnabled = true;
            _blocking._light = _blocksLight;
            _blocking._vision = _blocksLight;
            _blocking._sound = false;
            _blocking._movement = true;
            _blocking._toggleable = false;

            _blocksLight = false;
        }

        // Runs only while collider mode is 0, so a mode already chosen is kept and the legacy flag
        // stays set.
        if(_alphaFriendlyCollider && _blocking._colliderMode == 0)
        {
            _blocking._colliderMode = 1;
            _alphaFriendlyCollider = false;
        }

        // Drop shadow legacy upgrades
        if(_dropShadowLegacyUpgrade == false)
        {
            // The shadow state comes from the legacy flag, then the upgrade is marked done so it
            // will not run again.
            _dropShadow._shadowActive = _hasDropShadow;
            _dropShadowLegacyUpgrade = true;

            // Presets from this one pack always get the shadow switched off, whatever the legacy
            // flag said.
            if(_tilePack == "MastersToolkit")
            {
                _dropShadow._shadowActive = false;
            }

            // Repeatable presets get fixed shadow strength 1, size 1 and distance 0, each with its
            // map-default option turned off.
            if(this is DrasavoTilePresetRepeatable)
            {
                _dropShadow._shadowStrength = 1f;
                _dropShadow._shadowStrengthUsesMapDefault = false;
                _dropShadow._shadowSize = 1f;
                _dropShadow._shadowSizeUsesMapDefault = false;
                _dropShadow._shadowDistance = 0f;
                _dropShadow._shadowDistanceUsesMapDefault = false;
            }
        }
    }
}
