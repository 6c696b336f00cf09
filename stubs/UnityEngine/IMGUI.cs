// Stands in for the Unity 4 engine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin), used only by
// developer tools: nothing is drawn; a Button/Toggle whose text was named by EngineHost.PressGui(text)
// answers pressed/flipped on the next OnGUI pass, and the texts drawn are listed in EngineHost.GuiTexts
// (buttons, toggles) and EngineHost.GuiLabels (labels, boxes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public string name = "";
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyle() { }
        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
    }

    public sealed class GUISkin : Object
    {
        readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>();
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s;
            // A style name the skin does not hold gives a new empty GUIStyle here, kept under that
            // name (null counts as the empty name) and returned again on later lookups. Unity's
            // GUISkin.GetStyle instead warns that it cannot find the style and returns its error
            // style.
            if (!m_styles.TryGetValue(styleName ?? "", out s)) { s = new GUIStyle(); s.name = styleName ?? ""; m_styles[s.name] = s; }
            return s;
        }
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
            // A missing skin is replaced by an empty GUISkin with no styles, so every lookup falls
            // through to GetStyle's new-style path. Unity's default skin comes with built-in
            // styles such as "button", "label" and "box".
            get { if (Object.IsNull(s_skin)) s_skin = new GUISkin(); return s_skin; }
            set { s_skin = value; }
        }
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool changed;
        public static bool enabled = true;
        public static int depth;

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

        public static void Label(Rect position, string text, GUIStyle style) { Shown(text); }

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

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.Shown(text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Pressed(text) ? !value : value; }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return GUI.Selection(selected, texts); }
    }
}
