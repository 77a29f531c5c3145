// Stand-in for the Unity engine: UnityEngine.UI layout components, CanvasScaler, GraphicRaycaster, Shadow and Outline (they hold their values).
namespace UnityEngine.UI
{
    public class LayoutElement : MonoBehaviour
    {
        [SerializeField] float m_MinWidth = -1f;
        [SerializeField] float m_MinHeight = -1f;
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;

        public float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    /// <summary>
    /// Unlike Unity's layout groups, these only hold childAlignment and never size or place their
    /// children.
    /// </summary>
    public abstract class LayoutGroup : MonoBehaviour
    {
        [SerializeField] TextAnchor m_ChildAlignment;

        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup { }

    public class CanvasScaler : MonoBehaviour
    {
        [SerializeField] float m_ScaleFactor = 1f;

        // The factor is handed on to the canvas on the same object.
        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
                var canvas = GetComponent<Canvas>();
                if (canvas != null)
                    canvas.scaleFactor = m_ScaleFactor;
            }
        }
    }

    /// <summary>
    /// Unlike Unity's, this raycaster is empty and finds no UI element under the pointer.
    /// </summary>
    public class GraphicRaycaster : MonoBehaviour { }

    public class Shadow : MonoBehaviour
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
    }

    public class Outline : Shadow { }
}
