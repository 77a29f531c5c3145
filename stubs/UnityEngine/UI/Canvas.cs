// Stand-in for the Unity engine: Canvas and CanvasGroup (nothing is drawn; the group's flags gate clicks and raycasts).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] float m_ScaleFactor = 1f;

        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }

        // Layout is not computed lazily here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }

        // False when an enabled group on the object or above it turns the flag off.
        internal static bool Allows(Component c, bool forRaycast)
        {
            for (var t = c.transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !(forRaycast ? g.blocksRaycasts : g.interactable))
                        return false;
                }
            }
            return true;
        }
    }
}
