// Stand-in for the Unity engine: UnityEngine.UI Slider and Scrollbar (values clamped; changes raise onValueChanged).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [System.Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] Direction m_Direction;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        /// <summary>
        /// No property exposes this flag here, unlike Unity's public wholeNumbers, so only
        /// serialized data can turn it on.
        /// </summary>
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
                v = Mathf.Round(v);
            if (m_Value == v)
                return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }

    /// <summary>
    /// The value does not snap to steps as in Unity, which has numberOfSteps, and onValueChanged is
    /// internal here rather than public.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [System.Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        // The scroll view it belongs to listens here.
        internal ScrollEvent onValueChanged { get { return m_OnValueChanged; } }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        // The scroll view moves the bar without raising the event, as the bar follows the view.
        internal void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v)
                return;
            m_Value = v;
            if (sendCallback)
                m_OnValueChanged.Invoke(v);
        }
    }
}
