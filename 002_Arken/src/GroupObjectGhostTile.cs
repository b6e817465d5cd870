/*
 * Previews placing a group object with two instances under the holder: a sprite showing the
 * group's thumbnail, and a border sprite sized to match it. SetTile must follow Initialize.
 * SetPosition moves the thumbnail, snapped when enabled, and puts the border at the same point.
 * ForgetTile destroys both.
 */
using UnityEngine;

public class GroupObjectGhostTile : IGhostTile
{
    private GameObject ghostTile;
    private GameObject ghostTileBorder;
    private Vector2 pivotOffset;

    public void ForgetTile()
    {
        GameObject.Destroy(ghostTile);
        ghostTile = null;
        GameObject.Destroy(ghostTileBorder);
        ghostTileBorder = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
            return;

        ghostTile = GameObject.Instantiate(Resources.Load("Prefabs/Map/MapGhostTile"), tileHolder) as GameObject;
        ghostTile.GetComponent<Renderer>().material = Resources.Load("Materials/SingleTile") as Material;

        ghostTileBorder = GameObject.Instantiate(Resources.Load("Prefabs/Map/GroupGhostObject"), tileHolder) as GameObject;
    }

    public void Update(Vector2 mousePos)
    {
    }

    public void SetPosition(Vector2 position)
    {
        if (MapOptions.SnapToGrid)
            ghostTile.transform.position = UIUtilities.MousePointToGridHalfCorner(position);
        else
            ghostTile.transform.position = position;

        ghostTileBorder.transform.position = ghostTile.transform.position;
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
        // Expects a DrasavoTilePresetGroup: any other preset type makes this cast null, and the
        // next line throws.
        DrasavoTilePresetGroup preset = tilePreset as DrasavoTilePresetGroup;
        DrasavoTileMeta groupMeta = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(preset.TilePath).As<DrasavoTileMeta>();

        ghostTile.GetComponent<SpriteRenderer>().sprite = groupMeta.Thumbnail.GetSprite();
        SpriteRenderer renderer = ghostTile.GetComponent<SpriteRenderer>();

        renderer.drawMode = SpriteDrawMode.Simple;

        float thumbScale = preset.ThumbnailScale;
        // A zero or infinite thumbnail scale falls back to 1.
        if (thumbScale == 0 || float.IsInfinity(thumbScale))
            thumbScale = 1;

        renderer.transform.localScale = preset.ScaleAsVector3 * thumbScale;
        renderer.transform.localScale *= MapOptions.ImageQualityMultiplier;

        float width, height;
        // The border size is the sprite's pixel size divided by 100, e.g. a 256×128 thumbnail with
        // scale 0.5 and multiplier 1 gives 1.28×0.64. The preset's own scale is not applied to the
        // border.
        width = renderer.sprite.rect.width / 100f;
        height = renderer.sprite.rect.height / 100f;

        ghostTileBorder.GetComponent<SpriteRenderer>().size = new Vector3(width, height, 1) * thumbScale * MapOptions.ImageQualityMultiplier;

        pivotOffset = preset.PositionOffset.ToVector2();

        // A fixed grey hue colour with 0.9 alpha goes to the shader, not the preset's colour
        // values.
        renderer.material.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, 0.9f));
    }
}
