/*
 * Sets up the scene at load and runs the final chapter. Start registers every Interactuable that
 * has an id in objetos and hooks its Usado event so that ultimoUsado holds the last id used. It
 * then switches most objects off, resets static tape and flicker state, tunes lights, materials
 * and audio, and either starts Partida at once or shows the intro and menu. Scripted steps share
 * objetos, ultimoUsado and PruebaId: Tarea posts a task and waits in Esperar until that object is
 * used. Epilogo tears down what earlier chapters left behind, rebuilds the night, and branches on
 * f into its endings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public partial class Guion : MonoBehaviour {

    /// <summary>
    /// Runs the final chapter for ending f. Everything up to the first wait happens under a fully
    /// black screen, so the player never sees objects vanish or the camera jump. A value of 0 hands
    /// off to EpilogoCarretera. A value of 1 or 2 with a parked car drives in. Any other case
    /// places the player on foot outside the porch. A value of 3 has its own short ending with the
    /// house already lit.
    /// </summary>
    IEnumerator Epilogo(int f)
    {
        var j = Jugador.I;
        j.Bloqueado = true;
        j.SoloMirar = false;
        Soltar();
        Desenfocar();
        Tareas.I.Limpiar();
        QuitarPistas();
        Fundido.I.negro.alpha = 1;
        Cinta.Modo = 0;
        Cinta.Progreso = -1;
        Glitch(0);
        if (tension) { tension.Stop(); tension.volume = 0; }
        Parpadeo.Inestable = 0;
        if (coche && coche.Conduciendo) { coche.sinMotor = true; coche.Salir(); }
        if (imitador) { imitador.transform.SetParent(null, true); imitador.SetActive(false); }
        if (policia) policia.SetActive(false);
        CocheSheriff(false, false);
        if (linternaPolicia) linternaPolicia.enabled = false;
        DukeMuerto = true;
        if (dukeVivo) dukeVivo.gameObject.SetActive(false);
        // Only active objects are found here. Every Duke interaction, meaning DukeCaricia and the
        // "pienso" and "cuenco" ids, is switched off and hidden so that Duke is absent, matching
        // DukeMuerto.
        foreach (var x in FindObjectsByType<Interactuable>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (x && (x is DukeCaricia || x.id == "pienso" || x.id == "cuenco")) { x.activo = false; x.gameObject.SetActive(false); }
        var cv = CamaraVHS.I;
        if (cv) { cv.Poner(false); cv.EnMano(false); }
        // Puts the camera back at eye height with no tilt, so the MirarHacia calls that follow
        // start from a known pose.
        j.camara.localPosition = new Vector3(0, j.alturaOjos, 0);
        j.camara.localRotation = Quaternion.identity;
        yield return new WaitForSeconds(1.5f);

        yield return Fundido.I.Titulo("NOCHE 5", "NIGHT 5", "Veinticinco años después", "Twenty-five years later", 3.5f);
        // Only ending 3 gets the generator, lights and fire switched on. All other endings arrive
        // at a dark cabin with the generator off.
        bool casaDeDia = f == 3;
        Noche();
        Lluvia.I.Poner(0.35f, false);
        cinta.Poner(new System.DateTime(2019, 11, 14, 22, 05, 00));
        foreach (var t in tablasVentanas)
            if (t) t.SetActive(false);
        if (generador) { if (casaDeDia) generador.Encender(); else generador.Apagar(); }
        Luces(casaDeDia);
        Fuego(casaDeDia);
        Llamas(casaDeDia);
        // The front door is slammed shut but left unlocked and usable, with an Open action, so
        // EntrarEnCasa and the later "puerta_entrada" task can pass through it.
        if (puertaEntrada) { puertaEntrada.CerrarDeGolpe(); puertaEntrada.cerradaConLlave = false; puertaEntrada.activo = true; puertaEntrada.accionES = "Abrir"; puertaEntrada.accionEN = "Open"; }
        var trasera = Trasera();
        if (trasera) trasera.CerrarDeGolpe();
        // Any id missing from objetos is skipped without error, because Activar only touches ids
        // it finds.
        foreach (string n in new[] { "trampilla", "armario", "cama", "bajar", "camioneta", "telefono", "tele", "radio" }) Activar(n, false);
        if (coche) coche.puedeSubir = false;
        LinternaViva(true);

        if (f == 0) { yield return EpilogoCarretera(); yield break; }

        // Arriving by car needs f of 1 or 2, a coche, and its aparcamiento to be set. If
        // aparcamiento is missing, f 1 or 2 falls back to the walk-in start and also hears the
        // road lines below.
        bool enCoche = (f == 1 || f == 2) && coche && coche.aparcamiento;
        if (enCoche)
        {
            yield return LlegarConduciendo();
        }
        else
        {
            // The start point is 15 units from the porch along fueraCasa, dropped to the ground.
            // The CharacterController is disabled during the move and Physics.SyncTransforms is
            // called, so the controller does not pull the player back to the old position.
            var sP = AlSuelo(puntoPorche.position + fueraCasa * 15f);
            var cc = j.GetComponent<CharacterController>();
            cc.enabled = false;
            j.transform.position = sP;
            Physics.SyncTransforms();
            cc.enabled = true;
            j.MirarHacia(puntoPorche.position + Vector3.up * 1.6f);
            yield return Fundido.I.A(0, 2.5f);
            j.Bloqueado = false;
        }

        if (Prueba.Activa) Prueba.Aviso = "epilogo_" + f;
        if (Prueba.Activa && caseta)
        {
            yield return new WaitForSeconds(EXTRA_SUSTO);
            // Saves the camera rotation so the glance can be undone: mira * Vector3.forward is the
            // old forward direction, and adding it to the camera position gives a point to look
            // back at.
            var mira = j.camara.rotation;
            j.MirarHacia(caseta.position + Vector3.up * 0.4f);
            // Two frames pass with the view on the caseta before the Aviso is set, and three more
            // pass before the view is restored.
            yield return null; yield return null;
            Prueba.Aviso = "epilogo_caseta_sin_duke";
            yield return null; yield return null; yield return null;
            j.MirarHacia(j.camara.position + mira * Vector3.forward);
        }
        // pd is the centre of the front door's bounds. It is the source of the knocks and the look
        // target passed to SentarseEnMecedora.
        var pd = Caja(puertaEntrada.gameObject).center;

        if (f == 3)
        {
            D("Cuento esta historia muchas veces. Cada vez me sale mejor.",
              "I tell this story a lot. I get better at it every time.");
            yield return EntrarEnCasa("Entra en casa", "Go inside");
            yield return new WaitForSeconds(4);
            // The door is shut if the player left it open, so the knock comes from a closed door
            // and the task below needs it opened again. Esperar never deactivates a Puerta, so the
            // door stays usable.
            if (puertaEntrada.abierta) puertaEntrada.CerrarDeGolpe();
            SonarEn("llamar_puerta", pd, 1);
            yield return new WaitForSeconds(1.5f);
            yield return Tarea("Abre la puerta", "Open the door", "puerta_entrada");
            Fundido.I.negro.alpha = 1;
            j.Bloqueado = true;
            yield return new WaitForSeconds(0.6f);
            D("Hola. Soy Daniel. Pasad, pasad. Hace mucho frío aquí fuera.",
              "Hi. I'm Daniel. Come in, come in. It's so cold out here.");
            yield return Callar();
            yield return new WaitForSeconds(1.2f);
            yield break;
        }

        if (!enCoche)
        {
            D("Veinticinco años. Y el camino sigue igual.",
              "Twenty-five years. And the road looks just the same.");
            D("Me juré que no volvería.",
              "I swore I'd never come back.");
        }
        D("Duke murió de viejo en 2003. No volvió a ladrarle a nada.",
          "Duke died of old age in 2003. He never barked at anything again.");
        yield return EntrarEnCasa("Entra en la cabaña (F: linterna)", "Go inside the cabin (F: flashlight)");
        yield return Callar();

        if (f == 0)
        {
            D("Aquella noche me lo llevé conmigo. Veinticinco años sentado detrás de mí.",
              "That night, I took it with me. Twenty-five years, sitting right behind me.");
            yield return SentarseEnMecedora(pd, Final0Sentado);
        }
        else if (f == 1)
        {
            D("Disparé a algo que llevaba la cara de mi abuelo. Nunca encontraron nada.",
              "I shot something wearing my grandfather's face. They never found a thing.");
            // When the hat exists, its Examinable is disabled, so the only way to complete the
            // step is the temporary ep_gorro zone. That zone uses the hat's bounds grown by 0.6 on
            // each axis, 0.3 per side, and is destroyed once the task is done.
            var gorro = Buscar("Gorro_abuelo");
            if (gorro)
            {
                gorro.gameObject.SetActive(true);
                Visible(gorro.gameObject, true);
                var ex = gorro.GetComponentInChildren<Examinable>();
                if (ex) ex.activo = false;
                var gcj = Caja(gorro.gameObject);
                var gz = ZonaViva("Ep_gorro", gcj.center, gcj.size + new Vector3(0.6f, 0.6f, 0.6f),
                                     null, "ep_gorro", "Mirar", "Look");
                yield return Tarea("Mira en la cómoda del dormitorio", "Check the bedroom dresser", "ep_gorro");
                Destroy(gz.gameObject);
                D("Su gorro. Lo enterré yo mismo.", "His hat. I buried it myself.");
                yield return Callar();
            }
            yield return new WaitForSeconds(1.5f);
            if (puertaEntrada.abierta) puertaEntrada.CerrarDeGolpe();
            SonarEn("llamar_puerta", pd, 1);
            yield return new WaitForSeconds(2.2f);
            D("ABUELO: ¿Daniel? Danny, soy yo. Soy el abuelo.", "GRANDPA: Daniel? Danny, it's me. It's grandpa.");
            { float tv = Time.time; while (Narrador.I.Hablando && Time.time - tv < 6) yield return null; }
            Fundido.I.negro.alpha = 1;
            Sonar("cinta_corte", 0.6f);
            j.Bloqueado = true;
            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            D("Vi esa cinta cien veces. Tardé veinticinco años en entenderla.",
              "I watched that tape a hundred times. It took me twenty-five years to understand it.");
            // The fireplace task runs only if a "chimenea" object was registered. Otherwise the
            // ending goes straight to the rocking chair.
            if (objetos.ContainsKey("chimenea"))
            {
                Accion("chimenea", "Encender la chimenea", "Light the fireplace");
                yield return Tarea("Enciende la chimenea", "Light the fireplace", "chimenea");
                Sonar("cerilla", 0.8f);
                yield return new WaitForSeconds(0.7f);
                Fuego(true);
                // Uses the assigned sonidoFuego clip, or the one looked up under "encender_fuego"
                // when none is assigned.
                Sonar(sonidoFuego ? sonidoFuego : S("encender_fuego"), 0.7f);
            }
            yield return SentarseEnMecedora(pd, Final2Sentado);
        }
    }

    /// <summary>
    /// Posts a task and polls DentroCasa every frame. The test target starts on the front door. In
    /// test mode, once the door is open, the target moves to puntoSalon. Both test fields are
    /// cleared on exit so the next task starts clean. The task is closed by its Spanish text, the
    /// same key used to post it.
    /// </summary>
    IEnumerator EntrarEnCasa(string es, string en)
    {
        Tareas.I.Nueva(es, en);
        PruebaId = "puerta_entrada";
        PruebaSitio = null;
        while (!DentroCasa())
        {
            if (Prueba.Activa && puertaEntrada.abierta) { PruebaId = null; PruebaSitio = puntoSalon; }
            yield return null;
        }
        PruebaId = null;
        PruebaSitio = null;
        Tareas.I.Hecha(es);
    }

    /// <summary>
    /// If there is no Mecedora, the ending coroutine runs at once without sitting. Otherwise a zone
    /// slightly larger than the chair (0.4, 0.3, 0.4) gates the task. The door is shut before
    /// sitting, and the player stays locked afterwards so the ending holds still until the next
    /// step.
    /// </summary>
    IEnumerator SentarseEnMecedora(Vector3 mirar, Func<IEnumerator> mientras)
    {
        var mec = Buscar("Mecedora");
        if (!mec) { yield return mientras(); yield break; }
        var cj = Caja(mec.gameObject);
        var z = ZonaViva("Ep_mecedora", cj.center, cj.size + new Vector3(0.4f, 0.3f, 0.4f), null,
                         "ep_mecedora", "Sentarse", "Sit down");
        yield return Tarea("Siéntate en la mecedora del salón", "Sit in the rocking chair in the living room", "ep_mecedora");
        Destroy(z.gameObject);
        if (puertaEntrada.abierta) puertaEntrada.CerrarDeGolpe();
        yield return Sentarse(mec.gameObject, mirar, mientras);
        Jugador.I.Bloqueado = true;
    }

    /// <summary>
    /// After the spoken line, two sounds are placed behind the player along -forward: a creak 1.2
    /// units back, then footsteps 2.5 units back. Each position is read from the player's transform
    /// at the moment it plays. The ending closes on black and the tape-cut sound.
    /// </summary>
    IEnumerator Final0Sentado()
    {
        yield return new WaitForSeconds(2.5f);
        D("Ya estamos en casa, abuelo. Bájate.", "We're home, grandpa. Get out.");
        yield return Callar();
        yield return new WaitForSeconds(2);
        var jp = Jugador.I.transform;
        SonarEn("crujido_2", jp.position - jp.forward * 1.2f, 1);
        yield return new WaitForSeconds(1.8f);
        SonarEn("pasos_dentro", jp.position - jp.forward * 2.5f, 0.8f);
        yield return new WaitForSeconds(2.5f);
        Fundido.I.negro.alpha = 1;
        Sonar("cinta_corte", 0.6f);
        yield return new WaitForSeconds(1.5f);
    }

    /// <summary>
    /// Sits through two exchanges with a knock at the front door's bounds centre between them, then
    /// cuts to black. This ending has no tape-cut sound.
    /// </summary>
    IEnumerator Final2Sentado()
    {
        yield return new WaitForSeconds(2.5f);
        D("Mientras haya un Moreno en esta casa, no baja al pueblo.",
          "As long as there's a Moreno in this house, it doesn't go down to town.");
        yield return Callar();
        yield return new WaitForSeconds(2);
        SonarEn("llamar_puerta", Caja(puertaEntrada.gameObject).center, 1);
        yield return new WaitForSeconds(2.2f);
        D("MAMÁ: ¿Danny? Cariño, soy mamá. He conducido toda la noche. Ábreme, por favor.",
          "MOM: Danny? Honey, it's mom. I drove all night. Please, open the door.");
        yield return Callar();
        yield return new WaitForSeconds(1.2f);
        D("No, mamá. Esta vez no.", "No, mom. Not this time.");
        yield return Callar();
        yield return new WaitForSeconds(1.5f);
        Fundido.I.negro.alpha = 1;
        yield return new WaitForSeconds(1.5f);
    }

    /// <summary>
    /// Finds any Guion in the scene and sets the shader's _Rebobinar to 0.55 when on and 0 when
    /// off. It does nothing if there is no Guion or no vhs material. AjustarLuces also sets this
    /// value to 0.
    /// </summary>
    public static void EfectoRebobinar(bool si)
    {
        var g = UnityEngine.Object.FindAnyObjectByType<Guion>();
        if (g && g.vhs) g.vhs.SetFloat("_Rebobinar", si ? 0.55f : 0f);
    }

    /// <summary>
    /// Returns null for a null id or for an id that was never registered.
    /// </summary>
    public Interactuable Obj(string id) => id != null && objetos.TryGetValue(id, out var o) ? o : null;

    void Start()
    {
        // Inactive objects are included. Objects with an empty id are skipped. If two objects
        // share an id, the later one replaces the earlier in objetos, but both keep their Usado
        // handler.
        foreach (var o in FindObjectsByType<Interactuable>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (string.IsNullOrEmpty(o.id)) continue;
            objetos[o.id] = o;
            o.Usado += x => ultimoUsado = x.id;
        }
        var puertaObj = Obj("puerta_entrada");
        puertaEntrada = puertaObj as Puerta;
        var genObj = Obj("generador");
        generador = genObj as Generador;
        // Every registered object except doors, collectibles and examinables starts inactive.
        // Scripted steps turn them on through Activar or Esperar.
        foreach (var o in objetos.Values)
            if (!(o is Puerta) && !(o is Coleccionable) && !(o is Examinable))
                o.activo = false;
        Interaccion.Escondido = false;
        Cinta.Modo = 0;
        Cinta.Progreso = -1;
        Cinta.Reloj = -1;
        // Silencio and Visor are added only if missing, so they are never attached twice.
        if (!GetComponent<Silencio>()) gameObject.AddComponent<Silencio>();
        if (!GetComponent<Visor>()) gameObject.AddComponent<Visor>();
        Parpadeo.Inestable = 0;
        // Las esferas del bosque han vuelto a verse en algunas máquinas.
        foreach (var e in FindObjectsByType<Renderer>(FindObjectsInactive.Include))
        {
            // Hides every renderer whose name starts with "Icosphere", including inactive ones.
            if (e.name.StartsWith("Icosphere")) { e.enabled = false; continue; }
        }
        ArreglarRosas();
        // Sin sondas de luz.
        foreach (var r in FindObjectsByType<Renderer>(FindObjectsInactive.Include))
            if (r is MeshRenderer || r is SkinnedMeshRenderer)
                r.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        MotorVisible(false);
        TroncosHogar(false);
        Luces(false);
        Llamas(false);
        if (luzFuego) luzFuego.enabled = false;
        if (llamas) llamas.Stop();
        if (imitador) { imit = imitador.GetComponent<Personaje>(); imitador.SetActive(false); }
        if (policia)
        {
            var per = policia.GetComponent<Persona>();
            if (per) per.enabled = false;
            policia.SetActive(false);
        }
        BajarFotoRadio();
        QuitarMantaSillon();
        ColorMatas();
        ApartarDe("Coleccionable_col_periodico3", "Radio");
        ApartarDe("Coleccionable_col_foto2", "Cesta");
        MoverSillon();
        {
            var dep = GameObject.Find("Dependiente_pj");
            if (dep)
            {
                var per = dep.GetComponentInChildren<Persona>(true) ?? dep.AddComponent<Persona>();
                per.soloMirar = true;
                per.enabled = true;
                Debug.Log("[Dependiente] Persona en " + per.name);
                // Setting every Animator speed to 0 freezes this character's animation in place.
                foreach (var anim in dep.GetComponentsInChildren<Animator>(true)) anim.speed = 0;
            }
            if (camaraTripode) camaraTripode.enabled = false;
            foreach (var g in new[] { barroVentana, tablasPorche, notaAtico, notaPuerta, luzAtico, huellas })
                if (g) g.SetActive(false);
            foreach (var t in tablasVentanas)
                if (t) t.SetActive(false);
            Glitch(0);

            PonerSonidos();
            AjustarLuces();
            // Enlarges the task list text by 22%.
            if (Tareas.I && Tareas.I.lista) Tareas.I.lista.fontSize *= 1.22f;
            MontarDetalle();
            MontarExtras();
            ArreglarCapo();
            MontarNoche();
            MontarTarde();
            MontarAmbiente();
            MontarRemate();
            ArreglarRosas();
            MaterialesPorDefecto();
            // Takes only the first Volume whose profile has ColorAdjustments. It keeps that
            // component and its starting postExposure in expBase.
            foreach (var v in FindObjectsByType<Volume>(FindObjectsSortMode.None))
                if (v.profile && v.profile.TryGet<ColorAdjustments>(out var c))
                { ajusteColor = c; expBase = c.postExposure.value;
                  Debug.Log("[Luz] exposición base " + expBase + " en " + v.name); break; }
            if (!Lluvia.I) new GameObject("Lluvia").AddComponent<Lluvia>();
            if (!FindAnyObjectByType<Rendimiento>()) gameObject.AddComponent<Rendimiento>();

            Menu.AplicarGuardado();
            Time.timeScale = 1;
            AudioListener.pause = false;
            Menu.Reiniciar();
            // ForzarCapitulo is used once: it is copied into empezarEn and reset to 0. Any chapter
            // above 0 skips the menu. Otherwise the menu's AlEmpezar callback sets the chapter and
            // starts Partida.
            if (ForzarCapitulo > 0) { empezarEn = ForzarCapitulo; ForzarCapitulo = 0; }
            if (empezarEn > 0)
                StartCoroutine(Partida());
            else
            {
                var menu = Menu.I ? Menu.I : new GameObject("Menu").AddComponent<Menu>();
                Fundido.I.negro.alpha = 1;
                menu.AlEmpezar = cap => { empezarEn = cap; StartCoroutine(Partida()); };
                StartCoroutine(IntroYMenu(menu));
            }
        }
    }

    // ---- Pasada de noche: lo que leen la noche y el perro y no monta nadie más -------------
    void MontarNoche()
    {
        // Runs each setup step inside its own try block. A failure is logged as a warning naming
        // the step, and the remaining steps still run.
        void P(string que, Action a) { try { a(); } catch (Exception e) { Debug.LogWarning("[Noche] " + que + ": " + e); } }
        // El haz y la galleta de la linterna, la bruma de fuera y los rayos de las ventanas (LuzCine).
        P("luz de cine", MontarLuzCine);
        // Los grillos y el viento de las rendijas, que miran si la luna está puesta.
        P("ambiente", () => { if (!GetComponent<AmbienteNoche>()) gameObject.AddComponent<AmbienteNoche>().guion = this; });
        // La zona para acariciar a Duke: va tras MontarExtras, que pone a Duke en su caseta.
        P("caricia", MontarCaricia);
    }

    /// <summary>
    /// First attaches a Linterna component to the light named "Linterna" if it lacks one, using the
    /// player camera or else the light's parent. Every light is then tuned by name. Lights whose
    /// names are not listed keep their settings, except bulbs.
    /// </summary>
    void AjustarLuces()
    {
        var lu = FindObjectsByType<Light>(FindObjectsInactive.Include).FirstOrDefault(x => x.name == "Linterna");
        if (lu && !lu.GetComponent<Linterna>()) lu.gameObject.AddComponent<Linterna>().camara = Jugador.I ? Jugador.I.camara : lu.transform.parent;
        foreach (var l in FindObjectsByType<Light>(FindObjectsInactive.Include))
        {
            switch (l.name)
            {
                // El faro del coche: más potente y con altura real para que alumbre
                // lo del jardín.
                case "Faro":
                    l.intensity = 480; l.range = 80; l.spotAngle = 64; l.innerSpotAngle = 34;
                    l.shadows = LightShadows.None;   // sin sombras: en movimiento se comían frames
                    l.renderMode = LightRenderMode.ForcePixel;
                    { Vector3 p = l.transform.localPosition;
                      // The headlight is moved only when its local z is below 3: a light at (0.2,
                      // 0.5, 1) becomes (0.2, 0.95, 3.05). A light already at z 3 or more stays
                      // where it is.
                      if (p.z < 3) l.transform.localPosition = new Vector3(p.x, 0.95f, 3.05f); }
                    break;
                case "Linterna": l.intensity = 27; l.range = 30; l.spotAngle = 44; l.innerSpotAngle = 10; l.shadows = LightShadows.Soft; break;
                case "Linterna_poli": l.intensity = 90; l.range = 25; break;
                case "Luz_fuego":
                    l.intensity = 6; l.range = 9; break;
                case "Luz_atico": l.intensity = 2.5f; l.range = 5; break;
                case "Luz_sirena": l.range = 30; break;
                default:
                    // Las bombillas: sombras suaves y luz cálida.
                    if (l.name.StartsWith("Bombilla") && !l.GetComponent<Parpadeo>())
                    { l.intensity = 4.2f; l.range = 8; l.shadows = LightShadows.Soft;
                      l.shadowStrength = 0.9f; l.shadowNearPlane = 0.05f;
                      l.color = new Color(1f, 0.7f, 0.42f); }
                    break;
            }
        }
        // Resets the VHS material to its base grading and zeroes every effect value, including
        // _Rebobinar, which EfectoRebobinar later raises.
        if (vhs)
        {
            vhs.SetFloat("_Saturacion", 0.82f);
            vhs.SetFloat("_Exposicion", 1.25f);
            vhs.SetFloat("_Contraste", 1.08f);
            vhs.SetFloat("_Grano", 0.018f);
            vhs.SetFloat("_Vineta", 0.30f);
            vhs.SetFloat("_Aberracion", 0.0025f);
            vhs.SetFloat("_Cinta", 0);
            vhs.SetFloat("_Rebobinar", 0);
            vhs.SetFloat("_Grabando", 0);
            vhs.SetFloat("_Nocturna", 0);
            vhs.SetFloat("_CaraRotura", 0);
        }
    }

    /// <summary>
    /// Loads every clip under Sonidos/Pasos and splits them by the "madera" and "tierra" prefixes.
    /// A group replaces the player's footstep list only if it is non-empty. Doors, the generator,
    /// the flashlight click, notes and the car get a sound only where none is set, so values set in
    /// the inspector win. The fire source and the tension source are created on every call.
    /// </summary>
    void PonerSonidos()
    {
        var timbres = Resources.LoadAll<AudioClip>("Sonidos/Pasos");
        var jg = Jugador.I;
        if (jg)
        {
            var madera = System.Array.FindAll(timbres, c => c.name.StartsWith("madera"));
            var tierra = System.Array.FindAll(timbres, c => c.name.StartsWith("tierra"));
            if (madera.Length > 0) jg.sonidosPasos = madera;
            if (tierra.Length > 0) jg.sonidosPasosFuera = tierra;
            // Asegurar que hay fuente de audio para los pasos.
            if (!jg.pasos) jg.pasos = jg.gameObject.AddComponent<AudioSource>();
        }
        var interaccion = FindFirstObjectByType<Interaccion>();
        if (interaccion && !interaccion.clicLinterna)
        {
            interaccion.clicLinterna = interaccion.gameObject.AddComponent<AudioSource>();
            interaccion.clicLinterna.playOnAwake = false;
            interaccion.clicLinterna.clip = S("linterna_clic");
            interaccion.clicLinterna.volume = 0.6f;
        }
        var notas = FindFirstObjectByType<LectorNotas>();
        if (notas && !notas.papel)
        {
            notas.papel = notas.gameObject.AddComponent<AudioSource>();
            notas.papel.playOnAwake = false;
            notas.papel.clip = S("papel");
        }
        foreach (var p in FindObjectsByType<Puerta>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // Door sources are fully 3D, spatialBlend 1, so a slam is heard from where the door
            // is.
            if (!p.sonido) { p.sonido = p.gameObject.AddComponent<AudioSource>(); p.sonido.spatialBlend = 1; p.sonido.playOnAwake = false; }
            if (!p.abrir) p.abrir = S("puerta_abrir");
            if (!p.cerrar) p.cerrar = S("puerta_cerrar");
            if (!p.cerrada) p.cerrada = S("puerta_cerrada");
        }
        foreach (var g in FindObjectsByType<Generador>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (!g.tiron) g.tiron = S("generador_tiron");
            if (!g.arranque) g.arranque = S("generador_arranque");
            if (!g.motor) g.motor = S("generador_motor");
            if (g.sonido) { g.sonido.maxDistance = 25; g.sonido.volume = 0.8f; }
        }
        if (coche && coche.motor && !coche.motor.clip) { coche.motor.clip = S("motor_coche"); coche.motor.volume = 0.55f; }
        if (luzFuego)
        {
            fuegoAudio = luzFuego.gameObject.AddComponent<AudioSource>();
            fuegoAudio.clip = S("fuego");
            fuegoAudio.loop = true;
            fuegoAudio.spatialBlend = 1;
            // The fire is heard at full volume within 2 units and fades linearly to silence at 14.
            fuegoAudio.rolloffMode = AudioRolloffMode.Linear;
            fuegoAudio.minDistance = 2;
            fuegoAudio.maxDistance = 14;
            fuegoAudio.volume = 0.9f;
            fuegoAudio.playOnAwake = false;
        }
        tension = gameObject.AddComponent<AudioSource>();
        tension.clip = S("zumbido_tension");
        tension.loop = true;
        tension.volume = 0;
        // The tension drone starts silent and stopped. Only the Tension coroutine fades it in.
        tension.playOnAwake = false;
    }

    /// <summary>
    /// The flicker level is vol × 2.5 clamped to 0–1, so vol 0.2 gives 0.5 and vol 0.4 or more
    /// gives 1. The flicker and music are set even when there is no tension source. The drone fades
    /// from its current volume to vol over seg seconds. It starts only when vol is above 0, and
    /// stops when vol is 0 or below.
    /// </summary>
    IEnumerator Tension(float vol, float seg = 3)
    {
        Parpadeo.Inestable = Mathf.Clamp01(vol * 2.5f);   // las luces tiemblan a rachas
        Musica.Tension(vol);   // el bajo del fondo entra y sale con el miedo
        if (!tension) yield break;
        if (vol > 0 && !tension.isPlaying) tension.Play();
        float v0 = tension.volume;
        for (float t = 0; t < seg; t += Time.deltaTime)
        {
            tension.volume = Mathf.Lerp(v0, vol, t / seg);
            yield return null;
        }
        tension.volume = vol;
        if (vol <= 0) tension.Stop();
    }

    /// <summary>
    /// Both helpers ignore ids that are not registered.
    /// </summary>
    void Activar(string id, bool on) { if (objetos.TryGetValue(id, out var o)) o.activo = on; }
    void Accion(string id, string es, string en) { if (objetos.TryGetValue(id, out var o)) { o.accionES = es; o.accionEN = en; } }

    /// <summary>
    /// Enables the object and clears ultimoUsado, then waits until either the Usado handler reports
    /// this id, or the global use counter has changed and UltimoId equals this id.
    /// </summary>
    IEnumerator Esperar(string id)
    {
        Activar(id, true);
        ultimoUsado = null;
        int usos0 = Interactuable.Usos;
        PruebaId = id;
        Debug.Log($"[Guion] esperando «{id}» (existe: {objetos.ContainsKey(id)})");
        while (ultimoUsado != id && (Interactuable.Usos == usos0 || Interactuable.UltimoId != id)) yield return null;
        ultimoUsado = id;
        PruebaId = null;
        Debug.Log($"[Guion] hecho «{id}»");
        // The object is deactivated after use unless it is a door, so doors stay usable.
        if (objetos.TryGetValue(id, out var o) && !(o is Puerta)) o.activo = false;
        if (o && !(o is Puerta) && !(o is Cortinas) && Jugador.I)
        {
            var c = o.GetComponentInChildren<Collider>();
            // Checks the horizontal gap from a point 1 unit above the player's feet to the nearest
            // point on the collider. A gap of 2 units exceeds 1.3 and makes the player step up to
            // it. Height differences are ignored because d.y is set to 0.
            var yo = Jugador.I.transform.position + Vector3.up;
            if (c)
            {
                var cerca = c.ClosestPoint(yo);
                var d = cerca - yo; d.y = 0;
                if (d.magnitude > 1.3f) yield return Arrimarse(cerca, 1);
            }
        }
    }

    /// <summary>
    /// The task text is posted by a callback that TrasCallar runs later, while Esperar already
    /// waits. If the object is used before the callback runs, that coroutine is stopped and the
    /// task is posted directly, so Hecha always finds an entry that Nueva created.
    /// </summary>
    IEnumerator Tarea(string es, string en, string id)
    {
        bool puesta = false;
        var co = StartCoroutine(TrasCallar(() => { Tareas.I.Nueva(es, en); puesta = true; }));
        yield return Esperar(id);
        if (!puesta) { StopCoroutine(co); Tareas.I.Nueva(es, en); }   // el objeto se pulsó antes de encadenarse
        Tareas.I.Hecha(es);
    }
}
