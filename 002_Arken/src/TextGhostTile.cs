/*
 * Keeps a text preview object under the cursor, styled from the current text placement options,
 * before text is placed on the map. Initialize creates the object once under the given holder.
 * SetTile reads its MeshRenderer and TextMeshPro and copies in the text, the preset tint, the
 * outline, the font size and the style. SetPosition moves it, snapping to grid points when
 * snapping is on. SetTile needs Initialize to have run first, because it reads components from the
 * object.
 */
using TMPro;
using UnityEngine;

public class TextGhostTile : IGhostTile {

    //Tile object
    private GameObject ghostTile;

    //Renderer of tile
    private MeshRenderer r;

    //Text meshpro properties
    private TextMeshPro text;

    //Preset in question
    private DrasavoTilePresetBase preset;

    public void ForgetTile()
    {
        // Clearing the field lets the next Initialize call build a new preview.
        MonoBehaviour.Destroy(ghostTile);
        ghostTile = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if(ghostTile != null)
        {
            // An existing object is kept, so repeated calls never stack a second preview.
            return;
        }
        ghostTile = MonoBehaviour.Instantiate(Resources.Load("Prefabs/Map/MapGhostTileText"), tileHolder) as GameObject;
    }

    public void SetPosition(Vector2 position)
    {
        if(ghostTile != null)
        {
            if(MapOptions.SnapToGrid)
            {
                ghostTile.transform.position = UIUtilities.MousePointToGridCustomCorner(position, MapOptions.gridSnappingPoints);
            }
            else
            {
                ghostTile.transform.position = position;
            }

            // Rebuilding the position from only x and y, via Vector2, sets z to zero and keeps the
            // preview on the map plane.
            ghostTile.transform.position = new Vector2(ghostTile.transform.position.x, ghostTile.transform.position.y);
        }
        else
        {
            ForgetTile();
        }
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
        Debug.Log("Setting text! " + MapPlacementOptions.placementText);
        
        //Set preset
        preset = tilePreset;

        //Set text and renderer values
        r = ghostTile.GetComponent<MeshRenderer>();
        text = ghostTile.GetComponent<TextMeshPro>();
        text.text = MapPlacementOptions.placementText;
        text.color = preset.Tint;
        // A width of zero hides the outline when outlines are off; the configured width is only
        // used while the option is on.
        text.outlineWidth = MapPlacementOptions.textOutline ? MapPlacementOptions.textOutlineWidth : 0;
        text.outlineColor = MapPlacementOptions.textOutlineColour;

        //Reset style
        text.fontStyle = FontStyles.Normal;

        //Set font size
        text.fontSize = MapPlacementOptions.textFontSize;

        if(MapPlacementOptions.textBold)
            text.fontStyle |= FontStyles.Bold;
        if (MapPlacementOptions.textItalic)
            text.fontStyle |= FontStyles.Italic;
        if (MapPlacementOptions.textUnderline)
            text.fontStyle |= FontStyles.Underline;
    }

    private void PlacementValuesChanged()
    {

    }

    public void Update(Vector2 mousePos)
    {
        if(r != null)
        {
            // r stays null until SetTile runs, so before that the eyedropper state has no effect.
            r.enabled = !ColourEyedropper.Eyedroppering;
        }
    }
}
