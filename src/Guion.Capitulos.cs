/*
 * Plays two kinds of scripted sequence on the shared Guion state: a death at the front door, a
 * chapter start, and a shopping task. AbrirYMorir hides the player's controls and stages the
 * creature at the door, then drives its right hand by IK through wind-up, stab, pull-out, raise
 * and strike phases. It also moves the camera, field of view and black fade frame by frame until
 * the tape ends. Capitulo resets the scene and blocks the player while it fades, shows the loading
 * screen and title, then lets the player go. Compra polls Interactuable.Usos every frame and ticks
 * items off a task line until none is left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Muerte en la puerta de entrada: el imitador aparece en el umbral y
    /// apuñala al jugador. Si la puerta se abre sola, la cosa llega a oscuras.
    /// </summary>
    IEnumerator AbrirYMorir(bool sola)
    {
        // Called here, again if the IK bones are missing, and after the final fade, so every way
        // out of the sequence passes through it.
        LimpiarMuerte();
        var j = Jugador.I;
        var cam = j.camara;
        var camara = cam.GetComponent<Camera>();
        float fov0 = camara.fieldOfView;
        Vector3 lp0 = cam.localPosition;
        j.Bloqueado = true;
        j.SoloMirar = false;
        Desenfocar();
        Tareas.I.Limpiar();
        if (Narrador.I) Narrador.I.Saltar();
        Activar("trampilla", false);
        Activar("armario", false);
        Activar("cama", false);
        if (Silencio.I && Silencio.I.Activo) Silencio.I.Parar();
        if (tension) tension.volume = 0f;
        // Without the creature, the door or the porch point there is nothing to stage, so the
        // plain death plays instead.
        if (!imitador || !puertaEntrada || !puntoPorche)
        {
            yield return Muerte(true, false);
            yield break;
        }
        // The camera, field of view, local position, door speed, hidden renderers, animator speeds
        // and IK are kept in class fields as well as locals, so they outlive this coroutine.
        muerteEnCurso = true;
        camMuerte = camara;
        fovMuerte = fov0;
        lpMuerte = lp0;
        velPuertaMuerte = puertaEntrada.velocidad;
        puertaEntrada.cerradaConLlave = false;
        puertaEntrada.activo = false;
        if (sola)
        {
            // Only the door that opens by itself is set to 60 here; the old speed was saved just
            // above.
            puertaEntrada.velocidad = 60f;
            SonarEn("puerta_crujido", puntoPorche.position, 1f);
        }
        if (!puertaEntrada.abierta) puertaEntrada.AbrirDeGolpe(puertaEntrada.anguloAbierta);
        Vector3 umbral = Caja(puertaEntrada.gameObject).center;
        imitador.SetActive(true);
        if (imit)
        {
            // The self-opening door uses the last form in the list, the normal one uses form 0.
            imit.Forma(sola ? imit.formas.Length - 1 : 0);
            imit.Animar("quieto", 0f);
        }
        var ocultos = new List<Renderer>();
        foreach (var r in imitador.GetComponentsInChildren<Renderer>())
            if (r.enabled && r.name != "Icosphere") { ocultos.Add(r); r.enabled = false; }
        ocultosMuerte = ocultos;
        // Parked 20 m below the threshold until Colocar moves it in front of the player.
        imitador.transform.position = umbral + Vector3.down * 20f;
        yield return null;

        var anims = imitador.GetComponentsInChildren<Animator>();
        animsMuerte = anims;
        velAnimsMuerte = new float[anims.Length];
        for (int i = 0; i < anims.Length; i++)
        {
            velAnimsMuerte[i] = anims[i].speed;
            // Each animator is evaluated once at zero time and then frozen at speed 0, with its
            // old speed saved, so the pose holds until the animators are restarted below.
            anims[i].Update(0f);
            anims[i].speed = 0f;
        }
        var (estira, ik) = PrepararBicho();
        ikMuerte = ik;
        estiraMuerte = estira;
        // Without shoulder, elbow and hand the stab cannot be driven, so the half-built scene is
        // cleared before the plain death.
        if (!ik.hombro || !ik.codo || !ik.mano)
        {
            LimpiarMuerte();
            yield return Muerte(true, false);
            yield break;
        }
        var hueso = Cabeza(imitador);
        var sube = SubeCaraDe(hueso);
        var luz = Trasto(new GameObject("Luz_umbral").AddComponent<Light>());
        luz.type = LightType.Point;
        luz.color = new Color(0.62f, 0.7f, 0.95f);
        luz.range = 4f;
        luz.intensity = 1.1f;
        luz.shadows = LightShadows.None;
        Vector3 frente = cam.forward;
        frente.y = 0f;
        // Looking almost straight up or down leaves a flat vector near zero, so the body's facing
        // is used instead.
        if (frente.sqrMagnitude < 0.01f) frente = j.transform.forward;
        if (!sola)
        {
            yield return new WaitForSeconds(0.55f);
            Colocar(frente);
            Vector3 sitio = cam.position + frente.normalized * 1.25f;
            sitio.y = j.transform.position.y;
            // The player is turned to a point 1.58 m above the creature's feet, 1.25 m ahead.
            j.MirarHacia(sitio + Vector3.up * 1.58f);
            luz.transform.position = cam.position + Vector3.up * 0.9f - frente.normalized * 0.4f;
            // The light stays brighter while Transformar runs and drops back to 1.1 afterwards.
            luz.intensity = 2.4f;
            yield return Transformar(sitio, Quaternion.LookRotation(-frente.normalized, Vector3.up), ocultos, 1.5f, 1.3f);
            luz.intensity = 1.1f;
        }
        else
        {
            // Here the creature arrives in darkness: a 2.2 s wait, a full black screen, then it is
            // placed and its hidden renderers come back before the black is lifted.
            yield return new WaitForSeconds(2.2f);
            Fundido.I.negro.alpha = 1f;
            Sonar("apagon", 0.8f);
            yield return new WaitForSeconds(0.5f);
            Colocar(frente);
            foreach (var r in ocultos) if (r) r.enabled = true;
            Fundido.I.negro.alpha = 0f;
        }
        luz.transform.position = cam.position + Vector3.up * 0.9f - frente.normalized * 0.4f;
        // The self-opening door waits a random 1 to 2.4 s; the normal one always waits 2.15 s,
        // which leaves room for the creak at 1.98 s.
        float espera = sola ? Random.Range(1f, 2.4f) : 2.15f;
        if (!sola)
        {
            foreach (var an in anims) an.speed = 1f;
            if (imit) imit.Animar("acecho_puerta", 0f);
        }
        bool crujio = false;
        for (float t = 0f; t < espera; t += Time.deltaTime)
        {
            // Slow breathing bob of 4 mm on the camera.
            cam.localPosition = lp0 + Vector3.up * Mathf.Sin(t * 2.2f) * 0.004f;
            if (!sola && !crujio && t > 1.98f)
            {
                crujio = true;
                SonarEn("crujido_3", CaraBicho(), 1f);
                StartCoroutine(Tiron(0.35f, 0.12f));
            }
            // Fires when t has just passed 1.2 s, tested against this frame's step, so the notice
            // is set about once.
            if (Prueba.Activa && !sola && t > 1.2f && t - Time.deltaTime <= 1.2f)
                Prueba.Aviso = "puerta_forma_real";
            yield return null;
        }

        Vector3 hacia = imitador.transform.forward;
        hacia.y = 0f;
        hacia.Normalize();
        // hacia is the creature's flat forward, which points at the player; lateral is up crossed
        // with it, the creature's right.
        Vector3 lateral = Vector3.Cross(Vector3.up, hacia);
        for (float t = 0f; t < 0.16f; t += Time.deltaTime)
        {
            ik.objetivo = PuntoAmago();
            // The IK weight eases from 0 to 1 over 0.16 s while the hand is pulled back beside its
            // side.
            ik.peso = Mathf.SmoothStep(0f, 1f, t / 0.16f);
            yield return null;
        }
        Sonar("punalada", 1f);
        Sonar("sangre", 1f);
        Sonar("golpe_grave", 1f);
        Sonar("grito_daniel", 1f);
        StartCoroutine(FlashRojo(0.7f));
        StartCoroutine(SalpicaduraPantalla());
        for (float t = 0f; t < 0.07f; t += Time.deltaTime)
        {
            // The thrust itself takes 0.07 s, lerping from the wind-up point to the chest point
            // under the camera.
            ik.objetivo = Vector3.Lerp(PuntoAmago(), PuntoPecho(), t / 0.07f);
            cam.localPosition = lp0 + Random.insideUnitSphere * 0.07f;
            Glitch(0.7f);
            yield return null;
        }
        ik.objetivo = PuntoPecho();
        ik.peso = 1f;
        Sangre(cam.position - Vector3.up * 0.38f - hacia * 0.12f, (-hacia + Vector3.up * 0.35f).normalized, 380);
        Trasto(BrazoEnsangrentado(ik.codo, ik.mano));
        var charco = Trasto(Charco(cam.position - hacia * 0.25f));
        var latido = Trasto(Latido());
        if (latido) { latido.volume = 0.9f; latido.pitch = 1.35f; }
        Quaternion caida = Quaternion.LookRotation(cam.position - Vector3.up * 0.5f - hacia * 0.32f - cam.position, Vector3.up);
        bool ahogo = false;
        for (float t = 0f; t < 1f; t += Time.deltaTime)
        {
            // For 1 s the blade pushes up to 0.16 m further along hacia, with full push at 0.7 s,
            // and shakes sideways 3 cm.
            ik.objetivo = PuntoPecho() + hacia * 0.16f * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.7f)) + lateral * Mathf.Sin(t * 11f) * 0.03f;
            // The camera turns fast for the first 0.25 s (rate 14), then slower (rate 5), toward a
            // look half a metre down and back.
            cam.rotation = Quaternion.Slerp(cam.rotation, caida * Quaternion.Euler(0f, Mathf.Sin(t * 23f) * EXTRA_SUSTO, 0f), Time.deltaTime * (t < 0.25f ? 14f : 5f));
            cam.localPosition = lp0 + Random.insideUnitSphere * Mathf.Lerp(0.03f, 0.012f, t);
            if (charco) charco.transform.localScale = Vector3.one * Mathf.Lerp(0.15f, EXTRA_SUSTO, t);
            // The choke sounds play once, the first frame past 0.55 s.
            if (!ahogo && t > 0.55f)
            {
                ahogo = true;
                Sonar("sangre", 0.9f);
                Sonar("ahogo", 0.8f);
            }
            Glitch(Random.value < 0.06f ? 0.3f : 0.03f);
            yield return null;
        }

        if (efectos) efectos.Stop();
        Sonar("sangre", 1f);
        Sonar("punalada", 0.8f);
        var arteria = S("arteria_rota");
        if (arteria) Sonar(arteria, 0.9f);
        StartCoroutine(FlashRojo(0.5f));
        Sangre(cam.position - Vector3.up * 0.4f - hacia * 0.1f, (-hacia + Vector3.up * 0.2f).normalized, 320);
        Vector3 desde = ik.objetivo;
        Quaternion mira = Quaternion.LookRotation(CaraBicho() - cam.position, Vector3.up);
        for (float t = 0f; t < 0.25f; t += Time.deltaTime)
        {
            float k = t / 0.25f;
            // Ease-out: at half the time (k = 0.5) the hand has covered 1 - 0.25 = 0.75 of the way
            // out.
            k = 1f - (1f - k) * (1f - k);
            ik.objetivo = Vector3.Lerp(desde, PuntoFuera(), k);
            cam.rotation = Quaternion.Slerp(cam.rotation, mira, Time.deltaTime * 10f);
            cam.localPosition = lp0 + Random.insideUnitSphere * 0.05f;
            Glitch(0.45f);
            yield return null;
        }
        Glitch(0.05f);
        Sonar("ahogo", 0.8f);
        if (Prueba.Activa & sola) Prueba.Aviso = "puerta_sola_disfraz";
        if (latido) { latido.pitch = 1.2f; latido.volume = 0.8f; }
        for (float t = 0f; t < 1.3f; t += Time.deltaTime)
        {
            float q = Mathf.SmoothStep(0f, 1f, t / 1.3f);
            // Over 1.3 s the hand rises above the shoulder while the camera sways, sinks 6 cm and
            // narrows its field of view by 5 degrees.
            ik.objetivo = Vector3.Lerp(PuntoFuera(), PuntoAlzado(), q);
            var vaiven = Quaternion.Euler(Mathf.Sin(t * 2.3f) * 3f + 4f * q, Mathf.Sin(t * 1.7f) * 4f, Mathf.Sin(t * 1.9f) * 2.5f);
            cam.rotation = Quaternion.Slerp(cam.rotation, mira * vaiven, Time.deltaTime * 5f);
            cam.localPosition = lp0 + Vector3.down * 0.06f * q + Random.insideUnitSphere * 0.006f;
            camara.fieldOfView = Mathf.Lerp(fov0, fov0 - 5f, q);
            if (charco) charco.transform.localScale = Vector3.one * Mathf.Lerp(EXTRA_SUSTO, 1f, q);
            Glitch(Random.value < 0.05f ? 0.25f : 0.03f);
            yield return null;
        }

        // The raised point is stored once so the strike and its recoil both start from the same
        // place.
        Vector3 alzado = PuntoAlzado();
        for (float t = 0f; t < 0.09f; t += Time.deltaTime)
        {
            ik.objetivo = Vector3.Lerp(alzado, PuntoGolpe(), t / 0.09f);
            yield return null;
        }
        ik.objetivo = PuntoGolpe();
        Sonar("golpe_seco", 1f);
        Sonar("golpe_grave", 1f);
        var pitido = S("pitido");
        if (pitido) Sonar(pitido, 0.9f);
        if (latido) latido.Stop();
        Quaternion rot0 = cam.rotation;
        Vector3 pos0 = cam.localPosition;
        for (float t = 0f; t < 0.4f; t += Time.deltaTime)
        {
            // Same ease-out as the pull-out; the roll term 12·k·(1-k)·4 peaks at 12 degrees when k
            // = 0.5 and returns to 0 at k = 1.
            float k = 1f - (1f - t / 0.4f) * (1f - t / 0.4f);
            cam.rotation = rot0 * Quaternion.Euler(22f * k, -38f * k, 12f * k * (1f - k) * 4f);
            cam.localPosition = pos0 + Vector3.down * 0.25f * k + Random.insideUnitSphere * 0.04f * (1f - k);
            ik.objetivo = Vector3.Lerp(PuntoGolpe(), alzado, k);
            // A near-black flash only for the first 0.05 s of the blow.
            Fundido.I.negro.alpha = t < 0.05f ? 0.9f : 0f;
            Glitch(Mathf.Lerp(1f, 0.2f, k));
            yield return null;
        }

        Quaternion rot1 = cam.rotation;
        Vector3 pos1 = cam.localPosition;
        float caer = 3.2f;
        for (float t = 0f; t < caer; t += Time.deltaTime)
        {
            float u = Mathf.SmoothStep(0f, 1f, t / caer);
            // In the first second the camera drops 1 m and pitches 40 degrees; the rest of the 3.2
            // s only darkens.
            cam.localPosition = pos1 + Vector3.down * 1f * Mathf.Clamp01(t / 1f);
            cam.rotation = rot1 * Quaternion.Euler(40f * Mathf.Clamp01(t / 1f), 0f, 0f);
            float pulso = Mathf.Sin(t * 5.5f) * 0.5f + 0.5f;
            // Black rises from 0.15 to 1 with a pulse whose reach fades with u; at t = 0 the pulse
            // is 0.5, giving 0.15 + 0.225 = 0.375.
            Fundido.I.negro.alpha = Mathf.Clamp01(Mathf.Lerp(0.15f, 1f, u) + pulso * 0.45f * (1f - u));
            camara.fieldOfView = Mathf.Lerp(fov0 - 5f, fov0 - 14f, u);
            Glitch(0.15f * (1f - u));
            yield return null;
        }
        Fundido.I.negro.alpha = 1f;
        yield return new WaitForSeconds(1.8f);
        LimpiarMuerte();
        // The creature's rotation is reset after clearing, before the tape ending.
        imitador.transform.rotation = Quaternion.identity;
        yield return new WaitForSeconds(1.5f);
        yield return FinCinta(j);

        // El bicho de pie a 1,25 m delante de los ojos, en el suelo del jugador y de cara a él.
        void Colocar(Vector3 f)
        {
            // The flat facing is normalized here, so callers may pass it unnormalized.
            f.Normalize();
            Vector3 pie = cam.position + f * 1.25f;
            pie.y = j.transform.position.y;
            imitador.transform.SetPositionAndRotation(pie, Quaternion.LookRotation(-f, Vector3.up));
        }
        Vector3 CaraBicho() => CaraSobre(hueso, sube);
        // Adónde va su mano derecha (el IK), desde sus hombros y los ojos del jugador: el amago la
        // echa atrás, junto a su costado; el pecho es la herida, bajo la cámara; fuera, recién sacada;
        // alzada por encima del hombro, y el golpe cae sobre la cabeza.
        Vector3 PuntoAmago() => ik.hombro.position - hacia * 0.25f + lateral * 0.15f - Vector3.up * 0.3f;
        // The wound point: 0.38 m under the camera and 0.1 m toward the creature.
        Vector3 PuntoPecho() => cam.position - Vector3.up * 0.38f - hacia * 0.1f;
        Vector3 PuntoFuera() => cam.position - Vector3.up * 0.45f - hacia * 0.55f + lateral * 0.1f;
        Vector3 PuntoAlzado() => ik.hombro.position + Vector3.up * 0.4f - hacia * 0.1f + lateral * 0.1f;
        Vector3 PuntoGolpe() => cam.position + Vector3.up * 0.06f - hacia * 0.1f;
    }

    /// Arranca un capítulo: fundido, pantalla de carga, luz del momento y título.
    IEnumerator Capitulo(string es, string en, string subES, string subEN, System.DateTime hora,
                                bool deNoche, Transform donde)
    {
        Soltar();
        QuitarPistas();
        LimpiarSustos();
        Narrador.Telefono = false;
        DukeMuerto = false;
        var j = Jugador.I;
        j.Bloqueado = true;
        Tareas.I.Limpiar();
        QuitarCerrojos();
        // Titles from "DÍA 2" to "NOCHE 4" give chapters 2 to 7; only those save the chapter and
        // its save point.
        int cap = System.Array.IndexOf(new[]{"", "", "DÍA 2", "NOCHE 2", "DÍA 3", "NOCHE 3", "DÍA 4", "NOCHE 4"}, es);
        if (cap >= 2) Menu.CapituloGuardado = cap;
        if (cap >= 2) PuntoGuardado.EmpiezaCapitulo(cap);
        // Fade to black in 1.5 s before anything in the scene is changed.
        yield return Fundido.I.A(1, 1.5f);
        // Only the first letter stays upper case, so "NOCHE 2" becomes "Noche 2" on the loading
        // screen.
        string ttES = es.Substring(0, 1) + es.Substring(1).ToLowerInvariant();
        string ttEN = en.Substring(0,1) + en.Substring(1).ToLowerInvariant();
        // The Spanish line shows the date day first, the English one month first.
        yield return PantallaCarga.Mostrar(ttES + " · " + subES, ttEN + " · " + subEN,
                                           hora.ToString("dd-MM-yyyy · HH:mm"),
                                           hora.ToString("MM-dd-yyyy · HH:mm"));
        // Night setup only calls Noche; day also opens every curtain and turns the flames off.
        if (deNoche) Noche(); else { Dia(); Cortinas.AbrirTodas(); Llamas(false); }
        cinta.Poner(hora);
        Poner(donde);
        CambiosDeSitio(cap);
        // Narrator lines indexed by chapter, so slot 2 belongs to "DÍA 2"; the first two slots are
        // empty.
        var sop = new[]{("",""),("",""),
            ("A la mañana siguiente me dije que había sido un sueño.","The next morning, I told myself it had been a dream."),
            ("La segunda noche dejé de pensar que era una broma.","On the second night, I stopped thinking it was a prank."),
            ("Ahora sé que esa llamada no la hizo mi madre.","I know now that call didn't come from my mother."),
            ("Debí quedarme dentro. Todo el mundo me lo había dicho.","I should have stayed inside. Everyone had told me to."),
            ("El último día ya ni siquiera tenía hambre.","By the last day, I wasn't even hungry anymore."),
            ("Esa noche aprendí por qué el abuelo nunca vino a vernos.","That night, I learned why grandpa never came to see us.")};
        if (Narrador.I != null) { Narrador.I.ModoIntro(false);
            D(sop[cap].Item1, sop[cap].Item2);
            // Time for the narrator line before the title is shown.
            yield return new WaitForSeconds(EXTRA_SUSTO); }
        yield return Fundido.I.Titulo(es, en, subES, subEN, 2f);
        yield return Fundido.I.A(0, 1.4f);
        // The player stays blocked through the whole chapter start, from the fade to here.
        j.Bloqueado = false;
    }

    // Compra del día: alubias, pan, café y pilas.
    IEnumerator Compra()
    {
        var lista = new[]{("compra_alubias","Coge una lata de alubias","Grab a can of beans"),
                          ("compra_pan","Coge pan","Grab some bread"),
                          ("compra_cafe","Coge café","Grab coffee"),
                          ("compra_pilas","Coge pilas para la linterna","Grab flashlight batteries")};
        var pend = new Dictionary<string, string>();
        foreach (var o in lista)
        {
            // Only items present in objetos and not null are switched on and counted, so total can
            // be below four.
            if (objetos.TryGetValue(o.Item1, out var a) && a)
            {
                a.activo = true;
                pend[o.Item1] = o.Item2;
            }
        }
        var cortoES = new Dictionary<string, string>{{"compra_alubias","alubias"},{"compra_pan","pan"},{"compra_cafe","café"},{"compra_pilas","pilas"}};
        var cortoEN = new Dictionary<string, string>{{"compra_alubias","beans"},{"compra_pan","bread"},{"compra_cafe","coffee"},{"compra_pilas","batteries"}};
        // If no item was found, the task line reads "(0/0)" and the loop below never runs.
        int total = pend.Count;
        string tES = null;
        mostrar();
        // Uses are detected by the counter changing between frames; the id read is
        // Interactuable.UltimoId at that moment.
        int ultimo = Interactuable.Usos;
        while (pend.Count > 0)
        {
            if (Interactuable.Usos != ultimo)
            {
                ultimo = Interactuable.Usos;
                string id = Interactuable.UltimoId;
                // Uses of anything not still pending are ignored, so picking the same item twice
                // counts once.
                if (id != null && pend.TryGetValue(id, out string cosa))
                {
                    pend.Remove(id);
                    Sonar("coger_lena", 0.35f);
                    // The last item marks the task done by its current Spanish text; otherwise the
                    // line is rewritten with the new count.
                    if (pend.Count == 0) Tareas.I.Hecha(tES);
                    else mostrar();
                    // quitarla de verdad: se apagan también las mallas sueltas
                    // que quedan en su sitio.
                    if (objetos.TryGetValue(id, out var a) && a)
                    {
                        // Bounds centre taken before the renderers are switched off.
                        var cj = Caja(a.gameObject).center;
                        a.activo = false;
                        foreach (var r in a.GetComponentsInChildren<Renderer>()) r.enabled = false;

                        // Stray meshes within 7 cm of that centre (squared distance under 0.0049),
                        // smaller than EXTRA_SUSTO and not under any Interactuable are also
                        // hidden.
                        foreach (var mr in FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None))
                            if (mr.enabled && (mr.bounds.center - cj).sqrMagnitude < 0.0049f
                                && mr.bounds.size.magnitude < EXTRA_SUSTO
                                && mr.GetComponentInParent<Interactuable>() == null)
                                mr.enabled = false;
                    }
                }
            }
            yield return null;
        }

        // La línea de la compra: cuántas cosas van cogidas y lo que falta, en el orden de la lista.
        // tES guarda el texto en español, que es por el que Tareas la cambia o la da por hecha.
        void mostrar()
        {
            var faltaES = new List<string>();
            var faltaEN = new List<string>();
            foreach (var x in lista)
                if (pend.ContainsKey(x.Item1)) { faltaES.Add(cortoES[x.Item1]); faltaEN.Add(cortoEN[x.Item1]); }
            // With four items and only bread taken this gives " (1/4): " followed by "alubias,
            // café, pilas".
            string cuenta = " (" + (total - pend.Count) + "/" + total + "): ";
            string es = "Coge la compra" + cuenta + string.Join(", ", faltaES);
            string en = "Grab the groceries" + cuenta + string.Join(", ", faltaEN);
            // The first call creates the task; later calls replace it by the Spanish text stored
            // in tES.
            if (tES == null) Tareas.I.Nueva(es, en); else Tareas.I.Cambiar(tES, es, en);
            tES = es;
        }
    }
}
