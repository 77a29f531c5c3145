// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, Event) for OnGUI code;
// nothing is drawn. A button is pressed by its label (GUI.PressButton), a text field typed into by the label drawn before it
// (GUI.TypeInto), and the labels of the buttons, labels and fields drawn at the last repaint are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

    // The event being handled by OnGUI code; whoever calls OnGUI sets Event.current.
    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public int button { get; set; }
        public Vector2 mousePosition { get; set; }
        public bool alt { get; set; }

        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag; } }
    }

    public class GUIContent
    {
        internal readonly string text;
        readonly Texture image;

        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
    }

    [System.Serializable]
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    [System.Serializable]
    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null)
                return;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            font = other.font;
            border = other.border;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public RectOffset border { get; set; } = new RectOffset();

        // A plain measure: about half the font size for a character and one line height for a line.
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : 13;
            string text = content != null && content.text != null ? content.text : "";
            int longest = 0;
            string[] lines = text.Split('\n');
            foreach (var line in lines)
                longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * size * 0.5f, lines.Length * size * 1.2f);
        }
    }

    public class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    // Controls draw nothing: a field hands back the value it was given unless typed into, and a button is pressed only by
    // PressButton (a disabled one, GUI.enabled false, not at all).
    public static class GUI
    {
        // The labels of the buttons, and of the labels and the fields' texts, drawn at the last repaint (the player loop
        // clears them before each repaint).
        public static readonly List<string> ButtonsDrawn = new List<string>();
        public static readonly List<string> LabelsDrawn = new List<string>();
        static string s_Pressed, s_Label;
        static readonly Dictionary<string, string> s_Typed = new Dictionary<string, string>();

        // The first text field drawn after a label of this text in the next OnGUI calls takes this text, once.
        public static void TypeInto(string label, string text) { s_Typed[label] = text; }

        static void Drawn(string text)
        {
            s_Label = text;
            if (Event.current != null && Event.current.type == EventType.Repaint) LabelsDrawn.Add(text);
        }

        static string Field(string text)
        {
            string typed;
            if (s_Label != null && s_Typed.TryGetValue(s_Label, out typed) && s_Typed.Remove(s_Label)) text = typed;
            Drawn(text);
            return text;
        }

        // The first Button drawn with this label in the OnGUI calls of the next frame returns true, once.
        public static void PressButton(string label) { s_Pressed = label; }

        internal static bool Pressed(string label)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint) ButtonsDrawn.Add(label);
            if (label == null || label != s_Pressed || !enabled) return false;
            s_Pressed = null;
            return true;
        }

        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        public static void Label(Rect position, string text) { Drawn(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Drawn(text); }

        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }

        public static bool Button(Rect position, string text) { return Pressed(text); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Pressed(text); }

        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
        public static string TextField(Rect position, string text) { return Field(text); }
        public static string TextArea(Rect position, string text) { return Field(text); }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }

        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static void EndScrollView() { }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

        public static void Box(GUIContent content, params GUILayoutOption[] options) { }

        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(text); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.Pressed(content.text); }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }

        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(string style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
