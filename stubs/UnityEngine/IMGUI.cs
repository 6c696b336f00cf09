// Stands in for the Unity 4 engine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin), used only by
// developer tools: nothing is drawn; a Button/Toggle whose text was named by EngineHost.PressGui(text)
// answers pressed/flipped on the next OnGUI pass, and the texts drawn are listed in EngineHost.GuiTexts
// (buttons, toggles) and EngineHost.GuiLabels (labels, boxes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public string name = "";
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public bool richText = true;
        public Font font;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle;
            wordWrap = other.wordWrap; richText = other.richText; font = other.font;
        }
        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
        public static GUIStyle none { get { return new GUIStyle(); } }
    }

    public sealed class GUISkin : Object
    {
        readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>();
        public Font font;
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s;
            if (!m_styles.TryGetValue(styleName ?? "", out s)) { s = new GUIStyle(); s.name = styleName ?? ""; m_styles[s.name] = s; }
            return s;
        }
        public GUIStyle FindStyle(string styleName) { return GetStyle(styleName); }
        public GUIStyle box { get { return GetStyle("box"); } }
        public GUIStyle button { get { return GetStyle("button"); } }
        public GUIStyle label { get { return GetStyle("label"); } }
        public GUIStyle toggle { get { return GetStyle("toggle"); } }
        public GUIStyle textField { get { return GetStyle("textfield"); } }
        public GUIStyle window { get { return GetStyle("window"); } }
    }

    public sealed class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
        public static GUIContent none { get { return new GUIContent(); } }
    }

    public sealed class GUILayoutOption
    {
        internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }
        internal Type type;
        internal object value;
        internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
    }

    public class GUI
    {
        static GUISkin s_skin;
        public static GUISkin skin
        {
            get { if (Object.IsNull(s_skin)) s_skin = new GUISkin(); return s_skin; }
            set { s_skin = value; }
        }
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool changed;
        public static bool enabled = true;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        internal static void Reset() { s_skin = null; color = backgroundColor = contentColor = Color.white; changed = false; enabled = true; depth = 0; }

        // Pressed: the text was named by EngineHost.PressGui before this OnGUI pass.
        internal static bool Pressed(string text)
        {
            if (text == null) return false;
            EngineHost.s_guiTextsDrawing.Add(text);
            if (EngineHost.s_guiPressedThisPass.Remove(text)) { changed = true; return true; }
            return false;
        }

        // Shown: a label's or box's text, kept for EngineHost.GuiLabels.
        internal static void Shown(string text)
        {
            if (!string.IsNullOrEmpty(text)) EngineHost.s_guiLabelsDrawing.Add(text);
        }

        public static void Label(Rect position, string text) { Shown(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Shown(text); }
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, GUIContent content) { Shown(content != null ? content.text : null); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Shown(content != null ? content.text : null); }
        public static void Box(Rect position, string text) { Shown(text); }
        public static void Box(Rect position, string text, GUIStyle style) { Shown(text); }
        public static void DrawTexture(Rect position, Texture image) { }
        public static bool Button(Rect position, string text) { return Pressed(text); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Pressed(text); }
        public static bool Button(Rect position, GUIContent content) { return Pressed(content != null ? content.text : null); }
        public static bool Button(Rect position, Texture image) { return false; }
        public static bool Toggle(Rect position, bool value, string text) { return Pressed(text) ? !value : value; }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Pressed(text) ? !value : value; }
        public static string TextField(Rect position, string text) { return text; }
        public static string TextField(Rect position, string text, int maxLength) { return text; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return Selection(selected, texts); }
        public static int Toolbar(Rect position, int selected, string[] texts) { return Selection(selected, texts); }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }

        internal static int Selection(int selected, string[] texts)
        {
            if (texts == null) return selected;
            int result = selected;
            for (int i = 0; i < texts.Length; i++) if (Pressed(texts[i])) result = i;
            return result;
        }
    }

    public sealed class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
        public static GUILayoutOption MinWidth(float w) { return new GUILayoutOption(GUILayoutOption.Type.minWidth, w); }
        public static GUILayoutOption MaxWidth(float w) { return new GUILayoutOption(GUILayoutOption.Type.maxWidth, w); }
        public static GUILayoutOption MinHeight(float h) { return new GUILayoutOption(GUILayoutOption.Type.minHeight, h); }
        public static GUILayoutOption MaxHeight(float h) { return new GUILayoutOption(GUILayoutOption.Type.maxHeight, h); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand ? 1 : 0); }

        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void BeginArea(Rect screenRect, string text) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.Shown(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Shown(text); }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { GUI.Shown(text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(text); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.Pressed(content != null ? content.text : null); }
        public static bool Button(Texture image, params GUILayoutOption[] options) { return false; }
        public static bool RepeatButton(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Pressed(text) ? !value : value; }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(text) ? !value : value; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return GUI.Selection(selected, texts); }
        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) { return GUI.Selection(selected, texts); }
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return GUI.Selection(selected, texts); }
    }

    public struct Matrix4x4
    {
        public float m00, m11, m22, m33;
        public static Matrix4x4 identity { get { Matrix4x4 m = new Matrix4x4(); m.m00 = m.m11 = m.m22 = m.m33 = 1f; return m; } }
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { Matrix4x4 m = identity; m.m00 = s.x; m.m11 = s.y; m.m22 = s.z; return m; }
    }
}
