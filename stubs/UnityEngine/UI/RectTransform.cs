// Stand-in for the Unity engine: RectTransform (a Transform with a rectangle laid out against its parent's).
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _sizeDelta = new Vector2(100f, 100f);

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
                var min = new Vector2(pr.x + _anchorMin.x * pr.width, pr.y + _anchorMin.y * pr.height);
                var max = new Vector2(pr.x + _anchorMax.x * pr.width, pr.y + _anchorMax.y * pr.height);
                return new Vector2(min.x + (max.x - min.x) * _pivot.x, min.y + (max.y - min.y) * _pivot.y);
            }
        }

        public Vector2 anchorMin { get { return _anchorMin; } set { KeepPosition(() => _anchorMin = value); } }
        public Vector2 anchorMax { get { return _anchorMax; } set { KeepPosition(() => _anchorMax = value); } }
        public Vector2 pivot { get { return _pivot; } set { KeepPosition(() => _pivot = value); } }
        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }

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
            get { return anchoredPosition - new Vector2(_sizeDelta.x * _pivot.x, _sizeDelta.y * _pivot.y); }
            set
            {
                var d = value - offsetMin;
                _sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - _pivot.x), d.y * (1f - _pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(_sizeDelta.x * (1f - _pivot.x), _sizeDelta.y * (1f - _pivot.y)); }
            set
            {
                var d = value - offsetMax;
                _sizeDelta += d;
                anchoredPosition += new Vector2(d.x * _pivot.x, d.y * _pivot.y);
            }
        }

        // The rectangle in local space: its size is sizeDelta plus the stretch between the anchors, placed around the pivot.
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = _sizeDelta.x + (_anchorMax.x - _anchorMin.x) * pr.width;
                float h = _sizeDelta.y + (_anchorMax.y - _anchorMin.y) * pr.height;
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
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

        void KeepPosition(System.Action change)
        {
            var ap = anchoredPosition;
            change();
            anchoredPosition = ap;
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
