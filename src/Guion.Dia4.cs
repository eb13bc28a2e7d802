/*
 * Runs day 4 and night 4 as chained Unity coroutines on the shared partial Guion component. Dia4
 * plays a fixed sequence of chores, a phone call and a note, then hands Noche4 to Protegida.
 * Noche4 has three stages: a refusal loop, an attic loop and a door-opening stage. The two loops
 * poll the shared field ultimoUsado each frame, set when the player uses an interactable, and use
 * seconds since a start time to advance an integer fase. Any branch that reaches an ending or a
 * death yields that coroutine and then breaks. Silueta is a standalone scare, and Trasto records
 * objects in trastosMuerte.
 */
using System.Collections;
using UnityEngine;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Places the figure ahead of the player toward the porch, or the berries if there is no porch,
    /// turned back toward the player. It then waits up to 5 s and counts as seen once the camera
    /// has aimed at it for over 1.1 s in total, or once the player walks within 4 units.
    /// </summary>
    IEnumerator Silueta()
    {
        // puntoBayas is the fallback target, so both it and the figure must exist even when the
        // porch point is set.
        if (!imitador || !puntoBayas) yield break;
        var j = Jugador.I; var cam = j.camara;

        // Avisa de lejos: la figura aparece entre el jugador y el porche (o las bayas),
        // algo apartada a un lado, y él se gira hacia allí
        Vector3 meta = puntoPorche ? puntoPorche.position : puntoBayas.position;
        // y is zeroed so that both the distance and the side offset stay on the horizontal plane.
        Vector3 quien = meta - j.transform.position; quien.y = 0;
        // d0 is taken before Normalize because the spawn distance scales with how far away the
        // target is.
        float d0 = quien.magnitude; quien.Normalize();
        // Distance is d0 times EXTRA_SUSTO clamped to 9..14: a product of 20 gives 14, a product
        // of 5 gives 9. Cross(up, quien) is the horizontal right-hand side, so the figure stands 3
        // units off the direct line.
        Vector3 pos = j.transform.position + quien * Mathf.Clamp(d0 * EXTRA_SUSTO, 9f, 14f) + Vector3.Cross(Vector3.up, quien) * 3f;
        j.MirarHacia(meta + Vector3.up * 1.5f);
        // Sobre el terreno
        if (Physics.Raycast(pos + Vector3.up * 30, Vector3.down, out RaycastHit gs, 60f,
            ~0, QueryTriggerInteraction.Ignore)) pos = gs.point;
        pos = JuntoAPino(pos, cam.position, 6f);

        // The object is activated before its form and pose are set, then it is placed.
        imitador.SetActive(true);
        // Uses the last entry of formas.
        if (imit) { imit.Forma(imit.formas.Length - 1); imit.Animar("quieto"); }
        // LookRotation(-quien) turns the figure back toward the player.
        imitador.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(-quien, Vector3.up));
        Silbar(pos + Vector3.up * 1.6f, 0.9f);
        Duke("perro_furia", 0.75f);

        // mirando is never reset when the player looks away, so several short glances add up
        // toward the 1.1 s threshold.
        float mirando = 0f, t0 = Time.time;
        while (Time.time - t0 < 5f)
        {
            Vector3 a = pos + Vector3.up * 1.5f - cam.position;
            // The angle is measured to a point 1.5 units above the figure's feet, within a 15°
            // cone of the camera's forward direction.
            if (Vector3.Angle(cam.forward, a) < 15f) mirando += Time.deltaTime;
            if (mirando > 1.1f) break;
            // Sin mínimo de tiempo: si se acerca en los primeros segundos también se lleva
            if ((j.transform.position - pos) is var d && new Vector2(d.x, d.z).magnitude < 4f)
            { mirando = 2f; break; }
            yield return null;
        }
        // The thud plays whether or not the figure was seen; only the Tiron and the later line
        // depend on mirando.
        Sonar("golpe_grave", 0.9f);
        if (mirando > 1.1f) yield return Tiron(1f, 0.4f);
        imitador.SetActive(false);
        // Si no la miraba, se desvanece sin una palabra
        if (mirando > 1.1f) { yield return new WaitForSeconds(EXTRA_SUSTO); D("Había alguien ahí. Lo vi.", "Someone was there. I saw them."); }
    }

    // ======================================================= Día 4

    IEnumerator Dia4()
    {
        // The chapter card comes first, then rain is set to 0.
        yield return Capitulo("DÍA 4", "DAY 4", "Tablas", "Boards",
            new System.DateTime(1994, 11, 14, 16, 20, 0), false, puntoDespertar);
        Lluvia.I.Poner(0, false);

        // The basement task runs only when the generator exists and objetos has a "generador"
        // entry. In that case the generator is switched off but made usable, and the lights stay
        // off until the task that waits on id "generador" finishes. Otherwise the generator is
        // just turned on.
        if (generador && objetos.ContainsKey("generador")) { generador.Apagar(); generador.activo = true; Luces(false); yield return Tarea("Arranca el generador del sótano", "Start the generator in the basement", "generador"); }
        else if (generador) generador.Encender();
        // Lights end up on in both branches.
        Luces(true);

        // DarDeComer(false) and Ducha run to completion before the phone call is offered.
        yield return DarDeComer(false);
        yield return Ducha();

        D("Barlow dijo que volvía hoy...", "Barlow said he'd be back today...");
        // The labels are set on "telefono" before the task that waits for that id starts.
        Accion("telefono", "Llamar a mamá", "Call mom");
        yield return Tarea("Llama a tu madre (teléfono de la pared, junto a la bajada al sótano)",
                           "Call your mom (wall phone, by the basement stairs)", "telefono");
        // The dial sound is followed by a fixed 2.5 s wait before the call's dialogue is queued.
        Sonar("telefono_marcar", EXTRA_SUSTO);
        yield return new WaitForSeconds(2.5f);
        D("MAMÁ: ¿Danny? ¿Qué pasa, cariño?", "MOM: Danny? What's wrong, honey?");
        D("Mamá, ayer me dijiste que llamarías al sheriff. Y lo de los arándanos...", "Mom, yesterday you said you'd call the sheriff. And the blueberries thing...");
        D("MAMÁ: ¿Ayer? Cariño, ayer no te llamé. Estuve todo el día en el hospital, doble turno.", "MOM: Yesterday? Honey, I didn't call you yesterday. I was at the hospital all day, double shift.");
        D("MAMÁ: ¿Qué arándanos? ¿Danny?", "MOM: What blueberries? Danny?");
        D("Entonces... ¿con quién hablé?", "Then... who did I talk to?");
        D("MAMÁ: Danny, me estás asustando. Llamo ahora mismo al sheriff. No salgas de la cabaña.", "MOM: Danny, you're scaring me. I'm calling the sheriff right now. Don't leave that cabin.");
        // Callar separates the call's dialogue from the hang-up sound and the following lines.
        yield return Callar();
        Sonar("telefono_colgar", 0.5f);
        yield return new WaitForSeconds(0.8f);
        D("¿Mamá? ...¿Mamá?", "Mom? ...Mom?");
        yield return Callar();

        // Aparece la nota bajo la puerta
        if (notaPuerta) notaPuerta.SetActive(true);
        D("Hay un papel debajo de la puerta.", "There's a paper under the door.");
        yield return Tarea("Lee la nota del suelo, junto a la puerta principal", "Read the note on the floor by the front door", "nota4");
        D("Esta es... mi letra.", "This is... my handwriting.");
        D("Yo no he escrito esto.", "I didn't write this.");
        yield return Callar();
        // The Pista call is placed 0.1 units above the note, only after it has been read.
        if (notaPuerta) Pista(4, notaPuerta.transform.position + Vector3.up * 0.1f, 3f);

        // Preparation runs in order: general preparations, boarding up, removing bolts, closing
        // doors. FinPreparativos closes that phase before the night starts.
        yield return Preparativos();
        D("Las tablas del porche. Tapio las ventanas.", "The porch boards. Board up the windows.");
        yield return TapiarTodo();
        QuitarCerrojos();
        yield return CerrarPuertas();
        yield return Callar();

        FinPreparativos();
        // Noche4 runs inside Protegida. Noche4 itself resets state and counts retries through
        // reintentosN4.
        yield return Protegida(Noche4());
    }

    /// <summary>
    /// Starts with a full reset so that a retry after a death starts the night from the same state.
    /// </summary>
    IEnumerator Noche4()
    {
        yield return Capitulo("NOCHE 4", "NIGHT 4", "Llaman a la puerta", "A knock at the door",
            new System.DateTime(1994, 11, 14, 23, 48, 0), true, puntoSalon);
        Lluvia.I.Poner(0.85f, true);
        Logros.Retener = true;
        // Rain, input and world objects are forced back to their start-of-night values: boards on,
        // front door slammed and locked, and the figure and police hidden.
        ReiniciarN4();
        var j = Jugador.I; j.SoloMirar = false;
        // These two calls are repeated here so that a death during the preparation phase leaves no
        // exits or preparation state behind.
        FinPreparativos(); LimpiarSalidasN4();  // por si ha muerto en mitad de la protección
        if (coche) coche.sinMotor = false;
        if (TieneEscopeta) EscopetaEnMano();
        foreach (var t in tablasVentanas) if (t) t.SetActive(true);
        if (puertaEntrada) { puertaEntrada.CerrarDeGolpe(); puertaEntrada.cerradaConLlave = true; }
        Luces(true); Fuego(true); Llamas(true);
        if (imitador) imitador.SetActive(false);
        if (policia) policia.SetActive(false);
        if (cochePolicia) cochePolicia.SetActive(false);

        // Los escondrijos quedan desactivados hasta que decida no abrir
        Activar("trampilla", false); Activar("armario", false); Activar("cama", false);
        Activar("bajar", false);
        D("Aguanta. Solo hasta que amanezca.", "Hold on. Just till sunrise.");
        Tareas.I.Nueva("Aguanta la noche", "Survive the night");

        // On a retry the lead-in before the knock is 2 s + 4 s + 1.2 s instead of 9 s + 6.5 s +
        // 1.2 s.
        yield return new WaitForSeconds(reintentosN4 > 0 ? 2f : 9f);  // en reintentos, antes
        // The returned handle is kept so the barking can be stopped after the wait; it is
        // null-checked before Stop.
        var ladra = Duke("perro_furia", 0.8f);
        yield return new WaitForSeconds(reintentosN4 > 0 ? 4f : 6.5f);
        if (ladra) ladra.Stop();
        yield return new WaitForSeconds(1.2f);

        // Llaman a la puerta del porche
        SonarEn("llamar_puerta", puntoPorche ? puntoPorche.position : j.transform.position);
        Debug.Log("[Noche4] llaman a la puerta");
        StartCoroutine(Tension(0.4f, 6f));
        yield return new WaitForSeconds(2.5f);
        D("ABUELO: ¿Daniel? Danny, soy yo. Soy el abuelo.", "GRANDPA: Daniel? Danny, it's me. It's grandpa.");
        D("...No. No, no, no.", "...No. No, no, no.");
        D("ABUELO: Hace mucho frío aquí fuera, hijo. Ábreme la puerta.", "GRANDPA: It's so cold out here, son. Open the door.");
        yield return Callar();

        // Responder stores the pick in eleccion; 0 is the first option, opening the door.
        yield return Responder(("Abrir la puerta", "Open the door"), ("No abrir", "Don't open it"));
        if (eleccion == 0) { Soltar(); Logros.Dar("abrir"); yield return AbrirYMorir(false); yield break; }

        Logros.Dar("noeres");
        Debug.Log("[Noche4] no abre: empieza la espera");
        D("No voy a abrir.", "I'm not opening the door.");
        yield return Callar();

        // After the refusal, the front door becomes usable again with "unbolt" labels, so using it
        // reports "puerta_entrada" to the loop below.
        PrepararSalidasN4();
        if (puertaEntrada) { puertaEntrada.cerradaConLlave = false; puertaEntrada.activo = true;
            puertaEntrada.accionES = "Quitar el cerrojo y abrir"; puertaEntrada.accionEN = "Unbolt and open"; }

        Accion("trampilla", "Esconderse en el ático", "Hide in the attic"); Activar("trampilla", true);
        Accion("armario", "Esconderse en el armario", "Hide in the wardrobe"); Activar("armario", true);
        Accion("cama", "Esconderse debajo de la cama", "Hide under the bed"); Activar("cama", true);
        // Quita las rendijas que queden de antes y pone una nueva en la primera ventana tapiada
        foreach (var c in Object.FindObjectsByType<Interactuable>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (c && c.id == "rendija") Destroy(c.gameObject);
        Interactuable zRendija = null;
        if (tablasVentanas != null && tablasVentanas.Length > 0 && tablasVentanas[0])
        {
            // Uses the bounds centre of the first board. The zone is moved 0.35 units horizontally
            // toward the living-room point so that it sits on the inside of the window.
            var b = Caja(tablasVentanas[0]);
            // Hacia dentro de la casa desde la ventana
            Vector3 u = (puntoSalon ? puntoSalon.position : b.center) - b.center;
            u.y = 0; u.Normalize();
            zRendija = ZonaViva("Rendija", b.center + u * 0.35f, new Vector3(1.2f, 1.2f, 1.2f),
                                null, "rendija", "Mirar por la rendija", "Peek through the gap");
        }

        // t0 is the refusal time; fase and the one-shot flags silbo4, silencioN4 and pomoAtrasN4
        // make each timed event fire only once.
        ultimoUsado = null; float t0 = Time.time; int fase = 0; bool silbo4 = false, silencioN4 = false; pomoAtrasN4 = false;
        // The loop ends normally only when the attic hatch is used; every other exit runs an
        // ending and breaks out of the coroutine.
        while (ultimoUsado != "trampilla")
        {
            // ultimoUsado is cleared before peeking so that the same use is not handled again. The
            // zone is re-enabled afterward so the player can peek again.
            if (ultimoUsado == "rendija") { ultimoUsado = null; yield return MirarRendija(); if (zRendija) zRendija.activo = true; }
            // Player choices are checked before the timeline in each frame, so a use wins over a
            // threshold crossed in the same frame.
            if (ultimoUsado == "puerta_entrada") { if (zRendija) Destroy(zRendija.gameObject); LimpiarSalidasN4(); Soltar(); yield return AbrirYMorir(false); yield break; }
            // Armario o cama: escondite malo
            if (ultimoUsado == "armario" || ultimoUsado == "cama")
            { LimpiarSalidasN4(); QuitarSigilo(); Debug.Log("[Noche4] se esconde: " + ultimoUsado); yield return EsconditeMalo(ultimoUsado); yield break; }
            if (ultimoUsado == "huir")
            {
                if (zRendija) Destroy(zRendija.gameObject);
                yield return FinalHuida2(); yield break;
            }
            if (ultimoUsado == "plantar_cara")      // la escopeta
            {
                if (zRendija) Destroy(zRendija.gameObject);
                yield return FinalEscopeta(); yield break;
            }

            // The exit and stealth checks run every frame, before the timed events. They can set
            // pilladoFuera or figuraFuera, which the next lines act on.
            VigilarSalidaN4();
            SigiloFuera();
            if (pilladoFuera)
            { if (zRendija) Destroy(zRendija.gameObject); yield return PilladoFuera(); yield break; }
            // Timeline in seconds after the refusal: 4 silence, 8 whistle, 14 loud knock, 22 back
            // knob, 30 scratching, 50 the mother's voice, 70 hints, 86 and 92 bangs, then the
            // break-in.
            float t = Time.time - t0;
            // Staying with figuraFuera set past 300 s ends the same way as being caught outside.
            if (figuraFuera && t > 300f)
            { if (zRendija) Destroy(zRendija.gameObject); yield return PilladoFuera(); yield break; }
            if (fase == 0 && t > 4f && !silencioN4) { silencioN4 = true; StartCoroutine(SilencioAntes(7f)); }
            if (fase == 0 && t > 8f && !silbo4) { silbo4 = true; Silbar(puntoPorche.position + Vector3.up * 1.6f, 0.8f); }
            if (fase == 0 && t > 14f) { fase = 1; SonarEn("llamar_puerta_fuerte", puntoPorche.position); D("ABUELO: Danny. Sé que estás ahí. Te veo la luz.", "GRANDPA: Danny. I know you're in there. I can see the light."); }
            if (fase == 1 && t > 22f && !pomoAtrasN4)
            { pomoAtrasN4 = true; StartCoroutine(PomoDeAtras()); }
            if (fase == 1 && t > 30f) { fase = 2; SonarEn("aranazos_puerta", puntoPorche.position); D("ABUELO: ¡ABRE LA PUERTA!", "GRANDPA: OPEN THE DOOR!"); }
            if (fase == 2 && t > 50f)
            {
                fase = 3;
                // rechazoArandanos only chooses which line the mother's voice says.
                if (rechazoArandanos) D("MAMÁ: ¿Danny? Ya no estoy enfadada por lo de los arándanos. Ábreme, cariño.", "MOM: Danny? I'm not mad about the blueberries anymore. Open up, honey.");
                else D("MAMÁ: ¿Danny? Cariño, soy mamá. He conducido toda la noche. Ábreme, por favor.", "MOM: Danny? Honey, it's mom. I drove all night. Please, open the door.");
                D("¿Mamá...?", "Mom...?");
            }
            // Each hint is added only when CocheListo or TieneEscopeta is true. These match the
            // "huir" and "plantar_cara" branches above.
            if (fase == 3 && t > 70f) { fase = 4; D("La nota. Escóndete arriba.", "The note. Hide upstairs."); if (CocheListo) D("La camioneta arranca. Por la puerta de atrás.", "The truck runs. Out the back door."); if (TieneEscopeta) D("O me quedo. Con la escopeta.", "Or I stay. With the shotgun."); }
            // The bangs advance only while figuraFuera is false, so while the player is outside
            // the timeline stalls at fase 4.
            if (fase == 4 && t > 86f && !figuraFuera) { fase = 5; SonarEn("llamar_puerta_fuerte", puntoPorche.position); StartCoroutine(Tiron(0.5f, 0.3f)); D("¡Está rompiendo la puerta!", "It's breaking the door!"); }
            if (fase == 5 && t > 92f && !figuraFuera) { fase = 6; SonarEn("llamar_puerta_fuerte", puntoPorche.position); StartCoroutine(Tiron(0.7f, 0.3f)); }
            // The break-in waits until 112 s when the car or the shotgun is available, otherwise
            // 98 s. It also needs the player inside, or t over 150: with neither, being outside at
            // 100 s delays it until 150 s.
            if (fase == 6 && t > (CocheListo || TieneEscopeta ? 112f : 98f) && (DentroCasa() || t > 150f))
            { if (zRendija) Destroy(zRendija.gameObject); LimpiarSalidasN4(); if (figuraFuera && imitador) imitador.SetActive(false); yield return AbrirYMorir(true); yield break; }
            yield return null;
        }

        // Once the hatch is used, the front door is relocked and made unusable, and the other
        // hiding spots are turned off.
        if (puertaEntrada) { puertaEntrada.cerradaConLlave = true; puertaEntrada.activo = false; }
        LimpiarSalidasN4(); QuitarSigilo(); Soltar();
        if (figuraFuera && imitador) imitador.SetActive(false);
        Activar("armario", false); Activar("cama", false);

        // Sube al ático. Y a callar
        Debug.Log("[Noche4] sube al ático");
        if (zRendija) Destroy(zRendija.gameObject);
        Activar("trampilla", false);
        Tareas.I.Hecha("Aguanta la noche");
        yield return SubirAtico();
        // SoloUltima is set on the task list before the attic task is added and is cleared again
        // after the loop.
        Tareas.I.SoloUltima = true;
        Tareas.I.Nueva("Escóndete en el ático. No bajes.", "Hide in the attic. Don't go down.");
        D("Ni un ruido.", "Don't make a sound.");
        Accion("bajar", "Bajar", "Climb down"); Activar("bajar", true);
        // sirenas decides what "bajar" does: death prompt before the sirens, leaving the loop
        // after them.
        ultimoUsado = null; bool sirenas = false;
        t0 = Time.time; fase = 0; silbo4 = false; avisoLinterna = false; linternaHecha = false;
        while (true)
        {
            float t = Time.time - t0;
            // Espera rises linearly over 85 s, for example 0.5 at 42.5 s. It is set to -1 once the
            // sirens have started.
            if (Silencio.I) Silencio.I.Espera = sirenas ? -1f : Mathf.Clamp01(t / 85f);
            if (ultimoUsado == "bajar")
            {
                if (!sirenas)
                {
                    ultimoUsado = null;
                    // Antes de las sirenas bajar es morir: se pausa el silencio mientras pregunta
                    bool pausa0 = Silencio.I && Silencio.I.EnPausa;
                    if (Silencio.I) Silencio.I.EnPausa = true;
                    yield return Narrador.I.Elegir(new[]{"Abrir la trampilla","Seguir esperando"},new[]{"Open the hatch","Keep waiting"});
                    if (Silencio.I) Silencio.I.EnPausa = pausa0;
                    if (Narrador.I.Elegido == 0) { if (Silencio.I && Silencio.I.Activo) Silencio.I.Parar(); yield return Muerte(false, false); yield break; }
                    // Choosing to keep waiting turns "bajar" back on so it can be used again.
                    Activar("bajar", true);
                }
                else
                {
                    if (Silencio.I && Silencio.I.Activo) Silencio.I.Parar();
                    break;
                }
            }
            // The flashlight is read every frame and may be null, so every use below is
            // null-checked.
            Light lin = LuzLinterna();
            // La linterna encendida se ve desde fuera
            if (fase == 0 && t > 3f && !avisoLinterna && lin && lin.enabled) { avisoLinterna = true; SonarEn("crujido_1", puntoPasillo ? puntoPasillo.position : j.transform.position, 0.8f); D("Apaga la linterna. Se ve desde fuera.", "Turn it off. It can see the light."); tLinterna = "Apaga la linterna (" + Teclas.N(Teclas.A.Linterna) + ")"; Tareas.I.Nueva(tLinterna, "Turn off the flashlight (" + Teclas.N(Teclas.A.Linterna) + ")"); }
            if (avisoLinterna && !linternaHecha && lin && !lin.enabled) { linternaHecha = true; Tareas.I.Hecha(tLinterna); }
            // At 8 s the steps are heard and the noise meter starts. If the flashlight is on at
            // that moment, 0.45 is added at once.
            if (fase == 0 && t > 8f) { fase = 1; SonarEn("pasos_dentro", puntoPasillo ? puntoPasillo.position : j.transform.position); if (Lluvia.I) Lluvia.I.Aflojar(0.45f, 3.5f, 3f); if (Silencio.I) { Silencio.I.Empezar(); Tareas.I.Nueva("No hagas ruido: aguanta la respiración cuando lo oigas cerca", "Don't make a sound: hold your breath when it's close"); if (lin && lin.enabled) Silencio.I.Sumar(0.45f); } }
            // La luz de la linterna también suma ruido
            if (fase >= 1 && lin && lin.enabled && Silencio.I && Silencio.I.Activo && !Silencio.I.EnPausa) Silencio.I.Sumar(Time.deltaTime * 0.05f);
            // Reaching 1 stops the meter, marks the task done, plays the hatch sound and kills the
            // player.
            if (Silencio.I && Silencio.I.Activo && Silencio.I.Ruido >= 1f)
            { Silencio.I.Parar(); Tareas.I.Hecha("No hagas ruido: aguanta la respiración cuando lo oigas cerca"); if (puntoPasillo) SonarEn("golpe_trampilla", puntoPasillo.position + Vector3.up * 1.5f); yield return Muerte(false, false); yield break; }
            // From fase 5, after 46 s, the meter stops and the silence task is marked done.
            if (fase >= 5 && t > 46f && Silencio.I && Silencio.I.Activo) { Silencio.I.Parar(); Tareas.I.Hecha("No hagas ruido: aguanta la respiración cuando lo oigas cerca"); }
            if (fase == 1 && t > 14f) { fase = 2; D("ABUELO: Sé que estás ahí arriba, Danny.", "GRANDPA: I know you're up there, Danny."); }
            // At 22 s SujetarTrampilla runs. If trampillaAguanta is false afterward, the player
            // dies.
            if (fase == 2 && t > 22f)
            { fase = 3; yield return SujetarTrampilla(); if (!trampillaAguanta) { if (Silencio.I) Silencio.I.Parar(); yield return Muerte(false, false); yield break; } }
            // The meter is paused during the voice and the choice. Time keeps running meanwhile,
            // so after a slow answer the 40 s and 44 s steps fire straight away.
            if (fase == 3 && t > 34f)
            { fase = 4; if (Silencio.I) Silencio.I.EnPausa = true; yield return new WaitForSeconds(1.5f);
                D("MAMÁ: ¿Danny? Cariño, soy mamá. Ya ha pasado todo. Baja, por favor.", "MOM: Danny? Honey, it's mom. It's all over now. Come down, please.");
                yield return Callar();
                yield return Narrador.I.Elegir(new[]{"( Quedarte callado )","¿Mamá?"},new[]{"( Stay silent )","Mom?"});
                // Only answering dies; staying silent unpauses the meter.
                if (Narrador.I.Elegido == 1)   // contestar a la “voz de mamá” delata
                {
                    D("¿Mamá...?", "Mom...?"); yield return Callar();
                    yield return new WaitForSeconds(0.8f); D("ABUELO: Ahí estás.", "GRANDPA: There you are."); yield return Callar();
                    if (Silencio.I) Silencio.I.Parar(); yield return Muerte(false, false); yield break;
                }
                else if (Silencio.I) Silencio.I.EnPausa = false;  // se queda arriba: el silencio sigue
            }
            if (fase == 4 && t > 40f) { fase = 5; SonarEn("puerta_crujido", puntoPorche ? puntoPorche.position : j.transform.position, 0.8f); }
            if (fase == 5 && t > 44f) { fase = 6; D("...¿Se ha ido?", "...Is it gone?"); }

            // The siren approach starts at 52 s, and sirenas becomes true at 60 s, which makes
            // "bajar" leave the loop.
            if (fase == 6 && t > 52f) { fase = 7; StartCoroutine(SirenasAcercandose(8f)); }
            if (fase == 7 && t > 60f) { fase = 8; sirenas = true; Tareas.I.Hecha("Escóndete en el ático. No bajes."); Sonar("sirenas", 0.9f); StartCoroutine(Tension(0, 8f)); }
            // Llega el coche patrulla
            if (fase == 8 && t > 68f && cochePolicia && !cochePolicia.activeSelf) { cochePolicia.SetActive(true); ApartarCochePolicia(); }
            if (fase == 8 && t > 70f) { fase = 9; SonarEn("puertas_coche", puntoPorche ? puntoPorche.position + Vector3.forward * 8 : j.transform.position); D("AGENTE: ¡Oficina del sheriff! ¿Daniel Moreno? Tu madre nos ha llamado.", "OFFICER: Sheriff's department! Daniel Moreno? Your mother called us."); D("Son de verdad... ¿no?", "They're real... right?"); D("«Ellos no llaman con mi voz.»", "\"They don't knock with my voice.\""); Tareas.I.Nueva("Baja del ático", "Climb down from the attic"); }
            if (fase == 9 && t > 87f) { fase = 10; SonarEn("llamar_puerta", puntoPorche.position, 0.9f); D("AGENTE: ¿Daniel? ¿Estás bien, chico?", "OFFICER: Daniel? You okay in there, kid?"); }
            yield return null;
        }

        // Reached only through "bajar" after the sirens.
        Tareas.I.Hecha("Baja del ático");
        Tareas.I.SoloUltima = false;
        yield return BajarAtico();
        Tareas.I.Nueva("Abre la puerta", "Open the door");
        if (puertaEntrada) { puertaEntrada.cerradaConLlave = false; puertaEntrada.activo = true;
            puertaEntrada.accionES = "Quitar el cerrojo y abrir"; puertaEntrada.accionEN = "Unbolt and open"; }
        if (policia && puntoPorche)
        {
            policia.SetActive(true);
            // El agente se planta en el porche mirando hacia la puerta
            Vector3 parejo = puertaEntrada ? Caja(puertaEntrada.gameObject).center - puntoPorche.position : -puntoPorche.forward;
            parejo.y = 0; if (parejo.sqrMagnitude < 0.01f) parejo = -puntoPorche.forward;
            policia.transform.SetPositionAndRotation(puntoPorche.position, Quaternion.LookRotation(parejo.normalized, Vector3.up));
            // Luz propia del agente, a la altura del pecho
            if (!policia.transform.Find("Luz_agente"))
            { var lp = new GameObject("Luz_agente").AddComponent<Light>(); lp.transform.SetParent(policia.transform, false); lp.transform.localPosition = new Vector3(0, 1.7f, 0.9f);
              lp.type = LightType.Point; lp.color = new Color(1f, 0.78f, 0.55f); lp.intensity = 1.1f; lp.range = 3.5f; lp.shadows = LightShadows.None; }
            var pol = policia.GetComponent<Personaje>(); if (pol) pol.Animar("quieto");
            if (linternaPolicia) linternaPolicia.enabled = true;
        }
        // vp is the door's centre; it stays at Vector3.zero without a door, but the block that
        // uses it also requires the door.
        ultimoUsado = null; var vp = puertaEntrada ? Caja(puertaEntrada.gameObject).center : Vector3.zero;
        // Waits frame by frame until the front door is used.
        while (ultimoUsado != "puerta_entrada") { yield return null; }
        Tareas.I.Hecha("Abre la puerta");
        if (puertaEntrada && puntoPorche)
        {
            puertaEntrada.AbrirDeGolpe(Mathf.Abs(puertaEntrada.anguloAbierta));
            // The door's speed is raised to at least 120.
            puertaEntrada.velocidad = Mathf.Max(puertaEntrada.velocidad, 120f);
            // Lleva al jugador hasta delante de la puerta, mirando al agente
            var jf = Jugador.I; jf.Bloqueado = true; var ccp = jf.GetComponent<CharacterController>();
            // n points from the door toward the porch on the flat plane. The player is placed 1.15
            // units on the inside of the door at their current height: with the porch 3 units
            // east, the player ends up 1.15 units west of the door's centre.
            Vector3 n = puntoPorche.position - vp; n.y = 0; if (n.sqrMagnitude < .01f) n = puntoPorche.forward; n.Normalize();
            Vector3 punto = vp - n * 1.15f; punto.y = jf.transform.position.y; Vector3 desde = jf.transform.position;
            // The controller is turned off so the move is not blocked by collisions on the way to
            // the door.
            if (ccp) ccp.enabled = false;   // sin colisión: no hay muro por dentro
            // A SmoothStep lerp over about 0.7 s that keeps turning the player toward the
            // officer's head height.
            for (float t = 0; t < 1f; t += Time.deltaTime / 0.7f)
            { jf.transform.position = Vector3.Lerp(desde, punto, Mathf.SmoothStep(0, 1f, t));
              if (policia) jf.MirarHacia(policia.transform.position + Vector3.up * 1.6f); yield return null; }
            // The final position is set exactly and SyncTransforms runs before the controller is
            // re-enabled, so physics sees the new position.
            jf.transform.position = punto; Physics.SyncTransforms();
            if (ccp) ccp.enabled = true;
            // Prueba.Aviso is set to "puerta_sheriff_abierta" only when Prueba.Activa is true.
            if (Prueba.Activa) Prueba.Aviso = "puerta_sheriff_abierta";
        }
        yield return FinalBueno();
    }

    /// <summary>
    /// Adds the object to trastosMuerte unless it compares equal to null, which Unity's operator
    /// also does for destroyed objects. Because it returns its argument, it can wrap a creation
    /// expression in place.
    /// </summary>
    T Trasto<T>(T o) where T : Object
    {
        if (o != null) trastosMuerte.Add(o);
        return o;
    }
}
