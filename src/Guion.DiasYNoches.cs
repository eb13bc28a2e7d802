/*
 * Drives the story's day and night chapters as one chain of coroutines: Noche1 plays its scene and
 * then yields to Dia2, which yields to Noche2, Dia3, Noche3 and Dia4 in turn, so an earlier
 * chapter only finishes once every later one has. Dia and Noche set the lighting, fog, ambient
 * sound and sky for each phase, and store the resulting ambient colour in ambienteFuera. Saltar
 * and SaltarNoche1 join the chain partway, first calling CasaTrasDia1 so the cabin matches the
 * state the first day leaves it in. Each chapter mixes spoken lines (D, Callar), tasks that wait
 * on the player (Tarea), timed waits and sounds, and starts side coroutines such as SustoArroyo
 * and SustoPorche that run alongside it. State shared between them lives in fields of the partial
 * class, such as objetos, figuraPropia, pasosPorche and the test flags on Prueba.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public partial class Guion : MonoBehaviour
{
    /// <summary>
    /// Daytime setup: a high white sun with soft shadows, the moon off, a grey-blue ambient, thin
    /// fog (0.018 against 0.035 at night), forest ambience, and the VHS camera's nocturna set to 0.
    /// </summary>
    void Dia()
    {
        LuzPasillo(true);
        LucesVentana(new Color(0.82f, 0.88f, 1f), 6f);
        if (sol)
        {
            // En encuadre pero sin foto: el sol, alto, blanquea el cielo y las nubes.
            sol.enabled = true;
            sol.color = new Color(0.90f, 0.92f, 0.96f);
            sol.intensity = 1.5f;
            sol.shadows = LightShadows.Soft;
            sol.shadowStrength = 0.8f;
            sol.transform.rotation = Quaternion.Euler(28f, 200f, 0f);
        }
        if (luna) luna.enabled = false;
        // The ambient colour is set here before Escenario runs, whereas Noche sets it after
        // Escenario.
        RenderSettings.ambientLight = new Color(0.42f, 0.44f, 0.48f);
        Escenario("Dia");
        RenderSettings.fogColor = new Color(0.50f, 0.52f, 0.55f);
        RenderSettings.fogDensity = 0.018f;
        this.Ambiente("bosque_dia", 0.35f);
        if (CamaraVHS.I) CamaraVHS.I.nocturna = 0f;
        // Read back only after Escenario has run, so this holds the ambient colour actually in
        // effect at this point, including any change Escenario made.
        ambienteFuera = RenderSettings.ambientLight;
        Cielo();
        // Dia passes sol and 0 as the sixth argument, while Noche passes luna and 1; the remaining
        // colours and numbers are the daytime counterparts of those in Noche.
        CieloColores(new Color(0.62f, 0.65f, 0.68f), new Color(0.52f, 0.56f, 0.62f),
            new Color(0.38f, 0.43f, 0.52f), sol, new Color(1f, 0.97f, 0.9f) * 0.25f,
            0f, 0.85f, 0.85f);
    }

    /// <summary>
    /// Night counterpart of Dia: sun off, a dim bluish moon as the only directional light, a very
    /// dark ambient, denser near-black fog, wind ambience, and nocturna set to 1.
    /// </summary>
    void Noche()
    {
        LuzPasillo(false);
        if (sol) sol.enabled = false;
        LucesVentana(new Color(0.5f, 0.62f, 1f), 0.8f);
        if (luna)
        {
            luna.enabled = true;
            luna.intensity = 0.32f;          // base azulada: la "luz de fuera"
            luna.color = new Color(0.55f, 0.66f, 1f);
            luna.shadows = LightShadows.Soft;
            luna.shadowStrength = 0.85f;
        }
        Escenario("Noche");
        RenderSettings.ambientLight = new Color(0.065f, 0.075f, 0.11f);
        RenderSettings.fogColor = new Color(0.015f, 0.02f, 0.03f);
        RenderSettings.fogDensity = 0.035f;
        this.Ambiente("viento_noche", 0.45f);
        if (CamaraVHS.I) CamaraVHS.I.nocturna = 1f;
        ambienteFuera = RenderSettings.ambientLight;
        Cielo();
        CieloColores(new Color(0.06f, 0.08f, 0.12f), new Color(0.025f, 0.035f, 0.06f),
            new Color(0.008f, 0.01f, 0.022f), luna, new Color(0.5f, 0.6f, 0.85f) * 0.35f,
            1f, 0.35f, 0.4f);
    }

    /// <summary>
    /// First night. The PlayerPrefs flag is saved immediately, so it survives even if the game
    /// closes mid-chapter. All of the scene setup runs while the screen is faded to black, and the
    /// fade back in only comes after the title.
    /// </summary>
    IEnumerator Noche1()
    {
        PlayerPrefs.SetInt("ti_noche1", 1);
        PlayerPrefs.Save();
        PuntoGuardado.EmpiezaCapitulo(8);
        yield return Fundido.I.A(1f, 1.5f);
        Noche();
        cinta.Poner(new System.DateTime(1994, 11, 11, 23, 37, 0));
        Lluvia.I.Poner(1f, true);
        Poner(puntoSalon);
        // The front door is slammed only if it is currently open, so entering with it already shut
        // plays no slam.
        if (puertaEntrada && puertaEntrada.abierta) puertaEntrada.CerrarDeGolpe();
        yield return Fundido.I.Titulo("NOCHE 1", "NIGHT 1", "La grabación", "The recording", 2f);
        yield return Fundido.I.A(0f, 1.4f);

        D("Hay una nota en la mesilla.", "There's a note on the nightstand.");
        yield return Tarea("Lee la nota de la mesilla", "Read the note on the nightstand", "nota1");
        D("Tengo que ver la cinta.", "I need to check the tape.");
        yield return Tarea("Mira la grabación en la tele", "Watch the recording on the TV", "tele");

        yield return VerGrabacion();

        D("Tiene que ser una broma.", "It has to be a joke.");
        yield return Callar();
        yield return CerrarPuertas();
        yield return new WaitForSeconds(1.5f);
        Silbar(LejosDeCasa(38f), 0.55f);
        yield return new WaitForSeconds(3.2f);
        D("¿Alguien... está silbando?", "Is someone... whistling?");
        yield return Callar();
        // With at least one curtain and all of them closed, they are reopened so the
        // CerrarCortinas step below has work to do; the Total > 0 check keeps 0 >= 0 from
        // triggering this when there are no curtains.
        if (Cortinas.Total > 0 && Cortinas.Cerradas >= Cortinas.Total) Cortinas.AbrirDeTarea();
        // Started rather than yielded, so the window scare runs in parallel with the curtain and
        // bed tasks.
        StartCoroutine(SustoVentana());
        yield return CerrarCortinas();
        yield return Tarea("Ve a dormir", "Go to sleep", "cama");
        yield return Dormir();
        // The next chapter is yielded from inside this one, so the coroutines nest: Noche1 stays
        // suspended until Dia2 and everything after it have finished.
        yield return Dia2();
    }

    /// <summary>
    /// Enters the chain at the chapter chosen by empezarEn: 2 to 6 map to Dia2 through Dia4, and
    /// any other value (0, 1, 7 and so on) runs Noche4 through Protegida. For example, empezarEn =
    /// 5 sets camaraGrabando, runs Noche3, and then reaches Dia4 through Noche3's own chain.
    /// </summary>
    IEnumerator Saltar()
    {
        CasaTrasDia1();
        if (empezarEn >= 4) camaraGrabando = true;   // desde el ático en adelante se graba
        switch (empezarEn)
        {
            case 2: yield return Dia2(); break;
            case 3: yield return Noche2(); break;
            case 4: yield return Dia3(); break;
            case 5: yield return Noche3(); break;
            case 6: yield return Dia4(); break;
            default: yield return Protegida(Noche4()); break;
        }
    }

    /// <summary>
    /// Starts at the first night with the VHS camera already in hand. The "camara" world object
    /// gets its renderers turned off so it no longer appears in the scene, and a hand model is
    /// built from its transform only if the camera has none yet. The player is then unblocked
    /// before Noche1 starts.
    /// </summary>
    IEnumerator SaltarNoche1()
    {
        CasaTrasDia1();
        CamaraVHS c = CamVHS();
        if (c)
        {
            c.tiene = true;
            if (objetos.TryGetValue("camara", out var cam) && cam)
            {
                if (!c.modelo) c.modelo = ModeloMano(cam.transform);
                foreach (var r in cam.GetComponentsInChildren<Renderer>()) r.enabled = false;
            }
            c.EnMano(false);
        }
        if (Jugador.I) Jugador.I.Bloqueado = false;
        yield return Noche1();
    }

    /// <summary>Deja la cabaña como queda tras el día 1: el coche aparcado, la llave
    /// recogida, la puerta sin llave y el generador, las luces y el fuego encendidos.</summary>
    void CasaTrasDia1()
    {
        // The truck is placed only when it has an aparcamiento marker; without one it is just
        // activated and locked against boarding, wherever it stands.
        if (coche)
        {
            coche.gameObject.SetActive(true);
            coche.puedeSubir = false;
            if (coche.aparcamiento)
            {
                Vector3 at = coche.aparcamiento.position;
                // The ray starts 5 m above the marker and reaches 20 m down, ignoring triggers. A
                // hit on the truck's own colliders is rejected, so the height is never taken from
                // the truck itself. For example, a marker at y 3 over ground at y 0.4 places the
                // truck at y 0.4.
                if (Physics.Raycast(at + Vector3.up * 5f, Vector3.down, out var ah, 20f,
                    ~0, QueryTriggerInteraction.Ignore) && !ah.collider.transform.IsChildOf(coche.transform))
                    at.y = ah.point.y;                   // al suelo de verdad, no al aire
                Vector3 mira = Vector3.ProjectOnPlane(coche.aparcamiento.forward, Vector3.up);
                // If the marker's forward points almost straight up or down, its flattened length
                // falls below about 0.32 (squared under 0.1), so the marker's up axis is used for
                // the heading instead.
                if (mira.sqrMagnitude < .1f) mira = Vector3.ProjectOnPlane(coche.aparcamiento.up, Vector3.up);
                coche.transform.SetPositionAndRotation(at, Quaternion.LookRotation(mira.normalized, Vector3.up));
                // Later physics queries in the same frame would otherwise still see the truck at
                // its old position.
                Physics.SyncTransforms();            // las ruedas al nuevo sitio
            }
        }
        if (llaveObjeto) llaveObjeto.SetActive(false);
        if (puertaEntrada) puertaEntrada.cerradaConLlave = false;
        if (generador) generador.Encender();
        Luces(true);
        Fuego(true);
    }

    // === DÍA 2: el barro y las huellas ===

    IEnumerator Dia2()
    {
        yield return Capitulo("DÍA 2", "DAY 2", "Barro", "Mud", new System.DateTime(1994, 11, 12, 9, 12, 0),
            false, puntoDespertar);
        Lluvia.I.Poner(0f, false);
        if (barroVentana) barroVentana.SetActive(true);
        if (coche) coche.puedeSubir = false;

        // The long version of the scene needs cocinaT plus the "cena" and "fuego_olla" keys; only
        // the keys are checked here, not whether their values are non-null.
        if (objetos.TryGetValue("cafe_cabana", out var cafe) && cafe)
        {
            // Con el guion "largo" (hay cocina, cena y una olla en la chimenea) el café es
            // una escena propia.
            if (cocinaT && objetos.ContainsKey("cena") && objetos.ContainsKey("fuego_olla"))
            {
                yield return Cafe2(cafe);
            }
            else
            {
            // Si no: coges un café servido y ya.
            cafe.activo = true;
            yield return Tarea("Coge el café de la mesa de la cocina", "Take the coffee from the kitchen table", "cafe_cabana");
            // Once held, every renderer under the coffee object is switched off, so the table copy
            // is no longer drawn.
            Sostener(0.16f, cafe.transform);
            foreach (var r in cafe.GetComponentsInChildren<Renderer>()) r.enabled = false;
            if (objetos.TryGetValue("fuego_olla", out var olla) && olla)
            {
                olla.accionES = "Poner agua a calentar";
                olla.accionEN = "Heat some water";
                olla.activo = true;
                yield return Tarea("Pon agua a calentar en la chimenea", "Heat some water in the fireplace", "fuego_olla");
                Soltar();
                // The wait task is created and completed using the same Spanish text.
                Tareas.I.Nueva("Espera a que hierva", "Wait for it to boil");
                yield return new WaitForSeconds(4f);
                Tareas.I.Hecha("Espera a que hierva");
            }
            // A short fade to black and back passes the time while the water boils, and also
            // closes the branch that has no pot.
            yield return Fundido.I.A(1f, 0.5f);
            yield return new WaitForSeconds(0.8f);
            yield return Fundido.I.A(0f, 0.6f);
            }
            yield return Callar();
        }

        yield return Radio();
        yield return DarDeComer(true);
        D("Esa ventana... Tengo que verla desde fuera.", "That window... I need to check it outside.");
        yield return Tarea("Mira la ventana del salón por fuera", "Check the living room window from outside", "ventana_fuera");
        D("¿De quién son esas manos?", "Whose hands are those?");
        yield return Callar();
        // Runs only while the mud object set active at the start of the chapter is still active in
        // the hierarchy.
        if (barroVentana && barroVentana.activeInHierarchy) yield return LimpiarBarro();
        D("Me tengo que ir. Ya.", "I need to leave. Now.");
        yield return ArrancarSentado();
        yield return Tarea("Mira debajo del capó de la camioneta", "Look under the truck's hood", "capo");
        Sonar("capo_abrir");
        yield return AbrirCapo();
        // Clue 1 sits 1.9 m in front of the truck's origin and 1 m up, in the truck's local space,
        // so it follows the parked position chosen in CasaTrasDia1.
        Pista(1, coche.transform.TransformPoint(new Vector3(0f, 1f, 1.9f)), 4f);
        if (Prueba.Activa)   // sin esto, en las pruebas la cámara miraba a la entrada y no se veía
        {
            Jugador.I.MirarHacia(coche.transform.TransformPoint(new Vector3(0f, 0.9f, 1.9f)));
            Prueba.Aviso = "capo_abierto";   // que el vídeo se grabe solo desde que se ve de verdad
        }
        D("Alguien... alguien arrancó los cables.", "Someone... someone ripped the wires out.");
        yield return Callar();
        D("La guantera... ¿Habrá un manual?", "The glovebox... Is there a manual?");
        yield return GuanteraSentado();
        D("Necesito una grúa.", "I need a tow truck.");
        // The phone's action labels are set here; Dia3 later overwrites them with "Contestar".
        Accion("telefono", "Llamar a la grúa", "Call a tow truck");
        yield return Tarea("Llama a una grúa (teléfono de la pared, junto a la bajada al sótano)", "Call a tow truck (wall phone, by the basement stairs)", "telefono");
        Sonar("telefono_comunica", 0.6f);
        yield return new WaitForSeconds(3f);
        D("Sigue comunicando...", "It's still busy...");
        D("Me encierro. Mañana vuelvo a llamar.", "I'm locking up. I'll call again tomorrow.");
        yield return Callar();
        yield return CortarLena();
        yield return EsperarSentado();
        Accion("cama", "Dormir", "Sleep");
        yield return CerrarPuertas();
        yield return CerrarCortinas();
        yield return Tarea("Ve a dormir", "Go to sleep", "cama");
        yield return Dormir();
        yield return Noche2();
    }

    // === NOCHE 2: pasos en el tejado ===

    IEnumerator Noche2()
    {
        // Second night. Capitulo is given true here, where the day chapters pass false, and the
        // player wakes at puntoDespertar.
        yield return Capitulo("NOCHE 2", "NIGHT 2", "Pasos", "Footsteps", new System.DateTime(1994, 11, 13, 2, 14, 0),
            true, puntoDespertar);
        Lluvia.I.Poner(0.35f, false);
        yield return new WaitForSeconds(1.5f);
        Duke("perro_ladrido", 0.8f);
        yield return new WaitForSeconds(2.6f);
        Duke("perro_grunido", 0.7f);
        yield return new WaitForSeconds(3.4f);
        Duke("perro_gemido", 0.6f);
        yield return new WaitForSeconds(2.2f);

        // One step sound per roof point, 1.6 s apart. Null entries still wait, so five points take
        // 8 s whether or not all of them exist.
        foreach (var pt in puntosTejado)
        {
            if (pt) SonarEn("pasos_tejado", pt.position);
            yield return new WaitForSeconds(1.6f);
        }
        D("¿Qué ha sido eso?", "What was that?");
        D("Hay algo en el tejado.", "There's something on the roof.");
        yield return Callar();

        if (puntoPasillo) yield return Llegar("Sal al pasillo", "Go out to the hallway", puntoPasillo, 1.5f);
        yield return new WaitForSeconds(1f);
        if (puntoAtico) SonarEn("aranazos_madera", puntoAtico.position);
        yield return new WaitForSeconds(1.5f);
        // Tension runs in parallel and is brought back to 0 by Tension(0f, 5f) after the generator
        // is restarted.
        StartCoroutine(Tension(0.35f, 4f));
        D("Está... arañando la trampilla.", "It's... scratching the hatch.");
        yield return new WaitForSeconds(3.5f);
        yield return SilencioAntes(3f);

        // The blackout: the thud, a camera jolt, lights off, Apagon and the generator stopped, so
        // the restart task later has something to fix.
        if (puntoAtico) SonarEn("golpe_seco", puntoAtico.position);
        StartCoroutine(Tiron(1f, 0.5f));
        Luces(false);
        Apagon();
        if (generador) generador.Apagar();
        Sonar("apagon", 0.8f);
        yield return new WaitForSeconds(1.2f);

        D("No, no, no...", "No, no, no...");
        D("La linterna... ¿dónde está?", "The flashlight... where is it?");
        // The dead-flashlight scene plays only when the batteries object exists; otherwise the
        // chapter goes straight to Gasolina.
        if (objetos.TryGetValue("pilas_cabana", out var pilas) && pilas)
        {
            yield return new WaitForSeconds(2.5f);
            yield return LinternaMuere();
            D("Las pilas... En la cocina.", "The batteries... In the kitchen.");
            pilas.activo = true;
            yield return Tarea("Cambia las pilas de la linterna (cocina)", "Change the flashlight batteries (kitchen)", "pilas_cabana");
            foreach (var r in pilas.GetComponentsInChildren<Renderer>()) r.enabled = false;
            Sonar("linterna_clic", 0.8f);
            LinternaViva(true);
        }
        yield return Gasolina();

        Coroutine pasosN2 = StartCoroutine(PasosTejadoMientras());   // siguen hasta poner el generador
        yield return Tarea("Vuelve a arrancar el generador (F: linterna)", "Restart the generator (F: flashlight)", "generador");
        // Stopped through its saved handle, so only the roof-steps loop ends and not other
        // coroutines on this component.
        StopCoroutine(pasosN2);
        CallarPasosTejado();   // que ya no se oigan fuera, solo el crujido de la trampilla
        Luces(true);
        StartCoroutine(CrujidoAlSubir());
        yield return new WaitForSeconds(2f);
        StartCoroutine(Tension(0f, 5f));
        yield return Callar();
        yield return DejarCamara();
        yield return Tarea("Vuelve a la cama", "Go back to bed", "cama");
        yield return Dormir();
        yield return Dia3();
    }

    // === DÍA 3: el ático y el teléfono de mamá ===

    IEnumerator Dia3()
    {
        yield return Capitulo("DÍA 3", "DAY 3", "El ático", "The attic", new System.DateTime(1994, 11, 13, 10, 31, 0),
            false, puntoDespertar);
        // The hand-on-the-glass scare runs in parallel with the rest of the morning.
        StartCoroutine(ManoEnElCristal());
        Lluvia.I.Poner(0f, false);
        yield return new WaitForSeconds(2f);
        yield return CintaDeAnoche();
        RecogerCamaraMesa();
        yield return SintonizarRadio();

        objetos.TryGetValue("telefono", out var tel);
        // A new looping 3D AudioSource is added to the phone object and heard up to 30 m away. It
        // is destroyed once the call is answered, so a replay adds no extra sources. With no phone
        // object nothing rings, but the task below still waits on "telefono".
        AudioSource timbre = tel ? tel.gameObject.AddComponent<AudioSource>() : null;
        if (timbre)
        {
            timbre.clip = S("telefono_suena");
            timbre.loop = true;
            timbre.spatialBlend = 1f;
            timbre.maxDistance = 30f;
            timbre.Play();
        }
        Accion("telefono", "Contestar", "Answer");
        yield return Tarea("Contesta al teléfono (junto a la bajada al sótano)", "Answer the phone (by the basement stairs)", "telefono");
        if (timbre) Destroy(timbre);
        D("MAMÁ: ¡Danny! Ayer te llamé todo el día. Daba como muerto.", "MOM: Danny! I tried calling all day yesterday. The line was dead.");
        D("Mamá... la camioneta no arranca. Tengo miedo.", "Mom... the truck won't start. I'm scared.");
        D("MAMÁ: Ay, esa camioneta vieja. Llamo a la oficina del sheriff del pueblo y que manden a alguien.", "MOM: Oh, that old truck. I'll call the sheriff's office in town, they'll send someone.");
        D("MAMÁ: Oye, ¿te acuerdas de los arándanos? Detrás de la cabaña, pasado el claro.", "MOM: Hey, do you remember the blueberries? Behind the cabin, past the clearing.");
        D("MAMÁ: Tu abuelo y yo los cogíamos de noche, con el farol. Decía que con el frío saben más dulces.", "MOM: Your grandpa and I used to pick them at night, with the lantern. He said they taste sweeter in the cold.");
        D("MAMÁ: Era un viejo raro. Tráeme un tarro, ¿vale? Te quiero.", "MOM: He was a strange old man. Bring me a jar, okay? I love you.");
        yield return Responder(("Y yo a ti.", "Love you too."), ("¿De noche? Ni de broma, mamá.", "At night? No way, mom."));
        // eleccion is 0 for the first reply and 1 for the second, so rechazoArandanos becomes true
        // only when the player turns the request down.
        rechazoArandanos = eleccion == 1;
        if (eleccion == 1)
            D("MAMÁ: Hazlo por mí, cariño. Por favor.", "MOM: Do it for me, honey. Please.");
        yield return Callar();
        Sonar("telefono_colgar", 0.6f);

        // The line changes depending on whether a "cesta" key exists, which matches the later
        // check for the basket pickup.
        if (objetos.ContainsKey("cesta"))
            D("Una cesta para los arándanos... Habrá alguna en el ático.", "A basket for the blueberries... There's got to be one in the attic.");
        else
            D("La nota decía que hay más en el ático.", "The note said there's more in the attic.");
        D("De día. Solo de día.", "In daylight. Only in daylight.");
        Accion("trampilla", "Subir al ático", "Climb into the attic");
        yield return Tarea("Sube al ático (trampilla del techo, con cordel, junto a la bajada al sótano)", "Go up to the attic (ceiling hatch with a pull cord, by the basement stairs)", "trampilla");
        yield return SubirAtico();
        yield return Tarea("Lee la nota del ático (junto a la trampilla)", "Read the note in the attic (by the hatch)", "nota3");
        D("¿Esconderme aquí? ¿De qué?", "Hide up here? From what?");
        D("«Ellos no llaman con mi voz»...", "\"They don't knock with my voice\"...");
        yield return Callar();

        // La cesta del abuelo (solo en el guion largo): si la hay, a por ella antes de bajar.
        if (objetos.TryGetValue("cesta", out var cesta) && cesta)
        {
            yield return Tarea("Coge la cesta del abuelo", "Take grandpa's basket", "cesta");
            foreach (var r in cesta.GetComponentsInChildren<Renderer>()) r.enabled = false;
            Sonar("coger_lena", 0.4f);
        }
        Accion("bajar", "Bajar", "Climb down");
        yield return Tarea("Baja del ático", "Climb down from the attic", "bajar");
        yield return BajarAtico();
        yield return SacarBasura();
        if (objetos.TryGetValue("basura_cubo", out var bcubo) && bcubo)
            Pista(2, Caja(bcubo.gameObject).center, 3.4f);
        yield return VisitaSheriff();
        yield return Callar();
        yield return Noche3();
    }

    // === NOCHE 3: el campamento ===

    IEnumerator Noche3()
    {
        // Third night. It starts at puntoSalon, and the whole berry trip depends on puntoBayas;
        // without it, the chapter skips straight to the walk back.
        yield return Capitulo("NOCHE 3", "NIGHT 3", "Arándanos", "Blueberries", new System.DateTime(1994, 11, 13, 21, 40, 0),
            true, puntoSalon);
        Lluvia.I.Poner(0f, false);
        D("Un puñado y vuelvo. Rápido.", "A handful, then straight back.");
        yield return Callar();
        if (puntoBayas)
        {
            Tareas.I.Nueva("Coge arándanos (sal por la puerta de atrás y sigue el sendero, pasado el arroyo · F: linterna)", "Pick blueberries (out the back door, follow the trail past the creek · F: flashlight)");
            // Una luz de claro sobre los arándanos.
            {
                // A bluish spotlight 9 m above the berries points straight down with a 60° cone
                // and 16 m range. Its object is destroyed after 600 s even if nothing else removes
                // it.
                var luzC = new GameObject("Luz_claro_bayas").AddComponent<Light>();
                luzC.type = LightType.Spot;
                luzC.transform.position = puntoBayas.position + Vector3.up * 9f;
                luzC.transform.rotation = Quaternion.LookRotation(Vector3.down);
                luzC.spotAngle = 60f;
                luzC.range = 16f;
                luzC.intensity = 6f;
                luzC.color = new Color(0.62f, 0.70f, 0.95f);
                luzC.shadows = LightShadows.Soft;
                Destroy(luzC.gameObject, 600f);
            }
            // The starting distance sets the halfway trigger: starting 60 m away, the distant
            // voice plays once the player is under 30 m from the berries.
            float total = Distancia(puntoBayas);
            bool voz = false;
            Transform arroyo = Buscar("P_arroyo");
            bool avisoArroyo = false;
            // Checked every frame until the player is within 2.4 m of the berries; during the 2.5
            // s voice wait, the distance is not rechecked.
            while (Distancia(puntoBayas) > 2.4f)
            {
                // Signed distance along the creek marker's forward, fired once. Standing 3 m short
                // of the line gives -3 and nothing happens; at 2 m short it gives -2, which is
                // above -2.5, so the lines play.
                if (!avisoArroyo && arroyo &&
                    Vector3.Dot(Jugador.I.transform.position - arroyo.position, arroyo.forward) > -2.5f)
                {
                    avisoArroyo = true;
                    D("Cold Creek. El de la gasolinera dijo que no lo cruzara.", "Cold Creek. The gas station guy said not to cross it.");
                    D("Los arbustos de este lado están pelados.", "The bushes on this side are picked clean.");
                }
                if (!voz && Distancia(puntoBayas) < total * 0.5f)
                {
                    voz = true;
                    // The voice comes from 20 m beyond the berries along the player-to-berries
                    // direction, at head height, so it sounds as though it is past the clearing.
                    Vector3 d = (puntoBayas.position - Jugador.I.transform.position).normalized;
                    SonarEn("voz_lejos_danny", puntoBayas.position + d * 20f + Vector3.up * 1.6f);
                    yield return new WaitForSeconds(2.5f);
                    D("...¿Hola?", "...Hello?");
                }
                yield return null;
            }
            if (objetos.TryGetValue("campamento", out var camp) && camp)
            {
                yield return Callar(); // que la voz no lastre "Mira la tienda"
                Jugador.I.MirarHacia(camp.transform.position + Vector3.up * .6f);
                yield return Tarea($"Mira la tienda de campaña (a un lado de los arándanos)", "Check the tent (next to the blueberries)", "campamento");
                D("La rajaron desde dentro.", "It was ripped from the inside.");
                D("Walter Hensley... Su cartera.", "Walter Hensley... That's his wallet.");
                D("El de la radio.", "The man from the radio.");
                yield return Callar();
                D("La grabadora... Aún tiene la cinta.", "The recorder... The tape's still in it.");
                yield return Callar();
                SonarEn("linterna_clic", camp.transform.position + Vector3.up * 0.3f, 0.8f);
                yield return new WaitForSeconds(0.6f);
                D("GRABADORA: Veintinueve de octubre. Es Martha. Está fuera de la tienda. No para de pedirme que abra la cremallera... Martha murió en el ochenta y nueve.",
                  "TAPE: October twenty-ninth. It's Martha. She's outside the tent. She keeps asking me to open the zipper... Martha died in eighty-nine.");
                yield return Callar();
                D("Apágala. Apágala.", "Turn it off. Turn it off.");
                yield return Callar();
                SonarEn("linterna_clic", camp.transform.position + Vector3.up * 0.3f, 0.8f);
                Pista(3, camp.transform.position + Vector3.up * .6f, 4.5f);
                yield return Callar();
                D("Tengo que grabarlo.", "I need to film this.");
                // En las pruebas, la pista de la tienda se graba aquí.
                if (Prueba.Activa)
                {
                    // Test-only hold. The spot is 2.2 m from the tent on the horizontal line
                    // toward the player, at the player's height. The CharacterController is
                    // disabled around the teleport, because an enabled controller overrides direct
                    // position writes in Unity, and the player is moved only after drifting more
                    // than 0.5 m.
                    EsperandoPista = true;
                    var jp = Jugador.I;
                    Vector3 h = jp.transform.position - camp.transform.position; h.y = 0;
                    Vector3 sitioT = camp.transform.position + h.normalized * 2.2f; sitioT.y = jp.transform.position.y;
                    float tp = 0f;
                    // Lo deja junto a la tienda, mirándola, hasta que se grabe la pista (9 s como mucho).
                    while (pistas.Any(x => x.n == 3) && tp < 9f)
                    {
                        tp += Time.deltaTime;
                        if (!jp.Bloqueado)
                        {
                            if ((jp.transform.position - sitioT).magnitude > 0.5f)
                            { var ccX = jp.GetComponent<CharacterController>(); ccX.enabled = false;
                              jp.transform.position = sitioT; Physics.SyncTransforms(); ccX.enabled = true; }
                            jp.MirarHacia(camp.transform.position + Vector3.up * .6f);
                        }
                        yield return null;
                    }
                    EsperandoPista = false;
                    // Si en esos 9 s no se grabó, se avisa.
                    if (pistas.Any(x => x.n == 3)) Debug.LogError("[Guion] la pista 3 (tienda de Hensley) NO se ha podido grabar desde donde se usa la tienda");
                    while (grabandoPista) yield return null;
                }
            }
            yield return Esperar("bayas");
            Sonar("arbusto", 0.8f);
            Tareas.I.Hecha("Coge arándanos (sal por la puerta de atrás y sigue el sendero, pasado el arroyo · F: linterna)");
            yield return Callar();
            Luces(false);
            Apagon();
            // Unlike the Noche2 blackout, the generator is also marked inactive here.
            if (generador) { generador.Apagar(); generador.activo = false; }
            yield return new WaitForSeconds(1f);
            StartCoroutine(Tension(0.3f, 3f));
            yield return SilencioAntes(2f);
            yield return this.Silueta();
        }

        // Reached whether or not puntoBayas existed; the walk back starts with the creek and voice
        // scares running in parallel.
        D("A la cabaña. Ya.", "Back to the cabin. Now.");
        StartCoroutine(EnsayaTuVoz());
        StartCoroutine(SustoArroyo());
        yield return VolverConPasos();
        D("No mires atrás. No mires atrás.", "Don't look back. Don't look back.");
        StartCoroutine(Tension(0f, 6f));
        yield return Callar();
        Tareas.I.Nueva("Cierra la puerta", "Close the door");
        while (puertaEntrada && puertaEntrada.abierta) yield return null;
        Tareas.I.Hecha("Cierra la puerta");
        yield return SustoPorche();
        yield return new WaitForSeconds(1.5f);
        D("Mañana. Ahora, al dormitorio.", "Tomorrow. Get to the bedroom.");
        yield return Callar();
        yield return CerrarPuertas();
        yield return CerrarCortinas();
        yield return Tarea("Ve a dormir", "Go to sleep", "cama");
        yield return Dormir();
        yield return Dia4();
    }

    // Susto del arroyo: de vuelta de las bayas, ya cruzado el arroyo, el abuelo se queda de pie en el
    // agua, a la espalda, donde cruzaste; una rama avisa. Si te vuelves y lo miras, un golpe y se va;
    // si no, se va solo al llegar a la casa o al minuto.
    IEnumerator SustoArroyo()
    {
        // Nothing happens without both the imitador and the creek marker.
        Transform arroyo = Buscar("P_arroyo");
        if (!imitador || !arroyo) yield break;
        var j = Jugador.I; var cam = j.camara;
        // El lado de casa queda detrás de P_arroyo (su frente mira a las bayas). Solo si vuelves de
        // ellas: espera a que lo cruces y te alejes 6 m.
        if (Vector3.Dot(j.transform.position - arroyo.position, arroyo.forward) < 0f) yield break;
        // Waits until the player is 6 m past the creek line on the cabin side (the dot product
        // drops below -6), and quits if they reach the house first.
        while (Vector3.Dot(j.transform.position - arroyo.position, arroyo.forward) > -6f)
        {
            if (DentroCasa()) yield break;
            yield return null;
        }
        // En la línea del arroyo, frente a donde lo cruzaste, sobre el terreno.
        Vector3 pj = j.transform.position;
        // Projects the player onto the creek line by removing their signed offset along its
        // forward. At an offset of -6, the figure stands 6 m behind them along the creek's
        // forward.
        Vector3 pie = pj - arroyo.forward * Vector3.Dot(pj - arroyo.position, arroyo.forward);
        // Drops the point onto the first non-trigger surface within 60 m below a spot 30 m up; on
        // a miss, the projected height is kept.
        if (Physics.Raycast(pie + Vector3.up * 30f, Vector3.down, out RaycastHit suelo, 60f, ~0, QueryTriggerInteraction.Ignore)) pie = suelo.point;
        if (!FiguraAbuelo(pie, pj, false, "quieto")) yield break;
        SonarEn("rama", pie + Vector3.up, 0.9f);
        // Cuenta 0,4 s mirándolo (a menos de 15° de la cabeza), sumados aunque no sean seguidos.
        float mirando = 0f, t0 = Time.time;
        // Stops on whichever comes first: the figure is gone, 0.4 s of looking is reached, the
        // player is inside the house, they are within 2.2 m of the porch (when the porch exists),
        // or 60 s pass.
        while (figuraPropia && mirando < 0.4f && !DentroCasa() && (!puntoPorche || Distancia(puntoPorche) > 2.2f)
               && Time.time - t0 < 60f)
        {
            // Looking is measured against the figure's head, 1.5 m above its feet, within a 15°
            // cone of the camera's forward.
            if (Vector3.Angle(cam.forward, pie + Vector3.up * 1.5f - cam.position) < 15f) mirando += Time.deltaTime;
            yield return null;
        }
        if (figuraPropia && mirando >= 0.4f)
        {
            Sonar("aparecer", 1f);
            yield return Tiron(1f, 0.4f);
            SonarEn("huida", pie + Vector3.up * 1.5f, 0.8f);
        }
        // Reached on every path after the figure was created, whether or not it was seen.
        QuitarFigura();
    }

    // Susto del porche: con la puerta ya cerrada, los pasos que venían detrás suben al porche y
    // cruzan las tablas hasta la puerta. Se paran, prueban el pomo, llaman y se van por donde vinieron.
    IEnumerator SustoPorche()
    {
        // The porch walk needs both the porch point and the door; without either, no steps play.
        if (!puntoPorche || !puertaEntrada) yield break;
        Vector3 puerta = Caja(puertaEntrada.gameObject).center;
        // The horizontal direction from the door's centre out to the porch. If the two are under
        // 0.1 m apart, fueraCasa is used instead.
        Vector3 fuera = puntoPorche.position - puerta; fuera.y = 0f;
        if (fuera.sqrMagnitude < 0.01f) fuera = fueraCasa;
        fuera.Normalize();
        var go = new GameObject("Pasos_porche");
        // Kept in the pasosPorche field while the scare runs, and cleared at the end.
        pasosPorche = go.AddComponent<AudioSource>();
        pasosPorche.clip = S("pasos_porche"); pasosPorche.loop = true; pasosPorche.volume = 0.9f;
        pasosPorche.spatialBlend = 1f; pasosPorche.minDistance = 2f; pasosPorche.maxDistance = 30f;
        yield return new WaitForSeconds(1.5f);
        // De los escalones (4,5 m) a la puerta (0,6 m), a la altura del porche, en 2,8 s.
        if (pasosPorche && pasosPorche.clip) pasosPorche.Play();
        // The loop also stops if the step object is destroyed elsewhere. At t = 1.4 s, the steps
        // are halfway along, 2.55 m from the door.
        for (float t = 0f; t < 2.8f && go; t += Time.deltaTime)
        {
            go.transform.position = Pisada(Mathf.Lerp(4.5f, 0.6f, t / 2.8f));
            yield return null;
        }
        if (pasosPorche) pasosPorche.Stop();
        yield return new WaitForSeconds(2f);              // quieto al otro lado de la puerta
        SonarEn("pomo", puerta, 1f);
        StartCoroutine(Tiron(0.5f, 0.25f));
        yield return new WaitForSeconds(1.2f);
        SonarEn("llamar_puerta", puerta, 0.9f);
        yield return new WaitForSeconds(2.5f);
        // y se va, cada vez más lejos
        if (pasosPorche && pasosPorche.clip) pasosPorche.Play();
        // Walking away moves the sound from 0.6 m out to 9 m over 3.2 s, while the volume drops
        // from 0.9 to 0.2.
        for (float t = 0f; t < 3.2f && go; t += Time.deltaTime)
        {
            go.transform.position = Pisada(Mathf.Lerp(0.6f, 9f, t / 3.2f));
            pasosPorche.volume = Mathf.Lerp(0.9f, 0.2f, t / 3.2f);
            yield return null;
        }
        if (go) Destroy(go);
        pasosPorche = null;

        // A local function returning the point lejos metres out from the door along fuera, at
        // porch height plus 0.1 m; it reads puerta and fuera from the enclosing method.
        Vector3 Pisada(float lejos) { Vector3 q = puerta + fuera * lejos; q.y = puntoPorche.position.y + 0.1f; return q; }
    }
}
