// Stand-in for Unity (not Unity): TextMeshPro texts, font assets and settings. A text keeps what is set;
// its visible characters are its text with rich-text tags left out; sizes are estimated from the
// character count (half the font size per character, 1.2 font sizes per line).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101, Top = 0x102, TopRight = 0x104,
        Left = 0x201, Center = 0x202, Right = 0x204,
        BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404,
        MidlineLeft = 0x1001,
    }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_FontAsset : ScriptableObject
    {
        internal TMP_FontAsset(string name) { this.name = name; }
        public static TMP_FontAsset CreateFontAsset(Font font) => font ? new TMP_FontAsset(font.name + " SDF") : null;
    }

    public static class TMP_Settings
    {
        static TMP_FontAsset porDefecto;
        public static TMP_FontAsset defaultFontAsset
        {
            get { if (!porDefecto) porDefecto = new TMP_FontAsset("LiberationSans SDF"); return porDefecto; }
        }
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value { get; set; }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : Graphic
    {
        string texto = "";
        TMP_TextInfo info = new TMP_TextInfo();

        public string text { get => texto; set => texto = value; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public int maxVisibleCharacters { get; set; } = 99999;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        internal override void AfterClone() => info = new TMP_TextInfo();

        // A new text gets the default font asset, as TMP does on load.
        internal override void OnComponentAdded() { if (!font) font = TMP_Settings.defaultFontAsset; }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => info.characterCount = SinEtiquetas(texto).Length;
        public TMP_TextInfo textInfo { get { ForceMeshUpdate(); return info; } }

        public float preferredWidth { get { Medir(SinEtiquetas(texto), false, out float w, out _); return w + margin.x + margin.z; } }
        public float preferredHeight { get { Medir(SinEtiquetas(texto), true, out _, out float h); return h + margin.y + margin.w; } }

        // Box of the visible characters in the text's local space, placed by the alignment inside the
        // rect less the margins; empty when nothing shows.
        public Bounds textBounds
        {
            get
            {
                Medir(Visibles(), true, out float w, out float h);
                if (w <= 0f || h <= 0f) return new Bounds(Vector3.zero, Vector3.zero);
                Rect r = rectTransform ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
                float x0 = r.x + margin.x, x1 = r.x + r.width - margin.z, y0 = r.y + margin.w, y1 = r.y + r.height - margin.y;
                int a = (int)alignment;
                float cx = (a & 0x4) != 0 ? x1 - w * 0.5f : (a & 0x2) != 0 ? (x0 + x1) * 0.5f : x0 + w * 0.5f;
                float cy = (a & 0x100) != 0 ? y1 - h * 0.5f : (a & 0xC00) != 0 ? y0 + h * 0.5f : (y0 + y1) * 0.5f;
                return new Bounds(new Vector3(cx, cy, 0f), new Vector3(w, h, 0f));
            }
        }

        // The text as it shows: tags left out, cut at maxVisibleCharacters.
        internal string Visibles()
        {
            string s = SinEtiquetas(texto);
            return maxVisibleCharacters >= 0 && maxVisibleCharacters < s.Length ? s.Substring(0, maxVisibleCharacters) : s;
        }

        // Rich-text tags are '<' then a name, '/' or '#' (no blank) up to the next '>'; <br> is a line break.
        internal static string SinEtiquetas(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                int f;
                if (s[i] == '<' && i + 1 < s.Length && (char.IsLetter(s[i + 1]) || s[i + 1] == '/' || s[i + 1] == '#')
                    && (f = s.IndexOfAny(new[] { '>', '<' }, i + 1)) > 0 && s[f] == '>')
                {
                    if (string.Equals(s.Substring(i + 1, f - i - 1).Trim(), "br", StringComparison.OrdinalIgnoreCase)) b.Append('\n');
                    i = f;
                }
                else b.Append(s[i]);
            }
            return b.ToString();
        }

        // Estimated size: each character half the font size plus the spacing, each line 1.2 font sizes
        // plus the line spacing; with wrapping, lines wider than the rect take several rows.
        void Medir(string s, bool envolver, out float ancho, out float alto)
        {
            ancho = alto = 0f;
            if (s.Length == 0) return;
            float paso = fontSize * (0.5f + characterSpacing * 0.01f);
            float disponible = rectTransform ? rectTransform.rect.width - margin.x - margin.z : 0f;
            bool corta = envolver && textWrappingMode != TextWrappingModes.NoWrap && disponible > 0f;
            int filas = 0;
            foreach (var linea in s.Split('\n'))
            {
                float w = linea.TrimEnd().Length * paso;
                int n = corta && w > disponible ? (int)Math.Ceiling(w / disponible) : 1;
                ancho = Math.Max(ancho, corta ? Math.Min(w, disponible) : w);
                filas += n;
            }
            alto = filas * fontSize * 1.2f + (filas - 1) * lineSpacing * fontSize * 0.01f;
        }

        // What the screen shows of this text, or null when it does not show.
        internal string EnPantalla()
        {
            if (!isActiveAndEnabled) return null;
            float a = color.a;
            var cr = GetComponent<CanvasRenderer>();
            if (cr) a *= cr.alfa;
            if (this is TextMeshProUGUI)
            {
                Canvas cv = null;
                for (var t = transform; t != null && !cv; t = t.parent) cv = t.GetComponent<Canvas>();
                if (!cv || !cv.enabled) return null;
                for (var t = transform; t != null; t = t.parent)
                {
                    var g = t.GetComponent<CanvasGroup>();
                    if (!g || !g.enabled) continue;
                    a *= g.alpha;
                    if (g.ignoreParentGroups) break;
                }
                if (a <= 0.01f) return null;
            }
            else if (a <= 0f) return null;
            string s = Visibles().Trim();
            return s.Length > 0 ? s : null;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
