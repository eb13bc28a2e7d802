/*
 * Builds, on demand, a screen overlay that survives scene loads and shows a blinking rewind label
 * with a progress count. Poner creates the canvas and text and records the start time; Update
 * rebuilds the label every frame from PuntoGuardado.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>Letrero que aparece mientras se rebobina la cinta: parpadea y muestra cuánto va.</summary>
public class LetreroRebobinar : MonoBehaviour
{
    TMP_Text t;
    float t0;

    /// <summary>Lo pone ya mismo, sobre todo lo que haya; sobrevive a los cambios de escena.</summary>
    public static LetreroRebobinar Poner()
    {
        var go = new GameObject("Rebobinando", typeof(Canvas), typeof(CanvasScaler));
        DontDestroyOnLoad(go);
        var canvas = go.GetComponent<Canvas>();
        // Sorting order 900 draws it above overlay canvases with a lower order.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 900;
        var sc = go.GetComponent<CanvasScaler>();
        sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; sc.referenceResolution = new Vector2(1920, 1080); sc.matchWidthOrHeight = 0.5f;
        var n = new GameObject("t", typeof(RectTransform)); n.transform.SetParent(go.transform, false);
        var l = go.AddComponent<LetreroRebobinar>();
        l.t = n.AddComponent<TextMeshProUGUI>();
        l.t0 = Time.unscaledTime;
        // Borrows the first font whose name contains "vt323", inactive texts included; otherwise
        // the text keeps the font it was created with.
        foreach (var x in Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None))   // la fuente del juego, si la hay
            if (x.font && x.font.name.ToLower().Contains("vt323")) { l.t.font = x.font; break; }
        l.t.fontSize = 64; l.t.color = new Color(0.95f, 0.95f, 0.92f); l.t.alignment = TextAlignmentOptions.TopLeft; l.t.raycastTarget = false;
        var rt = l.t.rectTransform; rt.pivot = new Vector2(0, 1); rt.anchorMin = rt.anchorMax = new Vector2(0, 1); rt.anchoredPosition = new Vector2(70, -60); rt.sizeDelta = new Vector2(1400, 200);
        return l;
    }

    void Update()
    {
        bool ing = Idioma.Ingles;
        // Unscaled time keeps it blinking even at timeScale 0: the arrows show for 0.6 s of each
        // second.
        bool parpadeo = Mathf.Repeat(Time.unscaledTime - t0, 1f) < 0.6f;
        // Progress is clamped: Hechas 7 with Objetivo 5 reads "5/5", and a negative Objetivo reads
        // "0/0" for any non-negative Hechas.
        t.text = (parpadeo ? "<< " : "   ") + (ing ? "REWINDING" : "REBOBINANDO") + "\n<size=45%>" + (ing ? "back to where you left the tape  ·  " : "hasta donde dejaste la cinta  ·  ")
            + Mathf.Min(PuntoGuardado.Hechas, Mathf.Max(0, PuntoGuardado.Objetivo)) + "/" + Mathf.Max(0, PuntoGuardado.Objetivo) + "</size>";
    }
}
