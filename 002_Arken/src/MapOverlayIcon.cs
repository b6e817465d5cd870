/*
 * Draws one clickable marker over a map tile for a given overlay kind, and turns a click on it
 * into the matching edit of that tile. Initialize has to run first: it caches the button and
 * image, picks the sprite and colour, shows or hides the marker for the current map level, and
 * subscribes to the map-level, colour and tile-removal events that OnDestroy later unsubscribes.
 * Click handlers that change the tile record an undo action with MapActionManager before they
 * change TileInfo. The unlock and unhide paths destroy the marker once they are done.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class MapOverlayIcon : MonoBehaviour
{
    public MapObjectUpgrade myTile;
    /// <summary>
    /// Chooses the sprite and colour key in SetImage and the handler in Clicked.
    /// </summary>
    OverlayManager.OverlayType myOverlayType;

    Image myRenderer;
    DrasavoImageButton myBtn;

	/// <summary>
	/// Name matched against colour-change events in ColourChanged; it is passed in apart from the
	/// type, so it is not derived from the keys SetImage uses.
	/// </summary>
	string myOverlayName;

	public void Initialize (MapObjectUpgrade tile, OverlayManager.OverlayType overlayType, string overlayName)
	{
        myTile = tile;
        myOverlayType = overlayType;
		myOverlayName = overlayName;
        // Both components come from this GameObject and must be cached before SetImage, which
        // writes to them.
        myBtn = GetComponent<DrasavoImageButton>();
        myBtn.opacity = 0.8f;
        myRenderer = GetComponent<Image>();
        SetImage();
        // Applies the current level at once, because the subscription below only reports later
        // changes.
        MapLevelChanged(MapOptions.mapLevel);
        MapOptions.OnMapLevelChanged += MapLevelChanged;
        MapOptions.OnOverlayColorChanged += ColourChanged;
        // Lets the marker destroy itself when its tile is removed.
        tile.OnObjectRemoved += TileRemoved;
	}

    void SetImage()
    {
        switch (myOverlayType)
        {
            case OverlayManager.OverlayType.Lock:
            // Lock and any type not listed below share this branch.
            default:
                myRenderer.sprite = SpriteReference.instance.lockOverlaySprite;
                myBtn.SetDefaultColour(MapOptions.overlayColor["Locked"]);
                break;
            case OverlayManager.OverlayType.Hidden:
                myRenderer.sprite = SpriteReference.instance.hiddenOverlaySprite;
                myBtn.SetDefaultColour(MapOptions.overlayColor["Hidden"]);
                break;
            case OverlayManager.OverlayType.ContentLink:
                myRenderer.sprite = SpriteReference.instance.contentLinkOverlaySprite;
                myBtn.SetDefaultColour(MapOptions.overlayColor["ContentLink"]);
                // Assumes a ContentLink overlay is only created for a tile whose TileInfo is a
                // DrasavoTilePresetContentLink; any other type throws here.
                gameObject.AddComponent<TooltipTextObject>().highlightText = "Activate link:\n" + ((DrasavoTilePresetContentLink) myTile.MyTile.TileInfo).ContentPath;
				// Only the part before the first '|' is looked up in the library, e.g. "a/b|x"
				// looks up "a/b", while the tooltip above keeps the full path.
				string cPath = ((DrasavoTilePresetContentLink) myTile.MyTile.TileInfo).ContentPath;
				if (cPath.IndexOf('|') > -1) {
					cPath = cPath.Split('|') [0];
				}
                ContentItem clf = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(cPath);
				Debug.Log("Content link: " + cPath);
                // When no content matches, the tooltip shows only the path.
                if (clf != null)
                {
                    if (clf.Content is DrasavoMapMeta)
                    {
                        gameObject.GetComponent<TooltipTextObject>().highlightText += "\n" + clf.As<DrasavoMapMeta>().Description;
                    }
                    else if (clf.Content is DrasavoNoteUpgradeMeta)
                    {
                        gameObject.GetComponent<TooltipTextObject>().highlightText += "\n" + clf.As<DrasavoNoteUpgradeMeta>().TooltipSummary;
                    }
                }
                break;
			case OverlayManager.OverlayType.Light:
				myRenderer.sprite = SpriteReference.instance.lightSourceSprite;
				myBtn.SetDefaultColour(MapOptions.overlayColor["Light"]);
				break;
            case OverlayManager.OverlayType.SuperLock:
                myRenderer.sprite = SpriteReference.instance.superLockSprite;
                // SuperLock reuses the "Locked" colour key.
                myBtn.SetDefaultColour(MapOptions.overlayColor["Locked"]);
                break;
            case OverlayManager.OverlayType.Selection:
                myRenderer.sprite = SpriteReference.instance.selectionOverlaySprite;
                myBtn.SetDefaultColour(MapOptions.overlayColor["Selection"]);
                break;
            case OverlayManager.OverlayType.Animation:
                // Reflects the current play state; ToggleAnimationState calls SetImage again after
                // flipping it.
                if (myTile.MyTile.TileInfo.Animation._playing)
                {
                    myRenderer.sprite = SpriteReference.instance.animationPlayOverlaySprite;
                }
                else
                {
                    myRenderer.sprite = SpriteReference.instance.animationStopOverlaySprite;
                }
                myBtn.SetDefaultColour(MapOptions.overlayColor["Animation"]);
                break;
            case OverlayManager.OverlayType.Blocking:
                // Enabled and disabled blocking use separate colour keys, "Blocking" and
                // "BlockingAlt", which ColourChanged keeps apart.
                if (myTile.MyTile.TileInfo.Blocking.BlockingEnabled)
                {
                    myRenderer.sprite = SpriteReference.instance.blockingToggleOnSprite;
                    myBtn.SetDefaultColour(MapOptions.overlayColor["Blocking"]);
                }
                else
                {
                    myRenderer.sprite = SpriteReference.instance.blockingToggleOffSprite;
                    myBtn.SetDefaultColour(MapOptions.overlayColor["BlockingAlt"]);
                }
                break;
            case OverlayManager.OverlayType.BlockingDirection:
                // True shows the left-pointing sprite, false the right-pointing one.
                if (myTile.MyTile.TileInfo.Blocking.OneWayDirection)
                {
                    myRenderer.sprite = SpriteReference.instance.blockingDirectionLeftSprite;
                }
                else
                {
                    myRenderer.sprite = SpriteReference.instance.blockingDirectionRightSprite;
                }
                myBtn.SetDefaultColour(MapOptions.overlayColor["BlockingDirection"]);
                break;
        }
    }

    private void OnDestroy()
    {
        // The events are static, so without removal they would keep calling into this destroyed
        // object.
        MapOptions.OnMapLevelChanged -= MapLevelChanged;
        MapOptions.OnOverlayColorChanged -= ColourChanged;
        myTile.OnObjectRemoved -= TileRemoved;
    }

    /// <summary>
    /// Only the Image is hidden, so the object and its subscriptions stay alive; it shows only when
    /// the tile's MapLevel equals the current level.
    /// </summary>
    void MapLevelChanged(int level)
    {
        if (myTile.MyTile.TileInfo.MapLevel != level)
        {
            myRenderer.enabled = false;
        }
        else
        {
            myRenderer.enabled = true;
        }
    }

	void ColourChanged(string overlay, Color c) {
		// An exact name match sets the colour, except that a Blocking marker takes it only while
		// blocking is enabled.
		if (overlay == myOverlayName) {
            if (myOverlayName == "Blocking")
            {
                if (myTile.MyTile.TileInfo.Blocking.BlockingEnabled)
                {
                    myBtn.SetDefaultColour(c);
                }
            }
            else
            {
                myBtn.SetDefaultColour(c);
            }
		}

        // An "...Alt" key such as "BlockingAlt" reaches only a Blocking marker whose blocking is
        // off, mirroring the two colours SetImage chooses between.
        if (overlay.StartsWith(myOverlayName) && overlay.EndsWith("Alt"))
        {
            if (myOverlayName == "Blocking" && !myTile.MyTile.TileInfo.Blocking.BlockingEnabled)
            {
                myBtn.SetDefaultColour(c);
            }
        }
	}



    public void Clicked()
    {
		switch(myOverlayType) {
			case OverlayManager.OverlayType.Lock:
				UnlockTile();
				break;
			case OverlayManager.OverlayType.Hidden:
			// UnhideTile acts only for Hidden, so a SuperLock click or an unlisted type reaching
			// the default branch changes nothing.
			case OverlayManager.OverlayType.SuperLock:
				UnhideTile();
				break;
			case OverlayManager.OverlayType.ContentLink:
				ProcessLink();
				break;
			case OverlayManager.OverlayType.Selection:
			case OverlayManager.OverlayType.Light:
				SelectTile();
				break;
            case OverlayManager.OverlayType.Animation:
                ToggleAnimationState();
                break;
            case OverlayManager.OverlayType.Blocking:
                ToggleBlocking();
                break;
            case OverlayManager.OverlayType.BlockingDirection:
                ToggleBlockingDirection();
                break;
            default:
                UnhideTile();
                break;
        }
    }


	void UnhideTile() {
		if (myOverlayType == OverlayManager.OverlayType.Hidden) {
            // The tile is recorded as an undo action before its hidden flag changes.
            MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] { myTile }));
            myTile.MyTile.TileInfo.SetHidden(false);
            // The marker has no purpose once the tile is visible.
            UnityEngine.Object.Destroy(gameObject);
        }
	}

	void UnlockTile() {
		if (myOverlayType == OverlayManager.OverlayType.Lock) {
            MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] { myTile }));
            myTile.MyTile.TileInfo.SetLocked(false);
            // Re-enables normal clicking on the tile if it has a MapClickableObject.
            if (myTile.GetComponent<MapClickableObject>() != null)
            {
                myTile.GetComponent<MapClickableObject>().enabled = true;
            }
            UnityEngine.Object.Destroy(gameObject);
        }
	}

	void ProcessLink() {
        Debug.Log("Processing link!");
        ContentLinkManager.ProcessLink(((DrasavoTilePresetContentLink)myTile.MyTile.TileInfo).ContentPath);
	}

	void SelectTile() {
        // Super-locked tiles ignore the click unless the user is an admin.
        if (myTile.MyTile.TileInfo.SuperLocked && !AccountManager.AdminUser)
        {
        }
        else
        {
            // Forwards the click to the tile's own handler.
            myTile.GetComponent<MapClickableObject>().Clicked(0, 1);
        }
    }




    void ToggleAnimationState()
    {

        MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] { myTile }));
        myTile.MyTile.TileInfo.Animation._playing = !myTile.MyTile.TileInfo.Animation._playing;
        myTile.MyTile.TileInfo.Animation.TriggerUpdate();
        SetImage();
    }

    /// <summary>
    /// Returns the tile's stored position, or zero when there is no tile.
    /// </summary>
    public Vector2 MyTilePosition() {
        if (myTile == null) {
            return Vector2.zero;
        }

        if (myTile.gameObject != null)
        {
            return myTile.MyTile.TileInfo.Position.ToVector2();
        }
        else {
            return Vector2.zero;
        }

    }
    #region Blocking Functions
    void ToggleBlocking()
    {
        MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] { myTile }));
        // Flips the flag, then marks lighting for an update and signals a map change.
        myTile.MyTile.TileInfo.SetBlockingEnabled(!myTile.MyTile.TileInfo.Blocking.BlockingEnabled);
        myTile.MyTile.TileInfo.LightingUpdateRequired();
        myTile.TriggerMapChange();
        // Chooses the sprite from the new state, using the same pairing as SetImage.
        if (myTile.MyTile.TileInfo.Blocking.BlockingEnabled)
        {
            myRenderer.sprite = SpriteReference.instance.blockingToggleOnSprite;
        }
        else
        {
            myRenderer.sprite = SpriteReference.instance.blockingToggleOffSprite;
        }
    }

    void ToggleBlockingDirection()
    {
        MapActionManager.AddAction(new MapActionPreset(new MapObjectUpgrade[] { myTile }));
        // Flips the one-way direction; the sprite below follows the new value.
        myTile.MyTile.TileInfo.Blocking.SetOneWayDirection(!myTile.MyTile.TileInfo.Blocking.OneWayDirection);
        myTile.TriggerMapChange();
        if (myTile.MyTile.TileInfo.Blocking.OneWayDirection)
        {
            myRenderer.sprite = SpriteReference.instance.blockingDirectionLeftSprite;
        }
        else
        {
            myRenderer.sprite = SpriteReference.instance.blockingDirectionRightSprite;
        }
    }
    #endregion
    /// <summary>
    /// Drives the button's toggled look to show hover and redraws it.
    /// </summary>
    public void SetHovered(bool val){
        myBtn.toggledOn = val;
        myBtn.RefreshButton();
    }
    void TileRemoved() {
        Destroy(gameObject);
    }
}
