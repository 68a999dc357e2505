// Stand-in for Unity's immediate-mode GUI, written for this project: nothing is drawn. Each frame's
// OnGUI lays out windows, labels and buttons into a list that the host reads, and a button answers
// true in the frame in which the host clicked its caption.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            richText = other.richText;
            wordWrap = other.wordWrap;
        }

        public int fontSize { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { fontSize = 13, wordWrap = true };
        public GUIStyle button { get; } = new GUIStyle { fontSize = 13 };
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();

        public static void DragWindow()
        {
        }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(float width)
        {
        }
    }

    public static class GUILayout
    {
        // What the last frame's OnGUI laid out, in order: ("window", title), ("label", text) and
        // ("button", caption).
        public static readonly List<(string Kind, string Text)> Drawn = new List<(string Kind, string Text)>();
        private static string clicked, wanted;
        private static int skip, wantedSkip;

        // The host clicks the button with this caption (the nth of them, from 0) in the next frame.
        public static void Click(string caption, int nth = 0)
        {
            wanted = caption;
            wantedSkip = nth;
        }

        internal static void Begin()
        {
            Drawn.Clear();
            clicked = wanted;
            skip = wantedSkip;
            wanted = null;
        }

        internal static void End()
        {
            clicked = null;
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            Drawn.Add(("window", text));
            func(id);
            return screenRect;
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Drawn.Add(("label", text));

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Drawn.Add(("button", text));
            if (text != clicked || skip-- > 0)
            {
                return false;
            }
            clicked = null;
            return true;
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption(width);

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}
