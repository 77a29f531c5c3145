// Stand-in for the Unity engine: UnityEngine.UI Graphic, Text and Image (they hold their values; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        static readonly List<Graphic> s_Enabled = new List<Graphic>();

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Material m_Material;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        /// <summary>
        /// material gives back only what was set, so null until a material is assigned, unlike
        /// Unity, whose material getter then gives the default material.
        /// </summary>
        public Material material { get { return m_Material; } set { m_Material = value; } }

        RectTransform rectTransform { get { return transform as RectTransform; } }

        void OnEnable() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        void OnDisable() { s_Enabled.Remove(this); }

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
                if (g == null || !g.isActiveAndEnabled || !g.m_RaycastTarget || g.rectTransform == null || !g.Raycastable)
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

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment;

        public string text { get { return m_Text; } set { m_Text = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
    }

    public class Image : Graphic
    {
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] int m_FillOrigin;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
        public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }
}
