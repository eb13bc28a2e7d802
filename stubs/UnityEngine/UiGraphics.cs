// Stand-in for Unity (not Unity): uGUI graphics (Graphic, Image, RawImage) and Font. They keep what is
// set; nothing is drawn.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        internal Font(string name) { this.name = name; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        Color c = Color.white;
        public virtual Color color { get => c; set => c = value; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // The nearest active and enabled canvas at or above this graphic.
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    foreach (var cv in t.GetComponents<Canvas>())
                        if (cv.isActiveAndEnabled) return cv;
                return null;
            }
        }

        /// <summary>
        /// This stub adds the CanvasRenderer the first time it is read, while Unity adds one
        /// together with the graphic.
        /// </summary>
        public CanvasRenderer canvasRenderer
        {
            get { var r = GetComponent<CanvasRenderer>(); return r ? r : gameObject.AddComponent<CanvasRenderer>(); }
        }
    }

    public class Image : Graphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        float relleno = 1f;
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get => relleno; set => relleno = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }
}
