// Stand-in for the AdvancedPolygonCollider asset (DigitalRuby): holds its alpha tolerance; no outline is traced.
using UnityEngine;

namespace DigitalRuby.AdvancedPolygonCollider
{
    public class AdvancedPolygonCollider : MonoBehaviour
    {
        /// <summary>Alpha at or above which a pixel counts as solid.</summary>
        public int AlphaTolerance;

        /// <summary>
        /// Would trace the sprite's outline into the collider; no outline is traced here.
        /// </summary>
        public void Initialize(Component polygonCollider, Component spriteRenderer)
        {
        }
    }
}
