/*
 * On Start, adds itself to the shared SnappableUI.allSnappables list, creating the list if it is
 * null. It exposes cached edges through GetRect and a snap test through CanSnap. The edges come
 * from the RectTransform size around the transform position, which assumes a centred pivot. They
 * stay zero until CalculateEdges runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds itself to the shared list on Start and never removes itself; a SnappableUI drag drops
/// destroyed objects from SnappableUI.allSnappables.
/// </summary>
public class SnappableObject : MonoBehaviour, ISnappable
{
    private float xMin;
    private float yMin;
    private float xMax;
    private float yMax;
    private void Start()
    {
        if (SnappableUI.allSnappables == null)
        {
            SnappableUI.allSnappables = new List<ISnappable>();
        }


        SnappableUI.allSnappables.Add(this);
    }

    void ModuleChanged()
    {
        StartCoroutine(CalculateBounds());
    }

    /// <summary>
    /// Half the rect size is taken on each side of the position; for example, a 200-wide rect at x
    /// 500 gives xMin 400 and xMax 600.
    /// </summary>
    void CalculateEdges()
    {
        xMin = transform.position.x - GetComponent<RectTransform>().rect.width / 2;
        xMax = transform.position.x + GetComponent<RectTransform>().rect.width / 2;
        yMin = transform.position.y - GetComponent<RectTransform>().rect.height / 2;
        yMax = transform.position.y + GetComponent<RectTransform>().rect.height / 2;
    }

    public Rect GetRect()
    {
        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Measures one frame later, so any size or position change made during the current frame is
    /// included.
    /// </summary>
    IEnumerator CalculateBounds()
    {
        yield return null;
        CalculateEdges();
    }

    /// <summary>
    /// Returns (side, coordinate) for the first edge within 25 units: 1 and 2 are this object's
    /// right and left edges, 3 and 4 its top and bottom. A zero vector means no snap. The x tests
    /// run first, and the other axis's overlap is not checked. For example, xmin 310 against xMax
    /// 300 gives (1, 300).
    /// </summary>
    public Vector2 CanSnap(float xmin, float xmax, float ymin, float ymax)
    {
        //Overlapping left edge
        if (Mathf.Abs(xmin - this.xMax) < 25)
        {
            return new Vector2(1, this.xMax);
        }
        //overlapping right edge
        else if (Mathf.Abs(xmax - this.xMin) < 25)
        {
            return new Vector2(2, this.xMin);
        }
        //overlapping top edge
        if (Mathf.Abs(ymin - this.yMax) < 25)
        {
            return new Vector2(3, this.yMax);
        }
        //overlapping bottom edge
        else if (Mathf.Abs(ymax - this.yMin) < 25)
        {
            return new Vector2(4, this.yMin);
        }

        return Vector2.zero;
    }
}
