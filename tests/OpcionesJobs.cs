using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>La pantalla OPCIONES del menú principal y la de TECLAS, manejadas con el teclado.</summary>
public class OpcionesPruebas : ConJuego
{
    int fila; // fila elegida en la pantalla abierta (el menú empieza cada pantalla en la 0)
    // Teclas guarda en estático lo que leyó de las preferencias de otra prueba: que relea las de esta.
    public OpcionesPruebas() => Teclas.Restablecer();

    /// <summary>
    /// Opens OPCIONES from the menu, waits up to 2 seconds for the IDIOMA row and sets fila back to
    /// 0.
    /// </summary>
    void AOpciones() { AlMenu(); Pulsar(Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.Enter); Assert.True(Esperar("IDIOMA", 2), Pantalla()); fila = 0; }
    /// <summary>
    /// Presses one arrow per row of difference. For example, going from fila 3 with Ir(1) presses
    /// Up twice. It works only while fila matches the real cursor.
    /// </summary>
    void Ir(int n) { for (; fila < n; fila++) Pulsar(Key.DownArrow); for (; fila > n; fila--) Pulsar(Key.UpArrow); }
    /// <summary>El texto de valor que se ve a la derecha de una fila.</summary>
    static string Valor(string nombre) { var p = Host.Screen(); int i = p.IndexOf(nombre); Assert.True(i >= 0, nombre + " no está:\n" + Pantalla()); return p[i + 1]; }
    // Lo que el juego deja en los sombreadores y materiales: el stand-in lo guarda sin leerlo de vuelta.
    static float Global(string n) => ((Dictionary<string, float>)typeof(Shader).GetField("globales", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[n];
    static float Numero(Material m, string n) => ((Dictionary<string, float>)typeof(Material).GetField("numeros", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m))[n];

    [Fact]
    public void IdiomaSubtitulosYBrillo()
    {
        AOpciones();
        Assert.Contains("ESPAÑOL", Valor("IDIOMA"));
        // Right on the language row switches to English and relabels the screen. Enter on the same
        // row switches back.
        Pulsar(Key.RightArrow);
        Assert.True(Idioma.Ingles); Assert.Equal(1, PlayerPrefs.GetInt("ingles", 0));
        Assert.Contains("OPTIONS", Pantalla()); Assert.Contains("ENGLISH", Valor("LANGUAGE"));
        Pulsar(Key.Enter);
        Assert.False(Idioma.Ingles); Assert.Contains("ESPAÑOL", Valor("IDIOMA"));

        Ir(1); Pulsar(Key.Enter);
        Assert.False(Menu.Subtitulos); Assert.Equal(0, PlayerPrefs.GetInt("subtitulos", 1)); Assert.Equal("NO", Valor("SUBTÍTULOS"));
        Ir(2); Pulsar(Key.RightArrow);
        // One press right stores 1.1, and the subtitle's vertical scale follows, shown as 110%.
        Assert.Equal(1.1f, PlayerPrefs.GetFloat("tam_sub", 0), 3);
        Assert.Equal(1.1f, Narrador.I.subtitulo.rectTransform.localScale.y, 3);
        Assert.Contains("110%", Valor("TAMAÑO DE SUBTÍTULOS"));
        Ir(3); Pulsar(Key.LeftArrow, Key.LeftArrow);
        // Brightness goes to the preference and to the global shader value _TI_Brillo together.
        Assert.Equal(0.9f, PlayerPrefs.GetFloat("brillo", 0), 3); Assert.Equal(0.9f, Global("_TI_Brillo"), 3);
        Assert.Contains("90%", Valor("BRILLO"));
    }

    [Fact]
    public void LosCincoVolumenes()
    {
        AOpciones();
        // Lo que la escena pondría: la voz del narrador y la lluvia que crea el guion
        var voz = Narrador.I.voz = Narrador.I.gameObject.AddComponent<AudioSource>();
        new GameObject("Lluvia").AddComponent<Lluvia>();
        Host.Wait(3f); // la música del menú entra con su fundido
        var musica = GameObject.Find("Musica").GetComponent<AudioSource>();
        // The music volume is a product of factors: 0.55 × 0.8 × 0.9 = 0.396 here. After the music
        // setting changes, it becomes 0.55 × 0.7 × 0.8 = 0.308.
        Assert.Equal(0.55f * 0.8f * 0.9f, musica.volume, 3);

        Ir(4); Pulsar(Key.LeftArrow);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("volumen", 0), 3); Assert.Equal(0.8f, AudioListener.volume, 3);
        Ir(5); Pulsar(Key.LeftArrow, Key.LeftArrow);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("vol_voces", 0), 3); Assert.Equal(0.8f, voz.volume, 3);
        Ir(6); for (int i = 0; i < 5; i++) Pulsar(Key.LeftArrow);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("vol_efectos", 0), 3);
        // The listener's 0.4 equals the master 0.8 times the effects 0.5.
        Assert.Equal(0.4f, AudioListener.volume, 3); Assert.Equal(1f, voz.volume, 3); // la voz compensa los efectos
        Ir(7); Pulsar(Key.LeftArrow);
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("vol_musica", 0), 3); Assert.Equal(0.55f * 0.7f * 0.8f, musica.volume, 3);
        Ir(8); Pulsar(Key.LeftArrow);
        // The rain's ambient level comes out at 0.6 / 0.7 ≈ 0.857, not the stored 0.6.
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("vol_ambiente", 0), 3); Assert.Equal(0.6f / 0.7f, Lluvia.Amb, 3);
        Assert.Contains("60%", Valor("AMBIENTE (lluvia, viento)"));
    }

    [Fact]
    public void RatonYCamaraQuedanParaLaSiguientePartida()
    {
        AOpciones();
        var cam = Jugador.I.camara.GetComponent<Camera>();
        Ir(9); Pulsar(Key.RightArrow);
        // Sensitivity moves in 10% steps of 0.09: one step up gives 0.099, and two steps down from
        // there give 0.081.
        Assert.Equal(0.099f, Jugador.I.sensibilidad, 3); Assert.Contains("110%", Valor("SENSIBILIDAD DEL RATÓN"));
        Pulsar(Key.LeftArrow, Key.LeftArrow);
        Assert.Equal(0.081f, PlayerPrefs.GetFloat("sensibilidad", 0), 3); Assert.Equal(0.081f, Jugador.I.sensibilidad, 3);
        Ir(10); Pulsar(Key.Enter);
        Assert.Equal(-1f, Jugador.InvY); Assert.Equal("SÍ", Valor("INVERTIR RATÓN (vertical)"));
        // The wait lets the camera reach the new field of view.
        Ir(11); Pulsar(Key.RightArrow); Host.Wait(0.5f);
        Assert.Equal(62f, PlayerPrefs.GetFloat("fov", 0)); Assert.Equal(62f, cam.fieldOfView, 2);
        Ir(12); Pulsar(Key.LeftArrow);
        Assert.False(Jugador.Balanceo); Assert.Equal(0, PlayerPrefs.GetInt("balanceo", 1));
        Pulsar(Key.Escape); // al salir se guardan

        // After a fresh start, the menu's player picks up the saved mouse and camera values.
        Host.Reset(); AlMenu(); Host.Wait(0.5f);
        Assert.Equal(0.081f, Jugador.I.sensibilidad, 3);
        Assert.Equal(-1f, Jugador.InvY); Assert.False(Jugador.Balanceo);
        Assert.Equal(62f, Jugador.I.camara.GetComponent<Camera>().fieldOfView, 2);
    }

    [Fact]
    public void ImagenTareasCalidadPantallaYMicro()
    {
        AOpciones();
        var guion = Object.FindAnyObjectByType<Guion>();
        guion.vhs = new Material(Shader.Find("TI/VHS")); // el material de cinta que lleva la escena
        Ir(13); Pulsar(Key.LeftArrow);
        // Filter level 1 sets the VHS material's grain to 0.009 and shows SUAVE.
        Assert.Equal(1, PlayerPrefs.GetInt("filtro_vhs", 2)); Assert.Equal(0.009f, Numero(guion.vhs, "_Grano"), 4);
        Assert.Contains("SUAVE", Valor("IMAGEN DE CINTA (grano, viñeta)"));
        Ir(14); Pulsar(Key.LeftArrow);
        Assert.Equal(1, PlayerPrefs.GetInt("retro", 2)); Assert.Equal(1, Guion.Retro); Assert.Equal(0.4f, Global("_TI_Retro"), 3);
        // The 1.5 seconds let the task list fade to alpha 0 once it is set to show only on change.
        Ir(15); Pulsar(Key.Enter); Host.Wait(1.5f);
        Assert.Equal(0, PlayerPrefs.GetInt("tareas_siempre", 1)); Assert.Equal(0f, Tareas.I.lista.alpha);
        Assert.Contains("AL CAMBIAR (TAB)", Valor("LISTA DE TAREAS"));
        // The cast requires the active pipeline to be a URP asset.
        var urp = (UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline;
        Assert.Contains("BAJA", Valor("CALIDAD GRÁFICA")); // sin gráfica conocida: baja
        Ir(16); Pulsar(Key.RightArrow);
        Assert.Equal(1, PlayerPrefs.GetInt("calidad", 0)); Assert.Equal(30f, urp.shadowDistance); Assert.Contains("MEDIA", Valor("CALIDAD GRÁFICA"));
        // Two presses left from MEDIA store 3, show MUY BAJA and turn off shadows by setting their
        // distance to 0.
        Pulsar(Key.LeftArrow, Key.LeftArrow);
        Assert.Equal(3, PlayerPrefs.GetInt("calidad", 0)); Assert.Equal(0f, urp.shadowDistance); Assert.Contains("MUY BAJA", Valor("CALIDAD GRÁFICA"));
        Ir(17); Pulsar(Key.Enter);
        // This row toggles the same state as F11: ventana 1 and a window 1440 wide.
        Assert.Equal(1, PlayerPrefs.GetInt("ventana", 0)); Assert.False(Screen.fullScreen); Assert.Equal(1440, Screen.width);
        Assert.Equal("VENTANA", Valor("PANTALLA  (F11)"));
        Ir(18); Pulsar(Key.Enter);
        Assert.True(Silencio.UsarMicro); Assert.Equal(1, PlayerPrefs.GetInt("micro", 0)); Assert.Equal("SÍ", Valor("MICRÓFONO (al esconderte)"));
    }

    [Fact]
    public void CambiarTeclasMarcarRepetidasYRestablecer()
    {
        AOpciones(); Ir(19); Pulsar(Key.Enter);
        // TECLAS starts on its first row, so fila goes back to 0 for Ir to stay in step.
        Assert.True(Esperar("RESTABLECER TECLAS", 1), Pantalla()); fila = 0;
        Ir(4); Pulsar(Key.Enter);
        Assert.Equal("...PULSA UNA TECLA", Valor("USAR / COGER"));
        Pulsar(Key.K);
        Assert.Equal(Key.K, Teclas.De(Teclas.A.Usar)); Assert.Equal("K", Valor("USAR / COGER"));
        Ir(0); Pulsar(Key.Enter, Key.S); // ADELANTE con la S de ATRÁS
        Assert.Equal("S  (REPETIDA)", Valor("ADELANTE")); Assert.Equal("S  (REPETIDA)", Valor("ATRÁS"));
        Assert.Equal("C", Valor("CÁMARA")); // la C compartida de fábrica no cuenta
        // Row 14 restores every default, and both marks and custom keys disappear.
        Ir(14); Pulsar(Key.Enter);
        Assert.Equal(Key.W, Teclas.De(Teclas.A.Adelante)); Assert.Equal(Key.E, Teclas.De(Teclas.A.Usar));
        Assert.Equal("W", Valor("ADELANTE")); Assert.DoesNotContain("REPETIDA", Pantalla());
    }

    /// <summary>
    /// Counts the frames where Usar reports a new press, to show that holding a key is not counted
    /// again.
    /// </summary>
    class Oye : MonoBehaviour { public int veces; void Update() { if (Teclas.Pulsa(Teclas.A.Usar)) veces++; } }

    [Fact]
    public void TeclasPorDefectoCambioYChoques()
    {
        // Default keys in action order. C appears twice, for Cámara and for the crouch toggle.
        var def = new[] { Key.W, Key.S, Key.A, Key.D, Key.E, Key.F, Key.Q, Key.C, Key.LeftCtrl, Key.C, Key.LeftShift, Key.Space, Key.R, Key.Tab };
        Assert.Equal(def, Enumerable.Range(0, Teclas.Total).Select(i => Teclas.De((Teclas.A)i)));
        // With the defaults, no action reports a clash, even with C shared.
        Assert.DoesNotContain(Enumerable.Range(0, Teclas.Total), i => Teclas.Choca((Teclas.A)i));
        var oye = new GameObject("Oye").AddComponent<Oye>();
        // Poner saves the key's enum value under "tecla_" plus the action name.
        Teclas.Poner(Teclas.A.Usar, Key.F);
        Assert.Equal((int)Key.F, PlayerPrefs.GetInt("tecla_Usar", 0));
        Assert.True(Teclas.Choca(Teclas.A.Usar)); Assert.True(Teclas.Choca(Teclas.A.Linterna)); Assert.False(Teclas.Choca(Teclas.A.Adelante));
        // E no longer triggers Usar. F held for 0.2 seconds still counts as one press.
        Host.Press(Key.E); Host.Hold(Key.F, 0.2f); // una pulsación, aunque se mantenga
        Assert.Equal(1, oye.veces);
        Teclas.Poner(Teclas.A.Camara, Key.LeftCtrl); // fuera del par Cámara/Agacharse alternar sí choca
        Assert.True(Teclas.Choca(Teclas.A.Camara)); Assert.True(Teclas.Choca(Teclas.A.Agacharse)); Assert.False(Teclas.Choca(Teclas.A.AgacharFijo));
        Teclas.Poner(Teclas.A.Usar, Key.None); Teclas.Poner(Teclas.A.Linterna, Key.None); // sin tecla no hay choque
        Assert.False(Teclas.Choca(Teclas.A.Usar)); Assert.False(Teclas.Mantiene(Teclas.A.Usar));
        Teclas.Restablecer();
        Assert.Equal(def, Enumerable.Range(0, Teclas.Total).Select(i => Teclas.De((Teclas.A)i)));
        // Restablecer removes the saved bindings as well as resetting them in memory.
        Assert.False(PlayerPrefs.HasKey("tecla_Usar"));
    }

    [Fact]
    public void NombresDeTeclas()
    {
        Assert.Equal(("ESPACIO", "SPACE"), (Teclas.Nombre(Key.Space, false), Teclas.Nombre(Key.Space, true)));
        Assert.Equal(("MAYÚS IZQ.", "RIGHT SHIFT"), (Teclas.Nombre(Key.LeftShift, false), Teclas.Nombre(Key.RightShift, true)));
        Assert.Equal(("CTRL DCHO.", "LEFT CTRL"), (Teclas.Nombre(Key.RightCtrl, false), Teclas.Nombre(Key.LeftCtrl, true)));
        // Key.None is shown as a dash, and unnamed keys fall back to their plain label.
        Assert.Equal(new[] { "ALT", "TAB", "—", "K", "1", "PAGE DOWN" },
            new[] { Key.LeftAlt, Key.Tab, Key.None, Key.K, Key.Digit1, Key.PageDown }.Select(k => Teclas.Nombre(k, false)));
        Assert.Equal("F", Teclas.N(Teclas.A.Linterna));
        Assert.Equal("MAYÚS IZQ.", Teclas.N(Teclas.A.Correr));
        // Idioma.Ingles is static, so finally sets it back for the tests that follow.
        Idioma.Ingles = true;
        try { Assert.Equal("LEFT SHIFT", Teclas.N(Teclas.A.Correr)); } finally { Idioma.Ingles = false; }
    }
}
