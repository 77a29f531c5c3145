// Stand-in for the Unity engine: UnityEngine.UI Graphic, MaskableGraphic, Text and Image (they hold their values; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        static readonly List<Graphic> s_Enabled = new List<Graphic>();

        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        protected virtual void OnEnable() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        protected virtual void OnDisable() { s_Enabled.Remove(this); }

        // Raycast by the enabled GraphicRaycaster of its canvas (the nearest one above it); a graphic on a canvas without one is never hit.
        bool Raycastable
        {
            get
            {
                var c = GetComponentInParent<Canvas>();
                if (c == null)
                    return false;
                var raycaster = c.GetComponent<GraphicRaycaster>();
                return raycaster != null && raycaster.isActiveAndEnabled;
            }
        }

        // The enabled raycast-target graphics whose rectangle holds the screen point, topmost (last drawn) first.
        internal static List<Graphic> HitAll(Vector2 screenPoint)
        {
            var hits = new List<Graphic>();
            foreach (var g in s_Enabled.ToArray())
            {
                if (g == null || !g.isActiveAndEnabled || !g.raycastTarget || g.rectTransform == null || !g.Raycastable)
                    continue;
                if (RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPoint) && CanvasGroup.Allows(g, true))
                    hits.Add(g);
            }
            var order = new Dictionary<Graphic, List<int>>();
            foreach (var g in hits)
                order[g] = DrawOrder(g.transform);
            hits.Sort((a, b) => Compare(order[b], order[a]));
            return hits;
        }

        // Sibling indices from the root down: a later sibling, or a child, is drawn over what comes before it.
        static List<int> DrawOrder(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent)
                path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] float m_LineSpacing = 1f;

        public virtual string text { get { return m_Text; } set { m_Text = value; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }

        // A plain measure of the laid-out text: about half the font size for a character, one line height for a line.
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in (text ?? "").Split('\n'))
                    longest = Mathf.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight
        {
            get { return string.IsNullOrEmpty(text) ? 0f : text.Split('\n').Length * fontSize * lineSpacing; }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] int m_FillOrigin;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
        public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }
}
