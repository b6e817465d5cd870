/*
 * Drives one layer-stack row for a single preset. PreInitialize must run first: it binds the
 * preset, sets the name and layer label, and subscribes to the preset's selection and deletion
 * events, which toggle the button state and the row's visibility. Initialize then chooses the
 * thumbnail and tint. Clicks select, focus or open a context menu, hovering draws a pointer line
 * from the row to the preset on the map, and Unsubscribe or OnDestroy detach the handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LevelDB;

public class LayerStackItemUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    private DrasavoTilePresetBase myPreset;
    public DrasavoText layerPositionText;
    public DrasavoUIRawImage contentImg;
    public DrasavoTextImageButton myBtn;
    public TooltipTextObject imageHover;
    GameObject hoverLine;
    GameObject pointerLine;

    public void PreInitialize(DrasavoTilePresetBase p)
    {
        myPreset = p;
        myBtn.Text = myPreset.PresetName;

        //Update the layer text if within group
        string layerText = (myPreset.SortingOrder + 1).ToString();
        if (myPreset.GroupID > -1)
        {
            layerText += "[" + (myPreset.GroupID + 1).ToString() + "]";
        }
        layerPositionText.Text = layerText;

        // A row made for a preset that is already selected starts toggled on.
        if (SelectedContentManager.IsPresetSelected(myPreset))
        {
            Selected();
        }

        myPreset.OnSelectedUI += Selected;
        myPreset.OnDeselectedUI += Deselected;
        myPreset.OnDeleted += Deleted;
        myPreset.OnUndeleted += Undeleted;
    }

    public void Initialize()
    {
        // Built-in assets without "Light" in their name get a fixed sprite by name match; one that
        // matches none of the checks keeps its texture but still turns opaque white.
        if (LoadedTiles.IsBuiltInAsset(myPreset) && !myPreset.PresetName.Contains("Light"))
        {
            if (myPreset.PresetName == "Barrier")
            {
                contentImg.texture = TextureReference.instance.barrierSprite;
            }
            else if (myPreset.PresetName.Contains("Blur"))
            {
                contentImg.texture = TextureReference.instance.blurSprite;
            }
            else if (myPreset.PresetName.Contains("Shadow"))
            {
                contentImg.texture = TextureReference.instance.shadowSprite;
            }
            else if (myPreset.PresetName.Contains("TEXT"))
            {
                contentImg.texture = TextureReference.instance.textSprite;
            }

            contentImg.color = new Color(1, 1, 1, 1);
        }
        else if(myPreset is DrasavoTilePresetContentLink)
        {
            //Contentlink
            contentImg.texture = UIUtilities.GetThumbnailFromPreset(myPreset);

            contentImg.color = new Color(1, 1, 1, 1);
        }
        else
        {
            // A missing tile or thumbnail shows the missing-asset sprite and returns early, so
            // colour, tint and hover image are left as they were.
            DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(myPreset);

            if(tile == null)
            {
                contentImg.texture = TextureReference.instance.missingAssetSprite;
                return;
            }

            if (tile.Thumbnail == null)
            {
                contentImg.texture = TextureReference.instance.missingAssetSprite;
                return;
            }

            contentImg.texture = tile.Thumbnail.GetTexture(true, false);
            contentImg.color = new Color(1,1,1,1);
        }

        // Flat-tintable presets replace the white with the preset's tint.
        if(LoadedTiles.IsFlatTintable(myPreset))
        {
            contentImg.color = myPreset.Tint;
        }


        // Because of the as cast, a texture that is not a Texture2D leaves the hover image null.
        imageHover.highlightImage = contentImg.texture as Texture2D;
    }

    public DrasavoTilePresetBase MyPreset
    {
        get
        {
            return myPreset;
        }
    }

    public void Select()
    {
        // Ctrl toggles this preset within the selection, Shift selects every item in
        // FileSelection.SelectedContent, and a plain click clears the selection and selects only
        // this preset; Select(true) is used on the paths that keep other selections.
        if(InputManager.CtrlHeld)
        {

            if (SelectedContentManager.IsPresetSelected(myPreset))
            {
                myPreset.Deselect();
                FileSelection.DeselectIcon(GetComponent<MultiSelectable>());
            }
            else
            {
                myPreset.Select(true);
            }
            
        }
        else if(InputManager.ShiftHeld)
        {
            //Select all selected
            foreach (var item in FileSelection.SelectedContent)
            {
                item.GetComponent<LayerStackItemUI>().SetSelectedDirectly();
            }
        }
        else
        {
            TileManager.DeselectAll();
            myPreset.Select(false);
        }

        TileHolder.instance.FlagTrueMiddleCalculation();
    }

    public void SetSelectedDirectly()
    {
        myPreset.Select(true);
    }

    void Selected()
    {
        // These handlers only change the button's look; PreInitialize hooks them to OnSelectedUI
        // and OnDeselectedUI.
        myBtn.toggledOn = true;
        myBtn.RefreshButton();
    }

    void Deselected()
    {
        myBtn.toggledOn = false;
        myBtn.RefreshButton();
    }

    void Deleted()
    {
        // Deleting and undeleting only hide or show the row, so it keeps its slot and its
        // subscriptions.
        gameObject.SetActive(false);
    }

    void Undeleted()
    {
        gameObject.SetActive(true);
    }

    public void RemovedFromLayerStack()
    {
        Destroy(gameObject);
    }

    public void DeleteObject()
    {
        // An unselected row first leaves its group and becomes the only selection before
        // TileHolder.instance.Delete() runs; a selected row leaves the selection as it is.
        if(!myPreset.selected)
        {
            if (myPreset.GroupID != -1)
            {
                myPreset.SetGroupID(-1);
            }

            myPreset.Select(false);
        }

        TileHolder.instance.Delete();
    }

    /// <summary>
    /// Public so UpdateContent can call it; Unity also calls it when the object is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        Unsubscribe();
        RemoveLines();
    }

    public void Unsubscribe()
    {
        // Guards rows that were never pre-initialized.
        if (myPreset != null)
        {
            myPreset.OnSelectedUI -= Selected;
            myPreset.OnDeselectedUI -= Deselected;
            myPreset.OnDeleted -= Deleted;
            myPreset.OnUndeleted -= Undeleted;
        }
    }

    private void OnDisable()
    {
        // A disabled row gets no pointer-exit, so its lines are removed here.
        RemoveLines();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        //Move to object on double click
        if(eventData.clickCount == 2 && eventData.button == PointerEventData.InputButton.Left)
        {
            // A double left click moves the map to the preset and makes it the only selection.
            MapMovement.instance.MoveToDirectPoint(myPreset.Position.ToVector2());
            myPreset.Select(false);
        }

        //Right clicked
        if (eventData.button == PointerEventData.InputButton.Right && eventData.clickCount == 1)
        {
            // Right-clicking an unselected row replaces the selection with just this preset before
            // the menu opens; a row that is already selected keeps the wider selection.
            if(!SelectedContentManager.IsPresetSelected(myPreset))
            {
                List<DrasavoTilePresetBase> toSelect = new List<DrasavoTilePresetBase>();
                toSelect.Add(myPreset);
                SelectedContentManager.SetContentSelected(toSelect);
            }

            RightClickMenu2 rc = UIUtilities.RightClickMenu("Content options");

            rc.SetCustomButton("Move to this object", new RightClickProperty("Move to this object", new ContentItem("", myPreset)));
            rc.SetCustomButton("Select all of this item", new RightClickProperty("Select all of selected object", new ContentItem("", myPreset)));

            rc.AddDivider();
            // The "Layering" entry has no property of its own, and the "Layering|" keys follow it.
            rc.SetCustomButton("Layering", null);

            rc.SetCustomButton("Layering|Set Layer ID", new RightClickProperty("Layering: Set Layer ID"));
            rc.SetCustomButton("Layering|Move to top", new RightClickProperty("Layering: Move To Top"));
            rc.SetCustomButton("Layering|Move up one", new RightClickProperty("Layering: Move Up One"));
            rc.SetCustomButton("Layering|Move down one", new RightClickProperty("Layering: Move Down One"));
            rc.SetCustomButton("Layering|Move to bottom", new RightClickProperty("Layering: Move To Bottom"));

            rc.SetCustomButton("Layering|Move above object", new RightClickProperty("Layering: Move Above Object"));
            rc.SetCustomButton("Layering|Move below object", new RightClickProperty("Layering: Move Below Object"));

            rc.AddDivider();
            rc.SetCustomButton("Deselect", new RightClickProperty("DeselectObjects"));
            rc.SetCustomButton("Delete", new RightClickProperty("DeleteObjects"));

            rc.AddDivider();
            // "Ungroup" appears only when the selection is all in one group and grouped; both
            // labels send "Toggle Grouped".
            if (ContentEditingManager.AllInSameGroup && ContentEditingManager.Grouped)
            {
                rc.SetCustomButton("Ungroup", new RightClickProperty("Toggle Grouped"));
            }
            else
            {
                rc.SetCustomButton("Group", new RightClickProperty("Toggle Grouped"));
            }
        }
    }

    public void Hover()
    {
        // Old lines are removed first, so entering again does not stack them.
        RemoveLines();

        //Set the start position of the line render
        hoverLine = Instantiate(Resources.Load("Prefabs/UI/UIPointer"), CanvasManager.PopupCanvas) as GameObject;
        // The short marker sits one row-width to the right and half a row-height down, scaled by
        // the popup canvas scale.
        hoverLine.transform.position = transform.position + new Vector3(GetComponent<RectTransform>().sizeDelta.x, -GetComponent<RectTransform>().sizeDelta.y / 2) * (CanvasManager.PopupCanvas).localScale.x;

        Vector2 startPoint = hoverLine.transform.position + new Vector3(100, 0, 0) * (CanvasManager.PopupCanvas).localScale.x;


        // The long line starts 100 canvas units further right and ends at the preset's screen
        // point under the main camera.
        Vector3 endPoint = MapRaycast.MapToScreen(myPreset.Position.ToVector2(), CameraManagement.GetCamera(CameraManagement.Cameras.Main));

        pointerLine = Instantiate(Resources.Load("Prefabs/UI/UIPointer"), CanvasManager.PopupCanvas) as GameObject;
        pointerLine.transform.position = startPoint;
        // Drawn first among the popup canvas children, so it sits behind the rest.
        pointerLine.transform.SetAsFirstSibling();
        // Width is the distance in canvas units and height is 5, rotated by atan2 converted to
        // degrees: start (0,0), end (100,100) and scale 1 give a width of about 141.4 at 45°.
        pointerLine.GetComponent<RectTransform>().sizeDelta = new Vector2(Vector2.Distance(startPoint, endPoint) / (CanvasManager.PopupCanvas).localScale.x, 5);
        pointerLine.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(endPoint.y - startPoint.y, endPoint.x - startPoint.x) * 57.29578f);
    }

    void RemoveLines()
    {
        if (hoverLine != null)
        {
            Destroy(hoverLine);
        }
        if (pointerLine != null)
        {
            Destroy(pointerLine);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Hover();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // fullyExited is false when the pointer only moves onto a child, so the lines stay until
        // it leaves the row entirely.
        if (eventData.fullyExited)
        {
            RemoveLines();
        }
    }
}
