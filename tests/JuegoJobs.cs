/*
 * End-to-end tests of in-game behaviour, built on ConJuego, which gives each test a fresh temp
 * data folder and a reset host. A test boots the game and, through Jugar's mapa callback, builds
 * its objects after boot but before the menu is reached, so they already exist when play starts.
 * It then drives the game with key presses, held keys, mouse states and waits of game time. It
 * checks the texts returned by Host.Screen, the game's static state and PlayerPrefs. Esperar polls
 * the screen while time advances; Ve only looks at the current snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Los trabajos del juego dentro de la partida: capítulo 1, tareas, narrador, notas, visor,
/// coleccionables, puertas, generador, linterna y logros.</summary>
public class JuegoJobs : ConJuego
{
    /// <summary>Un cubo con su colisionador y el componente del proyecto, como lo tendría el mapa.</summary>
    static T Poner<T>(string nombre, Vector3 pos, float lado, Action<T> campos = null) where T : Component
    {
        // A primitive cube has edge 1, so scaling by lado gives a box of that edge centred on pos;
        // for example, lado 0.3 gives a 0.3 m box.
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = nombre;
        g.transform.position = pos;
        g.transform.localScale = Vector3.one * lado;
        // The component is added before campos runs, so anything it does on being added sees
        // default fields. The test's values are set before any frame runs, because Jugar only
        // waits after mapa returns.
        var c = g.AddComponent<T>();
        campos?.Invoke(c);
        return c;
    }

    /// <summary>Lo que queda a 1,2 m delante de los ojos del jugador (mira hacia +z).</summary>
    static readonly Vector3 Delante = new Vector3(0f, 1.62f, 1.2f);

    /// <summary>Arranca, monta el suelo y lo pedido, y juega NUEVA CINTA hasta la primera tarea.</summary>
    static void Jugar(Action mapa = null, string tarea = "Busca la llave bajo el tocón")
    {
        Arrancar();
        // The floor box is 0.2 m thick and centred at y = -0.1, so its top lies at y = 0, where
        // the player and the placed objects stand.
        var suelo = new GameObject("Suelo").AddComponent<BoxCollider>();
        suelo.size = new Vector3(40f, 0.2f, 40f);
        suelo.transform.position = new Vector3(0f, -0.1f, 0f);
        mapa?.Invoke();
        // The main-menu label depends on the "ingles" pref, which defaults to 0 (Spanish). A test
        // that sets it to 1 before calling Jugar therefore waits for the English label.
        Assert.True(Esperar(PlayerPrefs.GetInt("ingles", 0) == 1 ? "NEW TAPE" : "NUEVA CINTA"), Pantalla());
        // Enter at the main menu starts a new tape, as NuevaCintaEmpiezaElCapitulo1 checks.
        Pulsar(Key.Enter);
        // The expected text marks the point where play has begun. It waits up to 60 s of game time
        // in 0.5 s steps; callers pass another text, such as "REBOBINANDO", when the start
        // differs.
        Assert.True(Esperar(tarea, 60f), Pantalla());
    }

    /// <summary>
    /// No time advances here, so Ve sees only what the last frame put on screen. Call it after
    /// Pulsar, Wait, Hold or Frame.
    /// </summary>
    static bool Ve(string texto) => Host.Screen().Any(s => s.Contains(texto));

    [Fact]
    public void NuevaCintaEmpiezaElCapitulo1()
    {
        var fallos = new List<string>();
        // Unity's handler receives the message, the stack trace and the log type; only the
        // messages of errors and exceptions are kept, and the list must be empty at the end.
        Application.logMessageReceived += (c, s, t) => { if (t == LogType.Exception || t == LogType.Error) fallos.Add(c); };
        AlMenu();
        Pulsar(Key.Enter);
        // Checked straight after Enter: the loading screen must already be up, showing the chapter
        // title and its date line.
        Assert.True(PantallaCarga.Activa && Ve("Día 1 · La llegada") && Ve("11-11-1994"), Pantalla());
        Assert.True(Esperar("Basado en el testimonio de Daniel Moreno."), Pantalla());
        Assert.False(PantallaCarga.Activa);
        Assert.True(Esperar("DÍA 1") && Ve("La llegada"), Pantalla());
        Assert.True(Esperar("- Busca la llave bajo el tocón"), Pantalla());
        Assert.False(Jugador.I.Bloqueado);
        // A red ambient component above zero shows that the chapter's lighting was applied once
        // play began.
        Assert.True(RenderSettings.ambientLight.r > 0f, "luz ambiente " + RenderSettings.ambientLight);
        Assert.Empty(fallos);
    }

    [Fact]
    public void ContinuarRebobinaHastaElPuntoYDevuelveElMando()
    {
        // The checkpoint prefs are seeded before boot, so starting the tape rewinds instead of
        // showing the first task; that is why Jugar waits for "REBOBINANDO".
        PlayerPrefs.SetInt("ti_cp_cap", 0); PlayerPrefs.SetInt("ti_cp_n", 1);
        Jugar(() => Poner<Interactuable>("Llave", new Vector3(3f, 0.15f, 4f), 0.3f, i => i.id = "llave"), "REBOBINANDO");
        Assert.True(PuntoGuardado.Rebobinando && Prueba.Activa, Pantalla());
        // At most 120 waits of 0.5 s, i.e. 60 s of game time, while the rewind is still running.
        for (int i = 0; i < 120 && PuntoGuardado.Rebobinando; i++) Host.Wait(0.5f);
        Assert.True(PuntoGuardado.Hechas >= 1 && PuntoGuardado.Objetivo == -1 && !Prueba.Activa, "hechas " + PuntoGuardado.Hechas);
        Assert.False(Ve("REBOBINANDO"), Pantalla());
        Assert.True(Esperar("Entra en la cabaña", 10f), Pantalla());
    }

    [Fact]
    public void LaTareaSeApuntaSeCumpleYSeVa()
    {
        // With the always-show option off, the task list hides itself after a while; the 11 s wait
        // below relies on that.
        PlayerPrefs.SetInt("tareas_siempre", 0);
        Jugar(() => Poner<Interactuable>("Llave", Delante, 0.3f, i => i.id = "llave"));
        // Sin la opción de verla siempre, se apaga sola; mantener la tecla de tareas la enseña.
        Host.Wait(11f);
        Assert.False(Ve("Busca la llave"), Pantalla());
        // Holding Tab for 0.5 s brings the hidden list back.
        Host.Hold(Key.Tab, 0.5f);
        Assert.True(Ve("- Busca la llave bajo el tocón"), Pantalla());
        // Se usa la llave: la tarea queda tachada, se va, y llega la siguiente.
        Assert.True(Ve("E   Usar"), Pantalla());
        // The key was placed at Delante, 1.2 m in front of the eyes, so E uses it.
        Pulsar(Key.E);
        // The strike-through is a rich-text tag inside the raw text, so the check reads the list's
        // text property rather than the screen.
        Assert.Contains("<s>Busca la llave bajo el tocón</s>", Tareas.I.lista.text);
        Host.Wait(3f);
        Assert.False(Ve("Busca la llave"), Pantalla());
        Assert.True(Esperar("- Entra en la cabaña"), Pantalla());
    }

    [Fact]
    public void LaCompraSeTachaAlCogerLoUltimoYTocaPagar()
    {
        Jugar(() =>
        {
            Poner<Interactuable>("Pan", Delante, 0.3f, i => i.id = "compra_pan");
            Poner<Interactuable>("Caja", new Vector3(10f, 0.5f, -10f), 0.5f, i => i.id = "pagar");
        }, "- Coge la compra (0/1): pan");
        Pulsar(Key.E);
        Assert.Contains("<s>Coge la compra (0/1): pan</s>", Tareas.I.lista.text);
        Assert.True(Esperar("- Paga en la caja"), Pantalla());
    }

    [Fact]
    public void NarradorSubtitulosBarraYElecciones()
    {
        PlayerPrefs.SetInt("ingles", 1);
        // With English on, the first line awaited is the English narration.
        Jugar(null, "The key's under the stump by the porch.");
        var n = Narrador.I;
        // A fraction of 0.5 is expected to show 24 '|' characters next to the label.
        n.Barra("Cargando", "Loading", 0.5f);
        Host.Frame();
        Assert.True(Ve("Loading...") && Ve(new string('|', 24)), Pantalla());
        // A negative fraction removes the bar.
        n.Barra("", "", -1f);
        Host.Frame();
        Assert.False(Ve("Loading..."), Pantalla());
        // Una elección con flechas y ENTER; otra con el número.
        n.StartCoroutine(n.Elegir(new[] { "Sí", "No", "Nada" }, new[] { "Yes", "No", "Nothing" }));
        Host.Wait(0.5f);
        Assert.True(Ve("WHAT DO YOU SAY?") && Ve("> 1. YES") && Ve("2. NO"), Pantalla());
        Assert.True(Jugador.I.Bloqueado);
        Pulsar(Key.DownArrow);
        Assert.True(Ve("> 2. NO"), Pantalla());
        Pulsar(Key.Enter);
        Host.Wait(0.5f);
        // Elegido is zero-based: one DownArrow from the first option and Enter give 1, i.e. "No".
        Assert.Equal(1, n.Elegido);
        Assert.False(n.Eligiendo || Ve("WHAT DO YOU SAY?") || Jugador.I.Bloqueado, Pantalla());
        n.StartCoroutine(n.Elegir(new[] { "Sí", "No", "Nada" }, new[] { "Yes", "No", "Nothing" }));
        Host.Wait(0.5f);
        // A digit key picks directly: 3 selects the third option, giving Elegido 2.
        Pulsar(Key.Digit3);
        Host.Wait(0.5f);
        Assert.Equal(2, n.Elegido);
    }

    [Fact]
    public void LaNotaSeLeeYSeCierra()
    {
        Nota nota = null;
        // The callback stores the note in the outer local, so the test can later check leida.
        Jugar(() => nota = Poner<Nota>("Nota_mesa", Delante, 0.25f, x =>
            { x.accionES = "Leer"; x.textoES = "Daniel: no abras a nadie."; x.textoEN = "Daniel: open to no one."; }));
        Assert.True(Ve("E   Leer"), Pantalla());
        Pulsar(Key.E);
        Host.Wait(0.5f);
        Assert.True(LectorNotas.Abierto && Ve("Daniel: no abras a nadie.") && Ve("[E] Cerrar"), Pantalla());
        // Opening the reader both blocks the player and marks the note as read.
        Assert.True(Jugador.I.Bloqueado && nota.leida);
        Pulsar(Key.E);
        Host.Wait(0.5f);
        Assert.False(LectorNotas.Abierto || Ve("no abras a nadie") || Jugador.I.Bloqueado, Pantalla());
    }

    [Fact]
    public void ElVisorEnseñaLoExaminadoYLoDeja()
    {
        Jugar(() => Poner<Examinable>("Taza", Delante, 0.2f, x =>
            { x.accionES = "Examinar"; x.textoES = "La taza del abuelo."; x.textoEN = "Grandpa's mug."; }));
        Assert.True(Ve("E   Examinar"), Pantalla());
        Pulsar(Key.E);
        Host.Wait(0.5f);
        // The viewer's copy of the examined object is found by this name; its first child carries
        // the mesh that gets rotated.
        var copia = GameObject.Find("Examinando");
        Assert.True(Visor.I.Mirando && copia && copia.GetComponentInChildren<MeshRenderer>(), Pantalla());
        Assert.True(Ve("Ratón: girar") && Esperar("La taza del abuelo.", 3f), Pantalla());
        // El ratón lo gira.
        var giro = copia.transform.GetChild(0).localRotation.eulerAngles.y;
        // A horizontal mouse movement of 200 is fed in while the viewer is open.
        Host.MouseState(Vector2.zero, new Vector2(200f, 0f), Vector2.zero, false, false);
        Host.Wait(0.3f);
        // DeltaAngle handles wrap-around (350 against 10 gives 20), so the turn is measured
        // correctly even across 0/360.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(giro, copia.transform.GetChild(0).localRotation.eulerAngles.y)) > 20f);
        Pulsar(Key.E);
        Host.Frame();
        // After E and one frame, the copy compares as false, meaning the viewer destroyed it.
        Assert.False(Visor.I.Mirando || copia || Ve("Ratón: girar") || Jugador.I.Bloqueado, Pantalla());
    }

    /// <summary>Un coleccionable del archivo delante del jugador, recogido con E.</summary>
    static void Recoger(string id)
    {
        // This helper wraps Jugar, so callers must not boot the game again.
        Jugar(() => Poner<Coleccionable>("Recorte", Delante, 0.3f, x =>
            { x.id = id; x.accionES = "Mirar"; x.textoES = "Un mapa dibujado a mano."; x.textoEN = "A hand-drawn map."; }));
        Assert.True(Ve("E   Mirar"), Pantalla());
        Pulsar(Key.E);
        Host.Wait(0.5f);
    }

    [Fact]
    public void ElColeccionableQuedaEnElArchivo()
    {
        Recoger("col_mapa");
        Assert.True(Ve("Un mapa dibujado a mano.") && Ve("Archivo 1/9"), Pantalla());
        // The pref key is "col_" plus the id, so id "col_mapa" is stored as "col_col_mapa";
        // "coleccionables" holds the running total.
        Assert.Equal(1, PlayerPrefs.GetInt("col_col_mapa", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("coleccionables", 0));
        Pulsar(Key.E);
        // Pausa, vuelta al menú, y la pantalla del archivo.
        Pulsar(Key.Escape);
        Assert.True(Esperar("VOLVER AL MENÚ", 2f), Pantalla());
        // Two DownArrows and Enter in the pause menu reach "VOLVER AL MENÚ".
        Pulsar(Key.DownArrow, Key.DownArrow, Key.Enter);
        Assert.True(Esperar("NUEVA CINTA") && Ve("1/9"), Pantalla());
        // The same sequence on the main menu opens the archive screen.
        Pulsar(Key.DownArrow, Key.DownArrow, Key.Enter);
        Assert.True(Esperar("1 de 9", 2f) && Ve("EL MAPA DEL ABUELO"), Pantalla());
        // Of 9 entries, one has been found, so 8 stay hidden as "? ? ?".
        Assert.Equal(8, Host.Screen().Count(s => s == "? ? ?"));
    }

    [Fact]
    public void SinMallaQueVerLaFotoSeAbreEnElLectorConSuPieSobreElFondo()
    {
        Jugar(() =>
        {
            // Built by hand with only a collider and no mesh, so there is nothing to turn in the
            // viewer, and the item opens in the note reader instead.
            var g = new GameObject("Foto_suelta");
            g.transform.position = Delante;
            g.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
            var c = g.AddComponent<Coleccionable>();
            c.id = "col_foto1"; c.accionES = "Mirar"; c.textoES = "El abuelo en el porche."; c.textoEN = "Grandpa on the porch.";
        });
        Pulsar(Key.E);
        Host.Wait(0.5f);
        Assert.True(LectorNotas.Abierto && Ve("El abuelo en el porche."), Pantalla());
        // La primera vez el fondo oscuro ya se creó antes que el pie: tiene que quedar detrás.
        var panel = GameObject.Find("PiePanel").transform;
        var pie = panel.parent.GetComponentsInChildren<TMP_Text>().Single(t => t.text.StartsWith("El abuelo"));
        // In the UI, a lower sibling index is drawn first, so the panel must come before the
        // caption to stay behind it.
        Assert.True(panel.GetSiblingIndex() < pie.transform.GetSiblingIndex());
    }

    [Fact]
    public void LaPuertaSeAbreYSeCierra()
    {
        Puerta p = null;
        // Starting locked makes the first E show only the locked message.
        Jugar(() => p = Poner<Puerta>("Puerta_cuarto", Delante, 0.5f, x => x.cerradaConLlave = true));
        Pulsar(Key.E);
        Assert.True(Esperar("Está cerrada con llave.", 3f), Pantalla());
        Assert.False(p.abierta);
        p.cerradaConLlave = false;
        Pulsar(Key.E);
        Host.Wait(1f);
        Assert.True(p.abierta && Ve("E   Cerrar"), Pantalla());
        // The open door's yaw is expected at -100 degrees; DeltaAngle maps 260 to -100. The last
        // argument rounds both values to one decimal place before comparing.
        Assert.Equal(-100f, Mathf.DeltaAngle(0f, p.transform.eulerAngles.y), 1);
        Pulsar(Key.E);
        Host.Wait(1f);
        Assert.True(!p.abierta && Ve("E   Abrir"), Pantalla());
        Assert.Equal(0f, Mathf.DeltaAngle(0f, p.transform.eulerAngles.y), 1);
    }

    [Fact]
    public void ElGeneradorArrancaATirones()
    {
        Generador gen = null;
        Jugar(() =>
        {
            gen = Poner<Generador>("Generador_sotano", Delante, 0.5f, x => x.accionES = "Arrancar");
            // La barra de carga y su ayuda, en un grupo de la interfaz.
            T Ui<T>(string n, Transform padre) where T : Component
            { var g = new GameObject(n, typeof(RectTransform)); g.transform.SetParent(padre, false); return g.AddComponent<T>(); }
            // The group starts fully transparent and is parented under the existing "Interfaz"
            // object.
            gen.grupoBarra = Ui<CanvasGroup>("Barra_generador", GameObject.Find("Interfaz").transform);
            gen.grupoBarra.alpha = 0f;
            gen.barra = Ui<UnityEngine.UI.Image>("Carga", gen.grupoBarra.transform);
            gen.ayuda = Ui<TextMeshProUGUI>("Ayuda", gen.grupoBarra.transform);
        });
        Assert.True(Ve("E   Arrancar"), Pantalla());
        // The id is set after Jugar but before the first use, so the check on UltimoId below can
        // match it.
        gen.id = "generador_prueba";
        Pulsar(Key.E);
        Host.Wait(0.5f);
        Assert.True(Ve("Clic para tirar de la cuerda") && Jugador.I.Bloqueado, Pantalla());
        // The three E presses and the click, pressed in one frame and released in the next, each
        // count as a pull.
        for (int i = 0; i < 3; i++) Pulsar(Key.E);
        Host.MouseState(Vector2.zero, Vector2.zero, Vector2.zero, true, false);
        Host.Frame();
        Host.MouseState(Vector2.zero, Vector2.zero, Vector2.zero, false, false);
        Host.Frame();
        // After these pulls the charge is past half but the generator is not yet running.
        Assert.True(gen.barra.fillAmount > 0.5f && !gen.Funciona);
        // At most four more pulls, stopping as soon as it runs.
        for (int i = 0; i < 4 && !gen.Funciona; i++) Pulsar(Key.E);
        Assert.True(gen.Funciona && !Jugador.I.Bloqueado);
        Assert.Equal("generador_prueba", Interactuable.UltimoId);   // el arranque cuenta como uso: el guion lo espera
        Host.Wait(1f);
        Assert.False(Ve("Clic para tirar") || Ve("Arrancar"), Pantalla());
    }

    [Fact]
    public void AlEsconderseTrasAndarElRuidoSeApaga()
    {
        Jugar();
        // Walking forward for 1 s raises the noise above 0.4.
        Host.Hold(Key.W, 1f);
        Assert.True(Jugador.I.Ruido > 0.4f, Jugador.I.Ruido.ToString());
        Jugador.I.SoloMirar = true;               // tumbado o escondido, como lo pone el guion
        Host.Wait(1f);
        // Once only looking is set, the noise drops to exactly zero within a second.
        Assert.Equal(0f, Jugador.I.Ruido);
    }

    [Fact]
    public void LaLinternaSeEnciendeYSeApaga()
    {
        AlMenu();
        // The flashlight already exists at the main menu, before play starts.
        var luz = GameObject.Find("Linterna").GetComponent<Light>();
        Assert.NotNull(luz.GetComponent<Linterna>());
        Pulsar(Key.F);
        Assert.False(luz.enabled);                 // en el menú no
        Pulsar(Key.Enter);
        Assert.True(Esperar("Busca la llave", 60f), Pantalla());
        Pulsar(Key.F);
        Assert.True(luz.enabled && luz.GetComponent<Linterna>().halo.enabled);
        Pulsar(Key.F);
        Assert.False(luz.enabled || luz.GetComponent<Linterna>().halo.enabled);
    }

    [Fact]
    public void ElLogroSaleEnPantallaYSeGuarda()
    {
        // Una partida anterior dejó el archivo a falta del mapa.
        foreach (var d in Archivo.Datos) if (d.id != "col_mapa") PlayerPrefs.SetInt("col_" + d.id, 1);
        // With every other entry already stored, picking up the map completes the archive and
        // grants the achievement.
        Recoger("col_mapa");
        Assert.True(Esperar("El archivo de Elías", 2f) && Ve("LOGRO"), Pantalla());
        Assert.Equal(1, PlayerPrefs.GetInt("ti_logro_archivo", 0));
        // After 6 s the achievement notice has gone.
        Host.Wait(6f);
        Assert.False(Ve("El archivo de Elías"), Pantalla());
    }

    [Fact]
    public void ReglasDeLogrosYArchivo()
    {
        AlMenu();
        // Logros: las marcas lo dan solo cuando están todas.
        Logros.Dar("pistas");
        // Two marks alone do not grant "duke", so only "pistas" counts.
        Logros.Marca("duke", 1, 7, "duke"); Logros.Marca("duke", 4, 7, "duke");
        Assert.Equal(1, Logros.Conseguidos);
        // The third mark completes the set, bringing the total to 2.
        Logros.Marca("duke", 2, 7, "duke");
        Assert.Equal(2, Logros.Conseguidos);
        // Archivo: ids desconocidos no cuentan, repetir no suma.
        Archivo.Apuntar("col_nada"); Archivo.Apuntar("col_foto1"); Archivo.Apuntar("col_foto1");
        // The unknown id is ignored and the repeated id counts once, leaving 1.
        Assert.Equal(1, Archivo.Encontrados);
        Assert.Equal(1, PlayerPrefs.GetInt("coleccionables", 0));
        // An unknown id writes no pref at all.
        Assert.False(PlayerPrefs.HasKey("col_col_nada"));
        // Los logros ocultos no se desvelan hasta tenerlos; lo no encontrado del archivo, tampoco.
        Logros.Dar("noeres");
        // DownArrow and Enter on the main menu open the achievements list, with 3 of 13 earned:
        // pistas, duke and the hidden noeres.
        Pulsar(Key.DownArrow, Key.Enter);
        Assert.True(Esperar("3 de 13", 2f) && Ve("NO ERES TÚ") && Ve("BUEN CHICO"), Pantalla());
        // Here 6 of the remaining entries are hidden, so some unearned achievements must still
        // show their names.
        Assert.Equal(6, Host.Screen().Count(s => s == "? ? ?"));
        // Escape returns to the menu; the next two DownArrows and Enter open the archive.
        Pulsar(Key.Escape, Key.DownArrow, Key.DownArrow, Key.Enter);
        Assert.True(Esperar("1 de 9", 2f) && Ve("FOTO · VERANO DEL 89"), Pantalla());
        Assert.Equal(8, Host.Screen().Count(s => s == "? ? ?"));
    }

    [Fact]
    public void RarosTienenTopePorCapitulo()
    {
        // P calls Permiso veces times with the same key and cap, and records each answer.
        bool[] P(string k, int max, int veces) => Enumerable.Range(0, veces).Select(_ => Raros.Permiso(k, max)).ToArray();
        // A cap of 2 allows two events, then refuses.
        Assert.Equal(new[] { true, true, false }, P("crujido", 2, 3));
        // A cap of 0 refuses from the start.
        Assert.Equal(new[] { false }, P("buho", 0, 1));
        Menu.CapituloGuardado = 3;                  // otro capítulo, cuenta nueva
        Assert.Equal(new[] { true, false }, P("crujido", 1, 2));
        Menu.CapituloGuardado = 2;                  // no retrocede
        Assert.Equal(new[] { false }, P("crujido", 1, 1));
        Raros.Olvidar();                            // empezar de nuevo: lo de antes no cuenta
        // After forgetting, the previously exhausted key is allowed again.
        Assert.True(Raros.Permiso("crujido", 1));
    }
}
