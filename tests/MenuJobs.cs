using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>El menú principal y lo que se abre desde él: capítulos, logros, archivo, créditos, pausa, continuar...</summary>
public class MenuJobs : ConJuego
{
    /// <summary>
    /// Writes each pair as an int preference and saves once after the loop. Every test calls it
    /// before AlMenu, so the menu starts from these values.
    /// </summary>
    static void Prefs(params (string k, int v)[] p) { foreach (var (k, v) in p) PlayerPrefs.SetInt(k, v); PlayerPrefs.Save(); }
    /// <summary>
    /// Returns the first TMP_Text whose text matches exactly, or null when none does. Raton uses
    /// the result directly, so a missing row ends in a NullReferenceException, not a failed
    /// assertion.
    /// </summary>
    static TMP_Text Texto(string t) => UnityEngine.Object.FindObjectsByType<TMP_Text>().FirstOrDefault(x => x.text == t);
    /// <summary>La fila que lleva la barra naranja de elegida.</summary>
    static string Elegida() => UnityEngine.Object.FindObjectsByType<Image>().Where(i => i.name == "Marca" && i.gameObject.activeInHierarchy)
        .Select(i => i.transform.parent.GetComponentInChildren<TMP_Text>().text).SingleOrDefault();
    /// <summary>
    /// Counts only whole-string matches among the screen texts, so "? ? ?" and "?" are counted
    /// apart.
    /// </summary>
    static int Veces(string t) => Host.Screen().Count(s => s == t);
    /// <summary>El ratón va al centro de la fila y, si se pide, hace clic (pulsa y suelta).</summary>
    static void Raton(string fila, bool clic)
    {
        // The clickable area is the label's parent, and the cast requires that parent to be a
        // RectTransform.
        var rt = (RectTransform)Texto(fila).transform.parent;
        // Moves from the pivot to the rect's centre in local space, then to world space. For
        // example, pivot (0, 1) with a 200×40 rect gives local (100, -20).
        Vector2 p = rt.TransformPoint(new Vector3((0.5f - rt.pivot.x) * rt.rect.width, (0.5f - rt.pivot.y) * rt.rect.height, 0));
        // The pointer moves with no button down, and one frame passes so the hover is seen before
        // any press.
        Host.MouseState(p, default, default, false, false); Host.Frame();
        if (!clic) return;
        // Press and release each get their own frame, so the UI sees both changes that make up a
        // click.
        Host.MouseState(p, default, default, true, false); Host.Frame();
        Host.MouseState(p, default, default, false, false); Host.Frame();
    }

    [Fact]
    public void NavegarConTeclasYRaton()
    {
        // With capitulo 3 saved, the menu opens with CONTINUAR chosen.
        Prefs(("capitulo", 3)); AlMenu();
        Assert.Equal("CONTINUAR", Elegida());
        Pulsar(Key.DownArrow); Assert.Equal("NUEVA CINTA", Elegida());
        Pulsar(Key.S, Key.S); Assert.Equal("LOGROS", Elegida());
        Pulsar(Key.W); Assert.Equal("CAPÍTULOS", Elegida());
        // From CAPÍTULOS, three presses go up past NUEVA CINTA and CONTINUAR, then wrap to SALIR
        // at the bottom.
        Pulsar(Key.UpArrow, Key.UpArrow, Key.UpArrow); Assert.Equal("SALIR", Elegida()); // da la vuelta
        // Three presses down from SALIR wrap round to the third row, and Space confirms it the
        // same way Enter does.
        Pulsar(Key.DownArrow, Key.DownArrow, Key.DownArrow, Key.Space);
        Assert.Contains("Rebobinar la cinta", Pantalla());
        Pulsar(Key.Escape);
        Assert.Contains("NUEVA CINTA", Pantalla()); Assert.Equal("CONTINUAR", Elegida());

        // Hovering alone moves the orange mark. No click is needed to change the chosen row.
        Raton("ARCHIVO", false); Assert.Equal("ARCHIVO", Elegida());
        Raton("ARCHIVO", true); Assert.Contains("lo que dejó Elías", Pantalla());
        Raton("VOLVER", true); Assert.Contains("NUEVA CINTA", Pantalla());
    }

    [Fact]
    public void ElegirCapitulo()
    {
        Prefs(("capitulo", 3)); AlMenu();
        Pulsar(Key.DownArrow, Key.DownArrow, Key.Enter);
        // Chapters from day 3 on are locked, and each one shows only "? ? ?".
        Assert.Contains("NOCHE 2 · PASOS", Pantalla()); Assert.Equal(4, Veces("? ? ?"));  // del día 3 en adelante, cerrados
        Pulsar(Key.DownArrow, Key.DownArrow, Key.DownArrow); Assert.Equal("NOCHE 2 · PASOS", Elegida());
        Pulsar(Key.DownArrow); Assert.Equal("VOLVER", Elegida());                         // los cerrados se saltan
        Pulsar(Key.UpArrow, Key.UpArrow, Key.Enter);
        // Confirming a chapter leaves the menu right away, and the chapter's first subtitle
        // follows.
        Assert.False(Menu.EnMenu);
        Assert.True(Esperar("A la mañana siguiente me dije que había sido un sueño.", 20), Pantalla());
        Assert.Equal("A la mañana siguiente me dije que había sido un sueño.", Narrador.I.subtitulo.text);
        // The chapter picked decides where play starts: Cap is 2 here, even though the saved
        // chapter is 3.
        Assert.Equal(2, PuntoGuardado.Cap);
    }

    [Fact]
    public void PantallaDeLogros()
    {
        // Two achievements are already earned, so the menu counter reads 2/13.
        Prefs(("ti_logro_fin0", 1), ("ti_logro_duke", 1)); AlMenu();
        Assert.Contains("2/13", Pantalla());
        Pulsar(Key.DownArrow, Key.Enter);
        Assert.Contains("2 de 13", Pantalla());
        Assert.Contains("LA CARRETERA", Pantalla()); Assert.Contains("BUEN CHICO", Pantalla()); Assert.Contains("HASTA QUE AMANEZCA", Pantalla());
        Assert.Equal(6, Veces("? ? ?")); Assert.Equal(6, Veces("?"));  // los ocultos sin conseguir, tapados
        // Hidden achievements that have not been earned keep their titles off the screen.
        Assert.DoesNotContain("LA ESCOPETA", Pantalla());
    }

    [Fact]
    public void ArchivoVisorYCintas()
    {
        Prefs(("col_col_foto1", 1), ("col_col_cinta1", 1), ("col_col_cinta2", 1)); AlMenu();
        Assert.Contains("3/9", Pantalla());
        Pulsar(Key.DownArrow, Key.DownArrow, Key.Enter);
        // Three of the nine items are found. The six missing ones are covered, and both found
        // tapes offer OÍR.
        Assert.Contains("3 de 9", Pantalla()); Assert.Equal(6, Veces("? ? ?")); Assert.Equal(2, Veces("OÍR"));
        Assert.Contains("Foto: «Elías, verano del 89». El abuelo en el porche.", Pantalla());  // el visor, con lo elegido
        Pulsar(Key.DownArrow); Assert.Equal("CINTA 1 · NOVIEMBRE DEL 71", Elegida());
        Assert.Contains(Archivo.De("col_cinta1").es, Pantalla());
        Pulsar(Key.Enter);
        // Single fails unless exactly one AudioSource on the menu holds this tape's clip.
        var voz = Menu.I.GetComponents<AudioSource>().Single(a => a.clip && a.clip.name.EndsWith("cinta_elias_1"));
        Host.Wait(1f); Assert.True(voz.isPlaying);
        Host.Wait(2f); Assert.Equal(1, PlayerPrefs.GetInt("ti_marca_cintas", 0));              // oída entera
        Pulsar(Key.DownArrow, Key.Enter); Host.Wait(3f);
        // Hearing the second tape as well is what grants the "cintas" achievement.
        Assert.True(Logros.Tiene("cintas"));                                            // las dos: el logro
    }

    [Fact]
    public void RodarCreditos()
    {
        AlMenu();
        // Two presses up from CONTINUAR wrap through SALIR and stop on CRÉDITOS.
        Pulsar(Key.UpArrow, Key.UpArrow, Key.Enter);
        Assert.True(Creditos.Rodando);
        Assert.Contains("E / Esc  saltar", Pantalla()); Assert.Contains("GRACIAS POR JUGAR", Pantalla());
        Pulsar(Key.Escape, Key.DownArrow); Host.Wait(1f);                                       // el primer segundo no se salta; el menú no se mueve
        Assert.True(Creditos.Rodando); Assert.Equal("CRÉDITOS", Elegida());
        // After the first second has passed, Escape stops the credits and brings back the menu
        // text.
        Pulsar(Key.Escape); Host.Wait(0.2f);
        Assert.False(Creditos.Rodando); Assert.DoesNotContain("GRACIAS POR JUGAR", Pantalla());
        Assert.True(Menu.EnMenu); Assert.Contains("NUEVA CINTA", Pantalla());
    }

    [Fact]
    public void Salir()
    {
        AlMenu();
        // One press up from the first row wraps to SALIR, the last row.
        Pulsar(Key.UpArrow); Assert.Equal("SALIR", Elegida());
        Pulsar(Key.Enter);
        // The Host records the quit request and does not end the process.
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void PausaYVolverAlMenu()
    {
        AlMenu();
        // Keeps the Guion from the first scene, so the test can later check that it was replaced.
        var guion = UnityEngine.Object.FindAnyObjectByType<Guion>();
        Pulsar(Key.Enter); Assert.True(Esperar("DÍA 1", 20), Pantalla());
        Pulsar(Key.Escape);
        // Pausing freezes time: timeScale is 0 until the game returns to the menu.
        Assert.True(Menu.Pausado); Assert.Equal(0f, Time.timeScale); Assert.Contains("PAUSA", Pantalla());
        Pulsar(Key.DownArrow, Key.DownArrow); Assert.Equal("VOLVER AL MENÚ", Elegida());
        // One frame after Enter, the loading text is already on screen.
        Pulsar(Key.Enter); Host.Frame();
        Assert.Contains("CARGANDO...", Pantalla());
        Assert.True(Esperar("NUEVA CINTA", 20), Pantalla());
        Assert.True(Menu.EnMenu); Assert.Equal(1f, Time.timeScale);
        // A destroyed Unity object converts to false, so the old Guion is gone and a new one
        // exists.
        Assert.False(guion); Assert.True(UnityEngine.Object.FindAnyObjectByType<Guion>());      // la escena se volvió a montar
    }

    [Fact]
    public void Continuar()
    {
        Prefs(("capitulo", 3)); AlMenu();
        Assert.Contains("Noche 2 · Pasos", Pantalla());
        Pulsar(Key.Enter);
        Assert.True(Esperar("La segunda noche dejé de pensar que era una broma.", 20), Pantalla());

        // capitulo is deleted after the reset, so only ti_noche1 decides what CONTINUAR resumes.
        Host.Reset(); PlayerPrefs.DeleteKey("capitulo"); Prefs(("ti_noche1", 1)); AlMenu();
        Assert.Contains("Noche 1 · La grabación", Pantalla());
        Pulsar(Key.Enter);
        Assert.True(Esperar("NOCHE 1", 10), Pantalla()); Assert.Equal(8, PuntoGuardado.Cap);

        // A checkpoint saved with a count of 3 makes CONTINUAR rewind and show the counter as 0/3.
        Host.Reset(); Prefs(("ti_cp_cap", 2), ("ti_cp_n", 3)); AlMenu();
        Assert.Contains("Día 2 · Barro", Pantalla());
        Pulsar(Key.Enter);
        Assert.True(PuntoGuardado.Rebobinando);
        Assert.True(Esperar("REBOBINANDO", 5), Pantalla()); Assert.Contains("0/3", Pantalla());
        UnityEngine.Object.Destroy(UnityEngine.Object.FindAnyObjectByType<PruebaAuto>().gameObject); Host.Frame(); // al quitarse deja Prueba apagada para las demás
    }

    [Fact]
    public void NombresDeLosFinales()
    {
        // 0b1010 sets bits 1 and 3. Endings 2 and 4 show their names, and endings 1 and 3 stay
        // covered.
        Prefs(("ti_noche1", 1), ("ti_finales", 0b1010)); AlMenu();
        Assert.Contains("FINALES ENCONTRADOS  2/4", Pantalla());
        Pulsar(Key.DownArrow, Key.DownArrow, Key.Enter);
        Assert.Contains("1 · ? ? ?      2 · LA ESCOPETA      3 · ? ? ?      4 · EL AGENTE", Pantalla());
    }

    [Fact]
    public void PantallaCompletaConF11()
    {
        AlMenu();
        Assert.True(Screen.fullScreen);
        Pulsar(Key.F11);
        // Leaving full screen stores ventana 1, and the Host's window is 1440 wide. Full screen
        // returns to 1920 wide and stores 0.
        Assert.False(Screen.fullScreen); Assert.Equal(1440, Screen.width); Assert.Equal(1, PlayerPrefs.GetInt("ventana", 0));
        Pulsar(Key.F11);
        Assert.True(Screen.fullScreen); Assert.Equal(1920, Screen.width); Assert.Equal(0, PlayerPrefs.GetInt("ventana", 1));
    }

    [Fact]
    public void RendimientoConF3()
    {
        AlMenu();
        // The counter stays hidden without F3, even after five seconds of frames.
        Host.Wait(5f); Assert.DoesNotContain("FPS medio", Pantalla());
        Pulsar(Key.F3); Assert.Contains("FPS medio 60", Pantalla());
        Pulsar(Key.F3); Assert.DoesNotContain("FPS medio", Pantalla());
    }

    [Fact]
    public void RecorridoDemo()
    {
        // A fresh folder per run keeps the child's log, FIN.txt and data apart from other runs.
        var dir = Path.Combine(Path.GetTempPath(), "juego-demo-" + Guid.NewGuid().ToString("N"));
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        // Starts the game assembly in its own dotnet process with the -ti_demo flag and the output
        // folder as arguments.
        foreach (var a in new[] { typeof(Inicio).Assembly.Location, "-ti_demo", dir }) psi.ArgumentList.Add(a);
        // Points the child's data path inside the folder, so its saved preferences do not touch
        // this process's.
        psi.Environment["STANDIN_DATA_PATH"] = Path.Combine(dir, "datos");
        using var p = Process.Start(psi);
        // Closing stdin means the child reads end-of-input and never waits for typing.
        p.StandardInput.Close();
        // Reading stdout in the background keeps the pipe drained, so the child cannot block on a
        // full buffer.
        var salida = p.StandardOutput.ReadToEndAsync();
        // Allows the demo run up to 120 seconds before the test fails.
        Assert.True(p.WaitForExit(120000));
        Assert.Contains("menú principal a la vista", File.ReadAllText(Path.Combine(dir, "demo_log.txt")));
        Assert.StartsWith("errores 0", File.ReadAllText(Path.Combine(dir, "FIN.txt")));
        // The folder is deleted only when every assertion above has passed.
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ElCapituloGuardadoNoRetrocede()
    {
        // A lower value does not replace a higher one, so the chapter stays at 4.
        Menu.CapituloGuardado = 4; Menu.CapituloGuardado = 2;
        Assert.Equal(4, Menu.CapituloGuardado);
        Menu.CapituloGuardado = 5;
        // A higher value replaces the old one and is written to the capitulo preference.
        Assert.Equal(5, PlayerPrefs.GetInt("capitulo", 0));
    }
}
