// Stand-in for the Unity engine: UnityEngine.UI ScrollRect (moves its content within the view; keeps its scrollbars in step).
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_HorizontalScrollbar;
        [SerializeField] Scrollbar m_VerticalScrollbar;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }

        RectTransform View { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        void OnEnable()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontal);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVertical);
        }

        void OnDisable()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontal);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVertical);
        }

        void SetHorizontal(float value) { SetNormalized(value, 0); }
        void SetVertical(float value) { SetNormalized(value, 1); }

        // Each frame the bars show how much of the content fits in the view and where the view is.
        void LateUpdate()
        {
            UpdateBar(m_HorizontalScrollbar, 0);
            UpdateBar(m_VerticalScrollbar, 1);
        }

        void UpdateBar(Scrollbar bar, int axis)
        {
            if (bar == null || m_Content == null || View == null)
                return;
            float view, content, viewMin, contentMin;
            Bounds(axis, out view, out content, out viewMin, out contentMin);
            bar.size = content > 0f ? Mathf.Clamp01(view / content) : 1f;
            bar.Set(GetNormalized(axis), false);
        }

        // Sizes and lower edges of the view and the content along an axis, in the view's space.
        void Bounds(int axis, out float view, out float content, out float viewMin, out float contentMin)
        {
            // The content is placed by its position and rect alone, ignoring scale and rotation,
            // unlike Unity, which measures the content's transformed corners in the view's space.
            Rect v = View.rect, c = m_Content.rect;
            Vector3 offset = View.InverseTransformPoint(m_Content.position);
            view = axis == 0 ? v.width : v.height;
            content = axis == 0 ? c.width : c.height;
            viewMin = axis == 0 ? v.xMin : v.yMin;
            contentMin = axis == 0 ? offset.x + c.xMin : offset.y + c.yMin;
        }

        float GetNormalized(int axis)
        {
            if (m_Content == null || View == null)
                return 0f;
            float view, content, viewMin, contentMin;
            Bounds(axis, out view, out content, out viewMin, out contentMin);
            if (content <= view)
                return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / (content - view);
        }

        void SetNormalized(float value, int axis)
        {
            if (m_Content == null || View == null)
                return;
            float view, content, viewMin, contentMin;
            Bounds(axis, out view, out content, out viewMin, out contentMin);
            // Nothing pulls the content back when it is moved past its edges, because this stub
            // has no movement type, elasticity or inertia, unlike Unity, whose default Elastic
            // mode returns it.
            float shift = viewMin - value * (content - view) - contentMin;
            Vector3 p = m_Content.localPosition;
            if (axis == 0) p.x += shift; else p.y += shift;
            m_Content.localPosition = p;
        }
    }
}
