using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The dark vision / night vision area drawn around a token, sized from its vision field and
/// drawn just above the token it sits on.
/// </summary>
public class MapObjectVisionMeshGen : MonoBehaviour
{
    static readonly List<MapObjectVisionMeshGen> active = new List<MapObjectVisionMeshGen>();

    private DrasavoNoteFieldVision vision;

    public void SetProperties(DrasavoNoteFieldVision field)
    {
        vision = field;
        // The mesh is a unit circle, so the vision distance in squares is its scale.
        transform.localScale = new Vector3(vision.VisionDistanceSquares, vision.VisionDistanceSquares, 1f);
        UpdateSorting();
    }

    void OnEnable() { active.Add(this); }
    void OnDisable() { active.Remove(this); }

    void UpdateSorting()
    {
        Renderer mine = GetComponent<Renderer>();
        MapObjectUpgrade token = GetComponentInParent<MapObjectUpgrade>();
        if (mine == null || token == null || token.Renderer == null || token.Renderer.MyRenderer() == null)
            return;
        mine.sortingOrder = token.Renderer.MyRenderer().sortingOrder + 1;
    }

    /// <summary>
    /// Called after the map layers are re-ordered, so every vision area follows its token.
    /// </summary>
    public static void LayerUpdate()
    {
        foreach (MapObjectVisionMeshGen gen in active.ToArray())
            gen.UpdateSorting();
    }
}
