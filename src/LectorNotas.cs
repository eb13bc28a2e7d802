/*
 * Shows a modal panel with a note's text, or a photo with a caption, until the player closes it.
 * Abrir fills the text, stores the close callback, blocks the player and records when it opened;
 * Update fades the canvas group, and on close it unblocks the player and runs the callback.
 * AbrirImagen builds the photo and caption objects on first use and hides the text's container. It
 * also wraps the caller's callback so that everything is restored before that callback runs.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>Lector de notas y mensajes: muestra el texto (o una foto) en un recuadro hasta que se cierra.</summary>
public class LectorNotas : MonoBehaviour
{
    public static LectorNotas I;
    public CanvasGroup grupo;
    public TMP_Text texto, ayuda;
    public AudioSource papel;
    System.Action alCerrar;
    bool abierto;
    public static bool Abierto => I && I.abierto;
    public static int FrameCerrado = -1;   // frame en que se cerró
    /// <summary>
    /// Time of the last Abrir; Update ignores close input for the first 0.3 s after it.
    /// </summary>
    float desde;
    RawImage foto;
    GameObject[] ocultos;
    TMP_Text pieTexto;
    GameObject piePanel;

    void Awake()
    {
        I = this;
        FrameCerrado = -1;
        if (grupo) grupo.alpha = 0;
    }

    /// <summary>Muestra una foto en el recuadro, con un pie de texto debajo.</summary>
    public void AbrirImagen(Texture2D tex, string pie, System.Action cerrar)
    {
        if (!foto)
        {
            var go = new GameObject("Foto", typeof(RectTransform), typeof(RawImage));
            go.transform.SetParent(grupo.transform, false);
            foto = go.GetComponent<RawImage>();
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.62f); rt.pivot = new Vector2(0.5f, 0.5f);
        }
        // Only the text's container is hidden, and only if it is not grupo itself; otherwise the
        // entry is null and nothing is hidden.
        ocultos = new[] { texto.transform.parent != grupo.transform ? texto.transform.parent.gameObject : null };
        foto.texture = tex;
        foto.gameObject.SetActive(true);
        // encajar en 580 de alto manteniendo la proporción, con tope de ancho 1000
        float h = 580f, w = tex ? h * tex.width / tex.height : h;
        if (w > 1000) { h *= 1000 / w; w = 1000; }
        ((RectTransform)foto.transform).sizeDelta = new Vector2(w, h);
        foreach (var o in ocultos) if (o) o.SetActive(false);

        // pie con fondo — se crea una sola vez
        if (!pieTexto)
        {
            var pg = new GameObject("PiePanel", typeof(RectTransform), typeof(Image));
            pg.transform.SetParent(grupo.transform, false);
            piePanel = pg;
            var prt = (RectTransform)pg.transform;
            prt.anchorMin = prt.anchorMax = new Vector2(0.5f, 0.12f); prt.pivot = new Vector2(0.5f, 0.5f);
            prt.sizeDelta = new Vector2(1560, 230);
            pg.GetComponent<Image>().color = new Color(0, 0, 0, 0.82f); pg.GetComponent<Image>().raycastTarget = false;
            pieTexto = Instantiate(texto, grupo.transform);
            var rt = pieTexto.rectTransform; rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.12f); rt.pivot = new Vector2(0.5f, 0.5f); rt.sizeDelta = new Vector2(1500, 220);
            pieTexto.fontSize = 30; pieTexto.alignment = TextAlignmentOptions.Center;
            pieTexto.color = new Color(0.92f, 0.92f, 0.88f);
        }
        pieTexto.gameObject.SetActive(true);
        pieTexto.text = pie;
        // The panel takes the place just before the text, so the dark panel draws behind it.
        if (piePanel) { piePanel.SetActive(true); int i = pieTexto.transform.GetSiblingIndex(); if (piePanel.transform.GetSiblingIndex() < i) i--; piePanel.transform.SetSiblingIndex(i); }   // debajo del texto
        Abrir("", () =>
        {
            foto.gameObject.SetActive(false); pieTexto.gameObject.SetActive(false); if (piePanel) piePanel.SetActive(false);
            foreach (var o in ocultos) if (o) o.SetActive(true);
            cerrar?.Invoke();
        });
    }

    public void Abrir(string t, System.Action cerrar)
    {
        texto.enableAutoSizing = true;
        texto.fontSizeMax = 34; texto.fontSizeMin = 22;
        if (Narrador.I && Narrador.I.subtitulo) Narrador.I.subtitulo.text = "";
        texto.text = t;
        // Any pending callback is replaced and is never called.
        alCerrar = cerrar;
        abierto = true;
        desde = Time.time;
        if (ayuda) ayuda.text = "[" + Teclas.N(Teclas.A.Usar) + "] " + (Idioma.Ingles ? "Close" : "Cerrar");
        if (papel) papel.Play();
        if (Jugador.I) Jugador.I.Bloqueado = true;
    }

    void Update()
    {
        // Alpha moves 5 units per second, so a full fade takes 0.2 s; this keeps running after
        // close, which is what fades the panel out.
        if (grupo) grupo.alpha = Mathf.MoveTowards(grupo.alpha, abierto ? 1 : 0, Time.deltaTime * 5);
        var kb = Keyboard.current;
        // && binds tighter than ||, so Prueba.P("E") can close the panel without a keyboard, but
        // still only while it is open and past the 0.3 s guard.
        if (abierto && Time.time - desde > 0.3f && (kb != null && (Teclas.Pulsa(Teclas.A.Usar) || kb.escapeKey.wasPressedThisFrame) || Prueba.P("E")))
        {
            abierto = false;
            if (Jugador.I) Jugador.I.Bloqueado = false;
            FrameCerrado = Time.frameCount;
            // The field is cleared before invoking, so a callback that opens another note keeps
            // the new alCerrar that Abrir stores.
            var f = alCerrar; alCerrar = null;
            f?.Invoke();
        }
    }
}
