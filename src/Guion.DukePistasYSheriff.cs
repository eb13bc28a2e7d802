/*
 * Runs several scripted story sequences as coroutines: the dog's sounds and feeding, sparse night
 * ambience, filmable clues, tuning the kitchen radio to the news, and the sheriff's daytime visit.
 * Most steps yield on Tarea, Callar, Llegar or a fade, so each sequence waits for the player or
 * the dialogue before moving on. Update polls the pistas list every frame and starts GrabarPista
 * when the player looks at a clue and presses the key. The grabandoPista flag blocks a second
 * start while filming. A persisted "pistas" bitmask records which clues were already filmed, so
 * Pista never registers them again. Corte and GrabarPista save the player's lock state and restore
 * it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class Guion : MonoBehaviour
{
    /// <summary>Un sonido del perro desde la caseta; nada si no hay caseta o si Duke ha muerto.</summary>
    AudioSource Duke(string sonido, float v = 1f)
    {
        // Callers get null when there is no doghouse or the dog is dead, so they must handle a
        // null source.
        if (caseta == null || DukeMuerto)
        {
            return null;
        }

        // The sound is placed 0.4 m above the doghouse origin.
        var a = SonarLejos(sonido, caseta.position + Vector3.up * 0.4f, v);
        if (a != null && dukeVivo != null)
        {
            // Passes a third value to dukeVivo.Oir that depends on the sound. A bark gets 1, the
            // whimper 0.35 and the eating sound -1.
            dukeVivo.Oir(a, sonido == "perro_come" ? -1 : sonido == "perro_gemido" ? 0.35f : 1);
        }

        return a;
    }

    /// <summary>El perro ladra fuera: nadie dijo que el abuelo tuviera perro.</summary>
    IEnumerator DukeLlegada()
    {
        // Without a doghouse the whole arrival is skipped, both the bark and the remark.
        if (caseta == null)
        {
            yield break;
        }

        Duke("perro_ladrido", 0.9f);
        // The pause lets the bark play before the player comments on it.
        yield return new WaitForSeconds(1.8f);
        D("¿Un perro? Nadie me dijo que el abuelo tuviera perro.", "A dog? Nobody told me grandpa had a dog.");
        yield return Callar();
    }

    /// <summary>Darle de comer a Duke: coger el saco, llenar el cuenco; come cuando el
    /// jugador se aleja.</summary>
    IEnumerator DarDeComer(bool primera)
    {
        // If the doghouse, the sack or the full-bowl object is missing, the feeding is skipped
        // entirely, including the Logros mark.
        if (caseta == null || sacoGO == null || cuencoLleno == null)
        {
            yield break;
        }

        // The first feeding and later ones get different lines here and again after the bowl is
        // filled.
        if (primera)
        {
            D("El perro. Ahora le doy de comer yo.", "The dog. Feeding him is my job now.");
        }
        else
        {
            D("Primero Duke. Luego me quito este barro de encima.", "Duke first. Then I'm washing this mud off.");
        }

        // el cuenco arranca VACÍO; el saco se ve, se coge y se sostiene
        cuencoLleno.SetActive(false);
        // The sack must be visible so the "pienso" interaction can be done. The scene copy is
        // hidden while Sostener has it, until Soltar after the bowl task.
        Visible(sacoGO, true);
        yield return Tarea("Coge el saco de pienso (junto a la caseta del perro, a un lado del porche)", "Grab the dog food (by the doghouse, to one side of the porch)", "pienso");
        Sostener(0.5f, sacoGO.transform);
        Visible(sacoGO, false);
        Sonar("papel", 0.5f);
        yield return Tarea("Llena el cuenco del perro", "Fill the dog's bowl", "cuenco");
        Soltar();

        // el pienso cae en el cuenco
        Visible(sacoGO, true);
        // EcharPienso is started without waiting, so the pour plays alongside the following lines.
        StartCoroutine(EcharPienso());
        // The duke progress is marked with 2 on the first feeding and with 4 on later ones.
        Logros.Marca("duke", primera ? 2 : 4, 7, "duke");
        yield return new WaitForSeconds(1.4f);
        // Test-mode hook: the view is aimed just above the doghouse before the notice is raised.
        if (Prueba.Activa)
        {
            Jugador.I.MirarHacia(caseta.position + Vector3.up * 0.3f);
            Prueba.Aviso = "duke_caseta";
        }

        if (primera)
        {
            D("Duke. Lo pone en la caseta. Un pastor alemán, creo. No quiere salir.", "Duke. Says so on the doghouse. German shepherd, I think. He won't come out.");
            yield return Callar();
            Duke("perro_gemido", 0.7f);
            yield return new WaitForSeconds(1.2f);
            D("Tranquilo, chico. Yo tampoco saldría.", "Easy, boy. I wouldn't come out either.");
        }
        else
        {
            D("Come, chico. Te va a hacer falta.", "Eat up, boy. You're gonna need it.");
        }

        // DukeCome starts only after the dialogue has finished.
        yield return Callar();

        // no come delante de uno: se le oye cuando te alejas
        StartCoroutine(DukeCome());
    }

    /// <summary>
    /// Waits until the player is at least 6 m from the doghouse, or 60 s have passed, or the
    /// doghouse is gone, then plays the eating sound. If the player stays beside the doghouse, the
    /// sound still plays after 60 s.
    /// </summary>
    IEnumerator DukeCome()
    {
        float t0 = Time.time;
        while (caseta != null && Distancia(caseta) < 6f && Time.time - t0 < 60f)
        {
            yield return null;
        }

        // If the dog has died meanwhile, Duke returns null and nothing is heard, but the bowl
        // still empties 4.5 s later.
        Duke("perro_come", 0.7f);
        yield return new WaitForSeconds(4.5f);
        if (cuencoLleno != null)
        {
            cuencoLleno.SetActive(false);
        }
    }

    // ── ambiente de noche (búho y rama) ──────────────────────

    /// <summary>El ambiente de noche: de tarde en tarde, un búho a lo lejos o una rama a la espalda.</summary>
    IEnumerator AmbienteNoche()
    {
        // The loop never ends by itself. It stops only when the coroutine is stopped or its object
        // is disabled.
        while (true)
        {
            // Each round waits a random 70–150 s, so the events stay rare.
            yield return new WaitForSeconds(UnityEngine.Random.Range(70f, 150f));
            // A round is skipped when the moon light is off, ambience is muted, a menu is open,
            // there is no player, or the screen is more than half black. A skipped round still
            // used up its wait.
            if (luna == null || !luna.enabled || SonidoAmbiente.Mudo || Menu.EnMenu ||
                Jugador.I == null || Fundido.I.negro.alpha > 0.5f)
            {
                continue;
            }

            var t = Jugador.I.transform;
            // ángulo al azar en el suelo
            var dir = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
            // 70% of rounds try the owl and 30% try the branch.
            if (UnityEngine.Random.value < 0.7f)
            {
                // If Raros.Permiso refuses the owl, nothing plays that round; the branch is not
                // tried instead.
                if (Raros.Permiso("buho", 3))
                {
                    // The owl sounds 45 m away in the random horizontal direction and 8 m up.
                    SonarLejos("buho", t.position + dir * 45f + Vector3.up * 8f, 0.5f);
                }
            }
            else if (!DentroCasa() && Raros.Permiso("rama", 1)) // una rama a la espalda del jugador
            {
                // The branch plays only outdoors, 14 m behind the player and up to 6 m to either
                // side.
                SonarLejos("rama", t.position - t.forward * 14f + t.right * UnityEngine.Random.Range(-6f, 6f), 0.55f, 40);
            }
        }
    }

    // ── pistas grabables ────────

    void Pista(int n, Vector3 centro, float radio = 3.4f)
    {
        // nada si ya se grabó en cualquier noche o si ya está en la lista
        if ((Pref("pistas") & (1 << n)) != 0 || pistas.Any(x => x.n == n))
        {
            // Bit n of the persisted "pistas" mask marks a clue filmed earlier; for example, clue
            // 3 checks the value 8. A clue already in the list is also ignored, so there are no
            // duplicates.
            return;
        }
        // The default radius is 3.4 m from the clue centre.
        pistas.Add(new PistaViva { n = n, centro = centro, radio = radio });
    }

    /// <summary>
    /// Removing a clue does not mark it filmed; only GrabarPista sets its bit.
    /// </summary>
    void QuitarPista(int n) => pistas.RemoveAll(x => x.n == n);
    void QuitarPistas() => pistas.Clear();

    void Rotulo(string t)
    {
        // The centre label is created once, by cloning the subtitle object into the same parent.
        // Without a narrator subtitle nothing is shown.
        if (rotulo == null && Narrador.I != null && Narrador.I.subtitulo != null)
        {
            rotulo = Instantiate(Narrador.I.subtitulo.gameObject, Narrador.I.subtitulo.transform.parent)
                .GetComponent<TMP_Text>();
            rotulo.name = "Rotulo_centro";
            var rt = rotulo.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // It sits 190 px below centre, under the filming prompt at -150.
            rt.anchoredPosition = new Vector2(0f, -190f);
            rt.sizeDelta = new Vector2(1100f, 70f);
            rotulo.alignment = TextAlignmentOptions.Center;
            // el subtitulo se atenua con el tiempo; el rotulo no
            rotulo.alpha = 1f;
            // With wrapping off, the radio scale rows keep their columns aligned.
            rotulo.textWrappingMode = TextWrappingModes.NoWrap;
        }

        if (rotulo != null)
        {
            // An empty string clears the label.
            rotulo.text = t;
        }
    }

    void Update()
    {
        // ¿de pie junto a alguna pista sin grabar, mirándola?
        PistaViva cerca = null;
        var jug = Jugador.I;
        // Clues are only checked when nothing is being filmed, clues exist, the player is free,
        // the game is not paused, no note is open and the player is not driving.
        if (jug != null && !grabandoPista && pistas.Count > 0 && !jug.Bloqueado && !Menu.Pausado &&
            !LectorNotas.Abierto && (coche == null || !coche.Conduciendo))
        {
            foreach (var p in pistas)
            {
                var d = p.centro - jug.camara.position;
                // A clue qualifies when the camera is inside its radius and it lies within 30° of
                // the view; the first match in list order wins. For example, a clue 2 m ahead and
                // 20° off-centre with radius 3.4 qualifies.
                if (d.magnitude < p.radio && Vector3.Angle(jug.camara.forward, d) < 30f)
                {
                    cerca = p; break;
                }
            }
        }
        // PistaCerca publishes the result every frame, including false.
        PistaCerca = cerca != null;
        // The prompt label is cloned from the subtitle once, the first time a clue is in view.
        if (cerca != null && avisoGrabar == null && Narrador.I != null && Narrador.I.subtitulo != null)
        {
            avisoGrabar = Instantiate(Narrador.I.subtitulo.gameObject, Narrador.I.subtitulo.transform.parent)
                .GetComponent<TMP_Text>();
            avisoGrabar.name = "Aviso_grabar";
            var rt = avisoGrabar.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(0f, -150f);
            rt.sizeDelta = new Vector2(900f, 60f);
            avisoGrabar.alignment = TextAlignmentOptions.Center;
            avisoGrabar.fontSize = Narrador.I.subtitulo.fontSize * 0.8f;
            // The alpha is forced to 1 because the cloned template can be faded.
            avisoGrabar.alpha = 1f; // template atenuado (Faded)
        }

        if (avisoGrabar != null)
        {
            // The prompt is the clue key's label plus the language text, and it is empty when no
            // clue is in view.
            avisoGrabar.text = cerca != null
                ? Teclas.N(Teclas.A.Pista) + (Idioma.Ingles ? "   Film it with the camcorder" : "   Grabar con la cámara")
                : "";
        }

        if (cerca != null)
        {
            // StartCoroutine runs GrabarPista up to its first yield right away. That sets
            // grabandoPista and removes the clue in this same frame, so the next frame cannot
            // start it again.
            if (Teclas.Pulsa(Teclas.A.Pista) || Prueba.P("R"))
            {
                StartCoroutine(GrabarPista(cerca));
            }
        }
    }

    IEnumerator GrabarPista(PistaViva p)
    {
        // The flag and the removal come first, so Update stops offering this clue at once.
        grabandoPista = true;
        pistas.Remove(p);
        if (avisoGrabar != null)
        {
            avisoGrabar.text = "";
        }

        var jug = Jugador.I;
        var cam = CamVHS();
        // Filming a clue gives the player the camcorder.
        cam.tiene = true;
        // el modelo en la mano, a partir de la cámara de la escena
        if (cam.modelo == null && objetos.TryGetValue("camara", out var gui) && gui != null)
        {
            // The hand model is built once, from the scene's "camara" object if present.
            cam.modelo = ModeloMano(gui.transform);
        }
        // The previous lock state is kept so that filming inside a locked scene leaves the player
        // locked.
        bool b0 = jug.Bloqueado;
        jug.Bloqueado = true;
        jug.MirarHacia(p.centro);
        cam.Poner(true);
        // The camera stays up for 3.4 s in total, then is lowered, then EXTRA_SUSTO passes before
        // control returns.
        yield return new WaitForSeconds(3f);
        if (Prueba.Activa)
        {
            Prueba.Aviso = "pista_" + p.n;
        }

        yield return new WaitForSeconds(0.4f);
        cam.Poner(false);
        yield return new WaitForSeconds(EXTRA_SUSTO);
        jug.Bloqueado = b0;

        // The bit is saved only after the whole sequence. If the coroutine is stopped midway, the
        // clue has left the list but is not recorded.
        PonPref("pistas", Pref("pistas") | (1 << p.n));
        // The achievement is given once PistasGrabadas reaches 5 or more.
        if (PistasGrabadas >= 5)
        {
            Logros.Dar("pistas");
        }

        // el trofeo del cristal: la pista 0 grabada desde dentro de la casa
        if (p.n == 0 && DentroCasa())
        {
            Logros.Dar("cristal");
        }
        // The task is added and completed at once, so the count shows as a finished entry, for
        // example "Pista grabada (3 de 5)". The Spanish text is the key passed to Hecha.
        var textoPista = "Pista grabada (" + PistasGrabadas + " de " + 5 + ")";
        var textoPistaEN = "Evidence filmed (" + PistasGrabadas + " of " + 5 + ")";
        Tareas.I.Nueva(textoPista, textoPistaEN);
        Tareas.I.Hecha(textoPista);
        Debug.Log("[Guion] pista " + p.n + " grabada: " + PistasGrabadas + "/" + 5);
        // The flag is cleared last, re-enabling clue detection in Update.
        grabandoPista = false;
    }

    // ── La sintonía de la radio ─────────

    // La radio, hasta el noticiario: la estática, una voz rara y la estación KCVR.
    IEnumerator SintonizarRadio()
    {
        // Without a "radio" object the whole scene is skipped, including the news.
        if (!objetos.TryGetValue("radio", out var ra) || ra == null)
        {
            yield break;
        }

        D("La radio. A ver si dicen algo de anoche.", "The radio. Maybe they'll say something about last night.");
        Accion("radio", "Encender la radio", "Turn on the radio");
        yield return Tarea("Enciende la radio de la cocina", "Turn on the kitchen radio", "radio");
        var jug = Jugador.I;
        // The player stays locked while tuning and is unlocked before the news ends; the earlier
        // lock state is not restored.
        jug.Bloqueado = true;
        jug.MirarHacia(Caja(ra.gameObject).center);

        // la estática en bucle, la sintonía silbando al mover el dial y la voz bajo la estática
        var ruido = ra.gameObject.AddComponent<AudioSource>();
        ruido.clip = S("radio_estatica");
        ruido.loop = true;
        ruido.spatialBlend = 0.6f;
        ruido.minDistance = 1f;
        ruido.maxDistance = 14f;
        ruido.volume = 0.8f;
        ruido.Play();
        var silba = ra.gameObject.AddComponent<AudioSource>();
        silba.clip = S("radio_sintonia");
        silba.loop = true;
        silba.spatialBlend = 0.6f;
        silba.maxDistance = 14f;
        silba.volume = 0f;
        silba.Play();
        var voz = ra.gameObject.AddComponent<AudioSource>();
        voz.spatialBlend = 0.6f;
        voz.maxDistance = 14f;
        voz.loop = true;
        voz.volume = 0f;
        voz.pitch = 0.86f;
        voz.clip = Voz(Slug("Yeah, mom. Everything's dusty, but fine."));
        // Without a voice clip the strange station stays silent, but the voice line can still
        // trigger.
        if (voz.clip != null)
        {
            voz.Play();
        }

        // panel de sintonía: la escala AM, el dial y la emisora de las noticias (KCVR)
        var pista = "Sintoniza la radio con A / D: busca las noticias (emisora KCVR)";
        Tareas.I.Nueva(pista, "Tune the radio with A / D: find the news (station KCVR)");
        // Positions on a 0–1 scale: the dial starts at 0.12, the strange station is at 0.47 and
        // the news is at 0.83.
        float dial = 0.12f, rara = 0.47f, buena = 0.83f; // posiciones en la escala
        float enBuena = 0f, enRara = 0f;
        bool dichoRara = false;
        // Prueba.Activa: el bot gira el dial hacia la emisora solo
        float tBot = 0f;
        float encaje = 0f; // 1 = la aguja sobre la emisora buena
        bool clic = false; // el click de cerrojo suena una vez a cada paso por la noticia
        // Tuning ends after 0.9 s in a row with vBuena above 0.75, which means within about 0.0225
        // of the news.
        while (enBuena < 0.9f)
        {
            var k = Keyboard.current;
            float dir = 0f;
            // With no keyboard, only the mouse wheel or the test bot can move the dial.
            if (k != null)
            {
                // Mantiene, no Pulsa: el dial gira mientras la tecla está pulsada
                if (Teclas.Mantiene(Teclas.A.Derecha) || k.rightArrowKey.isPressed)
                {
                    dir += 1f;
                }

                if (Teclas.Mantiene(Teclas.A.Izquierda) || k.leftArrowKey.isPressed)
                {
                    dir -= 1f;
                }
            }

            if (Prueba.Activa)
            {
                tBot += Time.deltaTime;
                // hacia la noticia, parándose un rato en la rara
                dir = (Mathf.Abs(dial - rara) < 0.008f && enRara < 2.6f) || dial >= buena - 0.006f ? 0f : 1f;
            }

            // la rueda del ratón también gira el dial, a saltos
            var rueda = Mouse.current?.scroll.ReadValue().y ?? 0f;
            if (Mathf.Abs(rueda) > 0.01f)
            {
                // Each wheel tick jumps 0.03 in the scroll direction, whatever its size.
                dial = Mathf.Clamp01(dial + Mathf.Sign(rueda) * 0.03f);
            }

            // Keys turn the dial at 0.27 per second, so the whole scale takes about 3.7 s. The
            // frame time is capped at 0.04, so a long frame moves it at most about 0.011.
            dial = Mathf.Clamp01(dial + dir * Mathf.Min(Time.deltaTime, 0.04f) * 0.27f);
            // With no key held and the dial within 0.07 of the news, it glides onto the station at
            // 0.12 per second. The click sounds once within 0.004 and is re-armed only after the
            // dial moves more than 0.07 away.
            if (dir == 0f && Mathf.Abs(dial - buena) < 0.07f)
            {
                dial = Mathf.MoveTowards(dial, buena, Time.deltaTime * 0.12f);
                if (!clic && Mathf.Abs(dial - buena) < 0.004f)
                {
                    clic = true; Sonar("linterna_clic", 0.5f);
                }
            }
            else if (Mathf.Abs(dial - buena) > 0.07f)
            {
                clic = false;
            }

            encaje = Mathf.MoveTowards(encaje, Mathf.Abs(dial - buena) < 0.02f ? 1f : 0f, Time.deltaTime * 3f);

            // Loudness falls off linearly from each station: 0.12 wide for the strange one and
            // 0.09 for the news. For example, at a dial of 0.53, vRara = 1 - 0.06/0.12 = 0.5.
            float vRara = Mathf.Clamp01(1f - Mathf.Abs(dial - rara) / 0.12f);
            float vBuena = Mathf.Clamp01(1f - Mathf.Abs(dial - buena) / 0.09f);
            voz.volume = vRara * 0.9f;
            // The static drops from 0.8 to 0.12 as either station comes in.
            ruido.volume = Mathf.Lerp(0.8f, 0.12f, Mathf.Max(vRara, vBuena));
            // The whistle sounds only while a key turns the dial and fades near a station; wheel
            // jumps are silent.
            silba.volume = Mathf.Abs(dir) * 0.35f * (1f - Mathf.Max(vRara, vBuena));
            // tras 1,6 s en la sintonía rara, un "...That's my voice." único
            if (vRara > 0.5f)
            {
                // enRara is never reset, so time spent on the strange station adds up across
                // separate visits.
                enRara += Time.deltaTime;
            }

            if (vRara > 0.5f && enRara > 1.6f && !dichoRara)
            {
                dichoRara = true;
                D("...Esa es mi voz.", "...That's my voice.");
            }

            // Any frame at or below 0.75 resets the news timer to zero.
            enBuena = vBuena > 0.75f ? enBuena + Time.deltaTime : 0f;

            // escala visible: la aguja por dónde está el dial, la K marca la emisora buena
            int cur = Mathf.RoundToInt(dial * 40f);
            int obj = Mathf.RoundToInt(buena * 40f);
            var sb = new StringBuilder("<size=115%><mspace=0.5em>");
            sb.Append("        ");
            for (int i = 0; i <= 40; i++)
            {
                // The four-letter station name starts at column obj-1 and columns obj to obj+2 add
                // nothing, so the monospaced name sits over columns 32–35.
                sb.Append(i == obj - 1 ? "<color=#e8d9a0>KCVR</color>" : (i > obj - 1 && i <= obj + 2 ? "" : " "));
            }

            sb.Append("\n");
            sb.Append("AM 530 ");
            for (int i = 0; i <= 40; i++)
            {
                // The needle takes priority over the station mark, and every fifth column shows
                // ':'.
                sb.Append(i == cur ? "<color=#ff5a2a>█</color>" : (i == obj ? "<color=#e8d9a0>|</color>" :
                    (i % 5 == 0 ? ":" : ".")));
            }

            // The dot is green once locked (above 0.75), yellow when close (above 0.2) and grey
            // otherwise.
            sb.Append(" 1600  <color=#" + (vBuena > 0.75f ? "7dff6a" : (vBuena > 0.2f ? "c9b24a" : "5a5a5a")) +
                ">●</color></mspace></size>\n<size=80%><alpha=#aa>" +
                "A / D  " + (Idioma.Ingles ? "tune  ·  mouse wheel: faster" : "sintonizar  ·  rueda del ratón: más rápido") + "</size>");
            Rotulo(sb.ToString());
            yield return null;
        }

        // Cleanup: the label is cleared, the voice and whistle are removed, and the static is kept
        // low under the news until the final click.
        Rotulo("");
        Tareas.I.Hecha(pista);
        Destroy(voz);
        Destroy(silba);
        ruido.volume = 0.18f;
        // si oyó la voz rara
        if (dichoRara)
        {
            yield return Callar();
            D("Será un eco. Una interferencia.", "It's an echo. Interference.");
            yield return Callar();
        }

        // la noticia
        D("RADIO: ...suspendida por el mal tiempo la búsqueda de Walter Hensley. Con él son ya tres los excursionistas desaparecidos este año cerca de Cold Creek.",
          "RADIO: ...the search for Walter Hensley has been called off due to the weather. That makes three hikers gone missing near Cold Creek this year.");
        D("RADIO: El sheriff Tom Barlow pide a quien viva solo en la zona que no abra la puerta a desconocidos después de anochecer.", "RADIO: Sheriff Tom Barlow is asking anyone living alone in the area not to open their door to strangers after dark.");
        jug.Bloqueado = false;
        yield return Callar();
        Sonar("linterna_clic", 0.5f);
        // The static source is destroyed only after the switch-off click.
        Destroy(ruido);
    }

    // Un corte en negro: fundido, la acción y vuelta
    IEnumerator Corte(Action a)
    {
        // Fades to black in 0.3 s, runs the action while the screen is black, holds 0.25 s, then
        // fades back in 0.35 s. Restoring the saved lock keeps a caller's own lock in place.
        var jug = Jugador.I;
        bool b0 = jug.Bloqueado;
        jug.Bloqueado = true;
        yield return Fundido.I.A(1f, 0.3f);
        a();
        yield return new WaitForSeconds(0.25f);
        yield return Fundido.I.A(0f, 0.35f);
        jug.Bloqueado = b0;
    }

    /// <summary>Coloca a un personaje en el suelo, mirando a un punto, con pose 'quieto'.</summary>
    void PonerPersona(GameObject g, Vector3 pos, Vector3 mirar)
    {
        // A null character is ignored.
        if (g == null)
        {
            return;
        }

        g.SetActive(true);
        // The position is snapped to the ground before the facing is worked out.
        pos = AlSuelo(pos);
        var dir = mirar - pos;
        // Only the horizontal direction counts, so the character stays upright.
        dir.y = 0f;
        // A target closer than 0.1 m horizontally would give no direction, so the character faces
        // world forward instead.
        if (dir.sqrMagnitude < 0.01f)
        {
            dir = Vector3.forward;
        }

        g.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(dir.normalized, Vector3.up));
        var p = g.GetComponent<Personaje>();
        if (p != null)
        {
            p.Animar("quieto", 0f);
        }
    }

    /// <summary>El sheriff al lado del jugador (para enseñarle cosas), sin entrar en él.</summary>
    void SheriffJunto(Vector3 mira)
    {
        // The spot is chosen relative to the player, not the sheriff's current position.
        var j = Jugador.I.transform;
        var d = mira - j.position;
        d.y = 0f;
        d.Normalize();
        // Crossing up with the viewing direction gives the player's right-hand side. The sheriff
        // goes 1.15 m to that side and 0.25 m forward.
        var lado = Vector3.Cross(Vector3.up, d);
        var derecha = j.position + lado * 1.15f + d * 0.25f;
        var izquierda = j.position - lado * 1.15f + d * 0.25f;
        // si el lado derecho está ocupado (algo a menos de 30 cm), el izquierdo
        bool ocupado = Physics.CheckSphere(derecha + Vector3.up * 1f, 0.3f, ~0, QueryTriggerInteraction.Ignore);
        PonerPersona(policia, ocupado ? izquierda : derecha, mira);
    }

    /// <summary>Muestra u oculta el coche del sheriff; de día, con luces, sirenas y sonidos apagados.</summary>
    void CocheSheriff(bool on, bool deDia)
    {
        if (cochePolicia == null)
        {
            return;
        }

        cochePolicia.SetActive(on);
        // que no quede encima de la camioneta
        if (on)
        {
            // Showing the car always checks that it is not sitting on the truck.
            ApartarCochePolicia();
        }

        // de día: sin luces, sirenas ni sonido
        if (on && deDia)
        {
            // By day, every enabled light, Sirena and AudioSource under the car, including
            // inactive children, is switched off. Only those it actually turned off are
            // remembered.
            sirenasApagadas.Clear();
            foreach (var b in cochePolicia.GetComponentsInChildren<Behaviour>(true))
            {
                if (b is Light || b is Sirena || b is AudioSource)
                {
                    if (b.enabled)
                    {
                        b.enabled = false;
                        sirenasApagadas.Add(b);
                    }
                }
            }
        }

        // Hiding the car re-enables exactly the remembered behaviours and forgets them.
        if (!on)
        {
            foreach (var b in sirenasApagadas)
            {
                if (b != null)
                {
                    b.enabled = true;
                }
            }

            sirenasApagadas.Clear();
        }
    }

    /// <summary>Si el coche del sheriff está a menos de 6,5 m de la camioneta, lo aparta 9 m
    /// por detrás de ella (o por delante, si cae junto al porche).</summary>
    void ApartarCochePolicia()
    {
        if (cochePolicia == null || coche == null)
        {
            return;
        }

        // Only the horizontal distance counts; beyond 6.5 m the car is left alone.
        var a = cochePolicia.transform.position - coche.transform.position;
        a.y = 0f;
        if (a.magnitude > 6.5f)
        {
            return;
        }

        // The direction comes from the parking spot's forward, flattened, or from the truck's own
        // forward when there is no parking spot.
        var fwd = coche.aparcamiento != null
            ? Vector3.ProjectOnPlane(coche.aparcamiento.forward, Vector3.up)
            : coche.transform.forward;
        // If the parking forward is nearly vertical, its flattened length is short, so its up axis
        // is used instead.
        if (fwd.sqrMagnitude < 0.1f && coche.aparcamiento != null)
        {
            fwd = Vector3.ProjectOnPlane(coche.aparcamiento.up, Vector3.up);
        }

        fwd.Normalize();
        // The car goes 9 m behind the truck, or 9 m ahead if the rear spot is within 5 m of the
        // porch. The forward spot is not checked again.
        var dest = coche.transform.position - fwd * 9f;
        if ((dest - puntoPorche.position).magnitude < 5f)
        {
            dest = coche.transform.position + fwd * 9f; // si un lado cae junto al porche, el otro
        }

        // The car's height above the ground is kept, limited to -0.2..0.6; a car 1 m up is placed
        // 0.6 m up.
        float alt = cochePolicia.transform.position.y - AlSuelo(cochePolicia.transform.position).y;
        var sue = AlSuelo(dest);
        cochePolicia.transform.position = new Vector3(sue.x, sue.y + Mathf.Clamp(alt, -0.2f, 0.6f), sue.z);
        // Syncing transforms lets physics checks in the same frame, such as SheriffJunto's sphere
        // test, see the moved car.
        Physics.SyncTransforms();
    }

    /// <summary>El sheriff: la llamada, su llegada de día, lo que se le enseña y cómo se va.</summary>
    IEnumerator VisitaSheriff()
    {
        // The visit needs the sheriff, the porch point and the phone object; otherwise nothing
        // happens.
        if (policia == null || puntoPorche == null || !objetos.ContainsKey("telefono"))
        {
            yield break;
        }

        var jug = Jugador.I;
        D("Se acabó. Llamo al sheriff.", "That's it. I'm calling the sheriff.");
        Accion("telefono", "Llamar al sheriff", "Call the sheriff");
        yield return Tarea("Llama al sheriff (teléfono de la pared, junto a la bajada al sótano)", "Call the sheriff (wall phone, by the basement stairs)", "telefono");
        Sonar("telefono_marcar", 0.6f);
        yield return new WaitForSeconds(2.5f);

        D("SHERIFF: Oficina del sheriff. Barlow al habla.", "SHERIFF: Sheriff's office. Barlow speaking.");
        D("Soy Daniel Moreno, el nieto de Elías. Estoy en su cabaña. Alguien ronda la casa por las noches.", "This is Daniel Moreno, Elias's grandson. I'm at his cabin. Someone's been coming around the house at night.");
        D("SHERIFF: ¿El chico de Elías? No te muevas de ahí, hijo. Subo en media hora.", "SHERIFF: Elias's boy? Stay put, son. I'll be up there in half an hour.");
        yield return Callar();
        Sonar("telefono_colgar", 0.6f);
        yield return Llegar("Espera al sheriff en el porche", "Wait for the sheriff on the porch", puntoPorche, 2.2f);

        // negro y media hora después
        jug.Bloqueado = true;
        yield return Fundido.I.A(1f, 1.2f);
        yield return Fundido.I.Titulo("Media hora después", "Half an hour later", "", "", 2.2f);
        // delante is 3.2 m out from the porch along the outward direction.
        var perp = fueraCasa;
        CocheSheriff(true, true);
        // delante del porche, hacia fuera de la casa
        var delante = puntoPorche.position + perp * 3.2f;
        // de día, sin linterna
        if (linternaPolicia != null)
        {
            linternaPolicia.enabled = false;
        }

        // The sheriff's Persona component is disabled for the daytime visit.
        var pg = policia.GetComponent<Persona>();
        if (pg != null)
        {
            pg.enabled = false;
        }

        yield return LlegadaSheriff(delante);
        jug.MirarHacia(policia.transform.position + Vector3.up * 1.6f);
        Enfocar(policia);
        if (Prueba.Activa)
        {
            Prueba.Aviso = "sheriff_dia";
        }

        D("SHERIFF: Tom Barlow. Conocí a tu abuelo cuarenta años. Enséñame qué has visto.", "SHERIFF: Tom Barlow. I knew your grandfather forty years. Show me what you've seen.");
        yield return Callar();
        Desenfocar();
        jug.Bloqueado = false;
        Accion("ventana_fuera", "Enseñársela al sheriff", "Show it to the sheriff");
        yield return Tarea("Enséñale la ventana del salón (por fuera)", "Show him the living room window (from outside)", "ventana_fuera");
        // Without the mud object, the window point falls back to 1.5 m ahead of the player.
        Vector3 pv = barroVentana != null ? barroVentana.transform.position : jug.transform.position +
            jug.transform.forward * 1.5f;
        // The sheriff and the view are placed during the black cut, so the jump is not seen.
        yield return Corte(() =>
        {
            SheriffJunto(pv);
            jug.MirarHacia(pv);
        });
        D("Aquí. Había manos de barro. Enormes.", "Here. There were muddy handprints. Huge ones.");
        D("SHERIFF: Yo veo un cristal limpio, hijo.", "SHERIFF: I see a clean window, son.");
        D("Lo limpié ayer.", "I wiped it off yesterday.");
        yield return Callar();

        // el motor de la camioneta
        if (coche != null && objetos.ContainsKey("capo"))
        {
            Accion("capo", "Enseñarle el motor", "Show him the engine");
            yield return Tarea("Enséñale el motor de la camioneta", "Show him the truck's engine", "capo");
            if (!capoAbierto)
            {
                Sonar("capo_abrir", 1f);
                yield return AbrirCapo();
            }

            Vector3 pm = coche.transform.TransformPoint(new Vector3(0f, 1f, 1.9f));
            yield return Corte(() =>
            {
                // el sheriff junto al motor, en el lado contrario al jugador
                float side = Vector3.Dot(jug.transform.position - coche.transform.position,
                    coche.transform.right) > 0f ? -1f : 1f;
                PonerPersona(policia, coche.transform.TransformPoint(new Vector3(side * 1.55f, 0f, 2f)), pm);
                jug.MirarHacia(pm);
            });
            D("SHERIFF: Mapaches. O un oso joven. Se comen los cables cada otoño.", "SHERIFF: Raccoons. Or a young bear. They chew through wiring every fall.");
            yield return Callar();
        }

        // el cubo (basura_cubo) está junto a la puerta de atrás
        if (objetos.TryGetValue("basura_cubo", out var cub) && cub != null)
        {
            Accion("basura_cubo", "Enseñarle la camisa", "Show him the shirt");
            yield return Tarea("Enséñale la camisa del cubo de basura (junto a la puerta de atrás)", "Show him the shirt in the trash can (by the back door)", "basura_cubo");
            Vector3 pc2 = Caja(cub.gameObject).center;
            yield return Corte(() =>
            {
                SheriffJunto(pc2);
                jug.MirarHacia(pc2);
            });
            D("SHERIFF: Una camisa vieja en la basura. Tu abuelo vivía solo, Daniel. Tiraba lo que le daba la gana.", "SHERIFF: An old shirt in the trash. Your grandfather lived alone, Daniel. He threw out whatever he pleased.");
            yield return Callar();
        }

        yield return Llegar("Vuelve al porche con el sheriff", "Walk back to the porch with the sheriff", puntoPorche, 2.4f);
        // Both characters are reset at the porch during a cut, the sheriff at delante facing the
        // porch.
        yield return Corte(() =>
        {
            PonerPersona(policia, delante, puntoPorche.position);
            Poner(puntoPorche);
            jug.MirarHacia(policia.transform.position + Vector3.up * 1.6f);
        });
        jug.Bloqueado = true;
        Enfocar(policia);
        Duke("perro_ladrido", 0.5f);
        D("SHERIFF: ¿Duke sigue por aquí? Buen perro. Solo ladra cuando hay algo de verdad.", "SHERIFF: Duke still around? Good dog. He only barks when something's really there.");
        D("SHERIFF: Tu abuelo me llamaba cada otoño. Decía que su padre le rondaba la casa. Su padre murió en el cincuenta y uno.", "SHERIFF: Your grandfather called me every fall. Said his father was walking around the house. His father died in fifty-one.");
        D("SHERIFF: Aquí no hay nada, hijo. Hoy tengo a todos mis hombres en Cold Creek. Cierra bien esta noche. Mañana vuelvo y te bajo al pueblo.", "SHERIFF: There's nothing here, son. All my men are down at Cold Creek today. Lock up tight tonight. I'll come back tomorrow and drive you into town.");
        jug.Bloqueado = false;
        yield return Responder(("Vale. Gracias, sheriff.", "Okay. Thanks, sheriff."),
            ("¿Y si vuelve esta noche?", "What if it comes back tonight?"));
        // eleccion 1 is the second answer, the worried question.
        if (eleccion == 1)
        {
            D("SHERIFF: Entonces no le abras.", "SHERIFF: Then don't open the door.");
        }

        yield return Callar();

        // fundido y el sheriff se va con su coche
        Desenfocar();
        jug.Bloqueado = true;
        // The sheriff and the car are hidden while the screen is black. CocheSheriff(false) turns
        // back on the lights and sounds switched off for the day.
        yield return Fundido.I.A(1f, 0.8f);
        policia.SetActive(false);
        CocheSheriff(false, true);
        Sonar("coche_se_va", 0.8f);
        yield return new WaitForSeconds(3.5f);
        yield return Fundido.I.A(0f, 1.2f);
        jug.Bloqueado = false;
        D("No me ha creído ni una palabra.", "He didn't believe a word.");
        yield return Callar();
    }
}
