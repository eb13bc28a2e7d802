/*
 * Runs an unattended test pass of a built player launched with -ti_demo followed by a folder. A
 * static hook that runs before the first scene creates one persistent object carrying this
 * component. Its Start opens a timestamped log in that folder, counts every error, exception and
 * assert the engine reports, and launches a single long coroutine. That coroutine waits for the
 * menu and photographs its pages. It checks that the volume, language, subtitle and sensitivity
 * settings take effect and then puts the player's values back. It then plays a new game while
 * sampling narration and tasks, runs the clerk, held-item, rain and driving checks, and quits.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Recorrido automático de prueba (<c>-ti_demo &lt;carpeta&gt;</c>).
///
/// Recorre el menú y la partida <b>sin que nadie pulse nada</b>. Escribe lo que ocurre en <c>demo_log.txt</c>
/// y guarda las fotos en la misma carpeta.
/// </summary>
public class DemoExe : MonoBehaviour
{
    /// <summary>
    /// Output folder taken from the command line; Arrancar assigns it before Start runs, and Start
    /// creates it if it does not exist.
    /// </summary>
    string dir;
    /// <summary>
    /// Screenshot counter, pre-incremented in Foto, so the first file is 01_menu.png and names sort
    /// in capture order.
    /// </summary>
    int n;
    StreamWriter log;
    /// <summary>
    /// Raised by the log handler and by a failed driving check.
    /// </summary>
    int errores;

    /// <summary>
    /// Editor runs, a missing flag or a flag with no folder after it all leave the game untouched.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Arrancar()
    {
        if (Application.isEditor) return;
        var a = Environment.GetCommandLineArgs();
        int i = Array.IndexOf(a, "-ti_demo");
        // The folder is the argument right after the flag; if the flag is the last argument, i + 1
        // equals the length and nothing starts.
        if (i < 0 || i + 1 >= a.Length) return;
        // Guards against creating a second runner.
        if (FindAnyObjectByType<DemoExe>()) return;
        var go = new GameObject("DemoExe");
        // Kept alive across scene loads so the coroutine survives starting a game.
        DontDestroyOnLoad(go);
        // The field is set right after AddComponent, so it is already filled in when Start later
        // uses it.
        go.AddComponent<DemoExe>().dir = a[i + 1];
    }

    void Start()
    {
        Directory.CreateDirectory(dir);
        // Keeps the pass running even if the window loses focus.
        Application.runInBackground = true;
        // Overwrites any earlier log, writes UTF-8 without a BOM, and flushes every line so the
        // log survives an abrupt quit.
        log = new StreamWriter(Path.Combine(dir, "demo_log.txt"), false, new System.Text.UTF8Encoding(false)) { AutoFlush = true };
        // Never unsubscribed; warnings and plain logs are ignored, and only the first line of the
        // stack trace is kept.
        Application.logMessageReceived += (m, p, t) =>
        {
            if (t == LogType.Error || t == LogType.Exception || t == LogType.Assert)
            { errores++; L("!! " + t + ": " + m + " | " + (p ?? "").Split('\n')[0]); }
        };
        StartCoroutine(Demo());
    }

    /// <summary>
    /// Each line is stamped with real seconds since startup to one decimal; write failures are
    /// swallowed so logging can never stop the coroutine.
    /// </summary>
    void L(string s) { try { log.WriteLine($"[{Time.realtimeSinceStartup:0.0}] {s}"); } catch {} }

    /// <summary>
    /// Waiting for the end of the frame makes the capture contain the finished frame; the 0.4 s
    /// pause then leaves room before the next step.
    /// </summary>
    IEnumerator Foto(string nombre)
    {
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(Path.Combine(dir, $"{++n:00}_{nombre}.png"));
        yield return new WaitForSecondsRealtime(0.4f);
    }

    IEnumerator Demo()
    {
        L($"ventana {Screen.width}x{Screen.height} completa={Screen.fullScreen} · {SystemInfo.graphicsDeviceName} · versión {Application.version}");

        // Se guardan las opciones con las que arranca el jugador para devolverlas después.
        int pIng = PlayerPrefs.GetInt("ingles", 0), pSub = PlayerPrefs.GetInt("subtitulos", 1);
        // These three values are only written back after gameplay, before FIN.txt is written.
        int pPis = PlayerPrefs.GetInt("ti_pistas", 0), pCoc = PlayerPrefs.GetInt("ti_coche", 0), pEsc = PlayerPrefs.GetInt("ti_escopeta", 0);
        // Restored through PonerSens after the sensitivity check.
        float pSen = PlayerPrefs.GetFloat("sensibilidad", 0.09f);

        // Esperar a que el juego llegue al menú, no un tiempo fijo (como mucho 30 s).
        {
            float w = 0;
            // Counts unscaled time so timeScale cannot stall the wait. After 30 s it logs the
            // failure and carries on, or quits when there is no menu at all.
            while ((!Menu.I || !Menu.EnMenu) && w < 30f) { w += Time.unscaledDeltaTime; yield return null; }
            L(Menu.I && Menu.EnMenu ? "menú principal a la vista" : "!! el menú no aparece");
            // Without a menu object nothing below can run, so the player quits.
            if (!Menu.I) { Application.Quit(); yield break; }
        }
        yield return new WaitForSecondsRealtime(4f);
        yield return Foto("menu");

        // Each page gets 0.8 s to draw before its photo.
        Menu.I.Ir("opciones"); yield return new WaitForSecondsRealtime(0.8f); yield return Foto("opciones");
        Menu.I.Ir("capitulos"); yield return new WaitForSecondsRealtime(0.8f); yield return Foto("capitulos");
        Menu.I.Ir("logros"); yield return new WaitForSecondsRealtime(0.8f); yield return Foto("logros");
        Menu.I.Ir("archivo"); yield return new WaitForSecondsRealtime(0.8f); yield return Foto("archivo");

        // Diagnóstico, no solo fotos: qué está sonando por la música del menú y por cuántos logros vamos.
        L("música del menú: " + (FindObjectsByType<AudioSource>(FindObjectsSortMode.None)
            .Any(a => a.isPlaying && a.clip && a.clip.name == "musica_menu") ? "SUENA" : "!! no suena") +
            " · logros " + Logros.Conseguidos + "/" + Logros.Lista.Length + " · archivo " + Archivo.Encontrados + "/" + Archivo.Datos.Length);

        // Que los dos volúmenes MANDEN y no solo existan: a 0 sólo la música, a 0 sólo los efectos, y comprobar
        // que la música suena (o calla) sola.
        {
            // If no source is playing musica_menu, the whole volume check is skipped without a log
            // line.
            var mus = FindObjectsByType<AudioSource>(FindObjectsSortMode.None).FirstOrDefault(x => x.isPlaying && x.clip && x.clip.name == "musica_menu");
            float vM = PlayerPrefs.GetFloat("vol_musica", 0.8f), vE = PlayerPrefs.GetFloat("vol_efectos", 1f);
            // Records whether each key existed, so keys that were absent are deleted afterwards
            // instead of being left set to their defaults.
            bool tM = PlayerPrefs.HasKey("vol_musica"), tE = PlayerPrefs.HasKey("vol_efectos");
            if (mus)
            {
                float antes = mus.volume;
                PlayerPrefs.SetFloat("vol_efectos", 0f); Menu.AplicarGuardado(); yield return new WaitForSecondsRealtime(0.3f);
                // Passes only if music kept its earlier volume within 0.01 and is still above
                // 0.02: with antes 0.8, a reading of 0.795 passes and 0.5 fails.
                bool indep = mus.volume >= antes - 0.01f && mus.volume > 0.02f;
                // Listener volume is recorded only for the log line.
                float oido = AudioListener.volume;
                PlayerPrefs.SetFloat("vol_efectos", vE); PlayerPrefs.SetFloat("vol_musica", 0f); Menu.AplicarGuardado(); yield return new WaitForSecondsRealtime(0.3f);
                bool cero = mus.volume <= 0.001f;
                PlayerPrefs.SetFloat("vol_musica", vM); Menu.AplicarGuardado(); yield return new WaitForSecondsRealtime(0.3f);
                L("música: con efectos a 0 sigue sonando " + (indep ? "SÍ" : "!! NO") + " (oído " + oido.ToString("0.00") + ") · con música a 0 calla al momento " + (cero ? "SÍ" : "!! NO") + " · vuelve " + (mus.volume > 0.02f ? "SÍ" : "!! NO"));
                // Save and a final apply make the restored state take effect and persist.
                if (!tM) PlayerPrefs.DeleteKey("vol_musica"); if (!tE) PlayerPrefs.DeleteKey("vol_efectos");
                PlayerPrefs.Save(); Menu.AplicarGuardado();
            }
        }

        // Idioma inglés y subtítulos: que de verdad cambien el texto en pantalla.
        PlayerPrefs.SetInt("ingles", 1); Menu.AplicarGuardado(); Menu.I.Ir("principal");
        yield return new WaitForSecondsRealtime(0.6f); yield return Foto("menu_ingles");
        L("idioma inglés aplicado: " + (Idioma.Ingles ? "SÍ" : "!! NO"));
        PlayerPrefs.SetInt("ingles", pIng); Menu.AplicarGuardado();
        // Compares with the saved choice: pIng 0 expects Ingles to be false.
        L("idioma devuelto: " + (Idioma.Ingles == (pIng == 1) ? "SÍ" : "!! NO"));
        PlayerPrefs.SetInt("subtitulos", 0); Menu.AplicarGuardado();
        L("subtítulos quitados: " + (!Menu.Subtitulos ? "SÍ" : "!! NO"));
        PlayerPrefs.SetInt("subtitulos", pSub); Menu.AplicarGuardado();
        L("subtítulos devueltos: " + (Menu.Subtitulos == (pSub == 1) ? "SÍ" : "!! NO"));
        float sGuard = pSen; Menu.PonerSens(0.123f);
        // Uses a tolerance of 0.0001 and covers inactive cars too; with no Coche at all, All
        // returns true and the truck part reports SÍ.
        L("sensibilidad aplicada al jugador: " + (Jugador.I && Mathf.Abs(Jugador.I.sensibilidad - 0.123f) < 0.0001f ? "SÍ" : "!! NO") + " · a la camioneta: " + (FindObjectsByType<Coche>(FindObjectsInactive.Include).All(c => Mathf.Abs(c.sensibilidad - 0.123f) < 0.0001f) ? "SÍ" : "!! NO"));
        Menu.PonerSens(sGuard);
        PlayerPrefs.Save();

        Menu.I.Ir("principal"); yield return new WaitForSecondsRealtime(0.5f);
        L("empieza una cinta nueva");
        Menu.I.PruebaEmpezar(0);

        string ult = ""; 
        // Twenty-six samples: four after 2.5 s, then twenty-two after 7 s, which is 164 s of
        // waiting before screenshot pauses are added.
        for (int i = 0; i < 26; i++)
        {
            yield return new WaitForSecondsRealtime(i < 4 ? 2.5f : 7f);
            string dice = Narrador.I ? Narrador.I.ActualES : "";
            string lo = Tareas.I ? string.Join(" | ", Tareas.I.Lista.Where(x => !x.hecha).Select(x => x.es)) : "";
            // Logs when the narration line changed or on every third sample (i = 0, 3, 6…); frame
            // rate comes from smoothDeltaTime, floored to avoid dividing by zero.
            if (dice != ult || i % 3 == 0)
            {
                L($"t={Time.time:0} carga={PantallaCarga.Activa} dice=«{dice}» tareas=«{lo}» fps={1f / Mathf.Max(0.001f, Time.smoothDeltaTime):0}");
                ult = dice;
            }
            // Photos at i 0–4 and every even i after that, which gives 15 gameplay shots.
            if (i < 5 || i % 2 == 0) yield return Foto("juego");
            if (i == 14 && Menu.I) // la pausa, que también se ve
            {
                Menu.I.PruebaPausa(true);
                yield return new WaitForSecondsRealtime(1f);
                yield return Foto("pausa");
                // Pause counts as working only if timeScale is exactly zero.
                L("pausa: tiempo parado " + (Time.timeScale == 0f ? "SÍ" : "!! NO"));
                Menu.I.PruebaPausa(false);
            }
        }

        PlayerPrefs.SetInt("ti_pistas", pPis);
        PlayerPrefs.SetInt("ti_coche", pCoc);
        PlayerPrefs.SetInt("ti_escopeta", pEsc);
        PlayerPrefs.Save();
        L($"FIN de la demo · errores y excepciones: {errores}");
        // FIN.txt holds the error count reached at this point.
        File.WriteAllText(Path.Combine(dir, "FIN.txt"), "errores " + errores);

        // Fotos del dependiente desde el centro, la izquierda y la derecha. Se lleva al jugador delante del
        // mostrador y luego se le devuelve justo donde estaba.
        GameObject dep = GameObject.Find("Dependiente_pj");
        var jd = Jugador.I;
        if (dep && jd)
        {
            var cc = jd.GetComponent<CharacterController>();
            // Locks input and disables the CharacterController so direct position writes take
            // hold; SyncTransforms pushes each move to physics at once.
            bool bl = jd.Bloqueado; jd.Bloqueado = true; if (cc) cc.enabled = false;
            Vector3 dd = dep.transform.position;
            var cab = dep.GetComponentsInChildren<Transform>().FirstOrDefault(x => x.name == "Head");
            Vector3 p0 = jd.transform.position; Quaternion r0 = jd.transform.rotation;
            // X and z offsets from the clerk, keeping the player's original height; the centre
            // spot is 2.3 m along −x from the clerk.
            var asientos = new[] { ("centro", -2.3f, 0f), ("izquierda", -1.9f, -2.0f), ("derecha", -1.9f, 2.1f) };
            for (int a = 0; a < asientos.Length; a++)
            {
                var (nom, x, z) = asientos[a];
                jd.transform.position = new Vector3(dd.x + x, p0.y, dd.z + z); Physics.SyncTransforms();
                // Re-aims every frame for 2.4 s of real time, at the Head bone or otherwise 1.6 m
                // above the clerk's origin.
                for (float s = 0; s < 2.4f; s += Time.unscaledDeltaTime) { jd.MirarHacia(cab ? cab.position : dd + Vector3.up * 1.6f); yield return null; }
                if (cab)
                {
                    var va = (jd.camara.position - cab.position).normalized;
                    // Both directions are flattened onto the horizontal plane before measuring the
                    // angle.
                    L($"dependiente desde {nom}: ángulo entre su cabeza y la cámara = {Vector3.Angle(Vector3.ProjectOnPlane(cab.forward, Vector3.up), Vector3.ProjectOnPlane(va, Vector3.up)):0}° (eje propio del hueso; lo que vale es la foto)");
                }
                yield return Foto("dependiente_" + nom);
            }
            // Y en plena frase.
            if (Narrador.I)
            {
                Narrador.I.Decir("DEPENDIENTE: ¿Algo más, chaval?", "CLERK: Anything else, kid?", null, 3f);
                // Photographed 1.2 s into the line; the extra 2 s follows before the player is
                // restored.
                yield return new WaitForSecondsRealtime(1.2f); yield return Foto("dependiente_hablando");
                yield return new WaitForSecondsRealtime(2f);
            }
            // Returns position, rotation, controller and lock to exactly what they were before.
            jd.transform.SetPositionAndRotation(p0, r0); Physics.SyncTransforms();
            if (cc) cc.enabled = true;
            jd.Bloqueado = bl;
        }
        else L("!! no hay dependiente para la prueba de la mirada");

        // Cada objeto de la compra, en la mano.
        {
            Guion gg = UnityEngine.Object.FindFirstObjectByType<Guion>();
            if (gg)
            {
                string[] ob = { "Producto_alubias_lata_alubias", "cerillas", "Olla", "Compra_pan", "Compra_bote_cafe", "Compra_pilas" };
                for (int i = 0; i < ob.Length; i++)
                {
                    // Each item that is found is held for 0.8 s, photographed and dropped before
                    // the next one is tried.
                    if (gg.PruebaSostener(ob[i])) { yield return new WaitForSecondsRealtime(0.8f); yield return Foto("en_mano_" + ob[i]); gg.PruebaSoltar(); }
                    else L("!! no encuentro " + ob[i] + " para llevarlo en la mano");
                }
            }
        }

        // La lluvia, sitio por sitio: fuera, dentro de la casa y en la tienda.
        jd = Jugador.I;
        if (jd && Lluvia.I)
        {
            var cc = jd.GetComponent<CharacterController>();
            // Same locking as for the clerk, so teleports are not undone by the controller.
            bool bl2 = jd.Bloqueado; jd.Bloqueado = true; if (cc) cc.enabled = false;
            Vector3 p0 = jd.transform.position;
            var sitios = new (string, float, float, float)[]
            {
                ("fuera (claro)", -4.7f, 1.6f, 7f), ("porche", -4.7f, 1.5f, 1.2f), ("salón", -3.5f, 1.6f, -3.0f),
                ("cocina", -9.6f, 1.6f, -6.6f), ("dormitorio", -2.6f, 1.6f, -7.2f), ("pasillo (bajada al sótano)", -7.2f, 1.6f, -2.0f),
                ("junto a la puerta de entrada", -4.7f, 1.6f, -0.9f), ("junto a la ventana del salón", -1.8f, 1.6f, -0.8f),
                ("sótano", -8.6f, -1.0f, -5.2f), ("ático", -6.0f, 3.9f, -4.0f),
                ("tienda centro", 90.5f, 1.6f, 291.0f), ("tienda mostrador", 95.0f, 1.6f, 292.3f), ("tienda escaparate", 88.0f, 1.6f, 294.9f), ("tienda puerta (dentro)", 93.6f, 1.6f, 295.0f), ("fuera de la tienda", 93.6f, 1.6f, 299.5f)
            };
            for (int i = 0; i < sitios.Length; i++)
            {
                var (nom, x, y, z) = sitios[i];
                // Tuple heights are eye heights; subtracting alturaOjos places the root so the
                // eyes land at that y.
                jd.transform.position = new Vector3(x, y - jd.alturaOjos, z); Physics.SyncTransforms();
                // 2.2 s at each spot before the rain diagnostic is read.
                yield return new WaitForSecondsRealtime(2.2f);
                L("LLUVIA en " + nom + ": " + Lluvia.I.Diag());
            }
            jd.transform.position = p0; Physics.SyncTransforms();
            if (cc) cc.enabled = true;
            jd.Bloqueado = bl2;
        }

        // La conducción real, con la camioneta: se conduce de verdad y se mira cuánto se inclina el coche y
        // cuánto cabecea la carrocería.
        Coche c = UnityEngine.Object.FindFirstObjectByType<Coche>();
        jd = Jugador.I;
        if (c && jd)
        {
            if (LectorNotas.Abierto) yield return new WaitForSecondsRealtime(0.5f);
            c.puedeSubir = true;
            c.sinMotor = false;
            if (!c.Conduciendo) c.Subir(jd);
            c.EncenderMotor();
            // While DemoActiva is set, DemoAcel and DemoDir below steer the truck.
            Coche.DemoActiva = true;
            float t = 0f, maxInc = 0f, maxCabeceo = 0f, recorrido = 0f;
            Vector3 ant = c.transform.position, p0 = ant;
            int foto = 0;
            while (t < 26f)
            {
                t += Time.unscaledDeltaTime;
                // Eight-second cycle: reverse for the first 2.5 s, then forward until f reaches
                // 6.3 and reverse after that. At t = 12, f = 4 gives forward with left steering;
                // at t = 15, f = 7 gives reverse with no steering.
                float f = t % 8f;
                float zig = f < 6.3f ? 1f : -1f;
                Coche.DemoAcel = t < 2.5f ? -1f : zig;                       // primero marcha atrás, luego adelante y atrás
                Coche.DemoDir = f > 1.0f && f < 2.6f ? 1f : (f > 3.6f && f < 5.2f ? -1f : 0f); // giros a la derecha y a la izquierda
                // Tilt of the truck against world up, and the body's pitch against the truck, each
                // kept as a running maximum.
                maxInc = Mathf.Max(maxInc, Vector3.Angle(c.transform.up, Vector3.up));
                if (c.carroceria) maxCabeceo = Mathf.Max(maxCabeceo, Vector3.Angle(c.carroceria.up, c.transform.up));
                // Sums frame-to-frame steps, so this is path length rather than net displacement.
                recorrido += (c.transform.position - p0).magnitude; p0 = c.transform.position;
                // Three photos, taken once t passes 5, 13 and 21 s.
                if (foto < 3 && t > 5f + foto * 8f) { foto++; yield return Foto("conduciendo"); }
                yield return null;
            }
            // Hands control of the truck back before logging.
            Coche.DemoActiva = false;
            L($"CONDUCCIÓN REAL 26 s: recorrido {recorrido:0} m · inclinación máx. del coche {maxInc:0.0}° · cabeceo máx. de la carrocería {maxCabeceo:0.0}° · fps {1f / Mathf.Max(0.0001f, Time.unscaledDeltaTime):0}"
                + (maxInc > 25f || maxCabeceo > 12f ? "  !! SE VUELCA" : "  (no vuelca)"));
            // Tilt above 25° or body pitch above 12° is counted as an error.
            if (maxInc > 25f || maxCabeceo > 12f) errores++;
        }
        else L("!! no hay camioneta para la prueba de conducción");

        yield return new WaitForSecondsRealtime(0.5f);
        Application.Quit();
    }
}
