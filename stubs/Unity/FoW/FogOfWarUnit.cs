// Stand-in for the fog-of-war asset's (FoW) FogOfWarUnit: a revealing shape (circle or square, optional view cone) around its object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FoW
{
    /// <summary>
    /// Enabled units are applied by FogOfWar.ManualUpdate. angle is half the view cone in degrees
    /// (180 sees all round), direction its heading in degrees; cells nearer than innerRadius times
    /// radius are seen whatever the cone. Line of sight is not traced: walls do not block.
    /// </summary>
    public class FogOfWarUnit : MonoBehaviour
    {
        internal static readonly List<FogOfWarUnit> registered = new List<FogOfWarUnit>();

        public int team;
        public float radius = 5f;
        public float innerRadius;
        public float angle = 180f;
        public float direction;
        /// <summary>Layers that block sight (a layer mask value); not traced here.</summary>
        public int lineOfSightMask;
        public float lineOfSightPenetration;
        public FogOfWarShapeType shapeType = FogOfWarShapeType.Circle;
        /// <summary>Project addition: the map object this unit belongs to.</summary>
        public Component parentTile;

        void OnEnable()
        {
            if (!registered.Contains(this)) registered.Add(this);
        }

        void OnDisable()
        {
            registered.Remove(this);
        }

        void OnDestroy()
        {
            registered.Remove(this);
        }

        /// <summary>True when the offset (dx, dy) from the unit lies in its shape.</summary>
        internal bool Covers(float dx, float dy)
        {
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            if (shapeType == FogOfWarShapeType.Square)
            {
                if (Math.Abs(dx) > radius || Math.Abs(dy) > radius) return false;
            }
            else if (dist > radius)
            {
                return false;
            }
            if (angle >= 180f || dist <= innerRadius * radius || dist == 0f)
            {
                return true;
            }
            double heading = Math.Atan2(dy, dx) * 180.0 / Math.PI;
            double diff = Math.Abs(((heading - direction) % 360.0 + 540.0) % 360.0 - 180.0);
            return diff <= angle;
        }
    }
}
