/*
 * Shows end credits as a full-screen overlay canvas built at runtime, with a dark background, a
 * tall scrolling text block and a small fixed skip hint. Rodar is a coroutine guarded by the
 * static Rodando flag, so a call made while credits are already rolling ends at once. It starts
 * the final theme, builds the canvas, measures the text height and raises the text each frame
 * until it has passed the screen or the player skips. On exit it destroys the canvas, clears the
 * flag and either brings back the menu theme or silences music, depending on Menu.EnMenu.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Créditos finales: un texto que sube sobre un fondo oscuro, con una pista fija para saltarlos.
/// Pasado el primer segundo se saltan con E, Esc, espacio o clic.</summary>
public class Creditos : MonoBehaviour
{
    public static bool Rodando { get; private set; }

    /// <summary>
    /// Picks English when en is true and Spanish otherwise; lines are joined with newlines, so each
    /// empty string adds one blank line of spacing.
    /// </summary>
    static string Texto(bool en)
    {
        // T enlarges names and S shrinks section headings in a translucent white.
        string T(string t) => "<size=125%><color=#E8E6DF>" + t + "</color></size>";
        string S(string t) => "<size=70%><color=#FFFFFF88>" + t + "</color></size>";
        const string NR = "<color=#FF8C1F>"; // naranja, el color del estudio
        return string.Join("\n", new string[] {
            "<size=230%>THE INHERITANCE</size>",
            "",
            NR + (en ? "A GREY HERON GAME" : "UN JUEGO DE GREY HERON") + "</color>",
            "", "", "",
            S(en ? "CREATED BY" : "CREADO POR"), T("Martín"),
            "", "",
            S(en ? "PLAYTESTING" : "PRUEBAS"), T("Nico"), T("Iker"),
            "", "", "", "",
            S(en ? "Based on the testimony of Tomás Ferrer." : "Basado en el testimonio de Tomás Ferrer."),
            "", "",
            "<i>" + (en ? "\"They don't knock with my voice.\"" : "«Ellos no llaman con mi voz.»") + "</i>",
            "", "", "",
            NR + (en ? "THANKS FOR PLAYING" : "GRACIAS POR JUGAR") + "</color>",
            "","","","",
            // Al final o en un sitio discreto - atribución debida:
            "<size=50%><color=#FFFFFF66>" + (en ? "THIRD-PARTY LICENSES" : "LICENCIAS DE TERCEROS") + "</color></size>",
            "<size=50%><color=#FFFFFF66>VT323, IBM Plex Mono (SIL Open Font License 1.1) · Special Elite, Homemade Apple (Apache License 2.0)</color></size>",
            "<size=50%><color=#FFFFFF66>Motion capture data obtained from mocap.cs.cmu.edu (created with funding from NSF EIA-0196217)</color></size>"
        });
    }

    public static IEnumerator Rodar(bool alFinal)
    {
        if (Rodando) yield break;
        Rodando = true;
        Musica.Tema("musica_final", 0.6f, false);

        var go = new GameObject("Creditos", typeof(Canvas), typeof(CanvasScaler));
        // Keeps the overlay alive if a scene loads mid-roll; it is removed only by the Destroy at
        // the end.
        DontDestroyOnLoad(go);
        var c = go.GetComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = 900; // por encima de todo lo del juego
        var sc = go.GetComponent<CanvasScaler>();
        sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        sc.referenceResolution = new Vector2(1920, 1080);
        sc.matchWidthOrHeight = 0.5f;

        var fondo = new GameObject("Fondo", typeof(RectTransform), typeof(Image));
        fondo.transform.SetParent(go.transform, false);
        var imgF = fondo.GetComponent<Image>();
        imgF.color = new Color(0.01f, 0.012f, 0.018f, 1f); // mazmorra apagada, no negro puro
        var rfF = imgF.rectTransform;
        rfF.anchorMin = Vector2.zero; rfF.anchorMax = Vector2.one;
        rfF.offsetMin = rfF.offsetMax = Vector2.zero;

        var txt = new GameObject("Texto", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        txt.transform.SetParent(go.transform, false);
        // Reuses the VT323 font from any existing TMP text, inactive ones included; if none is
        // found, the TMP default font stays.
        var fuente = FindObjectsByType<TMP_Text>(FindObjectsInactive.Include)
            .Select(x => x.font).FirstOrDefault(x => x && x.name.ToLower().Contains("vt323"));
        if (fuente) txt.font = fuente;
        // Tamaño fijo: el ritmo lo dan la altura del texto y la velocidad.
        txt.fontSize = 42;
        txt.alignment = TextAlignmentOptions.Top;
        txt.color = new Color(0.90f, 0.90f, 0.86f);
        txt.raycastTarget = false;
        txt.lineSpacing = 8;
        txt.text = Texto(Idioma.Ingles);
        var rt = txt.rectTransform;
        // Anchored at bottom centre with its pivot on its top edge, so at y = 0 the text sits just
        // below the screen and rises as anchoredPosition.y grows.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.sizeDelta = new Vector2(1500, 3000);
        // La pista va en su propio texto, fijo y más pequeño, sin mezclarse con los créditos.
        txt.ForceMeshUpdate();
        float alturaTexto = txt.preferredHeight;
        var pistaTxt = new GameObject("Pista", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        pistaTxt.transform.SetParent(go.transform, false);
        if (fuente) pistaTxt.font = fuente;
        pistaTxt.fontSize = 26;
        pistaTxt.alignment = TextAlignmentOptions.BottomRight;
        pistaTxt.color = new Color(1f, 1f, 1f, 0.35f);
        pistaTxt.raycastTarget = false;
        pistaTxt.text = Idioma.Ingles ? "E / Esc  skip" : "E / Esc  saltar";
        var rtP = pistaTxt.rectTransform;
        rtP.anchorMin = rtP.anchorMax = new Vector2(1f, 0f);
        rtP.pivot = new Vector2(1f, 0f);
        rtP.anchoredPosition = new Vector2(-40f, 30f);
        rtP.sizeDelta = new Vector2(500, 40);

        const float vel = 85f; // px/s, lento, con el silencio detrás
        // Time for the top edge to travel the text height plus the 1080 reference height, so the
        // last line clears the top; a 2000-unit text gives (2000 + 1080) / 85 ≈ 36.2 s.
        float dur = (alturaTexto + 1080f) / vel;
        float t = 0f;
        bool captura = false;
        while (t < dur)
        {
            // Unscaled time keeps the credits moving even when Time.timeScale is zero.
            t += Time.unscaledDeltaTime;
            // In test mode the text moves 3.5 times faster but dur is unchanged; the loop still
            // ends at 9 s.
            rt.anchoredPosition = new Vector2(0f, t * vel * (Prueba.Activa ? 3.5f : 1f)); // en banco, deprisa
            var k = UnityEngine.InputSystem.Keyboard.current;
            var ratón = UnityEngine.InputSystem.Mouse.current;
            // Skipping is ignored during the first second; null checks cover a missing keyboard or
            // mouse.
            if (t > 1f && ((k != null && (k.eKey.wasPressedThisFrame || k.escapeKey.wasPressedThisFrame || k.spaceKey.wasPressedThisFrame))
                || (ratón != null && ratón.leftButton.wasPressedThisFrame))) break;
            // captura makes the test notice be set only once.
            if (Prueba.Activa && t > 5f && !captura) { captura = true; Prueba.Aviso = "creditos"; }
            if (Prueba.Activa && t > 9f) break;
            yield return null;
        }
        Destroy(go);
        Rodando = false;
        if (Menu.EnMenu) Musica.Tema("musica_menu", 0.55f, true); // vuelta al menú: el tema vuelve a sonar
        else Musica.Tema(null, 0.6f, true); // fuera del menú: la música calla
    }
}
