/*
 * Resizes a UI panel so that chosen edges follow other RectTransforms: each anchor's world
 * position is converted into the parent's local space, corrected for the parent's pivot, and
 * written into offsetMin/offsetMax. Refreshes are requested in Start, in OnEnable and whenever
 * UISettings.OnUISizeChanged or UIUtilities.OnTriggerUIRefresh fires, and each request is deferred
 * by one frame through a coroutine. The component also runs in edit mode, and OnDestroy removes
 * both event handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[ExecuteInEditMode]
public class AnchoredPanel : MonoBehaviour
{
    [SerializeField] public bool useTopAnchor;
    [SerializeField] public RectTransform topAnchor;
    [SerializeField] public bool useBottomAnchor;
    [SerializeField] public bool bottomValueOpposite;
    [SerializeField] public RectTransform bottomAnchor;
    [SerializeField] public bool useLeftAnchor;
    [SerializeField] public bool leftValueOpposite;
    [SerializeField] public RectTransform leftAnchor;
    [SerializeField] public bool useRightAnchor;
    [SerializeField] public bool rightvalueOpposite;
    [SerializeField] public bool fixRight;
    [SerializeField] public RectTransform rightAnchor;

    private void Start()
    {
        // Subscribing in Start rather than OnEnable keeps a single subscription per instance when
        // the object is toggled on and off.
        UISettings.OnUISizeChanged += UpdateSize;
        UIUtilities.OnTriggerUIRefresh += UpdateSize;
        UpdateSize(1f);
    }

    private void OnEnable()
    {
        UpdateSize(1f);
    }

    public void ForceRefresh()
    {
        // Runs the computation at once, skipping both the one-frame delay and the check that any
        // edge flag is set.
        UpdateSize();
    }

    private void UpdateSize(float val) {
        // The float argument is ignored; nothing happens when no edge is enabled, or when the
        // object is inactive, where a coroutine could not be started.
        if (useBottomAnchor || useLeftAnchor || useRightAnchor || useTopAnchor)
        {
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine(UpdateSizeAtEndOfFrame());
            }
        }
    }

    private void UpdateSize()
    {
        // The z of Display.RelativeMouseAt is the display index, so this looks up the raycaster
        // for the display under the panel; its RectTransform is only checked for null.
        GraphicRaycaster target = CanvasManager.CanvasRaycasterForDisplay((int)Display.RelativeMouseAt(this.transform.position).z);

        if (target == null) return;

        RectTransform targetrt = target.GetComponent<RectTransform>();

        RectTransform parentRect = transform.parent as RectTransform;

        if (targetrt == null || parentRect == null)
            return;

        RectTransform rt = transform as RectTransform;
        // lm, rm, tm and bm become the edge offsets; ho and vo shift positions from the parent's
        // pivot to the edge the offsets are measured from.
        float lm = 0f, rm = 0f, tm = 0f, bm = 0f, ho = 0f, vo = 0f;

        if (useLeftAnchor || useRightAnchor)
        {
            ho = CalculateHorizontalOffset(parentRect);
        }

        if (useTopAnchor || useBottomAnchor)
        {
            vo = CalculateVerticalOffset(parentRect);
        }

        if (leftAnchor != null)
        {
            // Example: parent width 800 with pivot 0.5 gives ho = -400, so an anchor at local x
            // -300 yields lm = -300 + 400 = 100 when leftValueOpposite is false.
            lm = parentRect.InverseTransformPoint(leftAnchor.position).x + (leftValueOpposite ? ho : -ho);
        }
        if (rightAnchor != null)
        {
            rm = parentRect.InverseTransformPoint(rightAnchor.position).x + (rightvalueOpposite ? ho : -ho);
            if (fixRight){
                // With fixRight, parent width 800 and rm 700, this gives 100 and then -100, an
                // offset measured inward from the right edge.
                rm = parentRect.rect.size.x - rm;
                rm = -rm;
            }
        }
        if (topAnchor != null)
        {
            // Unlike the other edges, the top has no opposite flag, so vo is always added.
            tm = parentRect.InverseTransformPoint(topAnchor.position).y + vo;
        }
        if (bottomAnchor != null)
        {
            // The bottom ignores vo and adds the full or half parent height instead.
            bm = parentRect.InverseTransformPoint(bottomAnchor.position).y + (bottomValueOpposite ? parentRect.rect.height : parentRect.rect.height / 2f);
        }

        // Edges whose flag is off keep their current offsets, even when an anchor is assigned.
        rt.offsetMin = new Vector2(useLeftAnchor ? lm : rt.offsetMin.x, useBottomAnchor ? bm : rt.offsetMin.y);
        rt.offsetMax = new Vector2(useRightAnchor ? rm : rt.offsetMax.x, useTopAnchor ? tm : rt.offsetMax.y);
    }


    /// <summary>
    /// Maps pivot y 0, 0.5 and 1 to -height, -height/2 and 0; any other pivot gives 0, using exact
    /// float comparison.
    /// </summary>
    private float CalculateVerticalOffset(RectTransform sc) {
        if (sc.pivot.y == 0) {
            return -sc.rect.height;
        }
        else if (sc.pivot.y == 0.5f) {
            return -sc.rect.height / 2;
        }
        else if(sc.pivot.y == 1){
            return 0;
        }
        return 0;
    }

    private float CalculateHorizontalOffset(RectTransform sc) {

        // A Canvas parent gets +width/2 whatever its pivot; otherwise pivot x 0, 0.5 and 1 map to
        // 0, -width/2 and -width.
        if (sc.GetComponent<Canvas>() != null)
        { //targeting a canvas
            return sc.rect.width/2;
        }
        else if (sc.pivot.x == 0)
        {
            return 0;
        }
        else if(sc.pivot.x == 0.5f)
        {
            return -sc.rect.width / 2;
        }
        else if(sc.pivot.x == 1)
        {
            return -sc.rect.width;
        }

        return 0;
        
    }

    private IEnumerator UpdateSizeAtEndOfFrame()
    {
        // Waits one frame before recomputing.
        yield return null;
        UpdateSize();
    }

    private void OnDestroy()
    {
        UISettings.OnUISizeChanged -= UpdateSize;
        UIUtilities.OnTriggerUIRefresh -= UpdateSize;
    }
}
