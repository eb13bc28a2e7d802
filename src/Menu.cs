/*
 * Builds one overlay canvas in code that serves as both the start menu and the in-game pause menu,
 * and keeps the player's options in PlayerPrefs. The string in pantalla picks a screen. Each
 * screen change goes through Pintar, which destroys the panel's children and rebuilds rows with
 * Titulo, Boton, Opcion, Desliza, Linea and Nota, stacking them with the y cursor and collecting
 * the selectable ones in filas. Update reads the keyboard to move sel, change or press the current
 * row and route Escape, while mouse input arrives through EventTrigger entries added to each row.
 * Option changes write a key and call AplicarGuardado, which pushes every saved setting to audio,
 * the player, shaders and the URP asset. Pausing sets Time.timeScale to 0, so animations and waits
 * here use unscaled or realtime clocks.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Menú principal + pausa. Todo construido en código y con las mismas
/// barras de cinta que los vídeos.
///     Escape en el juego abre/cierra la pausa y para el tiempo.
/// </summary>
public class Menu : MonoBehaviour
{
    /// <summary>
    /// The single live instance, set in Awake; a second Menu destroys its own GameObject, and
    /// ReiniciarEstaticos clears it when Play mode starts.
    /// </summary>
    public static Menu I;

    /// <summary>Al empezar partida elegida desde el menú (cap = capítulo).</summary>
    public System.Action<int> AlEmpezar;

    TMP_FontAsset fuente; // fuente del juego, para que lo escrito se lea igual que el resto
    Canvas canvas; RectTransform panel; CanvasGroup grupo; Image fondo;
    Image lineas; // rayas de cinta vieja sobre el fondo
    Image banda;  // banda de tracking que recorre la pantalla
    readonly List<Image> rayas = new List<Image>();
    static bool aplicarRetro; // el próximo AplicarGuardado mira (y consume) este flag
    TMP_Text rec, hora, marca, ayuda;
    /// <summary>
    /// Accumulates unscaled seconds from the first Update, so it keeps growing during pause. It
    /// drives the REC blink, the clock, the tracking band and the background motion handed to Guion
    /// in LateUpdate.
    /// </summary>
    float parpadeo = 0; // contador para el REC que parpadea como una cámara vieja
    AudioSource clic;

    /// <summary>
    /// Pintar builds "principal", "logros", "archivo", "pausa", "teclas" or "capitulos" by name;
    /// any other value, "opciones" included, falls through to the options screen.
    /// </summary>
    string pantalla = "principal";
    readonly List<Fila> filas = new List<Fila>();
    /// <summary>
    /// Index into filas of the highlighted row. It can be -1 right after Pintar when a screen has
    /// no active row, and Update clamps it back to 0 before use.
    /// </summary>
    int sel;
    /// <summary>
    /// Titulo resets it, and each row builder places its element at y and then subtracts its own
    /// height, so rows stack downward in call order.
    /// </summary>
    float y;                  // cursor de maquetado
    /// <summary>
    /// Static so other code can read Pausado without a reference; cleared by Reiniciar,
    /// MostrarPrincipal, Cerrar and the Play-mode reset.
    /// </summary>
    static bool pausado;
    public static bool Pausado => pausado;

    /// <summary>
    /// Clears only the flag; time scale, audio pause, cursor and canvas are left as they are.
    /// </summary>
    public static void Reiniciar() { pausado = false; }

    // Los estáticos se reinician al entrar en modo Play aunque no se recargue el dominio.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ReiniciarEstaticos() { pausado = false; EnMenu = false; I = null; }

    int marcoTecla;    // frame en que se pidió cambiar una tecla; evita que la misma pulsación que la eligió la cierre
    /// <summary>
    /// True only between MostrarPrincipal and Cerrar. Atras, Update, LateUpdate and the tape music
    /// checks use it to tell the start menu from the pause menu.
    /// </summary>
    public static bool EnMenu { get; private set; }

    /// <summary>
    /// Positions and widths here are in units of the 1920×1080 reference resolution set on the
    /// CanvasScaler in Awake.
    /// </summary>
    static float X0 => 150f;        // margen izquierdo
    static float ANCHO => 900f;     // ancho de fila de las opciones
    /// <summary>
    /// Overwritten from PlayerPrefs on every AplicarGuardado.
    /// </summary>
    public static bool Subtitulos = true;
    /// <summary>
    /// Indexed by chapter 0 to 7; entries 0 and 1 hold the same title. Night 1 (chapter 8) has no
    /// entry here and is named separately in NombreCap and on the chapters screen.
    /// </summary>
    public static readonly string[] CAP_ES = { "Día 1 · La llegada", "Día 1 · La llegada", "Día 2 · Barro", "Noche 2 · Pasos", "Día 3 · El ático", "Noche 3 · Arándanos", "Día 4 · Tablas", "Noche 4 · Llaman a la puerta" };
    public static readonly string[] CAP_EN = { "Day 1 · The arrival", "Day 1 · The arrival", "Day 2 · Mud", "Night 2 · Footsteps", "Day 3 · The attic", "Night 3 · Blueberries", "Day 4 · Boards", "Night 4 · A knock at the door" };

    // ------------------------------------------------------------------
    // Datos guardados (PlayerPrefs)
    // ------------------------------------------------------------------
    public static int CapituloGuardado
    {
        // Furthest chapter reached, 0 when nothing was ever saved.
        get => PlayerPrefs.GetInt("capitulo", 0);
        // Only ever raises the stored value: setting 3 while 5 is stored changes nothing, so
        // replaying an earlier chapter never lowers progress.
        set { if (value > PlayerPrefs.GetInt("capitulo", 0)) { PlayerPrefs.SetInt("capitulo", value); PlayerPrefs.Save(); } }
    }
    /// <summary>
    /// These getters read PlayerPrefs on every access, so a value written by Pon is seen at once.
    /// The second argument is the default used until the key exists.
    /// </summary>
    static float Vol => PlayerPrefs.GetFloat("volumen", 0.9f);
    static float VolVoces => PlayerPrefs.GetFloat("vol_voces", 1f);
    static float VolEfectos => PlayerPrefs.GetFloat("vol_efectos", 1f);
    static float Brillo => PlayerPrefs.GetFloat("brillo", 1f);
    static float TamSub => PlayerPrefs.GetFloat("tam_sub", 1f); // escala del subtítulo

    /// <returns>0 baja, 1 media, 2 alta</returns>
    // Gráficas integradas o con poca memoria van a baja.
    static int CalidadAuto()
    {
        // A null device name becomes an empty string so Contains can run, and lower-casing makes
        // the matches case-insensitive.
        string g = (SystemInfo.graphicsDeviceName ?? "").ToLowerInvariant();
        int mb = SystemInfo.graphicsMemorySize;
        // Tier 0 for any of the listed name fragments or under 2500 MB of video memory; otherwise
        // 1 under 6000 MB, else 2. For example, a card with none of the fragments reporting 4096
        // MB gets 1, and one reporting 8192 MB gets 2.
        int c = (g.Contains("intel") || g.Contains("uhd") || g.Contains("iris")
              || g.Contains("vega") || g.Contains("radeon(tm) graphics")
              || g.Contains("radeon graphics") || mb < 2500) ? 0
              : mb < 6000 ? 1 : 2;
        Debug.Log($"[Calidad] automática: {c} ({SystemInfo.graphicsDeviceName}, {mb} MB)");
        return c;
    }

    /// <summary>
    /// Stored tier: 0 low, 1 medium, 2 high, 3 very low. Detection never returns 3; that tier is
    /// only reached through the options screen.
    /// </summary>
    static int Calidad
    {
        get
        {
            // Primera vez: detectar.
            if (!PlayerPrefs.HasKey("calidad")) { PlayerPrefs.SetInt("calidad", CalidadAuto()); PlayerPrefs.Save(); }
            // The first read writes and saves the detected tier, so detection runs once per
            // machine. Later reads are clamped to 0..3, so any out-of-range stored value still
            // indexes the four-entry arrays safely.
            return Mathf.Clamp(PlayerPrefs.GetInt("calidad", 2), 0, 3);
        }
    }
    /// <summary>Aplica las opciones guardadas: sensibilidad, idioma, volúmenes,
    /// imagen y calidad gráfica.</summary>
    public static void AplicarGuardado()
    {
        // 0.09 is the default sensitivity and also the 100% reference shown on the options screen.
        float s = PlayerPrefs.GetFloat("sensibilidad", 0.09f);
        // Rewrites the same value and copies it to the player and every Coche.
        PonerSens(s);
        Idioma.Ingles = PlayerPrefs.GetInt("ingles", 0) == 1;
        Subtitulos = PlayerPrefs.GetInt("subtitulos", 1) == 1;
        // Master manda sobre todo y Efectos lleva lo suyo encima; la voz se
        // compensa para que no baje con los efectos.
        float efectos = Mathf.Max(0.02f, VolEfectos);
        // Worked example: with master 0.9 and effects 0.5 the listener plays at 0.45. A voices
        // setting of 0.4 gives the narrator source 0.8, heard at 0.9 × 0.5 × 0.8 = 0.36, which
        // equals master × voices. Clamp01 limits the compensation once voices exceed effects. The
        // 0.02 floor keeps the division finite when effects is 0.
        AudioListener.volume = Vol * efectos;
        if (Narrador.I && Narrador.I.voz) Narrador.I.voz.volume = Mathf.Clamp01(VolVoces / efectos);
        if (Narrador.I && Narrador.I.subtitulo)
            Narrador.I.subtitulo.rectTransform.localScale = Vector3.one * TamSub;
        Shader.SetGlobalFloat("_TI_Brillo", Brillo);
        // Invertir vertical y balanceo se leen en el propio Jugador
        Jugador.InvY = PlayerPrefs.GetInt("invertir_y", 0) == 1 ? -1f : 1f;
        Jugador.Balanceo = PlayerPrefs.GetInt("balanceo", 1) == 1;
        // FOV is pushed only once it has been saved, so until the option is first changed the
        // player keeps its own value.
        if (Jugador.I && PlayerPrefs.HasKey("fov")) Jugador.I.PonerFov(PlayerPrefs.GetFloat("fov", Jugador.FovDefecto));

        Guion.AplicarImagen(); // grano/viñeta según el filtro

        // Raised here and consumed by the last step, so the retro filter is applied after the
        // render-pipeline settings on every call.
        aplicarRetro = true;
        if (!Application.isEditor) // en editor queda la calidad del proyecto
        {
            // Only a URP asset is changed; with any other pipeline the scale, shadow and MSAA
            // steps are skipped.
            if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
            {
                int q = Calidad;
                // Each array is indexed by tier. Tier 1 gives render scale 0.85, shadow distance
                // 30 and 2× MSAA. Tier 3 gives scale 0.5, shadow distance 0 and no MSAA.
                urp.renderScale =    new[] { 0.7f, 0.85f, 1f, 0.5f }[q]; // el 4.º es la calidad muy baja
                urp.shadowDistance = new[] { 18f, 30f, 45f, 0f }[q];
                urp.msaaSampleCount =new[] { 1, 2, 4, 1 }[q];
            }
            PonerSSAO(Calidad != 3); // la muy baja no lleva la pasada de SSAO
        }
        // The retro level is clamped to 0..3 with 2 as default, matching the range offered on the
        // options screen.
        if (aplicarRetro) { aplicarRetro = false; Guion.AplicarRetro(Mathf.Clamp(PlayerPrefs.GetInt("retro", 2), 0, 3)); }
    }
    /// <summary>Activa/desactiva la SSAO en todos los renderers del asset.</summary>
    static void PonerSSAO(bool si)
    {
        // Any exception from the reflection or the renderers becomes a warning, so AplicarGuardado
        // carries on past this step.
        try
        {
            var asset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            if (!asset) return;
            // The renderer list is a non-public field of the URP asset read by reflection. If the
            // field is missing, the ?. chain yields null and the method returns without changing
            // anything.
            var lista = typeof(UniversalRenderPipelineAsset)
                .GetField("m_RendererDataList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?
                .GetValue(asset) as ScriptableRendererData[];
            if (lista == null) return;
            // Every renderer in the list is visited, and features are matched by type name, so the
            // SSAO feature type is never referenced directly.
            foreach (var rd in lista)
                if (rd)
                    foreach (var f in rd.rendererFeatures)
                        if (f && f.GetType().Name == "ScreenSpaceAmbientOcclusion")
                            f.SetActive(si); // no lo destruye: solo evita que el pass se pinte
        }
        catch (System.Exception e) { Debug.LogWarning("[Calidad] SSAO: " + e.Message); }
    }

    /// <summary>
    /// Writes one float and reapplies every setting; used by the sliders and the FOV option. It
    /// does not call PlayerPrefs.Save, which happens when Atras leaves the screen.
    /// </summary>
    static void Pon(string k, float v) { PlayerPrefs.SetFloat(k, v); AplicarGuardado(); }
    /// <summary>
    /// Writes without saving, then copies the value to the player and to every Coche, inactive ones
    /// included, so a vehicle enabled later already has it.
    /// </summary>
    public static void PonerSens(float s)
    {
        PlayerPrefs.SetFloat("sensibilidad", s);
        if (Jugador.I) Jugador.I.sensibilidad = s;
        foreach (var c in FindObjectsByType<Coche>(FindObjectsInactive.Include)) c.sensibilidad = s;
    }
    string Si(bool b) => b ? (Idioma.Ingles ? "ON" : "SÍ") : (Idioma.Ingles ? "OFF" : "NO");
    /// <summary>
    /// 8 is the only index outside the arrays and gets its own title; any other value is clamped to
    /// 0..7, so 9 names chapter 7 and -1 names chapter 0.
    /// </summary>
    string NombreCap(int c) => c == 8 ? (Idioma.Ingles ? "Night 1 · The recording" : "Noche 1 · La grabación")
                                      : (Idioma.Ingles ? CAP_EN : CAP_ES)[Mathf.Clamp(c, 0, 7)];

    // ------------------------------------------------------------------
    void Awake()
    {
        // Singleton guard: a later copy removes its whole GameObject and stops before building a
        // second canvas.
        if (I && I != this) { Destroy(gameObject); return; }
        I = this;
        // Sin esto ningún botón recibe eventos
        if (!FindFirstObjectByType<EventSystem>())
            new GameObject("EventSystem", typeof(EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
        // La fuente se saca de los textos que ya hay en escena, para que el
        // menú cuadre con el resto
        fuente = FindObjectsByType<TMP_Text>(FindObjectsInactive.Include).Select(t => t.font)
                    .FirstOrDefault(f => f && f.name.ToLower().Contains("vt323"));
        // Falls back to the TextMesh Pro default font when no text in the scene uses the matching
        // font.
        if (!fuente) fuente = TMP_Settings.defaultFontAsset;

        // Capa propia encima de todo
        var go = new GameObject("Menu_UI", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        go.transform.SetParent(transform, false);
        canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sort order 500 puts this overlay above overlay canvases with lower orders.
        canvas.sortingOrder = 500;
        var esc = go.GetComponent<CanvasScaler>();
        // Scales with screen size against 1920×1080, weighing width and height equally, so every
        // layout number in this class is in reference units.
        esc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        esc.referenceResolution = new Vector2(1920, 1080);
        esc.matchWidthOrHeight = 0.5f;
        grupo = go.AddComponent<CanvasGroup>();

        // Children draw in creation order, later ones on top: backdrop, side shadow, scan lines,
        // row panel, corner texts, tracking band, stripes, then the brand line. The band and
        // stripes therefore pass over the menu rows.
        fondo = Img(go.transform, "Fondo", new Color(0.02f, 0.03f, 0.05f, 1f));
        Llenar(fondo.rectTransform);
        // The gradient sprite covers the left 62% of the screen once anchorMax is set, darkening
        // the area behind the rows.
        var sombra = Img(go.transform, "Sombra", Color.white); sombra.raycastTarget = false;
        sombra.sprite = Degradado();
        Llenar(sombra.rectTransform); sombra.rectTransform.anchorMax = new Vector2(0.62f, 1);

        // las líneas y el contenido se pintan encima del fondo creado justo antes
        lineas = Img(go.transform, "Lineas_tele", new Color(1, 1, 1, 0.5f));
        lineas.raycastTarget = false;
        lineas.sprite = LineasTele();
        lineas.type = Image.Type.Tiled;
        Llenar(lineas.rectTransform);

        panel = new GameObject("Panel", typeof(RectTransform)).GetComponent<RectTransform>();
        panel.SetParent(go.transform, false);
        Llenar(panel);
        rec = Txt(go.transform, "", 34, TextAlignmentOptions.TopLeft);
        // Ancla pins each corner text to its own screen corner, offset 70 and 50 units inward.
        Ancla(rec.rectTransform, new Vector2(0f, 1f), new Vector2(70, -50), new Vector2(600, 60));
        hora = Txt(go.transform, "", 34, TextAlignmentOptions.BottomRight);
        Ancla(hora.rectTransform, new Vector2(1f, 0f), new Vector2(-70, 50), new Vector2(700, 90));
        ayuda = Txt(go.transform, "", 24, TextAlignmentOptions.BottomLeft);
        Ancla(ayuda.rectTransform, new Vector2(0f, 0f), new Vector2(70, 50), new Vector2(1100, 40));
        ayuda.alpha = 0.4f;
        // Banda de tracking y rayas se mueven con el tiempo (ver Update)
        banda = Img(go.transform, "Banda_tracking", new Color(0.8f, 0.85f, 0.9f, 0.03f));
        banda.raycastTarget = false;
        banda.rectTransform.anchorMin = new Vector2(0, 1); banda.rectTransform.anchorMax = new Vector2(1, 1);
        // A 46-unit strip pinned to the top edge; Update moves it downward every frame.
        banda.rectTransform.pivot = new Vector2(0.5f, 0.5f); banda.rectTransform.sizeDelta = new Vector2(0, 46);
        // Five stripe images are created once and restyled by Update each frame. In pause, the
        // first two of them become the wide tracking bands.
        for (int i = 0; i < 5; i++)
        {
            var raya = Img(go.transform, "Raya", new Color(1, 1, 1, 0.04f));
            raya.raycastTarget = false;
            rayas.Add(raya);
            raya.rectTransform.anchorMin = new Vector2(0, 0.5f); raya.rectTransform.anchorMax = new Vector2(1, 0.5f);
            raya.rectTransform.sizeDelta = new Vector2(0, 2);
        }
        marca = Txt(go.transform, "", 26, TextAlignmentOptions.TopRight);
        Ancla(marca.rectTransform, new Vector2(1, 1), new Vector2(-70, -50), new Vector2(ANCHO, 50));
        marca.color = new Color(1f, 0.55f, 0.12f);
        marca.characterSpacing = 8;

        clic = gameObject.AddComponent<AudioSource>();
        // ignoreListenerPause lets the menu sounds play on the pause screen, where
        // AudioListener.pause is set.
        clic.ignoreListenerPause = true;
        clic.spatialBlend = 0;
        clic.playOnAwake = false;

        // Saved options take effect once at startup, before any screen is shown.
        AplicarGuardado();
    }

    /// <summary>Sprite 4×4 de líneas horizontales, en mosaico sobre el fondo.</summary>
    static Sprite LineasTele()
    {
        // Point filtering and Repeat wrap keep the tiny pattern sharp when the Image tiles it
        // across the screen.
        Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Repeat };
        // Rows 0 and 1 are black at 0.34 alpha and rows 2 and 3 transparent, so tiling gives two
        // dark pixel rows in every four.
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 4; x++)
                t.SetPixel(x, y, new Color(0, 0, 0, y < 2 ? 0.34f : 0));
        t.Apply();
        return Sprite.Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
    }

    /// <summary>
    /// A 64×1 horizontal gradient that the Sombra image stretches across the left side of the
    /// screen.
    /// </summary>
    static Sprite Degradado()
    {
        Texture2D t = new Texture2D(64, 1, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        for (int i = 0; i < 64; i++)
        {
            float a = 1 - i / 63f;                             // 1 a la izquierda → 0 a la derecha
            // Smoothstep with a 0.82 peak: pixel 0 gets alpha 0.82, pixel 63 gets 0, and the
            // middle (a = 0.5) gets 0.41, with flat slopes at both ends.
            a = 0.82f * a * a * (3 - 2 * a);                   // smoothstep
            t.SetPixel(i, 0, new Color(0f, 0f, 0.01f, a));
        }
        t.Apply();
        return Sprite.Create(t, new Rect(0, 0, 64, 1), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Loads the clip from Resources under "Sonidos/" on every call and plays it with v as the
    /// volume scale. It stays silent when the clip is missing or before Awake has created the
    /// source. Pitch varies by ±4% on each play.
    /// </summary>
    void Sonido(string n, float v)
    {
        AudioClip c = Resources.Load<AudioClip>("Sonidos/" + n);
        if (c && clic) { clic.pitch = Random.Range(0.96f, 1.04f); clic.PlayOneShot(c, v); }
    }

    // ------------------------------------------------------------------
    // Principal y pausa
    // ------------------------------------------------------------------
    public void MostrarPrincipal()
    {
        // Puts the game in menu state: normal time, unpaused audio, player blocked, cursor free.
        EnMenu = true;
        pausado = false;
        Time.timeScale = 1;
        AudioListener.pause = false;
        if (Jugador.I) Jugador.I.Bloqueado = true;   // en el menú el jugador no se mueve ni usa nada
        canvas.enabled = true;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        var guion = FindAnyObjectByType<Guion>();
        // The result of FondoMenu(true) decides the backdrop: at 0.18 alpha the background scene
        // shows through; otherwise the backdrop is fully opaque.
        bool distante = guion && guion.FondoMenu(true);      // con escena de fondo, el velo casi transparente
        fondo.color = distante ? new Color(0.01f, 0.02f, 0.04f, 0.18f)
                               : new Color(0.02f, 0.03f, 0.05f, 1f);
        Logros.Retener = false;
        Musica.Tension(0);
        Musica.Tema("musica_menu", 0.55f, true);
        pantalla = "principal";
        // Each visit to the start screen puts the cursor back on the top row.
        sel = 0;
        Pintar();
    }

    /// <summary>
    /// Hides the canvas and returns to play state, with time and audio resumed and the cursor
    /// locked and hidden. The background scene is released only when closing from the start menu,
    /// since only MostrarPrincipal took it.
    /// </summary>
    void Cerrar()
    {
        canvas.enabled = false;
        pausado = false;
        Time.timeScale = 1;
        AudioListener.pause = false;
        if (EnMenu) { var g = FindAnyObjectByType<Guion>(); if (g) g.FondoMenu(false); }
        EnMenu = false;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// Public entry to the private Empezar for callers outside the menu.
    /// </summary>
    public void PruebaEmpezar(int cap) { Empezar(cap); }

    /// <summary>
    /// Order matters. PararCinta may restart the menu theme while EnMenu is still true, so
    /// Musica.Tema(null) comes after it. Cerrar then clears EnMenu before AlEmpezar hands over to
    /// the game.
    /// </summary>
    void Empezar(int cap)
    {
        Sonido("cinta_corte", 0.5f);
        PararCinta();
        Musica.Tema(null, 0.6f, true);
        Cerrar();
        AlEmpezar?.Invoke(cap);
    }

    /// <summary>
    /// True freezes time and audio and shows the pause screen over a 0.42-alpha backdrop, leaving
    /// the game visible. False goes through Cerrar. The cut sound plays either way, because clic
    /// ignores the listener pause.
    /// </summary>
    void Pausar(bool si)
    {
        Sonido("cinta_corte", 0.45f);
        if (si) { pausado = true; Time.timeScale = 0; AudioListener.pause = true; canvas.enabled = true;
            fondo.color = new Color(0.01f, 0.015f, 0.03f, 0.42f);
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true; pantalla = "pausa"; sel = 0; Pintar(); }
        else Cerrar();
    }

    /// <summary>
    /// Public entry to Pausar for callers outside the menu.
    /// </summary>
    public void PruebaPausa(bool si) { Pausar(si); }

    /// <summary>
    /// Changes screen, stopping any archive tape and putting the cursor back on the top row.
    /// </summary>
    public void Ir(string p) { PararCinta(); pantalla = p; sel = 0; Pintar(); }

    // ------------------------------------------------------------------
    // Visor y voz del archivo
    // ------------------------------------------------------------------
    RawImage visorArchivo;  // foto del objeto a gran tamaño en la pantalla del Archivo
    /// <summary>
    /// Caption under the archive image; like visorArchivo it is rebuilt with the archive screen.
    /// </summary>
    TMP_Text pieArchivo;
    AudioSource vozCinta;   // para poder cortar una cinta si se le da a otra
    Coroutine escuchaArchivo;
    /// <summary>
    /// Entry currently in the viewer; VerArchivo compares against it to skip rebuilding for the
    /// same entry.
    /// </summary>
    Archivo.C viendo;

    /// <summary>
    /// Goes up one level and does nothing on the start screen. From pause it resumes the game. From
    /// the key screen it cancels any pending capture and returns to options. Every other screen
    /// saves PlayerPrefs and returns to the start or pause screen, depending on EnMenu.
    /// </summary>
    void Atras()
    {
        if (pantalla == "principal") return;
        if (pantalla == "pausa") { Pausar(false); return; }     // estaba abierto sobre el juego: se sale entero
        if (pantalla == "teclas") { esperandoTecla = -1; PlayerPrefs.Save(); Sonido("linterna_clic", 0.35f); Ir("opciones"); return; }
        PlayerPrefs.Save(); Sonido("linterna_clic", 0.35f);
        Ir(EnMenu ? "principal" : "pausa");                     // de opciones vuelves a donde estabas
    }

    int esperandoTecla = -1;   // fila (Teclas.A) cuya tecla se está cambiando, o -1

    void Update()
    {
        // Cambiar una tecla gana a todo lo demás; Escape cancela
        if (esperandoTecla >= 0)
        {
            var k = Keyboard.current;
            // marcoTecla holds the frame of the click that started the capture. Requiring a later
            // frame ignores the Enter or Space that chose the row.
            if (k != null && Time.frameCount > marcoTecla)   // descarta la pulsación que abrió la espera
            {
                if (k.escapeKey.wasPressedThisFrame) { esperandoTecla = -1; Pintar(); return; }
                // The first non-Escape key pressed this frame is bound, and the loop stops after
                // it.
                foreach (var c in k.allKeys)   // alguna tecla puede venir null
                    if (c != null && c.wasPressedThisFrame && c.keyCode != Key.Escape)
                    { Teclas.Poner((Teclas.A)esperandoTecla, c.keyCode); esperandoTecla = -1; Sonido("linterna_clic", 0.4f); Pintar(); break; }
            }
            // While a capture is pending, the rest of Update is skipped, including the animations,
            // row navigation and Escape handling.
            return;
        }
        // Unscaled time, so the tape effects keep moving on the pause screen while timeScale is 0.
        parpadeo += Time.unscaledDeltaTime;
        var kb = Keyboard.current;
        if (canvas.enabled) {
            // Rayas vivas: la cinta sigue corriendo aunque no se toque nada
            bool en = Idioma.Ingles;
            // The red dot shows for 0.7 s of every 1.2 s. When hidden it is drawn fully
            // transparent, so the width of "REC" never shifts.
            rec.text = EnMenu ? ((parpadeo % 1.2f < 0.7f ? "<color=#E0382B>●</color> REC" : "<color=#00000000>●</color> REC")) : "";
            // The clock is built from the whole seconds of parpadeo: 3725 s shows 01:02:05. In
            // pause it shows PAUSE, with the "II" mark visible for 1.25 s of each 1.6 s.
            int sg = (int)parpadeo; hora.text = EnMenu ? ("NOV. 11 1994\n" + $"{sg/3600:00}:{sg/60%60:00}:{sg%60:00}") : (parpadeo % 1.6f < 1.25f ? "II  PAUSE" : "    PAUSE");
            marca.text = EnMenu ? (en ? "A KESTRELBOX GAME  ·  BETA" : "UN JUEGO DE KESTRELBOX  ·  BETA") : "";
            ayuda.text = "";
            float H = canvas.GetComponent<RectTransform>().rect.height;
            // The band's y runs from +70 down to -(H+70) and then wraps back above the top. With H
            // = 1080 one pass is 1220/90 ≈ 13.6 seconds.
            banda.rectTransform.anchoredPosition = new Vector2(0, -(parpadeo * 90 % (H + 140) - 70));
            for (int i = 0; i < rayas.Count; i++)
            {
                bool esVHS = Pausado && i < 2;                          // en pausa, dos franjas anchas de tracking
                // Ordinary stripes appear on a random 30% of frames (70% in pause), each frame at
                // a new random height anywhere on screen.
                rayas[i].enabled = esVHS || Random.value < (Pausado ? 0.7f : 0.3f);
                rayas[i].color = new Color(1, 1, 1, esVHS ? Random.Range(0.05f, 0.11f) : Pausado ? 0.09f : 0.04f);
                rayas[i].rectTransform.sizeDelta = new Vector2(0, esVHS ? Random.Range(14f, 34f) : Pausado ? Random.Range(2f, 5f) : 2f);
                rayas[i].rectTransform.anchoredPosition = new Vector2(
                    Random.Range(-6f, 6f),                              // temblor horizontal de una cinta suelta
                    esVHS ? (i == 0 ? -H * 0.36f : H * 0.31f) + Random.Range(-9f, 9f) : Random.Range(-H * 0.5f, H * 0.5f));
            }
            // la banda, algo más visible en pausa
            banda.color = new Color(0.8f, 0.85f, 0.9f, Pausado ? 0.06f : 0.03f);
            panel.anchoredPosition = Pausado
                ? new Vector2(Random.Range(-1.2f, 1.2f), Random.Range(-1.5f, 1.5f))   // jitter casi constante
                : new Vector2(Random.value < 0.012f ? Random.Range(-5f, 5f) : 0, 0);  // salto de tracking ocasional

            // Durante los créditos el teclado es suyo
            if (kb != null && !Creditos.Rodando && filas.Count > 0)
            {
                // ↓/S mueve el marco hacia abajo y ↑/W hacia arriba
                int d = ((kb.downArrowKey.wasPressedThisFrame || kb.sKey.wasPressedThisFrame) ? 1 : 0)
                      - ((kb.upArrowKey.wasPressedThisFrame || kb.wKey.wasPressedThisFrame) ? 1 : 0);
                // d is +1 for down and -1 for up, and 0 when both or neither are pressed. The loop
                // wraps through up to Count rows and stops at the first active one. With 5 rows,
                // sel 0 and up, (0 - 1 + 5) % 5 gives 4. If no row is active, Count steps bring
                // sel back where it started.
                if (d != 0)
                {
                    // con el teclado se salta la línea que no se puede elegir (ver Fila.activa)
                    for (int i = filas.Count, k = 0; k < i; k++) { sel = (sel + d + i) % i; if (filas[sel].activa) break; }
                    Sonido("linterna_clic", 0.25f); Resaltar();
                }
                // Turns the -1 that Pintar leaves when no row is active into 0 before indexing.
                sel = Mathf.Clamp(sel, 0, filas.Count - 1);
                var f = filas[sel];
                // Right or D calls mas. Left or A calls menos, or calls mas on a row with neither
                // pulsar nor menos, so toggles respond to both arrows. Enter, keypad Enter or
                // Space presses active rows, falling back to mas.
                if (kb.rightArrowKey.wasPressedThisFrame || kb.dKey.wasPressedThisFrame)
                { if (f.mas != null) { Sonido("linterna_clic", 0.3f); f.mas(); } }
                else if (kb.leftArrowKey.wasPressedThisFrame || kb.aKey.wasPressedThisFrame)
                { if (f.menos != null) { Sonido("linterna_clic", 0.3f); f.menos(); } else if (f.mas != null && f.pulsar == null) { Sonido("linterna_clic", 0.3f); f.mas(); } }
                else if (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame)
                { if (f.activa) { Sonido("linterna_clic", 0.4f); (f.pulsar ?? f.mas)?.Invoke(); } }
            }
        }
        // Escape is ignored while credits roll or a save point is rewinding.
        if (kb == null) return;
        if (kb.escapeKey.wasPressedThisFrame && !Creditos.Rodando && !PuntoGuardado.Rebobinando)
        {
            if (EnMenu) Atras();              // en el principal ya no hay a dónde subir
            else if (LectorNotas.Abierto || Generador.Tirando || Time.frameCount - LectorNotas.FrameCerrado <= 1) return;  // con el anotador o el generador abiertos (o recién cerrados) Escape es suyo
            else if (Pausado) Atras();        // un nivel
            else Pausar(true);
        }
    }

    /// <summary>
    /// Runs every frame even with the canvas hidden, keeping the narrator volume in step with the
    /// current sliders through the same ratio as AplicarGuardado.
    /// </summary>
    void LateUpdate()
    {
        // Con el menú principal abierto la escena de fondo se mueve sola
        if (EnMenu) { var gg = FindAnyObjectByType<Guion>(); if (gg) gg.FondoMenuMover(parpadeo); }
        // La voz del narrador se compensa frente al volumen de efectos
        if (Narrador.I && Narrador.I.voz) Narrador.I.voz.volume =
            Mathf.Clamp01(VolVoces / Mathf.Max(0.02f, VolEfectos));
    }

    // ------------------------------------------------------------------
    // Construcción de pantallas
    // ------------------------------------------------------------------
    void Pintar()
    {
        // DestroyImmediate removes the old rows now rather than at the end of the frame, so the
        // panel holds only the new rows built below.
        filas.Clear();
        for (int i = panel.childCount - 1; i >= 0; i--) Object.DestroyImmediate(panel.GetChild(i).gameObject);
        bool en = Idioma.Ingles;

        if (pantalla == "principal")
        {
            Titulo("THE INHERITANCE", en ? "Tape recovered · 1994" : "Cinta recuperada · 1994", true);
            int cap = CapituloGuardado;
            bool n1 = PlayerPrefs.GetInt("ti_noche1", 0) == 1;   // la noche 1 ya se jugó
            // Con punto guardado, el reanudado vuelve a él
            var cpCap = PuntoGuardado.Cap; var cpN = PuntoGuardado.N;
            // CONTINUE follows a priority order. A save point comes first: it sets the target
            // point and starts its chapter. Next is the furthest chapter from 2 on, then night 1
            // if it has been played. With none of these there is no CONTINUE row.
            if (cpN > 0 && cpCap >= 0)
            {
                Boton(en ? "CONTINUE" : "CONTINUAR", () => { PuntoGuardado.Objetivo = cpN; Empezar(cpCap); }, NombreCap(cpCap), true, 54);
            }
            else if (cap >= 2) Boton(en ? "CONTINUE" : "CONTINUAR", () => Empezar(cap), (en ? CAP_EN : CAP_ES)[Mathf.Min(cap, 7)], true, 54);
            else if (n1) Boton(en ? "CONTINUE" : "CONTINUAR", () => Empezar(8), NombreCap(8), true, 54);
            Boton(en ? "NEW TAPE" : "NUEVA CINTA", () => Empezar(0), null, true, 54);
            // The chapters entry appears under the same conditions that unlock anything on that
            // screen.
            if (cap >= 2 || n1) Boton(en ? "CHAPTERS" : "CAPÍTULOS", () => Ir("capitulos"), null, true, 54);
            Boton(en ? "ACHIEVEMENTS" : "LOGROS", () => Ir("logros"), Logros.Conseguidos + "/" + Logros.Lista.Length, true, 54);
            Boton(en ? "ARCHIVE" : "ARCHIVO", () => Ir("archivo"), Archivo.Encontrados + "/" + Archivo.Datos.Length, true, 54);
            Boton(en ? "OPTIONS" : "OPCIONES", () => Ir("opciones"), null, true, 54);
            Boton(en ? "CREDITS" : "CRÉDITOS", () => StartCoroutine(Creditos.Rodar(false)), null, true, 54);
            Boton(en ? "QUIT" : "SALIR", () => Application.Quit(), null, true, 54);
            // Extra gap before the endings note.
            y -= 18;
            Nota((en ? "ENDINGS FOUND  " : "FINALES ENCONTRADOS  ") + Guion.FinalesVistos + "/4");
        }
        else if (pantalla == "logros")
        {
            Titulo(en ? "ACHIEVEMENTS" : "LOGROS", Logros.Conseguidos + (en ? " of " : " de ") + Logros.Lista.Length, false);
            y += 22;
            // Ocultos solo se revelan tenidos: si no, la lista desvela la trama.
            foreach (var l in Logros.Lista)
            {
                // Hidden achievements show "? ? ?" with no icon or description until earned;
                // earned ones get full colour and the accent bar from Linea.
                bool hecho = Logros.Tiene(l.id), tapado = l.oculto && !hecho;
                Linea(tapado ? null : Logros.Icono(l.icono), tapado ? "? ? ?" : (en ? l.en : l.es).ToUpper(),
                      tapado ? "" : (en ? l.dEN : l.dES), hecho);
            }
            y -= 6;
            Boton(en ? "BACK" : "VOLVER", Atras, null, true, 50);
        }
        else if (pantalla == "archivo")
        {
            Titulo(en ? "ARCHIVE" : "ARCHIVO", Archivo.Encontrados + (en ? " of " : " de ") + Archivo.Datos.Length
                + (en ? "  ·  what Elias left behind" : "  ·  lo que dejó Elías"), false);
            y += 10;
            visorArchivo = null;      // el visor se crea de nuevo al final
            // Lo que falta sale como "? ? ?": no se desvela.
            foreach (var d in Archivo.Datos)
            {
                bool hecho = Archivo.Tiene(d.id);
                // A row is active, and carries its data, only when the entry has been found. The
                // viewer therefore stays empty on unfound rows, and PLAY is offered only for found
                // entries that have a voice.
                Boton(hecho ? (en ? d.tEN : d.tES).ToUpper() : "? ? ?", () => VerArchivo(d, true), hecho && d.voz != null ? (en ? "PLAY" : "OÍR") : null, hecho, 50).dato = hecho ? d : null;
            }
            y -= 8;
            Boton(en ? "BACK" : "VOLVER", Atras, null, true, 50);
            // Built after the rows because it shows the entry under the initial cursor, taken from
            // filas.
            PrepararVisorArchivo();
        }
        else if (pantalla == "pausa")
        {
            Titulo(en ? "PAUSED" : "PAUSA", en ? "Tape stopped" : "Cinta detenida", true);
            Boton(en ? "RESUME" : "CONTINUAR", () => Pausar(false), null, true, 62);
            Boton(en ? "OPTIONS" : "OPCIONES", () => Ir("opciones"), null, true, 62);
            // Time and audio are restored before loading, because Time.timeScale and
            // AudioListener.pause are global and would otherwise stay frozen into the next scene.
            Boton(en ? "BACK TO MENU" : "VOLVER AL MENÚ", () => { Time.timeScale = 1; AudioListener.pause = false; canvas.enabled = false; PantallaCarga.CargarEscena(); }, null, true, 62);
        }
        else if (pantalla == "teclas")
        {
            Titulo(en ? "KEYS" : "TECLAS", esperandoTecla >= 0 ? (en ? "Press the new key  ·  Esc cancels" : "Pulsa la tecla nueva  ·  Esc cancela") : (en ? "Choose an action to change its key" : "Elige una acción para cambiar su tecla"), false);
            y += 30;
            for (int i = 0; i < Teclas.Total; i++)
            {
                int ii = i;
                var a = (Teclas.A)i;
                // While this row waits it shows the prompt. Otherwise it shows the bound key's
                // name, marked as repeated when Teclas.Choca reports another action on the same
                // key.
                var txt = esperandoTecla == i ? (en ? "...PRESS A KEY" : "...PULSA UNA TECLA") : (Teclas.Nombre(Teclas.De(a), en) + (Teclas.Choca(a) ? (en ? "  (REPEATED)" : "  (REPETIDA)") : ""));
                // ii is a per-iteration copy, so each lambda captures its own action index; the
                // click starts capture and repaints so the prompt appears.
                Boton((en ? Teclas.EN : Teclas.ES)[i], () => { esperandoTecla = ii; marcoTecla = Time.frameCount; Pintar(); }, txt, true, 30);
            }
            y -= 6;
            Boton(en ? "RESET KEYS" : "RESTABLECER TECLAS", () => { Teclas.Restablecer(); Pintar(); }, null, true, 34);
            Boton(en ? "BACK" : "VOLVER", Atras, null, true, 34);
        }
        else if (pantalla == "capitulos")
        {
            Titulo(en ? "CHAPTERS" : "CAPÍTULOS", en ? "Rewind the tape" : "Rebobinar la cinta", false);
            // At least 1, so chapter 1 is always open; chapter c is open when c is at most the
            // saved chapter.
            int cap = Mathf.Max(1, CapituloGuardado);
            bool n1 = PlayerPrefs.GetInt("ti_noche1", 0) == 1 || CapituloGuardado >= 2;   // pasar del capítulo 2 también abre la noche 1
            for (int c = 1; c <= 7; c++)
            {
                int cc = c; bool ok = c <= cap;
                // Chapter 1 starts as 0, the same as a new tape, and the night 1 row (chapter 8)
                // is inserted directly after it.
                Boton(ok ? (en ? CAP_EN : CAP_ES)[c].ToUpper() : "? ? ?", () => Empezar(cc == 1 ? 0 : cc), null, ok, 46);
                if (c == 1)
                    Boton(n1 ? (en ? "NIGHT 1 · THE RECORDING" : "NOCHE 1 · LA GRABACIÓN") : "? ? ?", () => Empezar(8), null, n1, 46);
            }
            y -= 14;
            Nota(en ? "ENDINGS" : "FINALES");
            y -= 2;
            string fin = "";
            // Four ending slots on one line, each showing its name once seen and "? ? ?" before
            // that.
            for (int i = 0; i < 4; i++) fin += (i > 0 ? "      " : "") + (i + 1) + " · " + (Guion.FinalVisto(i) ? Guion.NombreFinal(i, en).ToUpper() : "? ? ?");
            Nota(fin);
            y -= 10;
            Boton(en ? "BACK" : "VOLVER", Atras, null, true, 62);
        }
        else // opciones
        {
            Titulo(en ? "OPTIONS" : "OPCIONES", "");
            // s is the row height shared by every option row.
            int s = 36; y += 26;
            // The language toggle writes the opposite of the current state, then reapplies and
            // redraws so every label switches at once.
            Opcion(en ? "LANGUAGE" : "IDIOMA", en ? "ENGLISH" : "ESPAÑOL", () => { PlayerPrefs.SetInt("ingles", en ? 0 : 1); AplicarGuardado(); Pintar(); }, null, s);
            Opcion(en ? "SUBTITLES" : "SUBTÍTULOS", Si(Subtitulos), () => { PlayerPrefs.SetInt("subtitulos", Subtitulos ? 0 : 1); AplicarGuardado(); Pintar(); }, null, s);
            Desliza(en ? "SUBTITLE SIZE" : "TAMAÑO DE SUBTÍTULOS", "tam_sub", TamSub, 0.8f, 1.5f, 0.1f, s);
            Desliza(en ? "BRIGHTNESS" : "BRILLO", "brillo", Brillo, 0.6f, 1.6f, 0.05f, s);
            Desliza(en ? "MASTER VOLUME" : "VOLUMEN GENERAL", "volumen", Vol, 0f, 1f, 0.1f, s);
            Desliza(en ? "VOICES" : "VOCES", "vol_voces", VolVoces, 0f, 1f, 0.1f, s);
            Desliza(en ? "EFFECTS" : "EFECTOS", "vol_efectos", VolEfectos, 0f, 1f, 0.1f, s);
            Desliza(en ? "MUSIC" : "MÚSICA", "vol_musica", Musica.Vol, 0f, 1f, 0.1f, s);
            Desliza(en ? "AMBIENCE (rain, wind)" : "AMBIENTE (lluvia, viento)", "vol_ambiente", PlayerPrefs.GetFloat("vol_ambiente", 0.7f), 0f, 1f, 0.1f, s);
            float sens = PlayerPrefs.GetFloat("sensibilidad", 0.09f);
            // Shown relative to the 0.09 default, so 0.09 reads 100% and each 0.009 step is 10
            // points. Limits are 0.02 to 0.3, about 22% to 333%, and the bar maps that range to
            // 0..1.
            Opcion(en ? "MOUSE SENSITIVITY" : "SENSIBILIDAD DEL RATÓN", Mathf.RoundToInt(sens / 0.09f * 100) + "%",
                () => { PonerSens(Mathf.Min(0.3f, sens + 0.009f)); Pintar(); }, () => { PonerSens(Mathf.Max(0.02f, sens - 0.009f)); Pintar(); }, s,
                Mathf.InverseLerp(0.02f, 0.3f, sens));
            Opcion(en ? "INVERT MOUSE (vertical)" : "INVERTIR RATÓN (vertical)", Si(PlayerPrefs.GetInt("invertir_y", 0) == 1), () => { PlayerPrefs.SetInt("invertir_y", PlayerPrefs.GetInt("invertir_y", 0) == 1 ? 0 : 1); AplicarGuardado(); Pintar(); }, null, s);
            // Changed in 2-degree steps after rounding, within 50 to 90. The bar is empty at 50
            // and full at 90. Until set, the value comes from Jugador.FovDefecto.
            float fov = PlayerPrefs.GetFloat("fov", Jugador.FovDefecto);
            Opcion(en ? "FIELD OF VIEW" : "CAMPO DE VISIÓN", Mathf.RoundToInt(fov) + "°",
                () => { Pon("fov", Mathf.Min(90f, Mathf.Round(fov) + 2)); Pintar(); }, () => { Pon("fov", Mathf.Max(50f, Mathf.Round(fov) - 2)); Pintar(); }, s,
                Mathf.InverseLerp(50f, 90f, fov));
            Opcion(en ? "HEAD BOB" : "BALANCEO DE LA CÁMARA", Si(PlayerPrefs.GetInt("balanceo", 1) == 1), () => { PlayerPrefs.SetInt("balanceo", PlayerPrefs.GetInt("balanceo", 1) == 1 ? 0 : 1); AplicarGuardado(); Pintar(); }, null, s);
            // Levels 0..2 stop at the ends instead of wrapping; the change is applied through
            // AplicarGuardado.
            int fv = Mathf.Clamp(PlayerPrefs.GetInt("filtro_vhs", 2), 0, 2);
            string[] fvNom = en ? new[] { "CLEAN", "SOFT", "FULL" } : new[] { "LIMPIA", "SUAVE", "COMPLETA" };
            Opcion(en ? "TAPE LOOK (grain, vignette)" : "IMAGEN DE CINTA (grano, viñeta)", fvNom[fv],
                () => { PlayerPrefs.SetInt("filtro_vhs", Mathf.Min(2, fv + 1)); AplicarGuardado(); Pintar(); },
                () => { PlayerPrefs.SetInt("filtro_vhs", Mathf.Max(0, fv - 1)); AplicarGuardado(); Pintar(); }, s);
            int rt = Mathf.Clamp(PlayerPrefs.GetInt("retro", 2), 0, 3);  // por defecto: medio
            string[] rtNom = en ? new[] { "OFF", "LIGHT", "MEDIUM", "STRONG" } : new[] { "APAGADO", "SUAVE", "MEDIO", "FUERTE" };
            Opcion(en ? "RETRO LOOK (90s console)" : "ESTILO RETRO (consola de los 90)", rtNom[rt],
                () => { PlayerPrefs.SetInt("retro", Mathf.Min(3, rt + 1)); AplicarGuardado(); Pintar(); },
                () => { PlayerPrefs.SetInt("retro", Mathf.Max(0, rt - 1)); AplicarGuardado(); Pintar(); }, s);
            // The task-list toggle is saved immediately and does not go through AplicarGuardado.
            bool ts = PlayerPrefs.GetInt("tareas_siempre", 1) == 1;
            Opcion(en ? "TASK LIST" : "LISTA DE TAREAS",
                ts ? (en ? "ALWAYS ON" : "SIEMPRE") : (en ? "ON CHANGE (" + Teclas.N(Teclas.A.Tareas) + ")" : "AL CAMBIAR (" + Teclas.N(Teclas.A.Tareas) + ")"),
                () => { PlayerPrefs.SetInt("tareas_siempre", ts ? 0 : 1); PlayerPrefs.Save(); Pintar(); }, null, s);
            string[] calNom = en ? new[] { "LOW", "MEDIUM", "HIGH", "VERY LOW" } : new[] { "BAJA", "MEDIA", "ALTA", "MUY BAJA" };
            // Example: with Calidad 0 (low), posQ is 1. Right stores ordQ[2] = 1 (medium) and left
            // stores ordQ[0] = 3 (very low). At either end Min or Max keeps the same tier.
            var ordQ = new[] { 3, 0, 1, 2 }; // abajo=muy baja < baja < media < alta
            // IndexOf gives -1 for a value not in ordQ, and that case falls back to position 0.
            int posQ = System.Array.IndexOf(ordQ, Calidad); if (posQ < 0) posQ = 0;
            Opcion(en ? "GRAPHICS QUALITY" : "CALIDAD GRÁFICA", calNom[Calidad],
                () => { PlayerPrefs.SetInt("calidad", ordQ[Mathf.Min(3, posQ + 1)]); AplicarGuardado(); Pintar(); },
                () => { PlayerPrefs.SetInt("calidad", ordQ[Mathf.Max(0, posQ - 1)]); AplicarGuardado(); Pintar(); }, s);
            // Screen mode is handled entirely by PantallaCompleta; nothing is written to
            // PlayerPrefs here.
            Opcion(en ? "SCREEN  (F11)" : "PANTALLA  (F11)", PantallaCompleta.Ventana ? (en ? "WINDOW" : "VENTANA") : (en ? "FULLSCREEN" : "COMPLETA"),
                () => { PantallaCompleta.Aplicar(!PantallaCompleta.Ventana); Pintar(); }, null, s);
            Opcion(en ? "MICROPHONE (hiding)" : "MICRÓFONO (al esconderte)", Si(Silencio.UsarMicro),
                () => { Silencio.UsarMicro = !Silencio.UsarMicro; Pintar(); }, null, s);
            Opcion(en ? "KEYS" : "TECLAS", en ? "CHANGE  >" : "CAMBIAR  >", () => Ir("teclas"), null, s);
            y -= 10;
            Boton(en ? "BACK" : "VOLVER", Atras, null, true, 62);
        }

        // Keeps sel in range after the row count changed. If no row is active, FindIndex returns
        // -1 and no row is highlighted.
        sel = Mathf.Clamp(sel, 0, Mathf.Max(0, filas.Count - 1));
        if (filas.Count > 0 && !filas[sel].activa)              // cursor en una fila apagada: se va a la primera que valga
            sel = filas.FindIndex(f => f.activa);
        Resaltar();
    }

    /// <summary>
    /// Percent slider. Each step rounds to hundredths, so 0.7 + 0.1 stores 0.8 rather than
    /// 0.7999999. The result is clamped to [min, max], written through Pon and redrawn. Brightness
    /// at 1.6 reads 160%.
    /// </summary>
    void Desliza(string nombre, string clave, float v, float min, float max, float paso, int alto)
    {
        Opcion(nombre, Mathf.RoundToInt(v * 100) + "%", () => { Pon(clave, Mathf.Min(max, Mathf.Round((v + paso) * 100) / 100)); Pintar(); },
               () => { Pon(clave, Mathf.Max(min, Mathf.Round((v - paso) * 100) / 100)); Pintar(); }, alto, Mathf.InverseLerp(min, max, v));
    }

    /// <summary>
    /// Restyles existing rows without rebuilding them. Only an active selected row gets the glow,
    /// the marker and the wider 34-unit text indent; inactive rows stay dimmed.
    /// </summary>
    void Resaltar()
    {
        for (int i = 0; i < filas.Count; i++)
        {
            var f = filas[i]; bool on = i == sel && f.activa;
            if (f.img) f.img.color = new Color(1f, 0.55f, 0.12f, on ? 0.16f : 0f);   // destello naranja de la fila elegida
            if (f.tx)
            {
                f.tx.color = !f.activa ? new Color(0.9f, 0.9f, 0.86f, 0.28f)            // apagada hasta cumplir su requisito
                           : on ? new Color(1f, 0.93f, 0.82f) : new Color(0.86f, 0.86f, 0.82f, 0.82f);
                f.tx.margin = new Vector4(on ? 34 : 18, 0, 0, 0);                   // el texto se desplaza, no la marca
            }
            // The marker is the "Marca" child that Boton adds to every row.
            var m = f.go.transform.Find("Marca"); if (m) m.gameObject.SetActive(on);
        }
        // Al mover el cursor por el archivo se muestra la imagen de lo elegido
        if (pantalla == "archivo" && visorArchivo && sel >= 0 && sel < filas.Count)
            VerArchivo(filas[sel].dato, false);
    }

    // ------------------------------------------------------------------
    // Visor de imágenes y cinta del archivo, con su voz
    // ------------------------------------------------------------------
    void PrepararVisorArchivo()
    {
        // The image starts fully transparent, centred to the right of the rows, with the caption
        // below it. Clearing viendo forces VerArchivo to fill both for the current row.
        var g = new GameObject("Visor_archivo", typeof(RectTransform), typeof(RawImage));
        g.transform.SetParent(panel, false);
        visorArchivo = g.GetComponent<RawImage>();
        visorArchivo.raycastTarget = false;
        visorArchivo.color = new Color(1, 1, 1, 0);
        var rt = visorArchivo.rectTransform;
        rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(430, 110);
        rt.sizeDelta = new Vector2(600, 460);

        pieArchivo = Txt(panel, "", 28, TextAlignmentOptions.Top);
        // Unlike the other texts, the caption wraps inside its 760-unit box.
        pieArchivo.textWrappingMode = TextWrappingModes.Normal;
        pieArchivo.alpha = 0.85f;
        pieArchivo.lineSpacing = 6;
        var pr = pieArchivo.rectTransform;
        pr.pivot = new Vector2(0.5f, 1f);
        pr.anchorMin = pr.anchorMax = new Vector2(0.5f, 0.5f);
        pr.anchoredPosition = new Vector2(430, -150);
        pr.sizeDelta = new Vector2(760, 300);
        viendo = null;
        VerArchivo(sel >= 0 && sel < filas.Count ? filas[sel].dato : null, false);
    }

    /// <summary>Muestra la foto del objeto y su nota; al pulsarlo suena su cinta.</summary>
    void VerArchivo(Archivo.C d, bool pulsado)
    {
        // Does nothing outside the archive screen, where visorArchivo is null.
        if (!visorArchivo) return;
        if (d != viendo)
        {
            viendo = d; // no volver a montar nada mientras el cursor siga sobre la misma
            var img = d != null ? Archivo.Imagen(d.id) : null;
            visorArchivo.texture = img;
            visorArchivo.color = new Color(1, 1, 1, img ? 0.94f : 0);
            if (img)
            {
                // Keeps the image's aspect: width is 450 × aspect capped at 620, and height is
                // width / aspect. A 4:3 image gets 600 × 450; a 16:9 one would be 800 wide, so it
                // is capped to 620 × 348.75.
                float ar = (float)img.width / img.height;
                float w = Mathf.Min(620, 450 * ar);
                visorArchivo.rectTransform.sizeDelta = new Vector2(w, w / ar);
            }
            pieArchivo.text = d != null ? (Idioma.Ingles ? d.en : d.es) : "";
        }
        // Playback happens only on a press, and only for entries with a voice; moving the cursor
        // just changes the image.
        if (pulsado && d != null && d.voz != null)
        {
            if (!vozCinta) { vozCinta = gameObject.AddComponent<AudioSource>(); vozCinta.spatialBlend = 0; vozCinta.playOnAwake = false; }
            var clip = Guion.Voz(d.voz);
            // Checked before Stop: pressing the entry whose tape is already playing stops it and
            // restores the music instead of restarting it.
            bool yaSonando = vozCinta.isPlaying && vozCinta.clip == clip;
            // The earlier wait is cancelled so it neither marks the achievement nor restores music
            // for the interrupted tape.
            if (escuchaArchivo != null) StopCoroutine(escuchaArchivo);
            escuchaArchivo = null;
            vozCinta.Stop();
            Sonido("cassette_play", 0.6f);
            if (!yaSonando && clip)
            {
                vozCinta.clip = clip;
                vozCinta.volume = Mathf.Clamp01(VolVoces / Mathf.Max(0.02f, VolEfectos)); // mismo reparto que el diálogo del juego
                vozCinta.PlayDelayed(0.9f);           // un momento y a sonar
                Musica.Tema("musica_menu", 0.12f, true); // música baja de fondo mientras suena la cinta
                escuchaArchivo = StartCoroutine(ContarCinta(d));
            }
            else Musica.Tema("musica_menu", 0.55f, true);
        }
    }

    // Espera en tiempo real a que acabe la cinta (el menú de pausa para el tiempo)
    // y marca el logro.
    IEnumerator ContarCinta(Archivo.C d)
    {
        // This wait outlasts the 0.9 s PlayDelayed delay, so isPlaying is already true when the
        // loop first checks. It uses realtime so it also runs in pause.
        yield return new WaitForSecondsRealtime(1.1f);
        while (vozCinta && vozCinta.isPlaying) yield return null;
        // Reached only when the tape plays to its end, because PararCinta and a new press stop
        // this coroutine first. The second argument is 1 for ids ending in "1" and 2 otherwise.
        Logros.Marca("cintas", d.id.EndsWith("1") ? 1 : 2, 3, "cintas");
        escuchaArchivo = null;
        if (EnMenu) Musica.Tema("musica_menu", 0.55f, true);   // vuelve la música del menú
    }

    /// <summary>
    /// Called on every screen change and before a game starts, so no archive tape carries over.
    /// </summary>
    void PararCinta()
    {
        if (escuchaArchivo != null) StopCoroutine(escuchaArchivo);
        escuchaArchivo = null;
        if (vozCinta && vozCinta.isPlaying) vozCinta.Stop();
        if (EnMenu && vozCinta) Musica.Tema("musica_menu", 0.55f, true);  // salir sin oír el final no deja la música a la mitad
    }

    // ------------------------------------------------------------------
    // Piezas
    // ------------------------------------------------------------------
    void Linea(Sprite icono, string nombre, string derecha, bool conseguido)
    {
        // Icono propio si lo hay; la "?" es para lo que no se muestra
        if (icono)
        {
            // Non-selectable row, 44 units tall: icon or faint "?", the name, an accent bar when
            // earned, and optional right-hand text at x 790.
            var img = Img(panel, "Icono", new Color(1, 0.93f, 0.82f, conseguido ? 1f : 0.22f));
            img.sprite = icono;
            img.preserveAspect = true;
            img.raycastTarget = false;
            Ancla(img.rectTransform, new Vector2(0, 0.5f), new Vector2(X0 + 14, y), new Vector2(38, 38));
        }
        else
        {
            var ic = Txt(panel, "?", 34, TextAlignmentOptions.Center);
            ic.alpha = 0.25f;
            Ancla(ic.rectTransform, new Vector2(0, 0.5f), new Vector2(X0 + 14, y), new Vector2(38, 38));
        }
        var t = Txt(panel, nombre, 34, TextAlignmentOptions.Left);
        t.color = conseguido ? new Color(1f, 0.93f, 0.82f) : new Color(0.86f, 0.86f, 0.82f, 0.42f);
        Ancla(t.rectTransform, new Vector2(0, 0.5f), new Vector2(X0 + 70, y), new Vector2(620, 44));
        if (conseguido)
        {
            var m = Img(panel, "Hecho", new Color(1f, 0.55f, 0.12f, 1f));
            m.raycastTarget = false;
            Ancla(m.rectTransform, new Vector2(0, 0.5f), new Vector2(X0, y), new Vector2(5, 34));
        }
        if (!string.IsNullOrEmpty(derecha))
        {
            var d = Txt(panel, derecha, 26, TextAlignmentOptions.Left);
            d.alpha = conseguido ? 0.7f : 0.36f;
            Ancla(d.rectTransform, new Vector2(0, 0.5f), new Vector2(790, y), new Vector2(ANCHO, 44));
        }
        y -= 44;
    }

    void Titulo(string t, string sub, bool grande = false)
    {
        // Large titles start lower, at 250, than screen titles at 400; the vertical steps below
        // also depend on size.
        y = grande ? 250 : 400;
        // tres pases: rojo y azul desplazados bajo el blanco, como una cinta desalineada
        foreach (var (dx, color) in new[] { (-3f, new Color(1f, 0.15f, 0.1f, 0.45f)),
                                            (3f, new Color(0.1f, 0.6f, 1f, 0.45f)),
                                            (0f, new Color(0.95f, 0.95f, 0.9f, 1f)) })
        {
            // Red and blue copies shifted 3 units left and right are drawn first, then the white
            // copy on top.
            var a = Txt(panel, t, grande ? 128 : 84, TextAlignmentOptions.Left); a.color = color; a.characterSpacing = 4;
            Ancla(a.rectTransform, new Vector2(0, 0.5f), new Vector2(X0 + dx, y), new Vector2(1500, X0));
        }
        y -= grande ? 84 : 62;
        if (sub != "")
        {
            var s = Txt(panel, sub, 34, TextAlignmentOptions.Left); s.alpha = 0.6f;
            Ancla(s.rectTransform, new Vector2(0, 0.5f), new Vector2(X0 + 4, y), new Vector2(1200, 50));
        }
        var l = Img(panel, "Linea", new Color(1f, 0.55f, 0.12f, 0.7f));
        l.raycastTarget = false;
        // Underline 36 units below the subtitle line, 620 wide for large titles and 420 otherwise.
        Ancla(l.rectTransform, new Vector2(0, 0.5f), new Vector2(X0 + 4, y - 36), new Vector2(grande ? 620 : 420, 3));
        y -= grande ? 110 : 84;
    }

    /// <summary>Botón = fila entera; marca + texto que se desplaza al ser el
    /// elegido.</summary>
    Fila Boton(string t, System.Action alPulsar, string derecha = null, bool activa = true, int alto = 62)
    {
        // The row's own Image is both the glow that Resaltar colours and the raycast target for
        // hover and click. Its height alto - 6 leaves a 6-unit gap between rows.
        var go = new GameObject("Boton", typeof(RectTransform), typeof(Image));
        go.transform.SetParent(panel, false);
        Ancla(go.transform as RectTransform, new Vector2(0, 0.5f), new Vector2(X0, y), new Vector2(ANCHO, alto - 6));
        var f = new Fila { go = go, img = go.GetComponent<Image>(), pulsar = alPulsar, activa = activa };
        // idx is taken before the Add at the end, so it equals this row's index in filas.
        int idx = filas.Count;
        // Rows 60 or more tall get a larger label with a dimmer right text; compact rows get a
        // smaller label with a brighter value.
        f.tx = Txt(go.transform, t, alto >= 60 ? 46 : 38, TextAlignmentOptions.Left);
        Llenar(f.tx.rectTransform);
        var marca = Img(go.transform, "Marca", new Color(1f, 0.55f, 0.12f, 1f));   // barra naranja de la fila elegida
        marca.raycastTarget = false;
        Ancla(marca.rectTransform, new Vector2(0, 0.5f), new Vector2(0, 0), new Vector2(6, alto - 6));
        if (derecha != null) { var r = Txt(go.transform, derecha, alto >= 60 ? 30 : 34, TextAlignmentOptions.Right); Llenar(r.rectTransform); r.margin = new Vector4(0, 0, 20, 0); r.alpha = alto >= 60 ? 0.55f : 0.95f; r.name = "Valor"; }
        var ev = go.AddComponent<EventTrigger>();
        var hover = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        // Hover only moves to active rows that are not already selected, so the sound plays once
        // per move.
        hover.callback.AddListener(_ => { if (sel != idx && f.activa) { sel = idx; Resaltar(); Sonido("linterna_clic", 0.18f); } });
        ev.triggers.Add(hover);
        var click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        // Ignored on inactive rows; runs pulsar, or mas when there is none, as on option rows.
        click.callback.AddListener(_ => { if (!f.activa) return; sel = idx; Sonido("linterna_clic", 0.4f); (f.pulsar ?? f.mas)?.Invoke(); });
        ev.triggers.Add(click);
        filas.Add(f);
        y -= alto;
        return f;
    }

    /// <summary>
    /// A row showing a value, with "&lt; &gt;" arrows when it can go both ways. A barra of 0 or
    /// more adds a progress bar; the default -1 means none.
    /// </summary>
    void Opcion(string nombre, string valor, System.Action mas, System.Action menos, int alto, float barra = -1)
    {
        var f = Boton(nombre, null, menos != null ? "<   " + valor + "   >" : valor, true, alto);
        f.mas = mas; f.menos = menos;
        if (barra >= 0)
        {
            var bg = Img(f.go.transform, "Barra", new Color(1, 1, 1, 0.12f));
            bg.raycastTarget = false;
            Ancla(bg.rectTransform, new Vector2(1, 0), new Vector2(-20, 5), new Vector2(240, 3));
            var fill = Img(bg.transform, "Lleno", new Color(1f, 0.55f, 0.12f, 0.9f));
            fill.raycastTarget = false;
            // The fill's right anchor is the fraction: 0.5 fills 120 of the 240-unit track.
            fill.rectTransform.anchorMin = Vector2.zero; fill.rectTransform.anchorMax = new Vector2(Mathf.Clamp01(barra), 1);
            fill.rectTransform.offsetMin = fill.rectTransform.offsetMax = Vector2.zero;
        }
        if (menos != null) // zonas para clicar: a la izquierda baja el valor, a la derecha lo sube
            foreach (var (i, a) in new[] { (0, menos), (1, mas) })
            {
                var z = new GameObject("Zona", typeof(RectTransform), typeof(Image));
                z.transform.SetParent(f.go.transform, false);
                z.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                var zr = z.transform as RectTransform;
                // The minus zone covers 60–80% of the row width and the plus zone 80–100%.
                zr.anchorMin = new Vector2(i == 0 ? 0.6f : 0.8f, 0); zr.anchorMax = new Vector2(i == 0 ? 0.8f : 1f, 1);
                zr.offsetMin = zr.offsetMax = Vector2.zero;
                var ev = z.AddComponent<EventTrigger>();
                var click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                // filas.Count - 1 is this row, since Boton has already added it.
                var accion = a; int idx = filas.Count - 1;
                click.callback.AddListener(_ => { sel = idx; Sonido("linterna_clic", 0.3f); accion(); });
                ev.triggers.Add(click);
            }
    }

    void Nota(string t)
    {
        var r = Txt(panel, t, 28, TextAlignmentOptions.Left);
        r.alpha = 0.5f;
        Ancla(r.rectTransform, new Vector2(0, 0.5f), new Vector2(X0 + 18, y), new Vector2(1500, 36));
        y -= 38;
    }

    /// <summary>
    /// Text never takes raycasts, so clicks reach the row image or zone underneath.
    /// </summary>
    TMP_Text Txt(Transform p, string t, float tam, TextAlignmentOptions al)
    {
        var go = new GameObject("Texto", typeof(RectTransform));
        go.transform.SetParent(p, false);
        var tx = go.AddComponent<TextMeshProUGUI>();
        tx.font = fuente;
        tx.text = t;  tx.fontSize = tam;  tx.alignment = al;
        tx.color = new Color(0.92f, 0.92f, 0.88f); tx.raycastTarget = false;
        // NoWrap mantiene cada texto en su línea
        tx.textWrappingMode = TextWrappingModes.NoWrap;
        return tx;
    }
    Image Img(Transform p, string n, Color c)
    {
        var go = new GameObject(n, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(p, false);
        var im = go.GetComponent<Image>(); im.color = c; return im;
    }
    /// <summary>
    /// Stretches the rect over its parent with no margins.
    /// </summary>
    static void Llenar(RectTransform r) { r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.offsetMin = r.offsetMax = Vector2.zero; }
    /// <summary>
    /// Anchors to a single point and sets the pivot to the same point (0.5 + (a.y - 0.5) equals
    /// a.y), so pos is an offset from that corner or edge.
    /// </summary>
    static void Ancla(RectTransform r, Vector2 ancla, Vector2 pos, Vector2 tam)
    { r.anchorMin = r.anchorMax = ancla; r.pivot = new Vector2(ancla.x, 0.5f + (ancla.y - 0.5f)); r.anchoredPosition = pos; r.sizeDelta = tam; }

    /// <summary>Una fila del menú: botón, opción con valor o entrada del archivo.</summary>
    class Fila
    {
        /// <summary>
        /// Row root that holds the background, label, marker, value and click zones.
        /// </summary>
        public GameObject go;
        /// <summary>
        /// Background image tinted by Resaltar.
        /// </summary>
        public Image img;
        public TMP_Text tx;
        /// <summary>
        /// Action on Enter or click; null on option rows, which use mas instead.
        /// </summary>
        public System.Action pulsar;
        /// <summary>
        /// Raises the value (right arrow or right zone); on toggles also bound to left when menos
        /// is null.
        /// </summary>
        public System.Action mas;
        public System.Action menos;
        /// <summary>
        /// Archive entry shown in the viewer while this row is selected; null on other screens and
        /// for unfound entries.
        /// </summary>
        public Archivo.C dato;
        /// <summary>
        /// Inactive rows are dimmed, skipped by keyboard navigation and ignore hover and click.
        /// </summary>
        public bool activa = true;
    }
}
