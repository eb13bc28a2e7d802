using System.Collections;
using UnityEngine;
using TMPro;

public class Fundido : MonoBehaviour
{
    public static Fundido I;
    public CanvasGroup negro;
    public TMP_Text titulo, subtitulo;

    void Awake() => I = this;

    /// <summary>
    /// Fades the black panel from its current alpha to alfa over seg seconds. With seg zero or less
    /// the loop never runs and the alpha jumps straight to alfa.
    /// </summary>
    public IEnumerator A(float alfa, float seg)
    {
        float a0 = negro.alpha;
        for (float t = 0; t < seg; t += Time.deltaTime)
        {
            negro.alpha = Mathf.Lerp(a0, alfa, t / seg);
            yield return null;
        }
        negro.alpha = alfa;
    }

    // Escribe el título y luego el subtítulo letra a letra. Mantener E, espacio
    // o el clic acelera la escritura. Después aguanta seg segundos, o menos si
    // se pulsa, y se desvanece.
    public IEnumerator Escribir(string es, string en, string subES, string subEN,
                                float seg, AudioClip tecla = null)
    {
        titulo.text = Idioma.Ingles ? en : es;
        subtitulo.text = Idioma.Ingles ? subEN : subES;
        titulo.maxVisibleCharacters = 0;
        subtitulo.maxVisibleCharacters = 0;
        titulo.alpha = subtitulo.alpha = 1;
        // Fuente de audio propia para el sonido de las teclas.
        AudioSource src = GetComponent<AudioSource>();
        if (!src) { src = gameObject.AddComponent<AudioSource>(); src.playOnAwake = false; }

        foreach (var t in new[] { titulo, subtitulo })
        {
            t.ForceMeshUpdate();
            int n = t.textInfo.characterCount;
            // i runs up to n inclusive, so the last step shows all n characters.
            for (int i = 0; i <= n; i++)
            {
                t.maxVisibleCharacters = i;
                // Una pulsación de tecla cada dos letras que no sean espacio,
                // con un tono algo distinto cada vez.
                if (tecla && i % 2 == 0 && i < n &&
                    !char.IsWhiteSpace(t.text[Mathf.Min(i, t.text.Length - 1)]))
                {
                    src.pitch = Random.Range(0.9f, 1.15f);
                    src.PlayOneShot(tecla, 0.25f);
                }
                var tt = UnityEngine.InputSystem.Keyboard.current;
                var rr = UnityEngine.InputSystem.Mouse.current;
                bool salta = tt != null && (tt.eKey.isPressed || tt.spaceKey.isPressed)
                             || (rr != null && rr.leftButton.isPressed);
                // It waits once every three letters. While skip is held there are no waits at all,
                // so the rest of the text appears in a single frame.
                if (!salta && i % 3 == 0) yield return new WaitForSeconds(0.025f);
            }
            // This pause is also taken after the subtitle, before the hold starts.
            yield return new WaitForSeconds(0.25f); // entre el título y el subtítulo
        }

        for (float t = 0; t < seg; t += Time.deltaTime)
        {
            var tt = UnityEngine.InputSystem.Keyboard.current;
            var rr = UnityEngine.InputSystem.Mouse.current;
            // Presses in the first 0.6 s of the hold are ignored; only a fresh press after that
            // cuts it short.
            if (t > 0.6f && ((tt != null && (tt.eKey.wasPressedThisFrame || tt.spaceKey.wasPressedThisFrame))
                 || (rr != null && rr.leftButton.wasPressedThisFrame))) break;
            yield return null;
        }
        // Se desvanece en medio segundo.
        for (float t = 0; t < 0.5f; t += Time.deltaTime)
        { titulo.alpha = subtitulo.alpha = 1f - t / 0.5f; yield return null; }
        titulo.alpha = subtitulo.alpha = 0f;
        // Visible characters go back to a large count, so text later set on these fields without
        // typing shows in full.
        titulo.maxVisibleCharacters = subtitulo.maxVisibleCharacters = 99999;
    }

    // Pantalla azul con un "PLAY  >" arriba a la izquierda durante seg
    // segundos; después deja el fondo y el título como estaban.
    public IEnumerator PantallaAzul(float seg)
    {
        var img = negro.GetComponent<UnityEngine.UI.Image>();
        var antes = img ? img.color : Color.black;
        if (img) img.color = new Color(0.05f, 0.12f, 0.78f);
        negro.alpha = 1;
        // El PLAY arriba a la izquierda.
        titulo.text = "PLAY  >";
        titulo.alignment = TextAlignmentOptions.TopLeft;
        var rt = titulo.rectTransform;
        var pos = rt.anchoredPosition;
        // The anchors and pivot are kept so they can be restored after the corner layout.
        var anc = (rt.anchorMin, rt.anchorMax, rt.pivot);
        rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = new Vector2(80, -60);
        titulo.alpha = 1;
        yield return new WaitForSeconds(seg);
        titulo.alpha = 0;
        titulo.alignment = TextAlignmentOptions.Center;
        rt.anchorMin = anc.Item1; rt.anchorMax = anc.Item2; rt.pivot = anc.Item3;
        rt.anchoredPosition = pos;
        if (img) img.color = antes;
    }

    /// <summary>
    /// Fades in for 0.6 s, holds seg, and fades out for 0.6 s; the default takes 4.7 s in all.
    /// </summary>
    public IEnumerator Titulo(string es, string en, string subES = "", string subEN = "", float seg = 3.5f)
    {
        titulo.text = Idioma.Ingles ? en : es;
        subtitulo.text = Idioma.Ingles ? subEN : subES;
        for (float t = 0; t < 0.6f; t += Time.deltaTime) { titulo.alpha = subtitulo.alpha = t / 0.6f; yield return null; }
        yield return new WaitForSeconds(seg);
        for (float t = 0; t < 0.6f; t += Time.deltaTime) { titulo.alpha = subtitulo.alpha = 1 - t / 0.6f; yield return null; }
        titulo.alpha = subtitulo.alpha = 0;
    }
}
