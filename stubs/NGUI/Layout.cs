// Stand-in for NGUI (the UI package): UIGrid (lays out children) and UIScrollView (a clipped panel scrolled by drags and its scroll bar).
using System.Collections.Generic;
using UnityEngine;

/// <summary>Places the active children in cells, in one row in their order.</summary>
public class UIGrid : MonoBehaviour
{
    public enum Sorting { None }

    public Sorting sorting = Sorting.None;
    public float cellWidth = 200f;
    public bool repositionNow;

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
            if (transform.GetChild(i).gameObject.activeSelf)
                list.Add(transform.GetChild(i));
        for (int i = 0; i < list.Count; i++)
            list[i].localPosition = new Vector3(cellWidth * i, 0f, list[i].localPosition.z);
    }
}

/// <summary>
/// Scrolls its children inside its UIPanel's clip region: a drag (OnDrag) moves the content, the release
/// (OnPress false) runs onDragFinished and then pulls the content back within the region.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public UIProgressBar verticalScrollBar;
    public Vector3 currentMomentum = Vector3.zero;
    public OnDragNotification onDragFinished;
    /// <summary>The project's own addition, set by the list windows while they load a page.</summary>
    public bool mShouldMove;

    UIPanel mPanel;
    bool mIgnoreBar;

    public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

    /// <summary>The box round the active child widgets, in this object's local space.</summary>
    public Bounds bounds
    {
        get
        {
            bool any = false;
            Bounds b = new Bounds(Vector3.zero, Vector3.zero);
            foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
            {
                for (int i = 0; i < 4; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, 0f);
                    corner.x *= w.width;
                    corner.y *= w.height;
                    Vector3 p = transform.InverseTransformPoint(w.transform.TransformPoint(corner));
                    if (any)
                        b.Encapsulate(p);
                    else
                        b = new Bounds(p, Vector3.zero);
                    any = true;
                }
            }
            return b;
        }
    }

    protected virtual void Start()
    {
        if (verticalScrollBar != null)
            verticalScrollBar.onChange.Add(new EventDelegate(OnScrollBar));
    }

    /// <summary>The visible region in local space (clip region less the soft edges): min and max.</summary>
    void View(out Vector2 min, out Vector2 max)
    {
        Vector4 clip = panel != null ? panel.finalClipRegion : new Vector4(0f, 0f, Screen.width, Screen.height);
        Vector2 soft = panel != null && panel.clipping == UIDrawCall.Clipping.SoftClip ? panel.clipSoftness : Vector2.zero;
        min = new Vector2(clip.x - clip.z * 0.5f + soft.x, clip.y - clip.w * 0.5f + soft.y);
        max = new Vector2(clip.x + clip.z * 0.5f - soft.x, clip.y + clip.w * 0.5f - soft.y);
    }

    /// <summary>Moves the content vertically by relative while the clip region stays where it is.</summary>
    public void MoveRelative(Vector3 relative)
    {
        relative.x = 0f;
        relative.z = 0f;
        transform.localPosition += relative;
        if (panel != null)
            panel.clipOffset -= new Vector2(relative.x, relative.y);
    }

    /// <summary>Moves the content by the least that keeps it inside the view (the top-left when it is smaller).</summary>
    void RestrictWithinBounds()
    {
        Bounds b = bounds;
        Vector2 min, max;
        View(out min, out max);
        Vector3 offset = Vector3.zero;
        if (b.size.x <= max.x - min.x || b.min.x > min.x)
            offset.x = min.x - b.min.x;
        else if (b.max.x < max.x)
            offset.x = max.x - b.max.x;
        if (b.size.y <= max.y - min.y || b.max.y < max.y)
            offset.y = max.y - b.max.y;
        else if (b.min.y > min.y)
            offset.y = min.y - b.min.y;
        if (offset.sqrMagnitude >= 0.000001f)
            MoveRelative(offset);
    }

    public void ResetPosition()
    {
        Bounds b = bounds;
        Vector2 min, max;
        View(out min, out max);
        MoveRelative(new Vector3(min.x - b.min.x, max.y - b.max.y, 0f));
        UpdateScrollbars(false);
    }

    /// <summary>Sets the vertical scroll bar to how far the content is scrolled (0 top, 1 bottom) without moving it.</summary>
    public void UpdateScrollbars(bool recalculateBounds)
    {
        if (verticalScrollBar == null)
            return;
        Bounds b = bounds;
        Vector2 min, max;
        View(out min, out max);
        float extra = b.size.y - (max.y - min.y);
        mIgnoreBar = true;
        verticalScrollBar.value = extra > 0f ? Mathf.Clamp01((b.max.y - max.y) / extra) : 0f;
        if (verticalScrollBar is UIScrollBar bar)
            bar.barSize = extra > 0f ? (max.y - min.y) / b.size.y : 1f;
        mIgnoreBar = false;
    }

    void OnScrollBar()
    {
        // With no content (empty bounds) there is nothing to move.
        if (mIgnoreBar || bounds.size.y == 0f)
            return;
        Bounds b = bounds;
        Vector2 min, max;
        View(out min, out max);
        float extra = Mathf.Max(0f, b.size.y - (max.y - min.y));
        MoveRelative(new Vector3(0f, max.y + verticalScrollBar.value * extra - b.max.y, 0f));
    }

    protected virtual void OnPress(bool pressed)
    {
        if (pressed || !enabled)
            return;
        currentMomentum = Vector3.zero;
        if (onDragFinished != null)
            onDragFinished();
        RestrictWithinBounds();
        UpdateScrollbars(false);
    }

    /// <summary>A drag of delta screen pixels.</summary>
    protected virtual void OnDrag(Vector2 delta)
    {
        if (!enabled)
            return;
        MoveRelative(new Vector3(delta.x, delta.y, 0f) * UIRoot.GetPixelSizeAdjustment(gameObject));
        UpdateScrollbars(false);
    }
}
