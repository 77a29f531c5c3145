// Stand-in for the Unity engine: UnityEngine.UI InputField (text kept to its limit and validation; a change raises
// onValueChanged, the end of an edit onEndEdit).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum CharacterValidation { None, Integer }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] CharacterValidation m_CharacterValidation;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        /// <summary>
        /// No method of this stub invokes m_OnEndEdit, whereas in Unity leaving the field after an
        /// edit raises onEndEdit.
        /// </summary>
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = Validate(value ?? "");
                if (m_Text == v)
                    return;
                m_Text = v;
                if (m_TextComponent != null)
                    m_TextComponent.text = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        // There is no keyboard here: a caller types by setting text.
        public void ActivateInputField() { }

        string Validate(string input)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in input)
            {
                if (m_CharacterValidation == CharacterValidation.Integer && !(char.IsDigit(c) || (c == '-' && sb.Length == 0)))
                    continue;
                if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit)
                    break;
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
