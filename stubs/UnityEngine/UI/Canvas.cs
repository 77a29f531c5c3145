// Stand-in for the Unity engine: Canvas and CanvasGroup (nothing is drawn; a root screen-space canvas covers the screen,
// and the group's flags gate clicks and raycasts). A data file marks a world-space canvas with "m_RenderMode": 2.
namespace UnityEngine
{
    enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // A MonoBehaviour here, where Unity keeps it a Behaviour, so that the loop lays it out each frame.
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : MonoBehaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] float m_ScaleFactor = 1f;

        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; Fit(); } }

        // Layout is not computed lazily here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }

        void OnEnable() { Fit(); }
        void LateUpdate() { Fit(); }

        // A root canvas on the screen is as large as the screen in its own units, centred on it and scaled by scaleFactor.
        void Fit()
        {
            var rt = transform as RectTransform;
            if (rt == null || m_RenderMode == RenderMode.WorldSpace || (rt.parent != null && rt.parent.GetComponentInParent<Canvas>() != null))
                return;
            float scale = m_ScaleFactor > 0f ? m_ScaleFactor : 1f;
            rt.localScale = new Vector3(scale, scale, scale);
            rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }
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
                foreach (CanvasGroup g in t.gameObject.GetComponents(typeof(CanvasGroup)))
                {
                    if (g.enabled && !(forRaycast ? g.blocksRaycasts : g.interactable))
                        return false;
                }
            }
            return true;
        }
    }
}
