// Stand-in for the Unity engine: RectTransform (a Transform with a rectangle laid out against its parent's).
using System.Collections.Generic;

using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        // The parent's rectangle in its own local space (a plain Transform parent counts as an empty one).
        Rect ParentRect
        {
            get
            {
                var p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        // Where the pivot sits in the parent's space when anchoredPosition is zero.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var min = new Vector2(pr.x + m_AnchorMin.x * pr.width, pr.y + m_AnchorMin.y * pr.height);
                var max = new Vector2(pr.x + m_AnchorMax.x * pr.width, pr.y + m_AnchorMax.y * pr.height);
                return new Vector2(min.x + (max.x - min.x) * m_Pivot.x, min.y + (max.y - min.y) * m_Pivot.y);
            }
        }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { ChangeRect(() => m_AnchorMin = value); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { ChangeRect(() => m_AnchorMax = value); } }
        public Vector2 pivot { get { return m_Pivot; } set { ChangeRect(() => m_Pivot = value); } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { ChangeRect(() => m_SizeDelta = value); } }

        public Vector2 anchoredPosition
        {
            get
            {
                var lp = localPosition;
                var r = AnchorReference;
                return new Vector2(lp.x - r.x, lp.y - r.y);
            }
            set
            {
                var r = AnchorReference;
                localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(m_SizeDelta.x * m_Pivot.x, m_SizeDelta.y * m_Pivot.y); }
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - m_Pivot.x), d.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(m_SizeDelta.x * (1f - m_Pivot.x), m_SizeDelta.y * (1f - m_Pivot.y)); }
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
            }
        }

        // The rectangle in local space: its size is sizeDelta plus the stretch between the anchors, placed around the pivot.
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * pr.width;
                float h = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * pr.height;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        // Corners in world space, clockwise from bottom-left.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        // As in Unity, a change of the rectangle keeps the anchored positions of this transform and of every one below it,
        // and an active object whose size changed hears OnRectTransformDimensionsChange.
        void ChangeRect(System.Action change)
        {
            var keep = new List<KeyValuePair<RectTransform, Vector2>>();
            var sizes = new List<Vector2>();
            Collect(this, keep, sizes);
            change();
            for (int i = 0; i < keep.Count; i++)
            {
                var t = keep[i].Key;
                t.anchoredPosition = keep[i].Value;
                if (t.rect.size != sizes[i] && t.gameObject.activeInHierarchy)
                    t.gameObject.SendMessage("OnRectTransformDimensionsChange", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        static void Collect(RectTransform t, List<KeyValuePair<RectTransform, Vector2>> keep, List<Vector2> sizes)
        {
            keep.Add(new KeyValuePair<RectTransform, Vector2>(t, t.anchoredPosition));
            sizes.Add(t.rect.size);
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i) as RectTransform;
                if (c != null)
                    Collect(c, keep, sizes);
            }
        }
    }

    public static class RectTransformUtility
    {
        // With no camera (a screen-space overlay canvas) world space is screen space.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            var p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        /// <summary>
        /// Unity maps the screen point into the rectangle's own plane and tests the rectangle
        /// itself; this stub tests the screen-space bounding box of the four world corners and
        /// takes no camera, so a rotated rectangle also counts points near its corners.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null)
                return false;
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            float xMin = float.MaxValue, xMax = float.MinValue, yMin = float.MaxValue, yMax = float.MinValue;
            foreach (var c in corners)
            {
                var s = WorldToScreenPoint(null, c);
                xMin = Mathf.Min(xMin, s.x); xMax = Mathf.Max(xMax, s.x);
                yMin = Mathf.Min(yMin, s.y); yMax = Mathf.Max(yMax, s.y);
            }
            return screenPoint.x >= xMin && screenPoint.x <= xMax && screenPoint.y >= yMin && screenPoint.y <= yMax;
        }
    }
}
