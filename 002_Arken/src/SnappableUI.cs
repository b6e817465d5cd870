/*
 * A draggable panel that, while being dragged, snaps flush against other registered ISnappable
 * panels whose facing edge lies within 25 units. Each instance joins a shared static list in Start
 * and caches its own world-space edges. On every drag the base class moves the panel first, then
 * its edges are refreshed and each overlapping active neighbour is asked, through CanSnap, whether
 * those edges are close to its own. The first non-zero answer sets the position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnappableUI : PersistentMovableUI, ISnappable
{
    /// <summary>
    /// Shared by every instance and created lazily by the first Start; destroyed entries are
    /// removed when a drag runs.
    /// </summary>
    public static List<ISnappable> allSnappables;

    /// <summary>
    /// Cached world-space edges, refreshed one frame after Start, on ModuleChanged, on each drag
    /// and on ClearMouseOffset; neighbours read them through CanSnap, so stale values affect their
    /// answers.
    /// </summary>
    float xMin, xMax, yMin, yMax;

    /// <summary>
    /// Snapping reads the panel's size, so the dragged transform is taken as the RectTransform it is.
    /// </summary>
    new RectTransform baseTransform => base.baseTransform as RectTransform;

    protected override void Start() {
        base.Start();

        if (allSnappables == null)
            allSnappables = new List<ISnappable>();
        
        // Entries are not removed here; destroyed panels are only pruned during a drag.
        allSnappables.Add(this);

        StartCoroutine(CalculateBounds());
    }

    void ModuleChanged() {
        if (gameObject.activeSelf)
            StartCoroutine(CalculateBounds());
    }

    void CalculateEdges() {
        // Treats position as the centre and uses sizeDelta, which equals the rect size only when
        // the anchors coincide.
        xMin = baseTransform.position.x - (baseTransform.sizeDelta.x / 2);
        xMax = baseTransform.position.x + (baseTransform.sizeDelta.x / 2);
        yMin = baseTransform.position.y - (baseTransform.sizeDelta.y / 2);
        yMax = baseTransform.position.y + (baseTransform.sizeDelta.y / 2);
    }

    public Rect GetRect() {
        Rect rect = new Rect(baseTransform.position.x - baseTransform.rect.width / 2, baseTransform.position.y - baseTransform.rect.height / 2,
            baseTransform.rect.width, baseTransform.rect.height);
        return rect;
    }

    public override void DragUI()
    {
        base.DragUI();
        CalculateEdges();

        Rect sr = GetRect();
        // Grows the rect by 25 on each side, so a 100-wide panel is tested as 150 wide and
        // neighbours within snapping range count as overlapping.
        sr.min -= new Vector2(25f, 25f);
        sr.max += new Vector2(25f, 25f);
        // Uses Unity's overloaded null test to drop destroyed components.
        allSnappables.RemoveAll(s => s is Object && (Object)s == null);
        foreach (ISnappable item in allSnappables)
        {
            if (item != this && item.IsActive()) {
                
                if (item.GetRect().Overlaps(sr ,true)) {
                    Vector2 snap = item.CanSnap(xMin, xMax, yMin, yMax);
                    Debug.Log(snap);
                    if (snap != Vector2.zero) {
                        // The first matching neighbour wins, and the loop stops here.
                        SetSnapPosition((int)snap.x, snap.y);
                        return;
                    }
                }
            }
        }
    }

    public override void ClearMouseOffset()
    {
        base.ClearMouseOffset();
        CalculateEdges();
    }

    /// <summary>
    /// Codes 1 to 4 come from CanSnap; any other value leaves the panel unmoved. Example: left snap
    /// to x 300 with width 200 puts the centre at 400, so the left edge lands at 300.
    /// </summary>
    private void SetSnapPosition(int snapDir, float position) {
        switch(snapDir)
        {
            case 1: //LEFT SNAP
                baseTransform.position = new Vector2(position + baseTransform.sizeDelta.x/2, baseTransform.position.y);
                break;
            case 2: //RIGHT SNAP
                baseTransform.position = new Vector2(position - baseTransform.sizeDelta.x / 2, baseTransform.position.y);
                break;
            case 3: //DOWN SNAP
                baseTransform.position = new Vector2(baseTransform.position.x, position + baseTransform.sizeDelta.y / 2);
                break;
            case 4: //UP SNAP
                baseTransform.position = new Vector2(baseTransform.position.x, position - baseTransform.sizeDelta.y / 2);
                break;
        }
    }

    /// <summary>
    /// Runs on the neighbour, comparing the dragged panel's edges with its own in the order left,
    /// right, bottom, top. Example: dragged xmin 310 against xMax 300 differs by 10, so it returns
    /// (1, 300).
    /// </summary>
    public Vector2 CanSnap(float xmin, float xmax, float ymin, float ymax) {
        if (Mathf.Abs(xmin-xMax) < 25f)
        {
            return new Vector2(1, xMax);
        }

        if (Mathf.Abs(xmax-xMin) < 25f)
        {
            return new Vector2(2, xMin);
        }

        if (Mathf.Abs(ymin - yMax) < 25f)
        {
            return new Vector2(3, yMax);
        }

        if (Mathf.Abs(ymax - yMin) < 25f)
        {
            return new Vector2(4, yMin);
        }

        return Vector2.zero;
    }
    
    public bool IsActive()
    {
        // A panel with a Canvas counts as active when the Canvas is enabled; otherwise activeSelf
        // decides.
        if (GetComponent<Canvas>())
            return GetComponent<Canvas>().enabled;

        return gameObject.activeSelf;
    }

    private IEnumerator CalculateBounds() {
        yield return null;
        CalculateEdges();
    }
}
