using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// El narrador: subtítulos cinematográficos y voz en off.
// Se encola lo que toque y se lee de corrido.
public class Narrador : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last narrator to wake is the one reached statically.
    /// </summary>
    public static Narrador I;
    public TMP_Text subtitulo;
    public AudioSource voz;
    readonly Queue<(string es, string en, AudioClip clip, float dur)> cola = new();

    void Awake() { I = this; }

    /// <summary>
    /// «dur» is a minimum on-screen time. A longer clip or longer text still extends the line.
    /// </summary>
    public void Decir(string es, string en, AudioClip clip = null, float dur = 0)
        => cola.Enqueue((es, en, clip, dur));

    // Barra de progreso aparte del subtítulo (p: 0…1, negativo la oculta): para cargas largas.
    TMP_Text barra;
    const int ANCHO = 24;              // ancho fijo en monoespaciado: así el texto nunca baila
    public void Barra(string es, string en, float p)
    {
        if (!barra)
        {
            // Built on first call as a copy of the subtitle, so it inherits its font and style.
            barra = Instantiate(subtitulo.gameObject, subtitulo.transform.parent)
                    .GetComponent<TMP_Text>();
            barra.name = "Barra_progreso";
            RectTransform r = barra.rectTransform;
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            r.pivot = new Vector2(0.5f, 0.5f);
            r.anchoredPosition = new Vector2(0, -170);
            r.sizeDelta = new Vector2(900, 90);
            barra.alignment = TextAlignmentOptions.Center;
            barra.alpha = 1f;
        }
        barra.gameObject.SetActive(p >= 0f);
        if (p < 0f) return;
        // Out-of-range values are clamped. For example, p = 0.5 draws 12 bright bars and 12 dim
        // ones.
        int n = Mathf.Clamp(Mathf.RoundToInt(p * ANCHO), 0, ANCHO);
        barra.text = (Idioma.Ingles ? en : es) + "...\n"
                   + "<mspace=0.6em>[" + new string('|', n) + "<alpha=#30>" + new string('|', ANCHO - n)
                   + "<alpha=#FF>]</mspace>";
    }

    // ----- Elección en pantalla: cursor de terminal, se elige con 1-4, W/S/↑/↓, rueda o ratón,
    // y se confirma con ENTER, el botón de usar o clic.
    readonly List<(Image fondo, Image barra, TMP_Text txt, RectTransform rt)> filasOpc = new();
    string textoOpc = "";
    public int Elegido { get; private set; } = -1;
    public bool Eligiendo => panelOpc && panelOpc.gameObject.activeSelf;
    public string OpcionesTexto => textoOpc;   // líneas ya montadas

    // la fuente de terminal (VT323) que use algún texto de la escena
    static TMP_FontAsset letraVHS;
    /// <summary>
    /// The result is cached once found, inactive texts included. If none matches, every call
    /// searches again and TextoOpc falls back to the subtitle font.
    /// </summary>
    static TMP_FontAsset LetraVHS()
    {
        if (!letraVHS)
            foreach (TMP_Text t in FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t.font && t.font.name.ToLower().Contains("vt323")) { letraVHS = t.font; break; }
        return letraVHS;
    }

    TMP_Text pista;   // el «mantén espacio para saltar»

    // la voz del narrador por un filtro de teléfono: paso-altos + paso-bajos + un toque de distorsión.
    // Sólo mientras «Telefono» es true y la frase empieza por «SHERIFF:»; si no, voz limpia.
    public static bool Telefono = false;
    AudioHighPassFilter paso;
    AudioLowPassFilter bajo;
    AudioDistortionFilter sucio;

    /// <summary>
    /// Also true during the 0.45 s gap that follows each line, because «hasta» covers it.
    /// </summary>
    public bool Hablando => cola.Count > 0 || Time.time < hasta;

    // Texto del panel de opciones, con la fuente de terminal si la hay:
    TMP_Text TextoOpc(Transform padre, string nombre, float tam, TextAlignmentOptions al)
    {
        var go = new GameObject(nombre, typeof(RectTransform));
        go.transform.SetParent(padre, false);
        var t = go.AddComponent<TextMeshProUGUI>();
        t.font = LetraVHS() ?? subtitulo.font;
        t.fontSize = tam;
        t.alignment = al;
        // Hovering is detected from row rectangles, not raycasts, so the texts need not catch the
        // pointer.
        t.raycastTarget = false;
        return t;
    }
    // Panel de opciones: anclado abajo-centro, 940 de ancho; las filas se apilan de abajo arriba.
    RectTransform panelOpc;
    TMP_Text pieOpc, cabOpc;   // Pie (controles) y Cabecera (la pregunta)
    CanvasGroup grupoOpc;                 // fundido de entrada del panel
    AudioSource clicOpc;                 // clic suave al mover la selección
    /// <summary>
    /// The panel is built once. Rows are only ever added and reused, and rows beyond «n» are
    /// hidden.
    /// </summary>
    void MontarFilas(int n)
    {
        if (!panelOpc)
        {
            var go = new GameObject("Opciones", typeof(RectTransform), typeof(CanvasGroup));
            go.transform.SetParent(subtitulo.transform.parent, false);
            panelOpc = (RectTransform)go.transform;
            panelOpc.anchorMin = panelOpc.anchorMax = new Vector2(0.5f, 0f);
            panelOpc.pivot = new Vector2(0.5f, 0f);
            panelOpc.anchoredPosition = new Vector2(0, 105);
            panelOpc.sizeDelta = new Vector2(940, 10);
            grupoOpc = go.GetComponent<CanvasGroup>();
            // Pie: debajo de las filas: «1-5 · W S / RATÓN · …»
            pieOpc = TextoOpc(panelOpc, "Pie", subtitulo.fontSize * 1.05f, TextAlignmentOptions.Center);
            pieOpc.color = new Color(1f, 1f, 1f, 0.5f);
            RectTransform rp = pieOpc.rectTransform;
            rp.anchorMin = new Vector2(0, 0); rp.anchorMax = new Vector2(1, 0);
            rp.pivot = new Vector2(0.5f, 1f);
            rp.sizeDelta = new Vector2(0, 30);
            rp.anchoredPosition = new Vector2(0, -8);
            cabOpc = TextoOpc(panelOpc, "Cabecera", subtitulo.fontSize * 1.15f, TextAlignmentOptions.Left);
            cabOpc.color = new Color(0.93f, 0.93f, 0.9f, 0.95f);
            RectTransform rh = cabOpc.rectTransform;
            rh.anchorMin = new Vector2(0, 1); rh.anchorMax = new Vector2(1, 1);
            rh.pivot = new Vector2(0, 0);
            rh.sizeDelta = new Vector2(0, 30);
            // This position is a placeholder. Elegir sets the real height from the number of
            // options.
            rh.anchoredPosition = new Vector2(6, 8);     // se recoloca encima de la última fila al elegir
        }
        while (filasOpc.Count < n)
        {
            var go = new GameObject("Fila" + filasOpc.Count, typeof(RectTransform));
            go.transform.SetParent(panelOpc, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 0);     // se estira según el ancho del panel
            rt.pivot = new Vector2(0.5f, 0f);
            var fondo = go.AddComponent<Image>();
            fondo.raycastTarget = false;
            var hij = new GameObject("Barra", typeof(RectTransform));
            hij.transform.SetParent(go.transform, false);
            var barra = hij.AddComponent<Image>();  // barrita lateral
            barra.raycastTarget = false;
            RectTransform rb = (RectTransform)hij.transform;
            rb.anchorMin = new Vector2(0, 0); rb.anchorMax = new Vector2(0, 1);
            rb.pivot = new Vector2(0, 0.5f);
            rb.sizeDelta = new Vector2(5, 0);
            rb.anchoredPosition = Vector2.zero;
            TMP_Text txt = TextoOpc(go.transform, "Texto", subtitulo.fontSize * 1.38f, TextAlignmentOptions.MidlineLeft);
            txt.textWrappingMode = TextWrappingModes.Normal;   // multilínea
            RectTransform r = txt.rectTransform;
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
            r.offsetMin = new Vector2(28, 6);
            r.offsetMax = new Vector2(-24, -6);
            filasOpc.Add((fondo, barra, txt, rt));
        }
        for (int i = 0; i < filasOpc.Count; i++) filasOpc[i].rt.gameObject.SetActive(i < n);
    }
    /// <summary>
    /// Loads the clip on every call and does nothing if it is missing. The audio source is added on
    /// first use.
    /// </summary>
    void ClicOpc(float v)
    {
        var clip = Resources.Load<AudioClip>("Sonidos/linterna_clic");
        if (!clip) return;
        if (!clicOpc)
        {
            clicOpc = gameObject.AddComponent<AudioSource>();
            clicOpc.playOnAwake = false; clicOpc.spatialBlend = 0f;
        }
        clicOpc.PlayOneShot(clip, v);
    }

    // Opciones en texto apiladas de abajo arriba, con fundido y sacudida de entrada; se marcan con
    // W/S, flechas, rueda o ratón y se confirman con ENTER, el botón de usar, clic o 1-4.
    // El índice elegido queda en «Elegido».
    public System.Collections.IEnumerator Elegir(string[] es, string[] en)
    {
        int n = es.Length;
        MontarFilas(n);
        Elegido = -1;
        int sel = 0;
        panelOpc.gameObject.SetActive(true);
        grupoOpc.alpha = 0f;             // el panel va subiendo con fundido, no de golpe
        // The lock state and cursor are saved here and restored only when the coroutine runs to
        // the end.
        bool estabaBloqueado = Jugador.I && Jugador.I.Bloqueado;   // mientras se elige, cursor libre y jugador quieto
        var cursorAntes = Cursor.lockState; bool verAntes = Cursor.visible;
        if (Jugador.I) Jugador.I.Bloqueado = true;
        Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
        for (int i = 0; i < n; i++)          // de abajo arriba: la primera opción queda arriba
        {
            RectTransform r = filasOpc[i].rt;
            r.sizeDelta = new Vector2(0, 60);                    // 60 de alto
            // Rows are 60 tall on a 64 pitch. With 3 options, option 0 sits at y = 128 and option
            // 2 at y = 0.
            r.anchoredPosition = new Vector2(0, (n - 1 - i) * 64);
        }
        // texto de todas las opciones en mayúsculas, una por línea; la cabecera, encima de la última fila.
        var txt = new StringBuilder();
        for (int i = 0; i < n; i++)
            txt.Append((Idioma.Ingles ? en[i] : es[i]).ToUpperInvariant()).Append('\n');
        textoOpc = txt.ToString();
        // The top row's upper edge is n·64 − 4, and the header sits 8 above it. For n = 3 that is
        // 196.
        cabOpc.rectTransform.anchoredPosition = new Vector2(6, (n * 64) - 4 + 8);
        float t0 = Time.unscaledTime;
        Vector2 ratonAntes = Vector2.zero; bool primero = true;
        ClicOpc(0.35f);
        // Waiting one frame means presses from the frame that opened the panel are not read.
        yield return null;
        while (Elegido < 0)
        {
            float dt = Time.unscaledTime - t0;
            grupoOpc.alpha = Mathf.Clamp01(dt / 0.22f);
            // entrada: el panel da sacudidas durante un instante y luego queda quieto.
            panelOpc.anchoredPosition = new Vector2(dt < 0.18f ? Random.Range(-7f, 7f) : 0f, 105);
            // ---- selección: W/S/flechas, rueda, o mover el ratón encima de una fila.
            int prev = sel;
            // A non-negative value confirms at once, even while paused. It is clamped to the last
            // option and reset so it acts only once.
            if (Prueba.Elegir >= 0) { sel = Mathf.Min(Prueba.Elegir, n - 1); Prueba.Elegir = -1; Elegido = sel; }   // elección forzada por la prueba
            else if (!Menu.Pausado)   // con la pausa abierta, nada mueve estas opciones
            {
                var kb = UnityEngine.InputSystem.Keyboard.current;
                var ra = UnityEngine.InputSystem.Mouse.current;
                float rueda = ra?.scroll.ReadValue().y ?? 0f;
                if ((kb != null && (kb.wKey.wasPressedThisFrame || kb.upArrowKey.wasPressedThisFrame))
                    || Teclas.Pulsa(Teclas.A.Adelante) || rueda > 0.1f) sel = (sel + n - 1) % n;
                if ((kb != null && (kb.sKey.wasPressedThisFrame || kb.downArrowKey.wasPressedThisFrame))
                    || Teclas.Pulsa(Teclas.A.Atras)    || rueda < -0.1f) sel = (sel + 1) % n;
                // 1–4 eligen al instante
                if (kb != null && dt > 0.3f)
                {
                    var nums = new UnityEngine.InputSystem.Controls.KeyControl[] { kb.digit1Key, kb.digit2Key, kb.digit3Key, kb.digit4Key };
                    // Only as many digit keys as there are options, with 4 at most.
                    for (int i = 0; i < Mathf.Min(n, nums.Length); i++)
                        if (nums[i].wasPressedThisFrame) { sel = i; Elegido = i; }
                }
                if (ra != null)
                {                                                   // ratón: solo cuenta si se mueve sobre una fila
                    Vector2 m = ra.position.ReadValue();
                    int sobre = -1;
                    for (int i = 0; i < n; i++)
                        if (RectTransformUtility.RectangleContainsScreenPoint(filasOpc[i].rt, m, null)) sobre = i;
                    // Hover moves the selection only if the pointer moved more than one pixel, so
                    // a resting mouse does not undo keyboard choices.
                    if (sobre >= 0 && !primero && (m - ratonAntes).sqrMagnitude > 1f) sel = sobre;
                    // A click on a row picks that row. A click elsewhere confirms the current
                    // selection.
                    if (Elegido < 0 && ra.leftButton.wasPressedThisFrame && dt > 0.3f) Elegido = sobre >= 0 ? sobre : sel;  // clic (no en el fundido)
                    ratonAntes = m; primero = false;
                }
                if (Elegido < 0 && dt > 0.3f)
                {
                    if ((kb != null && (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame))
                        || Teclas.Pulsa(Teclas.A.Usar)) Elegido = sel;
                }
            }
            if (sel != prev) { ClicOpc(0.22f); }
            for (int i = 0; i < n; i++)                           // las filas se quedan QUIETAS (sin parpadeo)
            {
                var f = filasOpc[i];
                bool on = i == sel;
                f.fondo.color = on ? new Color(0.90f, 0.90f, 0.86f, 0.96f) : new Color(0f, 0f, 0f, 0.84f);       // negro 84% si no está marcada
                f.barra.color = new Color(1f, 1f, 1f, 0f);   // barra lateral invisible (el fondo claro ya marca)
                f.txt.color = on ? new Color(0.03f, 0.03f, 0.04f) : new Color(0.90f, 0.90f, 0.86f, 0.7f);   // seleccionada: negro sobre blanco
                f.txt.text = (on ? "> " : "  ") + (i + 1) + ". " + (Idioma.Ingles ? en[i] : es[i]).ToUpperInvariant();   // numerada al estilo terminal
                // Overrides the 28-unit left inset from MontarFilas on every frame.
                f.txt.rectTransform.offsetMin = new Vector2(18, 4);     // hueco para el «>»
                f.rt.localScale = Vector3.one;
                // Each row has about a 1.5% chance per frame of a shift of up to 4 units, which is
                // undone on the next frame.
                f.rt.anchoredPosition = new Vector2(Random.value < 0.015f ? Random.Range(-4f, 4f) : 0f,
                    f.rt.anchoredPosition.y);                    // algún tirón suelto, como de nieve
            }
            // cabecera con cursor parpadeante + pie con los controles.
            bool cursor = Mathf.Repeat(Time.unscaledTime, 0.9f) < 0.55f;   // cursor parpadeante
            cabOpc.text = (Idioma.Ingles ? "WHAT DO YOU SAY?" : "¿QUÉ LE DICES?") + (cursor ? "_" : "");
            string mb = Teclas.N(Teclas.A.Usar);                 // nombre de la tecla o botón de usar
            pieOpc.text = Idioma.Ingles
                ? $"1-{n} / W S / MOUSE      {mb} / CLICK = ANSWER"
                : $"1-{n} / W S / RATÓN      {mb} / CLIC = RESPONDER";
            yield return null;
        }
        ClicOpc(0.45f);                  // el «sí» de la elección
        // Eco rápido antes de cerrar: la elegida parpadea y las demás se desvanecen.
        for (float tp = 0; tp < 0.25f; tp += Time.unscaledDeltaTime)
        {
            for (int i = 0; i < n; i++)
            {
                var f = filasOpc[i];
                bool on = i == Elegido;
                f.fondo.color = on ? ((int)(tp / 0.06f) % 2 == 0
                        ? new Color(0.90f, 0.90f, 0.86f, 0.96f) : new Color(0f, 0f, 0f, 0.8f))
                        : new Color(0f, 0f, 0f, 0.72f * (1 - tp / 0.25f));
                if (on) f.txt.color = (int)(tp / 0.06f) % 2 == 0 ? new Color(0.03f, 0.03f, 0.04f) : new Color(0.90f, 0.90f, 0.86f);
                if (!on) f.txt.alpha = 0.5f * (1 - tp / 0.25f);
            }
            panelOpc.anchoredPosition = new Vector2(tp < 0.08f ? Random.Range(-5f, 5f) : 0f, 105);
            yield return null;
        }
        grupoOpc.alpha = 1f;
        panelOpc.gameObject.SetActive(false);
        // Puts the cursor and the player lock back as they were before the choice, not simply
        // unlocked.
        Cursor.lockState = cursorAntes; Cursor.visible = verAntes;
        if (Jugador.I) Jugador.I.Bloqueado = estabaBloqueado;
    }

    /// <summary>
    /// «ActualES» is left set, so the next Update clears it and still adds the 0.45 s gap before
    /// the next line.
    /// </summary>
    public void Saltar()
    {
        cola.Clear();
        if (voz) voz.Stop();
        hasta = 0f;
        subtitulo.text = "";
    }

    // Indicador para saltarse la cinemática, abajo a la derecha. progreso: 0…1 la llena,
    // negativo la oculta. «Mantén ESPACIO para saltar» + barra de 10 «|» que se va llenando.
    public void Pista(float progreso)
    {
        if (!pista)
        {
            pista = Instantiate(subtitulo.gameObject, subtitulo.transform.parent).GetComponent<TMP_Text>();
            pista.name = "Pista_saltar";
            RectTransform r = pista.rectTransform;
            r.anchorMin = r.anchorMax = new Vector2(1f, 0f);
            r.pivot = new Vector2(1f, 0f);
            r.anchoredPosition = new Vector2(-40, 30);
            r.sizeDelta = new Vector2(600, 50);
            // «tamLetra» is known only after ModoIntro has run once. Until then the size is 22.
            pista.fontSize = tamLetra > 0 ? tamLetra * 0.7f : 22;
            pista.alignment = TextAlignmentOptions.BottomRight;
        }
        pista.gameObject.SetActive(progreso >= 0f);
        if (progreso < 0f) return;
        // Ten bars. For example, a progress of 0.3 fills 3.
        int n = Mathf.Clamp(Mathf.RoundToInt(progreso * 10), 0, 10);
        pista.text = (Idioma.Ingles ? "Hold SPACE to skip  " : "Mantén ESPACIO para saltar  ")
                   + new string('|', n) + "<alpha=#40>" + new string('|', 10 - n);
        // Opacity rises from 0.55 when empty to 1 when full.
        pista.alpha = 0.55f + 0.45f * progreso;
    }

    // ----- Letras grandes (la intro al empezar): el texto va centrado en pantalla, más grande,
    // siempre con subtítulos y cada frase aparece con un fundido. Al apagar el modo, todo vuelve
    // a su sitio de abajo.
    RectTransform cajaRT;
    Vector2 aMin, aMax, pos, tam;
    float tamLetra;
    TextAlignmentOptions alin;
    bool guardado;
    public bool intro;

    public void ModoIntro(bool on)
    {
        RectTransform r = subtitulo.rectTransform;
        // The original layout is saved only on the first call, so repeated calls with «on» never
        // overwrite it with the intro layout.
        if (!guardado)
        {
            aMin = r.anchorMin; aMax = r.anchorMax;
            pos = r.anchoredPosition; tam = r.sizeDelta;
            tamLetra = subtitulo.fontSize; alin = subtitulo.alignment;
            guardado = true;
        }
        intro = on;
        if (on)
        {
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            r.anchoredPosition = new Vector2(0, -20);
            r.sizeDelta = new Vector2(1300, 320);
            subtitulo.fontSize = tamLetra * 1.45f;
            subtitulo.alignment = TextAlignmentOptions.Center;
        }
        else
        {
            r.anchorMin = aMin; r.anchorMax = aMax;
            r.anchoredPosition = pos; r.sizeDelta = tam;
            subtitulo.fontSize = tamLetra;
            subtitulo.alignment = alin;
            // Reset because the intro fades each line in from zero.
            subtitulo.alpha = 1f;
        }
    }

    // Volumen de la voz del narrador (0…1 aprox.) y a cuánto suena AHORA mismo (para la boca).
    public float Volumen { get; private set; }
    readonly float[] muestras = new float[256];
    public string ActualES { get; private set; }   // lo que dice la voz ahora mismo (para la boca por trocitos)
    float hasta;                      // hasta cuándo deja leer el subtítulo
    void Update()
    {
        if (voz && voz.isPlaying)                 // energía de la voz que suena, para mover la boca
        {
            voz.GetOutputData(muestras, 0);
            float s = 0;
            foreach (float x in muestras) s += x * x;
            // Root mean square of the last 256 samples of the first channel. A full-scale sine
            // gives about 0.71.
            Volumen = Mathf.Sqrt(s / muestras.Length);
        }
        else Volumen = 0f;
        // At 1.2 per second a line fades in over about 0.83 s. It uses scaled time, as do the line
        // timings, so narration stalls while time is stopped.
        if (intro) subtitulo.alpha = Mathf.MoveTowards(subtitulo.alpha, 1f, Time.deltaTime * 1.2f);
        if (Time.time < hasta) return;            // sigue leyéndose
        // After each line, the subtitle is cleared and a 0.45 s gap passes before the next line is
        // dequeued.
        if (subtitulo.text != "" || ActualES != null)
        {
            subtitulo.text = "";
            ActualES = null;
            hasta = Time.time + 0.45f;            // pausa entre frases
            return;
        }
        if (cola.Count == 0) return;
        var (es, en, clip, dur) = cola.Dequeue();
        // Always the Spanish text, even when the subtitle shows English or nothing.
        ActualES = es;                            // lo dicho en español
        subtitulo.text = Menu.Subtitulos || intro ? (Idioma.Ingles ? en : es) : "";  // opción Subtítulos; la intro siempre los lleva
        if (intro) subtitulo.alpha = 0f;          // cada frase de la intro aparece con fundido
        if (voz)                              // cada vez que el narrador habla, su voz entra CENTRADA
        {
            voz.spatialBlend = 0f;
            // Si el Sheriff habla por radio → filtro de teléfono; en otro caso, voz limpia.
            bool tele = Telefono && es != null && es.StartsWith("SHERIFF:");
            // The three filters are added to the voice object once, then switched on or off for
            // each line.
            if (!paso)
            {
                paso = voz.gameObject.AddComponent<AudioHighPassFilter>();
                paso.cutoffFrequency = 420f;
                bajo = voz.gameObject.AddComponent<AudioLowPassFilter>();
                bajo.cutoffFrequency = 2900f;
                sucio = voz.gameObject.AddComponent<AudioDistortionFilter>();
                sucio.distortionLevel = 0.42f;
            }
            paso.enabled = bajo.enabled = sucio.enabled = tele;
        }
        if (clip && voz)                          // voz en off del narrador, y los subtítulos siguen
        {
            voz.clip = clip;
            voz.Play();
        }
        // A line lasts at least its clip plus 0.5 s. Without a clip it lasts 2 s plus 0.07 s per
        // shown character, so 40 characters give 4.8 s. With subtitles off, that text is empty and
        // the line lasts 2 s.
        hasta = Time.time + Mathf.Max(dur, clip ? clip.length + 0.5f : 2f + 0.07f * subtitulo.text.Length);
    }
}
