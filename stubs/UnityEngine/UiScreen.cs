// Stand-in for Unity (not Unity): the "screen" of the stand-in player, i.e. the texts that would show:
// TMP texts in hierarchy order (active, enabled, under an enabled canvas, not fully transparent, not
// empty once rich-text tags are left out), then the GUI labels drawn this frame.
using System.Collections.Generic;
using TMPro;

namespace UnityEngine
{
    internal static class Screen2D
    {
        internal static List<string> VisibleTexts()
        {
            var r = new List<string>();
            foreach (var go in World.Roots()) Recorrer(go.transform, r);
            r.AddRange(GUI.Etiquetas);
            return r;
        }

        static void Recorrer(Transform t, List<string> r)
        {
            if (!t.gameObject.activeSelf) return;
            foreach (var tx in t.GetComponents<TMP_Text>())
            {
                string s = tx.EnPantalla();
                if (s != null) r.Add(s);
            }
            for (int i = 0; i < t.childCount; i++) Recorrer(t.GetChild(i), r);
        }
    }
}
