using UnityEngine;
using UnityEngine.UI;
using TMPro;

// Un fondo oscuro y semitransparente detrás de un texto. Cada fondo se liga a
// su texto y sigue su tamaño y su sitio. Si el texto está vacío, desactivado
// o casi transparente, el fondo no se pinta.
public class FondoTexto : MonoBehaviour
{
    public TMP_Text texto;
    Image img;
    RectTransform rt;

    public static void Poner(TMP_Text t, float alfa)
    {
        if (!t) return;
        var go = new GameObject("Fondo_" + t.name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(t.transform.parent, false);
        // Mismo padre y justo antes del texto en la jerarquía, para pintarse detrás.
        go.transform.SetSiblingIndex(t.transform.GetSiblingIndex());
        var f = go.AddComponent<FondoTexto>();
        f.texto = t;
        f.img = go.GetComponent<Image>();
        f.rt = go.transform as RectTransform;
        f.img.color = new Color(0, 0, 0, alfa);
        // The panel never catches clicks meant for what lies behind it.
        f.img.raycastTarget = false;
        f.img.enabled = false;
        // Mismo anclaje que el texto y pivote centrado: la posición y el tamaño
        // se ponen cada frame desde el centro del texto.
        var rt = t.rectTransform;
        f.rt.anchorMin = rt.anchorMin;
        f.rt.anchorMax = rt.anchorMax;
        f.rt.pivot = new Vector2(0.5f, 0.5f);
    }

    void LateUpdate()
    {
        bool visible = texto && texto.isActiveAndEnabled
                       && !string.IsNullOrEmpty(texto.text) && texto.alpha > 0.05f;
        // The panel is switched every frame before any early return, so it hides the same frame
        // the text empties, turns off or fades.
        img.enabled = visible;
        if (!visible) return;
        var rt = texto.rectTransform;
        var b = texto.textBounds;  // ajustado al texto YA montado este frame
        // Text that has no built width yet gives zero bounds; the panel stays hidden rather than
        // drawing as a bare margin.
        if (b.size.x <= 0f) { img.enabled = false; return; }
        // Centrado sobre el texto montado y con un margen alrededor.
        this.rt.anchoredPosition = rt.anchoredPosition + (Vector2)b.center;
        // A 300 by 40 text gets a 340 by 62 panel: 20 on each side and 11 above and below.
        this.rt.sizeDelta = new Vector2(b.size.x + 40f, b.size.y + 22f);
    }
}
