using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Pantalla de carga, por encima de todo: el cartón de cada capítulo (título y fecha, en el idioma
/// del juego) y la recarga de la escena, que vuelve a la intro y al menú principal.
/// </summary>
public class PantallaCarga : MonoBehaviour
{
    static PantallaCarga I;
    /// <summary>Mientras se ve (los avisos de logro esperan a que se quite).</summary>
    public static bool Activa => I != null;

    CanvasGroup grupo;
    TMP_Text titulo, sub;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reiniciar() { I = null; }

    static PantallaCarga Poner()
    {
        if (I) return I;
        var go = new GameObject("Pantalla_carga", typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup));
        var cv = go.GetComponent<Canvas>();
        cv.renderMode = RenderMode.ScreenSpaceOverlay; cv.sortingOrder = 1000;   // encima del menú, los avisos y el letrero
        var sc = go.GetComponent<CanvasScaler>();
        sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; sc.referenceResolution = new Vector2(1920, 1080); sc.matchWidthOrHeight = 0.5f;
        I = go.AddComponent<PantallaCarga>();
        I.grupo = go.GetComponent<CanvasGroup>(); I.grupo.alpha = 0f;
        var f = new GameObject("Fondo", typeof(RectTransform), typeof(Image));
        f.transform.SetParent(go.transform, false);
        var img = f.GetComponent<Image>(); img.color = new Color(0.01f, 0.012f, 0.018f, 1f);
        var rf = img.rectTransform; rf.anchorMin = Vector2.zero; rf.anchorMax = Vector2.one; rf.offsetMin = rf.offsetMax = Vector2.zero;
        I.titulo = I.Tx(64, 30f, new Color(0.93f, 0.92f, 0.87f));
        I.sub = I.Tx(34, -40f, new Color(1f, 0.55f, 0.12f));
        return I;
    }

    TMP_Text Tx(float tam, float y, Color col)
    {
        var t = new GameObject("Texto", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        t.transform.SetParent(transform, false);
        t.font = Logros.Fuente(); t.fontSize = tam; t.color = col;
        t.alignment = TextAlignmentOptions.Center; t.raycastTarget = false;
        var r = t.rectTransform; r.anchorMin = r.anchorMax = r.pivot = new Vector2(0.5f, 0.5f);
        r.anchoredPosition = new Vector2(0, y); r.sizeDelta = new Vector2(1600, 90);
        return t;
    }

    void Quitar() { I = null; Destroy(gameObject); }

    /// <summary>El cartón del capítulo: aparece, se queda y se va (con el tiempo del juego: la pausa lo detiene).</summary>
    public static IEnumerator Mostrar(string es, string en, string subES, string subEN)
    {
        var p = Poner();
        p.titulo.text = Idioma.Ingles ? en : es;
        p.sub.text = Idioma.Ingles ? subEN : subES;
        for (float t = 0; t < 0.6f; t += Time.deltaTime) { p.grupo.alpha = t / 0.6f; yield return null; }
        p.grupo.alpha = 1f;
        yield return new WaitForSeconds(2.5f);
        for (float t = 0; t < 0.6f; t += Time.deltaTime) { p.grupo.alpha = 1f - t / 0.6f; yield return null; }
        p.Quitar();
    }

    /// <summary>Vuelve a cargar la escena del juego tras la pantalla de carga, que se guarda mientras carga.</summary>
    public static void CargarEscena()
    {
        var p = Poner();
        DontDestroyOnLoad(p.gameObject);
        p.titulo.text = Idioma.Ingles ? "LOADING..." : "CARGANDO...";
        p.sub.text = "";
        p.grupo.alpha = 1f;
        p.StartCoroutine(p.Cargar());
    }

    IEnumerator Cargar()
    {
        yield return null;   // un fotograma con la pantalla ya puesta
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        // Tapa del todo 0,8 s de la escena nueva y se funde en 0,5 s (tiempo real: la escena pone su escala de tiempo).
        for (float t = 0; t < 1.3f; t += Time.unscaledDeltaTime) { grupo.alpha = Mathf.Clamp01((1.3f - t) / 0.5f); yield return null; }
        Quitar();
    }
}
