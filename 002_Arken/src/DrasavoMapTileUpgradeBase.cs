/*
 * Wraps a map tile's preset (_tileInfo) together with its placement, brush and grid enums and an
 * optional scene GameObject. Constructors build it by copying another wrapper, by taking a preset
 * directly, or by converting a legacy map tile: the legacy subclass picks the placement, brush and
 * grid, and that placement then picks the preset subtype to build. SetSpriteWidth caches the
 * sprite's largest pixel dimension and its aspect ratio from loaded content. TrueSize caches a
 * radius, which TileIsVisible and TileVisible compare against camera extents to cull tiles.
 * CreateMapTile instantiates and initializes the scene object, and two deserialization callbacks
 * reset the cached size and rewrite older placement types and preset classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class DrasavoMapTileUpgradeBase{
    /// <summary>
    /// Not serialized, so after loading it stays null until SetMyObject, UpdateGameObject or
    /// CreateMapTile assigns it.
    /// </summary>
    [System.NonSerialized]
	protected GameObject myObject;

    /// <summary>
    /// Serialized with the wrapper. The copy constructor and Duplicate build a new preset instance
    /// rather than sharing the source's.
    /// </summary>
    protected DrasavoTilePresetBase _tileInfo;
    public MapOptions.ObjectPlacementType _placementType;
    public MapOptions.PlacementType _brushType;
    public MapOptions.GridType _gridType;
    //Store vital information such as the desired height and width for the tile.

    float spriteRatio = 1;

    /// <summary>
    /// Largest pixel dimension of the sprite texture. -1 marks content with no usable sprite. Any
    /// value of zero or less forces SetSpriteWidth to recompute it, even during a map load.
    /// </summary>
    float spriteWidth;
    List<object> _additionalData;

    /// <summary>
    /// Leaves _tileInfo null, so CreateMapTile returns false until a preset is supplied.
    /// </summary>
    public DrasavoMapTileUpgradeBase(){

    }

    /// <summary>
    /// Picks the preset class from the source preset's runtime type and passes copySortOrder
    /// through. TileableBlur is tested before Tileable, so a blur preset keeps its own class. Only
    /// the preset and the three enums are copied; myObject, spriteWidth and _trueSize start from
    /// their defaults.
    /// </summary>
    public DrasavoMapTileUpgradeBase(DrasavoMapTileUpgradeBase tile, bool copySortOrder = false){
        if (tile.TileInfo is DrasavoTilePresetTileableBlur){
            _tileInfo = new DrasavoTilePresetTileableBlur(tile.TileInfo, copySortOrder);
        }
        else if (tile.TileInfo is DrasavoTilePresetRepeatable) {
            _tileInfo = new DrasavoTilePresetRepeatable(tile.TileInfo, copySortOrder);
        }
        else if (tile.TileInfo is DrasavoTilePresetTileable){
            _tileInfo = new DrasavoTilePresetTileable(tile.TileInfo, copySortOrder);
        }
        else if (tile.TileInfo is DrasavoTilePresetVideo){
            _tileInfo = new DrasavoTilePresetVideo(tile.TileInfo, copySortOrder);
        }
        else if (tile.TileInfo is DrasavoTilePresetContentLink){
            _tileInfo = new DrasavoTilePresetContentLink(tile.TileInfo, copySortOrder);
        } else if ((tile._tileInfo) is DrasavoTilePresetText){
            _tileInfo = new DrasavoTilePresetText(tile.TileInfo, copySortOrder);
        }
        else{
            _tileInfo = new DrasavoTilePresetBase(tile.TileInfo, copySortOrder);
        }
        // Grid type is copied here. The preset-only constructors leave it at the enum default.
        this._placementType = tile._placementType;
        this._brushType = tile._brushType;
        this._gridType = tile._gridType;
    }

    /// <summary>
    /// Converts a legacy tile in two passes. The first pass reads the legacy subclass to choose
    /// placement, brush and grid. The second pass uses the chosen placement to decide which preset
    /// class to construct.
    /// </summary>
    public DrasavoMapTileUpgradeBase(DrasavoMapTileBase legacy, string mapName){
        //First create a new preset
        if (legacy.Embedded) {
            // An embedded legacy tile gets a fresh PresetTile named after its old preset's file
            // name without extension; for example, "maps/door.png" becomes "door".
            legacy.SetPreset(new PresetTile("", System.IO.Path.GetFileNameWithoutExtension(legacy.MyPreset.Name), "", DrasavoTile.TileType.UNDEFINED));
            // The category is Video only for video tiles and Image for everything else. The
            // content then comes from Video or Image depending on the subclass.
            DrasavoTileUpgrade tileData = new DrasavoTileUpgrade(System.IO.Path.GetFileNameWithoutExtension(legacy.MyPreset.Name), "", "", legacy is DrasavoMapVideoTile ? DrasavoTileUpgrade.TileCategory.Video : DrasavoTileUpgrade.TileCategory.Image);
            if (legacy is DrasavoMapTile){
                tileData.SetContent(legacy.Image);
                _placementType = MapOptions.ObjectPlacementType.Object;
                _brushType = MapOptions.PlacementType.Single;
            }
            else if (legacy is DrasavoMapVideoTile){
                tileData.SetContent(((DrasavoMapVideoTile)legacy).Video);
                _placementType = MapOptions.ObjectPlacementType.Video;
                _brushType = MapOptions.PlacementType.Single;
            }
            // A thumbnail is set only when the legacy tile has an image, so embedded video tiles
            // without one get no thumbnail.
            if (legacy.Image != null) {
                DrasavoImage imageData = new DrasavoImage(legacy.Image);
                tileData.SetThumbnail(imageData);
            }
        }      

        

		// Square is the default. Only the hex and iso subclasses change it here, and the tilable
		// branch below sets those again.
		_gridType = MapOptions.GridType.Square;

		//Convert data over
		if(legacy is DrasavoMapTileTilableHex)
		{
			_gridType = MapOptions.GridType.Hex;
		}else if (legacy is DrasavoMapTileTilableIso)
		{
            _gridType = MapOptions.GridType.Iso;
		}

		
		
		//Determine tile type first
		//Tiles could eigether be tilable, or a simple object.
		//Tilable types are Tilable Shape, Hexagon, Isometric, Polygon, Barrier and Brush, but likely include Line types over time...
		if (legacy is DrasavoMapTileTilable || legacy is DrasavoMapTileTilableHex || legacy is DrasavoMapTileTilableIso ||
		    legacy is DrasavoMapTilePolygon || legacy is DrasavoMapBrushHolder) {
			
			// The whole tilable family becomes Tile placement. A legacy type that matches none of
			// the branches keeps whatever placement the embedded block set, or the enum default.
			_placementType = MapOptions.ObjectPlacementType.Tile;
			
			//Determine the shape of each tile, whether rectangle, hextile, isotile, polygon, or brush
			if(legacy is DrasavoMapTileTilable){
				_brushType = MapOptions.PlacementType.Tile;	
			}
			else if (legacy is DrasavoMapBrushHolder){
				_brushType = MapOptions.PlacementType.Brush;	
			} else if (legacy is DrasavoMapTilePolygon) {
				_brushType = MapOptions.PlacementType.Polygon;	
			} else if (legacy is DrasavoMapTileTilableIso) {
				_brushType = MapOptions.PlacementType.Tile;	
				_gridType = MapOptions.GridType.Iso;
			} else if (legacy is DrasavoMapTileTilableHex) {
				_brushType = MapOptions.PlacementType.Tile;	
				_gridType = MapOptions.GridType.Hex;
			}
		} else if (legacy is DrasavoMapTile){
			
			//Determine if multilevel or singular
			if(((DrasavoMapTile)legacy).IsMultiLevel)
			{
				
				// Only the placement is set for plain tiles. The brush stays Single from the
				// embedded block, or the enum default otherwise.
				_placementType = MapOptions.ObjectPlacementType.MultiLevel;
			}
			else{
				_placementType = MapOptions.ObjectPlacementType.Object;
			}
				
		}else if (legacy is DrasavoMapTileWall || legacy is DrasavoMapRepeatableCircle || legacy is DrasavoMapRepeatableFreeform || legacy is DrasavoMapRepeatablePolygon)
		{
			
			// Wall, circle, freeform and repeatable polygon tiles all become Line placement; the
			// brush type records which shape they were.
			_placementType = MapOptions.ObjectPlacementType.Line;
			
			if(legacy is DrasavoMapTileWall){
				_brushType = MapOptions.PlacementType.Line;	
			}
			else if (legacy is DrasavoMapRepeatablePolygon){
				_brushType = MapOptions.PlacementType.Polygon;	
			}
			else if (legacy is DrasavoMapRepeatableCircle){
				_brushType = MapOptions.PlacementType.Circle;	
			}
			else if (legacy is DrasavoMapRepeatableFreeform){
				_brushType = MapOptions.PlacementType.Brush;	
			}
				
				
		} else if (legacy is DrasavoMapAnimatedTile)
		{
			
			// Animated and video tiles set only the placement. Brush and grid keep their earlier
			// values.
			_placementType = MapOptions.ObjectPlacementType.Animated;
			
				
		} else if (legacy is DrasavoMapVideoTile)
		{
			
			_placementType = MapOptions.ObjectPlacementType.Video;
			
				
		}

		// Second pass: builds the preset from the placement chosen above. Anything that is not
		// Tile, Animated or Line falls through to a video preset for video tiles, or to a base
		// preset otherwise.
		DrasavoTilePresetBase tempPreset = null;
        //Now convert over tilePreset
        //Whether tiled based objects, layer based objects, video, or animated
        //Tile Presets
        if (_placementType == MapOptions.ObjectPlacementType.Tile)
		{
			//Determine the shape of each tile, whether shape, hex, iso, polygon, or brush
			if(legacy is DrasavoMapTilePolygon){
				// Polygon and brush holders are tested before the grid checks. With the default
				// Square grid they would otherwise reach the square branch and its cast.
				tempPreset = new DrasavoTilePresetTileable((legacy as DrasavoMapTilePolygon));	
			}
			else if (legacy is DrasavoMapBrushHolder){
				tempPreset = new DrasavoTilePresetTileable((legacy as DrasavoMapBrushHolder));	
			} else if (_gridType == MapOptions.GridType.Square)
			{
				var tileSquare = (legacy as DrasavoMapTileTilable);
                // A square tile is rescaled only when its content is already loaded; otherwise it
                // converts with its existing scale.
                DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(tileSquare.MyPreset);
                if (tile != null) {
                    // Lower imageQuality values give larger multipliers: 0 gives 8, 1 gives 4, 2
                    // gives 2, and 3 or any other value gives 1.
                    int division = 1;

                    switch (MapOptions.imageQuality) {
                        case 0:
                            division = 8;
                            break;
                        case 1:
                            division = 4;
                            break;
                        case 2:
                            division = 2;
                            break;
                        case 3:
                        default:
                            division = 1;
                            break;
                    }

                    // Scale is size times multiplier times texture pixels divided by 32. For
                    // example, size (2,1), quality 1 and a 256x128 texture give (2·4·256/32,
                    // 1·4·128/32) = (64, 16).
                    tileSquare.SetScale(new Vector3(tileSquare.Size.x * division * tile.ObjectContent.GetTexture().width / 32, tileSquare.Size.y * division * tile.ObjectContent.GetTexture().height / 32));
                }
				// Built after SetScale, so the preset is made from the rescaled tile.
				tempPreset = new DrasavoTilePresetTileable(tileSquare);

			} else if (_gridType == MapOptions.GridType.Hex)
			{
				tempPreset = new DrasavoTilePresetTileable((legacy as DrasavoMapTileTilableHex));

			} else if (_gridType == MapOptions.GridType.Iso)
			{
				tempPreset = new DrasavoTilePresetTileable((legacy as DrasavoMapTileTilableIso));

			}
		}else if (_placementType == MapOptions.ObjectPlacementType.Animated)
		{
			// Animated placement is only set for DrasavoMapAnimatedTile, so this cast matches the
			// legacy object.
			tempPreset = new DrasavoTilePresetBase(legacy as DrasavoMapAnimatedTile);
		}
		else if (_placementType == MapOptions.ObjectPlacementType.Line)
		{
			//Determine the shape of each tile, whether rectangle, hextile, isotile, polygon, or brush
			if(legacy is DrasavoMapTileWall){
				
				tempPreset = new DrasavoTilePresetRepeatable((legacy as DrasavoMapTileWall));

                
			}
			else if (legacy is DrasavoMapRepeatableFreeform){
				
				tempPreset =new DrasavoTilePresetRepeatable((legacy as DrasavoMapRepeatableFreeform));
                
			}
			else if (legacy is DrasavoMapRepeatableCircle){
			
				tempPreset = new DrasavoTilePresetRepeatable((legacy as DrasavoMapRepeatableCircle));
                
			}
			else if (legacy is DrasavoMapRepeatablePolygon){
			
				tempPreset = new DrasavoTilePresetRepeatable((legacy as DrasavoMapRepeatablePolygon));
                
			}
		} else if (legacy is DrasavoMapVideoTile)
        {
            // Video tiles reach this branch because their Video placement is not matched by the
            // Tile, Animated or Line checks above.
            tempPreset = new DrasavoTilePresetVideo(legacy);
        }
		else
		{
			tempPreset = new DrasavoTilePresetBase(legacy);
        }
		
		 
        
        // Only the preset is stored here; placement, brush and grid remain in this wrapper's own
        // fields.
        this._tileInfo = tempPreset;
        
    }

    /// <summary>
    /// Placement comes from the preset's TileType: Tilable maps to Tile and every other type maps
    /// to Object. Brush and grid keep their enum defaults.
    /// </summary>
    public DrasavoMapTileUpgradeBase(DrasavoTilePresetBase tile){
        this._tileInfo = tile;
        if (tile.TileType == DrasavoTile.TileType.Tilable)
        {
            _placementType = MapOptions.ObjectPlacementType.Tile;
        }
        else
        {
            _placementType = MapOptions.ObjectPlacementType.Object;
        }
    }

    /// <summary>
    /// The caller chooses both placement enums; the grid stays at its default.
    /// </summary>
    public DrasavoMapTileUpgradeBase(DrasavoTilePresetBase tile, MapOptions.ObjectPlacementType objPlacement, MapOptions.PlacementType minorPlacement){
        this._tileInfo = tile;
        this._placementType = objPlacement;
        this._brushType = minorPlacement;
    }

	/// <summary>
	/// Placement, brush and grid keep their enum defaults. This path only pairs a preset with an
	/// existing scene object.
	/// </summary>
	public DrasavoMapTileUpgradeBase(DrasavoTilePresetBase tile, GameObject baseObj){
		this._tileInfo = tile;
		this.myObject = baseObj;
	}

    /// <summary>
    /// Invisible walls become Barrier placement with a Polygon brush. The wall's map level is
    /// copied onto the new preset explicitly.
    /// </summary>
    public DrasavoMapTileUpgradeBase(DrasavoMapInvisibleWall wall){
		//Convert data over
		this._placementType = MapOptions.ObjectPlacementType.Barrier;
		//Determine the shape of each tile, whether rectangle, hextile, isotile, polygon, or brush
		
		this._brushType = MapOptions.PlacementType.Polygon;	

		this._tileInfo = new DrasavoTilePresetRepeatable(wall);
		this._tileInfo.SetMapLevel(wall.MapLevel);
    }

    //Create a new tile from a duplicate wiht overridden data (more efficient than this = new tile())
    public virtual void Duplicate(DrasavoMapTileUpgradeBase duplicate){
		//Convert data over
		this._placementType = duplicate._placementType;
		//Determine the shape of each tile, whether rectangle, hextile, isotile, polygon, or brush
		this._brushType = duplicate._brushType;	
		// The enums are copied first, then a new preset of the matching class is built. Scene
		// object, spriteWidth and any cached _trueSize on this instance are left as they were.
		this._gridType = duplicate._gridType;

        // Here Repeatable is tested first, then TileableBlur before Tileable. The sort order is
        // never copied (false), but CopyValuesFromOtherPreset then copies the remaining values
        // with both flags set.
        if (duplicate._tileInfo is DrasavoTilePresetRepeatable)
        {
            this._tileInfo = new DrasavoTilePresetRepeatable(duplicate._tileInfo, false);

        }
        else if (duplicate._tileInfo is DrasavoTilePresetTileableBlur){
            this._tileInfo = new DrasavoTilePresetTileableBlur(duplicate._tileInfo, false);
        }
        else if (duplicate._tileInfo is DrasavoTilePresetTileable)
        {
            this._tileInfo = new DrasavoTilePresetTileable(duplicate._tileInfo, false);

        }else if (duplicate._tileInfo is DrasavoTilePresetVideo)
        {
            this._tileInfo = new DrasavoTilePresetVideo(duplicate._tileInfo, false);
        }
        else if (duplicate._tileInfo is DrasavoTilePresetContentLink)
        {
            this._tileInfo = new DrasavoTilePresetContentLink(duplicate._tileInfo, false);
        }
        else if ((duplicate._tileInfo) is DrasavoTilePresetText)
        {
            this._tileInfo = new DrasavoTilePresetText(duplicate._tileInfo, false);
        }
        else
        {
            this._tileInfo = new DrasavoTilePresetBase(duplicate._tileInfo, false);
        }
        _tileInfo.CopyValuesFromOtherPreset(duplicate._tileInfo, true, true);
    }

    /// <summary>
    /// Null until a scene object is assigned; TileVisible returns false in that case.
    /// </summary>
    public GameObject MyObject{
        get{
            return myObject;
        }
    }

    public void SetMyObject(GameObject g) {
        this.myObject = g;
    }

    public void ChangeBrushType(MapOptions.PlacementType p){
        _brushType = p;
    }

    public void ChangeObjectType(MapOptions.ObjectPlacementType p)
    {
        _placementType = p;
    }

    /// <summary>
    /// Virtual, and used by most of the methods below instead of reading _tileInfo directly.
    /// </summary>
    public virtual DrasavoTilePresetBase TileInfo{
        get { return _tileInfo; }
    }

    public void UpdateObjPlacementType(MapOptions.ObjectPlacementType o){
        _placementType = o;
    }

    /// <summary>
    /// Swaps the preset and, by default, notifies the layer manager of the new content. Passing
    /// false to SetSpriteWidth forces the sprite width to be recomputed for the new preset;
    /// _trueSize is not reset.
    /// </summary>
    public void OverrideTileInfo(DrasavoTilePresetBase newPreset, bool layerReplace = true){
		_tileInfo = newPreset;
        if (layerReplace)
        {
            MapLayerManagerUpgrade.ContentReplaced(newPreset);
        }
		SetSpriteWidth(false);
    }

    public void UpdateGameObject(GameObject newObj){
        this.myObject = newObj;
    }

    /// <summary>
    /// With fromMapLoad true, a cached positive width is kept as is. Otherwise the width and ratio
    /// come from note icons for content links or from loaded tile textures. Every path that finds
    /// nothing, and any exception, leaves -1.
    /// </summary>
    public void SetSpriteWidth(bool fromMapLoad){
        try {
            // A content-link width of -1 is turned into 0 so the next check, which treats zero or
            // less as missing, retries the note lookup.
            spriteRatio = 1;
            if (spriteWidth == -1 && _placementType == MapOptions.ObjectPlacementType.ContentLink)
                spriteWidth = 0;

            if (spriteWidth <= 0 || !fromMapLoad) {

                // Video and group categories, and Barrier, WEBM and Light placements, have no
                // sprite to measure.
                if (TileInfo.Category == DrasavoTileUpgrade.TileCategory.Video || TileInfo.Category == DrasavoTileUpgrade.TileCategory.Group || _placementType == MapOptions.ObjectPlacementType.Barrier || _placementType == MapOptions.ObjectPlacementType.WEBM || _placementType == MapOptions.ObjectPlacementType.Light) {
                    spriteWidth = -1;
                    return;
                }
                
				if(this._placementType == MapOptions.ObjectPlacementType.ContentLink){
                    //If a note, get note image width
                    if (((DrasavoTilePresetContentLink)TileInfo).ContentType == "Note") {
                        // The note is found by swapping the content path's extension for ".rwnote"
                        // and looking it up in the library.
                        ContentItem noteItem = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(((DrasavoTilePresetContentLink)TileInfo).ContentPath, ".rwnote"));
                        if (noteItem != null) {
                            // Icons whose path starts with "MARKER|" are not measured and fall
                            // through to -1. For a 64x32 icon the width is 64 and the ratio is 2.
                            if (!noteItem.As<DrasavoNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|")) {
                                spriteWidth = Mathf.Max(noteItem.As<DrasavoNoteUpgrade>().NoteIconTex.width, noteItem.As<DrasavoNoteUpgrade>().NoteIconTex.height);
                                spriteRatio = (float)noteItem.As<DrasavoNoteUpgrade>().NoteIconTex.width / (float)noteItem.As<DrasavoNoteUpgrade>().NoteIconTex.height;

                                return;
                            }
                        }
                    }
                    spriteWidth = -1;
					return;
				}

                // Looks up the loaded tile for this preset; a null result skips straight to -1.
                DrasavoTileUpgrade tempPreset = LoadedTiles.GetTileForPreset(TileInfo);

                if (tempPreset != null) {
                    try {
                        // Animated tiles are measured from their first animation frame, and others
                        // from ObjectContent. The ratio always comes from FirstFrame. A 300x200
                        // image gives a width of 300 and a ratio of 1.5.
                        spriteWidth = TileInfo.Category == DrasavoTileUpgrade.TileCategory.Animated ? Mathf.Max(tempPreset.AnimationContent[0].GetTexture().width, tempPreset.AnimationContent[0].GetTexture().height) : Mathf.Max(tempPreset.ObjectContent.GetTexture().width, tempPreset.ObjectContent.GetTexture().height);
                        spriteRatio = (float)tempPreset.FirstFrame.GetTexture().width / (float)tempPreset.FirstFrame.GetTexture().height;
                        return;
                    } catch (System.Exception) {
                        // If measuring an Animated tile throws, its category is downgraded to
                        // Image before the width is set to -1.
                        if (TileInfo.Category == DrasavoTileUpgrade.TileCategory.Animated)
                            TileInfo.SetCategoryExternal(DrasavoTileUpgrade.TileCategory.Image);
                    }
                }

                spriteWidth = -1;
            }
        } catch {
            spriteWidth = -1;
        }
    }

    /// <summary>
    /// Floors the cached float; -1 stays -1.
    /// </summary>
    public int SpriteWidth{
        get{
            return Mathf.FloorToInt(spriteWidth);
        }
    }

    public float SpriteRatio {
        get {
            return spriteRatio;
        }
    }

    /// <summary>
    /// Returns false only when there is no preset. The embedded argument is not read.
    /// </summary>
    public virtual bool CreateMapTile(bool embedded = false){
        if (_tileInfo == null)
            return false;
        

        // A group is not instantiated itself. Each member is copied without its sort order, forced
        // to Object placement, and given its own new scene object under the MapTileHolder-tagged
        // parent. The collected member presets are then passed to TileManager.CreateGroup.
        if (_tileInfo is DrasavoTilePresetGroup){
            List<DrasavoTilePresetBase> objs = new List<DrasavoTilePresetBase>();

            foreach (DrasavoMapTileUpgradeBase tile in ((DrasavoTilePresetGroup)_tileInfo).GroupObjects){
                DrasavoMapTileUpgradeBase dupe = new DrasavoMapTileUpgradeBase(tile, false);
                dupe._placementType = MapOptions.ObjectPlacementType.Object;

                
                // Reassigned on every iteration, so after the loop myObject refers to the last
                // member's scene object.
                this.myObject = MonoBehaviour.Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
				MyObject.GetComponent<MapObjectUpgrade>().Initialize(dupe, true);

                objs.Add(this.MyObject.GetComponent<MapObjectUpgrade>().MyTile.TileInfo);

            }
            TileManager.CreateGroup(objs);

            

            return true;
        }
        // A non-group tile creates a single scene object and initializes it with this wrapper.
        this.myObject = MonoBehaviour.Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        MyObject.GetComponent<MapObjectUpgrade>().Initialize(this, true);

        // A UID of zero or less is replaced with the map's next UID. This happens after Initialize
        // has already run.
        if (TileInfo.UID <= 0)
            TileInfo.SetUID(MapManagerUpgrade.CurrentMap.NextUID);

        return true;
    }

    /// <summary>
    /// -1 means not yet computed; any larger value is returned as the cached size.
    /// </summary>
    private float _trueSize = -1;

    /// <summary>
    /// Repeatable presets and Tileable brushes or polygons use the maximum point radius times
    /// Scale.x. Other Tileables use half the larger scale axis, so (4,2) gives 2. Video and group
    /// presets use float.MaxValue. Everything else uses spriteWidth/100 · Scale.x / 2, so 256 px at
    /// scale 1 gives 1.28.
    /// </summary>
    public float TrueSize{
        get{
            if(_trueSize > -1) {
                return _trueSize;
            }

            // Repeatable is tested before Tileable, so a preset that is both gets the point-radius
            // rule.
            if (TileInfo is DrasavoTilePresetRepeatable){
                List<Vector2> points = new List<Vector2>();

                for (int i = 0; i < ((DrasavoTilePresetRepeatable)TileInfo).Points.Count; i++)
                {
                    points.Add(((DrasavoTilePresetRepeatable)TileInfo).Points[i].ToVector2());
                }
                _trueSize = UIUtilities.MaxRadius(points) * TileInfo.Scale.x;
                return _trueSize;
			}else if(TileInfo is DrasavoTilePresetTileable){
				if(_brushType == MapOptions.PlacementType.Brush) {
                    _trueSize = UIUtilities.MaxRadius(((DrasavoTilePresetTileable)TileInfo).PointsAsVector2) * TileInfo.Scale.x;
                    return _trueSize;
				} else if(_brushType == MapOptions.PlacementType.Polygon) {
					_trueSize = UIUtilities.MaxRadius(((DrasavoTilePresetTileable)TileInfo).PointsAsVector2) * TileInfo.Scale.x;
                    return _trueSize;
                }

                _trueSize = Mathf.Max(TileInfo.Scale.x, TileInfo.Scale.y) / 2;
                return _trueSize;
			} else if (TileInfo is DrasavoTilePresetVideo) {

                // Half of float.MaxValue, subtracted in the visibility tests, makes the distance
                // check pass at any distance.
                _trueSize = float.MaxValue;
                return _trueSize;
            } else if (TileInfo is DrasavoTilePresetGroup) {

                _trueSize = float.MaxValue;
                return _trueSize;
            }

            _trueSize = spriteWidth / 100 * TileInfo.Scale.x / 2;
            return _trueSize;
        }
    }

    /// <summary>
    /// Barriers are always visible. Otherwise the map-level options are applied, then the tile
    /// counts as visible if it is near enough to either the main or the player camera.
    /// </summary>
    public bool TileIsVisible{
        get{
            if(_placementType == MapOptions.ObjectPlacementType.Barrier) {
                return true;
            }

            if (TileInfo.MapLevel > MapOptions.mapLevel && !MapOptions.upperLevelTransparency) {
                return false;
            }

            if (TileInfo.MapLevel < MapOptions.mapLevel && MapOptions.hideLowerLevel)
                return false;

            // The horizontal half-extent (aspect · orthographic size) plus a 10% margin serves as
            // the radius. For example, aspect 1.6 and size 10 give 17.6.
            float uiViewport = CameraManagement.GetCamera(CameraManagement.Cameras.Main).aspect * CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize * 1.1f;
            float playerViewport = CameraManagement.GetCamera(CameraManagement.Cameras.Player).aspect * CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize * 1.1f;

            Vector2 uiCameraPosition = CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position;
            Vector2 playerCameraPosition = CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position;

			Vector2 tileCenter = TileInfo.Position.ToVector2();

			// Brush tiles measure from their pivot offset rather than their position.
			if(_brushType == MapOptions.PlacementType.Brush) {
				tileCenter = TileInfo.Pivot.ToVector2() + TileInfo.Position.ToVector2();
            }

            // Rotated polygons skip the distance test and always count as visible.
            if (_brushType == MapOptions.PlacementType.Polygon && TileInfo.Rotation != 0)
            {
                return true;
            }

            //For polygons, offset center pos
            if (_brushType == MapOptions.PlacementType.Polygon && _placementType == MapOptions.ObjectPlacementType.Tile){
                tileCenter = TileInfo.Position.ToVector2() + UIUtilities.TrueMiddlePoint(((DrasavoTilePresetTileable)TileInfo).PointsAsVector2);
            }

			// Visible when distance minus half of TrueSize is below the viewport. With a 17.6
			// viewport, a tile 20 units away with TrueSize 6 gives 20 − 3 = 17, which is visible.
			if (Vector2.Distance (tileCenter, uiCameraPosition) - TrueSize / 2 < uiViewport) {
				return true;
			}

			if (Vector2.Distance (tileCenter, playerCameraPosition) - TrueSize / 2 < playerViewport) {
				return true;
			}

			return false;
		}
    }

	//Assign whether tile can be visible by the input camera
	public bool TileVisible(Camera cam, bool onlyShowOneLevel) {
        // Single-camera version of TileIsVisible. It also rejects a missing or inactive scene
        // object and, when onlyShowOneLevel is set, any level other than the current one. Barriers
        // get no special case here.
        if (this.MyObject == null)
            return false;

        if (!this.MyObject.activeSelf)
            return false;

        if ((TileInfo.MapLevel != MapOptions.mapLevel) && onlyShowOneLevel) {
            return false;
        }

        if (TileInfo.MapLevel > MapOptions.mapLevel && !MapOptions.upperLevelTransparency) {
            return false;
        }

        if (TileInfo.MapLevel < MapOptions.mapLevel && MapOptions.hideLowerLevel) {
            return false;
        }

        //Take square screen if mobile or less wide than tall
        float screenSize = cam.aspect < 1 ? cam.orthographicSize * 1.1f : cam.aspect * cam.orthographicSize * 1.1f;


        // Narrow views (aspect below 1) use the orthographic size alone as the radius: aspect 0.5
        // and size 10 give 11, while aspect 2 gives 22.
        Vector2 camPosition = cam.transform.position;

		Vector2 tileCenter = TileInfo.Position.ToVector2();

		if(_brushType == MapOptions.PlacementType.Brush) {
			tileCenter = TileInfo.Pivot.ToVector2() + TileInfo.Position.ToVector2();
		}

        if (_brushType == MapOptions.PlacementType.Polygon && TileInfo.Rotation != 0) {
            return true;
        }

        //For polygons, offset center pos
        if (_brushType == MapOptions.PlacementType.Polygon && _placementType == MapOptions.ObjectPlacementType.Tile) {
            tileCenter = TileInfo.Position.ToVector2() + UIUtilities.TrueMiddlePoint(((DrasavoTilePresetTileable)TileInfo).PointsAsVector2);
        }

        //Calculate if within screen range
        if (Vector2.Distance(tileCenter, camPosition) - TrueSize / 2 < screenSize) {
            return true;
        } else {
            return false;
        }
    }
    //Operator Overloading

    public static bool operator ==(DrasavoMapTileUpgradeBase map1, DrasavoMapTileUpgradeBase map2){
        // Two null references are equal and a single null is not. Otherwise the presets are
        // compared with their own == and the scene objects by reference.
        if (System.Object.ReferenceEquals(map1, null))
        {
            return (System.Object.ReferenceEquals(map2, null));
        }

        if (System.Object.ReferenceEquals(map2, null))
        {
            return false;
        }

        // Return true if the fields match:
        return (map1._tileInfo == map2._tileInfo) && System.Object.ReferenceEquals(map1.MyObject, map2.MyObject);
    }

    public static bool operator !=(DrasavoMapTileUpgradeBase map1, DrasavoMapTileUpgradeBase map2){
        return !(map1 == map2);
    }

    /// <summary>
    /// Requires the exact same runtime type, so a subclass instance never equals a base instance
    /// even when the fields match.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || obj.GetType() != this.GetType())
            return false;

        return (this == (DrasavoMapTileUpgradeBase)obj);
    }

    public override int GetHashCode()
    {
        // Uses object's default hash, so it ignores the fields the == operator compares.
        return base.GetHashCode();
    }

    public override string ToString(){
        // Delegates to the preset, and throws when _tileInfo is null.
        return _tileInfo.ToString();
    }

    //Following methods are only to restore compatability with previous data structures

    [OnDeserializedAttribute]
    public void ResetTrueSize(StreamingContext context){
        // If the serializer skips field initializers, _trueSize would read 0, which the > -1 check
        // in TrueSize treats as cached. Resetting it to -1 forces a recompute after loading.
        _trueSize = -1;
    }

    //Upgrade from previous
    [OnDeserializedAttribute]
	public void UpgradeLegacy(StreamingContext context){        
        
		// Rewrites placements that are no longer used. Barrier becomes a Line that blocks light
		// and vision, and Light becomes a single Object; both also get fixed creator, pack and
		// name values.
		if(this._placementType == MapOptions.ObjectPlacementType.Barrier)
		{
			TileInfo.SetCreator("Quavobex");
			TileInfo.SetPack("MastersToolkit");
			TileInfo.SetTileName("Barrier");
            TileInfo.Rename("Barrier");

			this._placementType = MapOptions.ObjectPlacementType.Line;
			TileInfo.Blocking.SetLightBlocking(true);
			TileInfo.Blocking.SetVisionBlocking(true);
		}
		if(this._placementType == MapOptions.ObjectPlacementType.Light)
		{
            TileInfo.SetCreator("Quavobex");
            TileInfo.SetPack("MastersToolkit");
            TileInfo.SetTileName("Light Source");
            TileInfo.Rename("Light Source");
			this._placementType = MapOptions.ObjectPlacementType.Object;
			this._brushType = MapOptions.PlacementType.Single;
		}

		// Object placement does not use a Polygon brush, so it is reset to Single.
		if(this._placementType == MapOptions.ObjectPlacementType.Object 
			&& _brushType == MapOptions.PlacementType.Polygon)
		{
			_brushType = MapOptions.PlacementType.Single;
		}

        // An ambience preset is rebuilt as a content link with fixed names, ContentLink placement
        // and a Single brush.
        if (_tileInfo is DrasavoTilePresetAmbiencePreset)
        {

            //Convert to proper ContentLink type
            var tempPreset = new DrasavoTilePresetContentLink(_tileInfo, false);
            tempPreset.SetTileName("Ambience");
            tempPreset.SetPresetName("Ambience");
            tempPreset.SetPack("MastersToolkit");
            tempPreset.SetCreator("Quavobex");

            this._placementType = MapOptions.ObjectPlacementType.ContentLink;
			this._brushType = MapOptions.PlacementType.Single;

            // The ambience values are copied before the old preset is replaced, because this call
            // still reads it.
            tempPreset.Ambience.CopyAmbienceValues(_tileInfo as DrasavoTilePresetAmbiencePreset);
            _tileInfo = tempPreset;
        }

		// Runs after the ambience conversion, so any preset in the Video category that is not
		// already a video preset is rewrapped as one.
		if(_tileInfo.Category == DrasavoTileUpgrade.TileCategory.Video && !(_tileInfo is DrasavoTilePresetVideo)){
			_tileInfo = new DrasavoTilePresetVideo(_tileInfo, false);
		}

	}
}
