/*
 * Shows only the placement controls that apply to the current placement setup. Refresh hides every
 * control, then switches on the group that matches MapOptions.objectPlacementType. That choice is
 * narrowed by MapOptions.placementType and by whether an animation or a video is selected. Refresh
 * runs on enable and whenever the placement type, object placement type or selected item changes.
 * SetNotePlacement adds one of the note controls on top.
 */
using UnityEngine;

public class SetPlacementOptions : MonoBehaviour
{
    /// <summary>
    /// Refresh uses nine controls without a null check, so they must be assigned: the layer button,
    /// soft brush, both brush widths, density, line width, opacity, worldspace and overhang. It
    /// null-checks the rest.
    /// </summary>
    public GameObject layerButton;
    public GameObject randomisePlacementCheckbox;
    public GameObject softBrushCheckbox;
    public GameObject tileBrushWidthSlider;
    public GameObject objectDensitySlider;
    public GameObject objectBrushWidthSlider;
    public GameObject lineWidthSlider;
    public GameObject opacitySlider;
    public GameObject worldspaceSliderCheckbox;
    public GameObject lineOverhangCheckbox;
    public GameObject randomisationOptions;
    public GameObject noteGenericToken;
    public GameObject noteGenericItem;
    public GameObject noteGenericCustom;
    public GameObject alphaFriendlyCollidersCheckbox;
    public GameObject animationPlayOnce;
    public GameObject animationDestroyAfterOnePlay;
    public GameObject animationGhostTileFrame;

    private void OnEnable()
    {
        // Refresh runs before subscribing, so the panel is correct straight away.
        Refresh();

        MapOptions.OnPlacementTypeChanged      += Refresh;
        MapOptions.OnObjectPlacementTypeChanged += Refresh;
        SelectedContentManager.OnSelectedItemUpdated += Refresh;
    }

    private void OnDisable()
    {
        MapOptions.OnPlacementTypeChanged      -= Refresh;
        MapOptions.OnObjectPlacementTypeChanged -= Refresh;
		SelectedContentManager.OnSelectedItemUpdated -= Refresh;
    }

    /// <summary>
    /// Repeats the unsubscription from OnDisable. Removing a handler that is not subscribed has no
    /// effect on a C# event.
    /// </summary>
    private void OnDestroy()
    {
        MapOptions.OnPlacementTypeChanged      -= Refresh;
        MapOptions.OnObjectPlacementTypeChanged -= Refresh;
		SelectedContentManager.OnSelectedItemUpdated -= Refresh;
	}

    public void Refresh()
    {
        layerButton.SetActive(false);
        softBrushCheckbox.SetActive(false);
        tileBrushWidthSlider.SetActive(false);
        objectDensitySlider.SetActive(false);
        objectBrushWidthSlider.SetActive(false);
        lineWidthSlider.SetActive(false);
        opacitySlider.SetActive(false);
        worldspaceSliderCheckbox.SetActive(false);
        lineOverhangCheckbox.SetActive(false);

        if (alphaFriendlyCollidersCheckbox != null)
            alphaFriendlyCollidersCheckbox.SetActive(false);

        if (randomisationOptions != null)
            randomisationOptions.SetActive(false);

        if (randomisePlacementCheckbox != null)
            randomisePlacementCheckbox.SetActive(false);

        if (noteGenericToken != null)
            noteGenericToken.SetActive(false);

        if (noteGenericItem != null)
            noteGenericItem.SetActive(false);

        if (noteGenericCustom != null)
            noteGenericCustom.SetActive(false);

        if (animationPlayOnce != null)
            animationPlayOnce.SetActive(false);

        if (animationDestroyAfterOnePlay != null)
            animationDestroyAfterOnePlay.SetActive(false);

        if (animationGhostTileFrame != null)
            animationGhostTileFrame.SetActive(false);

        // Any object placement type not listed, such as None or ContentLink, returns with
        // everything hidden.
        switch (MapOptions.objectPlacementType)
        {
            default:
                return;
            case MapOptions.ObjectPlacementType.Object:

                layerButton.SetActive(true);

                // Density shows for Tile or Brush placement, and brush width only for Brush. For
                // example, Object placed with Brush shows the layer button, density and brush
                // width.
                if (MapOptions.placementType == MapOptions.PlacementType.Tile || MapOptions.placementType == MapOptions.PlacementType.Brush)
                {
                    objectDensitySlider.SetActive(true);

                    if (MapOptions.placementType == MapOptions.PlacementType.Brush)
                        objectBrushWidthSlider.SetActive(true);
                }

                // The randomisation and alpha-friendly collider controls stay hidden while a video
                // is selected.
                if (!SelectedContentManager.VideoSelected)
                {
					if (randomisationOptions != null)
						randomisationOptions.SetActive(true);

					if (randomisePlacementCheckbox != null)
						randomisePlacementCheckbox.SetActive(true);

					if (alphaFriendlyCollidersCheckbox != null)
						alphaFriendlyCollidersCheckbox.SetActive(true);
				}

                // Play-once and destroy-after-play show for both animations and videos. The ghost
                // tile frame shows only for animations that are not videos.
                if (SelectedContentManager.AnimationSelected || SelectedContentManager.VideoSelected)
                {
                    if (animationPlayOnce != null)
                        animationPlayOnce.SetActive(true);

                    if (animationDestroyAfterOnePlay != null)
                        animationDestroyAfterOnePlay.SetActive(true);

                    if (!SelectedContentManager.VideoSelected && animationGhostTileFrame != null)
                        animationGhostTileFrame.SetActive(true);
                }

                break;
            case MapOptions.ObjectPlacementType.Tile:

                // Tiles always show opacity. Brush width and soft brush show only under Brush
                // placement.
                layerButton.SetActive(true);

                opacitySlider.SetActive(true);

                if (MapOptions.placementType == MapOptions.PlacementType.Brush)
                {
                    tileBrushWidthSlider.SetActive(true);
                    softBrushCheckbox.SetActive(true);
                }

                break;

            case MapOptions.ObjectPlacementType.Line:

                layerButton.SetActive(true);
                lineWidthSlider.SetActive(true);
                worldspaceSliderCheckbox.SetActive(true);

                // Overhang appears only when placementType is also Line.
                if (MapOptions.placementType == MapOptions.PlacementType.Line)
                        lineOverhangCheckbox.SetActive(true);

                break;
        }
    }

    /// <summary>
    /// Refresh first hides all three note controls, so at most one is shown afterwards. "custom"
    /// and any unrecognised value pick the custom control. These three fields are not null-checked
    /// here.
    /// </summary>
    public void SetNotePlacement(string val)
    {
        Refresh();

        switch (val)
        {
            default:
            case "custom":        
                noteGenericCustom.SetActive(true);
                break;
            case "token":
                noteGenericToken.SetActive(true);
                break;
            case "item":
                noteGenericItem.SetActive(true);
                break;
        }
    }
}
