// Stand-in for the Collider2DOptimization asset's PolygonColliderOptimizer: holds its tolerance; the collider paths are not simplified.
using UnityEngine;

namespace Collider2DOptimization
{
    public class PolygonColliderOptimizer : MonoBehaviour
    {
        double tolerance;

        public void SetTolerance(double value)
        {
            tolerance = value;
        }
    }
}
