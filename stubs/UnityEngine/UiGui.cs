// Stand-in for Unity (not Unity): immediate-mode GUI labels (recorded as text on screen for the frame)
// and the UI Toolkit style sheet asset type.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<string> etiquetas = new List<string>();

        // Called by the player loop before the OnGUI calls of each frame.
        internal static void BeginFrame() => etiquetas.Clear();
        internal static IReadOnlyList<string> Etiquetas => etiquetas;

        public static void Label(Rect position, string text)
        {
            string s = text?.Trim();
            if (!string.IsNullOrEmpty(s)) etiquetas.Add(s);
        }
    }
}

namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject { }
}
